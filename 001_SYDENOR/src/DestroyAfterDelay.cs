/*
 * Destroys its GameObject once the duration passed to Init has elapsed; without Init, that happens
 * on the first Update.
 */
using UnityEngine;

namespace SYDENOR
{
    public class DestroyAfterDelay : MonoBehaviour
    {
        private float _duration;

        public void Init(float duration)
        {
            _duration = duration;
        }

        private void Update()
        {
            _duration -= Time.deltaTime;
            if(_duration <= 0)
            {
                Destroy(gameObject);
            }
        }
    }
}
