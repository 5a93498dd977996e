/*
 * Destroys its own object when a button press and the following release both happen outside it and
 * outside the optional AllowOutsideClick transform. The press result is kept until the release, so
 * a press that starts inside never causes destruction.
 */
using UnityEngine;

namespace SYDENOR {
	public class UIAutoDestroyPanel : MonoBehaviour {
		[SerializeField] private bool _listenEvents = true;
		public bool ListenEvents {
			get {
				return _listenEvents;
			}
			set {
				_listenEvents = value;
			}
		}

		private bool _clickDownInside = false;
		public Transform AllowOutsideClick { get; set; }

		//
		// Lifecycle
		//

		void LateUpdate() {
			if(_listenEvents) {
				if(InputManager.Instance.ButtonPressedDown()) {
					_clickDownInside = IsClickInside();
				}
				if(InputManager.Instance.ButtonPressedUp()) {
					if(! _clickDownInside && ! IsClickInside()) {
						Destroy(gameObject);
					}
					_clickDownInside = false;
				}
			}
		}

		private bool IsClickInside() {
			return transform.IsPointerInside() || (AllowOutsideClick != null && AllowOutsideClick.IsPointerInside());
		}
	}
}
