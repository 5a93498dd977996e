using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.PL.SP.Subtitles;
using SYDENOR.VTS.PL.SP.Inventory;
using SYDENOR.VTS.PL.SP.Score;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using SYDENOR.VTS.Graphs;
using System;
using SYDENOR.VTS.SceneMedia;
using System.Linq;
using SYDENOR.VTS.PL.SP.TimeOver;
using SYDENOR.VTS.PL.SP.Scorm;
using SYDENOR.VTS.Catalog;
using System.IO;
using TMPro;
using SYDENOR.VTS.Medias;
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.Sceneries;
using SYDENOR.Navigation3D;
using UnityEngine.XR.Management;
using Object = UnityEngine.Object;
using System.Runtime.InteropServices;

namespace SYDENOR.VTS.PL.SP
{
	/// <summary>
	/// Gestion du jeu
	/// </summary>
	public class ScenarioMain : Singleton<ScenarioMain>
	{
		public delegate void UIElementPop(ScenarioMain send, GameObject uiElement);

		public event UIElementPop UIElementPopEvent;

		public virtual void OnPopUIElement(GameObject uiElement)
		{
			UIElementPopEvent?.Invoke(this, uiElement);
		}

		public delegate void ScenarioEvent(ScenarioMain sender);

		public event ScenarioEvent BeforeSwitchLevel;

		protected virtual void OnBeforeSwitchLevel(EventArgs e)
		{
			BeforeSwitchLevel?.Invoke(this);
		}

		public event ScenarioEvent AfterSwitchLevel;

		protected virtual void OnAfterSwitchLevel(EventArgs e)
		{
			AfterSwitchLevel?.Invoke(this);
		}


		public event ScenarioEvent StartLevelLoad = (a) => { };
		public event ScenarioEvent EndLevelLoad = (a) => { };

		public const string SCENE_NAME = "ScenarioScene";

		private const string NEVERSLEEP_INGAME = "InGame";
		public const int TRIAL_TIME_LIMIT_MINUTES = 5;

		[SerializeField]
		private Canvas _topCanvas;
		[SerializeField]
		private AspectRatioFitter _aspectRatioFitter;
		[SerializeField]
		GameObject _watermarkImage;
		[SerializeField]
		GameObject _watermarkPanel;
		[SerializeField]
		TMP_Text _watermarkLabel;
		[SerializeField]
		RectTransform _behindBlocksUI;
		[SerializeField]
		RectTransform _blocksUI;
		[SerializeField]
		RectTransform _overBlocksUI;
		[SerializeField]
		CanvasGroup _inputBlocker;
		private Transform _input360VRBlocker;
		[SerializeField]
		Camera _camera;
		VRCamera _cameraSystem;
		[SerializeField]
		Transform _mainMenuContainer;
		[SerializeField]
		GameObject _scenarioTopRightLayout;



		int _topRightLayoutOriginIndex;
		public Action onEditorContainerChanged;
		[SerializeField]
		GameObject _screenTopRightLayout;
		[SerializeField]
		GameObject _display360;

		Vector2 _360RotationSpeed = Vector2.one;

		AudioSource _voiceOverAudioSource;
		bool _stopTalk;
		bool _waitingTalkEnd;
		SYDENOR.VTS.PLM.VTSPlayerMulti _playerMulti;
		VTSPlayer _vtsPlayer;
		Dictionary<string, string> _skillVariables;
		bool _previousIs360;
		Vector3 _previous360Angles;
		VRUISystem _vrUISystem;
		float _lastCommitTime;
		private const float PERIODIC_COMMIT_DELAY_IN_SECONDS = 120f;
		VTSEngine _vtsEngine;
		ScormWrapper _scormWrapper;
		bool _trial;
		Dictionary<string, ISavableBlock> _savableBlocks;
		bool _isFirstScene = true;

		public bool Paused { get; private set; }

		public Canvas TopCanvas { get { return _topCanvas; } }
		public AspectRatioFitter RatioFitter { get { return _aspectRatioFitter; } }
		public RectTransform BehindBlocksUI { get { return _behindBlocksUI; } }
		public Camera Camera { get { return _camera; } }
		public Transform PlayerTransform
		{
			get
			{
				if (_cameraSystem != null)
				{
					if (AppInfos.OpenXR)
						return _cameraSystem.CameraOffset;
					else
						return _cameraSystem.transform;
				}
				else
					return _camera.transform;

			}
		}
		public IInGamePlayerMenu InGameMenu { get; private set; }
		public UIVRMenu VRMenu { get; private set; }
		public UIPlayerProgressBar PlayerProgressBar { get; private set; }
		public GameObject TopRightLayout { get { return _scenarioTopRightLayout; } }
		public GameObject EditorToolsContainer { get; private set; }

		public float DisplayedTime { get; private set; } // time count from 0 (DisplayedTime = 0f;)
		bool _hasValidTimeLimit;
		bool _hasTriggeredOutOfTime;
		public event Action OnOutOfTime = () => { };

		public GraphManager GraphManager { get; private set; }
		public float StartGraphDelay { get; set; }
		public LaunchInfo LaunchInfo { get; private set; }
		public bool VR { get; private set; }
		public bool ActualVR { get; private set; }
		public bool SceneryInstanciated { get; private set; }
		public GameData CurrentGame { get; private set; }
		public string CurrentLog { get; set; }
		public float ElapsedTimeInScenario { get; private set; }
		public Project Project { get; private set; }
		public Scenario Scenario { get; private set; }
		public SceneryHandler CurrentSceneryHandler { get; set; }
		public SceneryHandler PreviousSceneryHandler { get; set; }
		public VariablesManager VariablesManager { get; private set; }
		public ExpressionParser ExpressionParser { get; private set; }
		public float StartTime { get; private set; }
		public VRUISystem VRUISystem { get { return _vrUISystem; } }
		public bool IsConnectedToLMS { get; private set; }
		public bool IsConnectedToPerform { get; private set; }
		public List<object> SkillNames { get; set; }

		private void Start()
		{
			AtLeastOneScenarioPlayed = true;
			if (!VTSInfos.Editor)
			{
				_playerMulti = PersistentSingleton<SYDENOR.VTS.PLM.VTSPlayerMulti>.Instance;
				var playerCommandHandler = PersistentSingleton<SYDENOR.VTS.PLM.PlayerCommandHandler>.Instance;
				playerCommandHandler.OnAnyChange += ReceivedCommand;
			}

			_vtsEngine = PersistentSingleton<VTSEngine>.Instance;
			if (PersistentSingleton<ScormWrapper>.Exists)
				_scormWrapper = PersistentSingleton<ScormWrapper>.Instance;

			Scenario = _vtsEngine.Scenario;
			Project = Scenario.Project;

			if (Utils.CompareVersion(Project.VtsVersion.Value, "5.3.0") < 0)
				VTSEngine.SoundTargetExtension = ".ogg";
			else
				VTSEngine.SoundTargetExtension = ".mp3";

			_vtsPlayer = PersistentSingleton<VTSPlayer>.Instance;
			LaunchInfo = _vtsPlayer.LaunchInfo;
			ForceExitExperienceAtScenarioEnd = Project.ExitExperienceOnScenarioEnd.Value;
			AllowSkip = Project.AllowSkip.Value;
			ShowProgressBar = Project.ShowProgressBar.Value;
			Utils.DisableSleepTimeout(NEVERSLEEP_INGAME);

			VR = Project.VRCompatible.Value;
			ActualVR = VR && !LaunchInfo.Preview && VRUtils.IsValidVRPlatform;

			if (LaunchInfo.PreviewRecord)
				StartGraphDelay = 1f;
			else
				StartGraphDelay = 0f;

			AllowSubtitles = new ObservableBool(Project.AllowSubtitles.Value);
			ConversationHistory = new List<ConversationReply>();

			VisibleInventoryElements = new HashSet<string>();
			foreach (InventoryGroup inventoryGroup in Scenario.InventoryGroups)
			{
				foreach (InventoryElement element in inventoryGroup.Elements)
				{
					if (element.VisibleAtStart.Value)
						VisibleInventoryElements.Add(element.ID.Value);
				}
			}

			SetEditorContainer(null);

			AppInfos.InputSystem = EInput.Mouse;
			if (VR)
			{
				EventSystem.current.GetComponent<StandaloneInputModule>().enabled = false;
				_vrUISystem = SYDENOR.VRUISystem.Instantiate();

				if ((AppInfos.OpenXR && VTSInfos.PlayerMulti) || (LaunchInfo.Preview && AppInfos.Device == EDevice.VRHeadset))
				{
					AppInfos.InputSystem = EInput.Controller;
					Destroy(EventSystem.current.gameObject);
					Prefabs.Instantiate("XR Interaction Manager");
					ManualXRControl.AddTrackedDeviceGraphicRaycaster(_vrUISystem.CanvasTransform.gameObject);
				}
				else
				{
					AppInfos.InputSystem = EInput.Gaze;
					EventSystem.current.GetOrAddComponent<GazeInputModule>().ActualVR = ActualVR;
				}

				if (AppInfos.OpenXR)
				{
					_cameraSystem = Prefabs.Instantiate<OVRCamera>("ScenarioCamera_OVR");
					(_cameraSystem as OVRCamera).TrackPosition(Project.AllowPositionTracking.Value);
					_cameraSystem.Stereoscopie = false;
				}
				else
				{
					_cameraSystem = Prefabs.Instantiate<VRCamera>("ScenarioCamera_VR");
				}

				_camera = _cameraSystem.LeftEye.camera;
				_vrUISystem.ActiveFollowCamera(_camera.transform);
				_vrUISystem.CanvasTransform.AddChildNormalized(transform);
				transform.localEulerAngles = Vector3.zero;
				transform.FitParentRect();
			}
			else
			{
				_camera = Prefabs.Instantiate("ScenarioCamera_Normal").GetComponent<Camera>();
			}

			if (ExecOptions.IsEnumSetTo(EExec_Control.Gaze, false))
				AppInfos.InputSystem = EInput.Gaze;
			else if (ExecOptions.IsEnumSetTo(EExec_Control.Controller, false))
				AppInfos.InputSystem = EInput.Controller;

			ProjectInfo = _vtsEngine.ProjectInfo;
			IsConnectedToPerform = (ProjectInfo != null && ProjectInfo.IsPerformData) || VTSEngine.IsPerformOnlineMode;

			_topRightLayoutOriginIndex = _scenarioTopRightLayout.transform.GetSiblingIndex();

			if (VR)
			{
				VRMenu = UIVRMenu.Instantiate();
				InGameMenu = VRMenu;
				Transform menuTransform = InGameMenu.GameObject.transform;
				if (AppInfos.OpenXR)
					_vrUISystem.transform.AddChildNormalized(menuTransform);
				else
					_vrUISystem.CanvasTransform.AddChildNormalized(menuTransform);
				menuTransform.FitParentRect();
			}
			else
			{
				InGameMenu = Prefabs.Instantiate<UIInGamePlayerMenu>();
				(InGameMenu as UIInGamePlayerMenu).Init();
				if (AppInfos.WebGL)
					Prefabs.Instantiate<WebGLCallsWrapper>().PauseAction = InGameMenu.SwitchState;
				_mainMenuContainer.Fit(InGameMenu.GameObject);
			}

			CurrentSceneryHandler = new SceneryHandler();
			PreviousSceneryHandler = null;

			VariablesManager = new VariablesManager();
			ExpressionParser = new ExpressionParser(UnsafeGetVariableValue);

			_vtsPlayer.LastGameSaved = false;
			_vtsPlayer.ReportFileName = string.Format(DateTime.Now.ToString("{0}_{1}_yyyyMMdd_HHmm"), TextModelExtensions.GetText(Scenario.Name, true).Value, Project.Name.Value);

			if (LaunchInfo.Device == EDevice.Smartphone || LaunchInfo.Device == EDevice.Tablet)
			{
				if (!Project.ForceMobileRatio.Value && !LaunchInfo.Preview)
				{
					float screenRatio = (float)Screen.width / Screen.height;
					if (VR)
					{
						_aspectRatioFitter.enabled = false;
					}
					else if (screenRatio < 16f / 9f)
					{
						_aspectRatioFitter.enabled = false;
						_aspectRatioFitter.GetComponent<RectTransform>().FitParentRect();
					}
				}
			}

			_trial = false;
			InitWatermark();
			DisplayLoadingSpinner(false);

			GraphManager = new GameObject("ScenarioGraph").AddComponent<GraphManager>();
			GraphManager.Init(Scenario.Graph);
			InitSavableBlocksList();

			CurrentGame = new GameData(Scenario);
			CurrentGame.Create((AbstractData)null);

			if (VTSEngine.IsPerformOnlineMode && PersistentSingleton<VTSPlayer>.Instance.PerformOnlineData != null)
			{
				DictionaryData performData = PersistentSingleton<VTSPlayer>.Instance.PerformOnlineData;
				CurrentGame.OrgId.Value = (int)performData["oid"].GetValueAsObject();
				CurrentGame.SessionId.Value = (int)performData["sid"].GetValueAsObject();
				CurrentGame.VTSPerformID.Value = (string)performData["vpid"].GetValueAsObject();
				CurrentGame.Version.Value = (string)performData["editv"].GetValueAsObject();
				CurrentGame.Platform.Value = "web";
				string[] idParts = CurrentGame.VTSPerformID.Value.Split('-');
				CurrentGame.WebContextID.Value = int.Parse(idParts[1]);
			}

			CurrentGame.GenerationDate.Value = Project.GenerationDate.Value;
			CurrentGame.Version.Value = Project.VtsVersion.Value;
			CurrentGame.IsFirstCommit.Value = IsConnectedToPerform;
			CurrentGame.UpdateData(ProjectInfo);

			if (ShowProgressBar)
			{
				PlayerProgressBar = Prefabs.Instantiate<UIPlayerProgressBar>();
				Transform progressBarTransform = PlayerProgressBar.gameObject.transform;
				_mainMenuContainer.AddChildNormalized(progressBarTransform);
				progressBarTransform.FitParentRect();
				PlayerProgressBar.Init(CurrentGame);
			}

			_voiceOverAudioSource = gameObject.GetOrAddComponent<AudioSource>();

			ElapsedTimeInScenario = 0f;
			DisplayedTime = 0f;
			_startDate = DateTime.Now;
			_hasValidTimeLimit = Scenario.HasValidTimeLimit();

			UIScenarioTime.Create(Scenario);
			UIScenarioScore.Create(Project, Scenario);

			InitScormEntries();

			StartTime = Time.time;
			StartCoroutine(StartScenario_Coroutine());
		}

