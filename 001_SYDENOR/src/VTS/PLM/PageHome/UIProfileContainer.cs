/*
 * Opens the player account menu each time the profile button is clicked.
 */
using SYDENOR.VTS.PL;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIProfileContainer : MonoBehaviour
    {
        [SerializeField] private Button _profileButton;

        private void Start()
        {
            _profileButton.AddListener(() =>
            {
                UIPlayerAccountMenu.Create();
            });
        }

    }
}
