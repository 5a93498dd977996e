/*
 * Holds the record of one play of a scenario: per-skill scores, progress, status, variables,
 * badges, timing, identifiers and an optional saved game state, each bound to a key of the Data
 * dictionary. Skill scores enter through AddSkillScores or SetSkillScore. Each change to the
 * scored-skill dictionary recomputes the total and the average, and the scores are mirrored into
 * SCORM objectives when a SCORM session is running. SaveDataForUpload serialises and encrypts
 * Data, then either sends it through the WebGL bridge or writes it for upload. RetrieveSavedGame
 * rebuilds records from a saved JSON list.
 */
using SYDENOR.Localization;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Perform;
using SYDENOR.VTS.PL.SP;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using SYDENOR.VTS.PL.SP.Scorm;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.PL
{
    public class GameData : DataObject
    {
        private const string GAME_STATE_KEY = "SavedGame";

        /// <summary>
        /// Null for records rebuilt by RetrieveSavedGame. It must be set before
        /// InitGameStateForCurrentScenario or AddSkillScores is called, because both read it
        /// directly.
        /// </summary>
        private Scenario _scenario;

        /// <summary>
        /// Set once a finished record has been uploaded. From then on, SaveDataForUpload returns at
        /// once.
        /// </summary>
        private bool _finishIsAlreadySent;

        public StringData GameID { get; private set; }
        public IntData ScenarioID { get; private set; }
        public StringData AppLanguage { get; private set; }
        public StringData LocalizedName { get; private set; }
        public IntData Score { get; private set; }
        public IntData ScoreRaw { get; private set; }
        public DictionaryData ScoredSkills { get; private set; }
        public bool OverrideProgress { get; set; }
        public FloatData Progression { get; private set; }
        public BoolData UseScoreOverride { get; private set; }
        public int ScoreOverride { get; set; }
        public bool OverrideStatus { get; set; }
        public StringData CompletionStatus { get; private set; }
        public StringData SuccessStatus { get; private set; }
        public DictionaryData GameVariables { get; private set; }
        public DictionaryData ProjectSavedVariables { get; private set; }
        public FloatData Duration { get; private set; }
        public StringData Date { get; private set; }
        public StringData DateWeb { get; private set; }
        public StringData PlayerProjectId { get; private set; }
        public StringData Login { get; private set; }
        public StringData Platform { get; private set; }
        public StringData Version { get; private set; }
        public StringData GenerationDate { get; private set; }
        public StringData VTSPerformID { get; private set; }
        public IntData OrgId { get; set; }
        public IntData SessionId { get; set; }
        public IntData WebContextID { get; set; }
        public IntData ContextVersion { get; set; }
        public ListData ActiveBadges { get; set; }
        public GameState GameState { get; private set; }

        public BoolData HasFinished { get; private set; }

        public BoolData IsFirstCommit { get; private set; }
        public BoolData ResetBadges { get; private set; }

        public ListData Events { get; private set; }

        public HashSet<string> UsedSkills { get; private set; }
        /// <summary>
        /// True when the stored login equals the login of the account currently signed in.
        /// </summary>
        public bool IsFromAccount => Login.Value == AccountManager.Instance.Login;

        /// <summary>
        /// Collects the IDs of skills marked as used in the scenario, since only those can receive
        /// a score. With a null scenario, UsedSkills stays null.
        /// </summary>
        public GameData(Scenario scenario)
        {
            _scenario = scenario;
            if (_scenario != null)
            {
                UsedSkills = new HashSet<string>();
                foreach (SkillEvaluationInfo skillEval in _scenario.SkillEvals)
                {
                    if (skillEval.Used.Value)
                    {
                        UsedSkills.Add(skillEval.SkillID.Value);
                    }
                }
            }
        }

        /// <summary>
        /// GetOrCreate keeps a value already present in Data, such as one from a loaded record, and
        /// writes the default only when the key is missing. Some keys differ from the property
        /// names (HasFinished is "HasFinish", ScoredSkills is "Skills", ActiveBadges is "Badges"),
        /// and the keys are what gets serialised. The handlers attached here make every add, remove
        /// or change in Skills rerun CalculateScore.
        /// </summary>
        protected override void Create(bool isNew)
        {
            AppLanguage = Data.GetOrCreate("Language", LocalizationManager.Instance.GetLanguage("APP"));
            GameID = Data.GetRandomID("GameID", 32);
            ScenarioID = Data.GetOrCreate("ScenarioId", (_scenario == null) ? (-1) : _scenario.ID.Value);
            LocalizedName = Data.GetOrCreate("LocalizedName", (_scenario == null) ? "NotFound" : _scenario.Name.GetText(true).Value);
            Score = Data.GetOrCreate("Score", 0);
            ScoreRaw = Data.GetOrCreate("ScoreRaw", 0);
            ScoredSkills = Data.GetOrCreateDictionary("Skills");
            Progression = Data.GetOrCreate("Progression", 0f);
            UseScoreOverride = Data.GetOrCreate("UseScoreOverride", value: false);
            CompletionStatus = Data.GetOrCreate("CompletionStatus", EStatus.incomplete.ToString());
            SuccessStatus = Data.GetOrCreate("SuccessStatus", ESuccessStatus.unknown.ToString());
            GameVariables = Data.GetOrCreateDictionary("Variables");
            ProjectSavedVariables = Data.GetOrCreateDictionary("SavedVariables");
            Duration = Data.GetOrCreate("Duration", 0f);
            Date = Data.GetOrCreate("Date", DateTime.Now.ToString());
            DateWeb = Data.GetOrCreate("DateWeb", Utils.NowDateTimeForWeb(forceUTC: true));
            HasFinished = Data.GetOrCreate("HasFinish", value: false);
            IsFirstCommit = Data.GetOrCreate("IsFirstCommit", value: false);
            ResetBadges = Data.GetOrCreate("ResetBadges", value: false);
            ScoredSkills.OnKeyValueChanged += ScoredSkills_OnKeyValueChanged;
            ScoredSkills.OnKeyValueAdded += ScoredSkills_OnKeyValueAddedOrRemoved;
            ScoredSkills.OnKeyValueRemoved += ScoredSkills_OnKeyValueAddedOrRemoved;
            PlayerProjectId = Data.GetOrCreate("PlayerProjectId", string.Empty);
            Login = Data.GetOrCreate("Login", string.Empty);
            Platform = Data.GetOrCreate("Platform", string.Empty);
            Version = Data.GetOrCreate("Version", string.Empty);
            GenerationDate = Data.GetOrCreate("GenerationDate", string.Empty);
            Events = Data.GetOrCreateList("Events");
            VTSPerformID = Data.GetOrCreate("VTSPerformID", string.Empty);
            OrgId = Data.GetOrCreate("OrgId", 0);
            SessionId = Data.GetOrCreate("SessionId", 0);
            WebContextID = Data.GetOrCreate("WebContextID", 0);
            ContextVersion = Data.GetOrCreate("ContextVersion", 0);
            ActiveBadges = Data.GetOrCreateList("Badges");
        }

        /// <summary>
        /// Finishing sets progress to 1 unless OverrideProgress is set, and sets completed/passed
        /// unless OverrideStatus is set. It also removes the saved game state from Data.
        /// </summary>
        public void SetFinished(bool finished)
        {
            HasFinished.Value = finished;

            if (finished) {
                if (!OverrideProgress) {
                    Progression.Value = 1f;
                }

                if (!OverrideStatus)
                {
                    CompletionStatus.Value = EStatus.completed.ToString();
                    SuccessStatus.Value = ESuccessStatus.passed.ToString();
                }

                DeleteGameState();
            }
        }

        /// <summary>
        /// Creates the state only once and stamps it with this record's GameID, the scenario's
        /// edition number and the ScenarioID.
        /// </summary>
        public void InitGameStateForCurrentScenario()
        {
            if (GameState == null)
            {
                CreateGameState();
                GameState.GameID.Value = GameID.Value;
                GameState.ScenarioVersion.Value = _scenario.NumberEdition.Value;
                GameState.ScenarioID.Value = ScenarioID.Value;
            }
        }

        /// <summary>
        /// Creates the state without stamping identifiers, and does nothing if one already exists.
        /// </summary>
        public void InitGameState()
        {
            if (GameState == null)
            {
                CreateGameState();
            }
        }

        /// <summary>
        /// Checks the key in Data rather than the GameState property. It therefore reports a state
        /// loaded from saved data before InitGameState runs, and reports false after
        /// DeleteGameState.
        /// </summary>
        public bool HasGameState()
        {
            return Data.ContainsKey(GAME_STATE_KEY);
        }

        private void CreateGameState()
        {
            GameState = Create<GameState>(Data.GetOrCreateDictionary(GAME_STATE_KEY));
        }

        /// <summary>
        /// Removes only the key. The GameState property keeps its object, so the two init methods
        /// will not create a new one afterwards.
        /// </summary>
        public void DeleteGameState()
        {
            Data.Remove(GAME_STATE_KEY);
        }

        /// <summary>
        /// Reports a scored interaction to SCORM. The result is correct when the scores sum above
        /// zero, and each score's skill ID is matched to a SCORM objective, with unmatched IDs
        /// dropped. Nothing is sent when SCORM is not initialised or when the source block is a
        /// StatsBlock with UseStats off.
        /// </summary>
        public void AddScormInteraction(PlayerBlock sourceBlock, ListData scores, string simplifiedResponse, string rawResponse, string scormInteractionName, EInteractionType scormInteractionType)
        {
            if (!IsScormWrapperInitialized())
            {
                return;
            }

            EInteractionResult interactionResult = (((ScoreData.GetScoreSum(VTSEngine.Instance.Scenario, scores) > 0) ? EInteractionResult.correct : EInteractionResult.incorrect));
            if (ScormWrapper.Instance.IsInit)
            {
                List<string> list = new List<string>();
                foreach (DictionaryData score in scores)
                {
                    list.Add(score.GetString("ID"));
                }

                // An empty or null name is replaced by a fixed placeholder name.
                if (string.IsNullOrEmpty(scormInteractionName))
                {
                    scormInteractionName = "unamed_interaction";
                }

                List<ScormObjective> list2 = new List<ScormObjective>();
                foreach (string skill in list)
                {
                    ScormObjective scormObjective = ScormWrapper.Instance.Objectives.Find((ScormObjective x) => x.SkillID == skill);
                    if (scormObjective != null)
                    {
                        list2.Add(scormObjective);
                    }
                }

                Block block = sourceBlock.Block;
                if (block != null && block is StatsBlock statsBlock && !statsBlock.UseStats.Value)
                {
                    return;
                }

                ScormWrapper.Instance.CreateInteraction(scormInteractionName, scormInteractionType, simplifiedResponse, rawResponse, interactionResult, sourceBlock.TimeElapsed, sourceBlock.TimestampStart, list2);
            }
        }

        /// <summary>
        /// Adds each entry to its skill only when the scenario uses scores. An entry without an
        /// integer "Score" counts as 0.
        /// </summary>
        public void AddSkillScores(ListData scoreList)
        {
            if (_scenario.UseScore.Value)
            {
                foreach (DictionaryData scoreData in scoreList)
                {
                    scoreData.TryGetInt("Score", out IntData data);
                    int score = ((data != null) ? data.Value : 0);
                    string skillId = scoreData.GetString("ID");
                    AddSkillScore(skillId, score);
                }
            }
        }

        /// <summary>
        /// Example: a skill at 5 receiving 3 is set to 8. A skill with no score yet starts from 0.
        /// </summary>
        public void AddSkillScore(string skillId, int score)
        {
            SetSkillScore(skillId, GetSkillScore(skillId) + score);
        }

        /// <summary>
        /// Ignored for skills the scenario does not use. Remove and then Add each fire a handler,
        /// so the score is recalculated after each of the two steps.
        /// </summary>
        public void SetSkillScore(string skillId, int score)
        {
            if (IsSkillUsed(skillId))
            {
                ScoredSkills.Remove(skillId);
                ScoredSkills.Add(skillId, score);

                if (IsScormWrapperInitialized())
                {
                    ScormObjective obj = ScormWrapper.Instance.Objectives.Find((ScormObjective x) => x.SkillID == skillId);
                    if (obj != null)
                    {
                        obj.ScoreRaw = score;
                        // Maps the raw score onto 0 to 100 between the objective's min and max.
                        // Example: min 0, max 10 and raw 7 give 70, while raw 12 is clamped to
                        // 100. When max equals min, ScoreScaled is left unchanged.
                        float len = obj.ScoreMax - obj.ScoreMin;

                        Debug.Log("obj.ScoreRaw : " + obj.ScoreRaw);
                        Debug.Log("obj.ScoreMin : " + obj.ScoreMin);
                        Debug.Log("len : " + len);
                        Debug.Log("(obj.ScoreRaw - obj.ScoreMin) / len) * 100 : " + ((obj.ScoreRaw - obj.ScoreMin) / len * 100f));
                        if (len != 0f)
                        {
                            obj.ScoreScaled = Mathf.Clamp((obj.ScoreRaw - obj.ScoreMin) / len * 100f, 0, 100f);
                        }

                        Debug.Log("Mathf.Clamp((((obj.ScoreRaw - obj.ScoreMin) / len) * 100f), 0f, 100f) : " + Mathf.Clamp((obj.ScoreRaw - obj.ScoreMin) / len * 100f, 0f, 100));
                        Debug.Log("obj.ScoreScaled : " + obj.ScoreScaled);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for a skill with no stored integer score.
        /// </summary>
        public int GetSkillScore(string skillId)
        {
            if (ScoredSkills.TryGetInt(skillId, out var value))
            {
                return value.Value;
            }

            return 0;
        }

        public bool HasScore()
        {
            return ScoredSkills.Count > 0;
        }

        private void ScoredSkills_OnKeyValueAddedOrRemoved(IObservableDictionary<string, AbstractData> sender, string key, AbstractData value)
        {
            CalculateScore();
        }

        private void ScoredSkills_OnKeyValueChanged(IObservableDictionary<string, AbstractData> sender, string key, AbstractData oldValue, AbstractData newValue)
        {
            CalculateScore();
        }

        /// <summary>
        /// With the override on, both scores take ScoreOverride. Otherwise ScoreRaw is the rounded
        /// sum and Score the rounded average: 80, 60 and 70 give 210 and 70, and no skills give 0.
        /// Every value in Skills is expected to be IntData. The running scenario's score variables
        /// are refreshed at the end.
        /// </summary>
        public void CalculateScore()
        {
            if (UseScoreOverride.Value)
            {
                ScoreRaw.Value = ScoreOverride;
                Score.Value = ScoreOverride;
            }
            else
            {
                float num = 0f;
                foreach (KeyValuePair<string, AbstractData> scoredSkill in ScoredSkills)
                {
                    num += (scoredSkill.Value as IntData).Value;
                }

                ScoreRaw.Value = Mathf.RoundToInt(num);
                num = ((ScoredSkills.Count > 0) ? (num / (float)ScoredSkills.Count) : 0f);
                Score.Value = Mathf.RoundToInt(num);
            }
            ScenarioMain.Instance.UpdateScoreVariables();
        }

        public bool IsSkillUsed(Skill skill)
        {
            return UsedSkills.Contains(skill.ID.Value);
        }

        public bool IsSkillUsed(string skillID)
        {
            return UsedSkills.Contains(skillID);
        }

        /// <returns>True if added, False if already there</returns>
        public bool AddBadgeIfNew(StringData badgeId)
        {
            // In a SCORM session the SCORM wrapper keeps the badge and its answer is returned.
            // Otherwise the badge is compared by value with the local list, and a clone is stored
            // when it is new.
            if (IsScormWrapperInitialized())
            {
                return ScormWrapper.Instance.AddBadgeIfNew(badgeId);
            }

            foreach (StringData item in ActiveBadges)
            {
                if (item.Value == badgeId.Value)
                {
                    return false;
                }
            }

            ActiveBadges.Add(badgeId.Clone());
            return true;
        }


        /// <summary>
        /// Outside SCORM, removes the first local badge with the same value.
        /// </summary>
        public bool RemoveBadge(StringData badgeId)
        {
            if (IsScormWrapperInitialized())
            {
                return ScormWrapper.Instance.RemoveBadge(badgeId);
            }

            ActiveBadges.Remove(ActiveBadges.Find((AbstractData b) => ((StringData)b).Value == badgeId.Value));
            return true;
        }

        /// <summary>
        /// Returns false for a null badge or list. In the editor it checks the static set of badges
        /// won in this game. Otherwise it checks the SCORM suspend data or the local list by badge
        /// ID.
        /// </summary>
        public bool HasBadge(Badge badge)
        {
            if (ActiveBadges == null || badge == null)
            {
                return false;
            }

            if (VTSInfos.Editor)
            {
                return PlayerBadgeBlock.AlreadyWonInThisGame.Contains(badge.ID.Value);
            }
            ListData badges = IsScormWrapperInitialized() ? ScormWrapper.Instance.SuspendData.ActiveBadges : ActiveBadges;
            return badges.ContainsOne((AbstractData b) => (b as StringData).Value == badge.ID.Value);
        }

        /// <summary>
        /// True only when a SCORM wrapper exists and has been initialised. This class checks it
        /// before its SCORM calls.
        /// </summary>
        public static bool IsScormWrapperInitialized()
        {
            return ScormWrapper.Exists && ScormWrapper.Instance.IsInit;
        }

        /// <summary>
        /// Copies project and account identifiers into the record, and is skipped for a null
        /// project or on WebGL. The org, session, context and perform fields are filled only when
        /// OrgId is not -1. Any exception is logged, and fields already assigned keep their new
        /// values.
        /// </summary>
        public void UpdateData(ProjectInfo projectInfo)
        {
            if (projectInfo == null)
            {
                return;
            }

            try
            {
                if (AppInfos.WebGL)
                {
                    return;
                }

                PlayerProjectId.Value = projectInfo.PlayerProjectID.Value;
                PerformProjectInfo performProjectInfo = projectInfo.PerformProjectInfo;
                if (performProjectInfo.OrgId.Value != -1)
                {
                    OrgId.Value = performProjectInfo.OrgId.Value;
                    SessionId.Value = performProjectInfo.SessionId.Value;

                    // The web context ID is the third dash-separated part: "a-b-42-c" gives 42.
                    // Too few parts or a non-number throw, which lands in the catch.
                    var playerProjectIDSplit = PlayerProjectId.Value.Split('-');
                    WebContextID.Value = int.Parse(playerProjectIDSplit[2]);
                    ContextVersion.Value = performProjectInfo.Version.Value;
                    VTSPerformID.Value = performProjectInfo.VTSPerformID.Value;
                }

                Platform.Value = "win";
                Version.Value = projectInfo.VtsVersion.Value;
                Login.Value = AccountManager.Instance.Login;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Runs only for a project with positive org and session IDs, or in online perform mode.
        /// Date, score and duration are refreshed before the editor check, so in the editor they
        /// are updated but nothing is uploaded.
        /// </summary>
        public void SaveDataForUpload(ProjectInfo projectInfo, float displayedTime)
        {
            if (_finishIsAlreadySent)
            {
                return;
            }

            bool isPerformOnlineMode = VTSEngine.IsPerformOnlineMode;
            if (!(projectInfo != null && OrgId.Value > 0 && SessionId.Value > 0 || isPerformOnlineMode))
            {
                return;
            }

            Date.Value = DateTime.Now.ToString();
            DateWeb.Value = Utils.NowDateTimeForWeb(forceUTC: true);
            CalculateScore();
            Duration.Value = displayedTime;
            if (VTSInfos.Editor)
            {
                return;
            }

            // Offline saves also need PerformProjectInfo. Online mode does not read projectInfo
            // after this point.
            if (!isPerformOnlineMode && projectInfo.PerformProjectInfo == null)
            {
                return;
            }

            ScenarioMain scenarioMain = ScenarioMain.Instance;
            VTSPlayer vTSPlayer = VTSPlayer.Instance;
            // Copies each project perform variable that the variable manager holds into Variables,
            // and each shared project variable into SavedVariables. Values under the same name are
            // overwritten.
            foreach (PerformVar performVar in scenarioMain.Project.PerformVars)
            {
                if (scenarioMain.VariablesManager.TryGetValue(performVar.VarName.Value, out var value))
                {
                    AbstractData abstractData = DataFactory.CreateFromObject(value);
                    if (abstractData != null)
                    {
                        GameVariables[performVar.VarName.Value] = abstractData;
                    }
                }
            }

            if (vTSPlayer.SharedProjectData != null)
            {
                foreach (KeyValuePair<string, object> variable in vTSPlayer.SharedProjectData.Variables)
                {
                    AddSavedVariable(variable.Key, variable.Value);
                }
            }

            // The plain JSON is logged and given to UploadGameData, while the encrypted text is
            // what gets written or sent.
            string text = Data.Serialize();
            string data = Cryptography.Encrypt(text);
            Debug.Log("serializeData : " + text);
            if (isPerformOnlineMode)
            {
                WebGLCallsWrapper.CommitScoreCall(data);
            }
            else
            {
                // Offline, the encrypted data goes to gd_<GameID>.data in the pending-upload
                // folder, which is created if needed. A later save of the same game overwrites
                // that file.
                string pendingUploadPath = vTSPlayer.PersistentDataPath_PendingUpload + "gd_" + GameID.Value + ".data";
                System.IO.Directory.CreateDirectory(vTSPlayer.PersistentDataPath_PendingUpload);
                System.IO.File.WriteAllText(pendingUploadPath, data);
                vTSPlayer.UploadGameData(pendingUploadPath, text);
            }

            // Only a finished record blocks later calls, so saves before the finish can repeat.
            if (HasFinished.Value)
            {
                _finishIsAlreadySent = true;
            }
        }

        /// <summary>
        /// Reads SavedGames/&lt;fileName&gt;.data under the persistent data path, or on WebGL the
        /// PlayerPrefs key SavedGames_&lt;fileName&gt;. On WebGL with useScorm nothing is read and
        /// savePath is unchanged. The result is empty then, and also when there is no text or the
        /// JSON is not a list.
        /// </summary>
        public static List<GameData> RetrieveSavedGame(string fileName, ref string savePath, bool useScorm = false)
        {
            List<GameData> list = new List<GameData>();
            ListData listData = new ListData();
            string text = null;
            if (!AppInfos.WebGL)
            {
                string path = System.IO.Path.Combine(Application.persistentDataPath, "SavedGames");
                System.IO.Directory.CreateDirectory(path);
                savePath = System.IO.Path.Combine(path, fileName + ".data");
                if (System.IO.File.Exists(savePath))
                {
                    text = System.IO.File.ReadAllText(savePath);
                }
            }
            else if (!useScorm)
            {
                savePath = "SavedGames_" + fileName;
                if (PlayerPrefs.HasKey(savePath))
                {
                    text = PlayerPrefs.GetString(savePath);
                }
            }

            if (!string.IsNullOrEmpty(text))
            {
                listData = DataFactory.CreateFromJson(text) as ListData;
                if (listData != null)
                {
                    for (int i = 0; i < listData.Count; i++)
                    {
                        // Records are rebuilt without a scenario. A record with the same GameID as
                        // the one before it replaces it, so IDs A, A, B yield the second A and
                        // then B; only neighbours are merged.
                        DictionaryData data = listData[i] as DictionaryData;
                        GameData gameData = new GameData(null);
                        gameData.Create(data);
                        if (list.Count > 0 && gameData.GameID.Value == list.GetLast().GameID.Value)
                        {
                            list.RemoveLast();
                        }

                        list.Add(gameData);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Values that do not convert are ignored. An existing variable with the same name is
        /// overwritten.
        /// </summary>
        public void AddSavedVariable(string variableName, object value)
        {
            AbstractData abstractData = VariableUtils.ConvertVariableToAbstractData(value);
            if (abstractData != null)
            {
                ProjectSavedVariables[variableName] = abstractData;
            }
        }
    }
}