		private void ReceivedCommand()
		{
			if (VTSInfos.Editor)
				return;

			UIDialog.Show("Command_LeavingExperience_Warning").HideCancelButton().SetYesNoCancel((EDialogResult choice) =>
			{
				if (choice == EDialogResult.Yes)
					ForceEndScenario();
				else if (choice == EDialogResult.No)
					PersistentSingleton<SYDENOR.VTS.PLM.PlayerCommandHandler>.Instance.ClearAllCommand();
			});
		}

		private void InitWatermark()
		{
			string watermarkText = GetLicenseWatermarkText();
			bool hasCustomWatermark = false;

			if (Project.UseCustomWatermark.Value)
			{
				string customText = TextModelExtensions.GetText(Project.CustomWatermarkText, true).Value;
				if (!string.IsNullOrWhiteSpace(customText))
				{
					if (!string.IsNullOrWhiteSpace(watermarkText))
						watermarkText += "\n\n";
					watermarkText += customText;
					hasCustomWatermark = true;
				}
			}

			_watermarkPanel.SetActive(!string.IsNullOrWhiteSpace(watermarkText));
			_watermarkLabel.text = watermarkText;

			bool showWatermarkImage = _trial || Project.Draft.Value || VTSEngine.ReviewerMode || hasCustomWatermark;
			_watermarkImage.gameObject.SetActive(showWatermarkImage);
		}

		private string GetLicenseWatermarkText()
		{
			if (Project.Watermark.HasValue)
				return Project.Watermark.Value;

			if (_trial || Project.Draft.Value)
			{
				if (LaunchInfo.PreviewRecord)
					return Loc.Get("Watermark_Trial_Recorder");
				return Loc.Get("Watermark_Trial");
			}

			if (VTSEngine.ReviewerMode)
				return Loc.Get("Watermark_Reviewer");

			return string.Empty;
		}

		private void InitSavableBlocksList()
		{
			if (Project.EnableGameSaves.Value)
			{
				_savableBlocks = new Dictionary<string, ISavableBlock>();
				foreach (PlayerBlock block in GraphManager.Graph.AllPlayerBlocks)
				{
					if (block is ISavableBlock savableBlock)
					{
						string blockID = block.Block.GetFullStringID();
						_savableBlocks.Add(blockID, savableBlock);
					}
				}
			}
		}

		public void MoveTopRightPanelToFront(int horizontalOffset)
		{
			MoveTopRightPanels(horizontalOffset, true);
		}

		public void MoveTopRightPanelBack()
		{
			MoveTopRightPanels(0, false);
		}

		private void MoveTopRightPanels(int horizontalOffset, bool front)
		{
			RectTransform layout = TopRightLayout.GetComponent<RectTransform>();
			if (front)
				layout.SetAsLastSibling();
			else
				layout.SetSiblingIndex(_topRightLayoutOriginIndex);

			Vector2 position = layout.anchoredPosition;
			position.x = -horizontalOffset;
			layout.anchoredPosition = position;
		}

		private void SetEditorContainer(GameObject container = null)
		{
			if (!VTSInfos.Editor)
				return;

			if (!LaunchInfo.Preview || PersistentSingleton<VTSPlayer>.Instance.IsComputerPreview)
			{
				if (container != null)
				{
					EditorToolsContainer = container;
					onEditorContainerChanged?.Invoke();
					return;
				}
			}

			if (VR)
			{
				EditorToolsContainer = Instantiate(TopRightLayout);
				transform.parent.AddChildNormalized(EditorToolsContainer);
				Anchor.SetTopRight(EditorToolsContainer.transform, true, true);
				EditorToolsContainer.transform.position = TopRightLayout.transform.position;
			}
			else if (!LaunchInfo.PreviewRecord && LaunchInfo.Preview && Project.PreviewDevice.Value != EPreviewDevice.Computer)
			{
				EditorToolsContainer = _screenTopRightLayout;
			}
			else
			{
				EditorToolsContainer = TopRightLayout;
			}

			onEditorContainerChanged?.Invoke();
		}

		private IEnumerator PeriodicCommitToPerformOrLMS()
		{
			while (true)
			{
				if (Time.time - _lastCommitTime > PERIODIC_COMMIT_DELAY_IN_SECONDS && EnablePeriodicCommit)
					CommitGameData();

				yield return new WaitForSeconds(1f);
			}
		}

		public void CommitGameData()
		{
			_lastCommitTime = Time.time;
			if (IsConnectedToPerform)
				CommitGameDataToPerform();
			else if (IsConnectedToLMS)
				SetScormData(true, false);
		}

		private void InitScormEntries()
		{
			if (!ScormWrapper.IsInitialized())
				return;

			foreach (SkillEvaluationInfo skillEval in Scenario.SkillEvals)
			{
				if (skillEval.Used.Value)
				{
					float minScore = float.MaxValue;
					foreach (SkillEvaluationRule rule in skillEval.Rules)
					{
						if (rule.Min.Value < minScore)
							minScore = rule.Min.Value;
					}
					if (minScore == float.MaxValue)
						minScore = 0f;

					float maxScore = float.MinValue;
					foreach (SkillEvaluationRule rule in skillEval.Rules)
					{
						if (rule.Max.Value > maxScore)
							maxScore = rule.Max.Value;
					}
					if (maxScore == float.MinValue)
						maxScore = 100f;

					_scormWrapper.GetOrCreateObjective(skillEval.GetName(), 0f, 0f, minScore, maxScore).SkillID = skillEval.SkillID.Value;
				}
			}
		}

		private IEnumerator StartScenario_Coroutine()
		{
			AppStats.Log("StartScenario");

			if (ActualVR && !AppInfos.OpenXR && UnityEngine.XR.XRSettings.loadedDeviceName != "cardboard")
			{
				Application.targetFrameRate = 72;
				UnityEngine.XR.XRSettings.LoadDeviceByName("cardboard");
				yield return null;
				ManualXRControl.StartXR();
			}

			Singleton<LipsyncManager>.CreateIfDoNotExist();
			if (!VTSInfos.Editor)
				yield return StartCoroutine(Singleton<LipsyncManager>.Instance.LoadAllLipsyncForScenario(Scenario));

			yield return new WaitForSeconds(0.2f);

			ShowScoreNotification = Project.GamificationEffects.Value;
			_vtsPlayer.StartedScenarioEvent(Scenario);
			_vtsPlayer.SetBadgeVariables(VariablesManager);
			_vtsPlayer.SetMediaVariables(VariablesManager);

			foreach (VTSVarDefinition variable in _vtsEngine.DefaultVariables)
			{
				if (variable.UpdateFrequency != EVarUpdateFrequency.Never)
					variable.SetValue(VariablesManager);
				if (variable.UpdateFrequency == EVarUpdateFrequency.AtScoreChange)
					_scoreVariables.Add(variable);
			}

			foreach (Skill skill in Project.Skills)
			{
				if (IsSkillVariableUsed(skill))
				{
					if (_skillVariables == null)
						_skillVariables = new Dictionary<string, string>();

					string variableName = skill.VariableName.Value;
					if (!_skillVariables.ContainsKey(variableName))
						_skillVariables[variableName] = skill.ID.Value;
				}
			}

			SharedProjectPersistentData sharedData = PersistentSingleton<VTSPlayer>.Instance.SharedProjectData;
			if (sharedData != null)
			{
				foreach (KeyValuePair<string, object> savedVariable in sharedData.Variables)
					CurrentGame.AddSavedVariable(savedVariable.Key, savedVariable.Value);
			}

			UpdateScoreVariables();

			var usedTypes = new HashSet<string>();
			foreach (PlayerBlock block in GraphManager.Graph.AllPlayerBlocks)
			{
				if (usedTypes.Add(block.Block.Type))
				{
					try
					{
						block.OnGlobalScenarioStart(); // Static. Only once per type.
					}
					catch (Exception e)
					{
						Debug.Log(e);
					}
				}
			}

			foreach (PlayerBlock block in GraphManager.Graph.AllPlayerBlocks)
			{
				try
				{
					block.OnScenarioStart();
				}
				catch (Exception e)
				{
					Debug.Log(e);
				}
			}

			if (LaunchInfo.UseVariableInitializations)
			{
				foreach (VarSetter setter in Scenario.VariableInitializations)
				{
					object value = ParseExpression(null, setter.Expression);
					if (!setter.ExecMode.Value)
						AssignVariable(null, setter.VariableName, value);
				}
			}

			bool useSaveGameStateInEditor = ExecOptions.IsSet(EExecOption.UseSaveGameStateInEditor, false);
			if ((!VTSInfos.Editor || useSaveGameStateInEditor) && Project.EnableGameSaves.Value && LaunchInfo.SavedGame != null)
				LoadSavedGame();
			else if (LaunchInfo.Preview)
				GraphManager.BeginPlay(LaunchInfo.Block, 0);
			else
				GraphManager.BeginPlay(null, 0);

			IsConnectedToLMS = _scormWrapper != null && _scormWrapper.IsInit;
			if (IsConnectedToPerform || IsConnectedToLMS)
			{
				CommitGameData();
				StartCoroutine(PeriodicCommitToPerformOrLMS());
			}

			VTSPlayer.UpdateSoundVolume();

			if (ActualVR && !ManualXRControl.IsVRActif)
				yield return ManualXRControl.StartXR();
		}

