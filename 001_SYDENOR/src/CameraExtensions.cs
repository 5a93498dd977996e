/*
 * Reports a world position as in view when its viewport x and y lie strictly between 0 and 1 and z
 * is positive, meaning in front; edge points count as outside.
 */
using UnityEngine;

namespace SYDENOR
{
    public static class CameraExtensions 
    {
        public static bool IsInView(this Camera camera, Vector3 position)  
        {  
            Vector3 screenPoint = camera.WorldToViewportPoint(position);   
            bool onScreen = screenPoint.x > 0f && screenPoint.x < 1f && screenPoint.y > 0f && screenPoint.y < 1f && screenPoint.z > 0f;
            return onScreen;    
        }
    }
}
