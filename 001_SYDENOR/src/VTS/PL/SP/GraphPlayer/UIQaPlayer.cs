/*
 * Displays a question/answer block, lets the player pick replies, then plays the resulting
 * dialogue and picks an output. OnInit shows either a list of category buttons or, with one
 * category or in VR, the first category's replies directly. FillReplies builds reply items from
 * the block's display orders and RepliesInfo. OnReplySelectionChanged tracks picks against
 * MinSelection and MaxSelection, and Validate records them in the block, sets flags and starts
 * TalkingCoroutine. OnTalkEnded then either closes the panel and fires an output, or in Loop mode
 * clears the selection and shows the panel again for another round.
 */
using SYDENOR.VTS.Avatars;
using SYDENOR.VTS.Graphs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIQaPlayer : UIPlayerBlock<PlayerQaBlock, QaBlock>
    {
        [SerializeField] CanvasGroup _content;

        [Header("Title")]
        [SerializeField] GameObject _titleContainer;
        [SerializeField] TMP_Text _titleLabel;

        [Header("Categories")]
        [SerializeField] CanvasGroup _categoriesPanel;
        [SerializeField] RectTransform _categoriesList;

        [Header("Replies")]
        [SerializeField] CanvasGroup _repliesPanel;
        [SerializeField] RectTransform _repliesList;
        [SerializeField] Scrollbar _repliesScrollbar;
        [SerializeField] Button _returnButton;
        [SerializeField] TMP_Text _returnLabel;

        [Header("Validation")]
        [SerializeField] RectTransform _validatePanel;
        [SerializeField] Button _validateButton;
        [SerializeField] GameObject _selectedCountContainer;
        [SerializeField] TMP_Text _selectedCountLabel;

        public UIQaReplyPlayer CurrentVoicePlayer { get; set; }

        /// <summary>
        /// Items of the category currently shown only; rebuilt by FillReplies.
        /// </summary>
        List<UIQaReplyPlayer> _displayedReplies;
        /// <summary>
        /// Picks of the current round, possibly spanning several categories; cleared when a Loop
        /// round restarts.
        /// </summary>
        List<QaReplyInfo> _selectedChoices;
        /// <summary>
        /// Set when MaxSelection picks are made; unselected items are then disabled.
        /// </summary>
        bool _maxSelectionReached;
        /// <summary>
        /// Set from validation until the next round; it disables every item.
        /// </summary>
        bool _locked;
        QaCategory _currentCategory;

        int _selectionTotalScore;
        int _notAlreadySelectedTotalScore;
        int _validationCount;
        /// <summary>
        /// Raised while items are reset so that their selection events are ignored.
        /// </summary>
        bool _reseting;


        const float SHOW_ANIM_DURATION = 0.5f;
        const float CATEGORIES_ANIM_DURATION = 0.2f;
        /// <summary>
        /// Horizontal offset, in local units, by which hidden category and reply panels are pushed
        /// aside.
        /// </summary>
        const float TRANSLATION = 64;


        Coroutine _routineTalking;


        #region Init

        protected override void SetPositionInUI()
        {
            if (_vr)
            {
                Vector2 size = new Vector2(400, 500);
                VTSAvatar avatar = GetMainTargetAvatar();
                if (avatar != null)
                {
                    // World-space placement near the avatar of the first reply target;
                    // LookAtPlayerHorizontal then orients the panel.
                    Vector3 pos = avatar.GetPositionForVRUI(_sim.PlayerTransform, 0.4f, 0.25f);

                    Canvas canvas = this.gameObject.GetOrAddComponent<Canvas>();
                    canvas.GetComponent<RectTransform>().sizeDelta = size;
                    canvas.transform.SetLocalScale(0.0014f);
                    // Pivot at top center, so the panel hangs down from the computed position.
                    canvas.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);

                    this._content.transform.FitParentRect();
                    this.transform.position = pos;
                    canvas.renderMode = RenderMode.WorldSpace;
                    canvas.sortingOrder = 2;
                    canvas.gameObject.GetOrAddComponent<GraphicRaycaster>();
                    if (AppInfos.useControllerInput)
                        ManualXRControl.AddTrackedDeviceGraphicRaycaster(canvas.gameObject);

                    _sim.LookAtPlayerHorizontal(this.transform);
                }
                else
                {
                    // Without a target avatar, the panel stays in the regular UI at a fixed 400 x
                    // 500 size, centered.
                    base.SetPositionInUI();
                    this._content.GetComponent<RectTransform>().sizeDelta = size;
                    Anchor.SetMiddleCenter(this._content.transform);
                }
            }
            else
            {
                base.SetPositionInUI();
                switch (Model.Template)
                {
                    case QaBlock.ETemplate.Left:
                        RectTransform rect = (RectTransform)this._content.transform;
                        // Mirrors the panel horizontally: anchors 0.6..1.0 become 0.0..0.4, and
                        // the left and right offsets are negated and swapped. The old anchorMin is
                        // saved first because it is overwritten before anchorMax is computed.
                        Vector2 pos = rect.anchorMin;
                        rect.anchorMin = new Vector2(-rect.anchorMax.x + 1, rect.anchorMin.y);
                        rect.anchorMax = new Vector2(-pos.x + 1, rect.anchorMax.y);

                        Vector2 offset = rect.offsetMin;
                        rect.offsetMin = new Vector2(-rect.offsetMax.x, rect.offsetMin.y);
                        rect.offsetMax = new Vector2(-offset.x, rect.offsetMax.y);
                        break;
                    case QaBlock.ETemplate.TargetedInterlocutor:
                    case QaBlock.ETemplate.WholeClass:
                    case QaBlock.ETemplate.WholeScreen:
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Returns the first avatar found for any reply's target, scanning categories and replies
        /// in model order; null when none resolves.
        /// </summary>
        private VTSAvatar GetMainTargetAvatar()
        {
            foreach (QaCategory cat in Model.ReplyCategories)
            {
                foreach (QaReply reply in cat.Replies)
                {
                    VTSAvatar avatar = _sim.GetAvatarByCharacterID(reply.TargetID.Value, true);
                    if (avatar != null)
                        return avatar;
                }
            }
            return null;
        }

        protected override void OnInit()
        {
            // Starts transparent so that Show fades it in; the title voice starts after 0.5 s,
            // called by method name through Invoke.
            this._content.alpha = 0;
            this.Show();
            this.Invoke("PlayTitleVoice", 0.5f);

            // Titre
            this._titleLabel.VariableTextBindOrHide(Model.Title, this._titleContainer);


            // Affichage des réponses
            _selectedChoices = new List<QaReplyInfo>();
            // In VR only the first category's replies are shown, even when the model has several
            // categories.
            if (Model.ReplyCategories.Count == 1 || _vr)
            {
                // Pas de catégories, on affiche directement les réponses
                this._categoriesPanel.gameObject.SetActive(false);
                this._repliesPanel.gameObject.SetActive(true);
                this._returnButton.gameObject.SetActive(false);
                this.FillReplies(0);
            }
            else
            {
                this._categoriesPanel.alpha = 1;
                this._categoriesPanel.blocksRaycasts = true;
                this._repliesPanel.alpha = 0;
                this._repliesPanel.blocksRaycasts = false;
                // The replies panel waits hidden, shifted right by TRANSLATION, so
                // OnCategoryClicked can slide it in.
                this._repliesPanel.transform.localPosition = new Vector3(TRANSLATION, 0);

                int currentIndex = 0;
                for (int i = 0; i < Model.ReplyCategories.Count; i++)
                {
                    QaCategory category = Model.ReplyCategories[i];
                    // A category gets a button only if at least one of its replies can still be
                    // selected.
                    if (Block.QuestionDisplayOrders[i].ContainsOne(rid => Block.RepliesInfo[category.Replies[rid]].CanBeSelected()))
                    {
                        UIQaCategoryPlayer button = Prefabs.Instantiate<UIQaCategoryPlayer>();
                        this._categoriesList.AddChildNormalized(button, true);
                        button.transform.localEulerAngles = Vector3.zero;
                        button.Init(category, i, OnCategoryClicked);
                    }
                    currentIndex += category.Replies.Count;
                }

            }
            this._returnButton.AddListener(this.ReturnToCategories);


            // Validation
            if (Model.ReplyType != EQaReplyType.MultiQuestion)
            {
                // Other reply types validate as soon as one reply is picked, so the validation
                // panel is hidden.
                this._validatePanel.gameObject.SetActive(false);
            }
            else if (Model.MaxSelection.Value == 0 || Model.MaxSelection.Value >= Model.GetTotalReplyCount())
            {
                // The counter is hidden when there is no cap (0), or when the cap is at least the
                // total number of replies, so it can never limit the player.
                this._selectedCountContainer.SetActive(false);
            }
            else
            {
                this.UpdateSelectedCountLabel();
            }


            this._repliesScrollbar.onValueChanged.AddListener(this.UpdateCurrentScrollValue);
            this._validateButton.AddListener(this.Validate);
            // Stays disabled until enough replies are picked.
            this._validateButton.interactable = false;
        }


        private void Show()
        {
            _content.blocksRaycasts = true;
            Tweener.Begin(_content.gameObject, SHOW_ANIM_DURATION).Visible().Smooth();
        }

        private void Hide()
        {
            _content.blocksRaycasts = false;
            Tweener.Begin(_content.gameObject, SHOW_ANIM_DURATION).Hidden().Smooth();
        }

        private void PlayTitleVoice()
        {
            VoiceOverPlayer.PlayVoice(this.gameObject, this.Model.Title, this.Model.VoiceOverID);
        }
        #endregion

        #region Replies
        /// <summary>
        /// Remembers the scroll position per category in the block, so FillReplies can restore it
        /// when a category is reopened.
        /// </summary>
        private void UpdateCurrentScrollValue(float newScrollValue)
        {
            if (_currentCategory != null)
            {
                this.Block.ScrollValues[_currentCategory] = newScrollValue;
            }
        }

        private void ReturnToCategories()
        {
            this._categoriesPanel.blocksRaycasts = true;
            this._repliesPanel.blocksRaycasts = false;
            Tweener.Begin(_categoriesPanel.gameObject, CATEGORIES_ANIM_DURATION).Visible().Position(Vector3.zero).Smooth();
            Tweener.Begin(_repliesPanel.gameObject, CATEGORIES_ANIM_DURATION).Hidden().Position(new Vector3(TRANSLATION, 0)).Smooth();
        }

        private void OnCategoryClicked(int categoryIndex)
        {
            this.FillReplies(categoryIndex);
            QaCategory cat = Model.ReplyCategories[categoryIndex];
            this._returnLabel.text = ScenarioMain.ReplaceTextVariables(cat.Name, false);
            this._categoriesPanel.blocksRaycasts = false;
            this._repliesPanel.blocksRaycasts = true;
            Tweener.Begin(_categoriesPanel.gameObject, CATEGORIES_ANIM_DURATION).Hidden().Position(new Vector3(-TRANSLATION, 0)).Smooth();
            Tweener.Begin(_repliesPanel.gameObject, CATEGORIES_ANIM_DURATION).Visible().Position(Vector3.zero).Smooth();
        }

        private void FillReplies(int categoryIndex)
        {
            // Remplissage UI
            if (_displayedReplies != null)
            {
                // Items of the previously shown category are destroyed; the selections live in
                // _selectedChoices, not in the items.
                foreach (UIQaReplyPlayer reply in _displayedReplies)
                {
                    Destroy(reply.gameObject);
                }
            }
            QaCategory cat = Model.ReplyCategories[categoryIndex];
            _currentCategory = cat;
            _displayedReplies = new List<UIQaReplyPlayer>();
            foreach (int reply in this.Block.QuestionDisplayOrders[categoryIndex])
            {
                QaReply replyModel = cat.Replies[reply];
                QaReplyInfo replyInfo = this.Block.RepliesInfo[replyModel];
                // Replies whose condition failed get no item at all.
                if (replyInfo.Visible)
                {
                    UIQaReplyPlayer item = Prefabs.Instantiate<UIQaReplyPlayer>();
                    this._repliesList.AddChildNormalized(item, true);
                    item.transform.localEulerAngles = Vector3.zero;
                    this._displayedReplies.Add(item);
                    // Items of replies already picked this round, for instance before a category
                    // switch, start selected.
                    item.Init(this, replyInfo, this._selectedChoices.Contains(replyInfo), this._vr);
                    item.OnSelectionChanged += this.OnReplySelectionChanged;
                }
            }


            // Alignement automatique (layout group)
            LayoutRebuilder.ForceRebuildLayoutImmediate(this._repliesList);

            // The layout is rebuilt first so that the restored scroll value applies to the final
            // content size.
            this._repliesScrollbar.value = Block.ScrollValues[cat];
            this.UpdateChoicesInteractableState();
        }


        private void OnReplySelectionChanged(QaReplyInfo replyInfo, bool selected)
        {
            // Ignores events raised while OnTalkEnded resets the items.
            if (_reseting)
                return;
            if (Model.ReplyType == EQaReplyType.MultiQuestion)
            {
                if (!selected)
                {
                    // Unchecking always frees a slot, so the max flag is cleared and the other
                    // items are re-enabled.
                    _selectedChoices.Remove(replyInfo);
                    _maxSelectionReached = false;
                    UpdateChoicesInteractableState();
                }
                else if (Model.MaxSelection.Value == 0 || _selectedChoices.Count < Model.MaxSelection.Value)
                {
                    // A pick beyond MaxSelection is not recorded; a MaxSelection of 0 means no
                    // cap.
                    _selectedChoices.Add(replyInfo);
                    if (Model.MaxSelection.Value > 0 && _selectedChoices.Count == Model.MaxSelection.Value)
                    {
                        _maxSelectionReached = true;
                    }
                    UpdateChoicesInteractableState();
                }
                UpdateSelectedCountLabel();
                // Needs at least max(1, MinSelection) picks: MinSelection 0 or 1 needs one, and 3
                // needs three.
                _validateButton.interactable = _selectedChoices.Count >= Mathf.Max(1, Model.MinSelection.Value);
            }
            else
            {
                if (!selected)
                    return;
                // Other reply types validate immediately with the single pick.
                _selectedChoices.Add(replyInfo);
                Validate();
            }
        }

        private void UpdateChoicesInteractableState()
        {
            foreach (UIQaReplyPlayer reply in _displayedReplies)
            {
                // && binds before ||: an item is disabled while locked, or when the cap is reached
                // and it is not selected, so picked items can still be unchecked.
                bool setInteract = _locked || !reply.Selected && _maxSelectionReached;
                reply.SetInteractable(!setInteract);
            }
        }

        private void UpdateSelectedCountLabel()
        {
            // Shows picks against the cap, for example 2 / 3.
            _selectedCountLabel.text = _selectedChoices.Count + " / " + Model.MaxSelection.Value;
        }

        #endregion


        #region Talk
        private void Validate()
        {
            // Counts rounds for Loop output and for HasEnoughSelectableChoices.
            _validationCount++;
            _locked = true;
            UpdateChoicesInteractableState();
            Hide();


            // add to already selected
            List<int> selection = new List<int>();
            _selectionTotalScore = 0;
            _notAlreadySelectedTotalScore = 0;
            foreach (QaReplyInfo replyInfo in _selectedChoices)
            {
                _selectionTotalScore += replyInfo.TotalScore;
                // Only replies not chosen in an earlier round are added to the block's history;
                // their AlreadySelected flag is set later in TalkingCoroutine.
                if (!replyInfo.AlreadySelected)
                {
                    this.Block.AlreadySelectedChoices.Add(replyInfo.ModelIndex);
                    _notAlreadySelectedTotalScore += replyInfo.TotalScore;
                }
                selection.Add(replyInfo.ModelIndex);
            }

            // affectation des SelectedFlag
            foreach (QaCategory category in Model.ReplyCategories)
            {
                foreach (QaReply reply in category.Replies)
                {
                    // Every reply with a flag gets it assigned, true if picked in this round and
                    // false otherwise, including replies of other categories.
                    if (string.IsNullOrEmpty(reply.SelectedFlag.Value))
                        continue;
                    bool selected = _selectedChoices.ContainsOne(qa => qa.Model == reply);
                    _sim.AssignVariable(Block, reply.SelectedFlag, selected, true, null);
                }
            }


            // The event carries the global indexes of all picks, repeated ones included.
            _sim.AddGameEvent(new GameEvent(Block, "qa", selection));

            _routineTalking = StartCoroutine(TalkingCoroutine());
        }


        private IEnumerator TalkingCoroutine()
        {
            // Score popups appear at 60% of the screen width and 30% of its height, converted to
            // canvas coordinates.
            var scorePopupPosition = CanvasCoords.ConvertPos(new Vector3(Screen.width * 0.6f, Screen.height * 0.3f));

            foreach (QaReplyInfo choice in _selectedChoices)
            {
                if (!choice.AlreadySelected)
                {
                    // Marking the shared QaReplyInfo here means skill scores, popups and Scorm
                    // records are added once per reply across rounds, and
                    // HasEnoughSelectableChoices sees the change.
                    choice.AlreadySelected = true;

                    _sim.CurrentGame.AddSkillScores(choice.Scores);

                    if (Model.EnableScore.Value)
                    {
                        _sim.PlayScore(scorePopupPosition, choice.TotalScore);
                        // The interaction ID is the 1-based global reply index.
                        this._sim.CurrentGame.AddScormInteraction(Block, choice.Scores, (choice.ModelIndex + 1).ToString(), choice.Text, $"QA: {this._titleLabel.text}", Scorm.EInteractionType.choice);
                    }
                }

                string speakerID = choice.Model.SpeakerID.Value;
                string targetID = choice.Model.TargetID.Value;

                _sim.SetAvatarEmotion(speakerID, choice.Model.SpeakerEmotionInfo);

                // A player line is voiced only when EnablePlayerVoice is on; otherwise the
                // coroutine just waits 1 s.
                if (Model.EnablePlayerVoice.Value || speakerID != "_Player_")
                    yield return _sim.CharacterTalk(speakerID, choice.Model.Question, targetID);
                else
                    yield return new WaitForSeconds(1);

                _sim.SetAvatarEmotion(targetID, choice.Model.TargetEmotionInfo);

                // Only MultiQuestion replies get a spoken answer from the target.
                if (Model.ReplyType == EQaReplyType.MultiQuestion)
                    yield return _sim.CharacterTalk(targetID, choice.Model.Answer, speakerID);
            }
            OnTalkEnded();
        }


        private void OnTalkEnded()
        {
            // -1 means no output yet, which in Loop mode starts another round.
            int output = -1;
            if (Model.OutputType == EQaOutputType.Single)
            {
                output = 0;
            }
            else if (Model.OutputType == EQaOutputType.Multiple)
            {
                // With single picks, the output index equals the global reply index, so output n
                // follows the nth reply across all categories.
                if (Model.ReplyType == EQaReplyType.MultiQuestion)
                {
                    // The sign of the summed scores picks the output: scores 2 and -3 sum to -1,
                    // giving output 2, and a zero sum gives output 1.
                    if (_selectionTotalScore > 0)
                        output = 0;
                    else if (_selectionTotalScore == 0)
                        output = 1;
                    else
                        output = 2;
                }
                else
                    output = _selectedChoices[0].ModelIndex;
            }
            else if (Model.OutputType == EQaOutputType.Loop)
            {
                // Ends the loop after CountBeforeOutput rounds, or earlier when too few selectable
                // replies remain for the rounds left.
                if (this._validationCount >= Model.CountBeforeOutput.Value || !this.Block.HasEnoughSelectableChoices(this._validationCount))
                    output = 0;
            }

            if (output >= 0)
            {
                CloseAndOutput(output);
            }
            else
            {
                StopTalking();
                // Keeps the toggle changes made below from reaching OnReplySelectionChanged.
                _reseting = true;
                _locked = false;
                _maxSelectionReached = false;
                _selectedChoices.Clear();
                _validateButton.interactable = false;
                // Only items of the category currently displayed are reset.
                foreach (UIQaReplyPlayer reply in _displayedReplies)
                {
                    reply.Toggle.Reactivate();
                    reply.Selected = false;
                    reply.SetInteractable(true);
                }
                Show();
                _reseting = false;
            }
        }


        public override void Interrupt()
        {
            // Output -1 closes the panel without firing any output.
            CloseAndOutput(-1);
        }

        #endregion

        private void CloseAndOutput(int output)
        {
            StopTalking();
            // Input is cut at once so that nothing can be clicked during the fade-out.
            _content.blocksRaycasts = false;
            Tweener.Begin(_content.gameObject, SHOW_ANIM_DURATION, false).Hidden().Smooth(true, false).SetCallback(() => OnCloseEnd(output));
        }

        private void StopTalking()
        {
            if (_routineTalking != null)
                StopCoroutine(_routineTalking);
            _sim.StopTalkAll();
        }

        private void OnCloseEnd(int output)
        {
            // The output is fired only after the fade ends, and only for a non-negative index.
            Destroy(this.gameObject);
            if (output >= 0)
                Block.TriggerOutput(output);
        }
    }
}