		private void Update()
		{
			if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
			{
				if (ActualVR)
				{
					PauseGame(false);
					ExitScenarioScene(false);
				}
				else if (Project.OpenMenuWithEscape.Value && UIPopup.NoPopup)
				{
					InGameMenu.SwitchState();
				}
			}

			if (_hasTriggeredOutOfTime)
				return;

			if (PersistentSingleton<TransitionManager>.Instance.Status != ETransitionStatus.Clear)
				return;

			if (SpaceSkip())
				StopTalkAll();

			DisplayedTime += Time.deltaTime;

			if (_trial || Project.Draft.Value)
			{
				if (LaunchInfo.UseTrialTimeLimit)
				{
					int trialTimeLimit = ExecOptions.IsSet(EExecOption.ShortTrialPreviewTimeLimit, false) ? 5 : TRIAL_TIME_LIMIT_MINUTES * 60;
					if (DisplayedTime > trialTimeLimit)
						ShowTrialCallToAction();
				}
			}

			if (_hasValidTimeLimit && DisplayedTime > Scenario.TimeLimit.Value)
				OutOfTime();

			int previousSecond = (int)ElapsedTimeInScenario;
			if (!Paused)
				ElapsedTimeInScenario += Time.deltaTime;
			bool newSecond = (int)ElapsedTimeInScenario > previousSecond;

			foreach (VTSVarDefinition variable in _vtsEngine.DefaultVariables)
			{
				if (variable.UpdateFrequency == EVarUpdateFrequency.EachFrame || (newSecond && variable.UpdateFrequency == EVarUpdateFrequency.EachSecond))
					variable.SetValue(VariablesManager);
			}

			if (CurrentSceneryHandler.Scenery != null && CurrentSceneryHandler.Camera != null && CurrentSceneryHandler.Scenery.Config.Type.Value != ESceneryType.Scenery2D)
				_previous360Angles = CurrentSceneryHandler.Camera.transform.eulerAngles;

			if (ActualVR && !ManualXRControl.IsVRActif)
				ManualXRControl.Update();
		}

		private void OutOfTime()
		{
			if (!_hasTriggeredOutOfTime)
			{
				_hasTriggeredOutOfTime = true;
				OnOutOfTime();
				Prefabs.Instantiate<UITimeOver>().Init(!LaunchInfo.PreviewRecord);
			}
		}

		private void ShowTrialCallToAction()
		{
			if (!_hasTriggeredOutOfTime)
			{
				_hasTriggeredOutOfTime = true;
				PauseGame(true);
				_watermarkImage.gameObject.SetActive(false);
				UIDialog.Show("Trial_CutExperiencePopup").SetOk(() =>
				{
					_watermarkImage.gameObject.SetActive(true);
					EndScenarioWithDelay();
				});
			}
		}

		public UnityEngine.Coroutine CharacterTalk(string speakerID, TextModel reply, string targetID, TalkEndDelay endDelay = null)
		{
			return StartCoroutine(CharacterTalkCoroutine(speakerID, reply, targetID, endDelay));
		}
		DateTime _startDate;

		public SYDENOR.VTS.PL.SP.Subtitles.UISubtitle Subtitle { get; private set; }
		public ObservableBool AllowSubtitles { get; private set; }

		public List<ConversationReply> ConversationHistory { get; private set; }

		private IEnumerator CharacterTalkCoroutine(string speakerID, TextModel textModel, string targetID, TalkEndDelay endDelay)
		{
			string reply = ReplaceTextVariables(TextModelExtensions.GetText(textModel, true).Value, true); // format the text (for variables and skill)

			if (string.IsNullOrEmpty(reply) || string.IsNullOrEmpty(speakerID))
			{
				if (endDelay != null)
					endDelay.passed = true;

				yield break;
			}

			bool isPlayer = speakerID == "_Player_";
			VTSAvatar avatar = null;
			VTSAvatar targetAvatar = GetAvatarByCharacterID(targetID);
			Character character = null;
			if (isPlayer)
			{
				character = Project.PlayerCharacter;
			}
			else
			{
				avatar = GetAvatarByCharacterID(speakerID);
				if (avatar == null)
					character = Project.GetCharacter(speakerID);
			}

			if (avatar == null && character == null)
			{
				if (endDelay != null)
					endDelay.passed = true;

				yield break;
			}
			ConversationHistory.Add(new ConversationReply(speakerID, reply, _vtsEngine.Scene));

			DestroySubtitle();

			var characterSpeaker = Project.GetCharacter(speakerID);
			Subtitle = SYDENOR.VTS.PL.SP.Subtitles.UISubtitle.Create(characterSpeaker, reply);
			if (!VR)
				Subtitle.transform.SetParent(_overBlocksUI, false);

			string talkSpeech = TextModelExtensions.GetSpeech(textModel);

			if (character != null)
			{
				if (isPlayer)
					SetLooking(null, targetAvatar);
				else
					SetLookingAround();

				yield return VoiceOverTalk(character, talkSpeech, endDelay);
			}
			else if (avatar != null)
			{
				yield return AvatarTalk(avatar, talkSpeech, targetAvatar, endDelay);
			}

			if (endDelay != null)
				endDelay.passed = true;
		}

		UnityEngine.Coroutine AvatarTalk(VTSAvatar avatar, string speech, VTSAvatar target, TalkEndDelay endDelay)
		{
			return StartCoroutine(AvatarTalkCoroutine(avatar, speech, target, endDelay));
		}

		private IEnumerator AvatarTalkCoroutine(VTSAvatar avatar, string speech, VTSAvatar target, TalkEndDelay endDelay)
		{
			string characterID = GetCharacterIdByAvatar(avatar);
			var spokenText = VoiceManager.GetSpokenText(Project.GetCharacter(characterID), Project.ContextID.Value, avatar.ContextCharacter, speech);

			ContextCharacter vcharacter = Project.GetCharacterForCurrentContext(characterID);
			string pathWav = FileUtils.SlashCombine(Project.RootSoundDirectory, vcharacter.Language.Value, spokenText.Reference);
			float talkTime = spokenText.GetEstimatedReadDuration();

			yield return avatar.Talk(pathWav, talkTime, () =>
			{
				SetLooking(avatar, target);
			}, endDelay); // NOTE We Could also play the voice with speech like PlayCharacterVoice
			SetLookingAround();
		}

		UnityEngine.Coroutine VoiceOverTalk(Character character, string text, TalkEndDelay endDelay)
		{
			return StartCoroutine(Coroutine_VoiceOverTalk(character, text, endDelay));
		}

		private IEnumerator Coroutine_VoiceOverTalk(Character character, string text, TalkEndDelay endDelay)
		{
			// Play Speech
			ContextCharacter contextCharacter = Project.GetCharacterForCurrentContext(character);
			var spokenText = VoiceManager.GetSpokenText(character, Project.ContextID.Value, contextCharacter, text);
			string pathWav = FileUtils.SlashCombine(Project.RootSoundDirectory, contextCharacter.Language.Value, spokenText.Reference + VTSEngine.SoundTargetExtension);

			AssetContainer container = new AssetContainer(pathWav);
			yield return PersistentSingleton<AssetManager>.Instance.LoadSound(container);
			if (container.content == null)
			{
				pathWav = FileUtils.SlashCombine(Project.RootSoundDirectory, contextCharacter.Language.Value, spokenText.Reference + VTSEngine.SoundOGGExtension);
				container = new AssetContainer(pathWav);
				yield return PersistentSingleton<AssetManager>.Instance.LoadSound(container);
			}

			// Wait a bit to prevent cutting off the end of a speech when another speech is soon to begin
			for (int i = 0; i < 3; i++)
			{
				if (_waitingTalkEnd)
					yield return null;
			}

			_voiceOverAudioSource.clip = container.content as AudioClip;
			_voiceOverAudioSource.volume = Project.GetVoiceVolume(contextCharacter);

			// play the speech
			if (_voiceOverAudioSource.clip != null)
			{
				_voiceOverAudioSource.clip.LoadAudioData();
				while (_voiceOverAudioSource.clip.length <= 0)
					yield return null;
				_voiceOverAudioSource.Play();
			}

			_waitingTalkEnd = true;
			yield return StartCoroutine(CheckVoiceOverEndTalking(spokenText, endDelay));
			SetLookingAround();
		}

		private IEnumerator CheckVoiceOverEndTalking(SpokenText text, TalkEndDelay endDelay)
		{
			_stopTalk = false;

			// evaluate speech duration
			float duration;
			if (_voiceOverAudioSource.clip == null)
				duration = text.GetEstimatedReadDuration();
			else
				duration = _voiceOverAudioSource.clip.length;

			void UpdateEndDelay(float time)
			{
				if (endDelay != null && endDelay.duration < 0 && !endDelay.passed && duration + endDelay.duration < time)
					endDelay.passed = true;
			}

			if (_voiceOverAudioSource.clip == null)
			{
				float currentTime = 0f;
				while (Paused || (currentTime < duration && !_stopTalk))
				{
					currentTime += Time.deltaTime; // here Time.deltaTime instead of 0.1 wait or yield null, because AudioSource.isPlaying is delayed
					UpdateEndDelay(currentTime);
					yield return null;
				}
			}
			else
			{
				while (Paused || (_voiceOverAudioSource.isPlaying && !_stopTalk))
				{
					UpdateEndDelay(_voiceOverAudioSource.time);
					yield return null;
				}
			}

			_voiceOverAudioSource.Stop();

			if (_voiceOverAudioSource.clip != null)
				Destroy(_voiceOverAudioSource.clip);

			_waitingTalkEnd = false;

			if (endDelay != null && !_stopTalk && endDelay.duration > 0f)
				yield return new WaitForSeconds(endDelay.duration);

			if (endDelay != null)
				endDelay.passed = true;
		}

