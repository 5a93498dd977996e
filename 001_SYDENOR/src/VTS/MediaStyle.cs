/*
 * Describes how a media element and its text look: per-state media and colours for normal and
 * hovered, plus font, size, spacing, alignment, shadow, tooltip and padding. Create builds one
 * state per EStyleState name, turns legacy bold, italic and light flags into a single font style,
 * and reads each setting with a default. CopyStyleFrom moves formatting between styles, and the
 * getters turn stored values into TextMeshPro and Unity types.
 */
using System;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS
{ 
    public class MediaStyle : DataObject
    {
        public enum EStyleState
        {
            Normal,
            Hovered
        }

        /// <summary>
        /// The array is indexed in EStyleState order, with 0 for Normal and 1 for Hovered.
        /// NormalState, HoveredState and the methods below rely on that order.
        /// </summary>
        public MediaStyleState[] States { get; set; }
        public MediaStyleState NormalState { get { return States[0]; } }
        public MediaStyleState HoveredState { get { return States[1]; } }

        public TextModel TextDisplayed { get; private set; }
        public StringData Font { get; private set; }
        public enum ETextFontStyle
        {
            Normal,
            Bold,
            Italic,
            BoldAndItalic,
            Light
        }
        public StringEnumData<ETextFontStyle> FontStyleData;
        /// <summary>
        /// Light has no FontStyles counterpart, so it is exposed through this separate flag, and
        /// FontStyle returns Normal for it.
        /// </summary>
        public bool Light { get { return FontStyleData.Value == ETextFontStyle.Light; } }
        public FontStyles FontStyle
        {
            get
            {
                switch (FontStyleData.Value)
                {
                    case ETextFontStyle.Bold:
                        return FontStyles.Bold;
                    case ETextFontStyle.Italic:
                        return FontStyles.Italic;
                    case ETextFontStyle.BoldAndItalic:
                        return FontStyles.Bold | FontStyles.Italic;
                    default:
                        return FontStyles.Normal;
                }
            }
        }
        public IntData FontSize { get; private set; }
        public FloatData LineSpacing { get; private set; }
        public BoolData BestFit { get; private set; }
        public IntData TextAlignmentData { get; private set; }
        public BoolData TextShadow { get; private set; }
        public TextModel Tooltip { get; private set; }
        public IntData LeftPadding { get; private set; }
        public IntData RightPadding { get; private set; }
        public IntData TopPadding { get; private set; }
        public IntData BottomPadding { get; private set; }

        public UnityEngine.RectOffset Padding
        {
            get
            {
                // A new RectOffset is built on each read, in the constructor's left, right, top,
                // bottom order. Changing the returned object therefore leaves the stored padding
                // untouched.
                return new UnityEngine.RectOffset(LeftPadding.Value, RightPadding.Value, TopPadding.Value, BottomPadding.Value);
            }
        }

        protected override void Create(bool isNew)
        {
            string[] stateTypes = Enum.GetNames(typeof(EStyleState));
            States = new MediaStyleState[stateTypes.Length];
            for (int i = 0; i < stateTypes.Length; i++)
            {
                States[i] = new MediaStyleState();
                // Each state lives in its own dictionary keyed "_0", "_1" and so on, with the enum
                // name passed as the second key.
                States[i].Create(Data.GetOrCreateDictionary("_" + i, stateTypes[i]));
            }
            TextDisplayed = TextModel.GetOrCreateTextModel(Data, "t", "TextContent", false);
            Font = Data.GetOrCreate("f", "");
            // The legacy lookup is evaluated as an argument, so it runs and removes keys on every
            // Create, even when "fs" already exists.
            FontStyleData = Data.GetOrCreateStringEnum("fs", TryGetOldFontStyle("tb", "ti", "tl"));
            FontSize = Data.GetOrCreate("s", "FontSize", 20);
            LineSpacing = Data.GetOrCreate("l", 1f);
            BestFit = Data.GetOrCreate("bf", true);
            TextAlignmentData = Data.GetOrCreate("a", "TextAlignment", 4);
            TextShadow = Data.GetOrCreate("h", false);
            Tooltip = TextModel.GetOrCreateTextModel(Data, "p", false);
            LeftPadding = Data.GetOrCreate("lp", 0);
            RightPadding = Data.GetOrCreate("rp", 0);
            TopPadding = Data.GetOrCreate("tp", 0);
            BottomPadding = Data.GetOrCreate("bp", 0);
        }

        public StringData GetNormalMediaReference()
        {
            return States[0].MediaReference;
        }

        public delegate StringData StringDataGetter(MediaStyleState state);
        /// <summary>
        /// Updates the hovered state's field only if it still equals oldValue. With oldValue "a"
        /// and newValue "b", a hovered value of "a" becomes "b", while a hovered value of "c"
        /// stays.
        /// </summary>
        public void ApplyOnHoverIfSame(StringDataGetter getter, string oldValue, string newValue)
        {
            MediaStyleState onHoverState = States[1];
            StringData subject = getter(onHoverState);
            if(subject.Value == oldValue)
            {
                subject.Value = newValue;
            }
        }

        private ETextFontStyle TryGetOldFontStyle(string boldKey, string italicKey, string lightKey)
        {
            // Reads a legacy flag and removes it from the data, and a missing key counts as false.
            bool Get(string key)
            {
                BoolData text = Data.GetAndRemove<BoolData>(key);
                return (text != null) && text.Value;
            }

            // Light takes precedence and returns before the bold and italic keys are read, so
            // those two stay in the data. For example, bold and italic both true without light
            // gives BoldAndItalic, and bold alone gives Bold.
            if (Get(lightKey))
            {
                return ETextFontStyle.Light;
            }
            else
            {
                bool hasBold = Get(boldKey);
                if (Get(italicKey))
                {
                    if(hasBold)
                    {
                        return ETextFontStyle.BoldAndItalic;
                    }
                    else
                    {
                        return ETextFontStyle.Italic;
                    }
                }
                else if(hasBold)
                {
                    return ETextFontStyle.Bold;
                }
            }

            return ETextFontStyle.Normal;
        }

        public void CopyStyleFrom(MediaStyle sourceStyle)
        {
            // Only formatting is copied, and the displayed text and each state's media reference
            // stay as they are. The loop below assumes both styles have the same number of states.
            BestFit.Value = sourceStyle.BestFit.Value;
            TopPadding.Value = sourceStyle.TopPadding.Value;
            LeftPadding.Value = sourceStyle.LeftPadding.Value;
            RightPadding.Value = sourceStyle.RightPadding.Value;
            BottomPadding.Value = sourceStyle.BottomPadding.Value;
            Font.Value = sourceStyle.Font.Value;
            FontSize.Value = sourceStyle.FontSize.Value;
            FontStyleData.Value = sourceStyle.FontStyleData.Value;
            LineSpacing.Value = sourceStyle.LineSpacing.Value;
            TextAlignmentData.Value = sourceStyle.TextAlignmentData.Value;
            TextShadow.Value = sourceStyle.TextShadow.Value;
            Tooltip.CopyFrom(sourceStyle.Tooltip);
           
            for (int i = 0; i < States.Length; i++)
            {
                States[i].CopyStyleFrom(sourceStyle.States[i]);
            }
        }

        public TextAlignmentOptions GetTextAlignmentOptions()
        {
            // The stored int is a Unity TextAnchor value, and the default 4 is MiddleCenter. Any
            // value outside the nine anchors also falls through to Center.
            switch (TextAlignmentData.Value)
            {
                case (int)TextAnchor.UpperLeft: return TextAlignmentOptions.TopLeft;
                case (int)TextAnchor.UpperCenter: return TextAlignmentOptions.Top;
                case (int)TextAnchor.UpperRight: return TextAlignmentOptions.TopRight;
                case (int)TextAnchor.MiddleLeft: return TextAlignmentOptions.Left;
                default:
                case (int)TextAnchor.MiddleCenter: return TextAlignmentOptions.Center;
                case (int)TextAnchor.MiddleRight: return TextAlignmentOptions.Right;
                case (int)TextAnchor.LowerLeft: return TextAlignmentOptions.BottomLeft;
                case (int)TextAnchor.LowerCenter: return TextAlignmentOptions.Bottom;
                case (int)TextAnchor.LowerRight: return TextAlignmentOptions.BottomRight;
            }
        }
    }
}
