
/*
 * Data object for one form field, holding its type, label, target variable, length settings,
 * slider and selection bounds, and a list of choices. The type decides how the choices are used.
 * UseChoicesList says whether choice names are shown, and UseChoicesFlags says whether each choice
 * writes its own flag variable instead of the single VariableName. GetDefaultType supplies the
 * initial type and takes it from an int under "t" or "TypeData" when one is present.
 */
namespace SYDENOR.VTS.Graphs
{
    public class FormValue : DataObject
    {
        private const string TYPE_KEY = "t2";

        public StringEnumData<EFormValueType> Type { get; private set; }
        public TextModel Name { get; private set; }
        public StringData VariableName { get; private set; }
        public BoolData ShowMaxLength { get; private set; }
        public IntData MaxLength { get; private set; }
        public IntData SliderMin { get; private set; }
        public IntData SliderMax { get; private set; }
        public IntData SelectionMin { get; private set; }
        public IntData SelectionMax { get; private set; }
        
        public ObservableList<FormValueChoice> Choices { get; private set; } = new ObservableList<FormValueChoice>();

        public const int MAX_LENGTH = 4000;

        public BoolData UseFlagsForRadioButtons { get; private set; }

        protected override void Create(bool isNew)
        {
            // GetDefaultType runs as an argument, so it inspects and removes the int keys before
            // the enum under "t2" is created.
            Type = Data.GetOrCreateStringEnum(TYPE_KEY, GetDefaultType());
            Name = TextModel.GetOrCreateTextModel(Data, "n", "Name");

            VariableName = Data.GetOrCreate("v", "VarName", string.Empty);
            ShowMaxLength = Data.GetOrCreate("s", false);
            MaxLength = Data.GetOrCreate("l", 0);

            SliderMin = Data.GetOrCreate("nmin", 0);
            // New values default to a slider range of 0 to 10 and a selection range with min 1 and
            // max 0.
            SliderMax = Data.GetOrCreate("nmax", 10);

            SelectionMin = Data.GetOrCreate("selmin", 1);
            SelectionMax = Data.GetOrCreate("selmax", 0);

            UseFlagsForRadioButtons = Data.GetOrCreate("rf", false);

            var choices = Data.GetOrCreateList("c");
            BindUtils.Bind(choices, Choices);
        }

        /// <summary>
        /// This applies only when "t2" is absent. An int under "t", or failing that under
        /// "TypeData", becomes the type and both keys are removed; for example {"t": 2} yields
        /// (EFormValueType)2 and deletes "t". Otherwise the type is SingleLineText.
        /// </summary>
        private EFormValueType GetDefaultType()
        {
            if (!Data.ContainsKey(TYPE_KEY))
            {
                if (Data.TryGetInt("t", out var type) || Data.TryGetInt("TypeData", out type))
                {
                    Data.Remove("t");
                    Data.Remove("TypeData");
                    return (EFormValueType)type.Value;
                }
            }

            return EFormValueType.SingleLineText;
        }

        public bool IsTextValue()
        {
            switch (Type.Value)
            {
                case EFormValueType.SingleLineText:
                case EFormValueType.MultiLineText:
                case EFormValueType.Password:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checkboxes always use flags. Radio buttons and dropdowns use them only when
        /// UseFlagsForRadioButtons is set, and every other type uses VariableName.
        /// </summary>
        public bool UseChoicesFlags()
        {
            if (Type.Value == EFormValueType.MultipleCheckboxes)
            {
                return true;
            }

            if (IsRadioButtonsEquivalent())
            {
                return UseFlagsForRadioButtons.Value;
            }

            return false;
        }

        /// <summary>
        /// True for checkboxes, radio buttons and dropdowns, so whenever UseChoicesFlags is true
        /// this is true as well.
        /// </summary>
        public bool UseChoicesList()
        {
            if (Type.Value == EFormValueType.MultipleCheckboxes)
            {
                return true;
            }

            return IsRadioButtonsEquivalent();
        }

        public bool IsRadioButtonsEquivalent()
        {
            switch (Type.Value)
            {
                case EFormValueType.RadioButtons:
                case EFormValueType.Dropdown:
                    return true;
                default:
                    return false;
            }
        }
    }
}
