/*
 * Popup showing quiz feedback with a success or failure style, then playing the feedback voice
 * once the open animation ends.
 */
using UnityEngine;
using TMPro;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
	public class UIPlayerQuizFeedbackPopup : UIPopup
	{
		#region Fields

		[SerializeField]
		private GameObject _goodDisplay = null;
		[SerializeField]
		private GameObject _wrongDisplay = null;

		[SerializeField]
		private TMP_Text _label = null;

		private TextModel _feedback = null;
		private StringData _speakerID = null;

		#endregion

		public void Init(bool success, TextModel feedback, StringData speakerID)
		{
			_feedback = feedback;
			_speakerID = speakerID;

			_goodDisplay.SetActive(success);
			_wrongDisplay.SetActive(!success);

			string value = ScenarioMain.ReplaceTextVariables(feedback.GetText(true).Value);
			// Text is capped at 600 characters after variables are replaced.
			if (value.Length <= 600)
            {
				_label.text = value;
            }
            else
            {
				_label.text = value.Substring(0, 600);
            }
			// Base Init runs after the fields and label are set, so opening sees the final
			// content.
			Init();
		}

		protected override void OnOpenAnimationEnd()
		{
			base.OnOpenAnimationEnd();
			VoiceOverPlayer.PlayVoice(gameObject, _feedback, _speakerID);
		}
	}
}