		public void StopTalkAll()
		{
			DestroySubtitle();
			StopPlayerTalk();
			StopAllCharactersTalk();
		}

		private void DestroySubtitle()
		{
			if (Subtitle != null)
				Subtitle.Close();
			Subtitle = null;
		}

		private void StopPlayerTalk()
		{
			_stopTalk = true;
			_voiceOverAudioSource.Stop();
			DestroySubtitle();
		}

		// Stop all character and narrator speeches
		private void StopAllCharactersTalk()
		{
			foreach (KeyValuePair<int, VTSAvatar> stanceChara in StanceAvatars)
			{
				stanceChara.Value.StopAvatarTalk();
			}
		}

		public void SetLooking(VTSAvatar speaker = null, VTSAvatar target = null)
		{
			const float playerLookSpeed = 0.075f;

			if (target != null)
				target.AddLookAtAvatarCommand(speaker, 0, 0, 0, playerLookSpeed);

			if (speaker != null && target != speaker)
				speaker.AddLookAtAvatarCommand(target, 0, 0, 0, playerLookSpeed);

			foreach (var charaInfo in StanceAvatars)
			{
				if (charaInfo.Value != target && charaInfo.Value != speaker)
				{
					float lookSpeed = playerLookSpeed;
					if (DisplayedTime < 0.1f)
						lookSpeed = 0;
					VTSAvatar lookAfkTarget = speaker;
					if (target != null && UnityEngine.Random.Range(0, 3) == 0)
						lookAfkTarget = target;
					charaInfo.Value.AddLookAtAvatarCommand(lookAfkTarget, 0, 0, 0, lookSpeed);
				}
			}
		}

		public void SetLookingAround()
		{
			foreach (var charaInfo in StanceAvatars)
			{
				charaInfo.Value.SetLookAround();
			}
		}

		public bool VoiceExists(string characterID, string speech)
		{
			return File.Exists(GetVoicePath(characterID, speech));
		}

		private string GetVoicePath(string characterID, string speech)
		{
			Character character = Project.GetCharacter(characterID);
			ContextCharacter vcharacter = Project.GetCharacterForCurrentContext(characterID);
			var spokenText = VoiceManager.GetSpokenText(character, Project.ContextID.Value, vcharacter, speech);
			return FileUtils.SlashCombine(Project.RootSoundDirectory, vcharacter.Language.Value, spokenText.Reference + VTSEngine.SoundTargetExtension);
		}

		public IEnumerator PlayVoice(TextModel text, string characterID)
		{
			Character character = Project.GetCharacter(characterID);
			ContextCharacter contextCharacter = Project.GetCharacterForCurrentContext(character);
			if (character != null && contextCharacter != null)
			{
				var spokenText = VoiceManager.GetSpokenText(character, Project.ContextID.Value, contextCharacter, text.GetSpeech());
				string pathWav = FileUtils.SlashCombine(Project.RootSoundDirectory, contextCharacter.Language.Value, spokenText.Reference + VTSEngine.SoundTargetExtension);

				AssetContainer container = new AssetContainer(pathWav);
				yield return PersistentSingleton<AssetManager>.Instance.LoadSound(container);
				if (container.content == null)
				{
					pathWav = FileUtils.SlashCombine(Project.RootSoundDirectory, contextCharacter.Language.Value, spokenText.Reference + VTSEngine.SoundOGGExtension);
					container = new AssetContainer(pathWav);
					yield return PersistentSingleton<AssetManager>.Instance.LoadSound(container);
				}

				VoiceAudioSource = VTSEngine.PlaySound(container.content as AudioClip);
				VoiceAudioSource.volume = Project.GetVoiceVolume(contextCharacter);
			}
		}

		public AudioSource VoiceAudioSource { get; private set; }

		public IEnumerator SwitchScene_Coroutine(Scene newScene, int inputIndex, SceneTransition transition)
		{
			yield return new WaitForEndOfFrame();
			StartLevelLoad(this);

			var ctransition = transition;

			if (newScene.OverrideTransition.Value)
				ctransition = newScene.Transitions.First(t => t.Input.Value == inputIndex);
			if (ctransition == null)
				ctransition = DataObject.Create<SceneTransition>(null);

			ESceneTransitionType transitionType = ctransition.Type;
			Color transitionColor = ctransition.Color.Value.HexaToColor();

			var transitionMngr = PersistentSingleton<TransitionManager>.Instance;
			float progress = 0;

			if (PreviousSceneryHandler != null)
			{
				bool isIdenticalScenery = PreviousSceneryHandler.Scenery.GetCScenery() == CurrentSceneryHandler.Scenery.GetCScenery();

				if (!isIdenticalScenery)
				{
					progress = 0;
					transitionMngr.Display.SetProgress(progress);
					transitionMngr.Display.LoadingText.text = string.Empty;

					_vtsEngine.Scene = newScene;
					yield return CurrentSceneryHandler.LoadScenery(Project.GetScenery(newScene.SceneryID.Value), Camera, false);
				}
				else
				{
					transitionType = ESceneTransitionType.Cut;
					transitionColor = newScene.BackgroundColor.Value;

					CurrentSceneryHandler = PreviousSceneryHandler;
					_vtsEngine.Scene = newScene;

					if (!LaunchInfo.PreviewRecord)
						Hide360Display();
					else
						Allow360LookAround(false);

					if (DisplayedTime > 0.25f)
						yield return null;  // simulate an actual "scene change"
				}
				CurrentSceneryHandler.InstantiateScenery(Camera, CurrentSceneryHandler.Scenery.Config.IsVR, ActualVR);

				PersistentSingleton<InputManager>.Instance.StopUsingEventSystemCoroutine(typeof(CameraController));
			}
			else
			{
				CurrentSceneryHandler = new SceneryHandler();
				_vtsEngine.Scene = newScene;
				yield return CurrentSceneryHandler.LoadScenery(Project.GetScenery(newScene.SceneryID.Value), Camera, true);
			}

			yield return transitionMngr.FadeToColor(transitionColor, 0f);

			if (CurrentSceneryHandler.Scenery.Config.Type.Value != ESceneryType.Scenery360)
				Hide360Display();

			Update360Display(); 

			float percentPerElement = 100.0f;

			// Lecture des informations du nouveau scénario
			if (_vtsEngine.Scene != null)
			{
				Transform sceneryContainer = CurrentSceneryHandler.SceneryContainer.transform;
				if (CurrentSceneryHandler.CharacterPositions == null ||
					sceneryContainer == null ||
					sceneryContainer.Find(CurrentSceneryHandler.CharacterPositions.name) == null)
				{
					CurrentSceneryHandler.CharacterPositions = new GameObject("CharacterPositions");
					CurrentSceneryHandler.CharacterPositions.transform.SetParent(sceneryContainer);
				}
				else
				{
					CurrentSceneryHandler.CharacterPositions.SetActive(true);
				}


				Dictionary<CTTSVoice, CTTSVoice> voiceSwap = GraphPlayer.GraphPlayer.CttsVoiceSwap;
				if (voiceSwap != null)
				{
					_vtsEngine.Scene.Slots = _vtsEngine.Scene.Slots.Select(slot =>
					{
						var newSlot = new CharacterSlotLink(slot);
						if (voiceSwap.TryGetValue(slot.CTTSVoice.Value, out var newVoice))
						{
							newSlot.CTTSVoice.Value = newVoice;

						}
						return newSlot;

					}).ToList();
				}

				// Preload next posture animations
				foreach (CharacterSlotLink character in _vtsEngine.Scene.Characters)
				{
					CPose pose = Project.GetPosture(character, CurrentSceneryHandler.Scenery);
					if (pose != null)
						CurrentSceneryHandler.PosturesUsed.Add(pose);
				}
				foreach (CPose posture in CurrentSceneryHandler.PosturesUsed)
					yield return CatalogManager.Instance.LoadBundle(posture);

				List<CharacterSlotLink> slotLinks = GetSlotLinkToLoad(_vtsEngine.Scene, CurrentSceneryHandler.Scenery);
				List<CharacterSlot> teleportSlots = GetSlotTeleportToLoad(_vtsEngine.Scene, CurrentSceneryHandler.Scenery);
				List<MediaSlotLink> mediaSlots = _vtsEngine.Scene.Medias.FindAll(m =>
				{
					if (m.Slot.Value < 0 || m.Slot.Value >= CurrentSceneryHandler.Scenery.Config.MediaSlots.Count)
						return false;
					var condition = CurrentSceneryHandler.Scenery.Config.MediaSlots[m.Slot.Value].Condition.Value;
					return PlayerVariableUtils.IsConditionMet(this, condition, true);
				});
				List<MediaSlotLink> wallMediaSlots = _vtsEngine.Scene.WallMedias.FindAll(m => !CurrentSceneryHandler.Scenery.Config.WallMedias.IsEmpty);

				// Keep scenery POIs that already exist
				var scenery = CurrentSceneryHandler.Scenery;
				float avatarCount = slotLinks.Count + teleportSlots.Count;
				float mediaCount = mediaSlots.Count + wallMediaSlots.Count;
				float poiCount = scenery.Config.POISlots.Count;
				float mediaProgress = (mediaCount > 0 ? 0.50f : 0f) * percentPerElement / (avatarCount + teleportSlots.Count + mediaCount + poiCount);
				float slotProgress = (avatarCount > 0 ? 0.50f : 1f) * percentPerElement / (avatarCount + teleportSlots.Count + mediaCount + poiCount);
				float teleportSlotProgress = mediaProgress / 2; // /2 because the load is instant, so no progress animation is needed
				progress = mediaProgress * mediaCount + percentPerElement * avatarCount + teleportSlotProgress * teleportSlots.Count + slotProgress * avatarCount;

				transitionMngr.Display.SetProgress(progress);
				transitionMngr.Display.LoadingText.text = Loc.Get("ProgressBar_Loading_Slots");
				yield return null;

				//keep avatiMeshes that already exists
				yield return LoadAvatars(scenery, slotLinks, slotProgress);
				progress = (100 - mediaProgress * mediaCount) * percentPerElement / poiCount;
				transitionMngr.Display.SetProgress(progress);
				transitionMngr.Display.LoadingText.text = Loc.Get("ProgressBar_Loading_POI");
				yield return null;

				ClearSceneryPOIs();
				//Load scenery POIs that are missing and assign parent transform to the avatars
				for (int pos = 0; pos < scenery.Config.POISlots.Count; pos++)
				{
					GetSceneryPOI(pos);
				}

				List<SceneryMedia> newElements = new List<SceneryMedia>();
				foreach (MediaSlotLink m in mediaSlots)
				{
					int slotIndex = m.Slot.Value;
					if (slotIndex >= 0 && slotIndex <= _vtsEngine.Scene.Medias.Count)
					{
						MediaSlot slot = scenery.Config.MediaSlots[slotIndex];
						try
						{
							if (PreviousSceneryHandler != null && PreviousSceneryHandler.SceneriesMediaUsed.ContainsKey(slotIndex))
							{
								PreviousSceneryHandler.SceneriesMediaUsed[slotIndex].LoadAndInit(slotIndex, m, slot);
								CurrentSceneryHandler.SceneriesMediaUsed.Add(slotIndex, PreviousSceneryHandler.SceneriesMediaUsed[slotIndex]);
								PreviousSceneryHandler.SceneriesMediaUsed.Remove(slotIndex);
							}
							else
							{
								Transform transform = null;
								if (StanceSceneryPOI.ContainsKey(m.Slot.Value))
								{
									transform = StanceSceneryPOI[m.Slot.Value];
								}
								Transform container = transform ?? CurrentSceneryHandler.SceneryContainer.transform.Find("MediaContainer");
								if (container == null)
								{
									container = new GameObject("MediaContainer").transform;
									container.SetParent(CurrentSceneryHandler.SceneryContainer.transform);
								}

								Transform go = new GameObject("Media " + m.Slot.Value.ToString()).transform;
								go.SetParent(container);
								go.localPosition = slot.Position.Value;
								int slotInt = slotIndex;

								SceneryMedia container3d = go.gameObject.AddComponent<SceneryMedia>();
								newElements.Add(container3d);
								container3d.LoadAndInit(slotInt, m, slot);

								CurrentSceneryHandler.SceneriesMediaUsed.Add(slotInt, go.GetComponent<SceneryMedia>());
							}
						}
						catch (Exception e)
						{
							Debug.LogError(e.Message + e.StackTrace);
						}
					}
				}

				List<SceneryMedia> newWallMedias = new List<SceneryMedia>();
				foreach (MediaSlotLink m in wallMediaSlots)
				{
					int slotIndex = m.Slot.Value;
					if (scenery.Config.Type.Value == ESceneryType.Scenery360 && slotIndex >= 0 && slotIndex <= _vtsEngine.Scene.Medias.Count)
					{
						try
						{
							SceneryMedia container = new GameObject("WallMedia " + m.Media.Value).AddComponent<SceneryMedia>();
							newWallMedias.Add(container);
							container.LoadAndInit(slotIndex, m, scenery.Config.WallMedias);
							CurrentSceneryHandler.WallMediasUsed.Add(slotIndex, container);
						}
						catch (Exception e)
						{
							Debug.LogError(e.Message + e.StackTrace);
						}
					}
				}
				DisableSceneryMediaClicks();
				if (PreviousSceneryHandler != null && PreviousSceneryHandler != CurrentSceneryHandler)
					PreviousSceneryHandler.DisposeAllContents(true, true, new List<SYDENOR.VTS.Medias.MediaElement>());

				foreach (var avatarSlot in CurrentSceneryHandler.AvatarsUsed)
				{
					InstantiateAvatar(avatarSlot.Value, avatarSlot.Key);
				}
				foreach (var container3d in newWallMedias)
				{
					if (CurrentSceneryHandler.Scenery.Config.Type.Value == ESceneryType.Scenery360)
					{
						var scenery360 = CurrentSceneryHandler.Scenery;
						container3d.transform.position = scenery360.Config.WallMedias.Position.Value;
						container3d.transform.eulerAngles = scenery360.Config.WallMedias.Rotation.Value;
					}
				}
			}

			// PERF: Preload Medias and ignore exceptions when media are not used anymore

			_vtsEngine.Scene = newScene;
			float mediasToLoadCount = CurrentSceneryHandler.SceneriesMediaUsed.Count + _vtsEngine.Scene.LaunchMediasPreloading.Count + _vtsEngine.Scene.Medias.Count;
			if (mediasToLoadCount > 0)
			{
				foreach (SceneryMedia media in CurrentSceneryHandler.SceneriesMediaUsed.Values)
				{
					var location = media.LoadedElement;
					if (location != null)
					{
						yield return PersistentSingleton<MediaManager>.Instance.LoadMedia(location);
						progress += percentPerElement / mediasToLoadCount;
						transitionMngr.Display.SetProgress(progress);
						transitionMngr.Display.LoadingText.text = Loc.Get("ProgressBar_Loading_Medias");
						yield return null;
					}
				}

				// preload undisplayed medias
				foreach (var mediaStringData in _vtsEngine.Scene.LaunchMediasPreloading)
				{
					yield return PersistentSingleton<MediaManager>.Instance.LoadMedia(PersistentSingleton<MediaManager>.Instance.GetMediaByPath(mediaStringData));
					progress += percentPerElement / mediasToLoadCount;
					transitionMngr.Display.SetProgress(progress);
					transitionMngr.Display.LoadingText.text = Loc.Get("ProgressBar_Loading_Medias");
					yield return null;
				}
			}

			yield return new WaitForEndOfFrame();
			yield return transitionMngr.FadeToClear(transitionType == ESceneTransitionType.Fade ? TransitionManager.DEFAULT_FADE_DURATION : 0f);
			if (Project.EnableGameSaves.Value)
				SaveGameState(inputIndex);
			OnAfterSwitchLevel(EventArgs.Empty);
		}

