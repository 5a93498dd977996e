/*
 * A localizer that shows bound string data and, when the value is empty, falls back to the
 * localized Key text in a distinct style. For ObservableTMPText targets it adds a one-way bind
 * whose updates go through PrepareTextAndLabel, which picks the text, font style, colour and
 * upper-casing; other targets get the base behaviour.
 */
using SYDENOR.Localization;
using System;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS
{
    public class UINonEmptyLocalizer : UILocalizer
    {
        [SerializeField]
        private Color _emptyColor = Color.gray;
        [SerializeField]
        private FontStyles _normalFontStyle = FontStyles.Normal;
        [SerializeField]
        private FontStyles _emptyFontStyle = FontStyles.Italic;

        public Color EmptyColor { get => _emptyColor; set => _emptyColor = value; }

        public FontStyles NormalFontStyle { get => _normalFontStyle; set => _normalFontStyle = value; }
        public FontStyles EmptyFontStyle { get => _emptyFontStyle; set => _emptyFontStyle = value; }

        /// <summary>
        /// Applies only to the fallback text; ToUpperCase governs filled values.
        /// </summary>
        [SerializeField]
        private bool _emptyUpperCase;

        protected override void SetTextFromStringData(StringData data)
        {
            if (ObsTarget is ObservableTMPText)
            {
                // The bind's constructor runs UpdateBind, so the target shows the text as soon as
                // the bind is added.
                ObsTarget.AddBind(new NonEmptyBind(data,
                                                   (ObservableTMPText)ObsTarget,
                                                    PrepareTextAndLabel));

                return;
            }

            base.SetTextFromStringData(data);

        }

        public void Bind(StringData data)
        {
            // The getter captures data, and Apply then runs with it.
            StringDataGetter = () => data;
            Apply();
        }

        private string PrepareTextAndLabel(string value)
        {
            string finalValue = null;
            // Both null and "" count as empty; whitespace does not.
            if (string.IsNullOrEmpty(value))
            {
                finalValue = Loc.Get(Key);
                SetLabelStyle(EmptyFontStyle, _emptyColor);
                if (_emptyUpperCase)
                    finalValue = finalValue.ToUpper();
            }
            else
            {
                finalValue = value;
                // Filled values are set to white, not to a configurable colour.
                SetLabelStyle(NormalFontStyle, Color.white);
                if (ToUpperCase)
                    finalValue = finalValue.ToUpper();
            }

            return finalValue;

        }

        private void SetLabelStyle(FontStyles fontStyle, Color color)
        {
            // The cast holds because this is reached only through binds made for ObservableTMPText
            // targets.
            TMP_Text text = ((ObservableTMPText)ObsTarget).Target;
            if (text != null)
            {
                text.fontStyle = fontStyle;
                text.color = color;
            }
        }

        private class NonEmptyBind : ValueDataBind<string>
        {
            Func<string, string> _prepareText;

            public NonEmptyBind(ValueData<string> source, ObservableTMPText target, Func<string, string> prepareText) : base(source, target, EBindType.OneWay)
            {
                _prepareText = prepareText;

                UpdateBind();
            }

            protected override void OnUpdateTarget(string value)
            {
                // With no prepare function, the raw value passes through.
                base.OnUpdateTarget(_prepareText == null ? value : _prepareText(value));
            }
        }
    }
}
