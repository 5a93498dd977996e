/*
 * Builds one collapsible group of badges for an experience: a title, a UIBadgeItem per badge, and
 * a progress label and bar counting the earned ones. The header button toggles the list's
 * visibility and flips the dropdown arrow.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL
{
    public class UIExperienceBadges : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _experienceNameLabel;
        [SerializeField]
        private TMP_Text _progressLabel;
        [SerializeField]
        private RectTransform _progressBar;
        [SerializeField]
        private Transform _badgesLayout;
        [SerializeField]
        private Transform _dropdownImage;
        [SerializeField]
        private Button _closeDropDown;

        /// <summary>
        /// Starts as open, matching a visible layout, so the first click closes the list.
        /// </summary>
        private bool _listOpen = true;
        public const float ANIM_DURATION = 0.35f;

        public void Init(IList<Badge> badges, string sessionName, string experienceName, HashSet<string> activeBadgesIDs, string contextID, object picObject)
        {
            // The title is "session - experience" when a session name is given, and the experience
            // name alone otherwise.
            if(!string.IsNullOrEmpty(sessionName))
                _experienceNameLabel.text = sessionName + " - ";
            else
                _experienceNameLabel.text = string.Empty;

            _experienceNameLabel.text += experienceName;
            int count = 0;

            foreach (Badge badge in badges)
            {
                 // Each Init call appends new items and registers another listener; nothing
                 // already in the layout is removed.
                 UIBadgeItem instantiatedObject = Prefabs.Instantiate<UIBadgeItem>();
                _badgesLayout.AddChildNormalized(instantiatedObject);
                // A badge counts as earned when its ID is in activeBadgesIDs.
                bool isActive = activeBadgesIDs.Contains(badge.ID.Value);
                instantiatedObject.Init(badge, isActive, contextID, picObject);
                if (isActive)
                    count++;
            }

            // Plural form uses activeBadgesIDs.Count, but the label and bar use count, the IDs
            // that match listed badges. E.g. 3 active IDs but only 2 in this list gives "2 / 5"
            // with a bar at 0.4. An empty badges list gives an empty bar.
            string locKey = Loc.GetPluralKey("Badges_EarnedCount", activeBadgesIDs.Count);
            _progressLabel.text = Loc.Format(locKey, count, badges.Count);
            _progressBar.anchorMax = new Vector2(badges.Count > 0 ? (float)count / (float)badges.Count : 0f, 1);
            // Zeroing offsetMax puts the bar's right edge exactly on the anchor fraction.
            _progressBar.offsetMax = Vector2.zero;

            _closeDropDown.AddListener(OpenCloseList);
        }

        private void OpenCloseList()
        {
            _listOpen = !_listOpen;

            _badgesLayout.gameObject.SetActive(_listOpen);
            // An open list gets a y scale of -1, which flips the arrow vertically; a closed list
            // restores 1.
            _dropdownImage.localScale = new Vector3(1, _listOpen ? -1 : 1, 1);
        }
    }
}
