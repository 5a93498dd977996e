/*
 * Editor block for a form with a title, optional exit button text, paging and default-value flags,
 * and a list of FormValue entries bound to the saved list "v". OnGetRefs registers the title, the
 * exit text only when exiting is allowed, every label and choice name, and one written variable
 * per value or per choice flag. GetAssignedCustomVars reports the same written names.
 */
using System.Collections.Generic;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class FormBlock : StatsBlock, ICustomVarSetterBlock
    {
        public TextModel Title { get; private set; }
        public BoolData AllowExit { get; private set; }
        public TextModel ExitButtonText { get; private set; }
        public BoolData UseDefaultValues { get; private set; }
        public BoolData Pagination { get; private set; }
        public ObservableList<FormValue> Values { get; private set; } = new ObservableList<FormValue>();

        public FormBlock() : base("Form")
        {
            EditableParamsInReviewer = true;
        }

        protected override void Init(DictionaryData parameters)
        {
            // base.Init runs first, before the form's own keys are read from the same parameters.
            base.Init(parameters);

            Title = TextModel.GetOrCreateTextModel(parameters, "t", "Title");
            AllowExit = parameters.GetOrCreate("a", "AllowExit", false);
            ExitButtonText = TextModel.GetOrCreateTextModel(parameters, "e", "ExitButtonText");
            UseDefaultValues = parameters.GetOrCreate("d", value: false);
            Pagination = parameters.GetOrCreate("p", value: false);
                BindUtils.Bind(parameters.GetOrCreateList("v", "Values"), Values);
            // A form always has at least one value after Init.
            if (Values.Count == 0)
            {
                Values.Add(Create<FormValue>());
            }
        }

        /// <summary>
        /// Reads key "r" directly; a missing key and a stored false both give false.
        /// </summary>
        public bool UsesObsoleteRadioButtonsMode()
        {
            return Parameters.TryGetBool("r", out var useObsoleteRadioButtons) && useObsoleteRadioButtons.Value;
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            refs.AddText(Title);
            if (AllowExit.Value)
            {
                refs.AddText(ExitButtonText);
            }

            foreach (var value in Values)
            {
                refs.AddText(value.Name); // label

                // Choice names count as texts for checkbox, radio-button and dropdown values, as
                // decided by FormValue.UseChoicesList.
                if (value.UseChoicesList())
                {
                    foreach (var choice in value.Choices)
                    {
                        refs.AddText(choice.Name);
                    }
                }

                // A value writes either its own variable or, in flags mode, one flag variable per
                // choice; this branch must stay identical to the one in GetAssignedCustomVars.
                if (!value.UseChoicesFlags())
                {
                    refs.AddVariable_Set(value.VariableName);
                }
                else
                {
                    foreach (var choice in value.Choices)
                    {
                        refs.AddVariable_Set(choice.FlagName);
                    }
                }
            }
        }

        /// <summary>
        /// Names are added as stored, so names repeated across values collapse to one entry in the
        /// set.
        /// </summary>
        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            foreach (var value in Values)
            {
                if (!value.UseChoicesFlags())
                {
                    variables.Add(value.VariableName.Value);
                }
                else
                {
                    foreach (var choice in value.Choices)
                    {
                        variables.Add(choice.FlagName.Value);
                    }
                }
            }
        }
    }
}
