/*
 * Opens and closes a panel by fading its CanvasGroup alpha between 0 and 1 and switching raycast
 * blocking. It also closes the panel when a click or scroll happens while the pointer is outside
 * it. Open and Close each stop any running fade, flip _isOpened and call the virtual hook. They
 * then either set the end state at once or start a coroutine. OnOpenEvent and OnCloseEvent fire
 * when the end state is reached, while OnCloseStartEvent fires as closing begins. _lerp holds fade
 * progress for both coroutines, and pointer hover gates the out-click check in Update.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR {
	[RequireComponent(typeof(CanvasGroup))]
	public class UIAutoCloseableGroup : MonoBehaviour , IPointerEnterHandler, IPointerExitHandler {
		//
		// Properties
		//

		public float AnimDuration { get; set; } = 0.2f;
		/// <summary>
		/// Open and Close return early when this already matches, so a repeated call does nothing
		/// and fires no event.
		/// </summary>
		[SerializeField] private bool _isOpened = true;
		public bool IsOpen { get { return _isOpened; } }

		[SerializeField] protected bool _destroyWhenClosed = false;
		[SerializeField] protected bool _hideOnClickOut = true;
		[SerializeField] protected bool _leftClickOnly = true;
		[SerializeField] protected bool _hideOnScrollOut = true;
		[SerializeField] protected RectTransform _allowedOutClick = null;

		/// <summary>
		/// Each event starts with an empty handler, so it can be invoked without a null check.
		/// </summary>
		public event System.Action OnOpenEvent = () => { };
		public event System.Action OnCloseEvent = () => { };
		public event System.Action OnCloseStartEvent = () => { };

		/// <summary>
		/// Fade progress from 0 (closed) to 1 (open), copied into the CanvasGroup alpha on each
		/// step.
		/// </summary>
		private float _lerp = 0;

		public RectTransform AllowedOutClick {
			get {
				return _allowedOutClick;
			}
			set {
				_allowedOutClick = value;
			}
		}

		/// <summary>
		/// Only Update sets this, when an outside click or scroll closes the group; nothing in this
		/// class resets it.
		/// </summary>
		public bool ClosedWithOutClick { get; private set; } = false;

		/// <summary>
		/// False at both 0 and 1, so it is true only partway through a fade.
		/// </summary>
		public bool IsAnimated { get { return _lerp > 0 && _lerp < 1; } }

		private bool _hovered = false;

		//
		// Pointer events
		//

		public void OnPointerEnter(PointerEventData data) {
			_hovered = true;
		}

		public void OnPointerExit(PointerEventData data) {
			_hovered = false;
		}

		//
		// Actions
		//

		public void Switch() {
			if(_isOpened) {
				Close();
			} else {
				Open();
			}
		}

		public void Open(bool instant = false) {
			if (_isOpened) {
				return;
			}
			// Stops a close fade in progress; the open fade then continues upward from the current
			// _lerp.
			StopAllCoroutines();
			_isOpened = true;
			OnOpen();

			// A zero or negative duration takes the instant path, so the coroutines never divide
			// by it.
			if (instant || AnimDuration <= 0) {
				var t = GetComponent<CanvasGroup>();
				t.blocksRaycasts = true;
				_lerp = 1;
				t.alpha = _lerp;
				OnOpenEvent();
			} else {
				StartCoroutine(Open_coroutine());
			}
		}

		protected virtual void OnOpen() {
		}

		public void Close() {
			Close(false);
		}

		public void Close(bool instant) {
			if (! _isOpened) {
				return;
			}
			StopAllCoroutines();
			_isOpened = false;
			OnClose();
			// Fires before any fading, while OnCloseEvent waits until alpha reaches 0.
			OnCloseStartEvent();
			if (instant || AnimDuration <= 0) {
				var t = GetComponent<CanvasGroup>();
				t.blocksRaycasts = false;
				_lerp = 0;
				t.alpha = _lerp;
				OnCloseEvent();
				if (_destroyWhenClosed) {
					Destroy(gameObject);
				}
			} else {
				StartCoroutine(Close_coroutine());
			}
		}

		protected virtual void OnClose() {
		}

		//
		// Coroutines
		//

		IEnumerator Open_coroutine() {
            var t = GetComponent<CanvasGroup>();
            t.blocksRaycasts = true;
            // Each frame adds fixedDeltaTime / AnimDuration. With a 0.02 fixed step and the
            // default 0.2, that is 0.1, so the fade takes ten frames.
            while (_lerp < 1) {
				_lerp += Time.fixedDeltaTime / AnimDuration;
				_lerp = Mathf.Clamp01(_lerp);
                t.alpha = _lerp;
                yield return new WaitForEndOfFrame();
            }
		    OnOpenEvent();
		}

		IEnumerator Close_coroutine() {
		    var t = GetComponent<CanvasGroup>();
            // Resyncs from the real alpha, so a close that interrupts an opening fade goes down
            // from where that fade stopped.
            _lerp = t.alpha;
            // Raycasts stop at once, so a fading panel no longer receives clicks.
            t.blocksRaycasts = false;
            while (_lerp > 0) {
				_lerp -= Time.fixedDeltaTime / AnimDuration;
				_lerp = Mathf.Clamp01(_lerp);
				t.alpha = _lerp;
                yield return new WaitForEndOfFrame();
            }
            OnCloseEvent();
            if(_destroyWhenClosed) {
				Destroy(gameObject);
			}
		}

		//
		// Out click
		//

		protected virtual void Update() {
			// Only an open group that the pointer is not over reacts; hovering prevents the
			// auto-close.
			if(! _hovered && _isOpened) {
				bool leftActionTrigged = false;

				if (_hideOnClickOut) {
					leftActionTrigged = _leftClickOnly ? InputManager.Instance.ButtonPressedDown(0) : InputManager.Instance.ButtonPressedDown();
				}
				if (_hideOnScrollOut) {
					// With _hideOnScrollOut set, any scroll movement also counts as a trigger.
					leftActionTrigged = leftActionTrigged || Input.mouseScrollDelta != Vector2.zero;
				}

				if (leftActionTrigged) {
					// A trigger whose control position lies inside the allowed rect is ignored;
					// with no allowed rect, every trigger closes the group.
					if(_allowedOutClick == null || ! _allowedOutClick.GetWorldRect().Contains(CanvasCoords.ControlPos)) {
						ClosedWithOutClick = true;
						Close();
					}
				}
			}
		}
	}
}
