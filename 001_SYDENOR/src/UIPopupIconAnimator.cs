/*
 * On start, hides the object and tweens it over one second back to visible while turning it 720
 * degrees about the Y axis.
 */
using UnityEngine;

namespace SYDENOR
{
    public class UIPopupIconAnimator : MonoBehaviour
    {
        void Start()
        {
            gameObject.SetTransparent();
            Tweener.Begin(gameObject, 1f, false)
                .RotationY(720, false)
                .Visible()
                .Smooth(false, true, 2);
        }
    }
}
