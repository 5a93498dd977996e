/*
 * Loads the course leaderboard for the current session one page of 30 entries at a time and shows
 * it in a popup that slides in from the side. LeaderboardResult and LeaderboardUser parse the web
 * response, and UILeaderboard reuses a fixed pool of row items for every page. Init must run
 * first: it builds the pool, reads the session, wires navigation (pull-to-refresh on smartphones,
 * up and down buttons elsewhere) and loads the first page. Every navigation action goes through
 * SwitchPage, which waits for ReadRequest and only then updates the start index and which
 * navigation controls are visible.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Menu;
using SYDENOR.VTS.Net;
using SYDENOR.VTS.PLM;
using SYDENOR.VTS.PLM.PageHome;

namespace SYDENOR.VTS.PL.Menu
{
	/// <summary>
	/// Response for one page: the user's own 1-based position, the total number of ranked users,
	/// and the users of the requested range in rank order.
	/// </summary>
	public class LeaderboardResult : DataObject
	{
		ObservableList<LeaderboardUser> _users = new ObservableList<LeaderboardUser>();

		public ObservableList<LeaderboardUser> Users => _users;
		public int UserPosition
		{
			get;
			private set;
		}
		public int TotalUsers
		{
			get;
			private set;
		}

		protected override void Create(bool isNew)
		{
			base.Create(isNew);

			this.UserPosition = this.Data.GetInt("user_position");
			this.TotalUsers = this.Data.GetInt("total_users");
			this.Data.GetList("leaderboard").Bind(_users);
		}
	}

	public class LeaderboardUser : DataObject
	{
		public StringData FirstName
		{
			get;
			private set;
		}

		public StringData LastName
		{
			get;
			private set;
		}

		public int Score
		{
			get;
			private set;
		}

		protected override void Create(bool isNew)
		{
			base.Create(isNew);

			this.FirstName = this.Data.GetOrCreate("first_name", string.Empty);
			this.LastName = this.Data.GetOrCreate("last_name", string.Empty);
			this.Score = this.Data.GetInt("score");
		}
	}

	public class UILeaderboard : UIPopup
	{
		/// <summary>
		/// Page size: the number of pooled row items, the width of each min/max request window and
		/// the step of up/down navigation.
		/// </summary>
		private const int ITEMS_PER_PAGE = 30;

		[SerializeField]
		private Transform _contentList;
		[SerializeField]
		private GameObject _mainSpinner;
		[SerializeField]
		private GameObject _errorMessage;
		[SerializeField]
		private Button _closePopupButton;
		[SerializeField]
		private UIScrollView _scrollView;
		[SerializeField]
		private UIRefreshScrollView _refreshScrollView;

		[SerializeField]
		private Button _upButton;
		[SerializeField]
		private Button _downButton;
		[SerializeField]
		private Button _goToMeButton;
		[SerializeField]
		private Button _goToStartButton;
		[SerializeField]
		private Button _reloadButton;

		/// <summary>
		/// User's 1-based rank and total number of ranked users, both taken from the last
		/// successful response and left unchanged when a request fails.
		/// </summary>
		int _myPlace;
		int _nbPlayers;

		bool _isOpen;
		Button _closeButton;

		private ProjectInfoController _pic;
		private int _sessionID;
		/// <summary>
		/// 0-based index of the first row of the page on screen; it is set only after that page's
		/// request has finished.
		/// </summary>
		private int _startItem;

		List<UILeaderboardItem> _items;

		/// <summary>
		/// Ignores repeat calls while open. Shows the given external close button and slides the
		/// grandparent of this object to x = 0; both close buttons lead to ClosePanel.
		/// </summary>
		public void OpenPanel(Button close)
		{
			if(_isOpen)
			{
				return;
			}

			_closeButton = close;
			_closeButton.gameObject.SetActive(true);

			_closeButton.AddListener(this.ClosePanel);
			_closePopupButton.AddListener(this.ClosePanel);
			Tweener.Begin(this.gameObject.transform.parent.parent.gameObject, 0.2f)
				.PositionX(0)
				.Visible();

			_isOpen = true;
		}

		/// <summary>
		/// Hides the external close button, starts sliding the grandparent back to x = 400 and then
		/// destroys this object, so a closed panel is not reopened.
		/// </summary>
		private void ClosePanel()
		{
			if(!_isOpen)
			{
				return;
			}

			_closeButton.gameObject.SetActive(false);

			Tweener.Begin(this.gameObject.transform.parent.parent.gameObject, 0.2f)
				.PositionX(400)
				.Hidden();


			_isOpen = false;

			Destroy(this.gameObject);
		}

		/// <summary>
		/// Calls the base Init first, then builds the row pool before any page request can fill it.
		/// Smartphones get pull-to-refresh on an elastic scroll view; other platforms get up and
		/// down buttons placed first and last in the list, hidden until SwitchPage knows whether a
		/// neighbouring page exists.
		/// </summary>
		public void Init(ProjectInfoController pic)
		{
			Init();

			_items = new List<UILeaderboardItem>();
			this.InitLeaderboardItemsList();

			_pic = pic;
			_sessionID = pic.PerformProject.SessionId.Value;

			_goToMeButton.AddListener(FindMe);
			_goToStartButton.AddListener(GoToStart);
			_goToStartButton.gameObject.SetActive(false);

			_reloadButton.AddListener(GoToStart);
			_reloadButton.SetActive(false);

			if(AppInfos.IsSmartphone)
			{
				_scrollView.movementType = ScrollRect.MovementType.Elastic;
				_refreshScrollView.enabled = true;
				_refreshScrollView.Init();
				_refreshScrollView.OnRefreshUp.AddListener(LoadItemsUp);
				_refreshScrollView.OnRefreshDown.AddListener(LoadItemsDown);
			}
			else
			{
				_upButton.SetActive(false);
				_upButton.AddListener(LoadItemsUp);
				_upButton.transform.SetAsFirstSibling();
				_downButton.SetActive(false);
				_downButton.AddListener(LoadItemsDown);
				_downButton.transform.SetAsLastSibling();
			}

			this.GoToStart();

			AppStats.Log("ShowLeaderboard");
		}

		/// <summary>
		/// Creates 30 inactive rows under the content list; ReadRequest fills row i with the i-th
		/// user of each page and activates only the rows that received a user.
		/// </summary>
		private void InitLeaderboardItemsList()
		{
			for(int i = 0; i < ITEMS_PER_PAGE; i++)
			{
				UILeaderboardItem item = Prefabs.Instantiate<UILeaderboardItem>();
				item.transform.SetParent(_contentList);
				item.transform.localScale = Vector3.one;
				item.gameObject.SetActive(false);

				_items.Add(item);
			}
		}

		private void GoToStart()
		{
			StartCoroutine(SwitchPage(0));
		}

		private void FindMe()
		{
			LoadMyPage();

			if(_startItem > _myPlace || _myPlace > _startItem + ITEMS_PER_PAGE)
			{
				this.LoadMyPage();
			}
		}

		/// <summary>
		/// Computes the 0-based start of the page holding the user's rank. Example: rank 45 gives
		/// 45 - (44 % 30) - 1 = 30, the page of places 31 to 60; rank 30 gives 30 - 29 - 1 = 0.
		/// </summary>
		private void LoadMyPage()
		{
			StartCoroutine(SwitchPage(_myPlace - (_myPlace - 1) % ITEMS_PER_PAGE - 1));
		}

		/// <summary>
		/// Steps back one page; on the first page nothing happens.
		/// </summary>
		private void LoadItemsUp()
		{
			if(_startItem > 0)
			{
				StartCoroutine(SwitchPage(_startItem - ITEMS_PER_PAGE));
			}
		}

		private void LoadItemsDown()
		{
			StartCoroutine(SwitchPage(_startItem + ITEMS_PER_PAGE));
		}

		/// <summary>
		/// Shows the spinner and clears the error while loading. The reload button appears when
		/// fewer players exist than fit on one page, and the go-to-me button appears only for a
		/// ranked user (place above 0) outside the current page.
		/// </summary>
		private IEnumerator SwitchPage(int firstIndex)
		{
			_mainSpinner.gameObject.SetActive(true);
			_errorMessage.gameObject.SetActive(false);

			yield return this.ReadRequest(firstIndex);

			yield return new WaitForEndOfFrame();

			_mainSpinner.gameObject.SetActive(false);

			_startItem = firstIndex;
			_goToStartButton.SetActive(_startItem > 0);
			_reloadButton.SetActive(ITEMS_PER_PAGE > _nbPlayers);
			_goToMeButton.SetActive((_myPlace - 1 < _startItem || _myPlace - 1 > _startItem + ITEMS_PER_PAGE) && _myPlace > 0);

			bool canGoUp = _startItem > 0;
			// Example: start 30 with 75 players gives 60 < 75, so a next page exists; at start 60
			// there is none.
			bool canGoDown = _startItem + ITEMS_PER_PAGE < _nbPlayers;

			if(AppInfos.IsSmartphone)
			{
				_refreshScrollView.CanGoUp = canGoUp;
				_refreshScrollView.CanGoDown = canGoDown;
				_refreshScrollView.ResetValue();
				_refreshScrollView.EndRefreshing();
			}
			else
			{
				_upButton.SetActive(canGoUp);
				_downButton.SetActive(canGoDown);
			}
		}

		private IEnumerator ReadRequest(int start)
		{
			VTSWebRequest request;

			if(ExecOptions.IsEnumSetTo(EExec_Web.Dev))
			{
				request = VTSWebRequest.GetWebRequest("https://dev.leaderboard-service.example/app_dev.php/api/v2/leaderboard");
			}
			else
			{
				request = VTSWebRequest.GetWebRequest(VTSPlayerWebApi.Leaderboard);
			}

			request.AddGetData("session_id", _sessionID.ToString());
			request.AddGetData("course_id", _pic.PerformProject.WebContextID.Value.ToString());

			// The service range is 1-based and inclusive: start 30 asks for places 31 to 60.
			request.AddGetData("min", (start + 1).ToString());
			request.AddGetData("max", (start + ITEMS_PER_PAGE).ToString());

			request.UseSFToken();

			yield return request.Run();

			if(request.GetResult(out LeaderboardResult leaderboardResult))
			{
				_errorMessage.SetActive(false);

				_myPlace = leaderboardResult.UserPosition;
				_nbPlayers = leaderboardResult.TotalUsers;

				// When the start lies past the last player, the rows keep what they showed before.
				if(_nbPlayers > start)
				{
					for(int i = 0; i < ITEMS_PER_PAGE; i++)
					{
						// place is 0-based and passed to SetInfo as is; place + 1 is the rank
						// compared with the user's own to highlight that row.
						int place = start + i;
						bool hasUser = leaderboardResult.Users.Count > i;

						UILeaderboardItem item = _items[i];
						if(hasUser)
						{
							LeaderboardUser user = leaderboardResult.Users[i];

							item.SetInfo(place, user, place + 1 == _myPlace);
						}

						item.gameObject.SetActive(hasUser);
					}
				}

				// An inactive first row means the page holds no users, so the empty-leaderboard
				// text is shown instead.
				if(!_items[0].isActiveAndEnabled)
				{
					_errorMessage.SetActive(true);
					_errorMessage.GetComponent<TMP_Text>().LocFormat("Leaderboard_Empty");
				}
			}
			else
			{
				// On failure the request's error label replaces the list message.
				_errorMessage.SetActive(true);
				_errorMessage.GetComponent<TMP_Text>().text = request.ErrorLabel;
			}
		}
	}
}
