/*
 * Binds ValueData sources to common UI controls. Each method gets or adds an observable adapter
 * component on the control's GameObject, creates a plain or converter bind between the data and
 * that adapter, or the group's CurrentState for toggle groups, and registers the bind on the
 * adapter. Converter variants either install the conversions themselves or leave SetConverters to
 * the caller. The typed input-field helpers also set the field's character validation. Calling
 * these again on the same control reuses the adapter already there.
 */
using TMPro;
using UnityEngine.UI;

namespace SYDENOR
{
    public static class UIValueDataBindExtensions
    {
        #region Toggles
        public static ValueDataConverterBind<bool, bool> ValueDataBind(this Toggle target, ValueData<bool> source, bool reversed = false, EBindType type = EBindType.TwoWay)
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableToggle>();
            var bind = new ValueDataConverterBind<bool, bool>(source, observable, type);

            // reversed inverts both directions, so a true source unchecks the toggle and checking
            // it writes false.
            if (reversed)
                bind.SetConverters(v => !v, b => !b);
            else
                bind.SetConverters(v => v, b => b);

            observable.AddBind(bind);
            return bind;
        }

        public static ValueDataConverterBind<int, bool> ValueDataBind(this Toggle target, ValueData<int> source, bool reversed = false, EBindType type = EBindType.TwoWay)
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableToggle>();
            var bind = new ValueDataConverterBind<int, bool>(source, observable, type);

            // Any positive int checks the toggle and the toggle writes back 1 or 0: a source of 5
            // shows checked, and unchecking writes 0, so the 5 is not kept. Reversed, a source of
            // 0 or -3 shows checked, checking writes 0 and unchecking writes 1.
            if (!reversed)
                bind.SetConverters(v => v > 0, b => b ? 1 : 0);
            else
                bind.SetConverters(v => v <= 0, b => b ? 0 : 1);

