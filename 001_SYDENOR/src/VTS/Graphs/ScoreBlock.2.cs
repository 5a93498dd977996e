/*
 * Editor block with one input and one output that stores a concerns text, a score string and a
 * score expression. OnGetRefs registers only the concerns text as text and scans only the
 * expression for variable references; Score is stored but not referenced there.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class ScoreBlock : Block
    {
        public StringData Concerns { get; private set; }
        public StringData Score { get; private set; }
        public StringData ScoreExpression { get; private set; }

        public ScoreBlock() : base("Score") { }

        protected override void Init(DictionaryData parameters)
        {
            Concerns = parameters.GetOrCreate("o", "Concerns", string.Empty);
            Score = parameters.GetOrCreate("s", "Score", string.Empty);
            ScoreExpression = parameters.GetOrCreate("v", string.Empty);
        }

        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            refs.AddText(Concerns);
            refs.SearchVariableRefsInExpression(ScoreExpression);
        }
    }
}
