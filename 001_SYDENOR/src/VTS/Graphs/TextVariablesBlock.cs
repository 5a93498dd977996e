/*
 * Editor-side block that fills text into variables in one of three modes: a separate variable per
 * row, a list collection, or a dictionary collection keyed per row. Rows are TextVarSetter objects
 * bound to the stored "v" list. OnGetRefs, GetAssignedCustomVars and GetVoiceOverID all read the
 * same rows and the current mode, so changing Mode changes which names they report.
 */
using System.Collections.Generic;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class TextVariablesBlock : Block, ICustomVarSetterBlock, IVoiceOverBlock
    {
        public enum EMode
        {
            SimpleVariables,
            FillList,
            FillDictionary
        }

        public IntData ModeData { get; private set; }
        public EMode Mode { get { return (EMode)ModeData.Value; } set { ModeData.Value = (int)value; } }
        public StringData Collection { get; private set; }
        public ObservableList<TextVarSetter> TextVarSetters { get; private set; }

        public TextVariablesBlock() : base("TextVariables")
        {
            EditableParamsInReviewer = true;
            TextVarSetters = new ObservableList<TextVarSetter>();
        }

        protected override void Init(DictionaryData parameters)
        {
            ModeData = parameters.GetOrCreate("m", "Mode", 0);
            Collection = parameters.GetOrCreate("c", string.Empty);
            BindUtils.Bind(parameters.GetOrCreateList("v"), TextVarSetters);

            // A new or emptied block starts with one row.
            if (TextVarSetters.Count == 0)
            {
                 TextVarSetters.Add(DataObject.Create<TextVarSetter>());
            }
        }

        protected sealed override void InitConnectors() { AddConnector(EBlockConnectorType.Input); AddConnector(EBlockConnectorType.Output); }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            // In list and dictionary modes, the collection is recorded as both read and written.
            if (Mode != EMode.SimpleVariables)
            {
                refs.AddVariable_Get(Collection);
                refs.AddVariable_Set(Collection);
            }

            foreach (var textVarSetter in TextVarSetters)
            {
                if (refs.searchVariables)
                {
                    // Only SimpleVariables rows name their own variable. In FillDictionary the key
                    // is searched as an expression, and FillList rows add no variable reference.
                    if (Mode == EMode.SimpleVariables)
                    {
                        var displayName = textVarSetter.GetDisplayString(Mode);
                        refs.AddVariableRef(textVarSetter.VariableName.Value, textVarSetter.VariableName, 0, displayName, showInList:true);
                    }
                    else if (Mode == EMode.FillDictionary)
                    {
                        refs.SearchVariableRefsInExpression(textVarSetter.DictionaryKey);
                    }
                }

                // The empty-name warning applies only in SimpleVariables, where the row's name is
                // the target.
                if (refs.searchSuggestions && Mode == EMode.SimpleVariables && textVarSetter.VariableName.IsNullOrEmpty)
                {
                    refs.AddSuggestion(ESuggestionType.Warning, textVarSetter.VariableName, "SetVar_EmptyVariableName");
                }

                // Every row's text and speaker are reported, whatever the mode.
                refs.AddText(textVarSetter.Text, textVarSetter.SpeakerID);
            }
        }

        /// <summary>
        /// In SimpleVariables each row's name is added; in the other modes only the collection name
        /// is added.
        /// </summary>
        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            if (Mode == EMode.SimpleVariables)
            {
                foreach (var textVarSetter in TextVarSetters)
                {
                    variables.Add(textVarSetter.VariableName.Value);
                }
            }
            else
            {
                variables.Add(Collection.Value);
            }
        }

        /// <summary>
        /// Reports each row's speaker ID as a voice-over reference, one call per row.
        /// </summary>
        public void GetVoiceOverID(RefsCollector refs)
        {
            foreach (var textVarSetter in TextVarSetters)
            {
                refs.AddVoiceOverRef(textVarSetter.SpeakerID);
            }
        }

    }
}
