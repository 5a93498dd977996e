/*
 * An abstract Unity UI component that lays out, styles and animates one interactive zone described
 * by an EditInteractiveZoneData. Apply is the entry point. On the first call for a visible zone it
 * sets the zone up instantly at zero opacity. Later calls, and the fade-in, go through a Tweener
 * whose interpolators animate position, size, rotation, opacity, fill, text margins and colors
 * over the given duration. Subclasses decide how floats, colors, texts and medias are resolved
 * from data and expressions, while pointer enter and exit switch the hovered state and re-run only
 * the state colors and hovered media. A zone placed in a SceneryMedia is fitted to that media's
 * canvas and skips its own layout; other zones re-apply layout and style after a screen-resolution
 * change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.SceneMedia;
namespace SYDENOR.VTS.Graphs
{
    /// <summary>
    /// Derived classes must call Init before Apply, because Init caches the RectTransform and
    /// CanvasGroup that every layout and visibility step writes to.
    /// </summary>
    public abstract class UIInteractiveZone : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        protected RectTransform _rectTransform;
        private CanvasGroup _canvasGroup;
        [SerializeField] private Image _mask;
        [SerializeField] protected Image _background;
        [SerializeField] protected UnityEngine.UI.Button _button;
        /// <summary>
        /// Last pointer state; it only counts as hovered when the zone is also clickable (see
        /// Hovered).
        /// </summary>
        protected MediaStyle.EStyleState _currentState;

        public EditInteractiveZoneData EditZone { get; protected set; }

        protected UIMediaDisplayer _mediaDisplayer;
        protected UIMediaDisplayer _hoveredDisplayer;
        private TMP_Text _textDisplayer;
        private UITooltipTrigger _tooltip;

        /// <summary>
        /// Created by StartAnimation only when the duration is positive; while it is null, every
        /// Apply step assigns its values instantly instead of adding interpolators.
        /// </summary>
        private Tweener _tweener;
        /// <summary>
        /// Holds the latest color interpolator per graphic, so an instant color change can also
        /// move the end of an animation still running on that graphic.
        /// </summary>
        private Dictionary<Graphic, ColorInterpolator> _colorInterpolators;
        
        /// <summary>
        /// Stored by StartAnimation(duration, smooth) and reused by the parameterless overload and
        /// by the delayed destroy in ApplyVisibility.
        /// </summary>
        private float _duration;
        private bool _smooth = true;

        protected bool _needRefresh;

        /// <summary>
        /// The parent must carry a RectTransform; its size is the basis of GetRatio.
        /// </summary>
        private RectTransform Parent
        {
            get => _rectTransform.parent.GetComponent<RectTransform>();
        }

        /// <summary>
        /// True after SetSceneryMedia. Such zones are fitted to the media canvas, so ApplyTransform
        /// and resolution refreshes leave their layout alone.
        /// </summary>
        public bool InMediaSlot
        {
            get
            {
                return ParentSceneryMedia != null;
            }
        }

        /// <summary>
        /// When true, hiding the zone also destroys its GameObject, unless the caller passes
        /// allowDestroy as false.
        /// </summary>
        protected bool _destroyedWhenHidden = true;

        private bool Hovered
        {
            get => _currentState == MediaStyle.EStyleState.Hovered && _clickable;
        }

        protected SceneryMedia ParentSceneryMedia { get; private set; }
        
        /// <summary>
        /// Records whether this zone set the pointing-hand cursor, so SetCursor(false) only resets
        /// a cursor the zone itself set.
        /// </summary>
        private bool _cursorSetted;

        protected bool _clickable;

        /// <summary>
        /// Values are in reference-screen units and are computed by ApplyTransform. On a
        /// horizontally stretched axis Position.x is the left inset and Size.x the right inset. On
        /// a vertically stretched axis Position.y is the top inset and Size.y the bottom inset.
        /// </summary>
        public Vector2 Position { get; private set; }
        public Vector2 Size { get; private set; }
        /// <summary>
        /// Added to the position data the next time ApplyTransform runs.
        /// </summary>
        public Vector2 Translation { get; set; }

        public Vector2 ZoneSize
        {
            get
            {
                // On a stretched axis both insets are taken from the reference size, e.g. a
                // reference width of 1920 with insets 100 and 200 gives 1620; otherwise Size is
                // used as is.
                return new Vector2(
                    EditZone.IsHStretched ? InteractiveZoneGlobalData.ScreenReferenceSize.x - Size.x - Position.x : Size.x,
                    EditZone.IsVStretched ? InteractiveZoneGlobalData.ScreenReferenceSize.y - Size.y - Position.y : Size.y);
            }
        }

        public Vector2 RelativePosition
        {
            get
            {
                Vector2 zoneSize = ZoneSize;
                // Finds the zone's lower-left corner by removing the pivot share of the size on
                // unstretched axes, then adds the anchor offset. It divides by the room left for
                // movement and flips y so it counts from the top. Example: reference 1920x1080,
                // anchor (0,0), pivot (0.5,0.5), size 200x100 at (960,540) gives (860,490) /
                // (1720,980) = (0.5,0.5). An axis where the zone is as large as the reference
                // divides by zero.
                Vector2 relativePosition = new Vector2(Position.x - (EditZone.IsHStretched ? 0 : zoneSize.x * EditZone.Pivot.x),
                    Position.y - (EditZone.IsVStretched ? 0 : zoneSize.y * EditZone.Pivot.y));
                relativePosition = relativePosition +
                                   InteractiveZoneGlobalData.ScreenReferenceSize * EditZone.AnchorMin;
                // ReSharper disable once PossibleLossOfFraction
                relativePosition = relativePosition / (InteractiveZoneGlobalData.ScreenReferenceSize - zoneSize);
                // ReSharper disable once PossibleLossOfFraction
                relativePosition = new Vector2(relativePosition.x, 1 - relativePosition.y);
                // The result is a 0 to 1 fraction per axis, e.g. a corner at (0,0) returns (0,1).
                return relativePosition;
            }
        }
        
        public Vector2 ZoneCenter
        {
            get
            {
                Vector2 zoneSize = ZoneSize;
                // The corner plus half the zone size minus half the reference size gives the zone
                // center's offset from the screen center. Example: the 200x100 zone at (960,540)
                // above gives (860,490) + (-860,-490) = (0,0).
                return new Vector2(Position.x - (EditZone.IsHStretched ? 0 : zoneSize.x * EditZone.Pivot.x),
                    Position.y - (EditZone.IsVStretched ? 0 : zoneSize.y * EditZone.Pivot.y))
                    + (InteractiveZoneGlobalData.ScreenReferenceSize * EditZone.AnchorMin)
                    + (zoneSize - InteractiveZoneGlobalData.ScreenReferenceSize) * 0.5f;
            }
        }

        protected void Init()
        {
            _rectTransform = transform.GetComponent<RectTransform>();
            _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
            // Matched by the unsubscribe in Dispose.
            PersistentSingleton<UnityPersistent>.Instance.OnScreenResolutionChanged += OnScreenResolutionChanged;
        }
        
        private void OnScreenResolutionChanged()
        {
            // Zones in a media slot follow their canvas, so only free zones re-apply their layout.
            if (!InMediaSlot)
            {
                Refresh();
            }
        }
        
        private void Refresh()
        {
            StartCoroutine(Refresh_coroutine());
        }
        
        private IEnumerator Refresh_coroutine()
        {
            // Waits until the end of the frame, after layout has run for the new resolution, then
            // re-applies transform and style instantly without animating.
            yield return new WaitForEndOfFrame();
            ApplyTransform(true);
            ApplyStyle(true);
        }

        public void Apply(EditInteractiveZoneData data, float duration, bool forceHide = false, bool smooth = true, UnityAction executeOnClick = null)
        {
            // The first call (no EditZone yet) on a visible zone names the GameObject after its
            // zone ID and sets its opacity to zero without destroying it. It then lays out the
            // zone, binds the click action and styles it instantly, so the fade-in started below
            // animates only opacity. A zone hidden on its first call skips this setup.
            bool init = EditZone == null;
            EditZone = data;
            bool isHidden = forceHide || EditZone.Hide.Value;

            if (init && !isHidden)
            {
                name = $"Zone_{EditZone.ZoneID.Value}";
                ApplyVisibility(false, true, false);
                ApplyTransform(true);
                ApplyClickable(executeOnClick);
                ApplyStyle(true);
            }

            StartAnimation(duration, smooth);
            // Runs on every call. A hidden zone fades or snaps to zero and may be destroyed, then
            // returns before any layout work; a visible one fades in from its current opacity.
            ApplyVisibility(!isHidden, false);

            if (isHidden) return;
            if (!init)
            {
                // Later calls animate layout and style changes on the tweener started just above,
                // if the duration was positive.
                ApplyTransform();
                ApplyClickable(executeOnClick);
                ApplyStyle();
            }
        }

        /// <summary>
        /// Re-applies layout, clickability and style without starting a new animation; when a
        /// tweener exists, the changes are added to it as interpolators.
        /// </summary>
        public void RefreshAll()
        {
            ApplyTransform();
            ApplyClickable();
            ApplyStyle();
        }
        
        public void StartAnimation(float duration, bool smooth = true)
        {
            _duration = duration;
            _smooth = smooth;
            StartAnimation();
        }

        public void StartAnimation()
        {
            // A zero or negative duration starts nothing and leaves _tweener as it was.
            if (_duration <= 0)
            {
                return;
            }

            _tweener = Tweener.Begin(gameObject, _duration)
                .SetIgnoreTimeScale(false);
            if (_smooth)
            {
                _tweener.Smooth(true, true, 2);
            }
        }

        /// <summary>
        /// The target rect is computed in reference units and scaled by GetRatio, and only the rect
        /// properties that actually change get set or tweened. Offsets, anchoredPosition and
        /// sizeDelta depend on each other. So the targets are first written to the live
        /// RectTransform to let Unity derive all four values, which are read back. The originals
        /// are then restored, and each property is moved from its original value to the derived
        /// one.
        /// </summary>
        protected virtual void ApplyTransform(bool instant = false)
        {
            if (InMediaSlot) return;
            // With no tweener there is nothing to animate onto, so the change is applied at once.
            if (_tweener == null) instant = true;
            // Parent size divided by reference size, e.g. a 960x540 parent with a 1920x1080
            // reference gives (0.5,0.5).
            Vector2 ratio = GetRatio();
            _rectTransform.SetPivot(EditZone.Pivot);
            _rectTransform.SetAnchors(EditZone.AnchorMin, EditZone.AnchorMax);

            Position = new Vector2(GetFloat(EditZone.XPosData, EditZone.XPosExpression) + Translation.x, 
                GetFloat(EditZone.YPosData, EditZone.YPosExpression) + Translation.y);
            Size = new Vector2(GetFloat(EditZone.XSizeData, EditZone.XSizeExpression), 
                GetFloat(EditZone.YSizeData, EditZone.YSizeExpression));

            //Apply clone
            Vector2 initialOffsetMin = _rectTransform.offsetMin;
            Vector2 initialOffsetMax = _rectTransform.offsetMax;
            Vector2 initialPosition = _rectTransform.anchoredPosition;
            Vector2 initialSizeDelta = _rectTransform.sizeDelta;

            if (EditZone.IsHStretched)
            {
                // Stretched horizontally: Position.x becomes the left inset and Size.x the right
                // inset, both scaled by the width ratio.
                _rectTransform.offsetMin = new Vector2(Position.x * ratio.x, _rectTransform.offsetMin.y);
                _rectTransform.offsetMax = new Vector2(-Size.x * ratio.x, _rectTransform.offsetMax.y);
            }
            else
            {
                // Unstretched horizontal values are scaled by the height ratio, like the vertical
                // ones, so a fixed-size zone keeps its aspect and scales with the parent's height.
                _rectTransform.anchoredPosition = new Vector2(Position.x * ratio.y, _rectTransform.anchoredPosition.y);
                _rectTransform.sizeDelta = new Vector2(Size.x * ratio.y, _rectTransform.sizeDelta.y);
            }

            if (EditZone.IsVStretched)
            {
                // Stretched vertically: Size.y is the bottom inset and Position.y the top inset,
                // the reverse order of the horizontal case.
                _rectTransform.offsetMin = new Vector2(_rectTransform.offsetMin.x, Size.y * ratio.y);
                _rectTransform.offsetMax = new Vector2(_rectTransform.offsetMax.x, -Position.y * ratio.y);
            }
            else
            {
                _rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, Position.y * ratio.y);
                _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, Size.y * ratio.y);
            }

            //Save next state
            Vector2 finalOffsetMin = _rectTransform.offsetMin;
            Vector2 finalOffsetMax = _rectTransform.offsetMax;
            Vector2 finalPosition = _rectTransform.anchoredPosition;
            Vector2 finalSizeDelta = _rectTransform.sizeDelta;

            //Reset
            _rectTransform.offsetMin = initialOffsetMin;
            // Restoring the originals makes each value below start from where the zone was, not
            // from the target.
            _rectTransform.offsetMax = initialOffsetMax;
            _rectTransform.anchoredPosition = initialPosition;
            _rectTransform.sizeDelta = initialSizeDelta;
            

            // Unchanged properties are skipped so no idle interpolator is added. Otherwise the
            // target is set directly when instant, or a Vector2 interpolator runs from the
            // original to the target.
            void SetPropertyAnimation(Vector2 source, Action<Vector2> setter, Vector2 target)
            {
                if (source == target)
                {
                    return;
                }

                if (instant)
                {
                    setter(target);
                }
                else
                {
                    _tweener.AddInterpolator(new Vector2Interpolator(source, target, setter: v => setter(v)));
                }
            }
            
            SetPropertyAnimation(initialPosition, v => _rectTransform.anchoredPosition = v, finalPosition);
            SetPropertyAnimation(initialSizeDelta, v => _rectTransform.sizeDelta = v, finalSizeDelta);
            SetPropertyAnimation(initialOffsetMin, v => _rectTransform.offsetMin = v, finalOffsetMin);
            SetPropertyAnimation(initialOffsetMax, v => _rectTransform.offsetMax = v, finalOffsetMax);


            // Rotation about Z in degrees; it is tweened through RotationZ when not instant.
            float rotation = GetFloat(EditZone.Rotation, EditZone.RotationExpression);

            if (instant)
            {
                transform.localEulerAngles = new Vector3(0, 0, rotation);
            }
            else
            {
                _tweener.RotationZ(rotation);
            }
        }

        /// <summary>
        /// Showing recomputes clickability from data, while hiding disables the button first so a
        /// fading zone cannot be clicked. When destruction applies, an instant hide destroys the
        /// GameObject at once. An animated hide sets TryToDestroy as the tweener callback and also
        /// schedules DestroyAfterDelay with the stored duration.
        /// </summary>
        public void ApplyVisibility(bool display, bool instant = false, bool allowDestroy = true)
        {
            instant = instant || _tweener == null;
            if (display)
            {
                ApplyClickable();
            }
            else
            {
                ApplyClickable(false);
            }

            float targetOpacity = display ? 1 : 0;

            if (instant)
            {
                _canvasGroup.alpha = targetOpacity;
            }
            else
            {
                _tweener.Opacity(targetOpacity);
            }

            if (_destroyedWhenHidden && !display && allowDestroy)
            {
                if (instant)
                {
                    TryToDestroy();
                }
                else
                {
                    _tweener.SetCallback(TryToDestroy);
                    gameObject.DestroyAfterDelay(_duration);
                }
            }
        }

        private void TryToDestroy()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Creates or removes the normal media, hovered media and text children to match the style,
        /// each kept across calls and removed once its source is empty. It then sets the mask fill,
        /// loads the medias, styles the text and updates the tooltip. It finishes with the state
        /// colors.
        /// </summary>
        protected void ApplyStyle(bool instant = false)
        {
            MediaStyle style = EditZone.Style;
            MediaStyleState normalState = style.NormalState;
            MediaStyleState hoveredState = style.HoveredState;
            Material transparentMaterial = Resources.Load<Material>("TransparentMat");


            if (!normalState.MediaReference.IsNullOrEmpty)
            {
                if (_mediaDisplayer == null)
                {
                    _mediaDisplayer = CreateDisplayer();
                    _mediaDisplayer.name = "Image";
                    
                    // Zones in a media slot draw their media with the TransparentMat resource
                    // material.
                    if (InMediaSlot) _mediaDisplayer.RawImage.material = transparentMaterial;
                }
            }
            else if (_mediaDisplayer)
            {
                Destroy(_mediaDisplayer.gameObject);
                _mediaDisplayer = null;
            }

            // A hovered displayer exists only for a clickable zone whose hovered media is set and
            // differs from the normal media; otherwise the normal media stays shown on hover.
            if (_clickable && !hoveredState.MediaReference.IsNullOrEmpty 
                           && hoveredState.MediaReference.Value != normalState.MediaReference.Value)
            {
                if (_hoveredDisplayer == null)
                {
                    _hoveredDisplayer = CreateDisplayer();
                    _hoveredDisplayer.gameObject.SetBlocksRaycasts(false);
                    _hoveredDisplayer.name = "Hovered";
                    if (InMediaSlot) _hoveredDisplayer.RawImage.material = transparentMaterial;

                }
            }
            else if (_hoveredDisplayer)
            {
                Destroy(_hoveredDisplayer.gameObject);
                _hoveredDisplayer = null;
            }

            if (!style.TextDisplayed.GetText().IsNullOrEmpty)
            {
                if (_textDisplayer == null)
                {
                    // The text is parented under the mask and fitted to it, does not catch
                    // raycasts and may overflow its rect.
                    _textDisplayer = new GameObject().AddComponent<TextMeshProUGUI>();
                    _textDisplayer.name = "Text";
                    _textDisplayer.overflowMode = TextOverflowModes.Overflow;
                    _textDisplayer.raycastTarget = false;
                    _mask.transform.AddChildReset(_textDisplayer.transform);
                    _textDisplayer.transform.FitParentRect();
                }
            }
            else if (_textDisplayer)
            {
                Destroy(_textDisplayer.gameObject);
                _textDisplayer = null;
            }

            // FillMethod 0 to 5 select a filled mask. 0 is horizontal from the left, 1 vertical
            // from the bottom, 2 horizontal from the right and 3 vertical from the top. 4 and 5
            // are radial 360 from the top, clockwise and counterclockwise. Any other value gives a
            // simple, unfilled image.
            switch (EditZone.FillMethod.Value)
            {
                default:
                    _mask.type = Image.Type.Simple;
                    break;
                case 0:
                    _mask.type = Image.Type.Filled;
                    _mask.fillMethod = Image.FillMethod.Horizontal;
                    _mask.fillOrigin = 0;
                    break;
                case 1:
                    _mask.type = Image.Type.Filled;
                    _mask.fillMethod = Image.FillMethod.Vertical;
                    _mask.fillOrigin = 0;
                    break;
                case 2:
                    _mask.type = Image.Type.Filled;
                    _mask.fillMethod = Image.FillMethod.Horizontal;
                    _mask.fillOrigin = 1;
                    break;
                case 3:
                    _mask.type = Image.Type.Filled;
                    _mask.fillMethod = Image.FillMethod.Vertical;
                    _mask.fillOrigin = 1;
                    break;
                case 4:
                    _mask.type = Image.Type.Filled;
                    _mask.fillMethod = Image.FillMethod.Radial360;
                    _mask.fillOrigin = 2;
                    _mask.fillClockwise = true;
                    break;
                case 5:
                    _mask.type = Image.Type.Filled;
                    _mask.fillMethod = Image.FillMethod.Radial360;
                    _mask.fillOrigin = 2;
                    _mask.fillClockwise = false;
                    break;
            }

            float fillAmount = GetFloat(EditZone.FillAmount, EditZone.FillAmountExpression);
            // Kept in 0 to 1, e.g. 1.4 becomes 1 and -0.2 becomes 0.
            fillAmount = Mathf.Clamp01(fillAmount);
            if (instant || _tweener == null)
            {
                _mask.fillAmount = fillAmount;
            }
            else
            {
                // Animated from the mask's current fill amount.
                _tweener.AddInterpolator(new FloatInterpolator(_mask.fillAmount, fillAmount,
                    setter: v => _mask.fillAmount = v));
            }
            
            // The flips become negative scale axes on image displayers only; video displayers keep
            // their scale.
            bool hflip = EditZone.HFlip.Value;
            bool vflip = EditZone.VFlip.Value;

            //Generate element scale to apply on displayer in case of images
            Vector3 scale = new Vector3(hflip ? -1 : 1, vflip ? -1 : 1, 1);

            if (_mediaDisplayer)
            {
                // Started on the VTSEngine instance rather than on this component; LoadMedia
                // returns early when the displayer already shows that media.
                VTSEngine.Instance.StartCoroutine(LoadMedia(_mediaDisplayer, normalState));

                // Reordering on every call leaves normal media, then hovered media, then text as
                // the last children of the mask, so the text draws on top.
                _mediaDisplayer.transform.SetAsLastSibling();

                if (!_mediaDisplayer.IsVideo)
                {
                    _mediaDisplayer.transform.localScale = scale;
                }
            }
            
            if (_hoveredDisplayer)
            {
                VTSEngine.Instance.StartCoroutine(LoadMedia(_hoveredDisplayer, hoveredState));

                _hoveredDisplayer.transform.SetAsLastSibling();

                if (!_hoveredDisplayer.IsVideo)
                {
                    _hoveredDisplayer.transform.localScale = scale;
                }
            }

            if (_textDisplayer)
            {
                _textDisplayer.transform.SetAsLastSibling();
                _textDisplayer.ForceDestroyAllBinds();
                SetText(_textDisplayer, style.TextDisplayed);
                _textDisplayer.enableAutoSizing = style.BestFit.Value;
               
                string fontName = style.Font.Value;
                // An empty style font falls back to the project's font.
                if (string.IsNullOrEmpty(fontName))
                {
                    fontName = VTSEngine.Instance.Project.Font.Value;
                }

                //Generate font
                TMP_FontAsset fontAsset = null;
                bool isFontBold = false;
                if (fontAsset == null)
                {
                    if (style.Light)
                    {
                        fontAsset = PersistentSingleton<EngineAssets>.Instance.GetLightFont(fontName);
                    }
                    else
                    {
                        fontAsset = PersistentSingleton<EngineAssets>.Instance.GetTMPFont(fontName);
                        isFontBold = true;
                    }
                }

                if (style.Light)
                {
                    _textDisplayer.fontWeight = FontWeight.Light;
                }

                _textDisplayer.font = fontAsset;
                // The style's FontStyle is used only with the regular TMP font; light fonts always
                // get Normal.
                _textDisplayer.fontStyle = isFontBold ? style.FontStyle : FontStyles.Normal;
                ApplyTextSizes(instant);
                _textDisplayer.alignment = style.GetTextAlignmentOptions();
                _textDisplayer.SetLineSpacing(style.LineSpacing.Value);
                _textDisplayer.SetShadow(style.TextShadow.Value);
            }

            // The tooltip trigger is added to the button when first needed and removed when the
            // tooltip text is empty.
            var tooltip = GetToolTip(style.Tooltip);
            if (!string.IsNullOrEmpty(tooltip))
            {
                if (_tooltip == null)
                {
                    _tooltip = _button.GetOrAddComponent<UITooltipTrigger>();
                }

                _tooltip.Text = tooltip;
            }
            else if (_tooltip != null)
            {
                Destroy(_tooltip);
                _tooltip = null;
            }
            
            ApplyStyleState(instant);
        }

        protected virtual string GetToolTip(TextModel source)
        {
            return source.GetText().Value;
        }
        
        /// <summary>
        /// Padding is scaled per axis, left and right by the width ratio and top and bottom by the
        /// height ratio. The base font size is FontSize x 3 x height ratio, rounded, e.g. 10 at
        /// ratio 0.5 gives 15. Auto-sizing may then range from min(6, base) up to the base size.
        /// </summary>
        protected void ApplyTextSizes(bool instant = false)
        {
            if (!(_textDisplayer)) return;
            Vector2 ratio = GetRatio();
            MediaStyle style = EditZone.Style;
            Vector4 margin = new Vector4(style.LeftPadding.Value * ratio.x, style.TopPadding.Value * ratio.y,
                style.RightPadding.Value * ratio.x, style.BottomPadding.Value * ratio.y);
            if (instant || _tweener == null)
            {
                _textDisplayer.margin = margin;
            }
            else
            {
                // The setter checks the text still exists, since the tween can outlive it.
                _tweener.AddInterpolator(new Vector4Interpolator(_textDisplayer.margin, margin,
                    v => { if (_textDisplayer) _textDisplayer.margin = v; }));
            }

            int defaultFontSize = Mathf.RoundToInt(style.FontSize.Value * 3 * ratio.y);
            _textDisplayer.fontSize = defaultFontSize;
            _textDisplayer.fontSizeMin = Mathf.Min(6, defaultFontSize);
            _textDisplayer.fontSizeMax = defaultFontSize;
        }

        /// <summary>
        /// Applies state colors to background, normal media, hovered media and text. The default of
        /// instant is true, so pointer enter and exit, through SetState, switch colors at once,
        /// while ApplyStyle passes its own flag.
        /// </summary>
        protected void ApplyStyleState(bool instant = true)
        {
            // An instant change also moves the end of any interpolator recorded for this graphic,
            // so an animation still running does not pull the color back to an older target.
            void ApplyGraphicColor(Graphic graphic, Color targetColor)
            {
                if (instant || _tweener == null)
                {
                    graphic.color = targetColor;
                    if (_tweener != null && _colorInterpolators != null && _colorInterpolators.TryGetValue(graphic, out var interpolator))
                    {
                        interpolator.end = targetColor;
                    }
                }
                else
                {
                    ColorInterpolator colorInterpolator = new ColorInterpolator(graphic.color, targetColor,
                        setter: v =>
                        {
                            if (graphic) graphic.color = v;
                        });
                    if (_colorInterpolators == null)
                    {
                        _colorInterpolators = new Dictionary<Graphic, ColorInterpolator>();
                    }

                    _colorInterpolators[graphic] = colorInterpolator;
                    _tweener.AddInterpolator(colorInterpolator);
                }
            }

            MediaStyle style = EditZone.Style;
            MediaStyleState normalState = style.NormalState;
            MediaStyleState hoveredState = style.HoveredState;


            Color backgroundColor = GetColor(normalState.BackgroundColorData, normalState.BackgroundColorExpression,
                hoveredState.BackgroundColorData, hoveredState.BackgroundColorExpression);

            ApplyGraphicColor(_background, backgroundColor);

            if (_mediaDisplayer)
            {
                // Without hovered media the normal media stays active in both states. With it, the
                // normal media goes to zero opacity while hovered and the hovered displayer is
                // activated instead.
                if (_hoveredDisplayer == null) _mediaDisplayer.SetActive(true);
                else _mediaDisplayer.gameObject.SetOpacity(Hovered ? 0 : 1);
                Color mediaColor = GetColor(normalState.MediaColorData, normalState.MediaColorExpression,
                    hoveredState.MediaColorData, hoveredState.MediaColorExpression);

                ApplyGraphicColor(_mediaDisplayer.RawImage, mediaColor);
            }

            if (_hoveredDisplayer)
            {
                _hoveredDisplayer.SetActive(Hovered);
                // The hovered displayer always uses the hovered media color, whatever the current
                // state.
                Color mediaColor = GetColor(hoveredState.MediaColorData, hoveredState.MediaColorExpression);
                ApplyGraphicColor(_hoveredDisplayer.RawImage, mediaColor);
            }

            if (_textDisplayer)
            {
                Color textColor = GetColor(normalState.TextColorData, normalState.TextColorExpression,
                    hoveredState.TextColorData, hoveredState.TextColorExpression);
                ApplyGraphicColor(_textDisplayer, textColor);
            }
        }

        private IEnumerator LoadMedia(UIMediaDisplayer displayer, MediaStyleState state)
        {
            MediaElement element = GetMedia(state.MediaReference);

            // Skips reloading when the displayer already holds this media element.
            if (displayer.CurrentMedia != null && displayer.CurrentMedia == element) yield break;
            yield return displayer.Load(element, loop: EditZone.LoopVideo.Value);
            displayer.OnVideoEnd = OnVideoEnd;


            // After loading, an image displayer that is active gets reactivated; videos are left
            // as they are.
            if (!displayer.IsVideo && displayer.isActiveAndEnabled) displayer.gameObject.Reactivate();
        }

        protected virtual void OnVideoEnd()
        {
        }
        /// <summary>
        /// Stores the data-driven result of CalculateClickable in _clickable, which Hovered and
        /// CreateDisplayer read. The button is enabled only if the zone is also not hidden in data.
        /// </summary>
        protected virtual void ApplyClickable(UnityAction action = null)
        {
            _clickable = CalculateClickable();
            ApplyClickable(_clickable && !EditZone.Hide.Value, action);
        }

        public virtual void ApplyClickable(bool clickable, UnityAction action = null)
        {
            _button.enabled = clickable;
            _button.interactable = clickable;

            // Listeners are replaced only when an action is given; a null action keeps the current
            // click handler.
            if (action != null)
            {
                _button.RemoveAllListener();
                _button.AddListener(action);
            }
        }

        /// <summary>
        /// Subclasses decide how a data value and its expression turn into the final text, float,
        /// color or media.
        /// </summary>
        protected abstract void SetText(TMP_Text textDisplayer, TextModel text);
        protected abstract float GetFloat(FloatData source, StringData expression);
        protected abstract Color GetColor(StringData colorData, StringData expressionData);
        protected abstract MediaElement GetMedia(StringData mediaData);

        protected virtual bool CalculateClickable() => EditZone.CanBeClicked.Value;

        /// <summary>
        /// Parents the zone to the media's canvas and resets its rotation, position and scale,
        /// fitting its rect to the canvas; from then on InMediaSlot is true.
        /// </summary>
        public void SetSceneryMedia(SceneryMedia parent)
        {
            ParentSceneryMedia = parent;
            parent.Canvas.transform.AddChildNormalized(transform);
            transform.localEulerAngles = Vector3.zero;
            transform.localPosition = Vector3.zero;
            transform.FitParentRect();
            transform.localScale = Vector3.one;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SetState(MediaStyle.EStyleState.Hovered);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetState(MediaStyle.EStyleState.Normal);
        }

        /// <summary>
        /// Pointer enter and exit land here; ApplyCursor is a hook for subclasses before the colors
        /// are re-applied.
        /// </summary>
        public void SetState(MediaStyle.EStyleState state)
        {
            _currentState = state;
            ApplyCursor();
            ApplyStyleState();
        }

        protected virtual void ApplyCursor()
        {
        }
        
        /// <summary>
        /// Hovered colors replace the normal pair only while Hovered and only when the hovered
        /// color or expression has a value, so an empty hovered state keeps the normal color.
        /// </summary>
        private Color GetColor(StringData colorData, StringData expressionData, StringData hoveredColorData,
            StringData hoveredExpressionData)
        {
            if (Hovered)
            {
                if (hoveredColorData.HasValue || hoveredExpressionData.HasValue)
                {
                    colorData = hoveredColorData;
                    expressionData = hoveredExpressionData;
                }
            }

            return GetColor(colorData, expressionData);
        }

        private Vector2 GetRatio()
        {
            return GetParentSize() / InteractiveZoneGlobalData.ScreenReferenceSize;
        }

        private Vector2 GetParentSize()
        {
            return GetSize(Parent);
        }

        private Vector2 GetSize(RectTransform rect)
        {
            return new Vector2(
                GetWidth(rect), GetHeight(rect));
        }

        /// <summary>
        /// With equal anchors on x the width is offsetMax minus offsetMin. For a stretched axis,
        /// that difference is added to the parent's width, going up the hierarchy. Example: a
        /// 1920-wide parent and a stretched child with offsets 100 and -200 give 1920 + (-200 -
        /// 100) = 1620. Anchor fractions are not used, so a stretched result matches only for
        /// anchors spanning 0 to 1.
        /// </summary>
        private float GetWidth(RectTransform rect)
        {
            if (rect.anchorMin.x == rect.anchorMax.x) return (rect.offsetMax.x - rect.offsetMin.x);
            return GetWidth(rect.parent.GetComponent<RectTransform>()) +
                   (rect.offsetMax.x - rect.offsetMin.x);
        }

        /// <summary>
        /// Same rule as GetWidth, on the y axis.
        /// </summary>
        private float GetHeight(RectTransform rect)
        {
            if (rect.anchorMin.y == rect.anchorMax.y) return (rect.offsetMax.y - rect.offsetMin.y);
            return GetHeight(rect.parent.GetComponent<RectTransform>()) +
                   (rect.offsetMax.y - rect.offsetMin.y);
        }

        /// <summary>
        /// Instantiated under the mask; the RawImage catches raycasts only if the zone was
        /// clickable when the displayer was created.
        /// </summary>
        private UIMediaDisplayer CreateDisplayer()
        {
            UIMediaDisplayer displayer =
                Prefabs.Instantiate<UIMediaDisplayer>("UIInteractiveZoneMediaDisplayer");
            
            _mask.transform.AddChildReset(displayer.transform);
            displayer.RawImage.raycastTarget = _clickable;
            
            return displayer;
        }

        /// <summary>
        /// Becomes true once any animation has started and is not reset afterwards.
        /// </summary>
        public bool IsAnimated()
        {
            return _tweener != null;
        }

        protected void SetCursor(bool active)
        {
            // Does nothing on mobile players; otherwise it shows the pointing-hand cursor with
            // hotspot (4,0), or resets the cursor if this zone set it.
            if (AppInfos.PlayerMobile) return;
            
            if (_cursorSetted && !active)
            {
                Utils.SetCursor(null, Vector2.zero, name);
                _cursorSetted = false;
            }

            if (active)
            {
                Utils.SetCursor(EngineAssets.PointingHandCursor, new Vector2(4, 0), name);
                _cursorSetted = true;
            }
        }

        private void OnDestroy()
        {
            Dispose();
        }

        /// <summary>
        /// Restores the cursor, then unsubscribes from resolution changes only while the persistent
        /// singleton still exists.
        /// </summary>
        protected virtual void Dispose()
        {
            SetCursor(false);
            if (PersistentSingleton<UnityPersistent>.Exists)
            {
                PersistentSingleton<UnityPersistent>.Instance.OnScreenResolutionChanged -= 
                    OnScreenResolutionChanged;
            }
        }
    }
}
