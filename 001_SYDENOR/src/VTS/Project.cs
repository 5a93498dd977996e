/*
 * Holds one project's settings and content as typed values read from, or created in, its data
 * tree, and offers the lookups, edits and checks the rest of the program runs on it. Create wires
 * every setting, binds skills, perform variables, badges and contexts, and makes sure at least one
 * context exists and is current. CreateSubBinds must run afterwards: it binds characters,
 * sceneries and scenario groups, and it reads ContextID, which Create sets. Contexts are tied to
 * Localization through list events, and the current Context object follows ContextID. The
 * reference methods walk the project and then its scenario groups through one RefsCollector; in
 * suggestion mode they also add warnings about unused or inconsistent content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL;
using SYDENOR.VTS.Retrocompatibility;
using UnityEngine;

namespace SYDENOR.VTS
{
    /// <summary>
    /// Each data property below is assigned once in Create, from a key of Data or of its nested
    /// "Options" dictionary. The storage key often differs from the property name, so look up the
    /// key in Create before you rename anything or read the stored file.
    /// </summary>
    public class Project : DataObject
    {
        #region Constants
        /// <summary>
        /// Folder name joined onto the project directory, or onto the streaming assets path on
        /// WebGL, by RootSoundDirectory.
        /// </summary>
        public const string SOUND_DIR_NAME = "SOUNDS";
        public const string VOICE_OVER_PREVIEWS_DIR_NAME = "VoiceOverPreviews";
        /// <summary>
        /// Create writes this ID onto PlayerCharacter every time, so IsPlayer, GetCharacter and
        /// GetAllCharactersID can tell the learner apart from the entries of Characters by this one
        /// string.
        /// </summary>
        public const string PLAYER_REF_VALUE = "_Player_";
        public const int MAX_DURATION = 600;
        /// <summary>
        /// Storage key of AllowImportAnywhere. It is kept as a named constant because it differs
        /// from the property's name.
        /// </summary>
        public const string ALLOW_IMPORT_SPECIAL_KEY = "BlocksIndex";
        /// <summary>
        /// Default for the menu, badge, voice, ambient, one-shot and video volumes in Create. The
        /// scores volume defaults to 0.6 instead. GetVoiceVolume also uses it as the character
        /// volume when no ContextCharacter is given.
        /// </summary>
        public const float DEFAULT_AUDIO_VOLUME = 0.8f;
        #endregion

        #region Data
        /// <summary>
        /// List that ProjectUpgrader.FixSteps normalizes right after it is fetched in Create.
        /// </summary>
        public ListData RetrocompatibilitySteps { get; private set; }
        public StringData VtsVersion { get; private set; }
        /// <summary>
        /// Stored as "Version" inside the Options dictionary, apart from VtsVersion, which sits at
        /// the root of Data.
        /// </summary>
        public StringData CustomVersion { get; private set; }
        public StringData LockVersion { get; private set; }
        public StringData Topic { get; set; }
        public StringData UniqueID { get; private set; }
        public StringData PlayerProjectID { get; set; }
        public StringData ProjectGroupID { get; set; }
        /// <summary>
        /// Defaults to "New_Project". GetFormatFileNameProject turns it into a file name.
        /// </summary>
        public StringData Name { get; private set; }
        public StringData Author { get; private set; }
        public IntData DurationInMinutes { get; private set; }
        /// <summary>
        /// Stored under the key "PlayerDescription". GetRefs collects it as a localized text.
        /// </summary>
        public TextModel Description { get; private set; }
        public StringData Footer { get; private set; }
        public StringData CreationDate { get; private set; }
        public StringData LastOpenedDate { get; private set; }
        public StringData GenerationDate { get; private set; }
        public StringData GenerationDateUTC { get; private set; }
        /// <summary>
        /// CreateNewScenario increments it once per call, before the new scenario's Create runs.
        /// </summary>
        public IntData NumberScenario { get; private set; }
        /// <summary>
        /// Stored under the key "DraftDeviceID".
        /// </summary>
        public StringData DeviceID { get; private set; }
        public StringData LicenseVariant { get; private set; }
        /// <summary>
        /// Stored under the key "BlocksStructure", not "Draft".
        /// </summary>
        public BoolData Draft { get; private set; }
        public BoolData Tuto { get; private set; }
        public BoolData AllowImportAnywhere { get; private set; }
        public BoolData UseCustomWatermark { get; private set; }
        public TextModel CustomWatermarkText { get; private set; }
        public StringData Watermark { get; private set; }
        public StringData MainUIColor { get; private set; }
        public StringData MainContentUIColor { get; private set; }
        public StringData BackgroundUIColor { get; private set; }
        public StringData BackgroundContentUIColor { get; private set; }
        public StringData Font { get; private set; }
        public StringData Logo { get; private set; }
        public StringData MenuBackground { get; private set; }
        public StringData MenuSound { get; private set; }
        public FloatData MenuSoundVolume { get; private set; }
        public BoolData MenuSoundLoop { get; private set; }
        public StringData Preview { get; private set; }
        public StringData PreviewDetail { get; private set; }
        public BoolData GamificationEffects { get; private set; }
        public BoolData AleaScenarioPossible { get; private set; }
        public BoolData UseStats { get; private set; }
        public BoolData ShowProgressBar { get; private set; }
        public BoolData ProgressBarOverrideColors { get; private set; }
        public StringData ProgressBarColor { get; private set; }
        public BoolData AutoLaunch { get; private set; }
        public BoolData AutoLaunchFirstTime { get; private set; }
        public BoolData ExitExperienceOnScenarioEnd { get; private set; }
        /// <summary>
        /// Stored under the options key "AllowSpeechSkip".
        /// </summary>
        public BoolData AllowSkip { get; private set; }
        public BoolData AllowEmotiveAnimations { get; private set; }
        public BoolData EnableVoicePreview { get; private set; }
        public BoolData ForceMobileRatio { get; private set; }
        public BoolData AllowSubtitles { get; private set; }
        public BoolData MenuPausesGame { get; private set; }
        public BoolData AllowToChangeLanguage { get; private set; }
        public BoolData AllowConversationHistory { get; private set; }
        public BoolData ShowMenu { get; private set; }
        public BoolData OpenMenuWithEscape { get; private set; }
        public BoolData PlayScoreSounds { get; private set; }
        public BoolData PlayNeutralScores { get; private set; }
        public BoolData NeutralScoresAsNegative { get; private set; }
        /// <summary>
        /// Stored under the options key "SaveGame".
        /// </summary>
        public BoolData EnableGameSaves { get; private set; }
        public BoolData EnableGetUrl { get; private set; }
        public TextModel ScenarioExitMessage { get; private set; }
        public TextModel ScenarioStartButtonText { get; private set; }
        public TextModel ScenarioLoadingText { get; private set; }
        public TextModel QuizFeedbackText { get; private set; }
        public TextModel TrueFalseTitleText { get; private set; }
        public TextModel ValidateButtonText { get; private set; }
        public TextModel ContinueButtonText { get; private set; }
        public TextModel SeeCorrectionButtonText { get; private set; }
        public TextModel SeeErrorsButtonText { get; private set; }
        public BoolData PauseAmbientSounds { get; private set; }
        public FloatData GlobalVoicesVolume { get; private set; }
        public FloatData GlobalAmbientSoundsVolume { get; private set; }
        public FloatData GlobalOneShotSoundsVolume { get; private set; }
        public FloatData GlobalVideosVolume { get; private set; }
        public FloatData GlobalScoresVolume { get; private set; }
        public BoolData UsePassword { get; private set; }
        public StringData Password { get; private set; }
        public BoolData VRCompatible { get; private set; }
        public BoolData UseExpirationDate { get; private set; }
        public StringData ExpirationDate { get; private set; }
        /// <summary>
        /// Each ObservableList here mirrors a ListData of Data once a bind connects the two.
        /// Skills, perform variables, badges and contexts are bound in Create; characters,
        /// sceneries and scenario groups only in CreateSubBinds.
        /// </summary>
        public ObservableList<ScenarioGroup> ScenarioGroups { get; private set; } = new ObservableList<ScenarioGroup>();
        public ListData ScenarioGroupsData { get; private set; }
        public ObservableList<Skill> Skills { get; private set; } = new ObservableList<Skill>();
        public ListData SkillsData { get; private set; }
        public ObservableList<Context> Contexts { get; private set; } = new ObservableList<Context>();
        public ObservableList<Character> Characters { get; private set; } = new ObservableList<Character>();
        /// <summary>
        /// Fetched in Create but bound to Characters only in CreateSubBinds. Until that call
        /// Characters stays empty.
        /// </summary>
        private ListData CharactersData { get; set; }
        public ObservableList<ProjectScenery> Sceneries { get; private set; } = new ObservableList<ProjectScenery>();
        private ListData SceneriesData { get; set; }
        /// <summary>
        /// GetRefs records each entry's VarName as a variable read.
        /// </summary>
        public ObservableList<PerformVar> PerformVars { get; private set; } = new ObservableList<PerformVar>();
        /// <summary>
        /// ID of the current context. Create makes it name an existing context, and every change to
        /// it refreshes Context through ContextID_OnValueChanged.
        /// </summary>
        public StringData ContextID { get; private set; }
        public StringEnumData<EPreviewDevice> PreviewDevice { get; set; }
        public ObservableList<Badge> Badges { get; private set; } = new ObservableList<Badge>();
        public BoolData ShowBadgeInGameButton { get; private set; }
        public BoolData ShowBadgeNotification { get; private set; }
        public StringData BadgeSound { get; private set; }
        public FloatData BadgeSoundVolume { get; private set; }
        public BoolData AllowPositionTracking { get; private set; }
        /// <summary>
        /// Stored under the key "NumberEdition".
        /// </summary>
        public IntData OpenCount { get; private set; }
        public IntData SpentCredits { get; private set; }
        public IntData EditionTime { get; private set; }
        public DictionaryData PublishCountByPlatform { get; private set; }
        public StringData ProjectTemplate { get; private set; }
        /// <summary>
        /// Stored under the key "Language" with default "FR". Context languages live on each
        /// Context's MainLanguage instead.
        /// </summary>
        public StringData ObsoleteLanguage { get; private set; }
        /// <summary>
        /// Gets one language per context: the context's ID is added when a context is inserted into
        /// Contexts and removed when it leaves the list.
        /// </summary>
        public SYDENOR.Localization.LocalizationData Localization { get; set; } = new SYDENOR.Localization.LocalizationData();
        /// <summary>
        /// The Context object whose ID equals ContextID.Value, kept in step by
        /// UpdateCurrentContext.
        /// </summary>
        public ObservableValue<Context> Context { get; private set; } = new ObservableValue<Context>();

        // Non serialized data

        public string Directory { get; set; }

        /// <summary>
        /// Set by the constructor from GetMetadataDir, so on WebGL it points under the streaming
        /// assets path whatever Directory holds.
        /// </summary>
        public string MetadataDir { get; set; }

        /// <summary>
        /// Computed on each read from MetadataDir, so a later change to MetadataDir moves it as
        /// well.
        /// </summary>
        public string ScenePreviewsDir
        {
            get { return System.IO.Path.Combine(MetadataDir, "ScenePreviews"); }
        }

        /// <summary>
        /// Reading this property creates the folder when it is missing, so even a plain read
        /// touches the file system.
        /// </summary>
        public string RootSoundDirectory
        {
            get
            {
                // On WebGL the project Directory is not used, and sounds go under the streaming
                // assets path.
                string rootSoundDir = System.IO.Path.Combine(AppInfos.WebGL ? Application.streamingAssetsPath : Directory, SOUND_DIR_NAME);
                if(!System.IO.Directory.Exists(rootSoundDir))
                {
                    System.IO.Directory.CreateDirectory(rootSoundDir);
                }

                return rootSoundDir;
            }
        }

        /// <summary>
        /// Kept in its own "PlayerCharacter" dictionary, not in Characters, so code that wants the
        /// learner as well must use GetAllCharacters or GetAllCharactersID.
        /// </summary>
        public Character PlayerCharacter { get; private set; }

        /// <summary>
        /// Holds one boolean per name of ETargetPlatform; Create adds any name that is missing with
        /// the value false.
        /// </summary>
        public DictionaryData TargetPlatforms { get; private set; }

        public StringData Scorm2004Version { get; private set; }
        public BoolData GenerateDeploymentPackage { get; private set; }
        public BoolData MultipleScorm { get; private set; }
        public BoolData AllowMultipleScormGame { get; private set; }
        public TextModel EndGameMessage { get; private set; }

        public BoolData IncludeHTAccess { get; private set; }
        public BoolData WebFullscreen { get; private set; }
        public BoolData WebFullHD { get; private set; }
        public BoolData SendInteractions { get; private set; }
        public BoolData SendObjectives { get; private set; }
        /// <summary>
        /// Stored under the key "ContainsCJKText".
        /// </summary>
        public BoolData RequireWebCJKFont { get; private set; }

        /// <summary>
        /// Main language of the current context. It depends on Context.Value, which Create sets
        /// through UpdateCurrentContext. SetRandomVoice uses it to filter voices, whatever context
        /// it is handed.
        /// </summary>
        public string LanguageKey
        {
            get { return Context.Value.MainLanguage.Value; }
        }

        public BoolData UseCustomUrl { get; private set; }
        public StringData WebPackageURL { get; private set; }
        public BoolData WebPackageAutoLaunch { get; private set; }
        public BoolData WebPackageForceUpdate { get; private set; }

        /// <summary>
        /// Parsed once from the same hex string that Create uses as the GuiColor and
        /// ProgressBarColor defaults.
        /// </summary>
        public static Color MainColor { get; private set; } = StringExtensions.HexaToColor("#E87016");

        public bool HasAnyInteractiveZoneExpressionUpgraded { get; set; }

        public bool FlagsConverted { get; set; }

        public bool IsNew { get; set; }
        #endregion

        #region Construct / Destruct
        /// <summary>
        /// Only stores the directory and derives MetadataDir; the data properties stay unset until
        /// Create runs.
        /// </summary>
        public Project(string dir)
        {
            this.Directory = dir;
            this.MetadataDir = GetMetadataDir(Directory);
        }

        /// <summary>
        /// WebGL builds always read metadata from streaming assets, so projectDir matters only on
        /// other platforms.
        /// </summary>
        public static string GetMetadataDir(string projectDir)
        {
            if (AppInfos.WebGL)
            {
                return Path.Combine(Application.streamingAssetsPath, "Metadata");
            }

            return Path.Combine(projectDir, "Metadata");
        }

        /// <summary>
        /// Order inside this method matters. PlayerProjectID must exist before Font picks its
        /// default, ShowMenu before OpenMenuWithEscape, and the context handlers must be attached
        /// before the context list is bound. Characters, sceneries and scenario groups are only
        /// fetched here and are bound later by CreateSubBinds.
        /// </summary>
        protected override void Create(bool isNew)
        {
            #region Version

            // The steps list is repaired by ProjectUpgrader.FixSteps before anything else reads
            // the data.
            RetrocompatibilitySteps = Data.GetOrCreateList("RetrocompatibilitySteps");
            ProjectUpgrader.FixSteps(RetrocompatibilitySteps);
            VtsVersion = Data.GetOrCreateWithInitValue("VtsVersion", string.Empty, VTSInfos.ShortVersion);

            #endregion Version
            #region Infos

            // A stored empty ID is replaced by a fresh one from GenerateUniqueProjectID, so every
            // project ends Create with a non-empty UniqueID and PlayerProjectID.
            UniqueID = Data.GetOrCreate("ID", string.Empty);
            if(UniqueID.IsNullOrEmpty)
            {
                UniqueID.Value = GenerateUniqueProjectID();
            }
            // PlayerProjectID is generated here only when empty. OnCopy regenerates UniqueID
            // alone, so a copied project keeps the PlayerProjectID of its source.
            PlayerProjectID = Data.GetOrCreate("PlayerProjectID", string.Empty);
            if(PlayerProjectID.IsNullOrEmpty)
            {
                PlayerProjectID.Value = GenerateUniqueProjectID();
            }
            ProjectGroupID = Data.GetOrCreate("ProjectGroupID", string.Empty);
            Name = Data.GetOrCreate("Name", "New_Project");
            ObsoleteLanguage = Data.GetOrCreate("Language", "FR");
            Author = Data.GetOrCreate("Author", string.Empty);
            DurationInMinutes = Data.GetOrCreate("DurationInMinutes", 0);
            Footer = Data.GetOrCreate("Copyrights", string.Empty);
            // Dates are kept as strings in the format "yyyy-MM-dd HH:mm:ss". Only CreationDate
            // defaults to the current time.
            CreationDate = Data.GetOrCreate("CreationDate", Utils.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // DateTime.MinValue in this format gives "0001-01-01 00:00:00", which becomes the
            // default of the three dates that have no value yet.
            string emptyTimeString = DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss");
            LastOpenedDate = Data.GetOrCreate("LastOpenedDate", emptyTimeString);
            GenerationDate = Data.GetOrCreate("GenerationDate", emptyTimeString);
            GenerationDateUTC = Data.GetOrCreate("GenerationDateUTC", emptyTimeString);
            NumberScenario = Data.GetOrCreate("NumberScenario", 0);
            Description = TextModel.GetOrCreateTextModel(Data, "PlayerDescription", false);
            Draft = Data.GetOrCreate("BlocksStructure", false);
            DeviceID = Data.GetOrCreate("DraftDeviceID", string.Empty);
            LicenseVariant = Data.GetOrCreate("LicenseVariant", string.Empty);
            AllowImportAnywhere = Data.GetOrCreate(ALLOW_IMPORT_SPECIAL_KEY, false);
            UseCustomWatermark = Data.GetOrCreate("UseCustomWatermark", false);
            CustomWatermarkText = TextModel.GetOrCreateTextModel(Data, "CustomWatermarkText", false);
            Tuto = Data.GetOrCreate("Tuto", false);
            RequireWebCJKFont = Data.GetOrCreate("ContainsCJKText", false);

            #endregion

            #region Watermark

            Watermark = Data.GetOrCreate("Watermark", string.Empty);

            #endregion Watermark
            #region Supported platforms

            // Each enum name gets a key with default false, so a platform added to ETargetPlatform
            // appears in older projects without any conversion step.
            TargetPlatforms = Data.GetOrCreateDictionary("TargetPlatforms");

            string[] platformNames = Enum.GetNames(typeof(ETargetPlatform));
            foreach(string valueName in platformNames)
            {
                TargetPlatforms.GetOrCreate(valueName, false);
            }

            PreviewDevice = Data.GetOrCreateStringEnum("PreviewDevice", EPreviewDevice.Computer);

            Scorm2004Version = Data.GetOrCreate("Scorm2004Version", "v4");
            GenerateDeploymentPackage = Data.GetOrCreate("GenerateDeploymentPackage", false);
            MultipleScorm = Data.GetOrCreate("MultipleScorm", false);
            AllowMultipleScormGame = Data.GetOrCreate("AllowMultipleScormGame", false);
            EndGameMessage = TextModel.GetOrCreateTextModel(Data, "EndGameMessage");

            IncludeHTAccess = Data.GetOrCreate("IncludeHTAccess", true);
            WebFullscreen = Data.GetOrCreate("WebFullscreen", false);
            WebFullHD = Data.GetOrCreate("WebFullHD", false);
            SendInteractions = Data.GetOrCreate("SendInteractions", true);
            SendObjectives = Data.GetOrCreate("SendObjectives", true);

            WebPackageAutoLaunch = Data.GetOrCreate("WebPackageAutoLaunch", false);
            WebPackageForceUpdate = Data.GetOrCreate("WebPackageForceUpdate", false);
            WebPackageURL = Data.GetOrCreate("WebPackageUrl", string.Empty);

            UseCustomUrl = Data.GetOrCreate("UseCustomUrl", false);

            #endregion Supported platforms
            #region Options

            // Most player-facing settings live in this nested dictionary, not at the root of Data.
            // Moving a key between the two changes where older files are read from.
            DictionaryData options = Data.GetOrCreateDictionary("Options");

            CustomVersion = options.GetOrCreate("Version", "1.0");
            LockVersion = options.GetOrCreate("LockVersion", string.Empty);
            Topic = options.GetOrCreate("Topic", string.Empty);
            MainUIColor = options.GetOrCreate("GuiColor", "#E87016");
            MainContentUIColor = options.GetOrCreate("GuiContentColor", "#FFFFFF");
            BackgroundUIColor = options.GetOrCreate("GuiBackgroundColor", "#000000CC");
            BackgroundContentUIColor = options.GetOrCreate("GuiBackgroundContentColor", "#FFFFFF");
            Font = options.GetOrCreate("Font", string.Empty);
            // An empty font is filled from PlayerProjectID, which was set above: an ID with the
            // fixed prefix below gets "Dosis" and any other gets "OpenSans".
            if (!Font.HasValue)
            {
                Font.Value = PlayerProjectID.Value.StartsWith("dorvanex.digital.") ? "Dosis" : "OpenSans";
            }
            Logo = options.GetOrCreate("Logo", string.Empty);
            PauseAmbientSounds = options.GetOrCreate("PauseAmbientSounds", false);
            MenuBackground = options.GetOrCreate("MenuBackground", string.Empty);
            MenuSound = options.GetOrCreate("MenuSound", string.Empty);
            MenuSoundVolume = options.GetOrCreate("MenuSoundVolume", DEFAULT_AUDIO_VOLUME);
            MenuSoundLoop = options.GetOrCreate("MenuSoundLoop", true);
            UsePassword = options.GetOrCreate("UsePassword", false);
            Password = options.GetOrCreate("Password", string.Empty);
            VRCompatible = options.GetOrCreate("VRCompatible", false);
            UseExpirationDate = options.GetOrCreate("UseExpirationDate", false);
            ExpirationDate = options.GetOrCreate("ExpirationDate", string.Empty);

            Preview = options.GetOrCreate("Preview", string.Empty);
            PreviewDetail = options.GetOrCreate("PreviewDetail", string.Empty);
            // The key is created in the options but kept in no property.
            options.GetOrCreate("UseOnlineStats", true);
            AutoLaunch = options.GetOrCreate("AutoLaunch", false);
            AutoLaunchFirstTime = options.GetOrCreate("AutoLaunchFirstTime", false);
            ExitExperienceOnScenarioEnd = options.GetOrCreate("ExitExperienceOnScenarioEnd", false);
            GamificationEffects = options.GetOrCreate("GamificationEffects", true);
            AllowSkip = options.GetOrCreate("AllowSpeechSkip", true);
            AllowEmotiveAnimations = options.GetOrCreate("AllowEmotiveAnimations", false);
            EnableVoicePreview = options.GetOrCreate("EnableVoicePreview", false);
            ForceMobileRatio = options.GetOrCreate("ForceMobileRatio", false);
            AllowSubtitles = options.GetOrCreate("AllowSubtitles", true);
            UseStats = options.GetOrCreate("UseStats", true);
            ShowProgressBar = options.GetOrCreate("ShowProgressBar", false);
            ProgressBarOverrideColors = options.GetOrCreate("ProgressBarOverrideColors", false);
            ProgressBarColor = options.GetOrCreate("ProgressBarColor", "#E87016");
            AleaScenarioPossible = options.GetOrCreate("AleaScenarioPossible", false);
            MenuPausesGame = options.GetOrCreate("MenuPausesGame", true);
            AllowToChangeLanguage = options.GetOrCreate("AllowToChangeLanguage", true);
            AllowConversationHistory = options.GetOrCreate("AllowConversationHistory", false);
            ShowMenu = options.GetOrCreate("ShowMenu", true);
            // Its initial value comes from ShowMenu, so it must stay below the line that sets
            // ShowMenu.
            OpenMenuWithEscape = options.GetOrCreateWithInitValue("OpenMenuWithEscape", true, ShowMenu.Value);
            EnableGameSaves = options.GetOrCreate("SaveGame", true);
            EnableGetUrl = options.GetOrCreate("GetURL", false);
            ScenarioExitMessage = TextModel.GetOrCreateTextModel(options, "ScenarioExitMessage");
            ScenarioStartButtonText = TextModel.GetOrCreateTextModel(options, "ScenarioStartButtonText", false);
            ScenarioLoadingText = TextModel.GetOrCreateTextModel(options, "ScenarioLoadingText", false);
            QuizFeedbackText = TextModel.GetOrCreateTextModel(options, "QuizFeedbackText", false);
            TrueFalseTitleText = TextModel.GetOrCreateTextModel(options, "TrueFalseTitleText", false);
            ValidateButtonText = TextModel.GetOrCreateTextModel(options, "ValidateButtonText", false);
            ContinueButtonText = TextModel.GetOrCreateTextModel(options, "ContinueButtonText", false);
            SeeCorrectionButtonText = TextModel.GetOrCreateTextModel(options, "SeeCorrectionButtonText", false);
            SeeErrorsButtonText = TextModel.GetOrCreateTextModel(options, "SeeErrorsButtonText", false);

            GlobalVoicesVolume = options.GetOrCreate("VoicesVolume", DEFAULT_AUDIO_VOLUME);
            GlobalAmbientSoundsVolume = options.GetOrCreate("AmbientSoundsVolume", DEFAULT_AUDIO_VOLUME);
            GlobalOneShotSoundsVolume = options.GetOrCreate("OneShotSoundsVolume", DEFAULT_AUDIO_VOLUME);
            GlobalVideosVolume = options.GetOrCreate("VideosVolume", DEFAULT_AUDIO_VOLUME);
            // Scores start lower than the other volumes: 0.6 against DEFAULT_AUDIO_VOLUME (0.8).
            GlobalScoresVolume = options.GetOrCreate("ScoresVolume", 0.6f);

            ShowBadgeInGameButton = options.GetOrCreate("ShowBadgeIngame", true);
            ShowBadgeNotification = options.GetOrCreate("ShowBadgeNotification", true);
            BadgeSound = options.GetOrCreate("BadgeSound", string.Empty);
            BadgeSoundVolume = options.GetOrCreate("BadgeSoundVolume", DEFAULT_AUDIO_VOLUME);

            PlayScoreSounds = options.GetOrCreate("PlayScoreSounds", true);
            PlayNeutralScores = options.GetOrCreate("PlayNeutralScoreSounds", false);
            NeutralScoresAsNegative = options.GetOrCreate("NeutralScoresAsNegative", true);

            AllowPositionTracking = options.GetOrCreate("AllowPositionTracking", false);

            #region Skills

            // Bound through this class's own Bind, so each Skill is built by CreateProjectElement
            // and gets Project set before its Create runs. Perform variables and badges below go
            // through BindUtils.Bind instead.
            SkillsData = Data.GetOrCreateList("ProjectSkills");
            this.Bind(SkillsData, Skills);

            #endregion Skills
            #region PerformVars

            BindUtils.Bind(Data.GetOrCreateList("PerformVars"), PerformVars);

            #endregion PerformVars

            #region Badges

            BindUtils.Bind(Data.GetOrCreateList("Badges"), Badges);

            #endregion Badges
            #endregion Options
            #region Contexts

            // The handlers are attached before the bind, so any insertion the bind makes already
            // adds that context's language to Localization.
            Contexts.OnItemInserted += Contexts_OnItemInserted;
            Contexts.OnItemRemoved += Contexts_OnItemRemoved;
            BindUtils.Bind(Data.GetOrCreateList("Contexts"), Contexts);
            // A project always keeps at least one context. On an empty list CreateNewContext
            // yields "ct_1", and adding it raises OnItemInserted like any other insertion.
            if (Contexts.Count == 0)
            {
                Contexts.Add(CreateNewContext());
            }
            // A stored ContextID that matches no context falls back to the first one. For example,
            // a stored "ct_3" with only ct_1 and ct_2 present becomes "ct_1".
            ContextID = Data.GetOrCreate("ContextID", Contexts[0].ID.Value);
            if(!Contexts.ContainsOne(c => c.ID.Value == ContextID.Value))
            {
                ContextID.Value = Contexts[0].ID.Value;
            }
            // The handler is attached only after the ID has been corrected, so
            // UpdateCurrentContext is called explicitly once to set Context for the loaded
            // project.
            ContextID.OnValueChanged += ContextID_OnValueChanged;

            UpdateCurrentContext();

            #endregion Contexts
            #region Player character

            // The player's ID is overwritten with PLAYER_REF_VALUE on every load, whatever the
            // stored dictionary holds.
            PlayerCharacter = DataObject.Create<Character>(Data.GetOrCreateDictionary("PlayerCharacter"));
            PlayerCharacter.IsPlayer = true;
            PlayerCharacter.ID.Value = PLAYER_REF_VALUE;

            #endregion Player character

            // Only the raw lists are fetched here; CreateSubBinds turns them into Characters,
            // Sceneries and ScenarioGroups.
            CharactersData = Data.GetOrCreateList("Characters");
            SceneriesData = Data.GetOrCreateList("Sceneries");
            ScenarioGroupsData = Data.GetOrCreateList("ScenarioGroups");

            OpenCount = Data.GetOrCreate("NumberEdition", 0);
            SpentCredits = Data.GetOrCreate("SpentCredits", 0);
            EditionTime = Data.GetOrCreate("EditionTime", 0);
            PublishCountByPlatform = Data.GetOrCreateDictionary("PublishCount");

            ProjectTemplate = Data.GetOrCreate("ProjectTemplate", string.Empty);
        }

        /// <summary>
        /// Call this only after Create: it uses CharactersData, SceneriesData, ScenarioGroupsData
        /// and ContextID. Each bound character then resolves its avatar for the current context.
        /// Scenario groups go through this class's Bind so that they get Project set.
        /// </summary>
        public void CreateSubBinds()
        {
            BindUtils.Bind(CharactersData, Characters);
            foreach(Character character in Characters)
            {
                character.GetAvatarFromContext(ContextID.Value);
            }
            BindUtils.Bind(SceneriesData, this.Sceneries);
            this.Bind(ScenarioGroupsData, this.ScenarioGroups);
        }

        /// <summary>
        /// The first converter builds a project element from a data entry through
        /// CreateProjectElement. The second maps an element back to its Data, so both sides of the
        /// list refer to the same data node.
        /// </summary>
        public ListDataConverterBind<T> Bind<T>(ListData sourceData, IObservableList<T> dataModel) where T : DataObject, IProjectElement, new()
        {
            ListDataConverterBind<T> bind = new ListDataConverterBind<T>(sourceData, dataModel);
            bind.SetConverters((data) => CreateProjectElement<T>(data),
                               (context) => context.Data);
            return bind;
        }

        /// <summary>
        /// Project is set before Create so the element's own Create can already reach this project.
        /// With null data, the element's Create gets null.
        /// </summary>
        public T CreateProjectElement<T>(AbstractData data = null) where T : DataObject, IProjectElement, new()
        {
            T dataObject = new T();
            dataObject.Project = this;
            dataObject.Create(data);
            return dataObject;
        }

        /// <summary>
        /// The counter is raised before the scenario's Create runs, and a "create_scenario" trace
        /// is logged. The scenario is not added to any group here.
        /// </summary>
        public Scenario CreateNewScenario(AbstractData data = null)
        {
            Scenario scenario = new Scenario();
            scenario.Project = this;
            NumberScenario.Value++;
            scenario.Create(data);

            Trace.Log("create_scenario");

            return scenario;
        }

        /// <summary>
        /// Gives a copied project a new UniqueID. PlayerProjectID and every other value stay as
        /// they were.
        /// </summary>
        public void OnCopy()
        {
            UniqueID.Value = GenerateUniqueProjectID();
        }

        /// <summary>
        /// Builds a random string of 16 characters through StringUtils.RandomString.
        /// </summary>
        public static string GenerateUniqueProjectID()
        {
            return StringUtils.RandomString(16);
        }
        #endregion

        #region Contexts

        /// <summary>
        /// The localization language keyed by the context's ID is removed together with the
        /// context.
        /// </summary>
        private void Contexts_OnItemRemoved(IObservableList<Context> sender, int index, Context item)
        {
            Localization.RemoveLanguage(item.ID.Value);
        }

        /// <summary>
        /// The context ID serves as both the language key and its name, and the language starts
        /// from the serialized data that LocalizationData.CreateData builds for that ID.
        /// </summary>
        private void Contexts_OnItemInserted(IObservableList<Context> sender, int index, Context item)
        {
            string contextID = item.ID.Value;
            var contextData = SYDENOR.Localization.LocalizationData.CreateData(contextID);
            string serializedData = contextData.Serialize(false);
            Localization.AddLanguage(contextID, contextID, serializedData);
        }

        private void ContextID_OnValueChanged(IObservableValue<string> sender, string oldValue, string newValue)
        {
            UpdateCurrentContext();
        }

        /// <summary>
        /// Looks up the context whose ID equals ContextID.Value and stores it in Context, which
        /// LanguageKey and ChangeLanguage read.
        /// </summary>
        private void UpdateCurrentContext()
        {
            Context.Value = Contexts.Find(c => c.ID.Value == ContextID.Value);
        }

        public bool HasContext(string contextID)
        {
            return Contexts.ContainsOne(c => c.ID.Value == contextID);
        }

        public Context GetContext(string contextID)
        {
            return Contexts.Find(c => c.ID.Value == contextID);
        }

        /// <summary>
        /// Falls back in three steps: the context's own name, then the display name of its main
        /// language, then the raw language key. For example, an unnamed context whose MainLanguage
        /// is "FR" shows that language's display name when VTSLanguages knows "FR".
        /// </summary>
        public string GetContextName(Context context)
        {
            if(!string.IsNullOrEmpty(context.Name.Value))
            {
                return context.Name.Value;
            }
            LanguageInfo languageInfo;
            if(VTSLanguages.TryGet(context.MainLanguage.Value, out languageInfo))
            {
                return languageInfo.DisplayName;
            }
            else
            {
                return context.MainLanguage.Value;
            }
        }

        /// <summary>
        /// Builds, but does not insert, a context whose ID is "ct_" followed by one more than the
        /// highest number read from the existing IDs. With ct_1 and ct_4 the result is "ct_5". An
        /// ID such as "abc" turns into an empty string after dropping its first three characters,
        /// fails to convert and is skipped by the catch. The new context copies the first context's
        /// main language.
        /// </summary>
        public Context CreateNewContext()
        {
            int maxCID = 0;
            const string contextPrefix = "ct_";
            foreach(Context context in Contexts)
            {
                if(context.ID.Value.Length >= 2)
                {
                    try
                    {
                        int cID = Convert.ToInt32(context.ID.Value.Substring(contextPrefix.Length));
                        if(cID > maxCID)
                        {
                            maxCID = cID;
                        }
                    }
                    catch { }
                }
            }

            Context c = new Context();
            c.Create(null);
            c.ID.Value = contextPrefix + (maxCID + 1).ToString();
            if(Contexts.Count > 0)
            {
                c.MainLanguage.Value = Contexts[0].MainLanguage.Value;
            }

            return c;
        }

        /// <summary>
        /// When the deleted context is the current one, the first other context becomes current
        /// before removal, so Context is reset to a context that stays in the list. Removing it
        /// then drops its localization language. Its entries in every collected text model and in
        /// every non-player character's context settings are removed as well.
        /// </summary>
        public void DeleteContext(Context context)
        {
            string contextID = context.ID.Value;

            if(contextID == ContextID.Value)
            {
                ContextID.Value = Contexts.Find(c => c.ID.Value != contextID).ID.Value;
            }

            Contexts.Remove(context);

            RefsCollector refs = GetTextsRefs(true);
            foreach(TextModelInfo modelInfo in refs.Texts)
            {
                modelInfo.TextModel.Texts.Remove(contextID);
            }

            foreach(Character character in Characters)
            {
                character.ContextCharacters.Remove(contextID);
            }
        }

        /// <summary>
        /// The copy gets its ID from CreateNewContext before it is inserted, so that ID takes the
        /// source's ID into account. A name is copied with a localized suffix only when the source
        /// has one, and the main language always follows the source.
        /// </summary>
        public void DuplicateContext(Context sourceContext)
        {
            Context newContext = CreateNewContext();
            if(!string.IsNullOrEmpty(sourceContext.Name.Value))
            {
                newContext.Name.Value = sourceContext.Name.Value + Loc.Get("Dupplicate_suffix");
            }
            newContext.MainLanguage.Value = sourceContext.MainLanguage.Value;

            string originalID = sourceContext.ID.Value;
            string newContextID = newContext.ID.Value;

            RefsCollector refs = GetTextsRefs(true);
            foreach(TextModelInfo modelInfo in refs.Texts)
            {
                // Each text model gets a new entry under the new ID, built from the source
                // context's text by TextModel.CreateValue.
                StringData text = modelInfo.TextModel.GetText(originalID, false);
                modelInfo.TextModel.Texts[newContextID] = TextModel.CreateValue(text, false);
            }

            // Only characters in Characters that already have settings for the source context get
            // a cloned copy. The player, being outside that list, is left out, and
            // GetContextCharacter creates its settings later when asked.
            foreach(Character character in Characters)
            {
                ContextCharacter contextCharacter;
                if(character.ContextCharacters.TryGetValue(originalID, out contextCharacter))
                {
                    character.ContextCharacters[newContextID] = DataObject.Clone(contextCharacter);
                }
            }

            // Inserting right after the source keeps the copy next to it in the list. The
            // insertion raises OnItemInserted, which adds the copy's localization language.
            Contexts.Insert(Contexts.IndexOf(sourceContext) + 1, newContext);
        }
        #endregion

        #region Characters
        /// <summary>
        /// The player always comes first, followed by Characters in list order.
        /// </summary>
        public List<Character> GetAllCharacters()
        {
            List<Character> result = new List<Character>();
            result.Add(PlayerCharacter);
            result.AddRange(Characters);
            return result;
        }

        /// <summary>
        /// The player is present through PLAYER_REF_VALUE even when Characters is empty.
        /// </summary>
        public HashSet<string> GetAllCharactersID()
        {
            HashSet<string> result = new HashSet<string>();
            result.Add(PLAYER_REF_VALUE);
            result.UnionWith(Characters, c => c.ID.Value);
            return result;
        }

        /// <summary>
        /// The player ID returns PlayerCharacter directly; any other ID is searched in Characters.
        /// </summary>
        public Character GetCharacter(string characterID)
        {
            if(!IsPlayer(characterID))
            {
                return Characters.Find(c => c.ID.Value == characterID);
            }
            return PlayerCharacter;
        }

        public bool IsPlayer(string characterID)
        {
            return characterID == PlayerCharacter.ID.Value;
        }

        /// <summary>
        /// The pose a character placed on a scenery slot takes when the scene starts: the default
        /// pose of its catalog avatar for that slot's posture, as VTSAvatar.Load chooses it. Null
        /// when the character, its avatar or the slot is unknown.
        /// </summary>
        public CPose GetPosture(CharacterSlotLink slotLink, ISceneryConfig scenery)
        {
            Character character = GetCharacter(slotLink.CharacterID.Value);
            if (character == null || !character.AvatarID.HasValue)
                return null;

            CAvatar avatar = CatalogManager.GetAvatar(character.AvatarID.Value);
            int slotIndex = slotLink.Slot.Value;
            // A slot index outside the scenery's character slots gives null instead of an index
            // error.
            if (avatar == null || slotIndex < 0 || slotIndex >= scenery.Config.CharacterSlots.Count)
                return null;

            return CatalogManager.GetDefaultPose(avatar.Gender, scenery.Config.CharacterSlots[slotIndex].Posture.Value, avatar.BaseModel);
        }

        /// <summary>
        /// Picks a random avatar through a chain of fallbacks. Suppose avatars A and B are in use
        /// and the catalog's V2018 avatars are A, B, C and D, of which only C is released: C is
        /// chosen. If none of C and D is released, either can be picked. If all V2018 avatars are
        /// in use, any V2018 avatar is allowed, and with no V2018 avatars at all, any avatar is.
        /// The character is not added to Characters.
        /// </summary>
        public Character CreateNewCharacter()
        {
            Trace.Log("create_character");

            HashSet<string> usedAvatars = new HashSet<string>();
            foreach(Character characterElement in Characters)
            {
                usedAvatars.Add(characterElement.AvatarID.Value);
            }
            List<CAvatar> all = CatalogManager.GetAllAvatars();
            List<CAvatar> v2018 = all.FindAll(a => a.BaseModel == EBaseModel.V2018);
            List<CAvatar> unusedV2018 = v2018.FindAll(a => !usedAvatars.Contains(a.ID.Value));
            List<CAvatar> releasedV2018 = unusedV2018.FindAll(a => CatalogManager.Instance.IsReleased(a.ID.Value));
            List<CAvatar> available = releasedV2018.Count > 0 ? releasedV2018 : unusedV2018;
            if(available.Count == 0)
            {
                available = v2018;
                if(available.Count == 0)
                {
                    available = all;
                }
            }
            Character character = DataObject.Create<Character>(null);
            character.AvatarID.Value = available.RandomItem().ID.Value;
            return character;
        }

        public ContextCharacter GetCharacterForCurrentContext(string characterID)
        {
            return GetCharacterForCurrentContext(GetCharacter(characterID));
        }

        public ContextCharacter GetCharacterForCurrentContext(Character character)
        {
            return GetContextCharacter(character, ContextID.Value);
        }

        /// <summary>
        /// Creates the context settings lazily and stores them on the character, so the first call
        /// for a given context changes the character's data. Voices get the root key of the
        /// context's main language, and a voice is picked by SetRandomVoice. Null comes back for a
        /// null character or an unknown context ID.
        /// </summary>
        public ContextCharacter GetContextCharacter(Character character, string contextID)
        {
            if(character == null)
            {
                return null;
            }

            ContextCharacter contextCharacter;
            if(!character.ContextCharacters.TryGetValue(contextID, out contextCharacter))
            {
                Context context = GetContext(contextID);
                if(context == null)
                {
                    return null;
                }
                contextCharacter = DataObject.Create<ContextCharacter>();
                string contextLanguage = context.MainLanguage.Value;
                string voicesLanguage = VTSLanguages.GetRootKey(contextLanguage);
                contextCharacter.Language.Value = voicesLanguage;
                SetRandomVoice(character, contextID, contextCharacter);
                character.ContextCharacters.Add(contextID, contextCharacter);
            }
            return contextCharacter;
        }

        /// <summary>
        /// Avoids voices already used by other characters of Characters in the same context. Gender
        /// comes from the character's avatar, or Man when the avatar is unknown. Expired and
        /// deprecated voices are dropped, and when none remain the stored voice stays unchanged.
        /// </summary>
        public void SetRandomVoice(Character character, string contextID, ContextCharacter contextCharacter)
        {
            HashSet<string> usedVoices = new HashSet<string>();
            foreach(Character characterElement in Characters)
            {
                ContextCharacter otherCC;
                if((characterElement != character) && characterElement.ContextCharacters.TryGetValue(contextID, out otherCC))
                {
                    usedVoices.Add(otherCC.Voice.Value);
                }
            }

            CAvatar avatar = CatalogManager.GetAvatar(character.AvatarID.Value);
            EGender gender = (avatar != null) ? avatar.Gender : EGender.Man;

            List<Voice> voices = VoiceManager.GetVoices(contextCharacter.Language.Value, gender);
            voices.RemoveAll(V => V.IsExpired || V.IsDeprecated);

            if(voices.Count == 0)
            {
                return;
            }

            Voice voice = null;
            // When every remaining voice is a studio voice, the first one is taken, not a random
            // one.
            if(voices.TrueForAll(v => v.IsStudio))
            {
                // Only studios voices
                voice = voices[0];
            }
            else
            {
                List<Voice> googleVoices = voices.FindAll(v => (v.Provider == Voice.EProvider.Google) && (v.Localization == LanguageKey));
                List<Voice> notUsedGoogleVoices = googleVoices.FindAll(v => !usedVoices.Contains(v.ID) && !v.IsDeprecated);
                if(notUsedGoogleVoices.Count == 0)
                {
                    notUsedGoogleVoices = googleVoices;

                    if(notUsedGoogleVoices.Count == 0)
                    {
                        List<Voice> otherVoices = voices.FindAll(v => !v.IsStudio && !v.IsDeprecated);
                        notUsedGoogleVoices = otherVoices.FindAll(v => !usedVoices.Contains(v.ID) && !v.IsDeprecated);
                        if(notUsedGoogleVoices.Count == 0)
                        {
                            notUsedGoogleVoices = otherVoices;
                        }
                    }
                }
                voice = notUsedGoogleVoices.RandomItem();
            }

            contextCharacter.Voice.Value = voice.ID;
        }

        /// <summary>
        /// The player is included because GetAllCharacters adds it. Each ContextCharacter checks
        /// its own voices against its character.
        /// </summary>
        public void CheckCharactersVoices()
        {
            foreach(Character character in GetAllCharacters())
            {
                foreach(ContextCharacter contextCharacter in character.ContextCharacters.Values)
                {
                    contextCharacter.CheckVoices(character);
                }
            }
        }

        /// <summary>
        /// Looks at every context of every character, the player included, and stops at the first
        /// synthetic voice found.
        /// </summary>
        public bool ContainsSyntheticVoice()
		{
			foreach(Character character in GetAllCharacters())
			{
				foreach(ContextCharacter contextCharacter in character.ContextCharacters.Values)
				{
					if(contextCharacter.HasSyntheticVoice())
					{
						return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Names come from GetCharacterName, so unnamed characters show as the localized
        /// "Character" plus their position, and the player as "Learner".
        /// </summary>
        public List<string> GetSyntheticContextCharactersNames()
        {
            List<string> list = new List<string>();
            List<Character> characters = GetAllCharacters();

            for (int i = 0; i < characters.Count; ++i)
            {
                Character character = characters[i];
                // Looks up ContextCharacters directly with the current context ID and skips
                // missing entries, unlike GetContextCharacter, which creates them.
                ContextCharacter contextCharacter;
                if (character.ContextCharacters.TryGetValue(ContextID.Value, out contextCharacter) && contextCharacter.HasSyntheticVoice())
                {
                    list.Add(GetCharacterName(character));
                }
            }

            return list;
        }
        #endregion

        #region Refs

        /// <summary>
        /// The six flags of GetRefs are, in order: recursive, texts, notLocalizedTexts, medias,
        /// characters and variables. This wrapper turns on only texts, and only it lets the caller
        /// choose recursion.
        /// </summary>
        public RefsCollector GetTextsRefs(bool recursive)
        {
            return GetRefs(recursive, true, false, false, false, false);
        }

        /// <summary>
        /// Media only, scenario groups included.
        /// </summary>
        public RefsCollector GetMediaRefs()
        {
            return GetRefs(true, false, false, true, false, false);
        }

        public RefsCollector GetCharacterRefs()
        {
            return GetRefs(true, false, false, false, true, false);
        }

        public RefsCollector GetVariablesRefs()
        {
            return GetRefs(true, false, false, false, false, true);
        }

        /// <summary>
        /// The only wrapper that sets every flag and the optional suggestions flag, so it is the
        /// one that triggers SearchSuggestionsAfterRefCollection.
        /// </summary>
        public RefsCollector GetSuggestions()
        {
            return GetRefs(true, true, true, true, true, true, true);
        }

        /// <summary>
        /// An exception thrown during collection is logged and the collector is still returned,
        /// holding whatever was gathered before the failure.
        /// </summary>
        public RefsCollector GetRefs(bool recursive, bool texts, bool notLocalizedTexts, bool medias, bool characters, bool variables, bool suggestions = false)
        {
            RefsCollector refs = new RefsCollector(this, recursive, texts, notLocalizedTexts, medias, characters, variables, suggestions);
            try
            {
                GetRefs(refs);
            }
            catch(Exception e)
            {
                Debug.LogError("Error during project refs collection: " + e.Message);
            }
            return refs;
        }

        /// <summary>
        /// Fills the collector in a fixed order and sets refs.location before each section, so
        /// every recorded reference and suggestion is tagged with the project page it belongs to.
        /// The numeric arguments of AddMediaRef are passed through as they are.
        /// </summary>
        public RefsCollector GetRefs(RefsCollector refs)
        {
            refs.location = EDataLocation.Project_MainPage;

            refs.AddMediaRef(Logo, 0.2f, "ProjectPage_ParamsPage_Logo");
            refs.AddMediaRef(MenuBackground, 1f, "ProjectPage_ParamsPage_Background");
            refs.AddMediaRef(MenuSound, "ProjectPage_ParamsPage_MenuSound");

            if(refs.searchSuggestions)
            {
                // A VR-compatible project with more than one scenario in total gets an error
                // suggestion.
                if(VRCompatible.Value && GetAllScenarios().Count > 1)
                {
                    refs.AddSuggestion(ESuggestionType.Error, null, "VR_MultiScenario");
                }
            }

            refs.location = EDataLocation.Project_Options;

            refs.AddNotLocalizedText(Name, true);
            refs.AddNotLocalizedText(Author, true);
            refs.AddNotLocalizedText(CustomVersion, true);
            refs.AddText(ScenarioExitMessage);
            refs.AddText(ScenarioLoadingText);
            refs.AddText(ScenarioStartButtonText);
            refs.AddText(QuizFeedbackText);
            refs.AddText(TrueFalseTitleText);
            refs.AddText(ValidateButtonText);
            refs.AddText(ContinueButtonText);
            refs.AddText(SeeCorrectionButtonText);
            refs.AddText(SeeErrorsButtonText);

            // The custom watermark text is collected only while the custom watermark is turned on.
            if(UseCustomWatermark.Value)
            {
                refs.AddText(CustomWatermarkText);
            }

            // Context

            foreach(Context context in Contexts)
            {
                refs.AddNotLocalizedText(context.Name, true);
            }

            // Badges

            refs.AddMediaRef(BadgeSound, null);

            // Duration

            if(refs.searchSuggestions)
            {
                // The check runs only when the project declares a duration. With a declared 30
                // minutes and scenarios of 10 and 15, the sum is 25 and a warning is added; when
                // every scenario has 0 minutes, none is added.
                if(DurationInMinutes.Value != 0)
                {
                    int scenariosDured = GetAllScenarios().Sum(s => s.DurationInMinutes.Value);
                    if(scenariosDured > 0 && scenariosDured != DurationInMinutes.Value)
                    {
                        refs.AddSuggestion(ESuggestionType.Warning, DurationInMinutes, "InconsistentDurations");
                    }
                }
            }

            refs.location = EDataLocation.Project_Casting;

            HashSet<string> usedAvatarsID = new HashSet<string>();
            foreach(Character character in Characters)
            {
                refs.AddNotLocalizedText(character.Name, true);
                usedAvatarsID.Add(character.AvatarID.Value);
                refs.AddMediaRef(character.PreviewOverride, 0.056f);
            }

            // The player is handled apart from Characters, with the same name and preview
            // references.
            refs.AddNotLocalizedText(PlayerCharacter.Name, true);
            refs.AddMediaRef(PlayerCharacter.PreviewOverride, 0.056f);

            // Variables

            refs.location = EDataLocation.Project_Media;
            // Every media element registers its variable name as an assignment, so variables that
            // media set can be matched against their reads in SearchUnusedVariables.
            if(refs.searchVariables)
            {
                foreach(MediaElement media in MediaManager.Instance.GetAllMedias())
                {
                    refs.AddVariable_Set(media.VariableName, media);
                }
            }

            // Badges

            refs.location = EDataLocation.Project_Badges;
            foreach(Badge badge in Badges)
            {
                badge.GetRefs(refs);
            }

            // Evals

            refs.location = EDataLocation.Project_Evals;
            foreach(Skill skill in Skills)
            {
                refs.AddText("Recap_Title_Skills", "Recap_Element_Name", skill.Name);
                refs.AddVariable_Set(skill.VariableName);
            }

            refs.location = EDataLocation.Project_Generation;
            foreach(PerformVar performVar in PerformVars)
            {
                refs.AddVariable_Get(performVar.VarName);
            }

            refs.AddText(string.Empty, "Recap_Element_Description", Description);
            refs.AddNotLocalizedText(Password, true);
            refs.AddMediaRef(Preview, 1f, "ProjectPage_ParamsPage_PlayerPreview");
            refs.AddMediaRef(PreviewDetail, 1f, "ProjectPage_ParamsPage_PlayerPreview");

            refs.location = EDataLocation.Project_ProjectScenery;
            foreach(ProjectScenery scenery in Sceneries)
            {
                scenery.GetRefs(refs);
            }

            // Scenario groups are walked only in recursive mode, and each group receives the total
            // scenario count.
            if(refs.Recursive)
            {
                int scenarioCount = GetScenarioCount();
                foreach(ScenarioGroup group in ScenarioGroups)
                {
                    group.GetRefs(refs, scenarioCount);
                }
            }

            // The scenario ID is reset to -1 after the groups, so references added later are not
            // tied to the last scenario walked.
            refs.scenarioID = -1;

            if(refs.searchSuggestions)
            {
                // Runs last, because its checks read what the whole walk recorded: character
                // presence, spoken texts, referenced media, used badges and sceneries, and
                // variables.
                SearchSuggestionsAfterRefCollection(refs);
            }

            return refs;
        }

        /// <summary>
        /// Each block of checks sets refs.location first, and clears any per-item field it sets
        /// (badgeID, projectScenery) once done, so the next suggestion is not tied to a stale item.
        /// </summary>
        private void SearchSuggestionsAfterRefCollection(RefsCollector refs)
        {
            refs.location = EDataLocation.Project_MainPage;
            if(refs.BlocksIgnoringConnectionWarnings > 0)
            {
                int blocksCount = refs.BlocksIgnoringConnectionWarnings;
                string boldCount = blocksCount.ToString().ToBold();
                refs.AddSuggestion(ESuggestionType.Suggestion, null, "BlocksIgnoringConnectionWarnings", boldCount);
            }

            refs.location = EDataLocation.Project_Casting;
            // Built from Characters only, so only non-player characters have names here; the
            // missing-avatar and unused-character suggestions both look up these names.
            Dictionary<string, string> characterNames = GetDisplayableCharacterNames();
            foreach(Character character in Characters)
            {
                if(character != null)
                {
                    if(character.HasMissingAvatar())
                    {
                        refs.AddSuggestion(ESuggestionType.Error, null, "Catalog_MissingAvatar", characterNames[character.ID.Value].Enquote());
                    }
                }
            }

            // A character counts as present if it is visible in a scenery, visible in a block, or
            // speaks as voice-over in a block. Each character of Characters missing from all three
            // gets an "UnusedCharacter" suggestion.
            HashSet<string> presentCharacters = new HashSet<string>();
            presentCharacters.UnionWith(refs.CharactersVisibleInSceneries.Keys);
            presentCharacters.UnionWith(refs.VisibleCharactersInBlocks.Keys);
            presentCharacters.UnionWith(refs.VoiceOverCharactersInBlocks.Keys);

            HashSet<string> unusedChars = new HashSet<string>();
            foreach(Character character in Characters)
            {
                if(!presentCharacters.Contains(character.ID.Value))
                {
                    unusedChars.Add(character.ID.Value);
                }
            }
            foreach(string unusedCharID in unusedChars)
            {
                refs.AddSuggestion(ESuggestionType.Suggestion, null, "UnusedCharacter", characterNames[unusedCharID].Enquote());
            }

            // Added only when the walk recorded at least one visible character and no block sets
            // an emotion level above zero.
            if(refs.UsedVisibleCharacters.Count > 0 && !HasAtLeastOneNonNeutralEmotion())
            {
                refs.AddSuggestion(ESuggestionType.Suggestion, null, "NoEmotion");
            }

            refs.location = EDataLocation.Project_Content;
            int missingSoundsCount = 0;
            // Only spoken texts are counted. Each is initialized against this project before its
            // sound file is checked, and a single warning gives the total.
            foreach(TextModelInfo textModelInfo in refs.Texts)
            {
                if(textModelInfo.Spoken)
                {
                    textModelInfo.Init(this);
                    if(!textModelInfo.HasVoiceSoundFile())
                    {
                        missingSoundsCount++;
                    }
                }
            }
            if(missingSoundsCount > 0)
            {
                refs.AddSuggestion(ESuggestionType.Warning, null, "MissingVoices", missingSoundsCount);
            }

            refs.location = EDataLocation.Project_Media;
            List<MediaElement> unusedMedias = MediaManager.Instance.GetAllMedias().FindAll(m => !refs.IsReferenced(m));
            // Up to 10 unreferenced media files give no suggestion; 11 or more give one that
            // carries the count.
            if(unusedMedias.Count > 10)
            {
                refs.AddSuggestion(ESuggestionType.Suggestion, null, "UnusedMedias", unusedMedias.Count);
            }

            refs.location = EDataLocation.Project_Badges;
            foreach(Badge badge in Badges)
            {
                if(!refs.UsedBadges.Contains(badge.ID.Value))
                {
                    refs.badgeID = badge.ID.Value;
                    refs.AddSuggestion(ESuggestionType.Suggestion, null, "UnusedBadge", badge.Name);
                    refs.badgeID = null;
                }
            }

            refs.location = EDataLocation.Project_ProjectScenery;
            // Sceneries found in the collector's scenery references are removed from the map;
            // every one left gets an "UnusedProjectScenery" suggestion.
            Dictionary<string, ProjectScenery> remainingProjectSceneries = Sceneries.ToDictionary(s => s.ID.Value);
            remainingProjectSceneries.RemoveRange(refs.SceneriesRefs.Keys);
            foreach(KeyValuePair<string, ProjectScenery> kvp in remainingProjectSceneries)
            {
                refs.projectScenery = kvp.Value;
                refs.AddSuggestion(ESuggestionType.Suggestion, null, "UnusedProjectScenery", kvp.Value.Name.Value.Enquote());
            }
            foreach(ProjectScenery scenery in Sceneries)
            {
                refs.projectScenery = scenery;
                // Check if an item is close to camera
                if(scenery.HasItemCloseToCamera())
                {
                    AddScenerySuggestions(refs, ESuggestionType.Warning, scenery, "Scene_ElementTooClose");
                }
            }
            refs.projectScenery = null;

            SearchUnusedVariables(refs);
        }

        /// <summary>
        /// Splits every non-default variable's references into assignments and reads. A variable
        /// assigned but never read gets an "UnusedVar" warning on each assignment, and one read but
        /// never assigned gets "UnassignedVar" on each read. For example, "score" set twice and
        /// never read gives two UnusedVar warnings.
        /// </summary>
        private void SearchUnusedVariables(RefsCollector refs)
        {
            Dictionary<string, List<DataRef>> assignedCategory = new Dictionary<string, List<DataRef>>();
            Dictionary<string, List<DataRef>> useCategory = new Dictionary<string, List<DataRef>>();
            foreach(KeyValuePair<string, List<DataRef>> kvp in refs.Variables)
            {
                string key = kvp.Key;
                if(!VariableUtils.IsDefaultVariable(key))
                {
                    foreach(DataRef dataRef in kvp.Value)
                    {
                        (dataRef.AssignedVar ? assignedCategory : useCategory).AddInList(key, dataRef);
                    }
                }
            }

            AddVarUsageSuggestions(refs, assignedCategory, useCategory, "UnusedVar");
            AddVarUsageSuggestions(refs, useCategory, assignedCategory, "UnassignedVar");
        }

        /// <summary>
        /// Lists one reference for each block, in every scenario and at any depth, whose
        /// SearchNotConnectedSuggestions flag is off.
        /// </summary>
        public List<DataRef> GetReferencesToBlocksIgnoringWarnings()
        {
            List<DataRef> references = new List<DataRef>();
            foreach(Scenario scenario in GetAllScenarios())
            {
                foreach(Block block in scenario.GetBlocksRecursively())
                {
                    if(!block.SearchNotConnectedSuggestions.Value)
                    {
                        references.Add(new DataRef(scenario, block, null));
                    }
                }
            }
            return references;
        }

        /// <summary>
        /// Keeps the variables of sourceCategory that are absent from otherCategory, then adds one
        /// warning per reference, with the variable name in bold.
        /// </summary>
        private static void AddVarUsageSuggestions(RefsCollector refs, Dictionary<string, List<DataRef>> sourceCategory, Dictionary<string, List<DataRef>> otherCategory, string suggestionKey)
        {
            Dictionary<string, List<DataRef>> otherVariables = new Dictionary<string, List<DataRef>>();
            foreach(KeyValuePair<string, List<DataRef>> kvp in sourceCategory)
            {
                if(!otherCategory.ContainsKey(kvp.Key))
                {
                    otherVariables.Add(kvp.Key, kvp.Value);
                }
            }

            foreach(KeyValuePair<string, List<DataRef>> kvp in otherVariables)
            {
                string varName = kvp.Key.ToBold();
                foreach(DataRef dataRef in kvp.Value)
                {
                    refs.AddSuggestionForRef(ESuggestionType.Warning, dataRef, suggestionKey, varName);
                }
            }
        }

        private static void AddScenerySuggestions(RefsCollector refs, ESuggestionType suggestionType, ProjectScenery scenery, string suggestionKey)
        {
            refs.AddSuggestion(suggestionType, null, suggestionKey, scenery.Name.Value);
        }

        /// <summary>
        /// Scans every block of every scenario and returns true on the first character emotion
        /// whose level is above zero.
        /// </summary>
        private bool HasAtLeastOneNonNeutralEmotion()
        {
            foreach(Block block in GetBlocksRecursively())
            {
                IEmotionBlock emotionBlock = block as IEmotionBlock;
                if(emotionBlock != null)
                {
                    foreach(CharacterEmotionInfo emotionInfo in emotionBlock.GetCharactersEmotions())
                    {
                        if(emotionInfo.Lvl > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// By default only the current context is checked, through GetCharacterForCurrentContext,
        /// which can create missing context settings as a side effect. With checkAllContexts, only
        /// settings that already exist are checked. Voice IDs that VoiceManager does not know are
        /// ignored.
        /// </summary>
        public bool HasAnyExpiredVoice(bool checkAllContexts = false)
        {
            foreach(Character character in GetAllCharacters())
            {
                if(checkAllContexts)
                {
                    foreach(ContextCharacter contextCharacter in character.ContextCharacters.Values)
                    {
                        Voice contextCharacterVoice = VoiceManager.GetVoice(contextCharacter.Voice.Value);
                        if(contextCharacterVoice != null && contextCharacterVoice.IsExpired)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    Voice characterVoice = VoiceManager.GetVoice(GetCharacterForCurrentContext(character).Voice.Value);
                    if(characterVoice != null && characterVoice.IsExpired)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Scenario
        /// <summary>
        /// An empty name falls back to the localized "Scenario" followed by the scenario's 1-based
        /// position across all groups. With two scenarios in the first group, the second scenario
        /// of the second group is "Scenario 4". A scenario in no group gives "-".
        /// </summary>
        public string GetScenarioName(Scenario scenario)
        {
            string scenarioName = scenario.Name.GetText(true).Value;
            if(!string.IsNullOrEmpty(scenarioName))
            {
                return scenarioName;
            }

            int scenarioCount = 0;
            foreach(ScenarioGroup group in ScenarioGroups)
            {
                foreach(Scenario s in group.Scenarios)
                {
                    if(s == scenario)
                    {
                        return Loc.Get("Scenario") + " " + (scenarioCount + 1);
                    }
                    scenarioCount++;
                }
            }

            return "-";
        }

        /// <summary>
        /// The group starts with one new scenario, which also raises NumberScenario; the group is
        /// not added to ScenarioGroups.
        /// </summary>
        public ScenarioGroup CreateScenarioGroup()
        {
            ScenarioGroup scenarioGroup = this.CreateProjectElement<ScenarioGroup>();
            Scenario scenario = CreateNewScenario();
            scenarioGroup.Scenarios.Add(scenario);

            return scenarioGroup;
        }
        #endregion

        #region Sceneries
        /// <summary>
        /// Catalog sceneries take priority over project sceneries with the same ID. With
        /// useDefault, a missing project scenery, or one that uses the catalog but has no catalog
        /// entry, becomes the catalog's "_DEFAULT_". Without it, the result can be null.
        /// </summary>
        public ISceneryConfig GetScenery(string sceneryID, bool useDefault = true)
        {
            ISceneryConfig scenery = CatalogManager.GetScenery(sceneryID);

            if(scenery == null)
            {
                scenery = Sceneries.Find(s => s.ID.Value == sceneryID);
                if(useDefault)
                {
                    if(scenery == null || (scenery.UseCatalog && scenery.GetCScenery() == null))
                    {
                        scenery = CatalogManager.GetScenery("_DEFAULT_");
                    }
                }
            }
            return scenery;
        }
        #endregion

        #region Catalog objects
        /// <summary>
        /// Only characters that scenes actually use are counted, so a character that appears in no
        /// scene adds no avatar.
        /// </summary>
        public HashSet<string> GetUsedCAvatarsIDs()
        {
            HashSet<string> ids = new HashSet<string>();
            foreach(Scene scene in GetAllScenes())
            {
                foreach(Character character in scene.GetUsedCharacters())
                {
                    ids.Add(character.AvatarID.Value);
                }
            }
            return ids;
        }

        public HashSet<CAvatar> GetUsedAvatars()
        {
            return GetAvatarsFromIds(GetUsedCAvatarsIDs());
        }

        /// <summary>
        /// IDs with no catalog avatar are dropped.
        /// </summary>
        public static HashSet<CAvatar> GetAvatarsFromIds(HashSet<string> ids)
        {
            HashSet<CAvatar> avatars = new HashSet<CAvatar>();
            foreach(string avatarID in ids)
            {
                CAvatar avatar = CatalogManager.GetAvatar(avatarID);
                if(avatar != null)
                {
                    avatars.Add(avatar);
                }
            }

            return avatars;
        }

        /// <summary>
        /// "_DEFAULT_" is always added, because GetScenery can fall back to it.
        /// </summary>
        private HashSet<string> GetAllScenesSceneriesIDs()
        {
            HashSet<string> ids = new HashSet<string>();
            ids.Add("_DEFAULT_");
            foreach(Scene scene in GetAllScenes())
            {
                ids.Add(scene.SceneryID.Value);
            }

            return ids;
        }

        /// <summary>
        /// An unknown ID adds null, so the set can hold one null. Project sceneries that do not use
        /// the catalog add nothing.
        /// </summary>
        public HashSet<CScenery> GetUsedCSceneries()
        {
            HashSet<string> ids = GetAllScenesSceneriesIDs();
            HashSet<CScenery> cSceneries = new HashSet<CScenery>();
            foreach(string sceneryID in ids)
            {
                ISceneryConfig scenery = GetScenery(sceneryID, false);
                if(scenery == null)
                {
                    cSceneries.Add(null);
                    continue;
                }

                if(scenery.UseCatalog)
                {
                    cSceneries.Add(scenery.GetCScenery());
                }
            }

            return cSceneries;
        }

        /// <summary>
        /// Same walk as GetUsedCSceneries, but it returns IDs: an unknown ID is kept as it is, and
        /// a catalog-backed scenery gives its CatalogID.
        /// </summary>
        public HashSet<string> GetUsedCSceneriesIDs()
        {
            HashSet<string> ids = GetAllScenesSceneriesIDs();
            HashSet<string> cSceneries = new HashSet<string>();
            foreach(string sceneryID in ids)
            {
                ISceneryConfig scenery = GetScenery(sceneryID, false);
                if(scenery == null)
                {
                    cSceneries.Add(sceneryID);
                    continue;
                }

                if(scenery.UseCatalog)
                {
                    cSceneries.Add(scenery.CatalogID);
                }
            }

            return cSceneries;
        }

        public HashSet<CPose> GetUsedAnimations()
        {
            HashSet<CPose> usedAnimations = new HashSet<CPose>();
            foreach(Scene scene in GetAllScenes())
            {
                usedAnimations.UnionWith(scene.GetUsedAnimations());
            }
            return usedAnimations;
        }
        #endregion

        #region Avatar
        /// <summary>
        /// Both overloads forward to the three-value form and discard the value they do not expose.
        /// </summary>
        public bool GetCharacterInfos(string charID, out EBaseModel baseModel)
        {
            EGender gender;
            return GetCharacterInfos(charID, out baseModel, out gender);
        }

        public bool GetCharacterInfos(string charID, out EGender gender)
        {
            EBaseModel baseModel;
            return GetCharacterInfos(charID, out baseModel, out gender);
        }

        /// <summary>
        /// The two failure cases return different fallbacks: an unknown character gives V2018 and
        /// Man, while a known character without a catalog avatar gives V2015 and Generic. Both
        /// return false.
        /// </summary>
        public bool GetCharacterInfos(string charID, out EBaseModel baseModel, out EGender gender)
        {
            Character character = GetCharacter(charID);
            if(character == null)
            {
                baseModel = EBaseModel.V2018;
                gender = EGender.Man;
                return false;
            }

            CAvatar cAvatar = character.GetCAvatar();
            if(cAvatar == null)
            {
                baseModel = EBaseModel.V2015;
                gender = EGender.Generic;
                return false;
            }

            baseModel = cAvatar.BaseModel;
            gender = cAvatar.Gender;
            return true;
        }
        #endregion Avatar

        public HashSet<string> GetUsedFonts()
        {
            HashSet<string> result = new HashSet<string>();
            foreach(Scene scene in GetAllScenes())
            {
                result.UnionWith(scene.GetUsedFonts());
            }
            return result;
        }

        /// <summary>
        /// With a null or empty contextID every context is scanned; otherwise only the matching
        /// one. Each entry is the character's voice language followed by "/" and the spoken text's
        /// reference; language "EN" and reference "r1" give "EN/r1". GetContextCharacter may create
        /// missing context settings along the way.
        /// </summary>
        public HashSet<string> GetUsedVoiceFiles(string contextID = null)
        {
            HashSet<string> usedVoices = new HashSet<string>();

            // Get texts from VO blocks and scene blocks' messages
            RefsCollector refs = GetTextsRefs(true);

            foreach(Context ctx in Contexts)
            {
                if(string.IsNullOrEmpty(contextID) || ctx.ID.Value == contextID)
                {
                    string contextId = ctx.ID.Value;
                    foreach(TextModelInfo info in refs.Texts)
                    {
                        if(info.Spoken)
                        {
                            Character character = GetCharacter(info.CharacterID);
                            if(character != null)
                            {
                                ContextCharacter contextCharacter = GetContextCharacter(character, contextId);
                                if(contextCharacter != null)
                                {
                                    string languageRootKey = contextCharacter.Language.Value + "/";
                                    string infoContent = info.TextModel.GetSpeech(contextId);
                                    SpokenText spokenText = VoiceManager.GetSpokenText(character, contextId, contextCharacter, infoContent);
                                    string reference = spokenText.Reference;
                                    if(!string.IsNullOrEmpty(reference))
                                    {
                                        usedVoices.Add(languageRootKey + reference);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return usedVoices;
        }

        /// <summary>
        /// Collects the keys of every text model found by a recursive text walk, through
        /// AddRangeIfNew.
        /// </summary>
        public List<string> GetUsedLanguages()
        {
            List<string> languages = new List<string>();

            RefsCollector refs = GetTextsRefs(true);
            foreach(TextModelInfo textInfo in refs.Texts)
            {
                languages.AddRangeIfNew(textInfo.TextModel.GetKeys());
            }

            return languages;
        }

        /// <summary>
        /// Looks up the upper-cased target's root key. When it is found, the context's main
        /// language becomes the root of that language's country code, and characters get the
        /// country code itself. When it is not, the main language becomes the root of "_OTHER_",
        /// and characters get the root key of the app language. Only the current context is
        /// changed, and every character, the player included, then gets a new random voice.
        /// </summary>
        public void ChangeLanguage(string targetLang)
        {
            LanguageInfo infos;
            VTSLanguages.AllLanguages.TryGetValue(VTSLanguages.GetRootKey(targetLang.ToUpper()), out infos);

            string cultureCode = "_OTHER_";
            string key = VTSLanguages.GetRootKey(Loc.GetAppLanguage().ToUpper());

            if(infos != null)
            {
                cultureCode = infos.CountryCode;
                key = infos.CountryCode;
            }

            Context.Value.MainLanguage.Value = VTSLanguages.GetRootKey(cultureCode);

            foreach(Character character in GetAllCharacters())
            {
                ContextCharacter contextCharacter = GetCharacterForCurrentContext(character);

                contextCharacter.Language.Value = key;

                SetRandomVoice(character, ContextID.Value, contextCharacter);
            }
        }

        /// <summary>
        /// Returns true at the first collected text whose value holds a CJK character; null or
        /// empty texts are skipped.
        /// </summary>
        public bool ContainsCJKText()
        {
            RefsCollector refs = GetTextsRefs(true);
            foreach (TextModelInfo textInfo in refs.Texts)
            {
                var text = textInfo.TextModel.GetText(false);
                if (text != null && !string.IsNullOrEmpty(text.Value) && StringUtils.ContainsCJKChar(text.Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares the integer scenario ID across every group, returning the first match or null.
        /// </summary>
        public Scenario GetScenario(int scenarioID)
        {
            foreach(ScenarioGroup group in ScenarioGroups)
            {
                foreach(Scenario scenario in group.Scenarios)
                {
                    if(scenario.ID.Value == scenarioID)
                    {
                        return scenario;
                    }
                }
            }
            return null;
        }

        public Skill GetSkill(string skillID)
        {
            return Skills.Find(skill => skill.ID.Value == skillID);
        }

        public bool HasOnlyOneScenario()
        {
            return ScenarioGroups.Count == 1 && ScenarioGroups[0].Scenarios.Count == 1;
        }

        public int GetScenarioCount()
        {
            return ScenarioGroups.Sum(group => group.Scenarios.Count);
        }

        /// <summary>
        /// Indexes directly, so it needs at least one group holding at least one scenario.
        /// </summary>
        public Scenario GetFirstScenario()
        {
            return ScenarioGroups[0].Scenarios[0];
        }

        /// <summary>
        /// Before CreateSubBinds, ScenarioGroups is still empty, so the vignette is read from the
        /// raw data through a fixed path into the first group's first scenario. Empty is returned
        /// when neither source has it.
        /// </summary>
        public string GetFirstScenarioVignette()
        {
            if(ScenarioGroups.Count > 0 && ScenarioGroups[0].Scenarios.Count > 0)
            {
                return ScenarioGroups[0].Scenarios[0].Vignette.Value;
            }

            if(ScenarioGroupsData.Count > 0)
            {
                List<object> paths = new List<object>{0, "Scenarios", 0, "o", "v"};
                StringData vignette = ScenarioGroupsData.SelectData(paths) as StringData;
                if(vignette != null)
                {
                    return vignette.Value;
                }
            }
            return string.Empty;
        }

        public List<Scenario> GetAllScenarios()
        {
            List<Scenario> result = new List<Scenario>();
            foreach(ScenarioGroup group in ScenarioGroups)
            {
                result.AddRange(group.Scenarios);
            }
            return result;
        }

        /// <summary>
        /// Treats all groups as one flat list. With groups of 2 and 3 scenarios, index 3 skips the
        /// first group (3 - 2 = 1) and returns the second group's scenario at 1. An index past the
        /// end returns null.
        /// </summary>
        public Scenario GetScenarioAtIndex(int index)
        {
            foreach(ScenarioGroup scenarioGroup in ScenarioGroups)
            {
                if(index - scenarioGroup.Scenarios.Count < 0)
                {
                    return scenarioGroup.Scenarios[index];
                }
                else
                {
                    index -= scenarioGroup.Scenarios.Count;
                }
            }
            return null;
        }

        public List<string> GetAllScenariosName()
        {
            List<string> scenariosName = new List<string>();
            foreach(ScenarioGroup group in ScenarioGroups)
            {
                foreach(Scenario scenario in group.Scenarios)
                {
                    scenariosName.Add(scenario.Name.GetText(true).Value);
                }
            }
            return scenariosName;
        }

        /// <summary>
        /// Collects the scene of every scene block of every scenario, in group and scenario order.
        /// </summary>
        public List<Scene> GetAllScenes()
        {
            List<Scene> result = new List<Scene>();
            foreach(ScenarioGroup group in ScenarioGroups)
            {
                foreach(Scenario scenario in group.Scenarios)
                {
                    foreach(SceneBlock sceneBlock in scenario.GetSceneBlocks())
                    {
                        result.Add(sceneBlock.Scene);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// All scenarios append into one list, so blocks keep group, then scenario, then graph
        /// order.
        /// </summary>
        public List<Block> GetBlocksRecursively()
        {
            List<Block> blocks = new List<Block>();
            foreach(ScenarioGroup group in ScenarioGroups)
            {
                foreach(Scenario scenario in group.Scenarios)
                {
                    scenario.Graph.GetBlocksRecursively(blocks);
                }
            }
            return blocks;
        }

        /// <summary>
        /// Filters the full recursive block list down to type T.
        /// </summary>
        public List<T> GetBlocksRecursively<T>() where T : Block
        {
            return GetBlocksRecursively().GetMatchingTypes<Block, T>();
        }

        public List<SYDENOR.VTS.Graphs.Graph> GetGraphsRecursively()
        {
            List<SYDENOR.VTS.Graphs.Graph> graphs = new List<SYDENOR.VTS.Graphs.Graph>();
            foreach(ScenarioGroup group in ScenarioGroups)
            {
                foreach(Scenario scenario in group.Scenarios)
                {
                    scenario.Graph.GetGraphsRecursively(graphs);
                }
            }
            return graphs;
        }

        #region Badges

        public Badge GetBadge(string id)
        {
            return Badges.Find(b => b.ID.Value == id);
        }

        /// <summary>
        /// The position is 1-based, so the first badge gives 1.
        /// </summary>
        public int GetBadgeIndex(Badge badge)
        {
            return Badges.IndexOf(badge) + 1;
        }
        #endregion

        #region Menu
        /// <summary>
        /// Returns white at 0.86 alpha when the caller asks for a darker default, or when no menu
        /// background is set and the player background's luminance is above 0.95; otherwise plain
        /// white.
        /// </summary>
        public Color GetMenuBackgroundColorMultiplier(bool defaultIsDarker)
        {
            Color playerBackgroundColor = VTSStyles.GetPlayerColor("background");

            if(defaultIsDarker || (!MenuBackground.HasValue && playerBackgroundColor.GetLuminance() > 0.95f))
            {
                return Color.white.SetAlpha(0.86f);
            }
            else
            {
                return Color.white;
            }
        }
        #endregion

        #region Utils

        /// <summary>
        /// Keyed by character ID and covering Characters only, not the player. Index-based names
        /// follow list order, so removing a character renumbers the unnamed ones after it.
        /// </summary>
        public Dictionary<string, string> GetDisplayableCharacterNames()
        {
            Dictionary<string, string> characterNames = new Dictionary<string, string>();
            for(int i = 0; i < Characters.Count; i++)
            {
                Character character = Characters[i];
                characterNames[character.ID.Value] = GetCharacterName(character, i);
            }
            return characterNames;
        }

        /// <summary>
        /// The player passes -1 as its index, which the other overload never uses, because the
        /// player falls back to "Learner".
        /// </summary>
        public string GetCharacterName(Character character)
        {
            return GetCharacterName(character, character.IsPlayer ? -1 : Characters.IndexOf(character));
        }

        /// <summary>
        /// Unnamed characters are numbered from index + 1, so index 0 becomes "Character 1".
        /// </summary>
        public string GetCharacterName(Character character, int index)
        {
            if(character.Name.IsNullOrEmpty)
            {
                if(!character.IsPlayer)
                {
                    return Loc.Get("Character") + " " + (index + 1).ToString();
                }
                else
                {
                    return Loc.Get("Learner");
                }
            }

            return character.Name.Value;
        }

        /// <summary>
        /// The project name is formatted through StringUtils.FormatFileName with "_" as the
        /// replacement argument.
        /// </summary>
        public string GetFormatFileNameProject()
        {
            return StringUtils.FormatFileName(Name.Value, "_", true);
        }

        /// <summary>
        /// Multiplies four factors: the media's own volume (1 without media), the given volume, the
        /// project's ambient or one-shot volume, and the matching user option. For example, no
        /// media, 0.5, 0.8 and 1 give 0.4.
        /// </summary>
        public float GetSoundVolume(MediaElement soundMedia, float specificVolume, bool isAmbient)
        {
            float mediaVolume = soundMedia != null ? soundMedia.AudioVolume.Value : 1f;
            float globalProjectVolume = isAmbient ? GlobalAmbientSoundsVolume.Value : GlobalOneShotSoundsVolume.Value;
            float userVolume = isAmbient
                                 ? VTSPlayer.Instance.UserOptions.AmbientVolume.Value
                                 : VTSPlayer.Instance.UserOptions.EffectsVolume.Value;

            return mediaVolume * specificVolume * globalProjectVolume * userVolume;
        }

        /// <summary>
        /// Videos use the user's effects volume, not a separate video option.
        /// </summary>
        public float GetVideoVolume(float specificVolume)
        {
            float effectsVolume = VTSPlayer.Instance.UserOptions.EffectsVolume.Value;
            return (specificVolume * GlobalVideosVolume.Value * effectsVolume);
        }

        /// <summary>
        /// A null character uses DEFAULT_AUDIO_VOLUME, so with the project voice volume at 0.8 and
        /// user volume at 1 the result is 0.8 × 0.8 × 1 = 0.64.
        /// </summary>
        public float GetVoiceVolume(ContextCharacter character)
        {
            float charVolume = character != null ? character.VoiceVolume.Value : DEFAULT_AUDIO_VOLUME;
            float userVolume = VTSPlayer.Instance.UserOptions.VoicesVolume.Value;
            return charVolume * GlobalVoicesVolume.Value * userVolume;
        }
        
        /// <summary>
        /// The menu sound follows the user's ambient volume and ignores GlobalAmbientSoundsVolume.
        /// </summary>
        public float GetMenuSoundVolume()
        {
            float userVolume = VTSPlayer.Instance.UserOptions.AmbientVolume.Value;
            return MenuSoundVolume.Value * userVolume;
		}
        #endregion
    }
}
