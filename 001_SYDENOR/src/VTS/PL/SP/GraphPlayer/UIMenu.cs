/*
 * Base view of a menu block, built from the prefabs of a MenuTemplate. Init stores the block, the
 * template, the filtered choices, the background and the set of used choices. It then loads choice
 * images in a coroutine when the template allows images, or continues at once.
 * OnImagesLoadFinished sets the title, creates one UIMenuChoice per displayed choice, applies
 * spacing, calls the OnInit hook so subclasses can place the choices, animates them and raises
 * OnInitEnd. A click raises OnChoiceSelected with the choice's index in the block's full choice
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;
using SYDENOR.VTS.PL.Medias;
using TMPro;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIMenu : MonoBehaviour
    {
        //---------------------------------------------------------------------

        [Header("Main")]
        [SerializeField] private GameObject _titleContainer = default;
        [SerializeField] private TMP_Text _title = default;

        [SerializeField] protected Transform _choicesContainer = default;

        private UIBackgroundMedia _backgroundMedia;

        [Header("Layout auto-spacing")]
        [SerializeField] private bool _useAutoSpacing = default;
        [SerializeField] private float _minAutoSpacing = default;
        [SerializeField] private float _maxAutoSpacing = default;

        //---------------------------------------------------------------------

        protected MenuBlock _menuBlock;
        protected MenuTemplate _template;
        protected List<MenuChoice> _choicesToDisplay { get; set; }
        /// <summary>
        /// This is the same HashSet object that was passed to Init, not a copy.
        /// </summary>
        protected HashSet<int> _alreadySelectedChoices;
        //---

        public const float ANIM_DURATION = 0.25f;

        protected bool _startAnimFinished;

        //---------------------------------------------------------------------
        #region Public

        public List<UIMenuChoice> Choices { get; set; } = new List<UIMenuChoice>();
        public Transform ChoicesContainer => _choicesContainer;
        /// <summary>
        /// Setting this to false before initialization finishes skips the automatic AnimateChoices
        /// call.
        /// </summary>
        public bool AnimateChoicesAtInitEnd { get; set; } = true;

        //---
        public System.Action OnInitEnd { get; set; }

        public System.Action<int> OnChoiceSelected { get; set; }

        //---------------------------------------------------------------------

        public static bool IsInEditor => !Singleton<ScenarioMain>.Exists;

        public static UIMenu CreateFromTemplate(MenuTemplate template)
        {
            // The prefab name comes from the template's "Main" asset.
            return Prefabs.Instantiate<UIMenu>(template.GetAssetName("Main"));
        }

        public void Init(MenuBlock menu,
                         MenuTemplate template,
                         List<MenuChoice> choicesToDisplay,
                         UIBackgroundMedia backgroundMedia,
                         HashSet<int> alreadySelectedChoices)
        {
            _menuBlock = menu;
            _template = template;

            _choicesToDisplay = choicesToDisplay;
            _backgroundMedia = backgroundMedia;
            _alreadySelectedChoices = alreadySelectedChoices;

            // Manage Background media
            RefreshBackgroundMedia();

            // The title starts hidden, and RefreshTitle decides later whether to show it.
            if (_titleContainer != null) { _titleContainer.SetActive(false); }

            // Font Scale
            ScaleFontSize.Apply(_title);

            if (_template.allowImages)
            {
                // Choices are created only after every image has loaded, so Choices stays empty
                // until then.
                StartCoroutine(LoadImages());
            }
            else
            {
                OnImagesLoadFinished();
            }
        }

        private IEnumerator LoadImages()
        {
            // Load images
            foreach (MenuChoice choice in _choicesToDisplay)
            {
                if (choice.Media.HasValue)
                {
                    MediaElement media = PersistentSingleton<MediaManager>.Instance.GetMediaByPath(choice.Media.Value);
                    // Media that is missing or already loaded is skipped; the others are loaded
                    // one after another.
                    if (media != null && !media.IsLoaded)
                    {
                        yield return PersistentSingleton<MediaManager>.Instance.LoadMedia(media);
                    }
                }
            }

            OnImagesLoadFinished();
        }

        private void OnImagesLoadFinished()
        {
            RefreshTitle(null);

            // Create Choices
            for (int i = 0; i < _choicesToDisplay.Count; ++i)
            {
                MenuChoice choice = _choicesToDisplay[i];
                UIMenuChoice uIChoice = Prefabs.Instantiate<UIMenuChoice>(_template.GetAssetName("Item"));

                _choicesContainer.AddChildNormalized(uIChoice);
                uIChoice.GetComponent<RectTransform>().localRotation = Quaternion.identity;

                // i indexes _choicesToDisplay, but the set and the outputs use indices into the
                // block's full choice list, which differ once a choice is filtered out.
                int choiceIndex = _menuBlock.Choices.IndexOf(choice);
                bool justViewed = _menuBlock.PreviousChoicesAvailable.Value || !_alreadySelectedChoices.Contains(choiceIndex);
                int index = i;
                // choiceIndex is declared inside the loop, so each callback reports its own choice
                // rather than the last one.
                uIChoice.Init(this, _menuBlock, _template, choice, index, justViewed, () =>
                {
                    OnChoiceSelected?.Invoke(choiceIndex);
                });
                Choices.Add(uIChoice);
            }

            // Layout auto-spacing
            if (_useAutoSpacing)
            {
                // Spacing falls from max to min as the choice count rises from 2 to 10. Examples:
                // 2 choices give t=0 and then 1, so the spacing is max. 6 choices give 0.5 and
                // then 0.125, so the spacing is 87.5% of the way to min. 10 or more choices give
                // min.
                float t = Mathf.InverseLerp(2.0f, 10f, Choices.Count);
                t = Mathf.Pow(1 - t, 3);

                float spacing = Mathf.Lerp(_maxAutoSpacing, _minAutoSpacing, 1 - t);

                spacing *= VTSPlayer.UIScale;

                // A horizontal or vertical layout is tried first, and a grid gets the same spacing
                // on both axes. With neither present, nothing changes.
                if (_choicesContainer.TryGetComponent(out HorizontalOrVerticalLayoutGroup layout))
                {
                    layout.spacing = spacing;
                }
                else if (_choicesContainer.TryGetComponent(out GridLayoutGroup gridLayout))
                {
                    gridLayout.spacing = new Vector2(spacing, spacing);
                }
            }

            // Called after all choices exist, so subclasses can position them.
            OnInit();

            if (AnimateChoicesAtInitEnd)
            {
                AnimateChoices();
            }
            OnInitEnd?.Invoke();
        }

        protected virtual void OnInit() { }

        //-----

        public virtual void RefreshTitle(string forcedTitle)
        {
            bool showTitle = _template.allowTitle && _title != null;

            if (_titleContainer != null)
            {
                _titleContainer.SetActive(showTitle);
            }

            if (showTitle)
            {
                // A non-null forcedTitle replaces the block's own title.
                string title = forcedTitle ?? _menuBlock.Title.GetText().Value;
                if (Singleton<ScenarioMain>.Exists)
                {
                    title = ScenarioMain.ReplaceTextVariables(title);
                }
                _title.text = title;
                if (_titleContainer != null)
                {
                    // A title that resolves to empty hides the container even when the template
                    // allows titles.
                    _titleContainer.SetActive(!string.IsNullOrEmpty(title));
                }
            }
        }

        public void RefreshBackgroundMedia()
        {
            if (_backgroundMedia != null)
            {
                _backgroundMedia.SetMediaInfo(_menuBlock.BackgroundMedia);
            }
        }

        //-----

        public void AnimateChoices()
        {
            // Each choice gets ANIM_DURATION plus i times this step. Example: 4 choices give a
            // step of 0.08, so the values are 0.25, 0.33, 0.41 and 0.49. 20 choices give a step of
            // 0, and more than 20 make it negative.
            float delayCoef = 0.1f - Choices.Count / 10f * 0.05f;
            for (int i = 0; i < Choices.Count; ++i)
            {
                Choices[i].PlayOpenAnimation(ANIM_DURATION + i * delayCoef);
            }
        }

        //---

        public bool HasVisibleTitle()
        {
            // Counts as visible only if the label is active in the hierarchy and its text is not
            // blank.
            return _title != null && _title.gameObject.activeInHierarchy && !string.IsNullOrWhiteSpace(_title.text);
        }

        #endregion
    }
}