		public UnityEngine.Coroutine LaunchCoroutine(UnityEngine.Coroutine coroutine, Action callback)
		{
			return StartCoroutine(LaunchCoroutine_coroutine(coroutine, callback));
		}

		private IEnumerator LaunchCoroutine_coroutine(UnityEngine.Coroutine coroutine, Action callback)
		{
			yield return coroutine;

			callback();
		}

		private List<CharacterSlotLink> GetSlotLinkToLoad(Scene newScene, ISceneryConfig scenery)
		{
			List<CharacterSlotLink> slotToLoad = new List<CharacterSlotLink>();
			foreach (var charac in newScene.Characters)
			{
				var index = charac.Slot.Value;
				if (index >= 0 && index < scenery.Config.CharacterSlots.Count)
				{
					var character = Project.GetCharacter(charac.CharacterID.Value);
					if (character != null && character.AvatarID.HasValue && PlayerVariableUtils.IsConditionMet(null, charac.Condition, true))
					{
						slotToLoad.Add(charac);
					}
				}
			}

			return slotToLoad;
		}

		private List<CharacterSlot> GetSlotTeleportToLoad(Scene newScene, ISceneryConfig scenery)
		{
			List<CharacterSlot> slotToLoad = new List<CharacterSlot>(scenery.Config.CharacterSlots);
			foreach (var charac in newScene.Characters)
			{
				var index = charac.Slot.Value;
				if (index >= 0 && index < scenery.Config.CharacterSlots.Count)
				{
					var character = Project.GetCharacter(charac.CharacterID.Value);
					if (character != null && character.AvatarID.HasValue)
					{
						slotToLoad.Remove(scenery.Config.CharacterSlots[index]);
					}
				}
			}

			return slotToLoad;
		}

		/// <summary>
		/// Load avatars, look for existing avatar references and destroy avatar references that are not used anymore. 
		/// </summary>
		private IEnumerator LoadAvatars(ISceneryConfig scenery, List<CharacterSlotLink> slotLinks, float progressByElement)
		{
			foreach (CharacterSlotLink charSlotLink in slotLinks)
			{
				string characterId = charSlotLink.CharacterID.Value;
				int slotIndex = charSlotLink.Slot.Value;
				Character character = Project.GetCharacter(characterId);

				if (character != null && character.AvatarID.HasValue)
				{
					if (slotIndex >= 0 && slotIndex <= scenery.Config.CharacterSlots.Count)
					{
						// Create a new vtsAvatar
						CharacterSlot charaSlot = scenery.Config.CharacterSlots[slotIndex];
						bool isNew = false;
						VTSAvatar vtsAvatar;

						// look for previous avatar
						if (PreviousSceneryHandler != null)
							PreviousSceneryHandler.CharactersAvatarUsed.TryGetValue(characterId, out vtsAvatar);
						else
							CurrentSceneryHandler.CharactersAvatarUsed.TryGetValue(characterId, out vtsAvatar);

						// create or reuse vtsAvatar
						if (vtsAvatar == null)
						{
							vtsAvatar = new GameObject(characterId).AddComponent<VTSAvatar>();
							isNew = true;
						}
						else
						{
							vtsAvatar.Refresh();
							CurrentSceneryHandler.CharactersAvatarUsed[characterId] = vtsAvatar;
#if UNITY_WSA_10_0
							MonoBehaviourExtensions.DisableComponent(vtsAvatar.gameObject);
#endif
						}

						vtsAvatar.AddLookForwardCommand(0, 0, 0);
						yield return vtsAvatar.Load(
							character,
							Project.GetCharacterForCurrentContext(character),
							charaSlot);

						PersistentSingleton<TransitionManager>.Instance.Display.AddProgress(progressByElement);

						// - Destroy AvatarMesh if no avatar
						if (vtsAvatar.AvatarRef == null || vtsAvatar.Posture == EPosture.NULL)
						{
							UnityEngine.Object.DestroyImmediate(vtsAvatar.gameObject);
						}
						else
						{
							// add new vtsAvatar
							if (isNew)
								CurrentSceneryHandler.CharactersAvatarUsed[characterId] = vtsAvatar;

							CurrentSceneryHandler.AvatarsUsed.Add(slotIndex, vtsAvatar);
						}
						vtsAvatar = null;
					}
				}

			}
		}

		private void InstantiateAvatar(VTSAvatar avatar, int slotIndex)
		{
			if(avatar != null)
			{
				var scenery = CurrentSceneryHandler;
				avatar.transform.SetParent(scenery.SceneryContainer.transform);
				avatar.Enable();
				avatar.Init(scenery.Camera, slotIndex);
			}
		}

		public void Hide360Display()
		{
			_display360.SetActive(false);
		}

		int _360LookLocked = 0;

		public void Allow360LookAround(bool allow = true, bool force = false)
		{
			if (CurrentSceneryHandler.Scenery.Config.Type.Value == ESceneryType.Scenery2D)
				return;

			if (!allow)
				_360LookLocked++;
			else if (force)
				_360LookLocked = 0; // NOTE: This break other block states
			else if (_360LookLocked > 0)
				_360LookLocked--;

			if (VR)
			{
				if (_360LookLocked == 0 && _input360VRBlocker != null)
					Destroy(_input360VRBlocker.gameObject);
				if (_360LookLocked > 0 && _input360VRBlocker == null)
					_input360VRBlocker = Prefabs.Instantiate<Transform>("Blocking360VRBackground");
			}
			else
			{
				var cameraController = CurrentSceneryHandler.CameraController;
				cameraController.Mode = _360LookLocked == 0 ? CameraController.EDisplacementMode.LookAround : CameraController.EDisplacementMode.None;
				Update360Display();
			}
		}

		public void Update360Display()
		{
			if (CurrentSceneryHandler == null || CurrentSceneryHandler.Scenery == null)
				return;

			_display360.SetActive(
				!ActualVR
				&& CurrentSceneryHandler.Scenery.Config.Type.Value == ESceneryType.Scenery360
				&& CurrentSceneryHandler.CameraController.Mode == CameraController.EDisplacementMode.LookAround
				);
		}

		public void Set360RotationSpeed(Vector2 speedByAxis)
		{
			_360RotationSpeed = speedByAxis;
			UpdateCurrentCameraControlled360RotationSpeed();
		}

		void UpdateCurrentCameraControlled360RotationSpeed()
		{
			if (CurrentSceneryHandler != null && CurrentSceneryHandler.CameraController != null)
				CurrentSceneryHandler.CameraController.RotationSpeed360 = _360RotationSpeed;
		}

		public bool EnablePeriodicCommit { get; set; } = true;