            observable.AddBind(bind);
            return bind;
        }
        #endregion
        #region ToggleGroup
        public static ValueDataBind<int> ValueDataBind(this UIToggleGroup target, ValueData<int> source, EBindType type = EBindType.TwoWay)
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableToggleGroup>();
            // The bind's target is the group's CurrentState rather than the added adapter, which
            // in this method only receives the bind through AddBind.
            var bind = new ValueDataBind<int>(source, target.CurrentState, type);
            observable.AddBind(bind);
            return bind;
        }

        public static ValueDataConverterBind<bool, int> ValueDataBind(this UIToggleGroup target, ValueData<bool> source, bool reversed = false, EBindType type = EBindType.TwoWay)
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableToggleGroup>();
            var bind = new ValueDataConverterBind<bool, int>(source, target.CurrentState, type);

            // true maps to state 1 and false to 0, and any state above 0 reads back as true;
            // reversed, true maps to 0, false to 1, and a state of 0 or less reads back as true.
            if (!reversed)
                bind.SetConverters(b => b ? 1 : 0, v => v > 0 ? true : false);
            else
                bind.SetConverters(b => b ? 0 : 1, v => v <= 0 ? true : false);

            observable.AddBind(bind);
            return bind;
        }

        public static ValueConverterBind<int, int> Bind<T>(this UIToggleGroup target, IntEnumData<T> source, EBindType type = EBindType.TwoWay) where T : System.Enum
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableToggleGroup>();
            // Binds the enum data's SourceValue int straight to CurrentState; identity converters
            // are set because ValueConverterBind skips any direction whose converter is null.
            var bind = new ValueDataConverterBind<int, int>(source.SourceValue, target.CurrentState, type);
            bind.SetConverters(b => b, v => v);

            observable.AddBind(bind);
            return bind;
        }
        #endregion
        #region Slider
        public static ValueDataBind<float> ValueDataBind(this UISlider target, ValueData<float> source, bool continuous = false, EBindType type = EBindType.TwoWay)
        {
            ObservableBehaviour<float, UISlider> observable = null;
            // continuous picks the ObservableSlider_Float adapter and otherwise the _End one; they
            // are different components, so binding one slider both ways adds both.
            if (continuous)
                observable = target.gameObject.GetOrAddComponent<ObservableSlider_Float>();
            else
                observable = target.gameObject.GetOrAddComponent<ObservableSlider_Float_End>();

            var bind = new ValueDataBind<float>(source, observable, type);
            observable.AddBind(bind);
            return bind;
        }

        public static ValueDataBind<int> ValueDataBind(this UISlider target, ValueData<int> source, bool continuous = false, EBindType type = EBindType.TwoWay)
        {
            ObservableBehaviour<int, UISlider> observable = null;
            if (continuous)
                observable = target.gameObject.GetOrAddComponent<ObservableSlider_Int>();
            else
                observable = target.gameObject.GetOrAddComponent<ObservableSlider_Int_End>();

            var bind = new ValueDataBind<int>(source, observable, type);
            observable.AddBind(bind);
            return bind;
        }

        public static ValueDataConverterBind<S, float> ValueDataConverterBind<S>(this UISlider target, ValueData<S> source, bool continuous = false, EBindType type = EBindType.TwoWay)
        {
            ObservableBehaviour<float, UISlider> observable = null;
            if (continuous)
                observable = target.gameObject.GetOrAddComponent<ObservableSlider_Float>();
            else
                observable = target.gameObject.GetOrAddComponent<ObservableSlider_Float_End>();

            // No converters are set here; until the caller calls SetConverters the bind has none
            // in either direction.
            var bind = new ValueDataConverterBind<S, float>(source, observable, type);
            observable.AddBind(bind);
            return bind;
        }
        #endregion

        #region Input
        public static ValueDataBind<string> ValueDataBind(this TMP_InputField target, ValueData<string> source, EBindType type = EBindType.TwoWay)
        {
            // ValidateNoBackslashR is only installed when the field has no validator, so one set
            // earlier is kept.
            if (target.onValidateInput == null)
            {
                target.ValidateNoBackslashR();
            }

            var observable = target.gameObject.GetOrAddComponent<ObservableInput>();
            var bind = new ValueDataBind<string>(source, observable, type);
            observable.AddBind(bind);
            return bind;
        }
        #endregion

        #region Dropdown
        public static ValueDataBind<string> ValueDataBind(this TMP_Dropdown target, ValueData<string> source, EBindType type = EBindType.TwoWay)
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableTMPDropdown_String>();
            var bind = new ValueDataBind<string>(source, observable, type);
            observable.AddBind(bind);
            return bind;
        }

        public static ValueDataBind<int> ValueDataBind(this TMP_Dropdown target, ValueData<int> source, EBindType type = EBindType.TwoWay)
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableTMPDropdown_Int>();
            var bind = new ValueDataBind<int>(source, observable, type);
            observable.AddBind(bind);
            return bind;
        }

        public static ValueDataConverterBind<int, string> IntConverterDataBind(this TMP_Dropdown target, ValueData<int> source, int defaultValue = 0, EBindType type = EBindType.TwoWay)
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableTMPDropdown_String>();
            var bind = new ValueDataConverterBind<int, string>(source, observable, type);

            // Values travel as their decimal text: 12 becomes "12", and text that does not parse,
            // such as "abc", becomes defaultValue.
            bind.SetConverters(v => { return v.ToString(); }, s =>
            {
                int result;
                return int.TryParse(s, out result) ? result : defaultValue;
            });

            observable.AddBind(bind);
            return bind;
        }
        #endregion

        #region TextData
        public static ValueDataBind<string> ValueDataBind(this TMP_Text target, ValueData<string> source)
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableTMPText>();
            // Text is display-only, so the bind is always OneWay and no bind type parameter is
            // offered.
            var bind = new ValueDataBind<string>(source, observable, EBindType.OneWay);
            observable.AddBind(bind);
            return bind;
        }
        #endregion
        #region ConverterTextData
        public static ValueDataConverterBind<S, string> ValueDataConverterBind<S>(this TMP_InputField target, ValueData<S> source, EBindType type = EBindType.TwoWay)
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableInput>();
            var bind = new ValueDataConverterBind<S, string>(source, observable, type);
            observable.AddBind(bind);
            return bind;
        }

        public static ValueDataConverterBind<S, string> ValueDataConverterBind<S>(this TMP_Text target, ValueData<S> source)
        {
            var observable = target.gameObject.GetOrAddComponent<ObservableTMPText>();
            var bind = new ValueDataConverterBind<S, string>(source, observable, EBindType.OneWay);
            observable.AddBind(bind);
            return bind;
        }
        #endregion

        #region Input
        public static ValueDataConverterBind<int, string> IntDataBind(this TMP_InputField target, ValueData<int> source, int defaultValue = 0, EBindType type = EBindType.TwoWay)
        {
            // The field's input is restricted through ValidateInteger before the bind is created
            // and its converters are set.
            target.ValidateInteger(9);
            var bind = target.ValueDataConverterBind(source, type);

            // A lone "-", typed before the digits of a negative number, maps to 0 instead of going
            // through TryConvertToInt32 with defaultValue.
            bind.SetConverters(v => { return v.ToString(); }, s => { return s == "-" ? 0 : Utils.TryConvertToInt32(s, defaultValue, true); });
            return bind;
        }

        public static ValueDataConverterBind<int, string> IntPositiveDataBind(this TMP_InputField target, ValueData<int> source, int defaultValue = 0, EBindType type = EBindType.TwoWay)
        {
            var bind = target.IntDataBind(source, defaultValue, type);
            // Assigned after IntDataBind, so ValidatePositiveInteger is the validator left in
            // onValidateInput.
            target.onValidateInput = StringUtils.ValidatePositiveInteger;
            return bind;
        }

        public static ValueDataConverterBind<float, string> FloatDataBind(this TMP_InputField target, ValueData<float> source, float defaultValue = 0, string format = "0.##", bool zeroIsEmpty = false, EBindType type = EBindType.TwoWay)
        {
            target.ValidateFloat(9);
            var bind = target.ValueDataConverterBind(source, type);

            // With the default "0.##" format, 3.14159 shows as "3.14", 2.5 as "2.5" and 2 as "2";
            // with zeroIsEmpty an exact 0 shows as an empty field. A lone "-" reads back as 0, and
            // other text goes through TryConvertToFloat with defaultValue.
            bind.SetConverters(v => { return zeroIsEmpty && v == 0 ? "" : v.ToString(format); }, s => { return s == "-" ? 0 : Utils.TryConvertToFloat(s, defaultValue, true); });
            return bind;
        }

        public static ValueDataConverterBind<float, string> FloatPositiveDataBind(this TMP_InputField target, ValueData<float> source, float defaultValue = 0, string format = "0.##", bool zeroIsEmpty = false, EBindType type = EBindType.TwoWay)
        {
            var bind = target.FloatDataBind(source, defaultValue, format, zeroIsEmpty, type);
            // Same ordering as IntPositiveDataBind: this validator replaces whatever FloatDataBind
            // left in onValidateInput.
            target.onValidateInput = StringUtils.ValidatePositiveFloat;
            return bind;
        }
        #endregion

        public static ValueDataConverterBind<S, string> ToStringDataBind<S>(this TMP_Text target, ValueData<S> source, int defaultValue = 0)
        {
            var bind = target.ValueDataConverterBind(source);
            // Only the source-to-text converter is set; the text side never writes back, matching
            // the OneWay bind made for TMP_Text.
            bind.SetConverters(v => { return v.ToString(); }, null);
            return bind;
        }
    }
}
