/*
 * Registers the player's expression functions with ExpressionParser, one AddFunction call per
 * function class, passing each class as a type argument. Each class chooses its script name in its
 * constructor through the Function base, and some of those names differ from the class names.
 */
using SYDENOR.ExpressionParsing;

namespace SYDENOR.VTS.PL.ExpressionParsing
{
    public static class VTSPlayerParserActions
    {
        /// <summary>
        /// Every call registers the whole set again. Expressions that use these functions depend on
        /// AddActions having run, so call it before they are evaluated.
        /// </summary>
        public static void AddActions()
        {
            ExpressionParser.AddFunction<ResetScoresFunction>();
            ExpressionParser.AddFunction<AllowSubtitlesFunction>();
            ExpressionParser.AddFunction<ClearSavedVariablesFunction>();
            // ResetBlocksFunction is named resetAllBlocks for scripts.
            ExpressionParser.AddFunction<ResetBlocksFunction>();
            ExpressionParser.AddFunction<IsLookAtFunction>();
            ExpressionParser.AddFunction<AllowZonesClickFunction>();
            ExpressionParser.AddFunction<RefreshZonesFunction>();
            ExpressionParser.AddFunction<ShowScoreNotificationFunction>();
            ExpressionParser.AddFunction<SetScormScoreFunction>();
            // SetScormProgressionFunction is named setScormProgress for scripts.
            ExpressionParser.AddFunction<SetScormProgressionFunction>();
            ExpressionParser.AddFunction<SetMinMaxScormScoreFunction>();
            // FinalizeSessionScormFunction is named terminateScorm for scripts.
            ExpressionParser.AddFunction<FinalizeSessionScormFunction>();
            ExpressionParser.AddFunction<AddScormInteractionFunction>();
            ExpressionParser.AddFunction<Set360SpeedFunction>();
            ExpressionParser.AddFunction<AllowSkipFunction>();
            ExpressionParser.AddFunction<ResetBadgesFunction>();
            ExpressionParser.AddFunction<ShowProgressBarFunction>();
            ExpressionParser.AddFunction<GetSkillNamesFunction>();
            ExpressionParser.AddFunction<GetSkillScoresFunction>();
            ExpressionParser.AddFunction<GetSkillMinScoresFunction>();
            ExpressionParser.AddFunction<GetSkillMaxScoresFunction>();
            ExpressionParser.AddFunction<HasBadgeFunction>();
            ExpressionParser.AddFunction<FlagListToHexaFunction>();
            ExpressionParser.AddFunction<HexaToFlagListFunction>();
            ExpressionParser.AddFunction<CopyToClipboardFunction>();
            ExpressionParser.AddFunction<AllowMultipleExecByFrameFunction>();
            ExpressionParser.AddFunction<SendDataToWebPageFunction>();
            ExpressionParser.AddFunction<GetDataFromWebPageFunction>();
            ExpressionParser.AddFunction<EnablePeriodicCommitFunction>();
            ExpressionParser.AddFunction<CommitGameDataFunction>();
            ExpressionParser.AddFunction<CommitFinalGameDataFunction>();
            ExpressionParser.AddFunction<RestartScenarioFunction>();
            ExpressionParser.AddFunction<ExitProjectFunction>();
            ExpressionParser.AddFunction<MoveCharacterFunction>();
            ExpressionParser.AddFunction<WalkCharacterFunction>();
            ExpressionParser.AddFunction<TurnCharacterFunction>();
            ExpressionParser.AddFunction<MoveMediaSlotFunction>();
        }
    }
}
