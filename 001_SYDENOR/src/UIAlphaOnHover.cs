/*
 * Fades a CanvasGroup's alpha toward a target value while the pointer is over this object, and
 * back to its start value when the pointer leaves, through Tweener. Awake resolves the group in
 * order: the assigned one, then one on this object, then a newly added one. The group's alpha at
 * that point becomes the start value, which OnEnable restores. ShowOnHover lets one object's hover
 * fade a different group.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SYDENOR {
	public class UIAlphaOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
		[SerializeField] private CanvasGroup _target = null;
		[SerializeField] private float _animDuration = 0.3f;
		[SerializeField] private float _targetValue = 1.0f;
		[SerializeField] private bool _applyOnStart = false;

		public float AnimDuration {
			get {
				return _animDuration;
			}
			set {
				_animDuration = value;
			}
		}

		private float _startValue;

		void Awake() {
			if(_target == null) {
				_target = gameObject.GetComponent<CanvasGroup>();
			}
			if (_target == null) {
				_target = gameObject.AddComponent<CanvasGroup>();
				// A group created here starts dimmed, and 0.4 becomes the start value read just
				// below.
				_target.alpha = 0.4f;
			}
			_startValue = _target.alpha;
			if(_applyOnStart) {
				Apply(false);
			}
		}

		void OnEnable() {
			_target.alpha = _startValue;
		}
	
		public void OnPointerEnter(PointerEventData eventData) {
			Apply(true);
		}

		public void OnPointerExit(PointerEventData eventData) {
			Apply(false);
		}

		void Apply(bool useTarget) {
			Tweener.Begin(_target.gameObject, _animDuration).Opacity(useTarget ? _targetValue : _startValue);
		}

		public static UIAlphaOnHover ShowOnHover(GameObject objectToHover, CanvasGroup objectToShowOnHover) {
			bool hadGroup = objectToHover.GetComponent<CanvasGroup>() != null;
		    var result = objectToHover.GetOrAddComponent<UIAlphaOnHover>();
			// A group that Awake added to the hovered object during this call is destroyed, unless
			// it is the group to be shown, because it would no longer be the target.
			if (!hadGroup && result._target != null && result._target.gameObject == objectToHover && result._target != objectToShowOnHover) {
				Destroy(result._target);
			}
			// Set after Awake, so _startValue is taken again from the new target.
			result._target = objectToShowOnHover;
			result._startValue = objectToShowOnHover.alpha;
			return result;
		}
	}
}
