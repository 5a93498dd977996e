/*
 * Every frame, hides itself through a CanvasGroup while the target colour is Color.clear.
 * Otherwise it stays visible and moves to CanvasCoords.ControlPos offset by (15, -15).
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIColorPickerPreview : MonoBehaviour
    {
        [SerializeField]
        private Image          _target;

        private   CanvasGroup _canvasGroup;
        
        public Image Target => _target;

        void Start()
        {
            _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        }

        void Update()
        {
            _canvasGroup.alpha = _target.color == Color.clear ? 0 : 1;
            if (_target.color == Color.clear) return;

            transform.position = CanvasCoords.ControlPos + new Vector3(15, -15, 0);
        }
    }
}
