/*
 * Editor block whose settings are all kept directly in the block's Data rather than in the passed
 * parameters. They cover progress, completion and success status, and score values, plus commit
 * flags. Each value group has an override flag, and HasOverrides reports whether any of them or
 * the commit flag is on. Only the progress and score expressions are scanned for variable
 * references.
 */
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class ScormProgressBlock : Block
    {
        public BoolData OverrideProgress { get; private set; }
        public BoolData IgnoreProgressIfLower { get; private set; }
        public IntData Progress { get; private set; }
        public StringData ProgressExpression { get; private set; }

        public BoolData OverrideStatus { get; private set; }
        public IntData Completed { get; private set; }
        public IntData Success { get; private set; }

        public BoolData OverrideScore { get; private set; }
        public BoolData IgnoreScoreIfLower { get; private set; }
        public IntData Score { get; private set; }
        public StringData ScoreExpression { get; private set; }

        public BoolData CommitGameData { get; private set; }
        public BoolData CommitIsFinal { get; private set; }

        public ScormProgressBlock() : base("ScormProgress")
        {
        }

        protected override void Init(DictionaryData parameters)
        {
            // This must run before the GetOrCreate calls below, which may add "sp" and would then
            // make the check true for every block. The result seeds both the progress and the
            // status override flags.
            var hasPreviousPercentProgress = Data.ContainsKey("sp") || Data.ContainsKey("Progress");
            OverrideProgress = Data.GetOrCreateWithInitValue("ovp", false, hasPreviousPercentProgress);
            Progress = Data.GetOrCreate("sp", "Progress", 0);
            ProgressExpression = Data.GetOrCreate("spv", string.Empty);
            IgnoreProgressIfLower = Data.GetOrCreate("ipl", false);

            OverrideStatus = Data.GetOrCreateWithInitValue("ovs", false, hasPreviousPercentProgress);
            // The status defaults are stored as the integer values of the incomplete and unknown
            // enum members.
            Completed = Data.GetOrCreate("sc", "Completed", (int)SYDENOR.VTS.PL.SP.Scorm.ECompletionStatus.incomplete);
            Success = Data.GetOrCreate("ss", "Success", (int)SYDENOR.VTS.PL.SP.Scorm.ESuccessStatus.unknown);

            OverrideScore = Data.GetOrCreate("suos", false);
            IgnoreScoreIfLower = Data.GetOrCreate("isl", false);
            Score = Data.GetOrCreate("ssc", 0);
            ScoreExpression = Data.GetOrCreate("sscv", string.Empty);

            CommitGameData = Data.GetOrCreate("cgd", true);
            CommitIsFinal = Data.GetOrCreate("cif", false);
        }

        protected sealed override void InitConnectors()
        {
            AddConnector(EBlockConnectorType.Input, -1);
            AddConnector(EBlockConnectorType.Output, -1);
        }

        /// <summary>
        /// True when any override flag or CommitGameData is set. Because CommitGameData defaults to
        /// true, a new block with every override off still returns true.
        /// </summary>
        public bool HasOverrides()
        {
            return OverrideProgress.Value || OverrideStatus.Value || OverrideScore.Value || CommitGameData.Value;
        }

        protected override void OnGetRefs(RefsCollector refs)
        {
            base.OnGetRefs(refs);

            refs.SearchVariableRefsInExpression(ProgressExpression);
            refs.SearchVariableRefsInExpression(ScoreExpression);
        }
    }
}
