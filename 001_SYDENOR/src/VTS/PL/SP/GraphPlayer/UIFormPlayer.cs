/*
 * Shows a form block as a popup panel with one field widget per form value, either all at once or
 * one per page. OnInit builds the widgets, links keyboard navigation and wires the buttons. Each
 * widget calls UpdateValidateButton when its input changes, which enables Next only while the
 * current page or the whole form is valid. Next pages forward, or, on the last page or without
 * pagination, Validate writes the answers to variables, records optional SCORM interactions and a
 * form game event, then closes the panel and fires output 0. Exit fires output 1 instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR.VTS.Graphs;
using SYDENOR.Localization;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIFormPlayer : UIPlayerBlock<PlayerFormBlock, FormBlock>
    {
        [SerializeField] private TMP_Text _title = null;

        [SerializeField] private GameObject _normalBarContainer = null;
        [SerializeField] private GameObject _paginationBarContainer = null;

        [SerializeField] private Transform _valuesLayout = null;

        [SerializeField] private Button _previousButton = null;
        [SerializeField] private Button _nextButton = null;
        [SerializeField] private TMP_Text _pageCountLabel = null;

        [SerializeField] private Button _exitButton = null;
        [SerializeField] private TMP_Text _exitButtonText = null;

        /// <summary>
        /// Widgets in Model.Values order; a widget's list index is also its page index when the
        /// form is paginated.
        /// </summary>
        private List<UIFormValuePlayer> _uiValues = new List<UIFormValuePlayer>();
        private int _pageIndex = 0;

        private const float PAGINATION_ANIM_DURATION = 0.25f;

        public Button NextButton => _nextButton;

        protected override void OnInit()
        {
            _title.VariableTextBindOrHide(Model.Title, _title.gameObject);

            foreach (FormValue value in Model.Values)
            {
                // The prefab is chosen by value type, falling back to the single-line text widget.
                UIFormValuePlayer uiFormValue = Prefabs.Instantiate<UIFormValuePlayer>(GetPrefabPathFromType(value.Type.Value));
                _valuesLayout.AddChildNormalized(uiFormValue);
                uiFormValue.transform.localEulerAngles = Vector3.zero;
                // Widgets call back into this form for validation and for the Next button.
                uiFormValue.Init(this, value);

                _uiValues.Add(uiFormValue);
            }

            bool pagination = Model.Pagination.Value;

            if (!AppInfos.useControllerInput)
            {
                if (!pagination)
                {
                    // Without pagination, each widget's Selectable links to the next in a ring,
                    // e.g. with three values 0 goes to 1, 1 to 2 and 2 back to 0.
                    for (int i = 0; i < _uiValues.Count; i++)
                    {
                        int j = i < _uiValues.Count - 1 ? i + 1 : 0;

                        _uiValues[i].Selectable.SetNext(_uiValues[j].Selectable);
                    }
                }

                // Reads the first widget, so the form needs at least one value; focus is set only
                // if that widget is a text input.
                Selectable firstSelectable = _uiValues[0].Selectable;
                if (firstSelectable is TMP_InputField)
                {
                    firstSelectable.Select();
                }
            }

            if (Model.AllowExit.Value)
            {
                _exitButton.AddListener(Exit);
                _exitButtonText.VariableTextBindOrLoc(Model.ExitButtonText, "Cancel");
            }
            else
            {
                _exitButton.gameObject.SetActive(false);
            }

            _nextButton.AddListener(MoveToNext);

            UIUtils.OpenPanelLikeAPopup(gameObject);

            // Must run after the title binding above because it tests the title's text; the plain
            // title bar appears only without pagination and with a non-blank title.
            _normalBarContainer.SetActive(!pagination && !string.IsNullOrWhiteSpace(_title.text));
            _paginationBarContainer.SetActive(pagination);
            _previousButton.SetActive(pagination);

            if (pagination)
            {
                _previousButton.AddListener(MoveToPrevious);
                SetPreviousButtonInteractable(false);
                UpdatePageCountLabel();

                for (int i = 0; i < _uiValues.Count; i++)
                {
                    // Only the first page's widget starts visible.
                    _uiValues[i].SetActive(i == 0);
                }
            }
            else
            {
                // Without pagination a single press submits, so Next is labelled as validate.
                _nextButton.GetComponentInChildren<UILocalizer>().Set("Validate", "APP");
            }

            UpdateValidateButton();
        }

        /// <summary>
        /// Shows or hides the Previous button instead of changing its interactable state.
        /// </summary>
        private void SetPreviousButtonInteractable(bool value)
        {
            _previousButton.gameObject.SetVisible(value, 0.5f);
        }

        private bool IsAnyToggleOn()
        {
            foreach (UIFormValuePlayer uiFormValue in _uiValues)
            {
                if (uiFormValue is UIFormValue_Checkbox) {
                    UIFormValue_Checkbox uiCheckboxValue = uiFormValue as UIFormValue_Checkbox;
                    if (uiCheckboxValue.Toggle.isOn)
                        return true;
                }
            }
            return false;
        }

        private string GetPrefabPathFromType(EFormValueType type)
        {
            switch (type)
            {
                case EFormValueType.MultiLineText:
                    return "UIFormValue_TextArea";
                case EFormValueType.Checkbox:
                    return "UIFormValue_Checkbox";
                case EFormValueType.MultipleCheckboxes:
                    return "UIFormValue_MultipleChoice";
                case EFormValueType.RadioButtons:
                    return "UIFormValue_RadioButtons";
                case EFormValueType.Dropdown:
                    return "UIFormValue_Dropdown";
                case EFormValueType.Slider:
                    return "UIFormValue_Slider";
                case EFormValueType.Stars:
                    return "UIFormValue_Stars";
                case EFormValueType.Heads:
                    return "UIFormValue_Heads";
                default:
                   return "UIFormValue_Text";
            }
        }

        void Update()
        {
            // Pressing Enter outside a focused field acts like Next, but only while Next is
            // enabled, so it does nothing during a page fade-out or after submitting.
            if (ShortcutManager.UnfocusedEnter && _nextButton.interactable)
            {
                MoveToNext();
            }
        }

        private void MoveToPrevious()
        {
            MoveToEntry(_pageIndex - 1);
        }

        private void MoveToNext()
        {
            // E.g. with three values, pages 0 and 1 move forward and page 2 validates.
            if (Model.Pagination.Value && _pageIndex < _uiValues.Count - 1)
            {
                MoveToEntry(_pageIndex + 1);
            }
            else
            {
                Validate();
            }
        }

        private void MoveToEntry(int index)
        {
            // Input is blocked and Next disabled for the fade-out, so a second press cannot queue
            // another page change; ShowEntry swaps widgets once the panel is hidden.
            gameObject.SetBlocksRaycasts(false);
            _nextButton.interactable = false;
            Tweener.Begin(gameObject, PAGINATION_ANIM_DURATION, true).Hidden().SetCallback(() => ShowEntry(index));
        }

        private void ShowEntry(int index)
        {
            if (_uiValues.IsValidIndex(_pageIndex))
            {
                _uiValues[_pageIndex].SetActive(false);
            }

            _pageIndex = index;
            _uiValues[_pageIndex].SetActive(true);

            SetPreviousButtonInteractable(_pageIndex > 0);

            // Next reads as validate only on the last page.
            string nextKey = _pageIndex < _uiValues.Count - 1 ? "Next" : "Validate";
            _nextButton.GetComponentInChildren<UILocalizer>().Set(nextKey, "APP");
            UpdatePageCountLabel();
            // Re-enables Next according to the new page's validity, undoing the disable from
            // MoveToEntry.
            UpdateValidateButton();

            // Raycasts return only after the fade-in ends.
            Tweener.Begin(gameObject, PAGINATION_ANIM_DURATION, true).Visible().SetCallback(() => gameObject.SetBlocksRaycasts(true));
        }

        private void UpdatePageCountLabel()
        {
            // Shows a 1-based position, e.g. page index 0 with four values gives 1/4.
            _pageCountLabel.text = (_pageIndex + 1).ToString() + "/" + _uiValues.Count.ToString();
        }

        public void UpdateValidateButton()
        {
            _nextButton.interactable = CanGoToNext();
        }

        /// <summary>
        /// Paginated forms check only the visible widget; otherwise every widget must be valid.
        /// </summary>
        private bool CanGoToNext()
        {
            if (Model.Pagination.Value)
            {
                return _uiValues[_pageIndex].IsValid();
            }
            else
            {
                return _uiValues.TrueForAll(v => v.IsValid());
            }
        }

        private void Exit()
        {
            // Cancelling fires output 1 without writing any variable or event.
            Block.TriggerOutput(1);
        }

        private void Validate()
        {
            // Disabled first so that neither the Enter shortcut in Update nor another click can
            // submit again during the closing animation.
            _nextButton.interactable = false;
            List<object> jsonResults = new List<object>();
            foreach (UIFormValuePlayer uiFormValue in _uiValues)
            {
                FormValue modelValue = uiFormValue.Model;
                string answerText;
                // For choice-flag values, one boolean per choice goes into that choice's flag
                // variable. The walk stops at the shorter of the two lists, and choices with no
                // flag name are skipped.
                if (modelValue.UseChoicesFlags())
                {
                    List<object> choices = uiFormValue.GetChoiceFlagsValues();
                    for (int i = 0; i < choices.Count && i < modelValue.Choices.Count; i++)
                    {
                        FormValueChoice modelChoice = modelValue.Choices[i];
                        if (modelChoice.FlagName.HasNonEmptyValue)
                        {
                            _sim.AssignVariable(Block, modelChoice.FlagName, choices[i]);
                        }
                    }
                    jsonResults.Add(choices);
                    answerText = Json.Serialize(choices);
                }
                else
                {
                    // Any other value gives a single result, which is stored in the value's
                    // variable when one is named and turned into a string for the answer text.
                    object resValue = uiFormValue.GetSingleValue();
                    if (modelValue.VariableName.HasNonEmptyValue)
                    {
                        _sim.AssignVariable(Block, modelValue.VariableName, resValue);
                    }
                    jsonResults.Add(resValue);
                    answerText = resValue.ToString();
                }

                // A SCORM fill-in interaction is sent for each value only when the form asks for
                // stats and the wrapper exists and is initialised; the answer text is passed for
                // both string arguments.
                if (Model.UseStats.Value && Scorm.ScormWrapper.Exists && Scorm.ScormWrapper.Instance.IsInit)
                {
                    string questionName = modelValue.Name.GetText().Value;
                    Scorm.ScormWrapper.Instance.CreateInteraction(
                            "Form: " + questionName,
                            Scorm.EInteractionType.fill_in,
                            answerText,
                            answerText,
                            Scorm.EInteractionResult.neutral,
                            Block.TimeElapsed,
                            (float)Block.TimestampStart,
                            new List<Scorm.ScormObjective>()
                        );
                }
            }
            // One JSON array, with one entry per widget in form order, goes out as a form game
            // event.
            string jsonText = Json.Serialize(jsonResults);
            _sim.AddGameEvent(new GameEvent(Block, "form", jsonText));

            // After the close animation, the panel is destroyed before output 0 fires.
            UIUtils.ClosePanelLikeAPopup(gameObject, () =>
            {
                Destroy(gameObject);
                Block.TriggerOutput(0);
            });
        }

        /// <summary>
        /// An interrupted block only destroys the panel and fires no output.
        /// </summary>
        public override void Interrupt()
        {
            Destroy(gameObject);
        }
    }
}
