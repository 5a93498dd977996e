/*
 * Base component for popups. Init wraps the popup in a stretched canvas under the shared popup
 * container, or in its own instantiated canvas when controller input is on. It optionally adds a
 * full-screen background, sizes the popup and plays a fade-and-scale opening tween. Input stays
 * blocked until that tween ends; then the background becomes clickable and subclasses are
 * notified. Close runs once: it disables input, notifies subclasses and plays a closing tween
 * whose callback destroys the wrapper. Static helpers create popups from prefabs by type name and
 * count or close the popups under the container.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIPopup : MonoBehaviour
    {
        [Header("Animation")]
        [SerializeField]
        protected bool _scaleAnim = true;

        /// <summary>
        /// Duration in seconds for the opening and closing tweens and for the background fade.
        /// </summary>
        public float AnimDuration { get; set; } = 0.3f;


        [Header("Close")]
        [SerializeField]
        private Button[] _closeButtons;

        /// <summary>
        /// The events start with empty delegates, so they are invoked below without a null check.
        /// </summary>
        public event System.Action OnOpenAnimationEndEvent = () => { };
        public event System.Action OnCloseAnimationEndEvent = () => { };
        public event System.Action OnCloseEvent = () => { };

        #region Properties

        public Button[] CloseButtons { get { return _closeButtons; } }

        public Color BackgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; } }

        public bool ClosedWithBackground { get { return _closedWithBackground; } set { _closedWithBackground = value; } }

        protected bool _bounceScale;
        [SerializeField]
        private InspectorSeparator _separator;

        /// <summary>
        /// Fetched lazily from UIPopupContainer. Init overwrites it with the new controller canvas
        /// when controller input is on, and after that canvas is destroyed the Unity null check
        /// makes the getter fetch the container again.
        /// </summary>
        private static Transform _popupContainer;
        public static Transform PopupContainer {
            get {
                if (_popupContainer == null) {
                    _popupContainer = UIPopupContainer.Instance.transform;
                }

                return _popupContainer;
            }
        }

        public GameObject PopupGameObject
        {
            get;
            private set;
        }

        private GameObject _fullBackground;
        private Button _fullBackgroundButton;

        public bool Closed {
            get;
            private set;
        }

        protected CanvasGroup _canvasGroup;

        /// <summary>
        /// The scale a popup opens from and shrinks to when closing, used only when _scaleAnim is
        /// set.
        /// </summary>
        private const float CLOSED_SCALE = 0.85f;
        /// <summary>
        /// Opacity the background fades to when opening.
        /// </summary>
        private const float BACKGROUND_ALPHA = 0.75f;

        private Coroutine _sizeCanvasCoroutine;
        #endregion

        
        #region PopupInit

        public void Init()
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            // The offsets are read before the popup is reparented, so the specific-size branch can
            // restore them afterward.
            Vector2 oldMinSize = rectTransform.offsetMin;
            Vector2 oldMaxSize = rectTransform.offsetMax;

            // Close buttons are wired here; a null entry is skipped and only logged when running
            // in the editor.
            foreach (Button closeButton in _closeButtons) {
                if (closeButton != null)
                {
                    closeButton.AddListener(Close);
                }
                else
                {
                    if (Application.isEditor)
                        Debug.LogError("Close button is null: " + GetType().Name);
                }
            }

         
            // With controller input the popup goes into its own canvas placed at the container's
            // position and rotation, and no background is created.
            if (AppInfos.useControllerInput)
            {
                Transform popupContainer = UIPopupContainer.Instance.transform;
                _popupContainer = Prefabs.Instantiate<RectTransform>("OVRCanvas");
                _popupContainer.SetPositionAndRotation(popupContainer.position, popupContainer.rotation);
                _popupContainer.AddChildNormalized(rectTransform);

                PopupGameObject = _popupContainer.gameObject;

            }
            else
            {
                // Otherwise a stretched wrapper is made under the container. The background is
                // added to it before the popup, so it sits behind the popup.
                PopupGameObject = new GameObject("PopupCanvas").AddComponent<RectTransform>().gameObject;

                PopupContainer.AddChildNormalized(PopupGameObject);
                PopupGameObject.transform.FitParentRect();

                if (_useBackground)
                {
                    _fullBackground = new GameObject("FullBackground");
                    _fullBackground.AddComponent<RectTransform>();
                    _fullBackground.SetTransparent();
                    // The image starts with the serialized colour; the tween after OnInit fades it
                    // to BACKGROUND_ALPHA.
                    _fullBackground.AddComponent<Image>().color = _backgroundColor;
                    PopupGameObject.transform.AddChildNormalized(_fullBackground);
                    _fullBackground.transform.FitParentRect();
                }


                PopupGameObject.transform.AddChildNormalized(transform);
            }

            // With both anchors at the center, the popup keeps its size but is clamped to the
            // wrapper. A 1200x600 popup in a 1000x800 wrapper gets offsets of ±500 by ±300, which
            // is 1000x600.
            if (rectTransform.anchorMin == Vector2.one / 2 && rectTransform.anchorMax == Vector2.one / 2) { //Middle anchor => dynamic size 
                Rect parentSize = ((RectTransform)PopupGameObject.transform).rect;
                Vector2 size = rectTransform.sizeDelta;
                Vector2 parentHalfSize = new Vector2(parentSize.width / 2, parentSize.height / 2);
                rectTransform.offsetMax = new Vector2(Mathf.Min(size.x / 2, parentHalfSize.x), Mathf.Min(size.y / 2, parentHalfSize.y));
                rectTransform.offsetMin = new Vector2(Mathf.Max(-size.x / 2, -parentHalfSize.x), Mathf.Max(-size.y / 2, -parentHalfSize.y));
            }
            else { //Specific size 
                // Any other anchoring is turned into a full stretch, with the saved offsets acting
                // as margins from the wrapper edges.
                rectTransform.localScale = Vector3.one;
                rectTransform.anchorMin = Vector3.zero;
                rectTransform.anchorMax = Vector3.one;
                rectTransform.offsetMin = oldMinSize;
                rectTransform.offsetMax = oldMaxSize;
            }

            // OnInit runs after layout but before the opening tween, so subclasses see the final
            // rect.
            OnInit();

            if (_fullBackground != null) {
                Tweener.Begin(_fullBackground, AnimDuration)
                    .Opacity(BACKGROUND_ALPHA)
                    .Smooth()
                    .SetDelay(0.01f);
            }

            // Raycasts stay blocked and alpha stays at zero until the tweens and OpenAnimationEnd,
            // so clicks during the fade-in are ignored.
            _canvasGroup = this.GetOrAddComponent<CanvasGroup>();
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.alpha = 0;

            if (_scaleAnim)
            {
                transform.SetLocalScale(CLOSED_SCALE);
            }

            // Fades in and scales to 1, bouncing if _bounceScale is set, then calls
            // OpenAnimationEnd.
            Tweener.Begin(gameObject, AnimDuration)
            .Visible()
            .Scale(1, _bounceScale)
            .Smooth()
            .SetDelay(0.01f)
            .SetCallback(OpenAnimationEnd);
        }

        protected virtual void OnInit()
        {

        }

        private void OpenAnimationEnd()
        {
            if (_fullBackground != null)
            {
                // The background button is added only after the popup has opened, so a click
                // during the opening tween cannot close it.
                _fullBackgroundButton = _fullBackground.AddComponent<Button>();
                _fullBackgroundButton.transition = UnityEngine.UI.Selectable.Transition.None;
                _fullBackgroundButton.AddListener(BackgroundClicked);
            }
            _canvasGroup.blocksRaycasts = true;

            OnOpenAnimationEnd();
            OnOpenAnimationEndEvent();
        }

        protected virtual void OnOpenAnimationEnd()
        {
        }


        /// <summary>
        /// With the default argument every non-null close button becomes non-interactable; passing
        /// true makes them interactable again.
        /// </summary>
        public void SetCloseButtonsNotInteractable(bool interactable = false)
        {
            foreach (Button closeButton in _closeButtons)
            {
                if (closeButton != null)
                {
                    closeButton.interactable = interactable;
                }
            }
        }

        #endregion


        #region PopupClose
        [Header("Background")]
        [SerializeField]
        private bool _useBackground = true;
        [SerializeField]
        private Color _backgroundColor = Color.white;
        [SerializeField]
        private bool _closedWithBackground = true;

        /// <summary>
        /// Subclasses can override this; the default closes only when ClosedWithBackground is set.
        /// </summary>
        protected virtual void BackgroundClicked()
        {
            if (_closedWithBackground)
            {
                Close();
            }
        }

        public void Close()
        {
            // Closed guards against a second run, for example from a close button and the
            // background in the same frame.
            if (Closed == false) {
                Closed = true;
                // Input, shortcut buttons, navigation and the background's listeners are all
                // disabled before OnClose and OnCloseEvent run.
                _canvasGroup.blocksRaycasts = false;
                this.DisableAllChildren<UIShortcutButton>();
                this.DisableAllChildren<UISelectableNavigation>();
                if (_fullBackgroundButton != null)
                {
                    _fullBackgroundButton.onClick.RemoveAllListeners();
                }
                OnClose();
                OnCloseEvent();

                // CloseAnimationEnd is attached to exactly one tween: to the background fade when
                // there is a background, otherwise to the popup's own tween.
                bool animOver = false;
                if (_fullBackground != null)
                {
                    Tweener.Begin(_fullBackground, AnimDuration)
                        .Hidden()
                        .Smooth()
                        .SetCallback(CloseAnimationEnd);

                    animOver = true;
                }

                // Without _scaleAnim the popup only fades and keeps a scale of 1.
                float closeScale = _scaleAnim ? CLOSED_SCALE : 1f;
                Tweener tweenGo = Tweener.Begin(gameObject, AnimDuration)
                .Hidden()
                .Scale(closeScale, false)
                .Smooth();

                if (!animOver)
                {
                    animOver = true;
                    tweenGo.SetCallback(CloseAnimationEnd);
                }
            }
        }

        protected virtual void OnClose()
        {
        }

        private void CloseAnimationEnd()
        {

            if (PopupGameObject != null)
            {
                // Destroying the wrapper also removes the popup and the background, which are its
                // children.
                GameObject.Destroy(PopupGameObject);
            }

            OnCloseAnimationEnd();
            OnCloseAnimationEndEvent();

            if (AppInfos.useControllerInput)
            {
                GameObject.Destroy(PopupGameObject);

            }
            
        }

        protected virtual void OnCloseAnimationEnd()
        {
        }
        #endregion

        #region CreatePopup

        public static TPopup CreatePopup<TPopup>() where TPopup : UIPopup
        {
            // The prefab name defaults to the class name, so CreatePopup<MyPopup>() instantiates
            // "MyPopup".
            return CreatePopup<TPopup>(typeof(TPopup).Name);
        }

        public static TPopup CreatePopup<TPopup>(string prefabName) where TPopup : UIPopup
        {
            TPopup popup = Prefabs.Instantiate<TPopup>(prefabName);

            popup.Init();

            return popup;
        }

        /// <summary>
        /// The caller's variable is cleared as soon as Close starts; the popup itself is destroyed
        /// only when its closing tween ends.
        /// </summary>
        public static void CloseAndForgetPopup<T>(ref T popup) where T : UIPopup
        {
            if (popup != null) {
                popup.Close();
                popup = null;
            }
        }

        public static bool AnyPopupExists {
            get {
                // Every active UIPopup under the container counts, including ones still playing
                // their closing tween.
                return PopupContainer != null && PopupContainer.GetComponentInChildren<UIPopup>() != null;
            }
        }

        public static bool NoPopup {
            get {
                return !AnyPopupExists;
            }
        }

        public static int PopupCount {
            get
            {
                return PopupContainer.GetComponentsInChildren<UIPopup>().Length;
            }
        }

        public static bool SinglePopup {
            get {
                // True for zero popups as well as for one.
                return PopupCount <= 1;
            }
        }

        public static void CloseAllPopup() {
            // Close ignores popups that are already closing, so calling this repeatedly starts
            // each closing tween only once.
            foreach (UIPopup popup in PopupContainer.GetComponentsInChildren<UIPopup>()) {
                popup.Close();
            }
        }

        /// <summary>
        /// Moves the popup into another container and stretches it to fill that container, then
        /// destroys the old wrapper together with the background it holds.
        /// </summary>
        public void AttachPopup(Transform container) {
            transform.SetParent(container);

            transform.FitParentRect();

            if (PopupGameObject != null)
            {
                Destroy(PopupGameObject);
            }
        }
        #endregion
    }
}
