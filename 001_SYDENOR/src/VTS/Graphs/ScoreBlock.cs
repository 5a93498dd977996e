/*
 * ScoreBlock stores one score list under key "s", checked right after it is read. The block has
 * one input and one output. It reports its list to score consumers such as ScenarioEndBlock.
 */
using System.Collections.Generic;
using SYDENOR.VTS.PL.SP.GraphPlayer;

namespace SYDENOR.VTS.Graphs
{
    public class ScoreBlock : Block, IScoreBlock
    {
        public ListData Scores { get; private set; }

        public ScoreBlock() : base("Score")
        {
            EditableParamsInReviewer = true;
        }

        protected override void Init(DictionaryData parameters)
        {
            Scores = parameters.GetOrCreateList("s", "Scores");
            CheckScoreList(Scores);
        }

        protected override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input);
            AddConnector(EBlockConnectorType.Output);
        }

        /// <summary>
        /// usedOnly is ignored, and the list is always added.
        /// </summary>
        public void GetScoreLists(List<ListData> list, bool usedOnly)
        {
            list.Add(Scores);
        }
    }
}
