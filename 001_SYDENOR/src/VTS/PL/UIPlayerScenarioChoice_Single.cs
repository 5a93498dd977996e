/*
 * Scenario-choice screen that shows a single scenario. OnInit takes the project's first scenario,
 * reports it through SelectScenario at once, and fills name, description, vignette and buttons.
 * The play button starts that scenario through the home page with its saved game. The stats button
 * is wired only when the project uses stats and either SCORM is initialized or multiple SCORM
 * games are allowed; otherwise it is hidden.
 */
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.SP.Scorm;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
						
namespace SYDENOR.VTS.PL
{
	public class UIPlayerScenarioChoice_Single : UIPlayerScenarioChoice
	{
		[SerializeField]
		private GameObject _verticalSpaceIfNoLogo;
		[SerializeField]
		private TMP_Text _projectNameLabel;
		[SerializeField]
		private UIMediaPreview _scenarioPreview;
		[SerializeField]
		private TMP_Text _scenarioNameLabel;
		[SerializeField]
		private TMP_Text _scenarioDescriptionLabel;
		[SerializeField]
		private Button _playScenarioButton;
		[SerializeField]
		private Button _showStatsButton;

		private Scenario _scenario;

		#region Init
		protected override void OnInit()
		{
			// The scenario is reported through the callback before any of the labels are filled.
			this._scenario = this.Project.GetAllScenarios().First();
			this.SelectScenario(this._scenario);
			this._projectNameLabel.text = this.Project.Name.Value;

			//Name
			this._scenarioNameLabel.VariableTextBind(this._scenario.Name);
			
			// The label text is read right after binding, and an empty name hides the label.
			if(string.IsNullOrEmpty(this._scenarioNameLabel.text))
			{
				this._scenarioNameLabel.SetActive(false);
			}
			
			//Description
			this._scenarioDescriptionLabel.VariableTextBind(this._scenario.Description);

			//Vignette
			if(this._scenario.Vignette.HasValue)
			{
				this._scenarioPreview.SetMedia(this._scenario.Vignette.Value);
			}
			else
			{
				this._scenarioPreview.SetActive(false);
			}
			
			//Buttons
			this._playScenarioButton.AddListener(this.StartScenario);
			OverrideScenarioStartText(this._playScenarioButton);
				
			if(this._scenario.Project.UseStats.Value && this.CanDisplayStats())
			{
				// The lambda reads DisplayStats at click time rather than capturing it now.
				this._showStatsButton.AddListener(() => this.DisplayStats());
			}
			else
			{
				this._showStatsButton.SetActive(false);
			}
		}

		private void StartScenario()
		{
			UIProjectHomePage.Instance.StartScenarioWithSavedGame(this._scenario);
		}

		protected override void OnLogoDisplayed(bool hasLogo)
		{
			this._verticalSpaceIfNoLogo.SetActive(!hasLogo);
		}
		#endregion

		private bool CanDisplayStats()
		{
			// Either condition is enough: an initialized SCORM session, or the project's
			// AllowMultipleScormGame flag.
			return ScormWrapper.IsInitialized() || this._scenario.Project.AllowMultipleScormGame.Value;
		}
	}
}
