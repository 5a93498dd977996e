/*
 * Player inventory popup. OnInit builds a left column of group headers and visible elements, puts
 * their toggles in one group and selects the element matching IdToSelect, or else the first one
 * shown. Select tears down any running video, PDF or sound, then starts a coroutine for the media
 * type that loads the media and sizes the target through its LayoutElement, or collapses the
 * target when there is no media. SetFullScreenMode shows a container reparented above the popup
 * and rebuilds the media there at screen sizes; on exit it rebuilds Movie and PDF media inline.
 * Game events are sent on open, select and close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SYDENOR;
using SYDENOR.PDF;
using SYDENOR.UIStyle;
using SYDENOR.VTS.Medias;
using ValneNix;

namespace SYDENOR.VTS.PL.SP.Inventory
{

  public class UIInventoryPopup : UIPopup
  {
    [SerializeField]
    private TMP_Text _title = null;

    [SerializeField]
    private Transform _leftColumnLayout = null;

    [SerializeField]
    private GameObject _selected = null;
    
    [SerializeField]
    private ScrollRect _contentScrollRect = null;

    [SerializeField]
    private RectTransform _imageRect = null;

    [SerializeField]
    private RectTransform _viewport = null;

    [SerializeField]
    private RawImage _targetImage = null;

    [SerializeField]
    private TMP_Text _targetText = null;

    [SerializeField]
    private Button _playSoundButton = null;

    [SerializeField]
    private Button _playVideoButton = null;

    /// <summary>
    /// Source returned by the last sound playback; it is stopped on each new selection and on
    /// destroy.
    /// </summary>
    private AudioSource _audioSource;

    [SerializeField]
    private GameObject _fullscreenContainer = null;

    [SerializeField]
    private Transform _fullscreenContent = null;

    [SerializeField]
    private ContentSizeFitter _contentSizeFitter = null;

    [SerializeField]
    private RawImage _targetImageFull = null;

    [SerializeField]
    private Button _fullScreenOnButton = null;

    [SerializeField]
    private Button _fullScreenOffButton = null;
    /// <summary>
    /// Set by CreateUIVideoPlayer; disposed and destroyed by DestroyItemPlayers.
    /// </summary>
    private UIVideoPlayer _uiVideoPlayer;
    /// <summary>
    /// Read by GetMaxHeight to choose between a height limit based on the viewport and one based on
    /// the screen.
    /// </summary>
    private bool _fullscreen;
    /// <summary>
    /// The inline and full-screen targets each get their own GIF player, created the first time it
    /// is needed and then reused.
    /// </summary>
    private AnimatedGifPlayer _animatedGifPlayer;
    private AnimatedGifPlayer _animatedGifPlayerFullScreen;

    private InventoryElement _selectedElement;
    private MediaManager _mediaManager;

    /// <summary>
    /// Lets other code preselect an element by ID before the popup opens; it is reset to null at
    /// the end of OnInit.
    /// </summary>
    public static string IdToSelect { get; set; }

    protected override void OnInit()
    {
      ResetDisplay();
      _mediaManager = PersistentSingleton<MediaManager>.Instance;

      Singleton<ScenarioMain>.Instance.AddGameEvent(new GameEvent("invOpen"));

      var toggleGroup = this.GetOrAddComponent<ToggleGroup>();
      // Exactly one element stays toggled on.
      toggleGroup.allowSwitchOff = false;
      UIPlayerInventoryElement toSelect = null;
      // Counts visible elements only, across all groups, so the indexes given to Select and the
      // invSelect event skip hidden elements.
      int globalIndex = 0;

      var groups = PersistentSingleton<VTSEngine>.Instance.Scenario.InventoryGroups;

      for (int i = 0; i < groups.Count; ++i)
      {
        var group = groups[i];

        UIPlayerInventoryGroup uiGroup = null;
        // A group with an empty name gets no header, and its elements go straight into the column.
        if (!string.IsNullOrEmpty(group.Name.GetText(true).Value))
        {
          uiGroup = Prefabs.Instantiate<UIPlayerInventoryGroup>();
          uiGroup.Init(group, i);
          uiGroup.transform.SetParent(_leftColumnLayout, false);
        }

        bool hasVisibleUIElement = false;

        foreach (var element in group.Elements)
        {
          if (Singleton<ScenarioMain>.Instance.VisibleInventoryElements.Contains(element.ID.Value))
          {
            var uiInvItem = Prefabs.Instantiate<UIPlayerInventoryElement>();
            uiInvItem.Init(element, globalIndex);
            uiInvItem.transform.SetParent(_leftColumnLayout, false);

            // globalIndex keeps changing after this pass, so each listener captures its own copy.
            var tmpElement = element;
            var tmpIndex = globalIndex;
            uiInvItem.Toggle.group = toggleGroup;
            uiInvItem.Toggle.AddListenerIfOn(() => Select(tmpElement, tmpIndex));

            // The first visible element is the default, and only a match with IdToSelect replaces
            // it. Example: with visible IDs a, b and c and IdToSelect set to b, b is chosen; with
            // no match, a is chosen.
            if (toSelect == null || element.ID.Value == IdToSelect)
            {
              toSelect = uiInvItem;
            }
            hasVisibleUIElement = true;
            ++globalIndex;
          }
        }

        // Removes a named header that has no visible elements under it.
        if (uiGroup != null && !hasVisibleUIElement)
        {
          // Destroy the unused group
          Destroy(uiGroup.gameObject);
        }
      }

      if (toSelect != null)
      {
        // Turning this toggle on goes through the listener registered above, so the initial
        // selection runs through Select.
        toSelect.Toggle.isOn = true;
      }

      IdToSelect = null;

      _title.VariableTextBindOrLoc(PersistentSingleton<VTSEngine>.Instance.Scenario.InventoryTitle, "Simulator_Inventory_Title");

      // make it full screen
      _fullscreenContainer.transform.SetParent(this.transform.parent.parent);
      _fullscreenContainer.transform.FitParentRect();

      _fullScreenOnButton.AddListener(() => SetFullScreenMode(true));
      _fullScreenOffButton.AddListener(() => SetFullScreenMode(false));

      // Hidden until SetFullScreenMode(true).
      _fullscreenContainer.SetActive(false);
    }

    protected override void OnClose()
    {
      Singleton<ScenarioMain>.Instance.AddGameEvent(new GameEvent("invClose"));
    }

    public void Select(InventoryElement element, int globalIndex)
    { 
      // Selecting the current element again sends no event and reloads nothing.
      if (_selectedElement == element)
        return;
      
      Singleton<ScenarioMain>.Instance.AddGameEvent(new GameEvent("invSelect", globalIndex));

      _selectedElement = element;
      // The previous video and PDF are destroyed and the sound stopped before any new media is
      // loaded.
      DestroyItemPlayers();
      _playSoundButton.gameObject.SetActive(false);
      if (_audioSource)
      {
        _audioSource.Stop();
        _audioSource = null;
      }

      // A null element hides the selection panel and ends the method here.
      _selected.gameObject.SetActive(element != null);

      if (element == null)
        return;

      if (!string.IsNullOrEmpty(element.MediaReference.Value))
      {
        // The type comes from the media looked up by path; any type not listed falls back to the
        // layout for no media.
        switch (MediaManager.GetMediaType(_mediaManager.GetMediaByPath(element.MediaReference.Value)))
        {
          case EMediaType.Image:
            StartCoroutine(SetImage(element, _targetImage, 0f, false, false));
            break;
          case EMediaType.Movie:
            StartCoroutine(SetVideo(element, _targetImage));
            break;
          case EMediaType.Sound:
            StartCoroutine(SetSound(element, _targetImage));
            break;
          case EMediaType.PDF:
            StartCoroutine(SetPDF(element, _targetImage));
            break;
          default:
            ShowNoMedia();
            break;
        }
      }
      else
      {
        ShowNoMedia();
      }

      _targetText.VariableTextBind(element.Text);

      // A scrollbar value of 1 puts the new content at the top.
      _contentScrollRect.verticalScrollbar.value = 1;
      _contentScrollRect.Reactivate();
    }

    /// <summary>
    /// Each media coroutine calls this first, then shows only the buttons its media needs.
    /// </summary>
    private void ResetDisplay()
    {
      _playSoundButton.gameObject.SetActive(false);
      _playVideoButton.gameObject.SetActive(false);
      _fullScreenOnButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shrinks the image area to zero size so the text takes all the room.
    /// </summary>
    private void ShowNoMedia()
    {
      _fullScreenOnButton.gameObject.SetActive(false);
      var layout = _targetImage.GetComponent<LayoutElement>();
      layout.preferredWidth = 0;
      layout.preferredHeight = 0;
    }

    /// <summary>
    /// Waits for the end of the frame before looking up the media, then loads it. The target is
    /// made transparent and sized to the available width by the maximum height, and
    /// PDFDisplayer.DisplayPDF runs with the target transform.
    /// </summary>
    IEnumerator SetPDF(InventoryElement element, RawImage target, float maxWidth = 0)
    {
      ResetDisplay();

      yield return new WaitForEndOfFrame();

      var elt = _mediaManager.GetMediaByPath(element.MediaReference.Value);

      if (elt == null)
      {
        Utils.LogWarning(Loc.Get("FailToLoad_Message"));
        _fullScreenOnButton.gameObject.SetActive(false);
        target.gameObject.SetActive(false);
        yield break;
      }
      else
      {
        target.gameObject.SetActive(true);
      }

      _fullScreenOnButton.gameObject.SetActive(true);

      yield return _mediaManager.LoadMedia(elt);
      // A maxWidth of 0 means the width is polled from _imageRect every frame; the loop keeps
      // waiting until layout gives that width a non-zero value.
      while (maxWidth == 0)
      {
        maxWidth = _imageRect.sizeDelta.x;
        yield return new WaitForEndOfFrame();
      }

      var maxHeight = GetMaxHeight();

      target.color = Color.clear;
      
      var layout = _targetImage.GetComponent<LayoutElement>();
      layout.preferredWidth = maxWidth;
      layout.preferredHeight = maxHeight;

      yield return StartCoroutine(PDFDisplayer.DisplayPDF(PDFDisplayer.EType.Internal, MediaManager.GetMediaFile(elt.Path.Value), target.transform, elt.Path.Value));
    }

    /// <summary>
    /// Loads the image and sizes the target from it. Example for an inline call: a 1200x600 image,
    /// an image rect 800 wide and a maximum height of 500 give a width of 800 and a height of 400.
    /// The height stays at 400, since it is under 500, and both are then divided by minRatio 1.2,
    /// which gives about 667x333.
    /// </summary>
    IEnumerator SetImage(InventoryElement element, RawImage target, float maxWidth = 0, bool allowExpends = false, bool FullScreen = false, float minRatio = 1.2f)
    {
      ResetDisplay();

      var elt = _mediaManager.GetMediaByPath(element.MediaReference.Value);

      if (elt == null)
      {
        Utils.LogWarning(Loc.Get("FailToLoad_Message"));
        _fullScreenOnButton.gameObject.SetActive(false);
        target.gameObject.SetActive(false);
        yield break;
      }

      yield return _mediaManager.LoadMedia(elt);

      target.gameObject.SetActive(true);

      while (maxWidth == 0)
      {
        maxWidth = _imageRect.sizeDelta.x;
        yield return new WaitForEndOfFrame();
      }

      var maxHeight = GetMaxHeight();

      _fullScreenOnButton.gameObject.SetActive(true);

      Vector2 size;
      Vector2 originalSize;

      // A GIF is played by an AnimatedGifPlayer on the target and sized from its frame size. Other
      // images are shown as a texture with a white tint.
      if (MediaManager.IsGif(elt))
      {
        AnimatedGifPlayer gifPlayer;

        if (FullScreen)
        {
          if (_animatedGifPlayerFullScreen == null)
            _animatedGifPlayerFullScreen = target.GetOrAddComponent<AnimatedGifPlayer>();
          gifPlayer = _animatedGifPlayerFullScreen;
        }
        else
        {
          if (_animatedGifPlayer == null)
            _animatedGifPlayer = target.GetOrAddComponent<AnimatedGifPlayer>();
          gifPlayer = _animatedGifPlayer;
        }
        gifPlayer.enabled = true;
        gifPlayer.Init(elt.bytes);
        gifPlayer.Play();
        gifPlayer.OverrideTimeScale = true;
        size = new Vector2(gifPlayer.Width, gifPlayer.Height);
      }
      else
      {
        target.color = Color.white;
        target.texture = elt.texture as Texture2D;
        size = new Vector2(elt.texture.width, elt.texture.height);
      }
      originalSize = size;

      // In full screen this clamping is skipped, so the native size is divided by minRatio alone.
      // Example: minRatio 1920/1280 = 1.5 shows a 600x300 image at 400x200.
      if (!FullScreen)
      {
        if (!allowExpends || size.x < maxWidth * minRatio)
        {
          size.x = Mathf.Min(maxWidth, originalSize.x);
          size.y = size.x * (originalSize.y / originalSize.x);
        }
        if (!allowExpends || size.y < maxHeight * minRatio)
        {
          size.y = Mathf.Min(size.y, maxHeight);
          size.x = size.y * (originalSize.x / originalSize.y);
        }
      }

      var layout = target.GetComponent<LayoutElement>();
      // Both sides are divided by minRatio, so an inline image that has been clamped still ends up
      // smaller than the maximum.
      layout.preferredWidth = size.x / minRatio;
      layout.preferredHeight = size.y / minRatio;
    }


    /// <summary>
    /// Sound has nothing to display, so the target stays hidden and only the play button is shown.
    /// Listeners are cleared before adding a new one, so repeated selections do not pile up
    /// handlers. Each click stores the new AudioSource so that Select and OnDestroy can stop it.
    /// </summary>
    IEnumerator SetSound(InventoryElement element, RawImage target, float maxWidth = 0)
    {
      ResetDisplay();

      var elt = _mediaManager.GetMediaByPath(element.MediaReference.Value);

      if (elt == null)
      {
        Utils.LogWarning(Loc.Get("FailToLoad_Message"));
        target.gameObject.SetActive(false);
        _playSoundButton.gameObject.SetActive(false);
        yield break;
      }
      else
      {
        target.gameObject.SetActive(false);
        _playSoundButton.gameObject.SetActive(true);
      }

      yield return _mediaManager.LoadMedia(elt);
      while (maxWidth == 0)
      {
        maxWidth = _imageRect.sizeDelta.x;
        yield return new WaitForEndOfFrame();
      }

      target.color = Color.clear;

      _playSoundButton.onClick.RemoveAllListeners();
      _playSoundButton.AddListener(() =>
      {
        _audioSource = VTSEngine.PlaySound(elt.clip);
      });
    }

    IEnumerator SetVideo(InventoryElement element, RawImage target, float maxWidth = 0)
    {
      ResetDisplay();

      var elt = _mediaManager.GetMediaByPath(element.MediaReference.Value);

      if (elt == null)
      {
        Utils.LogWarning(Loc.Get("FailToLoad_Message"));
        _fullScreenOnButton.gameObject.SetActive(false);
        target.gameObject.SetActive(false);
        yield break;
      }
      else
      {
        target.gameObject.SetActive(true);
      }

      while (maxWidth == 0)
      {
        maxWidth = _imageRect.sizeDelta.x;
        yield return new WaitForEndOfFrame();
      }

      var maxHeight = GetMaxHeight();

      var layout = _targetImage.GetComponent<LayoutElement>();
      target.color = Color.clear;
      
      _fullScreenOnButton.gameObject.SetActive(true);
      
      CreateUIVideoPlayer(MediaManager.GetMediaFile(elt.Path.Value), true, target, elt.VideoAudio.Value);

      layout.preferredWidth = maxWidth;
      // Needs CreateUIVideoPlayer above to have set _uiVideoPlayer. Example: a maxWidth of 800 and
      // a Ratio of 1.6 give 500, which is then capped by GetMaxHeight.
      layout.preferredHeight = Mathf.Min(maxWidth / _uiVideoPlayer.Ratio, maxHeight);

      yield return null;
    }

    private float GetMaxHeight()
    {
      if (!_fullscreen)
      {
        return _viewport.rect.height - 100; // the - allows marge for extended buttons and skip button, just easier for testing with content
      }
      else
      {
        // Screen height in the canvas's local units; for example, 1080 pixels at a lossy scale of
        // 1.5 gives 720.
        return Screen.height / transform.lossyScale.y;
      }
    }

    /// <summary>
    /// Does nothing when no element is selected. Entering full screen brings ScenarioMain's
    /// top-right panel to the front, offset by the exit button's rounded width plus 4. Leaving
    /// moves the panel back and calls OnPointerExit on the style of the enter button.
    /// </summary>
    public void SetFullScreenMode(bool fullscreen)
    { 
      if (_selectedElement == null)
        return;
      
      _fullscreen = fullscreen;

      if (!fullscreen)
      {
        Singleton<ScenarioMain>.Instance.MoveTopRightPanelBack();
        _fullScreenOnButton.GetOrAddComponent<UISelectableStyle>().OnPointerExit(null);
      }
      else
      {
        int widthOfButtonInSim = Mathf.RoundToInt(_fullScreenOffButton.GetComponent<RectTransform>().rect.width);
        Singleton<ScenarioMain>.Instance.MoveTopRightPanelToFront(widthOfButtonInSim + 4);
      }

      // Any existing video or PDF is torn down in both directions before the media is rebuilt for
      // the new mode.
      DestroyItemPlayers();

      _fullscreenContainer.SetActive(fullscreen);
      // Re-enables the size fitter and resets the pivot and anchors; Movie and PDF turn the fitter
      // off again and stretch the content instead.
      _contentSizeFitter.enabled = true;

      _fullscreenContent.GetComponent<RectTransform>().SetPivotY(.5f);
      _fullscreenContent.GetComponent<RectTransform>().SetAnchors(Vector2.up, Vector2.one / 2);

      EMediaType mediaType = MediaManager.GetMediaType(_mediaManager.GetMediaByPath(_selectedElement.MediaReference.Value));

      var refRes = transform.root.GetComponent<CanvasScaler>().referenceResolution;

      switch (mediaType)
      {
        // Leaving full screen for an image starts nothing, because the inline target was never
        // destroyed.
        case EMediaType.Image:
          if (fullscreen)
          {
            // maxWidth is the reference width in local units minus 8, expansion is allowed, and
            // minRatio is the screen width over the reference width.
            StartCoroutine(SetImage(_selectedElement, _targetImageFull, (refRes.x / transform.lossyScale.x) - 8, true, true, Screen.width / refRes.x));
          }
          break;
        case EMediaType.Movie:
          if (fullscreen)
          {
            _contentSizeFitter.enabled = false;
            _fullscreenContent.FitParentRect();
            StartCoroutine(SetVideoFullscreen(_selectedElement, _targetImageFull));
          }
          else
          {
            StartCoroutine(SetVideo(_selectedElement, _targetImage));
          }
          break;
        case EMediaType.PDF:
          if (fullscreen)
          {
            _contentSizeFitter.enabled = false;
            _fullscreenContent.FitParentRect();
            StartCoroutine(SetPDFFullscreen(_selectedElement, _targetImageFull));
          }
          else
          {
            StartCoroutine(SetPDF(_selectedElement, _targetImage));
          }
          break;
      }
    }

    /// <summary>
    /// The video step is skipped when no player exists; PDFDisplayer.DestroyPDF is called every
    /// time.
    /// </summary>
    private void DestroyItemPlayers()
    {
      if (_uiVideoPlayer != null)
      {
        _uiVideoPlayer.Dispose();
        Destroy(_uiVideoPlayer.gameObject);
      }
      _uiVideoPlayer = null;
      PDFDisplayer.DestroyPDF();
    }

    /// <summary>
    /// Sizes the full-screen target to the screen in canvas units with 8 units taken off, scrolls
    /// the enclosing view to the top, and plays from the path relative to the platform.
    /// </summary>
    private IEnumerator SetVideoFullscreen(InventoryElement el, RawImage target)
    {
      target.color = Color.clear;
      var layout = target.GetComponent<LayoutElement>();
      layout.preferredWidth = Screen.width / transform.lossyScale.x - 8;
      layout.preferredHeight = Screen.height / transform.lossyScale.y - 8;
      var scrollview = layout.GetComponentInParent<ScrollRect>();
      if (scrollview)
      {
        scrollview.verticalNormalizedPosition = 1;
      }

      MediaElement elt = _mediaManager.GetMediaByPath(el.MediaReference.Value);
      CreateUIVideoPlayer(_mediaManager.GetPlatformRelativePath(elt), true, target, elt.VideoAudio.Value);
      yield return null;
    }

    /// <summary>
    /// Adds the player as a child of the target, hides its skip button and initialises it with the
    /// path and the sound flag; SetVideo reads the player's Ratio right after this.
    /// </summary>
    private void CreateUIVideoPlayer(string path, bool playWhenIsready, RawImage target, bool sound)
    {
      _uiVideoPlayer = UIVideoPlayer.Create();
      target.transform.AddChildNormalized(_uiVideoPlayer, true);
      _uiVideoPlayer.SkipButton.gameObject.SetActive(false);
      PlayVideoParams param = new PlayVideoParams
      {
        path = path,
        sound = sound
      };
      _uiVideoPlayer.Init(param);
    }

    /// <summary>
    /// Fills the reference resolution with 16 units taken off, and sets the content's pivot and
    /// anchors to the top before displaying the PDF in its full mode.
    /// </summary>
    IEnumerator SetPDFFullscreen(InventoryElement el, RawImage target)
    {
      target.color = Color.clear;
      var layout = target.GetComponent<LayoutElement>();
      var refRes = transform.root.GetComponent<CanvasScaler>().referenceResolution;
      layout.preferredWidth = refRes.x - 16;
      layout.preferredHeight = refRes.y - 16;
      _fullscreenContent.GetComponent<RectTransform>().SetPivotY(1f);
      _fullscreenContent.GetComponent<RectTransform>().SetAnchors(Vector2.up, Vector2.one);
      var scrollview = layout.GetComponentInParent<ScrollRect>();
      if (scrollview)
      {
        scrollview.verticalNormalizedPosition = 1;
      }

      var elt = _mediaManager.GetMediaByPath(el.MediaReference.Value);
      yield return StartCoroutine(PDFDisplayer.DisplayPDF(PDFDisplayer.EType.Full, MediaManager.GetMediaFile(elt.Path.Value), target.transform, elt.Path.Value));
    }

    private void OnDestroy()
    {
      if (_audioSource != null)
      {
        _audioSource.Stop();
        _audioSource = null;
      }
      // The container was moved out of this popup's hierarchy in OnInit, so it would not be
      // destroyed along with the popup.
      Destroy(_fullscreenContainer);
    }
  }
}
