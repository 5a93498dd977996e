/*
 * Bridges the player to a SCORM runtime in the hosting web page. Every read or write goes through
 * WebGLCallsWrapper together with this object's name and the name of a method here that receives
 * the reply. Init must run first: it resets state, picks the 1.2 or 2004 key table, and requests
 * the learner id, the objective count and the suspend data. The suspend-data reply increments the
 * attempt counter and writes the data back. The public Send methods push score, status, progress,
 * time and exit values, honouring the override flags, and FinalizeSession chains them before a
 * commit.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.Scorm
{
    /// <summary>
    /// All state sits on the single persistent instance, so replies addressed to CallbackObjectName
    /// update the same fields the Send methods read.
    /// </summary>
    public class ScormWrapper : PersistentSingleton<ScormWrapper>
    {
        /// <summary>
        /// Stored by Commit and invoked by CommitCallback. A second Commit before the first reply
        /// overwrites it, so any reply that arrives runs the latest action.
        /// </summary>
        private Action _executeOnCommitEnd;

        /// <summary>
        /// Next index for a newly created objective. It is seeded from the LMS objective count, so
        /// new objectives are numbered after the ones already recorded.
        /// </summary>
        private int _curObjectiveCount;
        /// <summary>
        /// Next interaction index, also appended to each interaction id so that ids differ between
        /// interactions.
        /// </summary>
        private int _curInteractionCount;
        
        /// <summary>
        /// Set once the close-window path has sent exit, commit and terminate, so a repeated close
        /// notification does nothing; Init clears it.
        /// </summary>
        private bool _finalizeSuccess;

        /// <summary>
        /// Static and decided in Init: any version string other than exactly "1.2" selects the 2004
        /// keys and the 2004-only sends.
        /// </summary>
        public static bool IsScorm2004 { get; set; }

        /// <summary>
        /// True only after GetLoginCallback has received the learner id reply; Init sets it back to
        /// false first.
        /// </summary>
        public bool IsInit { get; private set; }
        public string UserID { get; private set; }
        public ScormSuspendData SuspendData { get; private set; }
        
        /// <summary>
        /// Maps logical names to the CMI element paths of the active version. The 1.2 table lacks
        /// keys such as ScoreScaled, SuccessStatus and ProgressMeasure, so those are looked up only
        /// behind IsScorm2004 or ContainsKey checks.
        /// </summary>
        public Dictionary<string, string> CurrentKeysScorm { get; private set; }
        /// <summary>
        /// Set at the start of Init, before any reply arrives. It guards Commit, SetSessionTime,
        /// SendProgress, Terminate and the close-window path.
        /// </summary>
        public bool Initialized { get; private set; }
        public string CallbackObjectName { get; private set; }

        public List<ScormObjective> Objectives { get; private set; }
        public List<ScormInteraction> Interactions { get; private set; }
        public EStatus CompletionStatus { get; set; }
        public ESuccessStatus SuccessStatus { get; set; }
        public float ProgressionStatus { get; set; }

        /// <summary>
        /// When set, SendProgress and FinalizeSession use ProgressOverride instead of the passed or
        /// computed progress.
        /// </summary>
        public bool OverrideProgress { get; set; }
        public float ProgressOverride { get; set; }

        /// <summary>
        /// When set, SendCompletionStatus, SendSuccessStatus and FinalizeSession use the two
        /// override statuses instead of the current ones.
        /// </summary>
        public bool OverrideStatus { get; set; }
        public EStatus CompletionStatusOverride { get; set; }
        public ESuccessStatus SuccessStatusOverride { get; set; }

        /// <summary>
        /// When set, SendScore ignores its arguments and sends these three values; the defaults
        /// give a score of 0 on a 0 to 100 range.
        /// </summary>
        public bool OverrideScore { get; set; } = false;
        public float ScoreOverride { get; set; } = 0;
        public float MaxScoreOverride { get; set; } = 100;
        public float MinScoreOverride { get; set; } = 0;

        /// <summary>
        /// Usable before the singleton exists: returns false when there is no instance, otherwise
        /// the Initialized flag.
        /// </summary>
        public static bool IsInitialized()
        {
            return Exists && Instance.Initialized;
        }


        /// <summary>
        /// Runs once per instance; later calls return immediately. Nothing here waits for a reply,
        /// so UserID, SuspendData and the objective count stay unset until their callbacks run.
        /// </summary>
        public void Init(string scormVersion, string vtsVersion)
        {
            if (Initialized)
                return;

            _finalizeSuccess = false;
            TraceLogScorm("Initialization : " + scormVersion);
            TraceLogScorm("VTS Version : " + vtsVersion);

            Initialized = true;

            // RESET
            CompletionStatus = EStatus.incomplete;
            SuccessStatus = ESuccessStatus.unknown;
            ProgressionStatus = 0.0f;

            CompletionStatusOverride = EStatus.incomplete;
            SuccessStatusOverride = ESuccessStatus.unknown;

            // Only the exact string "1.2" selects 1.2 behaviour.
            IsScorm2004 = scormVersion != "1.2";
            Objectives = new List<ScormObjective>();
            Interactions = new List<ScormInteraction>();
            UserID = null;
            // The GameObject is renamed before its name is taken as CallbackObjectName, so the
            // name sent with every call matches this object.
            gameObject.name = "ScormWrapperInstance";
            CallbackObjectName = gameObject.name;
            IsInit = false;
            CurrentKeysScorm = IsScorm2004 ? SetKeysScorm2004() : SetKeysScorm12();

            // The initialize call goes out first. The learner id, objective count (routed to the
            // 1.2 or 2004 handler by method name) and suspend data requests follow immediately
            // without waiting for its result.
            WebGLCallsWrapper.DoScormInitializeCall(IsScorm2004 ? "True" : "False", CallbackObjectName, "InitCallback");

            // Get user id
            WebGLCallsWrapper.DoScormGetStringCall(CurrentKeysScorm["LearnerID"], CallbackObjectName,
                "GetLoginCallback");
            
            // Get objective count
            WebGLCallsWrapper.DoScormGetValueCall(CurrentKeysScorm["ObjectiveCount"], CallbackObjectName, IsScorm2004 ? "GetObjectiveCount2004" : "GetObjectiveCount12");
            // Get suspend data
            WebGLCallsWrapper.DoScormGetStringCall(CurrentKeysScorm["SuspendData"], CallbackObjectName,
                "GetSuspendDataCallback");

            // The attempt count is bumped and written back once the suspend data reply has arrived
            // in GetSuspendDataCallback.
        }

        //Debug Console
        public static void TraceLogScorm(string value)
        {
            // The fixed prefix separates traces of outgoing calls from the callback traces logged
            // by TraceLogCallbackScorm.
            Debug.Log("TraceLog_Scorm " + value);
        }

        //Debug Console
        public static void TraceLogCallbackScorm(string value)
        {
            Debug.Log("TraceLog_CallbackScorm " + value);
        }

        /// <summary>
        /// 2004 key table. Entries containing %d, or %d and %i, are templates whose indexes must be
        /// substituted before they name a real element.
        /// </summary>
        private Dictionary<string, string> SetKeysScorm2004()
        {
            return new Dictionary<string, string>
            {
                {"CompletionStatus", "cmi.completion_status"},
                {"SuccessStatus", "cmi.success_status"},
                {"ScoreScaled", "cmi.score.scaled"},
                {"ScoreRaw", "cmi.score.raw"},
                {"ScoreMin", "cmi.score.min"},
                {"ScoreMax", "cmi.score.max"},
                {"SuspendData", "cmi.suspend_data"},
                {"LearnerID", "cmi.learner_id"},
                {"SessionTime", "cmi.session_time"},
                {"ProgressMeasure", "cmi.progress_measure"},
                {"ObjectiveID", "cmi.objectives.%d.id"},
                {"ObjectiveScoreScaled", "cmi.objectives.%d.score.scaled"},
                {"ObjectiveScoreRaw", "cmi.objectives.%d.score.raw"},
                {"ObjectiveScoreMin", "cmi.objectives.%d.score.min"},
                {"ObjectiveScoreMax", "cmi.objectives.%d.score.max"},
                {"ObjectiveSuccessStatus", "cmi.objectives.%d.success_status"},
                {"ObjectiveCompletionStatus", "cmi.objectives.%d.completion_status"},
                {"ObjectiveProgressMeasure", "cmi.objectives.%d.progress_measure"},
                {"ObjectiveDescription", "cmi.objectives.%d.description"},
                {"ObjectiveCount", "cmi.objectives._count"},
                {"InteractionObjectiveCount", "cmi.interactions.%d.objectives._count"},
                {"InteractionObjectiveID", "cmi.interactions.%d.objectives.%i.id"},
                {"InteractionID", "cmi.interactions.%d.id"},
                {"InteractionDescription", "cmi.interactions.%d.description"},
                {"InteractionType", "cmi.interactions.%d.type"},
                {"InteractionTime", "cmi.interactions.%d.timestamp"},
                {"InteractionResponse", "cmi.interactions.%d.learner_response"},
                {"InteractionResult", "cmi.interactions.%d.result"},
                {"InteractionLatency", "cmi.interactions.%d.latency"},
                {"Exit", "cmi.exit"}
            };
        }

        /// <summary>
        /// 1.2 key table: completion maps to lesson_status and the learner id to student_id. It has
        /// no scaled score, success status, progress measure or description entries.
        /// </summary>
        private Dictionary<string, string> SetKeysScorm12()
        {
            return new Dictionary<string, string>
            {
                {"CompletionStatus", "cmi.core.lesson_status"},
                {"ScoreRaw", "cmi.core.score.raw"},
                {"ScoreMin", "cmi.core.score.min"},
                {"ScoreMax", "cmi.core.score.max"},
                {"SuspendData", "cmi.suspend_data"},
                {"LearnerID", "cmi.core.student_id"},
                {"SessionTime", "cmi.core.session_time"},
                {"ObjectiveID", "cmi.objectives.%d.id"},
                {"ObjectiveScoreRaw", "cmi.objectives.%d.score.raw"},
                {"ObjectiveScoreMin", "cmi.objectives.%d.score.min"},
                {"ObjectiveScoreMax", "cmi.objectives.%d.score.max"},
                {"ObjectiveCompletionStatus", "cmi.objectives.%d.status"},
                {"ObjectiveCount", "cmi.objectives._count"},
                {"InteractionObjectiveCount", "cmi.interactions.%d.objectives._count"},
                {"InteractionObjectiveID", "cmi.interactions.%d.objectives.%i.id"},
                {"InteractionID", "cmi.interactions.%d.id"},
                {"InteractionType", "cmi.interactions.%d.type"},
                {"InteractionTime", "cmi.interactions.%d.time"},
                {"InteractionResponse", "cmi.interactions.%d.student_response"},
                {"InteractionResult", "cmi.interactions.%d.result"},
                {"InteractionLatency", "cmi.interactions.%d.latency"},
                {"Exit", "cmi.core.exit"}
            };
        }

        /// <summary>
        /// The action is stored before the guard, so when not Initialized no request is sent and
        /// onEndCommit is not invoked.
        /// </summary>
        public void Commit(Action onEndCommit)
        {
            TraceLogScorm("Commit");
            _executeOnCommitEnd = onEndCommit;
            if (Initialized)
                WebGLCallsWrapper.DoScormCommitCall(CallbackObjectName, "CommitCallback");
        }

        /// <summary>
        /// The id is the name plus the current counter, normalized by FormatForScorm with "_". The
        /// same counter value becomes the index and is then incremented; with a counter of 3 the id
        /// ends in 3, the index is 3, and the next call uses 4.
        /// </summary>
        private ScormInteraction CreateInteraction(string name)
        {
            ScormInteraction interaction =
                new ScormInteraction(StringUtils.FormatForScorm(name + _curInteractionCount, "_"),
                    _curInteractionCount++);
            Interactions.Add(interaction);
            return interaction;
        }

        public ScormInteraction CreateInteraction(string name, EInteractionType type, string simplifiedResponse,
            string learnerResponse, EInteractionResult result, float elapsedTime, float timeEnter,
            List<ScormObjective> objectivesToApply)
        {
            ScormInteraction interaction = CreateInteraction("com.norvilin.vtsplayer." + type + ".");
            interaction.Type = type;
            // Every character outside ASCII letters and digits becomes '_', so "A, B" becomes
            // "A__B". A null or empty response is stored as a single '_'.
            interaction.Response = string.IsNullOrEmpty(learnerResponse)
                ? "_"
                : Regex.Replace(learnerResponse, "[^a-zA-Z0-9]", "_");
            interaction.Result = result;
            interaction.Objectives = objectivesToApply;
            interaction.Time = timeEnter;
            interaction.Latency = elapsedTime;
            interaction.Description = name;
            return interaction;
        }

        /// <summary>
        /// Looks up by normalized id, so repeating a name returns the same objective with its
        /// original index. Only a new objective consumes a counter value and is appended to
        /// Objectives.
        /// </summary>
        private ScormObjective GetOrCreateObjective(string name)
        {
            var normName = StringUtils.FormatForScorm(name, "_");
            TraceLogScorm("GetOrCreateObjective => " + normName);
            ScormObjective objective = Objectives.Find(x => x.Id == normName);
            if (objective == null)
                objective = new ScormObjective(normName, _curObjectiveCount++);

            if (!Objectives.Exists(x => x.Id == normName))
                Objectives.Add(objective);

            return objective;
        }


        /// <summary>
        /// Overwrites all four score fields on every call and resets CompletionStatus to unknown,
        /// even when the objective already existed.
        /// </summary>
        public ScormObjective GetOrCreateObjective(string name, float scoreScaled, float scoreRaw, float scoreMin,
            float scoreMax)
        {
            ScormObjective objective = GetOrCreateObjective(StringUtils.FormatForScorm(name, "_"));

            objective.ScoreScaled = scoreScaled;
            objective.ScoreRaw = scoreRaw;
            objective.ScoreMin = scoreMin;
            objective.ScoreMax = scoreMax;
            objective.CompletionStatus = ECompletionStatus.unknown;
            return objective;
        }

        #region Callback

        /// <summary>
        /// A result of 0 means failure and shows the Scorm_Init_Error dialog with
        /// ClosedWithBackground turned off.
        /// </summary>
        private void InitCallback(int result)
        {
            TraceLogCallbackScorm("InitCallback : \nresult (0 is not ok) => " + result);
            if (result == 0)
            {
                UIDialog
                    .Show("Scorm_Init_Error")
                    .ClosedWithBackground = false;
            }
        }

        /// <summary>
        /// The Null variants let the page report a missing value; each forwards an empty string to
        /// the regular handler.
        /// </summary>
        private void GetLoginCallbackNull()
        {
            GetLoginCallback("");
        }

        private void GetLoginCallback(string ret)
        {
            Debug.Log("GetLoginCallback=" + ret);
            // Only the text before the first '|' becomes the user id, and a reply without '|' is
            // used whole. The close-window hook is registered only here, after the learner id
            // reply.
            var infos = ret.Split('|');

            UserID = infos[0];
            IsInit = true;
            WebGLCallsWrapper.SetCallbackOnCloseWindowCall(CallbackObjectName, "OnCloseWindow");
        }

        public void GetCompletionStatus()
        {
            WebGLCallsWrapper.DoScormGetStringCall(CurrentKeysScorm["CompletionStatus"], CallbackObjectName,
                "GetCompletionStatusCallback");
        }

        public void GetCompletionStatusCallbackNull()
        {
            GetCompletionStatusCallback("");
        }

        /// <summary>
        /// An empty reply keeps incomplete. For non-empty text that fails to parse, Enum.TryParse
        /// sets status to EStatus's zero value, and the match is case-sensitive.
        /// </summary>
        public void GetCompletionStatusCallback(string ret)
        {
            EStatus status = EStatus.incomplete;
            if (!string.IsNullOrEmpty(ret))
                Enum.TryParse(ret, out status);

            CompletionStatus = status;
        }

        private void GetSuspendDataCallbackNull()
        {
            GetSuspendDataCallback("");
        }

        /// <summary>
        /// An empty or "false" reply starts fresh suspend data. Otherwise the reply is web-decoded
        /// and decrypted, falling back to decrypting the raw reply, and the JSON is parsed. Any
        /// failure replaces it with a newly created ScormSuspendData. On every path AttemptCount is
        /// incremented and written back, so each suspend-data reply counts one attempt.
        /// </summary>
        private void GetSuspendDataCallback(string ret)
        {
            string DecryptFromWeb(string str)
            {
                string encodedForWebDataString = StringUtils.DecodeFromWebData(ret);
                try
                {
                    return Cryptography.Decrypt(encodedForWebDataString);
                }
                catch
                {
                    return Cryptography.Decrypt(ret);
                }
            }

            TraceLogCallbackScorm("GetSuspendDataCallback=" + ret);

            SuspendData = new ScormSuspendData();

            if (string.IsNullOrEmpty(ret) || ret == "false")
            {
                SuspendData.Create(null);
                SuspendData.AttemptCount.Value++;
                SetSuspendData();
                return;
            }

            try
            {
                ret = DecryptFromWeb(ret);
                SuspendData.Create(DataFactory.CreateFromJson(ret));
            }
            catch
            {
                SuspendData = DataObject.Create<ScormSuspendData>();
            }

            SuspendData.AttemptCount.Value++;
            SetSuspendData();
        }

        //Callback for setValue suspend data
        private void SuspendDataCallback(int ret)
        {
            TraceLogCallbackScorm("SuspendDataCallback : \nresult (0 is not ok) => " + ret);
        }

        /// <summary>
        /// Handles the page's close notification once: later calls return early, and nothing is
        /// sent when Init never ran.
        /// </summary>
        private void OnCloseWindow()
        {
            if (_finalizeSuccess)
                return;

            if (Initialized)
            {
                // Exit is set before Commit and Terminate so it is part of what gets committed at
                // close.
                SendExitStatus();
                Commit(null);
                Terminate();
                _finalizeSuccess = true;
            }
        }

        //Callback for setValue score
        private void ScoreCallback(int ret)
        {
            TraceLogCallbackScorm("ScoreCallback : \nresult (0 is not ok) => " + ret);
        }


        //Callback for setValue exit
        private void ExitCallback(int ret)
        {
            TraceLogCallbackScorm("ExitCallback : \nresult (0 is not ok) => " + ret);
        }

        private void ObjectiveCallback(int ret)
        {
            TraceLogCallbackScorm("ObjectiveCallback : \nresult (0 is not ok) => " + ret);
        }

        private void InteractionCallback(int ret)
        {
            TraceLogCallbackScorm("InteractionCallback : \nresult (0 is not ok) => " + ret);
        }

        //Callback for setValue completion satus
        private void CompletionStatusCallback(int ret)
        {
            TraceLogCallbackScorm("CompletionStatusCallback : \nresult (0 is not ok) => " + ret);
        }

        //Callback for commit
        private void CommitCallback(int result)
        {
            // Runs the action stored by the latest Commit whatever the result value, including the
            // null action from close and finalize.
            TraceLogCallbackScorm("CommitCallback : \nresult (0 is not ok) => " + result);
            _executeOnCommitEnd?.Invoke();
        }

        //Callback for success satus
        private void SuccessStatusCallback(int ret)
        {
            TraceLogCallbackScorm("SuccessStatusCallback : \nresult (0 is not ok) => " + ret);
        }

        //Callback for setValue time
        private void SessionTimeCallback(int ret)
        {
            TraceLogCallbackScorm("SessionTimeCallback : \nresult (0 is not ok) => " + ret);
        }

        //Callback for setValue terminate SCORM
        private void TerminateCallback(int result)
        {
            TraceLogCallbackScorm("Terminate : \nresult (0 is not ok) => " + result);
        }

        //Callback for setValue progress measure
        public void ProgressMeasureCallback(int ret)
        {
            TraceLogCallbackScorm("ProgressMeasureCallback : \nresult (0 is not ok) => " + ret);
        }

        //Callback for setValue entry SCORM
        public void EntryCallback(int ret)
        {
            TraceLogCallbackScorm("EntryCallback : \nresult (0 is not ok) => " + ret);
        }

        #endregion

        #region Actions

        //Send one score
        public void SendScore(float raw, float min, float max)
        {
            float rawValue = raw;
            float minValue = min;
            float maxValue = max;
            if (OverrideScore)
            {
                rawValue = ScoreOverride;
                minValue = MinScoreOverride;
                maxValue = MaxScoreOverride;
            }

            // Scaled is (raw - min) / (max - min) clamped to 0..1: raw 30, min 0, max 120 gives
            // 0.25, and raw 150 on the same range gives 1.
            float scaled = Mathf.Clamp01((rawValue - minValue) / (maxValue - minValue));

            TraceLogScorm("SendScore \nraw => " + rawValue + " \nmin => " + minValue + " \nmax => " + maxValue +
                          " \nscaled (2004 only) => " + scaled);

            // Raw, min and max are sent under both versions, while scaled is sent only under 2004.
            WebGLCallsWrapper.DoScormSetValueCall(CurrentKeysScorm["ScoreRaw"], rawValue.ToString(),
                CallbackObjectName, "ScoreCallback");
            WebGLCallsWrapper.DoScormSetValueCall(CurrentKeysScorm["ScoreMin"], minValue.ToString(),
                CallbackObjectName, "ScoreCallback");
            WebGLCallsWrapper.DoScormSetValueCall(CurrentKeysScorm["ScoreMax"], maxValue.ToString(),
                CallbackObjectName, "ScoreCallback");
            if (IsScorm2004 && CurrentKeysScorm.ContainsKey("ScoreScaled"))
                WebGLCallsWrapper.DoScormSetValueCall(CurrentKeysScorm["ScoreScaled"], scaled.ToString(),
                    CallbackObjectName, "ScoreCallback");
        }

        //Send one completion status
        public void SendCompletionStatus()
        {
            EStatus statusSend = CompletionStatus;
            if (OverrideStatus)
            {
                statusSend = CompletionStatusOverride;
            }

            TraceLogScorm("SendCompletionStatus \nCompletionStatus => " + statusSend);

            // Under 2004 a browsed status is sent as incomplete.
            if (IsScorm2004 && statusSend == EStatus.browsed)
            {
                statusSend = EStatus.incomplete;
            }

            var status = statusSend.ToString();
            // Underscores in the enum name become spaces before sending, so a name like
            // not_attempted would go out as "not attempted".
            status = status.Replace("_", " ");
            WebGLCallsWrapper.DoScormSetValueCall(CurrentKeysScorm["CompletionStatus"], status, CallbackObjectName,
                "CompletionStatusCallback");
        }

        //Send one completion status => suspend when closing the web page
        public void SendExitStatus()
        {
            // Completed sends an empty exit value; any other status sends "suspend", marking the
            // attempt as suspended rather than finished.
            string status = (CompletionStatus == EStatus.completed) ? "" : "suspend";
            TraceLogScorm("SendExitStatus \nstatus => " + status);

            WebGLCallsWrapper.DoScormSetValueCall(CurrentKeysScorm["Exit"], status, CallbackObjectName,
                "ExitCallback");
        }

        //Send one success status
        public void SendSuccessStatus()
        {
            ESuccessStatus statusSend = SuccessStatus;
            if (OverrideStatus)
            {
                statusSend = SuccessStatusOverride;
            }

            TraceLogScorm("SuccessStatus \nstatus => " + statusSend);

            // The status is resolved and logged under both versions but sent only under 2004,
            // whose table has the SuccessStatus key.
            if (!IsScorm2004)
                return;

            var status = statusSend.ToString();
            status = status.Replace("_", " ");

            WebGLCallsWrapper.DoScormSetValueCall(CurrentKeysScorm["SuccessStatus"], status, CallbackObjectName,
                "SuccessStatusCallback");
        }

        public void SetSessionTime(float time)
        {
            // Formats per version. For 3725 seconds (1 h 2 min 5 s), 2004 gives "PT01H02M05S" and
            // 1.2 gives "0001:02:05.00". Fractions of a second are dropped because only whole
            // components are used.
            TimeSpan timeSpan = TimeSpan.FromSeconds(time);
            string formattedTime = string.Empty;
            TraceLogScorm("SetSessionTime \ntime => " + timeSpan.ToString());
            if (IsScorm2004)
                formattedTime = "PT" + timeSpan.Hours.ToString().PadLeft(2, '0') + "H" +
                                timeSpan.Minutes.ToString().PadLeft(2, '0') + "M" +
                                timeSpan.Seconds.ToString().PadLeft(2, '0') + "S";
            else
                formattedTime = timeSpan.Hours.ToString().PadLeft(4, '0') + ":" +
                                timeSpan.Minutes.ToString().PadLeft(2, '0') + ":" +
                                timeSpan.Seconds.ToString().PadLeft(2, '0') + ".00";
            TraceLogScorm("SetSessionTime \nformated time => " + formattedTime);
            Debug.Log("SetSessionTime : " + formattedTime);
            if (Initialized)
                WebGLCallsWrapper.DoScormSetValueCall(CurrentKeysScorm["SessionTime"], formattedTime,
                    CallbackObjectName, "SessionTimeCallback");
        }

        //Send progress measure for Scorm 2004
        public void SendProgress(float progress = 0.0f)
        {
            // An override replaces the argument, including in FinalizeSession. The value is sent
            // only once Initialized and only under 2004.
            if (OverrideProgress)
            {
                progress = ProgressOverride;
            }

            TraceLogScorm("SendProgress \nprogressStatut => " + progress);

            if (Initialized && IsScorm2004)
                WebGLCallsWrapper.DoScormSetValueCall(CurrentKeysScorm["ProgressMeasure"], progress.ToString(),
                    CallbackObjectName, "ProgressMeasureCallback");
        }

        /// <summary>
        /// Serializes, encrypts and web-encodes the current SuspendData, then writes it to
        /// suspend_data. SuspendData must already exist, which the suspend-data reply guarantees.
        /// </summary>
        public void SetSuspendData()
        {
            WebGLCallsWrapper.DoScormSetValueCall(CurrentKeysScorm["SuspendData"], GetSerializedSuspendData(),
                CallbackObjectName, "SuspendDataCallback");
        }


        /// <summary>
        /// Compares badges by their string Value, so an id already present is not added twice.
        /// Returns false while suspend data is missing and true only when a badge was added.
        /// </summary>
        public bool AddBadgeIfNew(StringData badgeId)
        {
            if (SuspendData == null)
                return false;

            foreach (var cur in SuspendData.ActiveBadges)
            {
                if (((StringData) cur).Value == badgeId.Value)
                    return false;
            }

            SuspendData.ActiveBadges.Add(badgeId.Clone());
            return true;
        }

        public void ResetBadges()
        {
            SuspendData.ActiveBadges.Clear();
        }


        /// <summary>
        /// Removes the first badge with a matching Value. Returns false only while suspend data is
        /// missing, and true otherwise.
        /// </summary>
        public bool RemoveBadge(StringData badgeId)
        {
            if (SuspendData == null)
                return false;

            SuspendData.ActiveBadges.Remove(SuspendData.ActiveBadges.Find(b => ((StringData) b).Value == badgeId.Value));
            return true;
        }

        /// <summary>
        /// Without overrides the session ends completed and passed with progress 1; with them the
        /// override values are used instead.
        /// </summary>
        public void FinalizeSession()
        {
            if (OverrideStatus)
            {
                CompletionStatus = CompletionStatusOverride;
                SuccessStatus = SuccessStatusOverride;
            }
            else
            {
                CompletionStatus = EStatus.completed;
                SuccessStatus = ESuccessStatus.passed;
            }

            if (OverrideProgress)
            {
                ProgressionStatus = ProgressOverride;
            }
            else
            {
                ProgressionStatus = 1;
            }

            TraceLogScorm("FinalizeSession \nProgressionStatus => " + CompletionStatus + " \nSuccessStatus => " +
                          SuccessStatus + " \nCompletionStatus => " + ProgressionStatus);

            // A completed status empties SavedGame before the suspend data is written below.
            if (CompletionStatus == EStatus.completed)
                SuspendData.SavedGame.Value = string.Empty;

            // Suspend data goes out first, then progress, completion, success and exit, and a
            // final Commit with no follow-up action.
            SetSuspendData();
            SendProgress(ProgressionStatus);
            SendCompletionStatus();
            SendSuccessStatus();
            SendExitStatus();

            Commit(null);
        }


        /// <summary>
        /// Terminate is sent only after Init; its reply is only logged.
        /// </summary>
        public void Terminate()
        {
            TraceLogScorm("Terminate");
            if (Initialized)
                WebGLCallsWrapper.DoScormTerminateCall(CallbackObjectName, "TerminateCallback");
        }

        #endregion

        #region GetFunctions

        /// <summary>
        /// Reverses the decode and decrypt steps of GetSuspendDataCallback: serialize, encrypt,
        /// then encode for the web.
        /// </summary>
        private string GetSerializedSuspendData()
        {
            return StringUtils.EncodeForWebData(Cryptography.Encrypt(SuspendData.Serialize()));
        }

        /// <summary>
        /// The string overloads receive the LMS reply as text and parse it to seed the objective
        /// counter. A reply of "3" makes the next new objective take index 3.
        /// </summary>
        private void GetObjectiveCount12(string value)
        {
            GetObjectiveCount12(int.Parse(value));
        }


        private void GetObjectiveCount12(int value = 0)
        {
            TraceLogScorm("GetObjectiveCount12 : \nNumbers of objectives => " + value);
            _curObjectiveCount = value;
        }

        private void GetObjectiveCount2004(string value)
        {
            GetObjectiveCount2004(int.Parse(value));
        }

        private void GetObjectiveCount2004(int value = 0)
        {
            TraceLogScorm("GetObjectiveCount2004 : " + value);

            TraceLogScorm("GetObjectiveCount2004 : \nNumbers of objectives => " + value);
            _curObjectiveCount = value;
        }

        #endregion
    }
}
