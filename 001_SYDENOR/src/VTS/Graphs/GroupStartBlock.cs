/*
 * Start block of a group's inner graph. When the owning GroupBlock is a function, this block
 * serves as the entry point for its parameters. Each parameter is reported as a set variable, its
 * expression or text is registered, and empty names or expressions raise warnings.
 */
using System.Collections.Generic;

namespace SYDENOR.VTS.Graphs
{
    public class GroupStartBlock : AbstractGroupStartBlock, ICustomVarSetterBlock, IVoiceOverBlock
    {
        /// <summary>
        /// Casts the owning graph's container, so this block must sit inside a GroupBlock; any
        /// other container type makes the cast throw.
        /// </summary>
        private GroupBlock OwnerGroup => (GroupBlock)Owner.BlockContainer;


        public GroupStartBlock() : base("GroupStart")
        {
            HasParams = true;
        }


        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);
            if (OwnerGroup.IsFunction.Value)
            {
                foreach (FunctionParam param in OwnerGroup.FunctionParams)
                {
                    if (refs.searchVariables)
                    {
                        // Parameter variables and their expressions are gathered only when
                        // variables are searched, while texts are registered regardless.
                        refs.AddVariable_Set(param.VariableName, null);
                        if (!param.IsTextVariable.Value)
                        {
                            refs.SearchVariableRefsInExpression(param.Expression);
                        }
                    }

                    if (param.IsTextVariable.Value)
                    {
                        refs.AddText(param.Text, param.SpeakerID);
                    }

                    if (refs.searchSuggestions)
                    {
                        if (param.VariableName.IsNullOrEmpty)
                        {
                            refs.AddSuggestion(ESuggestionType.Warning, param.VariableName, "SetVar_EmptyVariableName");
                        }

                        // Text parameters skip the empty-expression check because their value is
                        // in Text.
                        if (!param.IsTextVariable.Value && param.Expression.IsNullOrEmpty)
                        {
                            refs.AddSuggestion(ESuggestionType.Warning, param.Expression, "SetVar_EmptyExpression");
                        }
                    }
                }
            }
        }


        public void GetAssignedCustomVars(HashSet<string> variables)
        {
            if (OwnerGroup.IsFunction.Value)
            {
                foreach (FunctionParam param in OwnerGroup.FunctionParams)
                {
                    variables.Add(param.VariableName.Value);
                }
            }
        }


        public void GetVoiceOverID(RefsCollector refs)
        {
            if (OwnerGroup.IsFunction.Value)
            {
                foreach (FunctionParam param in OwnerGroup.FunctionParams)
                {
                    // Expression parameters add no voice-over reference.
                    if (param.IsTextVariable.Value)
                    {
                        refs.AddVoiceOverRef(param.SpeakerID);
                    }
                }
            }
        }
    }
}
