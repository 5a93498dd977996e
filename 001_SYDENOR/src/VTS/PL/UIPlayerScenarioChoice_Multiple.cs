/*
 * Scenario-choice screen for projects with several scenarios. OnInit fills a left column with a
 * header for each named group, one item per scenario and, when allowed, a random-scenario item,
 * all sharing one ToggleGroup. It then preselects the last played scenario. Clicking an item calls
 * Select, which forwards the item's scenario (null for random) to the SelectScenario callback.
 * Select also fills the right panel with name, description and vignette, and moves the description
 * panel's top edge according to the vignette and device. OnLogoDisplayed switches spacer objects
 * once the logo state is known.
 */
using SYDENOR.VTS.Medias;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL
{
	public class UIPlayerScenarioChoice_Multiple : UIPlayerScenarioChoice
	{
		[Header("Left column: Logo")]
		[SerializeField]
		private GameObject _spaceForMenuButtonInLogoContainer;
		[SerializeField]
		private GameObject _verticalSpaceIfNoLogoAndNotSmartphone;
		[SerializeField]
		private GameObject _verticalSpaceIfNoLogoForSmartphone;

		[Header("Left column: Project name & Scenarios")]
		[SerializeField]
		private TMP_Text _projectNameLabel;
		[SerializeField]
		private VerticalLayoutGroup _scenariosLayout;
		[SerializeField]
		private GameObject _randomSeparator;

		[Header("Selected scenario info")]
		[SerializeField]
		private RectTransform _right;
		[SerializeField]
		private UIMediaPreview _selectedScenarioPreview;
		[SerializeField]
		private TMP_Text _selectedScenarioName;
		[SerializeField]
		private RectTransform _descriptionContainer;
		[SerializeField]
		private ScrollRect _descriptionScroll;
		[SerializeField]
		private TMP_Text _descriptionLabel;
		[SerializeField]
		private GameObject _randomPreviewDisplay;

		private Vector2 _defaultDescriptionOffsetMax;

		#region Init

		protected override void OnInit()
		{
			// On a smartphone the rects are updated and the layouts rebuilt before any item is
			// added.
			if(this.Device == EDevice.Smartphone)
			{
				//Force update rect transform to avoid bug
				this._mainContent.ForceUpdateRectTransforms();
				this._right.ForceUpdateRectTransforms();

				//Force rebuild layout
				this._mainContent.ForceRebuildLayout();
				this._right.ForceRebuildLayout();

				// With the pivot on the right edge at mid-height, any size change of the logo
				// image keeps its right edge in place.
				this._logo.RawImage.rectTransform.pivot = new Vector2(1, 0.5f);
			}

			this._defaultDescriptionOffsetMax = this._descriptionContainer.offsetMax;
			this._projectNameLabel.text = this.Project.Name.Value;

			UIPlayerScenarioItem lastScenario = null;
			UIPlayerScenarioItem firstScenario = null;

			// Every item created below receives this same group.
			ToggleGroup toggleGroup = this.gameObject.GetOrAddComponent<ToggleGroup>();
			// The saved value is compared with scenario IDs, not with the running index, and -1
			// selects the random item.
			int lastSavedIndex = VTSPlayer.Instance.LastPlayedScenarioID;
			int index = 0;
			ObservableList<ScenarioGroup> scenarioGroups = this.Project.ScenarioGroups;

			for(int i = 0; i < scenarioGroups.Count; i++)
			{
				ScenarioGroup group = scenarioGroups[i];

				// A header is made only for groups with a non-empty name; the scenarios of an
				// unnamed group are still listed, just without a header.
				if(!string.IsNullOrEmpty(group.Name.GetText().Value))
				{
					UIPlayerScenarioGroup groupUI = Prefabs.Instantiate<UIPlayerScenarioGroup>();
					
					groupUI.Init(group, i);
					groupUI.transform.SetParent(this._scenariosLayout.transform, false);
				}

				foreach(Scenario scenario in group.Scenarios)
				{
					//Display in left column
					UIPlayerScenarioItem scenarioUI = Prefabs.Instantiate<UIPlayerScenarioItem>();

					// The index runs across all groups: groups of 2 and 3 scenarios give items 0
					// to 4.
					scenarioUI.Init(scenario, index, scenario.Name.GetText().Value, toggleGroup, this.Select, this.DisplayStats);
					scenarioUI.transform.SetParent(this._scenariosLayout.transform, false);

					if(!firstScenario)
					{
						firstScenario = scenarioUI;
					}
					
					//Memorize by default the last value clicked by player
					if(lastSavedIndex == scenario.ID.Value)
					{
						lastScenario = scenarioUI;
					}

					index++;
				}
			}

			// The random item needs at least two scenarios and project permission; it gets the
			// next index (5 after five scenarios) and a null scenario, which Select treats as
			// random.
			if(index > 1 && this.Project.AleaScenarioPossible.Value)
			{
				//Display in left column
				this._randomSeparator.gameObject.SetActive(true);
				// Moving the separator to the end before adding the random item places it between
				// the last scenario and that item.
				this._randomSeparator.transform.SetAsLastSibling();
				UIPlayerScenarioItem scenarioUI = Prefabs.Instantiate<UIPlayerScenarioItem>();

				scenarioUI.Init(null, index, VTSEngine.GetProjectText("Simulator_ChooseScenario_AleaScenarioTitle"), toggleGroup, this.Select, this.DisplayStats);
				scenarioUI.transform.SetParent(this._scenariosLayout.transform, false);

				if(lastSavedIndex == -1)
				{
					lastScenario = scenarioUI;
				}
			}

			// If no item matched the saved ID, the first scenario is selected; with no scenarios
			// at all, nothing is selected.
			if(!lastScenario)
			{
				lastScenario = firstScenario;
			}

			if(lastScenario)
			{
				lastScenario.SetSelected(true);
			}
		}

		protected override void OnLogoDisplayed(bool hasLogo)
		{
			bool isSmartphone = this.Device == EDevice.Smartphone;
			
			this._spaceForMenuButtonInLogoContainer.SetActive(hasLogo && isSmartphone);
			this._verticalSpaceIfNoLogoAndNotSmartphone.SetActive(!hasLogo && !isSmartphone);
			// The smartphone spacer also requires the parent rect's left offset to be below 58.
			this._verticalSpaceIfNoLogoForSmartphone.SetActive(!hasLogo && isSmartphone && ((RectTransform) this.transform.parent).offsetMin.x < 58);
		}
		#endregion

		#region Selection

		public void Select(UIPlayerScenarioItem scenarioUI)
		{
			Scenario scenario = scenarioUI.Item;
			
			this.SelectScenario(scenario);

			// A null scenario marks the random item.
			bool isAlea = scenario == null;

			this._randomPreviewDisplay.SetActive(isAlea);

			if(isAlea)
			{
				//Name
				this._selectedScenarioName.text = VTSEngine.GetProjectText("Simulator_ChooseScenario_AleaScenarioTitle");

				//Description
				this._descriptionLabel.text = VTSEngine.GetProjectText("Simulator_ChooseScenario_AleaScenarioDescription");

				//Vignette
				this._selectedScenarioPreview.SetMedia(string.Empty);
			}
			else
			{
				//Name
				this._selectedScenarioName.VariableTextBind(scenario.Name);

				//Description
				this._descriptionLabel.VariableTextBind(scenario.Description);

				if(scenario.Vignette.HasValue)
				{
					this._selectedScenarioPreview.SetActive(true);
					this._selectedScenarioPreview.SetMedia(scenario.Vignette.Value);

					if(this.Device == EDevice.Smartphone)
					{
						// The vignette takes a 16:9 strip at the top of the panel. For example, a
						// panel 360 wide and 640 tall gives height 202.5 and maxAnchor 1 -
						// 202.5/640 ≈ 0.684, so the description ends at 68.4% of the panel's
						// height.
						Rect rect = this._right.GetWorldRect();
						float height = rect.width * 9f / 16f; //Video Ratio is 16/9
						float maxAnchor = 1f - height / rect.height;

						this._descriptionContainer.anchorMax = new Vector2(this._descriptionContainer.anchorMax.x, maxAnchor);
						this._descriptionContainer.SetOffsetMaxY(-12);
					}
					else
					{
						// On other devices only the top offset moves, by a fixed 274 below the
						// anchor.
						this._descriptionContainer.SetOffsetMaxY(-274);
					}
				}
				else
				{
					this._selectedScenarioPreview.SetActive(false);

					if(this.Device == EDevice.Smartphone)
					{
						// Resets the anchor that an earlier selection with a vignette may have
						// lowered.
						this._descriptionContainer.anchorMax = Vector2.one;
					}

					this._descriptionContainer.SetOffsetMaxY(-22);
				}
			}

			//Scroll to top
			this._descriptionScroll.normalizedPosition = Vector2.one;
		}

		#endregion
	}
}
