/*
 * Side menu for the player: the open button shows the menu container, the close button and the
 * background zone hide it, and an exit button leaves the experience where the platform allows it.
 * Init wires the buttons and calls the OnInit hook before deciding on the exit button, then starts
 * closed. Subclasses add entries through OnInit and show popups with OpenPopup, which keeps one
 * popup open at a time.
 */
namespace SYDENOR.VTS.PL.Menu
{
	using SYDENOR.Localization;
	using UnityEngine;
	using UnityEngine.UI;


	public class UIPlayerMenu : MonoBehaviour
	{
		[Header("Button")]
		[SerializeField]
		private Button _openMenuButton;

		[Header("Menu container")]
		[SerializeField]
		private GameObject _menuContainer;
		[SerializeField]
		private LayoutElement _menuLayout;
		[SerializeField]
		private VerticalLayoutGroup _menuContent;

		[Header("Menu content")]
		[SerializeField]
		private Button _closeMenuButton;
		[SerializeField]
		private Button _closeMenuZone;
		[SerializeField]
		private Button _exitButton;
		
		public Button OpenMenuButton =>  _openMenuButton;

		protected UIPopup _currentPopup;

		public bool Opened
		{
			get;
			private set;
		}

		public void Init()
		{
			// Ici on part du principe qu'on n'est pas dans une experience
			var project = VTSEngine.Instance.Project;

			_openMenuButton.AddListener(this.Open);
			_closeMenuButton.AddListener(this.Close);
			_closeMenuZone.AddListener(this.Close);

			this.OnInit();

			if(this.DisplayExit())
			{
				_exitButton.AddListener(this.ExitGame);
			}
			else
			{
				Destroy(_exitButton.gameObject);
			}

			Opened = false;
			this.RefreshDisplay();
		}

		protected virtual void OnInit()
		{
		}

		protected virtual bool DisplayExit()
		{
			return !AppInfos.WebGL;
		}

		public void SwitchState()
		{
			if(Opened)
			{
				this.Close();
			}
			else
			{
				this.Open();
			}
		}

		protected void Open()
		{
			this.DisplayMenu(true);
		}

		protected void Close()
		{
			this.DisplayMenu(false);
		}

		/// <summary>
		/// Returns early when already in the requested state, which also keeps the safe-area width
		/// change below from being applied twice in a row.
		/// </summary>
		public void DisplayMenu(bool open)
		{
			if(Opened == open)
			{
				return;
			}

			if(AppInfos.MobileDevice || (Application.isEditor && AppInfos.IsSmartphone))
			{
				// Converts the left safe-area inset from screen pixels to root-canvas units.
				// Example: inset 88 px, canvas width 1000, pixel width 2000 gives 44, added to the
				// minimum width on open and removed on close.
				float correction = Screen.safeArea.x * transform.root.GetComponent<RectTransform>().sizeDelta.x / transform.root.GetComponent<Canvas>().pixelRect.width;


				if(_menuLayout != null)
				{
					_menuLayout.minWidth += (open ? 1 : -1) * correction;
				}

				if(_menuContent != null)
				{
					_menuContent.padding.left = (open ? Mathf.RoundToInt(correction) : 0);
				}
			}

			Opened = open;
			this.RefreshDisplay();
		}

		protected virtual void RefreshDisplay()
		{
			_openMenuButton.gameObject.SetVisible(!Opened);

			_menuContainer.SetActive(Opened);
		}

		/// <summary>
		/// Asking for the popup type already open does nothing; another type closes the current
		/// popup first, and the menu closes before the new popup is created.
		/// </summary>
		protected virtual void OpenPopup<T>() where T : UIPopup
		{
			if(_currentPopup != null)
			{
				if(_currentPopup.GetType() == typeof(T))
				{
					return;
				}
				else
				{
					_currentPopup.Close();
				}
			}

			this.Close();

			_currentPopup = UIPopup.CreatePopup<T>();

			this.AddPopupEvents(_currentPopup);
		}

		/// <summary>
		/// Clears _currentPopup when the popup closes, so the next OpenPopup call creates a new
		/// one.
		/// </summary>
		protected virtual void AddPopupEvents(UIPopup popup)
		{
			popup.OnCloseEvent += () =>
			{
				_currentPopup = null;
			};
		}

		protected virtual void ExitGame()
		{
			VTSPlayer.Instance.ExitExperience();
		}
	}
}