		private void SaveGameState(int inputIndex)
		{
			CurrentGame.InitGameStateForCurrentScenario();
			GameState state = CurrentGame.GameState;

			state.SceneID.Value = _vtsEngine.Scene.ID.Value;
			state.SceneBlockInputIndex.Value = inputIndex;
			state.Date.Value = System.DateTime.Now.ToString();

			foreach (var elem in VariablesManager.ValueContainers.Values)
			{
				if (!VariableUtils.IsDefaultVariable(elem.Name))
				{
					AbstractData varData = VariableUtils.ConvertVariableToAbstractData(elem.Value);
					if (varData != null)
						state.Variables[elem.Name] = varData;
				}
			}

			foreach (string elem in VisibleInventoryElements)
			{
				if (elem != null)
					state.Inventory.Add(new StringData(elem));
			}

			if (Singleton<UITeleportMenu>.Exists)
			{
				foreach (var block in Singleton<UITeleportMenu>.Instance.teleportBlocks)
				{
					state.TeleportName[block.Block.GetFullStringID()] = TextModelExtensions.GetText(block.Model.PointName, true);
				}
			}

			TimerManager timerManager;
			if (gameObject.TryGetComponent<TimerManager>(out timerManager) && timerManager.CurrentTimer != null && timerManager.CurrentTimer.Block != null)
			{
				state.TimerBlock.Value = timerManager.CurrentTimer.Block.GetFullStringID();
				state.timerDuration.Value = timerManager.Duration;
			}



			foreach (var block in _savableBlocks)
			{
				if (block.Value.IsInDefaultState())
				{
					state.Blocks.Remove(block.Key);
				}
				else
				{
					var blockData = state.Blocks.GetOrCreateDictionary(block.Key);
					block.Value.SaveInternalState(blockData);
				}
			}


			state.Sounds.Clear();
			SoundPlayer ambiantPlayer = SoundPlayer.GetAmbientSoundPlayer();
			if (ambiantPlayer != null)
			{
				ambiantPlayer.SaveAmbiantSound(state.Sounds);
			}

			state.Time.Value = DisplayedTime;
			state.ScoredSkills.CopyFrom(CurrentGame.ScoredSkills, true);
			state.PeriodicCommit.Value = EnablePeriodicCommit;
			state.AllowSkip.Value = AllowSkip;
			state.ShowScore.Value = ShowScoreNotification;
			state.Subtitles.Value = AllowSubtitles.Value;
			state.LookLocked360.Value = _360LookLocked;

			if (CurrentSceneryHandler != null && !ActualVR)
				state.Allow360.Value = (int)CurrentSceneryHandler.CameraController.Mode;

			if (CurrentGame.OverrideProgress)
			{
				state.OverrideProgress.Value = CurrentGame.OverrideProgress;
				state.Progression.Value = CurrentGame.Progression.Value;
			}

			if (CurrentGame.UseScoreOverride.Value)
			{
				state.UseScoreOverride.Value = CurrentGame.UseScoreOverride.Value;
				state.ScoreOverride.Value = CurrentGame.ScoreOverride;
			}

			if (CurrentGame.OverrideStatus)
			{
				state.OverrideStatus.Value = CurrentGame.OverrideStatus;
				state.CompletionStatus.Value = CurrentGame.CompletionStatus.Value;
				state.SuccessStatus.Value = CurrentGame.SuccessStatus.Value;
			}

			_vtsPlayer.SaveGame(CurrentGame);
			CommitGameData();
		}

		private void LoadSavedGame()
		{
			GameState state = LaunchInfo.SavedGame;

			string currentSceneID = state.SceneID.Value;
			SYDENOR.VTS.Graphs.Block target = null;
			foreach (SYDENOR.VTS.PL.SP.GraphPlayer.PlayerBlock block in GraphManager.Graph.AllPlayerBlocks)
			{
				if (block.Block is SYDENOR.VTS.Graphs.SceneStartBlock scene && scene.Scene.ID.Value == currentSceneID)
				{
					target = block.Block;
					break;
				}
			}

			if (target == null)
			{
				GraphManager.BeginPlay(null, 0);
				LaunchInfo.SavedGame = null;
				return;
			}

			GraphManager.BeginPlay(target, state.SceneBlockInputIndex.Value);

			foreach (var elem in state.Variables)
			{
				object value = VariableUtils.ConvertAbstractDataToVariable(elem.Value, Project);
				if (value != null)
					VariablesManager.SetVariableValue(elem.Key, value);
			}

			foreach (AbstractData elem in state.Inventory)
			{
				VisibleInventoryElements.Add(((StringData)elem).Value);
			}

			if (state.TeleportName != null)
			{
				// Create the menu
				// NOTE: Never open the menu to avoid confusions the player may not be ready for its events
				if (!Singleton<UITeleportMenu>.Exists)
				{
					UITeleportMenu uiTP = Prefabs.Instantiate<UITeleportMenu>();
					DisplayOverBlocksUI(uiTP.transform, true);
				}


				// Find blocks
				foreach (var elem in state.TeleportName)
				{
					foreach (PlayerBlock block in GraphManager.Graph.AllPlayerBlocks)
					{
						if (block.Block.GetFullStringID() == elem.Key && block is PlayerTeleportBlock teleportBlock)
						{
							StringData sdata = elem.Value as StringData;

							//We save the return stack, so force the add
							teleportBlock.ForceAdd();

							//We reload this stack without sound and note
							Singleton<UITeleportMenu>.Instance.AddTPTarget(ReplaceTextVariables(sdata.Value, true), teleportBlock);
							break;
						}
					}
				}
			}

			if (state.TimerBlock != null)
			{
				TimerManager manager = gameObject.GetOrAddComponent<TimerManager>();
				foreach (PlayerBlock block in GraphManager.Graph.AllPlayerBlocks)
				{
					if (block.Block.GetFullStringID() == state.TimerBlock.Value && block is PlayerTimerBlock timerBlock)
					{
						manager.StartTimer(timerBlock, state.timerDuration.Value);
						break;
					}
				}
			}

			DisplayedTime = state.Time.Value;
			ElapsedTimeInScenario = state.Time.Value;

			CurrentGame.ScoredSkills.CopyFrom(state.ScoredSkills, true);
			CurrentGame.CalculateScore();

			foreach (var block in _savableBlocks)
			{
				DictionaryData blockData;
				if (state.Blocks.TryGetDictionary(block.Key, out blockData))
				{
					block.Value.LoadInternalState(blockData);
				}
			}

			if (state.Sounds != null)
			{
				SoundPlayer ambiantPlayer = (new GameObject("SoundPlayer")).AddComponent<SoundPlayer>();
				ambiantPlayer.LoadAmbiantSound(state.Sounds);
				ambiantPlayer.Init();
			}

			EnablePeriodicCommit = state.PeriodicCommit.Value;
			AllowSkip = state.AllowSkip.Value;
			ShowScoreNotification = state.ShowScore.Value;
			AllowSubtitles.Value = state.Subtitles.Value;
			_360LookLocked = state.LookLocked360.Value;
			if (CurrentSceneryHandler != null && CurrentSceneryHandler.CameraController != null)
				CurrentSceneryHandler.CameraController.Mode = (CameraController.EDisplacementMode)state.Allow360.Value;

			CurrentGame.OverrideProgress = state.OverrideProgress.Value;
			CurrentGame.Progression.Value = state.Progression.Value;

			CurrentGame.UseScoreOverride.Value = state.UseScoreOverride.Value;
			CurrentGame.ScoreOverride = state.ScoreOverride.Value;

			CurrentGame.OverrideStatus = state.OverrideStatus.Value;
			CurrentGame.CompletionStatus.Value = state.CompletionStatus.Value;
			CurrentGame.SuccessStatus.Value = state.SuccessStatus.Value;

			CurrentGame.IsFirstCommit.Value = false;
			CurrentGame.GameID.Value = state.GameID.Value;

			LaunchInfo.SavedGame = null;
		}

		public void PlayScore(int score)
		{
			Vector3 startPos = CanvasCoords.ConvertPos(new Vector3(Screen.width * 0.5f, Screen.height * 0.65f));
			PlayScore(startPos, score);
		}

		public void PlayScore(Vector3 startPos, int score)
		{
			if (Scenario.UseScore.Value && ShowScoreNotification)
			{
				if (Project.PlayNeutralScores.Value || score != 0)
				{
					UIScorePopup scorePopup = Prefabs.Instantiate<UIScorePopup>();
					scorePopup.Init(startPos, score);
					if (LaunchInfo.PreviewRecord)
						OnPopUIElement(scorePopup.gameObject);
				}

			}
		}

		public void UpdateScoreVariables()
		{
			foreach (VTSVarDefinition variable in _scoreVariables)
				variable.SetValue(VariablesManager);

			foreach (Skill skill in Project.Skills)
			{
				if (IsSkillVariableUsed(skill))
				{
					int score = CurrentGame.GetSkillScore(skill.ID.Value);
					VariablesManager.SetVariableValue(skill.VariableName.Value, score);
				}
			}
		}

		bool IsSkillVariableUsed(Skill skill)
		{
			return !string.IsNullOrEmpty(skill.VariableName.Value) && CurrentGame.IsSkillUsed(skill);
		}

		private List<VTSVarDefinition> _scoreVariables = new List<VTSVarDefinition>();

		/// <summary>
		/// Used by expression parser
		/// </summary>
		private object UnsafeGetVariableValue(string variableName)
		{
			object value;
			if (!VariablesManager.TryGetValue(variableName, out value))
				throw new UnknownVariableException(variableName);
			return value;
		}

		public object GetVariableValue(string variableName)
		{
			object value;
			VariablesManager.TryGetValue(variableName, out value);
			return value;
		}

		public T ParseExpression<T>(PlayerBlock sender, StringData expressionData, ValueData<T> defaultValue)
		{
			if (!expressionData.IsNullOrEmpty)
			{
				try
				{
					T value = (T)ParseExpression(sender, expressionData, null);
					if (value != null)
						return value;
				}
				catch (Exception e)
				{
					Debug.LogError("Expression error: " + e);
					OnExpressionError(sender, expressionData, expressionData.Value, e);
				}
			}

			return defaultValue.Value;
		}

		public object ParseExpression(PlayerBlock sender, StringData expressionData, string expression = null)
		{
			if (expression == null)
				expression = expressionData.Value;

			try
			{
				return ExpressionParser.GetValue(expression);
			}
			catch (Exception e)
			{
				Debug.LogError("Expression error: " + e);
				OnExpressionError(sender, expressionData, expression, e);
			}

			return null;
		}

		public delegate void OnVariablesErrorEvent(PlayerBlock sender, StringData varData, bool mustBeValidVarID, string variableName);
		public event OnVariablesErrorEvent OnVariablesError = (a, b, c, d) => { };

		public delegate void OnLocalizedVarErrorEvent(PlayerBlock sender, StringData data, string textKey);

		public event OnLocalizedVarErrorEvent OnLocalizedVarError = (a, b, c) => { };

		public delegate void OnExpressionErrorEvent(PlayerBlock sender, StringData expressionData, string expression, Exception exception);

		public event OnExpressionErrorEvent OnExpressionError = (a, b, c, d) => { };

