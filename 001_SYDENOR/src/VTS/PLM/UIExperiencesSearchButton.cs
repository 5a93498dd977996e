/*
 * Drives a search toggle: the button slides a search area in or out, and every edit to the input
 * starts a 0.1 s debounce after which the input text is published to the TextToResearch
 * observable. InitSearch must run first, because it creates TextToResearch, hooks the listeners
 * and caches the canvas groups the other methods use. Without a search button the component starts
 * out deployed.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PLM
{
	public class UIExperiencesSearchButton : MonoBehaviour
	{
		//Exposed to editor
		[SerializeField] private Button _searchButton;
		[SerializeField] private GameObject _searchAera;
		[SerializeField] private TMP_InputField _searchInput;
		[SerializeField] private GameObject _searchIcon;
		[SerializeField] private GameObject _closeIcon;
		/// <summary>
		/// When set, the search icon stays visible even while the area is deployed.
		/// </summary>
		[SerializeField] private bool _forceIcon;

		/// <summary>
		/// The pending debounce; ResearchElement stops it before starting a new one.
		/// </summary>
		private Coroutine _researchCoroutine;

		private GameObject _searchButtonGameObject;
		private CanvasGroup _searchButtonCanvasGroup;

		private CanvasGroup _searchAeraCanvasGroup;

		/// <summary>
		/// True after ActiveSearch, DeploySearch or MinimizeSearch; only DeactivateSearch sets it
		/// false.
		/// </summary>
		public bool SearchIsActive
		{ get; private set; }
		/// <summary>
		/// True only while the search area is slid in (or permanently, when there is no button).
		/// </summary>
		public bool SearchIsDeploy
		{ get; private set; }
		public ObservableString TextToResearch
		{ get; private set; }

		void SearchOnClick()
        {
			if(SearchIsDeploy)
            { 
				MinimizeSearch();
			}
			else
            {
				DeploySearch();
			}
        }

		public void InitSearch()
		{
			// Created here, so anything subscribing to TextToResearch must wait until InitSearch
			// has run.
			TextToResearch = new ObservableString();

			
			//Minimize search agera
			if (_searchButton != null)
			{
				_searchButton.AddListener(SearchOnClick);
				_searchButtonGameObject = _searchButton.gameObject;
				_searchButtonCanvasGroup = _searchButtonGameObject.GetComponent<CanvasGroup>();
			}
			else
			{
				//old version
				SearchIsDeploy = true;
			}

			//Search
			_searchInput.AddListener(ResearchElement);
			if (_searchAera != null)
            {
				_searchAeraCanvasGroup = _searchAera.GetComponent<CanvasGroup>();
			}

			SearchButtonActive();
		}

		public void ActiveSearch()
		{
			_searchButton.gameObject.SetActive(true);
			_searchInput.text = string.Empty;

			// Alpha is set to zero before the tween so the button fades in from invisible.
			_searchButtonCanvasGroup.alpha = 0;
			Tweener.Begin(_searchButtonGameObject).Visible();

			SearchIsActive = true;
			SearchIsDeploy = false;

			SearchButtonActive();
		}

		private void DeploySearch()
		{
			_searchInput.text = string.Empty;
			_searchAeraCanvasGroup.alpha = 0;
			// Starts at x = 300 and tweens to x = -150 while fading in, so the area slides in from
			// the right.
			_searchAera.transform.localPosition = new Vector3(300, 0, 0);
			Tweener.Begin(_searchAera).PositionX(-150).Visible();

			_searchInput.Select();

			SearchIsActive = true;
			SearchIsDeploy = true;

			SearchButtonActive();
		}

		public void MinimizeSearch()
		{
			_searchInput.text = string.Empty;
			
			Tweener.Begin(_searchAera).PositionX(300).Hidden();


			// Collapsing keeps the search active; only DeactivateSearch clears SearchIsActive.
			SearchIsActive = true;
			SearchIsDeploy = false;

			SearchButtonActive();
		}

		/// <summary>
		/// The icons are not refreshed here, so they keep their last state while the button is
		/// hidden.
		/// </summary>
		public void DeactivateSearch()
		{
			_searchInput.text = string.Empty;
			_searchAeraCanvasGroup.alpha = 0;
			_searchAera.transform.position = new Vector3(300, 0, 0);
			_searchButton.gameObject.SetActive(false);

			SearchIsActive = false;
			SearchIsDeploy = false;
		}

		public void ReinitSearch()
		{
			_searchInput.text = string.Empty;
		}

		private void ResearchElement(string arg0)
		{
			// Restarting on each edit means that only the last change within 0.1 s is published.
			// Example: typing "ab" quickly publishes "ab" once.
			if (_researchCoroutine != null)
			{
				StopCoroutine(_researchCoroutine);
			}

			_researchCoroutine = StartCoroutine(SearchCorespondantElement(arg0));
		}

		IEnumerator SearchCorespondantElement(string text)
		{
			yield return new WaitForSeconds(0.1f);

			// Reads the field rather than the argument, so the value published is the text at the
			// moment the delay ends.
			TextToResearch.Value = _searchInput.text;
		}

		private void SearchButtonActive()
		{
			//Search icon
			_searchIcon.gameObject.SetActive(_forceIcon || (!SearchIsDeploy));

			//Close icon
			if (_closeIcon != null)
            {
				_closeIcon.gameObject.SetActive(SearchIsDeploy);
			}
		}
	}
}
