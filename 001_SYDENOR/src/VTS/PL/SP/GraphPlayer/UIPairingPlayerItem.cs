/*
 * Displays a single pairing item (text and/or media preview) in one column and holds the snippet
 * through which links to it are drawn. Init registers the snippet with the shared link manager as
 * a source for left items or a target for right items, and lays the item out mirrored on the right
 * side. Hovering enlarges the item only while a link is being drawn that may end on it. Media
 * events are reported to the owning player through OnMediaAction so it can stop other items'
 * media. SuccessState drives the correction icon, which only left items keep.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.Medias;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIPairingPlayerItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Starts with an empty handler so it can be raised on items nobody subscribed to, such as
        /// trap items.
        /// </summary>
        public event Action<UIPairingPlayerItem> OnMediaAction = A => { };
        public PairingAnswer.PairingItem Item;

        #region State
        public enum ESuccessState
        {
            Unknown,
            OK,
            Wrong
        }
        private ESuccessState _state;
        /// <summary>
        /// Unknown hides the correction icon and OK or Wrong shows it in the matching state.
        /// </summary>
        public ESuccessState SuccessState
        {
            get => _state;
            set
            {
                _state = value;
                SetCorrectionIconActive(_state != ESuccessState.Unknown);
                _correctionIcon?.SetState(_state == ESuccessState.OK);
            }
        }
        #endregion

        #region Init & Behaviour
        [SerializeField]
        private RectTransform _background;

        [SerializeField]
        private UIMediaDisplayer _mediaDisplayer;
        private MediaElement _media;
        [SerializeField]
        private Button _enlargeButton;
        private UIMediaDisplayerWindow _displayerWindow;

        [SerializeField]
        private GameObject _textContainer;
        [SerializeField]
        private TMP_Text _text;

        [SerializeField]
        private UICorrectionIcon _correctionIcon;

        [SerializeField]
        private UIPairingSnippet _snippet;
        public UIPairingSnippet Snippet => _snippet;

        private UIPairingLinkManager _manager;

        /// <summary>
        /// Tracks the running hover tweens so a new hover can stop the previous one before scaling.
        /// </summary>
        private HashSet<Tweener> _tweeners = new HashSet<Tweener>();

        //Logic
        public void Init(PairingAnswer.PairingItem item, bool right, UIPairingLinkManager manager, bool displayText)
        {
            Item = item;

            // The icon is hidden at once; assigning Unknown below then only starts a tween to the
            // state it is already in.
            SetCorrectionIconActive(false, true);
            SuccessState = ESuccessState.Unknown;
            _text.LocalizedContentBind(Item.Text);


            _media = MediaManager.Instance.GetMediaByPath(Item.Media.Value);
            if (_media != null)
            {
                _mediaDisplayer.OnlyShowPreview = true;
                // The loaded preview gets its own material copy so setting _MainTexRatio to this
                // texture's aspect ratio does not change the material of other items.
                _mediaDisplayer.Load(_media, () =>
                {
                    _mediaDisplayer.RawImage.color = Color.white;

                    Material newMat = new Material(_mediaDisplayer.RawImage.material);
                    newMat.SetFloat("_MainTexRatio", _mediaDisplayer.RawImage.texture.GetAspectRatio());
                    _mediaDisplayer.RawImage.material = newMat;
                }, true, false, false);

                if (_mediaDisplayer.ProgressionPanel)
                {
                    // The progression panel is shown only for sounds, and its end state is
                    // reported through OnMediaAction.
                    _mediaDisplayer.ProgressionPanel.SetActive(_media.Type == EMediaType.Sound);
                    _mediaDisplayer.ProgressionPanel.OnStateChanged += OnProgressionPanelStateChanged;
                }

                // The enlarge button is shown only for movies.
                _enlargeButton?.SetActive(_media.Type == EMediaType.Movie);
                _enlargeButton?.AddListener(Enlarge);
            }
            else
            {
                _mediaDisplayer.gameObject.SetActive(false);
                _enlargeButton?.SetActive(false);
            }
            _background.gameObject.SetActive(displayText);
            _textContainer.SetActive(displayText);

            _manager = manager;
            // Right items register as link targets and left items as link sources. The assignment
            // below must come after Init has set the text container, because SetDisplay reads it.
            if (right)
            {
                _manager.RegisterToSnippet(_snippet);
            }
            else
            {
                _manager.RegisterFromSnippet(_snippet);
            }

            DisplayOnRight = right;
        }
        private void OnProgressionPanelStateChanged(UIProgressionPanel.EState state)
        {
            if (state == UIProgressionPanel.EState.EndReached)
            {
                OnMediaAction(this);
            }
        }

        private void SetCorrectionIconActive(bool active, bool instant = false)
        {
            if (_correctionIcon == null)
            {
                return;
            }

            if (instant)
            {
                _correctionIcon.GetOrAddComponent<CanvasGroup>().alpha = active ? 1 : 0;
            }
            else
            {
                Tweener.Begin(_correctionIcon.gameObject, 0.3f).Visibility(active);
            }
        }

        private bool UseMedia => _media != null;
        private bool DisplayOnRight
        {
            get => _displayOnRight;
            set
            {
                _displayOnRight = value;
                SetDisplay(_displayOnRight);
            }
        }
        private bool _displayOnRight;

        /// <summary>
        /// Right items reverse their child order so they mirror left items, and they destroy their
        /// correction icon. A left item with an inactive text container moves its icon to the first
        /// child position.
        /// </summary>
        private void SetDisplay(bool right)
        {
            HorizontalOrVerticalLayoutGroup group = GetComponent<HorizontalOrVerticalLayoutGroup>();

            group.reverseArrangement = right;
            group.childAlignment = right ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight;

            if (right)
            {
                Destroy(_correctionIcon.gameObject);
            }
            else if (!_textContainer.activeInHierarchy)
            {
                _correctionIcon.transform.SetAsFirstSibling();
            }
        }

        /// <summary>
        /// The media area is square at the item height. The center side padding is negative so the
        /// content reaches past the item's edge. For example, a height of 80 with media gives
        /// centerSpace 40, so a left item gets left padding -40 and right padding -36.
        /// </summary>
        public void SetHeight(float height)
        {
            LayoutElement layout = GetComponent<LayoutElement>();
            layout.preferredHeight = layout.minHeight = height;

            LayoutElement mediaLayout = _mediaDisplayer.GetComponent<LayoutElement>();
            mediaLayout.preferredHeight = mediaLayout.minHeight = mediaLayout.preferredWidth = mediaLayout.minWidth = height;


            var centerSpace = UseMedia ? Mathf.RoundToInt(height / 2) : -10;
            HorizontalLayoutGroup group = GetComponent<HorizontalLayoutGroup>();
            group.padding.left = -(DisplayOnRight ? 36 : centerSpace);
            group.padding.right = -(DisplayOnRight ? centerSpace : 36);
        }

        /// <summary>
        /// Disabling also resets any hover scale.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            _snippet.Interactable = interactable;
            if (!interactable)
            {
                OnHoverExit();
            }
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!Snippet.Interactable)
            {
                return;
            }
            OnHoverEnter();
        }
        /// <summary>
        /// Scales up only while the link manager is drawing and this snippet may receive the link.
        /// </summary>
        private void OnHoverEnter()
        {
            StopAnimation();
            if (_manager.IsDrawing && _manager.CanDrawTo(Snippet))
            {
                Scale(1.05f);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!Snippet.Interactable)
            {
                return;
            }
            OnHoverExit();
        }
        private void OnHoverExit()
        {
            StopAnimation();
            Scale(1);
        }

        private void StopAnimation()
        {
            foreach (var tweener in _tweeners)
            {
                tweener?.Stop();
            }
            _tweeners.Clear();
        }
        /// <summary>
        /// The background scales only vertically. The media is always scaled by an extra 1.1, so it
        /// rests at 1.1 and grows to 1.155 on hover.
        /// </summary>
        private void Scale(float scale)
        {
            _tweeners.Add(Tweener.Begin(_background.gameObject, 0.1f).ScaleY(scale));
            _tweeners.Add(Tweener.Begin(_mediaDisplayer.gameObject, 0.1f).Scale(scale * 1.1f));
        }
        #endregion

        #region Logic
        /// <summary>
        /// Raising the event with null makes the player stop every item's media, including windows
        /// already open, before the new window opens under the player.
        /// </summary>
        private void Enlarge()
        {
            OnMediaAction(null);
            
            _displayerWindow = Prefabs.Instantiate<UIMediaDisplayerWindow>();

            GetComponentInParent<UIPairingPlayer>().transform.AddChildNormalized(_displayerWindow, true);
            _displayerWindow.transform.FitParentRect();
            
            _displayerWindow.Init(_media);
        }
        public void StopMedia()
        {
            _mediaDisplayer.ProgressionPanel?.Stop();
            if (_displayerWindow != null)
            {
                _displayerWindow.Close();
            }
        }

        /// <summary>
        /// Used in SCORM interaction text. It returns the displayed text, otherwise the media name,
        /// otherwise an empty string.
        /// </summary>
        public string GetInfoName()
        {
            string textContent = _text.text;
            if (!string.IsNullOrEmpty(textContent))
            {
                return textContent;
            }

            if (_media != null)
            {
                return _media.Name.Value;
            }

            return "";
        }
        #endregion
    }
}
