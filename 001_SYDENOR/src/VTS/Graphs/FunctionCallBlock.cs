/*
 * Block that calls a function, meaning a GroupBlock found by name in refs.FunctionBlocks, and
 * passes per-parameter overrides stored under "p". During reference collection it looks up that
 * group's FunctionParams. For each parameter it reads the override stored under the parameter's
 * variable name: a text dictionary for text parameters, or an expression string otherwise.
 * Suggestions warn about empty expressions, an unassigned name, or a name with no matching
 * function.
 */
using TMPro;

namespace SYDENOR.VTS.Graphs
{
    public class FunctionCallBlock : Block
    {
        public StringData FunctionName { get; private set; }
        public DictionaryData ParamsOverrides { get; private set; }

        public FunctionCallBlock() : base("FunctionCall")
        {
        }

        protected override void Init(DictionaryData parameters)
        {
            FunctionName = parameters.GetOrCreate("f", string.Empty);
            ParamsOverrides = parameters.GetOrCreateDictionary("p");
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            // Without a matching function, no overrides are inspected; a parameter with no stored
            // override is skipped silently.
            if (refs.FunctionBlocks.TryGetValue(FunctionName.Value, out GroupBlock block))
            {
                foreach (FunctionParam param in block.FunctionParams)
                {
                    string varName = param.VariableName.Value;
                    if (param.IsTextVariable.Value)
                    {
                        if (ParamsOverrides.TryGetDictionary(varName, out DictionaryData paramData))
                        {
                            // The override is wrapped in a new TextModel and registered with the
                            // speaker id taken from the function's parameter definition.
                            refs.AddText(TextModel.CreateTextModel(paramData), param.SpeakerID);
                        }
                    }
                    else if (refs.searchVariables || refs.searchSuggestions)
                    {
                        if (ParamsOverrides.TryGetString(varName, out StringData expression))
                        {
                            refs.SearchVariableRefsInExpression(expression);
                            if (refs.searchSuggestions && expression.IsNullOrEmpty)
                            {
                                refs.AddSuggestion(ESuggestionType.Warning, expression, "SetVar_EmptyExpression");
                            }
                        }
                    }
                }
            }

            if (refs.searchSuggestions)
            {
                if (FunctionName.IsNullOrEmpty)
                {
                    // The empty-name check comes first, so a block with no name never also gets
                    // the does-not-exist warning.
                    refs.AddSuggestion(ESuggestionType.Warning, null, "NoFunctionAssigned", FunctionName.Value);
                }
                else if (!refs.FunctionBlocks.ContainsKey(FunctionName.Value))
                {
                    refs.AddSuggestion(ESuggestionType.Warning, null, "FunctionBlockDoesntExist", FunctionName.Value);
                }
            }
        }


        public override void GetDisplayedNameInfo(DisplayedNameInfo info)
        {
            // An unnamed call falls back to the base display name; otherwise the function name is
            // shown in italics.
            if (FunctionName.IsNullOrEmpty)
            {
                base.GetDisplayedNameInfo(info);
                return;
            }
            info.rawText = FunctionName.Value;
            info.fontStyle = FontStyles.Italic;
        }
    }
}
