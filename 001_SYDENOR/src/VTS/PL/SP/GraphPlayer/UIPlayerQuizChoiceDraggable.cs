/*
 * Reorderable quiz choice item. The player drags it to a new list position, and each move triggers
 * OnIndexChanged. Item changes are forwarded to UIPlayerQuizChoice. On validation dragging is
 * locked and, when answers are shown, the expected position is displayed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class UIPlayerQuizChoiceDraggable : UIDragDropObservableListItem<QuizChoice>, IPlayerQuizChoiceObservableItem
	{
		#region Fields

		#region Reorder

		[Header("Reorder")]
		[SerializeField]
		private GameObject _indexContainer = null;
		[SerializeField]
		private TMP_Text _indexLabel = null;
		[SerializeField]
		private GameObject _dragDisplay = null;
		[SerializeField]
		private GameObject _dragDisplayWithIndex = null;

		#endregion

		#endregion

		#region Properties

		public UIPlayerQuizChoice PlayerQuizChoice { get; private set; } = null;

		#endregion

		public void Init(UIPlayerQuizChoice playerQuizChoice)
		{
			PlayerQuizChoice = playerQuizChoice;
			// Dragging is unlocked again each time the item is initialised.
			_isDragAndDropLocked = false;
		}

		public void OnQuizValidated()
        {
			_isDragAndDropLocked = true;
			gameObject.DeactivateRaycast();

			if (PlayerQuizChoice.Quiz.ShowAnswers.Value && PlayerQuizChoice.Quiz.EnableScore.Value)
			{
				// The item is correct when the authored choice at its current list position is
				// itself. For example, the model's third choice sitting at index 2 is correct.
				bool success = PlayerQuizChoice.Quiz.Choices[Index] == Item;

				_indexContainer.gameObject.SetActive(true);
				// Shows the expected position, coloured by the result, in place of the current
				// one.
				DisplayIndex(PlayerQuizChoice.ModelIndex);
				_indexLabel.color = VTSStyles.GetResultColor(success);
				PlayerQuizChoice.ShowAnswer(success);
				if (_dragDisplay != null)
				{
					_dragDisplay.SetActive(false);
				}
			}
		}

		/// <summary>
		/// With ShowNumbers the index label and numbered drag handle are shown; without it, a plain
		/// drag handle is shown.
		/// </summary>
		protected override void OnItemChanged()
		{
			if (_indexContainer != null) {
				_indexContainer.SetActive(PlayerQuizChoice.Quiz.ReorderMode && PlayerQuizChoice.Quiz.ShowNumbers.Value);
			}
			PlayerQuizChoice.OnItemChanged();
			if (_dragDisplay != null) {
				_dragDisplay.SetActive(PlayerQuizChoice.Quiz.ReorderMode && !PlayerQuizChoice.Quiz.ShowNumbers.Value);
			}
			if (_dragDisplayWithIndex != null) {
				_dragDisplayWithIndex.SetActive(PlayerQuizChoice.Quiz.ReorderMode && PlayerQuizChoice.Quiz.ShowNumbers.Value);
			}
		}

		protected override void OnIndexChanged()
		{
			DisplayIndex(Index);
		}

		private void DisplayIndex(int index)
		{
			if (_indexLabel != null)
			{
				// Positions are displayed from one, so index 0 shows "1".
				_indexLabel.text = $"{(index + 1)}";
			}
		}
	}
}
