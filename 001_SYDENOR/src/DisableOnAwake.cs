/*
 * Destroys its whole GameObject as soon as the component awakes.
 */
using UnityEngine;

namespace SYDENOR
{
    public class DisableOnAwake : MonoBehaviour
    {
        public void Awake()
        {
            Destroy(gameObject);
        }
    }
}
