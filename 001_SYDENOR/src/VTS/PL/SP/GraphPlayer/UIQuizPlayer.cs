/*
 * Shows a quiz block as an animated panel and turns the player's answer into scores, variables,
 * game events and an output. OnInit applies the style, picks a grid or list layout and starts
 * InitDisplay. InitDisplay lays out the title, question, media and one widget per displayed
 * choice, fits the aspect ratio to measured heights, then fades the panel in. Selections drive a
 * counter that enables validation. OnClickValidate scores the answer, may show a feedback popup,
 * and then either switches to a continue button or exits. Exiting fades out, then TriggerOutputs
 * picks the output.
 */
using SYDENOR.Localization;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.SP.Scorm;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class UIQuizPlayer : UIPlayerBlock<PlayerQuizBlock, QuizBlock>
	{
		[SerializeField]
		private AspectRatioFitter _mainRatioFitter;

		[Header("Top")]
		[SerializeField]
		private GameObject _topBar;
		
		[SerializeField]
		private TMPro.TMP_Text _titleLabel;

		[SerializeField]
		private TMPro.TMP_Text _questionLabel;

		[Header("Media")]
		[SerializeField]
		private GameObject _mediaPanel;

		[SerializeField]
		private AspectRatioFitter _mediaRatioFitter;

		[SerializeField]
		private UIMediaDisplayer _mediaDisplayer;

		[SerializeField]
		private UnityEngine.UI.Button _eyeButton;

		[SerializeField]
		private UnityEngine.UI.Button _playVideoButton;

		[Header("Choices")]
		[SerializeField]
		private GameObject _listView;

		[SerializeField]
		private GameObject _gridView;

		[Header("Bottom buttons")]
		[SerializeField]
		private UnityEngine.UI.Button _showCommentButton;

		[SerializeField]
		private UnityEngine.UI.Button _validateButton;

		[SerializeField]
		private TMPro.TMP_Text _validateButtonLabel;

		[SerializeField]
		private UILocalizer _validateButtonPlaceholder;

		const float SMALL_RATIO = 1.3f;
		const float LARGE_RATIO = 1.7f;

		bool _isGrid;
		List<UIPlayerQuizChoice> _choices;
		UIObservableList<QuizChoice> _observableList;
		int _selectionCount;
		bool _needAutoscroll;
		Camera _worldCamera;
		ScrollRect _scrollRect;

		bool _success;
		UIPlayerQuizFeedbackPopup _feedbackPopup;
		TextModel _feedbackModel;

		MediaElement _media;

		override protected void OnInit()
		{
			if (_sim.VR)
			{
				Destroy(GetComponent<Image>());
			}

			// Starts fully transparent; the fade-in at the end of InitDisplay makes it visible.
			gameObject.SetTransparent();

			PersistentSingleton<VTSPlayer>.Instance.OverrideStyle(this, "quiz", Model.OverrideColors.Value, Model.MainColor.Value, Model.MainContentColor.Value);

			// Grid and GridWithText use the grid view; every other display uses the list view.
			_isGrid = Model.Display == EQuizDisplay.Grid || Model.Display == EQuizDisplay.GridWithText;
			// Drag auto-scroll applies only to a reorderable list, so the camera and scroll rect
			// are fetched only then.
			_needAutoscroll = Model.ReorderMode && !_isGrid;
			if (_needAutoscroll)
			{
				_worldCamera = GetComponentInParent<Canvas>().rootCanvas.worldCamera;
				_scrollRect = _listView.GetComponent<ScrollRect>();
			}

			StartCoroutine(InitDisplay());
		}

		IEnumerator InitDisplay()
		{
			_gridView.SetActive(false); 
			_listView.SetActive(false);

			// Title
			_titleLabel.VariableTextBindOrHide(Model.Title, _topBar);

			// Question
			_questionLabel.VariableTextBindOrHide(Model.Question, _questionLabel.gameObject);

			EDevice device = _sim.LaunchInfo.Device;
			// Off desktop, the content stretches over the whole panel with equal top and bottom
			// insets: 16 on smartphone, 72 on tablet, 0 elsewhere. The frame wait lets the anchors
			// apply before anything is measured.
			if (device != EDevice.Computer)
			{
				_contentRect.anchorMin = Vector2.zero;
				_contentRect.anchorMax = Vector2.one;

				float marginBottom = 0f;
				switch (device)
                {
					case EDevice.Smartphone:
						marginBottom = 16f;
						break;
					case EDevice.Tablet:
						marginBottom = 72f;
						break;
                }

				_contentRect.offsetMax = new Vector2(_contentRect.offsetMax.x, -marginBottom);
				_contentRect.offsetMin = new Vector2(_contentRect.offsetMin.x, marginBottom);

				yield return new WaitForEndOfFrame();
			}

			// Button
			_showCommentButton.gameObject.SetActive(false);
			_showCommentButton.AddListener(ShowComments);
			// Uses the project's feedback text, or the Quiz_Feedback placeholder if there is none.
			_showCommentButton.GetComponentInChildren<TMPro.TMP_Text>().SetTextOrPlaceholder(_project.QuizFeedbackText, "Quiz_Feedback");

			_validateButton.AddListener(OnClickValidate);
			SetValidationLabel(Model.ValidateButtonText, "OK");
			// With no selection yet, the button stays disabled except in Reorder mode.
			UpdateValidateButton();

			bool displayMedia = false;
			_eyeButton.gameObject.SetActive(false);
			_playVideoButton.gameObject.SetActive(false);
			// Media shows only when the path resolves to an element. Sound gets a square panel and
			// PDF a 1.5 ratio, and both load here. Images and movies go through InitMainMedia,
			// which runs alongside this coroutine and is not awaited.
			if (!string.IsNullOrEmpty(Model.Media.Value))
			{
				_media = MediaManager.Instance.GetMediaByPath(Model.Media.Value);
				if (_media != null)
				{
					displayMedia = true;

					if (_media.Type == EMediaType.Sound || _media.Type == EMediaType.PDF)
					{
						if (_media.Type == EMediaType.Sound)
						{
							_mediaRatioFitter.aspectRatio = 1f;
						}
						else if (_media.Type == EMediaType.PDF)
						{
							_mediaRatioFitter.aspectRatio = 1.5f;
						}
							
						_mediaPanel.GetComponent<LayoutElement>().minWidth = 160f;
						_mediaDisplayer.Load(_media, null, true, false, true, true, 0.8f);
					}
					else if (_media.Type == EMediaType.Image || _media.Type == EMediaType.Movie)
					{
						StartCoroutine(InitMainMedia());
					}
				}
			}

			_mediaPanel.SetActive(displayMedia);
			// Without media and in list view the panel uses 1.3, otherwise 1.7.
			_mainRatioFitter.aspectRatio = (!displayMedia && !_isGrid) ? SMALL_RATIO : LARGE_RATIO;

			// Caps the content at 85% of the panel width. With a 1000 wide panel the limit is 850,
			// so content 900 wide and 500 high gets ratio 850 / 500 = 1.7.
			float width = this.transform.GetLocalRect().width * 0.85f;
			var contentRect = _contentRect.GetLocalRect();
			if (contentRect.width > width)
			{
				_mainRatioFitter.aspectRatio = width / contentRect.height;
			}

			GameObject choicesView = _isGrid ? _gridView : _listView;
			choicesView.SetActive(true);

			yield return new WaitForEndOfFrame();

			// Previews of the block's not-yet-loaded media are all loaded before the choices are
			// built.
			List<MediaElement> mediasToLoad = Model.GetNotLoadedMedias();
			if (mediasToLoad.Count > 0)
			{
				yield return StartCoroutine(LoadAllMediasPreviews_Coroutine(mediasToLoad));
			}

			if(_isGrid)
			{
				UpdateGrid();
				// Resizes the grid cells a frame after each resolution change; OnDestroy removes
				// this handler.
				PersistentSingleton<UnityPersistent>.Instance.OnScreenResolutionChanged += DelayedUpdateGrid;
			}

			yield return new WaitForEndOfFrame();

			// PREFAB
			string prefab = "UIPlayerQuizChoice";
			if (_isGrid && Model.ReorderMode)
			{
				prefab += "_Grid_Reorder";
			}
			else if (_isGrid && !Model.ReorderMode)
			{
				prefab += "_Grid_Selection";
			}
			else if (!_isGrid && Model.ReorderMode)
			{
				prefab += "_List_Reorder";
			}
			else if (Model.Display == EQuizDisplay.ListWithMedia)
			{
				prefab += "_List_Selection";
			}
			else
			{
				prefab += "_List_Selection_NoMedia";
			}

			_choices = new List<UIPlayerQuizChoice>();

			ToggleGroup toggleGroup = null;
			// Only single selection groups the toggles. Switch-off starts allowed so nothing is
			// preselected, and OnChoiceChecked turns it off after the first check.
			if (Model.Mode == EQuizMode.SingleSelection)
			{
				toggleGroup = gameObject.AddComponent<ToggleGroup>();
				toggleGroup.allowSwitchOff = true;
			}

			UIList list = choicesView.GetComponentInChildren<UIList>();
			if(Model.Display == EQuizDisplay.ListWithMedia || (!_isGrid && Model.ReorderMode))
            {
				list.GetComponent<VerticalLayoutGroup>().spacing = 8f;
			}

			// Builds one widget per displayed choice. Reorder widgets are draggable and get no
			// selection callback; the others are selectable and report to OnChoiceChecked. Every
			// widget calls StopAllMedias on media actions and is kept in _choices for validation.
			_observableList = list.ListBind<QuizChoice>(Block.ChoicesToDisplay, (item) =>
			{
				UIPlayerQuizChoice choice = Prefabs.Instantiate<UIPlayerQuizChoice>(prefab);

				UIObservableListItem<QuizChoice> uiItem;
				if (Model.ReorderMode)
				{
					uiItem = choice.GetComponent<UIPlayerQuizChoiceDraggable>();
					choice.Init(Model);
				}
				else
				{
					uiItem = choice.GetComponent<UIPlayerQuizChoiceSelectable>();
					choice.Init(Model, toggleGroup, OnChoiceChecked);
				}

				choice.OnMediaAction += StopAllMedias;

				_choices.Add(choice);
				return uiItem;
			}).uiObservableList;


			float contentHeight; 
			float choiceHeight;
			if (_isGrid)
			{
				float gridHeight = _gridView.GetComponent<RectTransform>().rect.height;
				GridLayoutGroup gridLayout = _gridView.GetComponent<GridLayoutGroup>();
				float rawItemHeight = gridLayout.cellSize.y;
				int cols = gridLayout.constraintCount;
				// Rows times cell height: 5 choices in 2 columns with 100-high cells give
				// ceil(2.5) * 100 = 300.
				float itemHeight = Mathf.CeilToInt(((float)Block.ChoicesToDisplay.Count) / cols) * rawItemHeight;

				// right view height = grid height
				contentHeight = gridHeight;
				// left view height = choices height
				choiceHeight = itemHeight;
			}
			else
			{
				RectTransform listRect = list.GetComponent<RectTransform>();
				// list height might be 0
				// wait for 5 frames to update layout
				for (int i = 0; i < 5 && listRect.rect.height == 0; i++)
				{
					yield return new WaitForEndOfFrame();
				}
				// Two more frames pass after the rect becomes non-zero, or after five tries,
				// before heights are read.
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();

				// right view height = list height
				float listHeight = _listView.GetComponent<RectTransform>().rect.height;
				// left view height = generated height
				float listContentHeight = listRect.rect.height;

				contentHeight = listHeight; 
				choiceHeight = listContentHeight;  
			}

			if (displayMedia)
			{
				// if display media in row
				// compare choices height to media height
				choiceHeight = Mathf.Max(choiceHeight, _mediaRatioFitter.GetComponent<RectTransform>().rect.height);
			}

			// if choices view is smaller than right (quiz) view
			if (choiceHeight < contentHeight)
			{
				// Shrinks the panel height by the gap so the content hugs the choices. With a 1000
				// x 700 content rect and a 200 gap, the ratio becomes 1000 / 501, about 2.0. Gaps
				// of 1 or less are ignored.
				float overFlow = (contentHeight - choiceHeight);
				if (overFlow > 1f)
				{
					_mainRatioFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
					_mainRatioFitter.aspectRatio = _contentRect.rect.width / (_contentRect.rect.height - overFlow + 1f);
				}
			}

			// Fades and scales the panel in over 0.3 s, fades the choices in after 0.45 s, then
			// plays the question's voice-over.
			Tweener.Begin(gameObject, 0.3f)
				 .Visible()
				.Smooth();

			_contentRect.SetLocalScale(0.92f);
			Tweener.Begin(_contentRect.gameObject, 0.3f)
				.Scale(1f)
				.Smooth();

			choicesView.SetTransparent();
			Tweener.Begin(choicesView, 0.4f)
				 .Visible()
				.Smooth()
				.SetDelay(0.45f)
				.SetCallback(() =>
				{
					VoiceOverPlayer.PlayVoice(gameObject, Model.Question, Model.QuestionSpeakerID);
				});

		}

		/// <summary>
		/// Stops media on every widget except the one whose choice acted.
		/// </summary>
		void StopAllMedias(QuizChoice choice)
        {
			foreach (UIPlayerQuizChoice other in _choices)
			{
				if (other.Item != choice)
				{
					other.StopMedia();
				}
			}
		}

		/// <summary>
		/// Runs on each toggle change: the counter goes up on check and down on uncheck. In single
		/// selection, once a choice is checked the group no longer allows an empty selection.
		/// </summary>
		void OnChoiceChecked(bool value)
		{
			if (value && Model.Mode == EQuizMode.SingleSelection)
			{
				ToggleGroup group;
				if (gameObject.TryGetComponent(out group))
				{
					group.allowSwitchOff = false;
				}
			}

			_selectionCount = value ? _selectionCount + 1 : _selectionCount - 1;
			UpdateValidateButton();
		}

		void UpdateValidateButton()
		{
			// you can validate quiz if every item is sorted or there is at least one item selected
			_validateButton.interactable = Model.Mode == EQuizMode.Reorder || _selectionCount > 0;
		}

		/// <summary>
		/// Binds the label to the text model and shows it only when the bound text is non-empty;
		/// otherwise the placeholder key is shown instead.
		/// </summary>
		void SetValidationLabel(TextModel target, string placeholderKey)
		{
			_validateButtonLabel.ForceDestroyAllBinds();
			_validateButtonLabel.LocalizedContentBind(target);

			_validateButtonPlaceholder.Set(placeholderKey, "APP");

			bool hasSpecificValidateLabel = _validateButtonLabel.text != "";
			_validateButtonLabel.SetActive(hasSpecificValidateLabel);
			_validateButtonPlaceholder.SetActive(!hasSpecificValidateLabel);
		}

		/// <summary>
		/// Movies show only their preview image; images load in full. When a texture results, a
		/// zoom or play button is shown outside VR (zoom also needs AllowZoom), and both open the
		/// media fullscreen.
		/// </summary>
		IEnumerator InitMainMedia()
        {
			Texture texture = _mediaDisplayer.RawImage.texture;

			if (_media.Type == EMediaType.Movie)
			{
				// load small movie preview image
				yield return MediaManager.Instance.LoadPreview(_media);
				texture = _media.preview;
				_mediaDisplayer.SetImage(texture);
            }
            else
            {
				// load full size image
				yield return MediaManager.Instance.LoadMedia(_media);
				_mediaDisplayer.SetImage(_media);
				texture = _mediaDisplayer.RawImage.texture;
			}

			if (texture != null)
			{
				if (_media.Type == EMediaType.Image)
				{
					_eyeButton.gameObject.SetActive(!_vr && Model.AllowZoom.Value);
					_eyeButton.AddListener(EnlargeMedia);
				}
                else
                {
					_playVideoButton.gameObject.SetActive(!_vr);
					_playVideoButton.AddListener(EnlargeMedia);
				}

				// The displayer keeps the true ratio, while the panel ratio is clamped to 1 to
				// 16/9. A 0.75 portrait becomes 1, 4:3 stays 1.33, and 21:9 becomes 1.78.
				float ratio = (float)texture.width / texture.height;
				var aspectFitter = _mediaDisplayer.GetComponent<AspectRatioFitter>();
				aspectFitter.aspectRatio = ratio;

				ratio = Mathf.Clamp(ratio, 1f, 16f/9f);
				_mediaRatioFitter.aspectRatio = ratio;
			}
		}

		IEnumerator LoadAllMediasPreviews_Coroutine(List<MediaElement> medias)
		{
            foreach (MediaElement media in medias)
            {
                yield return MediaManager.Instance.LoadPreview(media);
            }
        }

		private void Update()
		{
			if(_choices == null)
            {
				return;
            }

			// if the user is dragging an item, we auto adjust the scroll view (list only)
			if (_needAutoscroll)
            {
				// While any choice is dragged, the pointer is mapped to world space and the scroll
				// view is nudged near its edges.
				if(_choices.ContainsOne(a => a.Dragging))
                {
					Vector2 p = (Vector2)_worldCamera.ScreenToWorldPoint(InputManager.ControlPos);

					float tMargin = 1f;
					float bMargin = 1f;

					UIAutoScrollUtils.TryAutoScroll(_scrollRect, p, tMargin, bMargin, true, false, false);
				}
			}

            // On desktop without XR, releasing every button ends any drag still marked active.
            if (Model.ReorderMode && !AppInfos.MobileDevice && !AppInfos.OpenXR && !PersistentSingleton<InputManager>.Instance.ButtonPressed())
            {
				EnsureNoItemIsDragged();
			}
		}

        private void EnsureNoItemIsDragged()
        {
			foreach(UIPlayerQuizChoice choice in _choices)
            {
                if (choice.Dragging) // can be lost during a FPS drop
                {
					choice.StopDrag();
				}
            }
		}

        void DelayedUpdateGrid()
		{
			StartCoroutine(WaitForUpdateGrid());
		}

		IEnumerator WaitForUpdateGrid()
		{
			yield return new WaitForEndOfFrame();
			UpdateGrid();
		}

		void UpdateGrid()
		{
			Model.SetGridCellsDimensions(_gridView.GetComponent<GridLayoutGroup>());
		}

		void EnlargeMedia()
		{
			ShowFullscreenMedia(_media);
		}

		void OnClickValidate()
		{
			// Every widget is told of validation before scoring.
			foreach (UIPlayerQuizChoice choice in _choices)
			{
				choice.OnQuizValidated();
			}

			int totalScore = 0;
			// Only the score checks below clear this, so it stays true when scoring is off.
			_success = true;
			bool enableScore = Model.EnableScore.Value;

			// get choices indexes
			List<int> validIndexes = new List<int>();
			if (Model.ReorderMode)
			{
				// REORDER
				int currentIndex = -1;

				List<object> orderList = new List<object>();
				foreach (IPlayerQuizChoiceObservableItem item in _observableList.Widgets)
				{
					// Widgets are read in display order, and success needs strictly increasing
					// model indexes; 0, 2, 1 fails at 1. The stored order is 1-based, so 0, 1, 2
					// is saved as 1, 2, 3.
					int index = item.PlayerQuizChoice.ModelIndex;

					if (index <= currentIndex)
					{
						_success = false;
					}

					currentIndex = index;

					validIndexes.Add(index);
					orderList.Add(index + 1);
				}

				if(enableScore)
                {
					// The good or wrong order score list goes into the total, the skill scores and
					// one SCORM interaction.
					ListData scores = _success ? Model.GoodOrderScores : Model.WrongOrderScores;
					totalScore = ScoreData.GetScoreSum(PersistentSingleton<VTSEngine>.Instance.Scenario, scores);
					_sim.CurrentGame.AddSkillScores(scores);
					_sim.CurrentGame.AddScormInteraction(Block, scores, "-", _success ? "CORRECT" : "WRONG", "QUIZ: " + _titleLabel.text, EInteractionType.choice);
				}
				
				if (Model.OrderVariableName.HasValue)
				{
					_sim.AssignVariable(Block, Model.OrderVariableName, orderList, true);
				}
			}
			else
			{
				// not reorder
				if(enableScore)
                {
					foreach (UIPlayerQuizChoice choice in _choices)
					{
						// A selected choice scoring 0 or less fails the quiz; in multi selection,
						// an unselected choice with a positive score fails it too.
						if (choice.Selected)
						{
							_sim.CurrentGame.AddSkillScores(choice.Item.Scores);
							totalScore += choice.TotalScore;
							if (choice.TotalScore <= 0)
							{
								_success = false;
							}

							// Grid answers are identified by model index and others by choice
							// text; the choice number sent is 1-based.
							string id = Model.Display == EQuizDisplay.Grid ? choice.ModelIndex.ToString() : choice.Item.Text.GetText(true).Value;
							_sim.CurrentGame.AddScormInteraction(Block, choice.Item.Scores, (choice.ModelIndex + 1).ToString(), id, "QUIZ: " + _titleLabel.text, EInteractionType.choice);
						}
						else if (choice.TotalScore > 0 && Model.Mode == EQuizMode.MultiSelection)
						{
							// not selected but should be in multi selection as its score is > 0
							_success = false;
						}
					}
				}

				HashSet<QuizChoice> selectedChoices = new HashSet<QuizChoice>();
				foreach (UIPlayerQuizChoice choice in _choices)
				{
					if (choice.Selected)
					{
						Block.AlreadySelectedChoices.Add(choice.ModelIndex);
						selectedChoices.Add(choice.Item);
						validIndexes.Add(choice.ModelIndex);
					}
				}

                // Every model choice with a flag name gets that variable set to whether it was
                // selected.
                foreach (QuizChoice choice in Model.Choices)
                {
					if (!string.IsNullOrEmpty(choice.SelectedFlag.Value))
					{
						bool value = selectedChoices.Contains(choice);
                        _sim.AssignVariable(Block, choice.SelectedFlag, value, true);
					}
                }
			}

			_sim.AddGameEvent(new GameEvent(Block, "quiz", validIndexes));

			if(enableScore)
            {
				_sim.PlayScore(_validateButton.transform.position, totalScore);
			}

			bool waitForFeedbackPopup = false;
			if(enableScore)
			{
				_feedbackModel = _success ? Model.GoodComment : Model.WrongComment;
				// The popup appears only outside VR and when the feedback text is non-empty.
				waitForFeedbackPopup = !_vr && !string.IsNullOrEmpty(_feedbackModel.GetText(true).Value);
				if (waitForFeedbackPopup)
				{
					_showCommentButton.gameObject.SetActive(true);
					ShowComments();
				}
			}
			

            // With answers shown the quiz stays open, and the button becomes a continue button
            // that exits on the next click.
            if (enableScore && Model.ShowAnswers.Value)
			{
				_validateButton.onClick.RemoveListener(OnClickValidate);
				_validateButton.AddListener(ExitQuiz);
				SetValidationLabel(Model.ContinueButtonText, "Simulator_Continue");
			}
			else
			{
				// Reached only when answers are hidden, so ShowComments has hooked ExitQuiz to the
				// popup's close; exiting waits for it.
				if (waitForFeedbackPopup)
				{
					return;
				}

				_validateButton.interactable = false;
				ExitQuiz();
			}
		}

		void ShowComments()
		{
			if (_feedbackPopup == null)
			{
				_feedbackPopup = Prefabs.Instantiate<UIPlayerQuizFeedbackPopup>();
                StringData speakerID = _success ? Model.GoodCommentSpeakerID : Model.WrongCommentSpeakerID;

                _feedbackPopup.Init(_success, _feedbackModel, speakerID);

				if (!Model.ShowAnswers.Value)
				{
					// Exit animation on close if no answers are displayed
					_feedbackPopup.ClosedWithBackground = false;
					_feedbackPopup.OnCloseAnimationEndEvent += ExitQuiz;
				}
			}
		}

		void CloseComments()
        {
			if(_feedbackPopup != null)
            {
				_feedbackPopup.Close();
				_feedbackPopup = null;
			}
        }

		void ExitQuiz()
        {
			_validateButton.interactable = false;
			ExitAnimation();
		}

		void ExitAnimation()
		{
			// Raycasts are turned off so the fading panel takes no more clicks; outputs fire after
			// the 0.3 s fade.
			gameObject.DeactivateRaycast();
			Tweener.Begin(gameObject, 0.3f)
				.Hidden()
				.Smooth()
				.SetCallback(TriggerOutputs);
		}

		/// <summary>
		/// SingleOutput always uses output 0. Otherwise, any mode but single selection uses 0 for
		/// success and 1 for failure. Single selection uses the selected choice's position in
		/// Model.Choices.
		/// </summary>
		private void TriggerOutputs()
        {
			if (Model.SingleOutput.Value)
            {
				TriggerOutputWithOffset(0);
			}
			else
			{
				if (Model.Mode != EQuizMode.SingleSelection)
				{
					if (_success)
					{
						TriggerOutputWithOffset(0);
					}
					else
					{
						TriggerOutputWithOffset(1);
					}
				}
				else
				{
					// Or depends on which choice was chosen, if there is one trigger it
					UIPlayerQuizChoice selectedChoice = _choices.Find(a => a.Selected);
					for (int i = 0; i < Model.Choices.Count; i++)
					{
						if (Model.Choices[i] == selectedChoice.Item)
						{
							TriggerOutputWithOffset(i);
							return;
						}
                    }
				}
			}
		}

        void TriggerOutputWithOffset(int index)
        {
			// When the model needs an output for no remaining choice, every index moves up by one,
			// so 0 becomes 1.
			if(Model.NeedOutputIfNoRemainingChoice())
            {
				index++; 
            }

			Block.TriggerOutput(index);
        }

		public override void Interrupt()
		{
			// Destroying the object runs OnDestroy, which closes the popup and removes the
			// resolution handler.
			Destroy(gameObject);
		}

		void OnDestroy()
		{
			CloseComments();
			if (_isGrid && PersistentSingleton<UnityPersistent>.Exists)
			{
				PersistentSingleton<UnityPersistent>.Instance.OnScreenResolutionChanged -= DelayedUpdateGrid;
			}
		}
	}
}
