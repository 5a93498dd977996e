/*
 * Runtime side of a multiple-choice question block. It keeps the answers chosen on earlier visits
 * and the order in which answers are shown, and both can be saved and restored through
 * ISavableBlock. UIMcqPlayer reads DisplayOrder and AlreadySelectedChoices when it builds its
 * answers, and it adds each validated selection to the set. OnExecute either jumps straight to the
 * last output or hides the 360 display, locks look-around and hands over to the displayable base.
 * Exit unlocks look-around again.
 */
using System.Collections.Generic;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.Medias;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerMcqBlock : PlayerBlockDisplayable<PlayerMcqBlock, McqBlock>, ISavableBlock
    {
        //---------------------------------------------------------------------

        public class Save
        {
            /// <summary>
            /// Short keys under which each list is stored in the saved state dictionary.
            /// </summary>
            public const string ALREADY_SELECTED_CHOICES = "asc";
            public const string DISPLAY_ORDER = "do";
        }

        //---------------------------------------------------------------------
        #region Public

        public HashSet<int> AlreadySelectedChoices { get; private set; }
        public List<int> DisplayOrder { get; private set; }

        //---------------------------------------------------------------------

        public override void OnInit()
        {
            Reset();
        }

        public override void Reset()
        {
            AlreadySelectedChoices = new HashSet<int>();
            // Holds indices into Model.Answers in the order the UI shows them.
            DisplayOrder = ListUtils.CreateRange(0, Model.Answers.Count);
            if (Model.RandomDisplay.Value)
            {
                // The shuffle happens once per Reset, so repeat visits keep the same order until
                // the next Reset.
                DisplayOrder.Shuffle();
            }
        }

        public override void OnExecute()
        {
            // If all answers have already been selected, just trigger the end output
            if (Model.HideAlreadySelected.Value && AlreadySelectedChoices.Count == Model.Answers.Count)
            {
                // This applies only when HideAlreadySelected is on. Without it, the question shows
                // again even after every answer has been picked.
                TriggerOutput(Model.Outputs.Count - 1);
            }
            else
            {
                _sim.Hide360Display();
                _sim.Allow360LookAround(false);
                base.OnExecute();
            }
        }

        //---------------------------------------------------------------------
        // ISavableBlock Methods

        public bool IsInDefaultState()
        {
            // Only the selected set counts here; a shuffled display order alone still counts as
            // the default state.
            return AlreadySelectedChoices.Count == 0;
        }

        public void SaveInternalState(DictionaryData state)
        {
            ListData optionsList = state.GetOrCreateList(Save.ALREADY_SELECTED_CHOICES);
            optionsList.Clear();
            foreach (int index in AlreadySelectedChoices)
            {
                optionsList.Add(new IntData(index));
            }

            ListData displayOrder = state.GetOrCreateList(Save.DISPLAY_ORDER);
            // The order is written only when the state holds no order yet, so a previously saved
            // order is kept rather than replaced.
            if (displayOrder.Count == 0)
            {
                foreach (int index in DisplayOrder)
                {
                    displayOrder.Add(new IntData(index));
                }
            }
        }

        public void LoadInternalState(DictionaryData state)
        {
            // Options already used
            if (state.TryGetList(Save.ALREADY_SELECTED_CHOICES, out ListData optionsList))
            {
                foreach (IntData choice in optionsList)
                {
                    AlreadySelectedChoices.Add(choice.Value);
                }
            }

            // Display order
            if (state.TryGetList(Save.DISPLAY_ORDER, out ListData displayOrder))
            {
                // The saved order replaces the freshly shuffled one, so a restored question shows
                // its answers in the same order. The selected set is only added to, never cleared.
                DisplayOrder.Clear();
                foreach (IntData index in displayOrder)
                {
                    DisplayOrder.Add(index.Value);
                }
            }
        }

        public override void Exit()
        {
            // Unlocks the look-around that OnExecute disabled.
            _sim.Allow360LookAround(true);
            base.Exit();
        }

        #endregion
    }
}
