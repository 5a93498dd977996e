/*
 * Shows a multiple-choice question and turns the user's answers into an output of the MCQ block.
 * OnInit fades in and builds one UIPlayerMcqAnswer per index in Block.DisplayOrder. Answer toggles
 * update _selectionCount, which enables Validate. OnClickValidate locks the answers, scores them,
 * records them in Block.AlreadySelectedChoices and in a game event, and then either shows a
 * comment with a Next button or moves straight on. Next fades the panel out, and TriggerOutputs
 * then picks an output from the question mode and the score.
 */
using System.Collections.Generic;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using SYDENOR.VTS.PL.SP.Scorm;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIMcqPlayer : UIPlayerBlock<PlayerMcqBlock, McqBlock>
    {
        //---------------------------------------------------------------------

        [SerializeField] private TMP_Text _title = default;
        [SerializeField] private GameObject _content = default;

        [SerializeField] private TMP_Text _question = default;
        [SerializeField] private ToggleGroup _toggleGroup = default;
        [SerializeField] private Transform _answersList = default;

        [SerializeField] private GameObject _commentContainer = default;
        [SerializeField] private TMP_Text _comment = default;
        [SerializeField] private Button _validateButton = default;
        [SerializeField] private Button _nextButton = default;

        /// <summary>
        /// Holds only the answers actually shown, in display order.
        /// </summary>
        List<UIPlayerMcqAnswer> _answers;
        /// <summary>
        /// Number of answer toggles currently on, kept up to date by OnAnswerChecked.
        /// </summary>
        int _selectionCount;

        /// <summary>
        /// Sum of TotalScore over the selected answers that have scores, from the last validation.
        /// </summary>
        int _finalScore;
        /// <summary>
        /// Becomes false when a selected scored answer totals zero or less, or when an unselected
        /// answer has a positive total.
        /// </summary>
        bool _noMistake;

        //---------------------------------------------------------------------

        protected override void OnInit()
        {
            this.gameObject.SetTransparent();
            Tweener.Begin(this.gameObject, 0.3f)
                .Visible()
                .Smooth(true, true, 2f);

            _content.transform.SetLocalScale(0.85f);
            Tweener.Begin(_content, 0.3f)
                .Scale(1)
                .Smooth(true, true, 2f)
                .SetCallback(() =>
                {
                    // The question voice starts only once the content has finished scaling in.
                    VoiceOverPlayer.PlayVoice(this.gameObject, Model.Question, Model.SpeakerID);
                });

            VTSPlayer.Instance.OverrideStyle(this, "mcq", Model.OverrideColors.Value, Model.MainColor.Value, Model.MainContentColor.Value);

            _title.VariableTextBindOrLoc(Model.Title, "Simulator_MCQ_Title");
            _question.VariableTextBind(Model.Question);

            _answers = new List<UIPlayerMcqAnswer>();
            foreach (int i in Block.DisplayOrder)
            {
                // With HideAlreadySelected on, answers picked on earlier visits are left out. i
                // stays the index into Model.Answers and becomes the answer's ModelIndex.
                if (!Model.HideAlreadySelected.Value || !Block.AlreadySelectedChoices.Contains(i))
                {
                    UIPlayerMcqAnswer answer = Prefabs.Instantiate<UIPlayerMcqAnswer>();
                    answer.transform.SetParent(_answersList, false);
                    _answers.Add(answer);
                    answer.Init(Model.Answers[i], i);
                    answer.Toggle.AddListener(OnAnswerChecked);
                    
                    if (!Model.Multiselection.Value)
                    {
                        // Only single selection shares the toggle group, so that turning one
                        // answer on turns the others off.
                        answer.Toggle.group = _toggleGroup;
                    }
                }
            }
            
            _commentContainer.SetActive(Model.ShowAnswers.Value);
            
            _validateButton.AddListener(OnClickValidate);
            // Validate stays disabled until OnAnswerChecked counts at least one selection.
            _validateButton.interactable = false;

            _nextButton.AddListener(OnClickNext);
            _nextButton.gameObject.SetActive(false);
        }

        //---------------------------------------------------------------------

        private void OnClickValidate()
        {
            _finalScore = 0;
            _noMistake = true;

            List<int> modelIndices = new List<int>();

            foreach (UIPlayerMcqAnswer answer in _answers)
            {
                answer.Toggle.interactable = false;
                if (Model.ShowAnswers.Value)
                {
                    answer.ShowAnswer();
                }

                // Answers without scores affect neither value. With EnableScore off, the score
                // stays 0 and _noMistake stays true. Example: selected answers totalling +2 and -1
                // plus an unselected +1 give _finalScore 1 and _noMistake false.
                if (Model.EnableScore.Value && answer.Model.Scores.Count > 0)
                {
                    if (answer.Selected)
                    {
                        _sim.CurrentGame.AddSkillScores(answer.Model.Scores);
                        _finalScore += answer.TotalScore;
                        if (answer.TotalScore <= 0)
                        {
                            _noMistake = false;
                        }
                        
                        // The interaction id is the one-based index in Model.Answers.
                        _sim.CurrentGame.AddScormInteraction(Block, answer.Model.Scores, (answer.ModelIndex + 1).ToString(), answer.GetText(), "MCQ: " + _title.text, EInteractionType.choice);
                    }
                    else if (answer.TotalScore > 0)
                    {
                        _noMistake = false;
                    }
                }
                if (answer.Selected)
                {
                    // Selections are recorded whether or not scoring is on, so later visits can
                    // hide them.
                    Block.AlreadySelectedChoices.Add(answer.ModelIndex);
                    modelIndices.Add(answer.ModelIndex);
                }

            }

            _sim.AddGameEvent(new GameEvent(Block, "mcq", modelIndices));

            if (Model.EnableScore.Value)
            {
                _sim.PlayScore(_validateButton.transform.position, _finalScore);
            }

            if (Model.ShowAnswers.Value)
            {
                // A score of zero counts as bad, so with scoring off BadComment is always shown.
                if (_finalScore > 0)
                {
                    _comment.VariableTextBind(Model.GoodComment);
                }
                else
                {
                    _comment.VariableTextBind(Model.BadComment);
                }

                _validateButton.gameObject.SetActive(false);
                _nextButton.gameObject.SetActive(true);
            }
            else
            {
                _validateButton.interactable = false;
                // With no answers shown there is no Next step, so the exit starts at once.
                OnClickNext();
            }
        }

        private void OnAnswerChecked(bool value)
        {
            if (value && !Model.Multiselection.Value && _toggleGroup != null)
            {
                // When there is a selection, we forbid one to deselect (there is one allowed answer)
                _toggleGroup.allowSwitchOff = false;
            }

            // In a toggle group, switching answers fires off for the old toggle and on for the new
            // one, so the net count stays at 1.
            _selectionCount += value ? 1 : -1;
            _validateButton.interactable = _selectionCount > 0;
        }

        private void OnClickNext()
        {
            // Stops a second click from starting the exit twice.
            _nextButton.interactable = false;
            ExitAnimation(TriggerOutputs);
        }

        private void ExitAnimation(System.Action callback)
        {
            // Blocks further clicks while the panel fades out.
            this.gameObject.DeactivateRaycast();
            Tweener.Begin(this.gameObject, 0.3f)
                .Hidden()
                .Smooth(true, true, 2f)
                .SetCallback(callback);
        }

        /// <summary>
        /// Runs after the fade-out. Multiselection with NoMistake maps a flawless answer to 0, a
        /// flawed but non-negative score to 1 and a negative score to 2. Multiselection without it
        /// maps a positive score to 0, zero to 1 and negative to 2.
        /// </summary>
        private void TriggerOutputs()
        {
            if (Model.SingleOutput.Value)
            {
                // No choice at all. Just a validate button
                Block.TriggerOutput(0);
            }
            else if (Model.Multiselection.Value)
            {
                // Multiple selection at the same time
                if (Model.NoMistake.Value)
                {
                    //  Progression by "no mistake"
                    if (_noMistake)
                    {
                        Block.TriggerOutput(0);
                    }
                    else if (_finalScore >= 0)
                    {
                        Block.TriggerOutput(1);
                    }
                    else
                    {
                        Block.TriggerOutput(2);
                    }
                }
                else
                {
                    // Progression by "select the yes/no answers"
                    if (_finalScore > 0)
                    {
                        Block.TriggerOutput(0);
                    }
                    else if (_finalScore == 0)
                    {
                        Block.TriggerOutput(1);
                    }
                    else
                    {
                        Block.TriggerOutput(2);
                    }
                }
            }
            else
            {
                // Multiple choice with single selection
                UIPlayerMcqAnswer selectedAnswer = _answers.Find(a => a.Selected);
                // In single selection, the output number is the selected answer's position in
                // Model.Answers, not its displayed position.
                for (int i = 0; i < Model.Answers.Count; ++i)
                {
                    if (Model.Answers[i] == selectedAnswer.Model)
                    {
                        Block.TriggerOutput(i);
                        break;
                    }
                }
            }
        }

        public override void Interrupt()
        {
            // The UI is removed at once, with no fade-out and no output triggered.
            Destroy(this.gameObject);
        }
    }
}
