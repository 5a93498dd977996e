/*
 * Rotates its object about Z toward lower angles every frame.
 */
using UnityEngine;


namespace SYDENOR
{
    public class Spinner : MonoBehaviour
    {
        [SerializeField] private float _spinningSpeed = 1f;

        private void Update()
        {
            // Speed is scaled by 60 and deltaTime, so a value of 1 turns 60 degrees per second
            // regardless of frame rate.
            float z = transform.eulerAngles.z - _spinningSpeed * 60f * Time.deltaTime;
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, z);
        }
    }
}
