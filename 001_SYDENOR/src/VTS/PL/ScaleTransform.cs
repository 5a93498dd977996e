/*
 * Multiplies local scale by the UI scale in Awake, so the change is made earlier than the scalers
 * that run at Start.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    public class ScaleTransform : MonoBehaviour
    {
        private void Awake()
        {
            Apply(transform);
        }

        public static void Apply(Transform transform)
        {
            if (transform != null)
                transform.localScale *= VTSPlayer.UIScale;
        }
    }

}
