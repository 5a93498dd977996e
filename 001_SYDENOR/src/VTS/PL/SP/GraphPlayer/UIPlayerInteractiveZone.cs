/*
 * Player-side interactive zone bound to the PlayerInteractiveZoneBlock that last applied it. Its
 * overrides route texts, positions, colours and media paths through that block so "_INDEX" macros
 * and scenario variables resolve per zone. They also tag variable errors with the zone ID and
 * option category, and gate clicks on the clickability condition and the manager's global flag.
 * ApplyClickable decides which graphics take raycasts, depending on VR mode, media slots and
 * whether hits should follow the image's alpha.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIPlayerInteractiveZone : UIInteractiveZone
    {
        public PlayerInteractiveZoneBlock PBlock { get; private set; }

        private bool _vrMode { get; set; }

        public int LayerDepth { get; set; }

        private bool _useVariableErrors;
        private bool _mediaRaycastSet;

        public void Init(bool VR)
        {
            Init();
            _vrMode = VR;
            // Without a ScenarioMain, variable errors stay untagged.
            if (Singleton<ScenarioMain>.Exists)
            {
                _useVariableErrors = Singleton<ScenarioMain>.Instance.UseVariableErrors;
            }
        }

        public void Apply(PlayerInteractiveZoneBlock pBlock, 
            EditInteractiveZoneData data, 
            float duration,
            bool forceHide = false, 
            bool smooth = true,
            UnityAction executeOnClick = null)
        {
            // Stored first, as the overridden getters below read PBlock.
            PBlock = pBlock;
            base.Apply(data, duration, forceHide, smooth, executeOnClick);
        }

        protected override void SetText(TMP_Text textDisplayer, TextModel text)
        {
            string txt = ReplaceIndexMacro(text.GetText());
            textDisplayer.VariableTextBind(text, txt);
        }

        public override void ApplyClickable(bool clickable, UnityAction action = null)
        {
            base.ApplyClickable(clickable, action);
            
            string firstMediaReference = EditZone.Style.GetNormalMediaReference().Value;

            // Whole-rectangle hits are kept when alpha clicking is allowed or the normal-state
            // media is a GIF or a movie.
            bool normalMediaClickableWhatever =
                EditZone.CanClickOnAlpha.Value
                || firstMediaReference.ToLower().EndsWith(".gif")
                || MediaManager.GetMediaType(firstMediaReference) == EMediaType.Movie;

            if (_mediaDisplayer)
            {
                // In VR the media images never take raycasts.
                _mediaDisplayer.RawImage.raycastTarget = !_vrMode;
            }

            if (_hoveredDisplayer)
            {
                _hoveredDisplayer.RawImage.raycastTarget = !_vrMode;
            }

            // When is in media slot : disable image raycast as a whole and handle it only with the media slot button
            if (InMediaSlot)
            {
                // _mediaRaycastSet holds the last state sent to the scenery media, so it is
                // toggled only on change and can be turned off in Dispose.
                if (_mediaRaycastSet != clickable)
                {
                    ParentSceneryMedia.SetRaycastEnabled(clickable);
                    _mediaRaycastSet = clickable;
                }
                if (clickable)
                {
                    ParentSceneryMedia.Button.enabled = false;
                }
            }

            // The CanvasGroup blocks or passes raycasts for the whole zone, and losing
            // clickability also resets the cursor.
            gameObject.GetOrAddComponent<CanvasGroup>().blocksRaycasts = clickable;
            if (!clickable)
            {
                SetCursor(false);
            }

            // On desktop, for a clickable still image without alpha clicking, background and
            // button graphic stop taking raycasts and hits go through the media displayer with
            // AlphaCheck. Every other case restores full raycasts and removes AlphaCheck.
            if (!_vrMode && clickable && !normalMediaClickableWhatever && firstMediaReference != "")
            {
                _background.raycastTarget = false;
                if (_mediaDisplayer != null)
                {
                    _mediaDisplayer.GetOrAddComponent<AlphaCheck>();
                }

                _button.targetGraphic.raycastTarget = false;
            }
            else
            {
                _background.raycastTarget = true;
                if (_mediaDisplayer != null)
                {
                    _mediaDisplayer.DestroyComponent<AlphaCheck>();
                }
                _button.targetGraphic.raycastTarget = true;
            }
        }

        protected override bool CalculateClickable()
        {
            return base.CalculateClickable() && HasValidClickabilityCondition();
        }

        private bool HasValidClickabilityCondition()
        {
            // An empty or whitespace condition allows clicks; otherwise only a result equal to
            // false blocks them, so null or a number leaves the zone clickable.
            if (EditZone.ClickabilityCondition.IsNullOrWhiteSpace)
                return true;
            
            return !Equals(PBlock.ParseExpression(EditZone.ClickabilityCondition, EditZone.IndexInBlock), false);
        }

        protected override void ApplyCursor()
        {
            // No cursor change on mobile, in the Edge browser or on a non-clickable zone. The
            // pointing hand shows only while hovered, with clicks allowed and the block asking for
            // it.
            if (AppInfos.PlayerMobile)
                return;

            if (AppInfos.EdgeWebBrowser)
                return;

            if (!_clickable)
                return;

            bool clickable = PlayerInteractiveZoneManager.AllowClick
                             && _currentState == MediaStyle.EStyleState.Hovered
                             && PBlock.Model.CursorOnHover == InteractiveZoneBlock.EZoneCursor.PointingHand;
            SetCursor(clickable);
        }

        protected override float GetFloat(FloatData source, StringData expression)
        {
            // Starts from the stored number and lets the expression, with "_INDEX" expanded,
            // override it; errors are tagged Placement during the call, and the tag is cleared
            // afterwards.
            float value = source.Value;
            SetVariableErrorAdditionalData(EInteractiveZoneOptionsCategory.Placement);
            PlayerVariableUtils.TryOverrideFloat(ref value, PBlock, expression, ReplaceIndexMacro(expression));
            ScenarioMain.SetVariableErrorAdditionalData(null);
            return value;
        }

        protected override Color GetColor(StringData colorData, StringData expressionData)
        {
            // Same error tagging as GetFloat, under the Style category.
            SetVariableErrorAdditionalData(EInteractiveZoneOptionsCategory.Style);
            Color color = PlayerVariableUtils.GetColor(PBlock, colorData, expressionData, ReplaceIndexMacro(expressionData));
            ScenarioMain.SetVariableErrorAdditionalData(null);
            return color;
        }

        protected override MediaElement GetMedia(StringData mediaData)
        {
            SetVariableErrorAdditionalData(EInteractiveZoneOptionsCategory.Style);
            // The path is expanded per zone before lookup; e.g. "icon_INDEX.png" with IndexInBlock
            // 1 gives "icon2.png".
            var media = PersistentSingleton<MediaManager>.Instance.GetMediaByPath(ReplaceIndexMacro(mediaData));
            ScenarioMain.SetVariableErrorAdditionalData(null);
            return media;
        }

        protected override void OnVideoEnd()
        {
            // Only a non-looping video with HideOnVideoEnd set removes the zone, which the manager
            // then destroys.
            if (EditZone.LoopVideo.Value || !EditZone.HideOnVideoEnd.Value)
                return;

            PlayerInteractiveZoneManager.Get().HideZone(EditZone.ZoneID.Value);
        }

        protected override string GetToolTip(TextModel source)
        {
            string txt = base.GetToolTip(source);
            var variablesManager = VTSPlayer.Instance.TryGetVariablesManager();
            // Variable references in the tooltip are filled from the player's variables manager.
            FormattedVariableText formattedVariableText = new FormattedVariableText(txt, variablesManager, ScenarioMain.GetTextFormatExceptionDelegate());
            return formattedVariableText.GetText();
        }

        public void SetPaused(bool pause)
        {
            // Pauses or resumes only the main media displayer.
            if (_mediaDisplayer)
            {
                _mediaDisplayer.SetPaused(pause);
            }
        }

        private string ReplaceIndexMacro(StringData data)
        {
            return PBlock.ReplaceIndexMacro(data, EditZone.IndexInBlock);
        }

        private void SetVariableErrorAdditionalData(EInteractiveZoneOptionsCategory category)
        {
            // Error context is attached only when ScenarioMain enables variable errors.
            if (_useVariableErrors)
                ScenarioMain.SetVariableErrorAdditionalData(new ZoneOptionInfo(EditZone.ZoneID.Value, category));
        }

        protected override void Dispose()
        {
            base.Dispose();
            // Turns the scenery media raycast back off if this zone had enabled it.
            if (_mediaRaycastSet)
            {
                ParentSceneryMedia.SetRaycastEnabled(false);
            }
        }
    }
}
