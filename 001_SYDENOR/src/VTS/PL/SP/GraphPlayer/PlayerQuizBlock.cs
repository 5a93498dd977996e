/*
 * Runs one quiz block during scenario playback. Reset builds the order in which the model's
 * choices are shown, shuffling it until IsShuffleValid accepts it. OnExecute then filters that
 * order into ChoicesToDisplay, which the base class displays. AlreadySelectedChoices and the
 * display order persist across visits and are written to and read from the save state through
 * ISavableBlock.
 */
using System.Collections.Generic;
using UnityEngine;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class PlayerQuizBlock : PlayerBlockDisplayable<PlayerQuizBlock, QuizBlock>, ISavableBlock
	{
		#region Fields

		/// <summary>
		/// Indices into Model.Choices in the order they are presented. Reset creates it, so Reset
		/// must run before OnExecute or LoadInternalState.
		/// </summary>
		private List<int> _displayOrder = null;

		#endregion

		#region Properties

		/// <summary>
		/// Model indices of choices picked on earlier visits. They are hidden when
		/// HideAlreadySelected is set, unless the quiz is in reorder mode.
		/// </summary>
		public HashSet<int> AlreadySelectedChoices { get; private set; } = null;

		public ObservableList<QuizChoice> ChoicesToDisplay { get; private set; } = null;

		#endregion

		#region Init

		public override void OnInit()
		{
			Reset();
		}

		public override void Reset()
		{
			AlreadySelectedChoices = new HashSet<int>();

			// Starts from the identity order, for example 0,1,2,3 for four choices.
			_displayOrder = ListUtils.CreateRange(0, Model.Choices.Count);

			// Reorder mode always shuffles, because an unshuffled list would already be the
			// answer.
			if (Model.RandomDisplay.Value || Model.Mode == EQuizMode.Reorder)
			{
				do
				{
					_displayOrder.Shuffle();
				}
				while (!IsShuffleValid());
			}
		}

		/// <summary>
		/// Rejects orders that leave the choices too close to an obvious order.
		/// </summary>
		private bool IsShuffleValid()
		{
			int choicesCount = Model.Choices.Count;
			// With two or fewer choices any result is accepted, including the unshuffled one.
			if (choicesCount <= 2)
			{
				return true;
			}
			else if (Model.Mode != EQuizMode.Reorder || choicesCount == 3 || choicesCount == 4)
			{
				for (int i = 0; i < _displayOrder.Count; i++)
				{
					if (_displayOrder[i] != i)
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				// For five or more choices in reorder mode, each rotation of the identity is
				// tested. Every rotation must differ in at least ceil(count × 0.3) positions. With
				// 5 choices that is 2, so 1,2,3,4,0 fails because it matches rotation j=1 in all
				// five positions.
				for (int j = 0; j < choicesCount; j++)
				{
					int changedItem = 0;
					for (int i = 0; i < _displayOrder.Count; i++)
					{
						int expectedItem = i + j;
						if (expectedItem >= choicesCount)
						{
							expectedItem -= choicesCount;
						}
						if (_displayOrder[i] != expectedItem)
						{
							changedItem += 1;
						}
					}
					if (changedItem < Mathf.CeilToInt(choicesCount * 0.3f))
					{
						return false;
					}
				}
				return true;
			}
		}

		#endregion

		#region Public methods

		public override void OnExecute()
		{
			// Reorder quizzes are skipped through output 0 in VR without controller input.
			if (Model.ReorderMode && _sim.VR && !AppInfos.useControllerInput)
			{
				TriggerOutput(0);
				return;
			}

			_sim.Hide360Display();
			_sim.Allow360LookAround(false);

			ChoicesToDisplay = new ObservableList<QuizChoice>();

			// Reorder mode shows every choice, since all of them must be placed.
			bool allowAlreadyUsed = Model.ReorderMode || !Model.HideAlreadySelected.Value;
			// Iterating _displayOrder keeps the shuffled order; choices whose condition fails are
			// left out.
			foreach (int i in _displayOrder)
			{
				if (allowAlreadyUsed || !AlreadySelectedChoices.Contains(i))
				{
					QuizChoice choice = Model.Choices[i];
					if (this.IsConditionMet(choice.Condition, true))
					{
						ChoicesToDisplay.Add(choice);
					}
				}
			}

			// When nothing remains to show, the block leaves through output 0 instead of
			// displaying an empty quiz.
			if (ChoicesToDisplay.Count == 0)
			{
				TriggerOutput(0);
			}
			else
			{
				base.OnExecute();
			}
		}

		public bool IsInDefaultState()
		{
			return AlreadySelectedChoices.Count == 0;
		}

		public void SaveInternalState(DictionaryData state)
		{
			ListData asc = state.GetOrCreateList(Save.ALREADY_SELECTED_CHOICES);
			asc.Clear();
			foreach (int index in AlreadySelectedChoices)
			{
				asc.Add(new IntData(index));
			}

			ListData display = state.GetOrCreateList(Save.DISPLAY_ORDER);
			// The display order is written only into an empty list, so an order saved earlier in
			// this state is kept.
			if (display.Count == 0)
			{
				foreach (int i in _displayOrder)
				{
					display.Add(new IntData(i));
				}
			}
		}

		/// <summary>
		/// Selected indices are added to the current set without clearing it. The saved order
		/// replaces the one Reset produced.
		/// </summary>
		public void LoadInternalState(DictionaryData state)
		{
			if (state.TryGetList(Save.ALREADY_SELECTED_CHOICES, out ListData asc))
			{
				foreach (IntData index in asc)
				{
					AlreadySelectedChoices.Add(index.Value);
				}
			}

			if (state.TryGetList(Save.DISPLAY_ORDER, out ListData display))
			{
				_displayOrder.Clear();
				foreach (IntData i in display)
				{
					_displayOrder.Add(i.Value);
				}
			}
		}

		public override void Exit()
		{
			_sim.Allow360LookAround(true);
			base.Exit();
		}

		#endregion

		public class Save
        {
			public const string ALREADY_SELECTED_CHOICES = "asc";
			public const string DISPLAY_ORDER = "do";
		}
	}
}
