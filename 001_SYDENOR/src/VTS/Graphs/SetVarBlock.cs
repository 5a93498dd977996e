/*
 * Editor-side block that holds a list of variable setters and a mode stored as an integer under
 * "m". Init binds the stored setter list and adds one entry if it is empty. OnGetRefs reports
 * variable references and warnings for each setter, and GetAssignedCustomVars lists the names it
 * writes. In both places, setters with ExecMode true are not counted as assigning a named
 * variable.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS.Graphs
{
    public class SetVarBlock : Block, ICustomVarSetterBlock
    {
        public enum EMode
        {
            Assign,
            Save,
            Load,
            ScoreSetters
        }

        public IntData ModeData { get; private set; }
        public EMode Mode { get { return (EMode) ModeData.Value; } set { ModeData.Value = (int) value; } }
        public ObservableList<VarSetter> VarSetters { get; private set; }
        /// <summary>
        /// The variant is the mode's integer value, so each EMode counts as a separate variant.
        /// </summary>
        public override int Variant { get { return ModeData.Value; } }

        public SetVarBlock()
          : base("SetVar")
        {
            EditableParamsInReviewer = false;
            VarSetters = new ObservableList<VarSetter>();
        }

        protected override void Init(DictionaryData parameters)
        {
            ModeData = parameters.GetOrCreate("m", "Mode", 0);
            BindUtils.Bind(parameters.GetOrCreateList("v", "VarSetters"), VarSetters);
            // A new or emptied block starts with one default setter.
            if (VarSetters.Count == 0)
            {
                VarSetters.Add(DataObject.Create<VarSetter>());
            }
        }

        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            foreach (var varSetter in VarSetters)
            {
                if (refs.searchVariables)
                {
                    string displayString;
                    int variantNumber;
                    float duration;
                    // The display string is used as the reference name for both the variable and
                    // its expression references.
                    varSetter.GetDisplayString(out displayString, out variantNumber, out duration);
                    var displayName = displayString;
                    // Only setters with ExecMode false assign a named variable; the expression is
                    // searched in every case.
                    if (varSetter.ExecMode.Value == false)
                    {
                        refs.AddVariableRef(varSetter.VariableName.Value, varSetter.VariableName, 0, displayName, showInList:true);
                    }
                    refs.SearchVariableRefsInExpression(varSetter.Expression, displayName, variantNumber);
                }

                if (refs.searchSuggestions)
                {
                    if (varSetter.ExecMode.Value == false && varSetter.VariableName.IsNullOrEmpty)
                    {
                        refs.AddSuggestion(ESuggestionType.Warning, varSetter.VariableName, "SetVar_EmptyVariableName");
                    }

                    // Save mode gives no warning for an empty expression; every other mode does.
                    if (Mode != EMode.Save && varSetter.Expression.IsNullOrEmpty)
                    {
                        refs.AddSuggestion(ESuggestionType.Warning, varSetter.Expression, "SetVar_EmptyExpression");
                    }
                }
            }
        }
        /// <summary>
        /// Adds the name of each setter with ExecMode false to the caller's set. Duplicate names
        /// merge through the HashSet.
        /// </summary>
        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            foreach (var varSetter in VarSetters)
            {
                if (varSetter.ExecMode.Value == false)
                {
                    variables.Add(varSetter.VariableName.Value);
                }
            }
        }
    }
}
