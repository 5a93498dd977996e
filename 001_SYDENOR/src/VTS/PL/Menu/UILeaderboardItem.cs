/*
 * Fills one leaderboard row from a user record. The zero-based index becomes the displayed place,
 * and the first three rows get bold text, the "main" score style key and a matching podium icon.
 * The row is highlighted when it belongs to the player. SetInfo assigns every visual part, so
 * calling it again fully repaints a row.
 */
using SYDENOR.VTS.PL;
using SYDENOR.VTS.PL.Menu;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS.PL.Menu
{
    public class UILeaderboardItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject _highlight;

        [SerializeField]
        private TMP_Text _place;

        [SerializeField]
        private GameObject _podiumIcon;

        [SerializeField]
        private TMP_Text _name;

        [SerializeField]
        private TMP_Text _score;

        public void SetInfo(int index, LeaderboardUser user, bool isPlayer)
        {
            // Name can be formatted with differents fields (name only, name + surname). Here we use named + surname
            string playerName = $"{user.FirstName.Value} {user.LastName.Value}";
            // Trim removes the space that the interpolation leaves when one name part is empty, so
            // "Ann " becomes "Ann"; two empty parts give an empty string, which triggers the
            // unknown-user label.
            playerName = playerName.Trim();
            if (string.IsNullOrEmpty(playerName))
            {
                playerName = Loc.Get("Leaderboard_UnknownUser");
            }

            // Places are one-based, so index 0 shows "1".
            _place.text = (index + 1).ToString();
            _name.text = playerName;
            _score.text = user.Score.ToString();
            FontStyles fontStyle = index < 3 ? FontStyles.Bold : FontStyles.Normal;
            _place.fontStyle = fontStyle;
            _name.fontStyle = fontStyle;
            _score.fontStyle = fontStyle;

            // The top three rows use the "main" style key for the score; every other row uses
            // "player_duck_gray".
            string fontStyleKey = index < 3 ? "main" : "player_duck_gray";
            _score.gameObject.GetComponent<SYDENOR.UIStyle.UIGraphicStyle>().StyleKey = fontStyleKey;

            // Child i of the podium icon is shown only for index i, so rows at index 3 and above
            // show no podium icon.
            for (var i = 0; i < 3; i++)
            {
                _podiumIcon.transform.GetChild(i).gameObject.SetActive(index == i);
            }
            _highlight.SetActive(isPlayer);
        }
    }
}