		public bool AssignVariable(PlayerBlock sender, StringData variableData, object value, bool mustBeValidVarID = true, string variableName = null)
		{
			if (variableName == null)
				variableName = variableData.Value;
			if (VariableUtils.IsValidCustomIdentifier(variableName, mustBeValidVarID))
			{
				if (value != null)
				{
					string skillID;
					if (_skillVariables != null && _skillVariables.TryGetValue(variableName, out skillID))
					{
						if (value is int)
						{
							int score = (int)value;
							SetSkillScoreFromVariable(skillID, score);
							return true;
						}
						else
						{
							AddLocalizedVarError(sender, variableData, "VarError_ScoreMustBeInteger");
						}
					}
					else
					{
						VariablesManager.SetVariableValue(variableName, value);
						return true;
					}
				}
				else
				{
					AddLocalizedVarError(sender, variableData, "VarError_AssignNullValue");
				}
			}
			else
			{
				OnVariablesError(sender, variableData, mustBeValidVarID, variableName);
			}

			return false;
		}

		public Dictionary<string, int> SkillsVarScores { get; set; }

		void SetSkillScoreFromVariable(string skillID, int value)
		{
			if (GameData.IsScormWrapperInitialized())
			{
				if (SkillsVarScores == null)
				{
					SkillsVarScores = new Dictionary<string, int>();
					foreach (var kvp in CurrentGame.ScoredSkills)
						SkillsVarScores[kvp.Key] = ((IntData)kvp.Value).Value;

				}
			}

			CurrentGame.SetSkillScore(skillID, value);
		}

		#region Replace Expressions

		/// <param name="addNonBreakingSpaces"> this should be used for dialogs, to prevent sentence splitting</param>
		public static string ReplaceTextVariables(TextModel textModel, bool addNonBreakingSpaces = false)
		{
			return ReplaceTextVariables(TextModelExtensions.GetText(textModel, true).Value, addNonBreakingSpaces);
		}

		public static string ReplaceTextVariables(string text, bool addNonBreakingSpaces = false)
		{
			string formattedText = new FormattedVariableText(text, Singleton<ScenarioMain>.Instance.VariablesManager, GetTextFormatExceptionDelegate()).GetText();

			if (addNonBreakingSpaces)
				formattedText = formattedText.ToNonBreakingSpaces();
			return formattedText;
		}

		public static TextFormatExceptionDelegate GetTextFormatExceptionDelegate()
		{
			if (Singleton<ScenarioMain>.Exists)
				return Singleton<ScenarioMain>.Instance.ReceiveTextFormatException;
			return null;
		}

		public void ReceiveTextFormatException(string expression, Exception exception)
		{
			OnExpressionError(GraphManager.Current, null, expression, exception);
		}
		#endregion

		#region Var Errors

		public void AddLocalizedVarError(PlayerBlock sender, StringData data, string textKey)
		{
			OnLocalizedVarError(sender, data, textKey);
		}

		public bool UseVariableErrors { get; set; }
		public object VariableErrorAdditionalData { get; set; }

		public static void SetVariableErrorAdditionalData(object value)
		{
			if (Singleton<ScenarioMain>.Exists && Singleton<ScenarioMain>.Instance.UseVariableErrors)
				Singleton<ScenarioMain>.Instance.VariableErrorAdditionalData = value;
		}

		#endregion

		#region _Spinner
		[SerializeField]
		GameObject _spinnerContainer;
		public void DisplayLoadingSpinner(bool display)
		{
			_spinnerContainer?.SetActive(display);
		}
		#endregion

		#region Avatar Management

		public void AddToBlockUI(Transform blockUI)
		{
			Singleton<ScenarioMain>.Instance._blocksUI.AddChildNormalized(blockUI);
			blockUI.localEulerAngles = Vector3.zero;
			blockUI.FitParentRect();
		}

		public void DisplayOverBlocksUI(Transform ui, bool fit)
		{
			_overBlocksUI.AddChildNormalized(ui);
			if (fit)
				ui.FitParentRect();
		}

		Dictionary<int, VTSAvatar> StanceAvatars { get { return CurrentSceneryHandler.AvatarsUsed; } }
		Dictionary<string, VTSAvatar> CharacterAvatars { get { return CurrentSceneryHandler.CharactersAvatarUsed; } }

		public string GetCharacterIdByAvatar(VTSAvatar avatar)
		{
			foreach (var pair in CharacterAvatars)
			{
				if (pair.Value == avatar)
					return pair.Key;
			}
			return string.Empty;
		}

		public bool AvatarExistsWithID(string characterID)
		{
			if (string.IsNullOrEmpty(characterID))
				return false;

			return CharacterAvatars.ContainsKey(characterID);
		}

		public VTSAvatar GetAvatarByCharacterID(string characterID, bool getFirstIfNull = false)
		{
			if (string.IsNullOrEmpty(characterID))
			{
				if (getFirstIfNull && CharacterAvatars.Count > 0)
					return CharacterAvatars.First().Value;
				return null;
			}
			else
			{
				VTSAvatar avatar;
				CharacterAvatars.TryGetValue(characterID, out avatar);
				return avatar;
			}

		}

		public VTSAvatar GetAvatarBySlotID(int slotID)
		{
			VTSAvatar avatar;
			StanceAvatars.TryGetValue(slotID, out avatar);
			return avatar;
		}

		Dictionary<int, SceneryMedia> StanceSceneryMedia { get { return CurrentSceneryHandler.SceneriesMediaUsed; } }

		public SceneryMedia GetSceneryMediaBySlotID(int slotID)
		{
			SceneryMedia media;
			StanceSceneryMedia.TryGetValue(slotID, out media);
			return media;
		}

		public SceneryMedia[] GetSceneryMedias()
		{
			return StanceSceneryMedia.Values.ToArray();
		}

		Dictionary<int, Transform> StanceSceneryPOI = new Dictionary<int, Transform>();
		public Transform GetSceneryPOI(int slotID)
		{
			if (StanceSceneryPOI.ContainsKey(slotID))
			{
				return StanceSceneryPOI[slotID];
			}

			ScenerySlot scenerySlot;
			CurrentSceneryHandler.Scenery.Config.TryGetPOISlot(slotID, out scenerySlot);
			if (scenerySlot == null)
				return null;

			Transform container = CurrentSceneryHandler.SceneryContainer.transform.Find("POIs");
			if (container == null)
			{
				container = new GameObject("POIs").transform;
				CurrentSceneryHandler.SceneryContainer.transform.AddChildReset(container);
			}

			Transform poi = new GameObject("POI " + slotID).transform;
			container.AddChildReset(poi);
			poi.localPosition = scenerySlot.Position.Value;
			StanceSceneryPOI.Add(slotID, poi);
			return poi;
		}

		private void ClearSceneryPOIs()
		{
			foreach (KeyValuePair<int, Transform> poicont in StanceSceneryPOI)
			{
				if (poicont.Value != null)
					Destroy(poicont.Value.gameObject);
			}
			StanceSceneryPOI.Clear();
		}

		public void SetAvatarEmotion(string characterID, EmotionInfo emotion)
		{
			VTSAvatar vtsAvatar = GetAvatarByCharacterID(characterID);
			if (vtsAvatar != null)
				vtsAvatar.AddEmotionCommand(emotion, 1.0f); // NOTE Do not use first emotion (0th)
		}

		#endregion

		#region Inventory

		public bool ShowScoreNotification { get; set; } = true;

		public HashSet<string> VisibleInventoryElements { get; private set; }

		public event Action<bool> OnInventoryVisibilityChanged = (a) => { };

		public void SetInventoryElementVisibility(string elementID, bool newValue)
		{
			if ((newValue && VisibleInventoryElements.Add(elementID)) || // Element added to visible elements
				(!newValue && VisibleInventoryElements.Remove(elementID))) // Element removed from visible elements
			{
				OnInventoryVisibilityChanged(newValue);
			}
		}

		public void OpenInventory(string itemID, System.Action onClose)
		{
			var uiIngameMenu = InGameMenu as UIInGamePlayerMenu;
			if (uiIngameMenu == null)
			{
				onClose?.Invoke();
				return;
			}
			// NOTE: Pour block game we should not display inventory
			var inventory = uiIngameMenu.GetInventoryPopup();
			if (inventory == null)
			{
				SetInventoryElementVisibility(itemID, true);
				UIInventoryPopup.IdToSelect = itemID;
				InGameMenu.DisplayMenu(true);
				inventory = uiIngameMenu.OpenInventory();
				if (onClose != null)
				{
					if (inventory != null && Project.MenuPausesGame.Value)
						inventory.ExecuteOnDestroy(() =>
						{
							if (!CurrentGame.HasFinished.Value) // Sinon problème que le jeu se met en pause après la fin du scénario
								onClose();
						});
					else
						onClose();
				}
			}
			else
			{
				onClose?.Invoke();
			}
		}

		public void CloseInventory()
		{
			var menu = InGameMenu as UIInGamePlayerMenu;
			if (menu is UIInGamePlayerMenu && menu != null)
			{
				var inventory = menu.GetInventoryPopup();
				if (inventory != null && inventory != null)
				{
					inventory.Close();
				}
			}
		}

		#endregion

		#region QUIT_SCENARIO

		public void StopPreviewAndBackToStart()
		{
			FreezeInputBeforeExit();
			PersistentSingleton<VTSPlayer>.Instance.PreviewEndEvent();
		}

		public void FreezeInputBeforeExit()
		{
			PauseGame(false);
			Canvas canvasRoot = GetComponentInParent<Canvas>();
			if (canvasRoot != null)
				canvasRoot.rootCanvas.GetComponent<GraphicRaycaster>().enabled = false; // Do not allow interaction after end of scenario
		}

		public bool Ending { get; private set; }

		public bool ForceExitExperienceAtScenarioEnd { get; set; }

		public void ForceEndScenario()
		{
			Ending = true;
			PauseGame(false);
			OnScenarioExit();
			_vtsPlayer.SaveGameDataForStat(CurrentGame);
			_vtsEngine.Scenario = null;
			_vtsEngine.Scene = null;
			ExitScenarioScene(false);
		}

		public void EndScenarioWithDelay()
		{
			DisableSceneryMediaClicks();
			Ending = true;
			PauseGame(false);
			GetComponentInParent<Canvas>().rootCanvas.GetComponent<GraphicRaycaster>().enabled = false; // Do not allow interaction after end of scenario
			Invoke("EndScenario", 1);
		}

		private void DisableSceneryMediaClicks()
		{
			if (CurrentSceneryHandler.SceneriesMediaUsed != null)
			{
				foreach (var elem in CurrentSceneryHandler.SceneriesMediaUsed)
				{
					SceneryMedia media = elem.Value;
					if (media == null)
						continue;

					media.SetRaycastEnabled(false);
					if (media.Button != null)
						media.Button.enabled = false;
				}
			}
		}

