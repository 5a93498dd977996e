/*
 * Mirrors this component's enabled state onto a target GameObject, activating it on enable and
 * deactivating it on disable.
 */
using UnityEngine;

namespace SYDENOR
{
    public class CopyActiveState : MonoBehaviour
    {
        [SerializeField]
        private GameObject _target;

        private void OnEnable()
        {
            _target.SetActive(true);
        }

        private void OnDisable()
        {
            _target.SetActive(false);
        }
    }
}
