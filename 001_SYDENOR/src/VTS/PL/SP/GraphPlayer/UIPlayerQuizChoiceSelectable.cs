/*
 * Quiz choice picked with a toggle. Init chooses the VR or desktop toggle and hands it to
 * UIPlayerQuizChoice as UsedToggle. On validation, input is disabled and the answer is shown from
 * the choice's score.
 */
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class UIPlayerQuizChoiceSelectable : UIObservableListItem<QuizChoice>, IPlayerQuizChoiceObservableItem
	{
		#region Fields

		#region Common
		
		[Header("Common")]

		[SerializeField]
		private Toggle _toggle = null;
		[SerializeField]
		private Toggle _vrToggle = null;

		#endregion

		#endregion

		#region Properties

		public UIPlayerQuizChoice PlayerQuizChoice { get; private set; }
		
		#endregion

		#region Init

		/// <summary>
		/// The chosen toggle becomes UsedToggle, which UIPlayerQuizChoice.Selected reads and
		/// Init(quiz, group, onToggle) wires to the group.
		/// </summary>
		public void Init(UIPlayerQuizChoice playerQuizChoice)
		{
			PlayerQuizChoice = playerQuizChoice;
			bool vr = PlayerQuizChoice.VR;

			if (_vrToggle != null)
			{
				_vrToggle.SetActive(vr);
			}
			if (_toggle != null)
			{
				_toggle.SetActive(!vr);
			}

			if (vr)
			{
				PlayerQuizChoice.UsedToggle = _vrToggle;
				PlayerQuizChoice.HideEnlargeButtons();
				// In VR, list layouts remove the row background and shift content right to leave
				// room for the VR toggle.
				if (PlayerQuizChoice.Quiz.Display == EQuizDisplay.List)
                {
					Destroy(GetComponent<Image>());
					GetComponent<LayoutGroup>().padding.left = 34;
					PlayerQuizChoice.Icon.SetActive(false);
				}
                else if (PlayerQuizChoice.Quiz.Display == EQuizDisplay.ListWithMedia)
				{
					Destroy(GetComponent<Image>());
					GetComponent<LayoutGroup>().padding.left = 50;
				}
                else
                {
					// Other VR layouts keep the desktop toggle object but hide its graphic.
					_toggle.targetGraphic.gameObject.SetActive(false);
                }
			}
			else
			{
				PlayerQuizChoice.UsedToggle = _toggle;
			}
		}

		#endregion

		protected override void OnItemChanged()
		{
			PlayerQuizChoice.OnItemChanged();
		}

		public void OnQuizValidated()
        {
			gameObject.DeactivateRaycast();

			if (PlayerQuizChoice.Quiz.ShowAnswers.Value && PlayerQuizChoice.Quiz.EnableScore.Value)
			{
				// A choice counts as correct when its summed score is above zero.
				PlayerQuizChoice.ShowAnswer(PlayerQuizChoice.TotalScore > 0);
			}
		}
	}

}
