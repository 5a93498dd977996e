/*
 * Runtime side of a menu block. On each execution it builds ChoicesToDisplay from the choices
 * whose condition holds. It shows the menu only if at least one of those choices can still be
 * picked; otherwise it leaves through output 0. Indices of choices picked earlier are kept in
 * AlreadySelectedChoices and can be saved and restored. Exit unlocks the 360 look-around that
 * OnExecute disabled.
 */
using System.Collections.Generic;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.PL.Medias;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerMenuBlock : PlayerBlockDisplayable<PlayerMenuBlock, MenuBlock>, ISavableBlock
    {
        //---------------------------------------------------------------------

        public class Save
        {
            public const string ALREADY_SELECTED_CHOICES = "asc";
        }

        //---------------------------------------------------------------------
        #region Public

        public HashSet<int> AlreadySelectedChoices { get; private set; }

        public List<MenuChoice> ChoicesToDisplay { get; private set; } = new List<MenuChoice>();

        //---------------------------------------------------------------------

        public override void OnInit()
        {
            Reset();
        }

        public override void Reset()
        {
            AlreadySelectedChoices = new HashSet<int>();
        }

        public override void OnExecute()
        {
            // In a VR-compatible project, a menu whose template is not VR compatible is skipped
            // through output 0.
            if (_sim.Project.VRCompatible.Value && !Model.TemplateInfo.isCompatibleVR)
            {
                TriggerOutput(0);
                return;
            }

            ChoicesToDisplay.Clear();
            bool validateAsOutput = false;
            // The index i refers to Model.Choices, not to ChoicesToDisplay. A shown choice counts
            // as selectable if earlier choices stay available or if i has not been picked yet.
            for (int i = 0; i < Model.Choices.Count; ++i)
            {
                MenuChoice choice = Model.Choices[i];
                if (PlayerVariableUtils.IsConditionMet(this, choice.Condition))
                {
                    ChoicesToDisplay.Add(choice);

                    if (Model.PreviousChoicesAvailable.Value || !AlreadySelectedChoices.Contains(i))
                    {
                        validateAsOutput = true;
                    }
                }
            }

            if (!validateAsOutput)
            {
                // This covers both no choice meeting its condition and every shown choice having
                // been used already.
                TriggerOutput(0);
            }
            else
            {
                _sim.Hide360Display();
                _sim.Allow360LookAround(false);
                base.OnExecute();
            }
        }

        public override void Exit()
        {
            _sim.Allow360LookAround(true);
            base.Exit();
        }

        #endregion

        //---------------------------------------------------------------------
        // ISavableBlock Methods

        public bool IsInDefaultState()
        {
            return AlreadySelectedChoices.Count == 0;
        }

        public void SaveInternalState(DictionaryData state)
        {
            // The stored list is cleared first, so the saved set replaces older contents instead
            // of adding to them.
            state.GetOrCreateList(Save.ALREADY_SELECTED_CHOICES).Clear();
            foreach (int i in AlreadySelectedChoices)
            {
                state.GetOrCreateList(Save.ALREADY_SELECTED_CHOICES).Add(new IntData(i));
            }

        }

        public void LoadInternalState(DictionaryData state)
        {
            if (state.TryGetList(Save.ALREADY_SELECTED_CHOICES, out ListData selectedChoices))
            {
                foreach (IntData choice in selectedChoices)
                {
                    // Loaded indices are added to the current set without clearing it.
                    AlreadySelectedChoices.Add(choice.Value);
                }
            }
        }
    }
}
