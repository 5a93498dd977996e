/*
 * Holds the saved progress and settings of one play session as typed entries of the underlying
 * Data store: scenario and scene position, variables, inventory, elapsed time, skills, block and
 * sound state, and flags that override score, progress and status. Create binds every property to
 * an entry by string key through GetOrCreate calls, giving a default for each one. A loaded save
 * and a fresh one therefore expose the same properties. The setters are private, so outside code
 * changes values through the returned data objects rather than by replacing them.
 */
using System;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL
{
    public class GameState : DataObject
    {
        public StringData GameID { get; private set; }
        public IntData ScenarioVersion { get; private set; }
        public IntData ScenarioID { get; private set; }
        public StringData Date { get; private set; }
        public StringData SceneID { get; private set; }
        public IntData SceneBlockInputIndex { get; private set; }
        public DictionaryData Variables { get; private set; }
        public ListData Inventory { get; private set; }
        public FloatData Time { get; private set; }
        public DictionaryData ScoredSkills { get; private set; }
        public DictionaryData Blocks { get; private set; }
        public DictionaryData Sounds { get; private set; }
        public BoolData PeriodicCommit { get; private set; }
        public BoolData AllowSkip { get; private set; }
        public BoolData ShowScore { get; private set; }
        public BoolData Subtitles { get; private set; }
        public IntData LookLocked360 { get; private set; }
        public IntData Allow360 { get; private set; }
        public BoolData OverrideProgress { get; private set; }
        public FloatData Progression { get; private set; }
        public BoolData UseScoreOverride { get; private set; }
        public IntData ScoreOverride { get; private set; }
        public BoolData OverrideStatus { get; private set; }
        public StringData CompletionStatus { get; private set; }
        public StringData SuccessStatus { get; private set; }
        public DictionaryData TeleportName  { get; private set; }
        public StringData TimerBlock { get; private set; }
        public FloatData timerDuration { get; private set; }

        protected override void Create(bool isNew)
        {
            // Data is read only after the base Create has run with the same isNew flag.
            base.Create(isNew);
            GameID = Data.GetOrCreate("GameID", String.Empty);
            // ScenarioVersion and ScenarioID default to -1. The other integers here default to 0.
            ScenarioVersion = Data.GetOrCreate("ScenarioVersion", -1);
            ScenarioID = Data.GetOrCreate("ScenarioID", -1);
            Date = Data.GetOrCreate("Date", String.Empty);
            SceneID = Data.GetOrCreate("SceneID", String.Empty);
            // The stored key is SceneInputIndex, not the property name, so code that reads Data by
            // key must use that string.
            SceneBlockInputIndex = Data.GetOrCreate("SceneInputIndex", 0);
            Variables = Data.GetOrCreateDictionary("Variables");
            Inventory = Data.GetOrCreateList("Inventory");
            Time = Data.GetOrCreate("Time", 0f);
            // Stored under the key Skills.
            ScoredSkills = Data.GetOrCreateDictionary("Skills");
            Blocks = Data.GetOrCreateDictionary("Blocks");
            Sounds =  Data.GetOrCreateDictionary("Sounds");
            PeriodicCommit = Data.GetOrCreate("PeriodicCommit", true);
            AllowSkip = Data.GetOrCreate("AllowSkip", true);
            ShowScore = Data.GetOrCreate("ShowScore", true);
            Subtitles = Data.GetOrCreate("Subtitles", true);
            // LookLocked360 and Allow360 are integers that default to 0, not booleans like the
            // flags next to them.
            LookLocked360 = Data.GetOrCreate("LookLocked360", 0);
            Allow360 = Data.GetOrCreate("Allow360", 0);
            // Each override flag defaults to false and sits beside the value it gates:
            // Progression, ScoreOverride, and the two status strings.
            OverrideProgress = Data.GetOrCreate("OverrideProgress", false);
            Progression = Data.GetOrCreate("Progression", 0f);
            UseScoreOverride = Data.GetOrCreate("UseScoreOverride", false);
            ScoreOverride = Data.GetOrCreate("ScoreOverride", 0);
            OverrideStatus = Data.GetOrCreate("OverrideStatus", false);
            CompletionStatus = Data.GetOrCreate("CompletionStatus", String.Empty);
            SuccessStatus = Data.GetOrCreate("SuccessStatus", String.Empty);
            TeleportName = Data.GetOrCreateDictionary("TeleportName");
            TimerBlock = Data.GetOrCreate("TimerBlock", String.Empty);
            timerDuration = Data.GetOrCreate("timerDuration", 0f);
        }
    }
}
