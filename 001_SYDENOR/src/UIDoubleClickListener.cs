/*
 * Raises OnDoubleClick when two clicks land less than 0.4 s apart; every click resets the timer,
 * so clicks at 1.0, 1.3 and 1.6 s fire twice.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SYDENOR
{
    public class UIDoubleClickListener : MonoBehaviour, IPointerClickHandler
    {
        private float _lastClickTime;

        public Action OnDoubleClick { get; set; }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Time.time - _lastClickTime < 0.4f)
            {
                OnDoubleClick?.Invoke();
            }

            _lastClickTime = Time.time;
        }
    }
}