		private void EndScenario()
		{
			CommitGameDataToPerform();

			// Fixed : Scenario Score games are no more saved if an Assessment variable is used AND no score is set at the end of the scenario
			if (Scenario.SkillEvals.ContainsOne(skill => skill.Used.Value) && CurrentGame.HasScore() || CurrentGame.ActiveBadges.Count > 0 || Project.EnableGameSaves.Value)
				_vtsPlayer.SaveGame(CurrentGame);

			if (!LaunchInfo.Preview && PersistentSingleton<VTSPlayer>.Instance.UseScorm && ScormWrapper.IsInitialized())
			{
				SetScormData(true, true);
				_scormWrapper.FinalizeSession();
			}

			OnScenarioExit();

			if (VR)
			{
				// clean VRLaunchingInfo block
				_vtsPlayer.LaunchInfo.Block = null;
				StartCoroutine(_vtsPlayer.Launch(_vtsPlayer.LaunchInfo));
			}
			else
			{
				ExitScenarioScene(Scenario.ShowStats.Value);
			}
		}

		private void CommitGameDataToPerform()
		{
			CurrentGame.SaveDataForUpload(ProjectInfo, DisplayedTime);
			CurrentGame.IsFirstCommit.Value = false;
		}

		private void ExitScenarioScene(bool showStats)
		{
			AppStats.LogWithConsole("EndScenario", DisplayedTime);
			if (ForceExitExperienceAtScenarioEnd && ThisAppAllowsExperienceExit())
			{
				PersistentSingleton<VTSPlayer>.Instance.ExitExperience();
			}
			else
			{
				_vtsPlayer.OpenProjectHomePage(showStats);
			}
		}

		public static bool ThisAppAllowsExperienceExit()
		{
			return VTSInfos.PlayerMulti || VTSInfos.Editor;
		}

		private void OnScenarioExit()
		{

			// Notify block
			foreach (SYDENOR.VTS.PL.SP.GraphPlayer.PlayerBlock block in GraphManager.Graph.AllPlayerBlocks)
			{
				try
				{
					block.OnScenarioEnd();
				}
				catch (Exception e)
				{
					Debug.Log(e);
				}
			}


			var usedTypes = new HashSet<string>();
			foreach (SYDENOR.VTS.PL.SP.GraphPlayer.PlayerBlock block in GraphManager.Graph.AllPlayerBlocks)
			{
				if (usedTypes.Add(block.Block.Type))
				{
					try
					{
						block.OnGlobalScenarioEnd(); // Static. Only once per type.
					}
					catch (Exception e)
					{
						Debug.Log(e);
					}
				}
			}

			PlayerBadgeBlock.Clear();
		}

		public void ResetBadges()
		{
			_vtsPlayer.GetCurrentProjectPersistantData().ClearBadges();
			SYDENOR.VTS.PL.SP.GraphPlayer.PlayerBadgeBlock.Clear();
			SYDENOR.VTS.PL.SP.GraphPlayer.PlayerBadgeBlock.ShowNotifOnMenuBadgesButton(false);
			CurrentGame.ActiveBadges.Clear();
			CurrentGame.ResetBadges.Value = true;
			if (_scormWrapper != null)
				_scormWrapper.ResetBadges();
		}

		#endregion

		#region ShowHideProgressBar
		public void ShowHideProgressBar(bool value)
		{
			ShowProgressBar = value;
			PlayerProgressBar.gameObject.SetActive(value);
		}
		#endregion

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Utils.EnableSleepTimeout(NEVERSLEEP_INGAME);

			if (!VTSEngine.IsQuitting)
			{
				_vtsPlayer.EndedScenarioEvent(Scenario);
				PauseGame(false);
			}

			if (_vtsPlayer != null)
			{
				var mediaManager = PersistentSingleton<SYDENOR.VTS.Medias.MediaManager>.Instance;
				var mediasToUnload = mediaManager.GetAllMedias(SYDENOR.VTS.Medias.EMediaType.All);
				CurrentSceneryHandler.DisposeAllContents(false, true, mediasToUnload);
				if (PreviousSceneryHandler != null)
					PreviousSceneryHandler.DisposeAllContents(false, true, mediasToUnload);
			}

			if (!VTSInfos.Editor && PersistentSingleton<SYDENOR.VTS.PLM.PlayerCommandHandler>.Exists)
			{
				var playerCommandHandler = PersistentSingleton<SYDENOR.VTS.PLM.PlayerCommandHandler>.Instance;
				playerCommandHandler.OnAnyChange -= ReceivedCommand;
			}
		}

		public bool ShowProgressBar { get; set; }
		public void PauseGame(bool pause)
		{
			if (Paused != pause)
			{
				Time.timeScale = pause ? 0 : 1;
				_inputBlocker.blocksRaycasts = pause;
				Paused = pause;

				if (Singleton<ScenarioMain>.Exists) // NOTE: Use to not alter scormwrapper testing
				    AddGameEvent(new GameEvent(Paused? "pause" : "unpause"));
				if (pause)
				{
					Utils.EnableSleepTimeout(NEVERSLEEP_INGAME);
					_voiceOverAudioSource.Pause();
					if (VoiceAudioSource != null)
						VoiceAudioSource.Pause();
				}
				else
				{
					Utils.DisableSleepTimeout(NEVERSLEEP_INGAME);
					_voiceOverAudioSource.UnPause();
					if (VoiceAudioSource != null)
						VoiceAudioSource.UnPause();
				}

				SYDENOR.VTS.PL.SP.GraphPlayer.SoundPlayer.PauseCurrentSounds(pause, Project.PauseAmbientSounds.Value);

				foreach (var charaInfo in StanceAvatars.Values)
					charaInfo.SetPaused(pause);

				foreach (var media in StanceSceneryMedia.Values)
					media.SetPaused(pause);

				if (PlayerInteractiveZoneManager.Exists)
					PlayerInteractiveZoneManager.Get().SetPause(pause);
			}
		}

		public void AddGameEvent(GameEvent gameEvent)
		{
			CurrentGame.Events.Add(new StringData(gameEvent.Write()));
		}

		public void SetScormData(bool doCommit, bool finalize)
		{
			if (!ScormWrapper.IsInitialized())
			{
				return;
			}

			if (Scenario.UseScore.Value)
			{
				int count = Scenario.SkillEvals.FindAll(x => x.Used.Value).Count;
				List<float> scoreList = Enumerable.Repeat(0.0f, count).ToList();
				List<float> minScoreList = Enumerable.Repeat(0.0f, count).ToList();
				List<float> maxScoreList = Enumerable.Repeat(100.0f, count).ToList();
				int index = 0;
				for (int i = 0; i < CurrentGame.ScoredSkills.Count; i++)
				{
					var skillScore = CurrentGame.ScoredSkills.ElementAt(i);
					int skillIndex = Scenario.SkillEvals.IndexOf(x => x.SkillID.Value == skillScore.Key);
					if (skillIndex < 0 || skillIndex >= Scenario.SkillEvals.Count)
					{
						Utils.LogError("Somethings goes wrong in Skill ID (scorm)");
						continue;
					}

					int score = (skillScore.Value as IntData).Value;
					int minScore = int.MaxValue;
					int maxScore = int.MinValue;
					var scenarioSkill = Scenario.SkillEvals.Find(x => x.SkillID.Value == skillScore.Key);
					if (scenarioSkill.Used.Value)
					{
						foreach (SkillEvaluationRule rule in scenarioSkill.Rules)
						{
							if (rule.Min.Value < minScore)
								minScore = rule.Min.Value;
							if (rule.Max.Value > maxScore)
								maxScore = rule.Max.Value;
						}
					}
					if (minScore == int.MaxValue)
						minScore = 0;
					if (maxScore == int.MinValue)
						maxScore = 100;

					scoreList[index] = score;
					minScoreList[index] = minScore;
					maxScoreList[index] = maxScore;
					index++;
				}
				float totalScore = 0f, totalMinScore = 0f, totalMaxScore = 0f;
				foreach (float score in scoreList)
					totalScore += score;
				foreach (float minScore in minScoreList)
					totalMinScore += minScore;
				foreach (float maxScore in maxScoreList)
					totalMaxScore += maxScore;
				if (count > 0)
				{
					totalScore /= count; totalMinScore /= count; totalMaxScore /= count;
				}
				_scormWrapper.SendScore(totalScore, totalMinScore, totalMaxScore);
			}

			_scormWrapper.SuspendData.SavedGame.Value = CurrentGame.GameState.Serialize();
			SendScormData(doCommit, finalize);
		}

		public void SendScormData(bool doCommit, bool finalize)
		{
			// suspend data
			string serializedGame = CurrentGame.GameState.Serialize();
			if (!string.IsNullOrEmpty(serializedGame) && serializedGame != "\"\"")
			{
				_scormWrapper.SuspendData.SavedGame.Value = CurrentGame.GameState.Serialize();
				_scormWrapper.SetSuspendData();
			}


			_scormWrapper.SendCompletionStatus();
			_scormWrapper.SendSuccessStatus();
			_scormWrapper.SendProgress(0);

			// session time
			_scormWrapper.SetSessionTime(ElapsedTimeInScenario);

			// objectives
			if (Project.SendObjectives.Value)
			{
				foreach (ScormObjective scormObjective in PersistentSingleton<ScormWrapper>.Instance.Objectives)
				{
					if (finalize)
					{
						ScormWrapper.TraceLogScorm("scormObjective => completed");
						scormObjective.CompletionStatus = ECompletionStatus.completed;
					}
					scormObjective.Sync();
				}
			}

			// interactions
			if (Project.SendInteractions.Value)
			{
				foreach (ScormInteraction scormInteraction in PersistentSingleton<ScormWrapper>.Instance.Interactions)
				{
					scormInteraction.Sync();
				}
				PersistentSingleton<ScormWrapper>.Instance.Interactions.Clear();
			}

			// commit data
			if (doCommit)
			{
				_scormWrapper.Commit(null);
			}
		}

		public bool SpaceSkip()
		{
			if (!CanSkip())
				return false;

			if (AppInfos.useControllerInput)
			{
				bool value = false;
				List<UnityEngine.XR.InputDevice> devices = new List<UnityEngine.XR.InputDevice>();
				UnityEngine.XR.InputDevices.GetDevicesWithCharacteristics(UnityEngine.XR.InputDeviceCharacteristics.Right, devices);

				foreach (var device in devices)
					if (device.TryGetFeatureValue(UnityEngine.XR.CommonUsages.secondaryButton, out value) && value)
						return true;
			}

			return UnityEngine.Input.GetKeyDown(KeyCode.Space);
		}

		public bool CanSkip()
		{
			return !Paused && AllowSkip;
		}

		public ProjectInfo ProjectInfo { get; private set; }

		public void LookAtPlayerHorizontal(Transform transform)
		{
			transform.LookAt(PlayerTransform);

			// Empeche de regarder un peu vers le haut ou le bas
			Vector3 forward = -transform.forward;
			forward.y = 0;
			transform.forward = forward;
		}

		public void CheckReturnPoint(BoolData registerReturnPoint)
		{
			if (registerReturnPoint.Value)
				GraphManager.SaveCurrentBlockToTeleportStack();
		}

		public static bool AtLeastOneScenarioPlayed { get; private set; }

		public bool AllowSkip { get; set; }

		public void SetUIVisibleForScreenshot(bool visible)
		{
			_blocksUI.gameObject.SetActive(visible);
			_overBlocksUI.gameObject.SetActive(visible);
			_mainMenuContainer.gameObject.SetActive(visible);
			_scenarioTopRightLayout.SetActive(visible);
			_screenTopRightLayout.SetActive(visible);
		}
	}
}
