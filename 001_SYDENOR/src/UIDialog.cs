/*
 * Builds modal dialogs from popup prefabs. Static Show methods localize a message key, instantiate
 * the prefab named after the dialog type and reset it to a single OK button, with every button
 * wired to close with a result. Callers then chain fluent setters that choose the visible buttons,
 * their labels, an icon, the size and an exit callback. A click stores Result and starts closing,
 * the callback runs when the close animation ends, and IsDone turns true only on destroy. A static
 * set tracks dialogs between init and destroy, and the Extensions class adds small helpers for
 * buttons, graphics and game objects.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SYDENOR.UIStyle;
using SYDENOR.VTS;
using SYDENOR.VTS.PL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIDialog : UIPopup
    {
        /// <summary>
        /// Dialogs are added in InitWithSimpleOkMessage and removed in OnDestroy, so this holds
        /// every initialized dialog that has not been destroyed yet.
        /// </summary>
        public static HashSet<UIDialog> Instances { get; private set; }= new HashSet<UIDialog>();
        /// <summary>
        /// It starts as an empty lambda so Invoke needs no null check; static subscribers outlive
        /// any single dialog.
        /// </summary>
        public static event Action<UIDialog> OnShowDialog         = _ => { };
        /// <summary>
        /// Unlike OnShowDialog this may be null; it runs first during init, before any button is
        /// configured.
        /// </summary>
        public static Action<UIDialog>       OnPopupInit { get; set; }
        /// <summary>
        /// Chooses which response buttons SetDialogType shows; None also hides the validate and
        /// close buttons.
        /// </summary>
        public enum EType
        {
            None,
            OK,
            OKCancel,
            YesNo,
            YesNoCancel
        }
        
        [Header("UIDialog")]
        [SerializeField] RectTransform _container;
        [SerializeField] protected GameObject _contentIconContainer;
        [SerializeField] protected Transform _iconPrefabContainer;
        [SerializeField] protected Image _contentIcon;
        [SerializeField] private TMP_Text _titleTMP;
        [SerializeField] private TMP_Text _messageTMP;
        [SerializeField] private GameObject _scrollContainer;
        [SerializeField] private TMP_Text _scrollMessageTMP;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _validateButton;
        [SerializeField] private Button _noButton;
        [SerializeField] private Button _cancelButton;
        /// <summary>
        /// Indexed by EIcon's integer value, so it must hold at least three sprites in Question,
        /// Warning, Error order.
        /// </summary>
        [SerializeField] private Sprite[] _popupIcons;
        enum EIcon { Question, Warning, Error }
        
        /// <summary>
        /// Only SetDialogType assigns this, so a dialog left in its default OK setup has no exit
        /// callback.
        /// </summary>
        Action<EDialogResult> _callbackOnExit;
        /// <summary>
        /// These flags persist so that a later SetDialogType call does not show again a button that
        /// HideNoButton or HideCancelButton hid.
        /// </summary>
        bool _hideNoButton;
        bool _hideCancelButton;

        /// <summary>
        /// Defaults to Cancel, so a dialog closed by any path other than ClosePopup reports Cancel
        /// to its callback.
        /// </summary>
        public EDialogResult Result { get; private set; } = EDialogResult.Cancel;
        public Button ValidateButton => _validateButton;
        public Button NoButton       => _noButton;
        public Button CancelButton   => _cancelButton;
        public bool   Validated      => Result == EDialogResult.OK;
        public bool   Canceled       => Result == EDialogResult.Cancel;
        public bool   IsDone         { get; private set; }
        /// <summary>
        /// Each access builds a new WaitUntil for coroutines; it finishes when the dialog is
        /// destroyed, not when a button is clicked.
        /// </summary>
        public WaitUntil Wait        => new WaitUntil(() => IsDone);

        /// <summary>
        /// Adds a question icon and Yes/Cancel buttons; callbackIfYes runs only for the OK result.
        /// </summary>
        public static UIDialog ShowConfirmation(string messageKey, Action callbackIfYes, params object[] formatArgs)
            => Show(messageKey, formatArgs).SetConfirmation(callbackIfYes);

        public static UIDialog Show(string messageKey, params object[] formatArgs)
            => Show<UIDialog>(messageKey, formatArgs);

        public static UIDialog ShowNotLoc(string message)
            => ShowNotLoc<UIDialog>(message);

        public static T Show<T>(string messageKey, params object[] formatArgs) where T : UIDialog
        {
            // An empty array selects Loc.Get; any argument selects Loc.Format.
            if (formatArgs.Length == 0)
                return ShowNotLoc<T>(Loc.Get(messageKey));
            else
                return ShowNotLoc<T>(Loc.Format(messageKey, formatArgs));
        }

        public static T ShowNotLoc<T>(string message) where T : UIDialog
        {
            // The prefab path comes from the type name, e.g. Show<UIPlayerDialog> loads
            // "Popups/UIPlayerDialog", so each subclass needs a prefab with its own name.
            var popup = Prefabs.Instantiate<T>($"Popups/{typeof(T).Name}");
            popup.InitWithSimpleOkMessage(message);
            return popup;
        }
        
        /// <summary>
        /// Listeners are added here once, so later Set* calls only change visibility and labels and
        /// never add handlers.
        /// </summary>
        protected void InitWithSimpleOkMessage(string message)
        {
            OnPopupInit?.Invoke(this);
            
            // The title stays hidden until SetTitle or SetTitleNotLoc gives it non-empty text.
            _titleTMP?.SetActive(false);
            SetMessage(message);
            
            _validateButton.SetActive(true);
            _validateButton.Localize("OK");
            _noButton.SetActive(false);
            _cancelButton.SetActive(false);

            // All three buttons get player styling here, hidden ones included, so showing them
            // later needs no restyling.
            if (VTSInfos.PlayerMulti || VTSInfos.DedicatedPlayer)
            {
                SetPlayerStyleButton(_validateButton);
                SetPlayerStyleButton(_noButton);
                SetPlayerStyleButton(_cancelButton);
                SetPlayerTexts();
            }
 
            // A click only records the result and starts closing; the exit callback fires later,
            // from OnCloseAnimationEnd.
            _validateButton.AddListener(() => ClosePopup(EDialogResult.OK));
            _noButton.AddListener(     () => ClosePopup(EDialogResult.No));
            _cancelButton.AddListener( () => ClosePopup(EDialogResult.Cancel));
            
            // The close button is optional in the prefab and counts as Cancel.
            if (_closeButton != null)
                _closeButton.AddListener(() => ClosePopup(EDialogResult.Cancel));

            // Registration, animation duration and base Init all happen before OnShowDialog, so
            // subscribers get a registered, initialized dialog.
            Instances.Add(this);
            AnimDuration = 0.2f;
            Init();
            OnShowDialog.Invoke(this);
            
            void SetPlayerStyleButton(Button button)
            {
                button.SetPlayerStyle();
                button.SetContentStyle("player_content");
                button.SetHoverStyle("player_main_content");
            }
        }
        
        public UIDialog SetPlayerTexts()
        {
            // GetComponentsInChildren skips inactive objects, so texts that are shown later are
            // not covered unless this is called again.
            foreach (var tmpText in GetComponentsInChildren<TMP_Text>())
                tmpText.GetOrAddComponent<VTSPlayerTMPText>();

            return this;
        }

        public UIDialog SetTitle(string titleKey)             => SetTitleNotLoc(Loc.Get(titleKey));
        public UIDialog SetTitleNotLoc(string title)      
        {                               
            _titleTMP.text = title;     
            // A null or empty title hides the title object.
            _titleTMP.SetActive(!string.IsNullOrEmpty(title));
            return this;                
        }                               
        /// <summary>
        /// SetHeight copies the message once, so calling this after SetHeight updates only the
        /// hidden label.
        /// </summary>
        public void SetMessage(string message)
        {
            _messageTMP.text = message.ToNonBreakingSpaces();
        }
        
        public UIDialog SetOk(Action callbackOnExit)                                    => SetOk(null, callbackOnExit);
        public UIDialog SetOk(string okKey)                                             => SetOk(okKey, null);
        /// <summary>
        /// The result is ignored, so the callback also runs for Cancel from the close button.
        /// </summary>
        public UIDialog SetOk(string okKey, Action callbackOnExit)                      => SetDialogType(EType.OK, result => callbackOnExit?.Invoke(), okKey);

        public UIDialog SetYesNo(Action<bool> callbackOnExit)                        => SetYesNo(null, null, callbackOnExit);
        public UIDialog SetYesNo(string yesKey, string noKey)                        => SetYesNo(yesKey, noKey, null);
        /// <summary>
        /// The bool is true only for OK; the No button and the close button both give false.
        /// </summary>
        public UIDialog SetYesNo(string yesKey, string noKey, Action<bool> callbackOnExit)  => SetDialogType(EType.YesNo, result => callbackOnExit?.Invoke(result == EDialogResult.OK), yesKey, noKey);
        /// <summary>
        /// Passes the full result, so No can be told apart from Cancel given by the close button.
        /// </summary>
        public UIDialog SetYesNoWithResult(string yesKey, string noKey, Action<EDialogResult> callbackOnExit)  => SetDialogType(EType.YesNo, result => callbackOnExit?.Invoke(result), yesKey, noKey);
        
        public UIDialog SetConfirmation(Action callbackIfYes)                        => SetQuestionIcon().SetYesCancel(callbackIfYes);
        public UIDialog SetConfirmation(Action<bool> callbackOnExit)                 => SetQuestionIcon().SetYesCancel(callbackOnExit);
        
        public UIDialog SetYesCancel()                                               => SetOkCancel("Yes");
        public UIDialog SetYesCancel(Action callbackIfYes)                           => SetOkCancel("Yes", callbackIfOk: callbackIfYes);
        public UIDialog SetYesCancel(Action<bool> callbackOnExit)                    => SetOkCancel("Yes", callbackOnExit: callbackOnExit);
        
        /// <summary>
        /// The casts pick one overload, because a bare null fits both the string and the Action
        /// parameter of other overloads.
        /// </summary>
        public UIDialog SetOkCancel(string okKey)                                       => SetOkCancel(okKey, (string) null);
        public UIDialog SetOkCancel(string okKey, string cancelKey)                     => SetOkCancel(okKey, cancelKey, (Action<bool>) null);
        public UIDialog SetOkCancel(string okKey, string cancelKey, Action<bool> callbackOnExit)  => SetDialogType(EType.OKCancel, result => callbackOnExit?.Invoke(result == EDialogResult.OK), okKey, null, cancelKey);
        public UIDialog SetOkCancel(Action callbackIfOk)                                => SetOkCancel(null, null, callbackIfOk);
        public UIDialog SetOkCancel(string okKey, Action callbackIfOk)                  => SetOkCancel(okKey, null, callbackIfOk);
        /// <summary>
        /// The callback runs only for OK; Cancel and the close button skip it.
        /// </summary>
        public UIDialog SetOkCancel(string okKey, string cancelKey, Action callbackIfOk) => SetOkCancel(okKey, cancelKey, (ok) => { if (ok) callbackIfOk?.Invoke(); });
        public UIDialog SetOkCancel(Action<bool> callbackOnExit)                        => SetOkCancel(null, null, callbackOnExit);
        public UIDialog SetOkCancel(string okKey, Action<bool> callbackOnExit)          => SetOkCancel(okKey, null, callbackOnExit);

        public UIDialog SetYesNoCancel(Action<EDialogResult> callbackOnExit = null)
            => SetYesNoCancel(null, null, null, callbackOnExit);

        public UIDialog SetYesNoCancel(string yesKey, Action<EDialogResult> callbackOnExit = null)
            => SetYesNoCancel(yesKey, null, null, callbackOnExit);

        public UIDialog SetYesNoCancel(string yesKey, string noKey, Action<EDialogResult> callbackOnExit = null)
            => SetYesNoCancel(yesKey, noKey, null, callbackOnExit);

        public UIDialog SetYesNoCancel(string yesKey, string noKey, Action callbackIfYes, Action callbackIfNo)
            => SetYesNoCancel(yesKey, noKey, null, callbackIfYes, callbackIfNo);

        public UIDialog SetYesNoCancel(string yesKey, string noKey, string cancelKey, Action callbackIfYes, Action callbackIfNo)
            => SetYesNoCancel(yesKey, noKey, cancelKey, choice 
                =>
                {
                    // A Cancel result, from the Cancel or close button, invokes neither callback.
                    if (choice == EDialogResult.OK) callbackIfYes?.Invoke();
                    else if (choice == EDialogResult.No) callbackIfNo?.Invoke();
                });

        public UIDialog SetYesNoCancel(string yesKey, string noKey, string cancelKey, Action<EDialogResult> callbackOnExit = null)
            => SetDialogType(EType.YesNoCancel, callbackOnExit, yesKey, noKey, cancelKey);

        /// <summary>
        /// Replaces any earlier callback and recomputes every button; e.g. YesNo shows the validate
        /// button as "Yes" and the No button, and hides Cancel.
        /// </summary>
        UIDialog SetDialogType(EType type, Action<EDialogResult> callbackOnExit = null, string okYesKey = null, string noKey = null, string cancelKey = null)
        {
            _callbackOnExit = callbackOnExit;
            
            //OK Button
            if (type != EType.None)
            {
                _validateButton.SetActive(true);
                // Default label: "OK" for OK and OKCancel, "Yes" for YesNo and YesNoCancel.
                _validateButton.Localize(okYesKey ?? (type == EType.OK || type == EType.OKCancel ? "OK" : "Yes"));
                // The close button is shown whenever the validate button is.
                if (_closeButton != null)
                    _closeButton.SetActive(true);
            }
            else
            {
                _validateButton.SetActive(false);

                if (_closeButton != null)
                    _closeButton.SetActive(false);
            }
            
            //No Button
            if (type == EType.YesNoCancel || type == EType.YesNo)
            {
                _noButton.SetActive(!_hideNoButton);
                _noButton.Localize(noKey ?? "No");
            }
            else
                _noButton.SetActive(false);
            
            //Cancel Button
            if (type == EType.OKCancel || type == EType.YesNoCancel)
            {
                _cancelButton.SetActive(!_hideCancelButton);
                _cancelButton.Localize(cancelKey ?? "Cancel");
            }
            else
                _cancelButton.SetActive(false);

            return this;
        }
        
        public UIDialog SetQuestionIcon() => SetIcon(EIcon.Question);
        public UIDialog SetWarningIcon() => SetIcon(EIcon.Warning);
        public UIDialog SetErrorIcon() => SetIcon(EIcon.Error);
        /// <summary>
        /// The enum value is the array index, e.g. Warning reads _popupIcons[1].
        /// </summary>
        UIDialog SetIcon(EIcon icon) => SetIcon(_popupIcons[(int) icon]);
        public UIDialog SetIcon(Sprite sprite)
        {
            _contentIcon.sprite = sprite;
            // A null sprite hides the whole icon container.
            _contentIconContainer.SetActive(sprite != null);
            return this;
        }

        /// <summary>
        /// Puts an instantiated prefab into the icon container and hides the sprite Image; by
        /// default the instance is set not to block raycasts.
        /// </summary>
        public UIDialog SetIcon(string prefabName, bool blocksRaycast = false)
        {
            var instance = Prefabs.Instantiate(prefabName);
            instance.SetBlocksRaycasts(blocksRaycast);
            
            _iconPrefabContainer.Fit(instance);
            _contentIconContainer.SetActive(true);
            _iconPrefabContainer.gameObject.SetActive(true);
            _contentIcon.SetActive(false);
            return this;
        }
        
        public UIDialog AddPaddingToIcon()
        {
            var contentIconLayoutElement = _contentIconContainer.GetComponent<LayoutElement>();
            // Fixed minimum size of 110 by 90 for the icon area.
            contentIconLayoutElement.minWidth = 110;
            contentIconLayoutElement.minHeight = 90;
            return this;
        }
        
        public UIDialog SetWidth(float width)
        {
            // A zero or negative width leaves the size unchanged; the height is always kept.
            if (width > 0)
                _container.sizeDelta = new Vector2(width, _container.sizeDelta.y);
            return this;
        }
        
        /// <summary>
        /// Switches to a scrollable message of the given minimum height; call it after the message
        /// is set, since the text is copied only now.
        /// </summary>
        public UIDialog SetHeight(float height)
        {
            if (height > 0)
            {
                _scrollContainer.SetActive(true);
                _messageTMP.SetActive(false);
                
                _scrollMessageTMP.text = _messageTMP.text;
                
                _scrollContainer.GetComponent<LayoutElement>().minHeight = height;
                // A normalized position of 1 starts the scroll view at the top.
                _scrollContainer.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
            }
            
            return this;
        }

        public UIDialog SetHighCanvasSorting()
        {
            UIInputFieldVStrech.SetCanvasSortingAbove(PopupGameObject, 3);
            // Moves every child to the UI layer along with the popup.
            PopupGameObject.SetLayerRecursively(LayerMask.NameToLayer("UI"));
            return this;
        }

        public UIDialog HighlightValidateButton()
        {
            HighlightButton(_validateButton);
            return this;
        }

        public UIDialog HighlightNoButton()
        {
            HighlightButton(_noButton);
            return this;
        }

        public UIDialog HighlightCancelButton()
        {
            HighlightButton(_cancelButton);
            return this;
        }

        void HighlightButton(Button button)
        {
            // The style key depends on whether the player multi mode is active.
            button.SetStyle(VTSInfos.PlayerMulti ? "player_main_menu_selectable" : "selectable_main");

            // In the editor only a child named "Border" with a UIGraphicStyle is restyled;
            // otherwise the first child text gets UIPlayerStyle.
            if (VTSInfos.Editor)
            {
                var borderTransform = button.transform.Find("Border");
                if (borderTransform != null)
                {
                    var eventHandler = borderTransform.GetComponent<UIStyle.UIGraphicStyle>();
                    if (eventHandler != null)
                    {
                        eventHandler.SetStyleKey("main");
                    }
                }
            }
            else
            {
                button.GetComponentInChildren<TMP_Text>().GetOrAddComponent<UIPlayerStyle>();
            }
        }
        
        /// <summary>
        /// The flag also applies to later SetDialogType calls.
        /// </summary>
        public UIDialog HideNoButton()
        {
            _hideNoButton = true;
            _noButton.SetActive(false);
            return this;
        }

        public UIDialog HideCancelButton()
        {
            _hideCancelButton = true;
            _cancelButton.SetActive(false);
            return this;
        }

        public UIDialog HideCloseButton()
        {
            if (_closeButton != null)
                _closeButton.gameObject.SetActive(false);
            // Also clears ClosedWithBackground on the base popup.
            ClosedWithBackground = false;
            return this;
        }

        void Update()
        {
        }
        
        /// <summary>
        /// Result is set before Close so that OnCloseAnimationEnd passes the button's value to the
        /// callback.
        /// </summary>
        protected virtual void ClosePopup(EDialogResult result)
        {
            Result = result;
            Close();
        }
        
        /// <summary>
        /// The exit callback waits for the close animation to end instead of firing at the click.
        /// </summary>
        protected override void OnCloseAnimationEnd()
        {
            ExecuteEndCallback(Result);
        }
        
        protected virtual void ExecuteEndCallback(EDialogResult result)
        {
            _callbackOnExit?.Invoke(result);
        }
        
        void OnDestroy()
        {
            Instances.Remove(this);
            // IsDone is set only here, so Wait finishes at destruction, which may come after the
            // exit callback.
            IsDone = true;
        }
    }
    
    public static class Extensions
    {
        /// <summary>
        /// Each click shows a new dialog, so repeated clicks stack dialogs.
        /// </summary>
        public static void ShowDialogOnClick(this Button button, string messageKey) => button.AddListener(() => UIDialog.Show(messageKey));
        public static void SetStyle(this Graphic graphic, string styleKey)
        {
            // A missing style component logs a warning instead of throwing.
            if (graphic.TryGetComponent(out UIGraphicStyle uiTextStyle))
            {
                uiTextStyle.SetStyleKey(styleKey);
            }
            else
            {
                Debug.LogWarning($"Missing {nameof(UIGraphicStyle)}", graphic.gameObject);
            }
        }
        
        public static void DestroyAfterDelay(this MonoBehaviour monoBehaviour, float duration)
        {
            monoBehaviour.gameObject.DestroyAfterDelay(duration);
        }
        public static void DestroyAfterDelay(this GameObject gameObject, float duration)
        {
            gameObject.GetOrAddComponent<DestroyAfterDelay>().Init(duration);
        }
        public static void AddDoubleClickListener(this MonoBehaviour monoBehaviour, Action action)
        {
            monoBehaviour.gameObject.AddDoubleClickListener(action);
        }
        public static void AddDoubleClickListener(this GameObject gameObject, Action action)
        {
            // Assignment replaces any earlier double-click action on the same object instead of
            // adding to it.
            gameObject.GetOrAddComponent<UIDoubleClickListener>().OnDoubleClick = action;
        }
        
        public static void AddRightClickListener(this MonoBehaviour monoBehaviour, Action action)
        {
            monoBehaviour.gameObject.AddRightClickListener(action);
        }
        public static void AddRightClickListener(this GameObject gameObject, Action action)
        {
            // As with the double-click listener, this replaces the earlier action.
            gameObject.GetOrAddComponent<UIRightClickListener>().OnRightClick = action;
        }
    }
}
