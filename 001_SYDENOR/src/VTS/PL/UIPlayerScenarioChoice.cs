/*
 * Base class for the scenario-choice screen. Init stores the select and stats callbacks and reads
 * the device and project from the player and engine singletons. It then fits the main content and
 * footer to the device, starts a coroutine that shows the project logo, and finally calls the
 * subclass's OnInit. OnLogoDisplayed is called at the end of that coroutine with whether a logo
 * was actually shown, so subclasses can adjust spacing.
 */
using System;
using System.Collections;
using SYDENOR.VTS.Medias;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL
{
	public abstract class UIPlayerScenarioChoice : MonoBehaviour
	{
		protected EDevice Device { get; private set; }
		protected Project Project { get; private set; }

		protected Action<Scenario> SelectScenario { get; private set; }
		protected Action DisplayStats { get; private set; }

		[Header("Logo")]
		[SerializeField]
		private GameObject _logoContainer;
		[SerializeField]
		protected UIMediaDisplayer _logo;

		[Header("Footer for smartphone")]
		[SerializeField]
		private GameObject _smartphoneFooterContainer;

		[SerializeField]
		private TMP_Text _smartphoneFooter;

		[Header("Main")]
		[SerializeField]
		protected RectTransform _mainContent;		
		[SerializeField]
		private InspectorSeparator _separator;
		
		/// <summary>
		/// Device, Project, SelectScenario and DisplayStats are set only here, so OnInit is called
		/// last to let subclasses read them already filled.
		/// </summary>
		public void Init(Action<Scenario> selectScenario, Action displayStats)
		{
			this.SelectScenario = selectScenario;
			this.DisplayStats = displayStats;
			
			this.Device = VTSPlayer.Instance.LaunchInfo.Device;
			this.Project = VTSEngine.Instance.Project;			
			
			if(this.Device == EDevice.Smartphone)
			{
				this._mainContent.FitParentRect();
			}

			this.InitFooter();
			VTSEngine.LaunchCoroutine(this.DisplayLogo());
			
			this.OnInit();
		}

		private void InitFooter()
		{
			// The footer shows only on a smartphone and only when the project has a footer value;
			// its text is still assigned when the container stays hidden.
			bool hasFooter = this.Project.Footer.HasValue && this.Device == EDevice.Smartphone;
			this._smartphoneFooterContainer.SetActive(hasFooter);
			this._smartphoneFooter.text = this.Project.Footer.Value;

			// Without a visible footer, the parent layout gets a bottom padding of 8 in its place.
			if(!hasFooter)
			{
				this._smartphoneFooterContainer.transform.parent.GetComponent<VerticalLayoutGroup>().padding.bottom = 8;
			}
		}

		private IEnumerator DisplayLogo()
		{
			bool hasLogo = false;
			
			// The container starts hidden and is shown only if the logo path resolves to a media;
			// a path with no matching media leaves it hidden and reports false.
			this._logoContainer.SetActive(false);

			if(this.Project.Logo.HasValue)
			{
				MediaElement logo = MediaManager.Instance.GetMediaByPath(this.Project.Logo.Value);

				if(logo != null)
				{
					hasLogo = true;
					this._logoContainer.SetActive(true);
					this._logo.gameObject.SetActive(true);
					
					yield return this._logo.Load(logo, maxRatio: 0.8f);
				}

				// One more frame passes before the aspect ratio is taken from the image's texture;
				// this also happens when the path did not resolve.
				yield return null;
				this._logo.RawImage.SetAspectRatioFromTexture();
			}

			this.OnLogoDisplayed(hasLogo);
		}
		
		/// <summary>
		/// Replaces the button label with the project's start-button text only when that text is
		/// non-empty; otherwise the prefab's label stays.
		/// </summary>
		public static void OverrideScenarioStartText(Button button)
		{
			Project project = VTSPlayer.Instance.Project;
			
			if(!string.IsNullOrEmpty(project.ScenarioStartButtonText.GetText().Value))
			{
				button.GetComponentInChildren<TMP_Text>().LocalizedContentBind(project.ScenarioStartButtonText);
			}
		}
		
		protected abstract void OnInit();
		protected abstract void OnLogoDisplayed(bool hasLogo);
	}
}
