/*
 * Editor block holding an ordered list of Condition objects bound to its saved parameter list,
 * with one input and two outputs. Init binds the list and ensures it holds at least one condition.
 * OnGetRefs scans each expression for variable references and warns about empty ones.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class ConditionBlock : Block
    {
        public ObservableList<Condition> Conditions { get; private set; }

        public ConditionBlock() : base("Condition")
        {
            EditableParamsInReviewer = true;
            Conditions = new ObservableList<Condition>();
        }

        protected override void Init(DictionaryData parameters)
        {
            var conditions = parameters.GetOrCreateList("c", "Conditions");
            BindUtils.Bind(conditions, Conditions);

            // A block loaded with no stored conditions gets one empty Condition, so the list is
            // never empty after Init.
            if (Conditions.Count == 0)
            {
                Conditions.Add(Create<Condition>());
            }
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            foreach (var condition in Conditions)
            {
                refs.SearchVariableRefsInExpression(condition.Expression);
                // The empty-expression warning is produced only while the collector gathers
                // suggestions; the variable scan runs either way.
                if (refs.searchSuggestions
                    && condition.Expression.IsNullOrEmpty)
                {
                    refs.AddSuggestion(ESuggestionType.Warning, condition.Expression, "Condition_EmptyCondition");
                }
            }
        }
    }
}
