/*
 * Runs one pairing exercise: it builds a left and a right column of item widgets from the block's
 * pairs and traps, lets the player draw links between them through the shared link manager, and
 * grades the links when Validate is pressed. Widget lists are filled in a coroutine one frame
 * after init, and item heights are recomputed after each layout pass and on every screen
 * resolution change. Grading records scores, SCORM interactions, flag variables and a "pair" game
 * event. After grading, the player can switch between their own coloured links and generated
 * correction links, and leaving triggers output 0 on success or 1 on failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.SP.Scorm;
using TMPro;
using UnityEngine.UI;
using SYDENOR.VTS.PL.Medias;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIPairingPlayer : UIPlayerBlock<PlayerPairingBlock, PairingBlock>
    {
        #region Init


        /// <summary>
        /// Shared duration for the panel fade in and out and for the button visibility tweens.
        /// </summary>
        private const float ANIM_DURATION = 0.3f;

        [SerializeField]
        private UIBackgroundMedia _backgroundMedia;
        [SerializeField]
        private TMP_Text _questionLabel;
        
        /// <summary>
        /// Filled in InitContent, so it stays null until the first end of frame after OnInit.
        /// </summary>
        private List<UIPairingPlayerItem> _leftWidgets;
        [SerializeField]
        private RectTransform _leftColumnContainer;

        private List<UIPairingPlayerItem> _rightWidgets;
        [SerializeField]
        private RectTransform _rightColumnContainer;

        [SerializeField]
        private UIPairingLinkManager _linkManager;

        /// <summary>
        /// Set by GeneratePostGameInfos and read later by AnimateButtons and TriggerOutput, so
        /// those must only run after grading.
        /// </summary>
        private bool _success;
        
        /// <summary>
        /// Both buttons are hidden instantly and the validate button only becomes visible once
        /// OnLinkAdded sees enough links. The panel starts at alpha 0 and fades in, and the voice
        /// over only starts when the fade ends.
        /// </summary>
        protected override void OnInit()
        {
            _backgroundMedia.SetMediaInfo(Model.BackgroundMedia);
            _questionLabel.LocalizedContentBind(Model.Instruction);
            _linkManager.OnLinkAdded += OnLinkAdded;

            StartCoroutine(InitContent());
            _validateButton.AddListener(OnValidateClicked);
            _correctionButton.AddListener(SwitchCorrectionState);

            SetButtonLabel(_validateButton, _project.ValidateButtonText, VALIDATE_KEY);
            SetButtonState(_validateButton, false, true);
            SetButtonState(_correctionButton, false, true);

            CanvasGroup group = gameObject.GetOrAddComponent<CanvasGroup>();
            group.blocksRaycasts = true;
            group.alpha = 0f;
            Tweener.Begin(gameObject, ANIM_DURATION).Visible().Smooth().SetCallback(PlayVoiceOver);

            // Unsubscribed in OnDestroy so a destroyed player does not keep receiving resolution
            // events.
            PersistentSingleton<UnityPersistent>.Instance.OnScreenResolutionChanged += ResetItemHeights;
        }

        private void PlayVoiceOver()
        {
            VoiceOverPlayer.PlayVoice(gameObject, Model.Instruction, Model.VoiceOverID);
        }
        private IEnumerator InitContent()
        {
            // Waits a frame so the column containers have a laid out size before widgets are
            // created and sized.
            yield return new WaitForEndOfFrame();

            _leftWidgets = new List<UIPairingPlayerItem>();
            _rightWidgets = new List<UIPairingPlayerItem>();

            string roundSuffix = typeof(UIPairingPlayerItem).Name;
            if (Model.DisplayShape.Value)
            {
                roundSuffix += "_round";
            }


            // True when any pair or trap uses text, and passed to every item as its text display
            // flag, so all items show their text area or none do.
            bool displayMedia = Model.Pairs.ContainsOne(A => A.UseText) || Model.Traps.ContainsOne(A => A.UseText);

            // Each pair gives one source widget on the left and one target widget on the right.
            // The right widget is matched later by comparing its Item with the pair's RightPart.
            foreach (PairingAnswer infos in Model.Pairs)
            {
                UIPairingPlayerItem widget = Prefabs.Instantiate<UIPairingPlayerItem>(roundSuffix);
                widget.Init(infos.LeftPart, false, _linkManager, displayMedia);
                widget.OnMediaAction += StopAllMedias;

                _leftWidgets.Add(widget);


                widget = Prefabs.Instantiate<UIPairingPlayerItem>(roundSuffix);
                widget.Init(infos.RightPart, true, _linkManager, displayMedia);
                widget.OnMediaAction += StopAllMedias;

                _rightWidgets.Add(widget);
            }

            // Only a trap's LeftPart is shown, in one column chosen for all traps by TrapsLocation
            // (true means right). Trap widgets are not subscribed to OnMediaAction.
            foreach (PairingAnswer infos in Model.Traps)
            {
                UIPairingPlayerItem widget = Prefabs.Instantiate<UIPairingPlayerItem>(roundSuffix);
                bool displayOnRight = Model.TrapsLocation.Value;
                widget.Init(infos.LeftPart, displayOnRight, _linkManager, displayMedia);

                if (displayOnRight)
                {
                    _rightWidgets.Add(widget);
                }
                else
                {
                    _leftWidgets.Add(widget);
                }
            }

            // Each column is shuffled on its own, so with mode Left the right column keeps model
            // order.
            if (Model.RandomMode.Value == EPairingRandomMode.Left || Model.RandomMode.Value == EPairingRandomMode.Both)
            {
                _leftWidgets.Shuffle();
            }
            if (Model.RandomMode.Value == EPairingRandomMode.Right || Model.RandomMode.Value == EPairingRandomMode.Both)
            {
                _rightWidgets.Shuffle();
            }

            // Called before the widgets are parented, but the heights are applied only after the
            // coroutine's end of frame wait.
            ResetItemHeights();

            foreach (UIPairingPlayerItem item in _leftWidgets)
            {
                _leftColumnContainer.AddChildNormalized(item);
                item.transform.localEulerAngles = Vector3.zero;
            }
            foreach (UIPairingPlayerItem item in _rightWidgets)
            {
                _rightColumnContainer.AddChildNormalized(item);
                item.transform.localEulerAngles = Vector3.zero;
            }
        }

        private void ResetItemHeights()
        {
            StartCoroutine(ResetItemHeights_coroutine());
        }
        /// <summary>
        /// Sizes every item so all rows fit the shorter column. For example, an inner height of 600
        /// with 4 pairs and 1 trap gives count 5 and height 600 / 6 = 100. The clamp keeps it at
        /// 100, and spacing becomes min(100 / 4, 48) = 25.
        /// </summary>
        private IEnumerator ResetItemHeights_coroutine()
        {
            yield return new WaitForEndOfFrame();

            VerticalLayoutGroup leftGroup = _leftColumnContainer.GetComponent<VerticalLayoutGroup>();
            VerticalLayoutGroup rightGroup = _rightColumnContainer.GetComponent<VerticalLayoutGroup>();

            // Counts all traps even though they sit in only one column, so both columns use the
            // same row height.
            int count = Model.Pairs.Count + Model.Traps.Count;
            float minSize = Mathf.Min(_leftColumnContainer.rect.height - leftGroup.padding.top - leftGroup.padding.bottom, _rightColumnContainer.rect.height - rightGroup.padding.top - rightGroup.padding.bottom);
            float height = minSize / (count + 1);
            height = Mathf.Clamp(height, 30, 100);
            // With a count of 1 the float division by zero gives infinity, and the Min turns it
            // into 48.
            float spacing = Mathf.Min(height / (count - 1), 48);

            leftGroup.spacing = rightGroup.spacing = spacing;

            // Outer edges get half the item height and the inner edges facing the links get a
            // fixed 36.
            leftGroup.padding.left = rightGroup.padding.right = Mathf.RoundToInt(height / 2);
            leftGroup.padding.right = rightGroup.padding.left = Mathf.RoundToInt(36);


            foreach (UIPairingPlayerItem item in _leftWidgets)
            {
                item.SetHeight(height);
            }
            foreach (UIPairingPlayerItem item in _rightWidgets)
            {
                item.SetHeight(height);
            }

            // Waits another frame so the new heights are laid out before the link endpoints are
            // re-placed on the moved snippets.
            yield return new WaitForEndOfFrame();

            foreach (UIPairingLink link in _linkManager.Links)
            {
                link.UpdatePlacement();
            }
            foreach (UIPairingLink link in _correctionLinks)
            {
                link.UpdatePlacement();
            }
        }
        #endregion

        #region Interaction
        [SerializeField]
        private Button _validateButton;
        [SerializeField]
        private Button _correctionButton;

        private const string VALIDATE_KEY = "Validate";
        private const string CONTINUE_KEY = "Continue";
        private const string SEECORRECTION_KEY = "Block_SeeCorrection";
        private const string SEEERRORS_KEY = "Block_SeeErrors";

        /// <summary>
        /// Created empty at construction so ResetItemHeights can iterate it before any correction
        /// link exists.
        /// </summary>
        private List<UIPairingLink> _correctionLinks = new List<UIPairingLink>();

        public Button ValidateButton => _validateButton;
        public Button CorrectionButton => _correctionButton;

        /// <summary>
        /// The validate button is shown once there are at least as many links as pairs. Trap links
        /// also count toward this.
        /// </summary>
        private void OnLinkAdded()
        {
            SetButtonState(_validateButton, _linkManager.Links.Count >= Model.Pairs.Count);
        }

        private enum EDisplayState
        {
            Game,
            Errors,
            Answers
        }
        private EDisplayState _state = EDisplayState.Game;
        /// <summary>
        /// The first press grades the answers. With ShowAnswers it then moves to the error view;
        /// without it, it leaves directly. Any later press, made while the button reads Continue,
        /// leaves.
        /// </summary>
        private void OnValidateClicked()
        {
            if (_state == EDisplayState.Game)
            {
                GeneratePostGameInfos();
                if (Model.ShowAnswers.Value)
                {
                    SetDisplayState(EDisplayState.Errors);
                    AnimateButtons();
                }
                else
                {
                    ExitAnimation();
                }
            }
            else
            {
                ExitAnimation();
            }
        }
        /// <summary>
        /// Only toggles between the two correction views; presses while still in Game do nothing.
        /// </summary>
        private void SwitchCorrectionState()
        {
            if (_state == EDisplayState.Errors)
            {
                SetDisplayState(EDisplayState.Answers);
            }
            else if (_state == EDisplayState.Answers)
            {
                SetDisplayState(EDisplayState.Errors);
            }
        }
        private void SetDisplayState(EDisplayState newState)
        {
            _state = newState;
            if (newState == EDisplayState.Answers)
            {
                DisplayCorrections(true);
            }
            else if (newState == EDisplayState.Errors)
            {
                DisplayCorrections(false);
            }
        }

        /// <summary>
        /// Locks all items and grades every pair, then every trap placed on the left. Each checked
        /// entry appends one value to performReturn: the linked right item's index, or -1 when the
        /// left item has no link. Scoring is either per link, when GlobalScore is off, or one
        /// global entry based on _success.
        /// </summary>
        private void GeneratePostGameInfos()
        {
            foreach (UIPairingPlayerItem item in _leftWidgets)
            {
                item.SetInteractable(false);
            }
            foreach (UIPairingPlayerItem item in _rightWidgets)
            {
                item.SetInteractable(false);
            }

            _success = true;

            int totalScore = 0;
            List<int> performReturn = new List<int>();
            // Picks the good or wrong skill scores, adds them to the current game and records a
            // SCORM matching interaction. The text has the form "PAIRING: <question>", with the
            // linked item names in parentheses when given. The summed score goes into totalScore
            // for the final PlayScore.
            void AddScore(bool valid, string interaction)
            {
                ListData relatedScores = valid ? Model.GoodGeneralScore : Model.WrongGeneralScore;
                _sim.CurrentGame.AddSkillScores(relatedScores);
                string text = $"PAIRING: {_questionLabel.text}";
                if (!string.IsNullOrEmpty(interaction))
                {
                    text = text + $" ({interaction})";
                }
                _sim.CurrentGame.AddScormInteraction(Block, relatedScores, "-", valid ? "CORRECT" : "WRONG", text, EInteractionType.matching);

                totalScore += ScoreData.GetScoreSum(VTSEngine.Instance.Scenario, relatedScores);
            }

            // Finds the link touching this answer's left widget and judges the item at its other
            // end with the given predicate. A missing link counts as invalid without scoring or
            // colouring.
            bool CheckAnswer(PairingAnswer answer, System.Func<PairingAnswer.PairingItem, bool> validation)
            {
                var leftWidget = _leftWidgets.Find(A => A.Item == answer.LeftPart);
                bool valid = false;

                var link = _linkManager.Links.Find(L => L.Contains(leftWidget.Snippet));
                if (link == null)
                {
                    performReturn.Add(-1);
                }
                else
                {
                    // Links can be stored in either direction, so the other end is whichever
                    // snippet is not the left widget's.
                    UIPairingSnippet right = link.Source == leftWidget.Snippet ? link.Target : link.Source;

                    var rightWidget = _rightWidgets.Find(W => W.Snippet == right);

                    valid = validation(rightWidget.Item);
                    
                    if (Model.EnableScore.Value && !Model.GlobalScore.Value)
                    {
                        AddScore(valid, $"{leftWidget.GetInfoName()} <=> {rightWidget.GetInfoName()}");
                    }
                    if (Model.ShowAnswers.Value)
                    {
                        link.SetColor(valid ? VTSStyles.CorrectColor : VTSStyles.WrongColor);
                    }
                    performReturn.Add(GetItemIndex(rightWidget.Item));

                    if (Model.ShowAnswers.Value)
                    {
                        leftWidget.SuccessState = valid ? UIPairingPlayerItem.ESuccessState.OK : UIPairingPlayerItem.ESuccessState.Wrong;
                    }
                }

                return valid;
            }

            for (int i = 0; i < Model.Pairs.Count; i++)
            {
                PairingAnswer answer = Model.Pairs[i];
                // A pair is correct only when its left item is linked to its own RightPart, so one
                // wrong or missing link makes _success false.
                bool valid = CheckAnswer(answer, item => item == answer.RightPart);
                _success &= valid;

                if (!string.IsNullOrEmpty(answer.FlagName.Value))
                {
                    _sim.AssignVariable(Block, answer.FlagName, valid);
                }
            }

            // Left-side traps are checked with a predicate that is always false, so any link from
            // them is scored and coloured as wrong. The result does not change _success.
            // Right-side traps only make a pair fail when a pair links to them.
            if (!Model.TrapsLocation.Value)
            {
                for (int i = 0; i < Model.Traps.Count; i++)
                {
                    PairingAnswer answer = Model.Traps[i];
                    CheckAnswer(answer, item => false);
                }
            }


            // Correction links show the expected pairing for every pair. The ones the player
            // already got right are coloured as correct, and the rest are white.
            if (Model.ShowAnswers.Value && !_success)
            {
                foreach (PairingAnswer answer in Model.Pairs)
                {
                    UIPairingPlayerItem leftWidget = _leftWidgets.Find(A => A.Item == answer.LeftPart);
                    UIPairingPlayerItem rightWidget = _rightWidgets.Find(A => A.Item == answer.RightPart);

                    UIPairingLink link = _linkManager.CreateLink(leftWidget.Snippet, rightWidget.Snippet);
                    link.SetColor(leftWidget.SuccessState == UIPairingPlayerItem.ESuccessState.OK ? VTSStyles.CorrectColor : Color.white);
                    _correctionLinks.Add(link);
                }
            }


            if (Model.EnableScore.Value)
            {
                if (Model.GlobalScore.Value)
                {
                    AddScore(_success, "");
                }
                _sim.PlayScore(transform.position, totalScore);
            }

            // Sent even when scoring is disabled.
            _sim.AddGameEvent(new GameEvent(Block, "pair", performReturn));
        }
        /// <summary>
        /// The button label names the other view, so while answers are shown it offers "see
        /// errors". All links are hidden first and only the selected set is shown again.
        /// </summary>
        private void DisplayCorrections(bool isShowingAnswer)
        {
            void SetDisplay(List<UIPairingLink> list, bool show)
            {
                foreach (UIPairingLink link in list)
                {
                    link.gameObject.SetActive(show);
                }
            }

            if (isShowingAnswer)
            {
                SetButtonLabel(_correctionButton, _project.SeeErrorsButtonText, SEEERRORS_KEY);
            }
            else
            {
                SetButtonLabel(_correctionButton, _project.SeeCorrectionButtonText, SEECORRECTION_KEY);
            }

            SetDisplay(_linkManager.Links, false);
            SetDisplay(_correctionLinks, false);

            SetDisplay(isShowingAnswer ? _correctionLinks : _linkManager.Links, true);


            // Left items whose link was not correct lose their icon (Unknown) in the answer view
            // and show Wrong in the error view. Correct items keep OK in both views.
            foreach (UIPairingLink link in _linkManager.Links)
            {
                UIPairingPlayerItem leftWidget = _leftWidgets.Find(A => A.Snippet == link.Source || A.Snippet ==  link.Target);
                if (leftWidget.SuccessState != UIPairingPlayerItem.ESuccessState.OK)
                {
                    leftWidget.SuccessState = isShowingAnswer ? UIPairingPlayerItem.ESuccessState.Unknown : UIPairingPlayerItem.ESuccessState.Wrong;
                }
            }
        }

        /// <summary>
        /// Returns the pair index for either side of a pair, otherwise the trap index offset by the
        /// pair count, otherwise -1. For example, with 3 pairs, Traps[1] maps to 4.
        /// </summary>
        private int GetItemIndex(PairingAnswer.PairingItem item)
        {
            int index = Model.Pairs.IndexOf(A => A.LeftPart == item || A.RightPart == item);
            if (index == -1)
            {
                index = Model.Traps.IndexOf(A => A.LeftPart == item);
                if (index != -1)
                {
                    index += Model.Pairs.Count;
                }
            }
            return index;
        }

        /// <summary>
        /// The source item is skipped, so a null source (as sent by an item's Enlarge) stops every
        /// item.
        /// </summary>
        private void StopAllMedias(UIPairingPlayerItem source)
        {
            List<UIPairingPlayerItem> allitems = new List<UIPairingPlayerItem>();
            allitems.AddRange(_leftWidgets);
            allitems.AddRange(_rightWidgets);

            foreach (UIPairingPlayerItem item in allitems)
            {
                if (item != source)
                {
                    item.StopMedia();
                }
            }
        }

        /// <summary>
        /// Uses the project's text when it is non-empty, otherwise the localized placeholder key.
        /// Buttons without a TMP_Text child are left untouched.
        /// </summary>
        private void SetButtonLabel(Button button, TextModel model, string placeholderKey)
        {
            TMP_Text label = button.GetComponentInChildren<TMP_Text>();
            if (label == null)
            {
                return;
            }

            string labelText = model?.GetText(true).Value;
            label.text = string.IsNullOrEmpty(labelText) ? Loc.Get(placeholderKey) : labelText;
        }

        /// <summary>
        /// Returns the visibility tween so callers can chain a callback. With instant, the duration
        /// is 0.
        /// </summary>
        private Tweener SetButtonState(Button button, bool state, bool instant = false)
        {
            button.interactable = state;
            button.gameObject.SetBlocksRaycasts(state);
            return Tweener.Begin(button.gameObject, instant ? 0 : ANIM_DURATION, true)
                            .Smooth().Visibility(state);
        }
        /// <summary>
        /// On success only the validate label changes to Continue and the correction button stays
        /// hidden. Otherwise the validate button fades out, is relabelled and moved to a right
        /// pivot, and then fades back in together with the correction button.
        /// </summary>
        private void AnimateButtons()
        {
            if (_success)
            {
                SetButtonLabel(_validateButton, _project.ContinueButtonText, CONTINUE_KEY);
                return;
            }

            SetButtonState(_validateButton, false).SetCallback(() =>
            {
                SetButtonLabel(_validateButton, _project.ContinueButtonText, CONTINUE_KEY);

                RectTransform button = _validateButton.GetComponent<RectTransform>();
                button.SetPivotX(1);
                button.SetLocalX(-8);
                SetButtonState(_validateButton, true);
                SetButtonState(_correctionButton, true);
            });
        }

        /// <summary>
        /// Inputs are disabled before the fade so nothing can be clicked while it runs. The block
        /// output is only triggered when the fade completes.
        /// </summary>
        private void ExitAnimation()
        {
            _validateButton.SetInteractable(false);
            _correctionButton.SetInteractable(false);
            gameObject.DeactivateRaycast();
            Tweener.Begin(gameObject, ANIM_DURATION).Hidden().Smooth().SetCallback(TriggerOutput);
        }
        private void TriggerOutput()
        {
            Block.TriggerOutput(_success ? 0 : 1);
        }

        public override void Interrupt()
        {
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Only touches the singleton when it still exists, so destruction during teardown does
            // not depend on it.
            if (PersistentSingleton<UnityPersistent>.Exists)
            {
                PersistentSingleton<UnityPersistent>.Instance.OnScreenResolutionChanged -= ResetItemHeights;
            }
        }
        #endregion
    }
}
