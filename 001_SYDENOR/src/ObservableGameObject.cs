/*
 * Maps a GameObject's own active flag to a bool value, flipped by Inverted: with Inverted true,
 * writing true deactivates it.
 */
using UnityEngine;

namespace SYDENOR
{
    public class ObservableGameObject : ObservableBehaviour<bool, ObservableGameObject>
    {
        public override bool Value 
        {
            get => Inverted != gameObject.activeSelf;
            set => gameObject.SetActive(Inverted != value);
        }

        public bool Inverted { get; set; }
    }
}
