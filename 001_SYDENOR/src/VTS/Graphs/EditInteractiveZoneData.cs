/*
 * Holds one block-level placement and behaviour record for an interactive zone, linked to a scene
 * zone through ZoneID. Create binds each typed property to an entry in the object's Data
 * dictionary, grouped into "p" (placement), "s" (style) and "o" (options) sub-dictionaries, and
 * rewrites a few entries found under other keys into their current form. The Vector2 properties
 * read and write the paired float entries, so they always reflect the stored data. Rect and
 * GetScreenRatio turn those values into pixels against
 * InteractiveZoneGlobalData.ScreenReferenceSize. OnGetRefs reports texts, style media and
 * expression variables to a RefsCollector, and the two Copy methods transfer transform or style
 * settings between zones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    /// <summary>
    /// References a InteractiveZoneData.
    /// </summary>
    public class EditInteractiveZoneData : DataObject
    {
        public StringData ZoneID { get; private set; }

        public BoolData Hide { get; private set; }

        // placement
        public Vector2 AnchorMin { get => new Vector2(XAnchorMinData.Value, YAnchorMinData.Value); set { XAnchorMinData.Value = value.x; YAnchorMinData.Value = value.y; } }
        public FloatData XAnchorMinData { get; private set; }
        public FloatData YAnchorMinData { get; private set; }
        public Vector2 AnchorMax { get => new Vector2(XAnchorMaxData.Value, YAnchorMaxData.Value); set { XAnchorMaxData.Value = value.x; YAnchorMaxData.Value = value.y; } }
        public FloatData XAnchorMaxData { get; private set; }
        public FloatData YAnchorMaxData { get; private set; }

        /// <summary>
        /// An axis counts as stretched when its min and max anchors differ; Rect computes a
        /// stretched axis differently from an anchored one.
        /// </summary>
        public bool IsStretched => AnchorMin != AnchorMax;
        public bool IsHStretched => AnchorMin.x != AnchorMax.x;
        public bool IsVStretched => AnchorMin.y != AnchorMax.y;

        public Vector2 Position { get => new Vector2(XPosData.Value, YPosData.Value); set { XPosData.Value = value.x; YPosData.Value = value.y; } }
        public FloatData XPosData { get; private set; }
        public FloatData YPosData { get; private set; }

        public Vector2 Size { get => new Vector2(XSizeData.Value, YSizeData.Value); set { XSizeData.Value = value.x; YSizeData.Value = value.y; } }
        public FloatData XSizeData { get; private set; }
        public FloatData YSizeData { get; private set; }

        public FloatData Rotation { get; private set; }

        /// <summary>
        /// Midpoint of the two anchors, e.g. AnchorMin (0, 0) and AnchorMax (1, 0.5) give (0.5,
        /// 0.25).
        /// </summary>
        public Vector2 Pivot => (AnchorMin + AnchorMax) / 2f;

        /// <summary>
        /// Pixel rectangle in ScreenReferenceSize space, built one axis at a time; Rect(Vector2,
        /// Vector2) takes a position and a size, so 'max' holds the width and height, not a far
        /// corner.
        /// </summary>
        public Rect Rect
        {
            get
            {
                Vector2 min, max;

                // Stretched axis: x is Position.x and the width is what remains of the reference
                // width after Size.x and Position.x, e.g. Position.x 10 and Size.x 20 on 1920 give
                // x 10 and width 1890.
                if (IsHStretched)
                {
                    min.x = Position.x;
                    max.x = InteractiveZoneGlobalData.ScreenReferenceSize.x - Size.x - Position.x;
                }
                else
                {
                    // Anchored axis: the width is Size.x, and x lines up the point at fraction
                    // AnchorMin.x of both screen and zone, e.g. anchor 0.5, Size.x 200, Position.x
                    // 0 give x = 960 + 0 - 100 = 860.
                    max.x = Size.x;
                    float px = AnchorMin.x;
                    min.x = InteractiveZoneGlobalData.ScreenReferenceSize.x * px + Position.x - Size.x * px;
                }
                if (IsVStretched)
                {
                    min.y = Position.y;
                    max.y = InteractiveZoneGlobalData.ScreenReferenceSize.y - Size.y - Position.y;
                }
                else
                {
                    // Same as the horizontal case; max.y already holds Size.y and is used in its
                    // place, e.g. anchor 0.5, Size.y 200, Position.y 0 on 1080 give y = 540 - 100
                    // = 440.
                    max.y = Size.y;
                    float py = AnchorMin.y;
                    min.y = InteractiveZoneGlobalData.ScreenReferenceSize.y * py + Position.y - max.y * py;
                }
                return new Rect(min, max);
            }
        }

        public BoolData HFlip { get; private set; }
        public BoolData VFlip { get; private set; }

        public MediaStyle Style { get; private set; }

        /// <summary>
        /// True as soon as any style state has a non-empty MediaReference; false only when every
        /// state is empty.
        /// </summary>
        public bool HasMedia
        {
            get
            {
                foreach (var state in Style.States)
                {
                    if (!state.MediaReference.IsNullOrEmpty)
                        return true;
                }
                return false;
            }
        }

        public BoolData CanBeClicked { get; private set; }
        public BoolData CanClickOnAlpha { get; private set; }

        public BoolData LoopVideo { get; private set; }
        public BoolData HideOnVideoEnd { get; private set; }

        public StringData XPosExpression { get; private set; }
        public StringData YPosExpression { get; private set; }
        public StringData XSizeExpression { get; private set; }
        public StringData YSizeExpression { get; private set; }
        public StringData RotationExpression { get; private set; }

        public StringData VisibilityCondition { get; private set; }
        public StringData ClickabilityCondition { get; private set; }

        public IntData FillMethod { get; private set; }
        public FloatData FillAmount { get; private set; }
        public StringData FillAmountExpression { get; private set; }

        public StringData InventoryItem { get; private set; }

        /// <summary>
        /// Use index from Media array if >= 0, otherwise use AddMedia.
        /// </summary>
        public IntData MediaSlotIndex { get; private set; }
        /// <summary>
        /// MediaSlotIndex defaults to -1 in Create, so a new zone does not use a slot.
        /// </summary>
        public bool UseMediaSlot => MediaSlotIndex.Value >= 0;

        public BoolData RegisterReturnPoint { get; private set; }
        public BoolData Locked { get; private set; }


        /// <summary>
        /// A zone counts toward a click-triggered output only when it is visible, clickable and not
        /// tied to an inventory item; InteractiveZoneBlock.WaitForInput relies on this.
        /// </summary>
        public bool TriggersOutputWithClick => !Hide.Value && CanBeClicked.Value && InventoryItem.IsNullOrEmpty;


        public int IndexInBlock { get; set; } = 0;

        /// <summary>
        /// Keys are scoped per dictionary: "h" is Hide in Data but Height in the placement
        /// dictionary, and "x", "y", "w" and "h" appear in both the placement and options
        /// dictionaries for different values.
        /// </summary>
        protected override void Create(bool isNew)
        {
            base.Create(isNew);

            ZoneID = Data.GetOrCreate("id", "ZoneID", "");

            Hide = Data.GetOrCreate("h", "Hide", false);

            DictionaryData placementData = Data.GetOrCreateDictionary("p", "Placement");
            XAnchorMinData = placementData.GetOrCreate("xam", 0.5f);
            XAnchorMaxData = placementData.GetOrCreate("xax", 0.5f);
            YAnchorMinData = placementData.GetOrCreate("yam", 0.5f);
            YAnchorMaxData = placementData.GetOrCreate("yax", 0.5f);
            XSizeData = placementData.GetOrCreate("w", "Width", 200.0f);
            YSizeData = placementData.GetOrCreate("h", "Height", 200.0f);
            XPosData = placementData.GetOrCreate("x", "X", 0.0f);
            YPosData = placementData.GetOrCreate("y", "Y", 0.0f);
            Rotation = placementData.GetOrCreate("r", "Rotation", 0.0f);
            HFlip = placementData.GetOrCreate("f", "HFlip", false);
            VFlip = placementData.GetOrCreate("vf", false);

            Style = new MediaStyle();
            Style.Create(Data.GetOrCreateDictionary("s", "Style"));
            // Set on every Create, not only for new data, so after loading the displayed text is
            // always flagged as variable.
            Style.TextDisplayed.IsVariable = true;

            DictionaryData otherData = Data.GetOrCreateDictionary("o", "Options");

            CanBeClicked = otherData.GetOrCreate("k", "CanBeCliked", true);
            CanClickOnAlpha = otherData.GetOrCreate("a", "CanClickOnAlpha", true);

            LoopVideo = otherData.GetOrCreate("l", true);
            HideOnVideoEnd = otherData.GetOrCreate("hv", false);

            XPosExpression = otherData.GetOrCreate("x", "XExp", string.Empty);
            YPosExpression = otherData.GetOrCreate("y", "YExp", string.Empty);
            XSizeExpression = otherData.GetOrCreate("w", "XSizeExp", string.Empty);
            YSizeExpression = otherData.GetOrCreate("h", "YSizeExp", string.Empty);
            RotationExpression = otherData.GetOrCreate("z", "RotExp", string.Empty);

            VisibilityCondition = otherData.GetOrCreate("c", "Condition", string.Empty);
            ClickabilityCondition = otherData.GetOrCreate("ck", string.Empty);

            FillMethod = otherData.GetOrCreate("fe", 0);
            // When an "fm" entry is present its value overrides "fe": values 2 and above are
            // raised by 2 (2 becomes 4, 3 becomes 5), 0 and 1 are kept, and "fm" is removed so
            // this runs once per data set.
            if (otherData.TryGetValue<IntData>("fm", out IntData oldfillmethod))
            {
                if (oldfillmethod.Value >= 2)
                    oldfillmethod.Value += 2;
                FillMethod.Value = oldfillmethod.Value;
                otherData.Remove("fm");
            }
            FillAmount = otherData.GetOrCreate("f", 1.0f);
            FillAmountExpression = otherData.GetOrCreate("fa", string.Empty);

            InventoryItem = otherData.GetOrCreate("ii", string.Empty);

#pragma warning disable CS0612 // Type or member is obsolete
            IntData mediaIndexS = otherData.GetAndRemove<IntData>("m");
#pragma warning restore CS0612 // Type or member is obsolete
            MediaSlotIndex = otherData.GetOrCreate("ms", -1);

            // When an "m" entry was present it becomes MediaSlotIndex minus one, so 0 gives -1 (no
            // slot) and 3 gives slot 2; it has already been removed from the options either way.
            if (mediaIndexS != null)
            {
                MediaSlotIndex.Value = mediaIndexS.Value - 1;
            }
            
            RegisterReturnPoint = otherData.GetOrCreate("t", false);
            Locked = otherData.GetOrCreate("lk", false);

            // Drops any "CustomID" entry from the options dictionary each time Create runs.
            otherData.Remove("CustomID");
        }

        /// <summary>
        /// Only the ID is taken from zoneData; the scene zone's name and other data are not copied
        /// into this record.
        /// </summary>
        public void CreateFromInteractiveZone(InteractiveZoneData zoneData)
        {
            Create(null);
            ZoneID.Value = zoneData.ID.Value;
        }

        /// <summary>
        /// Hidden zones report nothing. additionalData is set before each group so every reference
        /// gathered is tagged with this zone's ID and a category (text, style, options), and
        /// cleared at the end so references added after this call are not tagged with this zone.
        /// </summary>
        public void OnGetRefs(RefsCollector refs)
        {
            if (Hide.Value)
                return;

            refs.additionalData = new ZoneOptionInfo(ZoneID.Value, EInteractiveZoneOptionsCategory.Text);

            // Texts are reported only when at least one language has content.
            if (!Style.TextDisplayed.IsEmptyForAllLanguages())
                refs.AddText("Recap_Title_InteractiveZone", "Recap_Element_Value", Style.TextDisplayed);

            if (!Style.Tooltip.IsEmptyForAllLanguages())
                refs.AddText("Recap_Title_InteractiveZone", "Recap_Element_Tooltip", Style.Tooltip);

            refs.additionalData = new ZoneOptionInfo(ZoneID.Value, EInteractiveZoneOptionsCategory.Style);

            float screenRatio = GetScreenRatio();

            // One state per EStyleState value is visited, so Style.States must hold at least that
            // many entries; each state reports its media with this zone's screen ratio.
            int stateCount = Enum.GetValues(typeof(MediaStyle.EStyleState)).Length;
            for (int i = 0; i < stateCount; i++)
            {
                Style.States[i].OnGetRefs(refs, screenRatio);
            }

            refs.additionalData = new ZoneOptionInfo(ZoneID.Value, EInteractiveZoneOptionsCategory.Options);

            // Every expression and condition is scanned for variable references, empty ones
            // included.
            refs.SearchVariableRefsInExpression(XPosExpression);
            refs.SearchVariableRefsInExpression(YPosExpression);
            refs.SearchVariableRefsInExpression(XSizeExpression);
            refs.SearchVariableRefsInExpression(YSizeExpression);
            refs.SearchVariableRefsInExpression(RotationExpression);
            refs.SearchVariableRefsInExpression(VisibilityCondition);
            refs.SearchVariableRefsInExpression(ClickabilityCondition);
            refs.SearchVariableRefsInExpression(FillAmountExpression);

            refs.additionalData = null;
        }

        /// <summary>
        /// Largest fraction of the reference screen the zone covers on either axis, e.g. an
        /// anchored 200 x 200 zone gives max(200/1920, 200/1080) ≈ 0.185. An axis driven by a size
        /// expression counts as 1, and a media-slot zone returns 1, so those cases never give less
        /// than 1.
        /// </summary>
        public float GetScreenRatio()
        {
            if (UseMediaSlot)
                return 1.0f;

            Vector2 screenSize = InteractiveZoneGlobalData.ScreenReferenceSize;
            Rect rect = Rect;
            return Mathf.Max(
                    XSizeExpression.IsNullOrEmpty ? rect.width / screenSize.x : 1.0f,
                    YSizeExpression.IsNullOrEmpty ? rect.height / screenSize.y : 1.0f);
        }

        /// <summary>
        /// Copies fixed values together with their expressions for position, size, rotation and
        /// anchors, plus both flips; visibility, style, options and ZoneID stay as they were.
        /// </summary>
        public void CopyTransformData(EditInteractiveZoneData zoneData)
        {
            XPosData.Value = zoneData.XPosData.Value;
            XPosExpression.Value = zoneData.XPosExpression.Value;

            YPosData.Value = zoneData.YPosData.Value;
            YPosExpression.Value = zoneData.YPosExpression.Value;

            XSizeData.Value = zoneData.XSizeData.Value;
            XSizeExpression.Value = zoneData.XSizeExpression.Value;

            YSizeData.Value = zoneData.YSizeData.Value;
            YSizeExpression.Value = zoneData.YSizeExpression.Value;

            Rotation.Value = zoneData.Rotation.Value;
            RotationExpression.Value = zoneData.RotationExpression.Value;

            XAnchorMaxData.Value = zoneData.XAnchorMaxData.Value;
            XAnchorMinData.Value = zoneData.XAnchorMinData.Value;

            YAnchorMaxData.Value = zoneData.YAnchorMaxData.Value;
            YAnchorMinData.Value = zoneData.YAnchorMinData.Value;

            HFlip.Value = zoneData.HFlip.Value;
            VFlip.Value = zoneData.VFlip.Value;
        }

        /// <summary>
        /// Copies the style and the video, alpha-click and fill settings; CanBeClicked, the
        /// conditions, the inventory item and the media slot are left unchanged.
        /// </summary>
        public void CopyStyleData(EditInteractiveZoneData zoneData)
        {
            Style.CopyStyleFrom(zoneData.Style);

            LoopVideo.Value = zoneData.LoopVideo.Value;
            HideOnVideoEnd.Value = zoneData.HideOnVideoEnd.Value;
            CanClickOnAlpha.Value = zoneData.CanClickOnAlpha.Value;

            FillMethod.Value = zoneData.FillMethod.Value;
            FillAmount.Value = zoneData.FillAmount.Value;
            FillAmountExpression.Value = zoneData.FillAmountExpression.Value;
        }
    }
}
