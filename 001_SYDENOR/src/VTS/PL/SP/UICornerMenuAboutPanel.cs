/*
 * Popup that shows project details and the player's account state. On init it fills in the title,
 * author and custom version, hiding the author and version rows when those values are unset. It
 * loads the logo through the media manager by its path. It then switches between the account block
 * and a not-connected label, depending on whether the login is valid for the player.
 */
using SYDENOR.UIStyle;
using SYDENOR.VTS.Account;
using SYDENOR.VTS.Medias;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SYDENOR.VTS.PL.SP
{
    public class UICornerMenuAboutPanel : UIPopup
    {
        [Header("About")]
        [SerializeField] private RawImage _logoImage;
        [SerializeField] private TMP_Text _titleLabel;
        [SerializeField] private GameObject _authorContainer;
        [SerializeField] private TMP_Text _authorLabel;
        [SerializeField] private GameObject _versionContainer;
        [SerializeField] private TMP_Text _versionLabel;

        [Header("Account")]
        [SerializeField] private TMP_Text _notConnectedLabel;
        [SerializeField] private GameObject _accountContainer;
        [SerializeField] private TMP_Text _userNameLabel;
        [SerializeField] private TMP_Text _loginLabel;

        protected override void OnInit()
        {
            transform.FitParentRect();

            Project project = VTSEngine.Instance.Project;

            _titleLabel.text = project.Name.Value;
            _authorLabel.text = project.Author.Value;
            _authorContainer.SetActive(project.Author.HasValue);
            _versionLabel.text = project.CustomVersion.Value;
            _versionContainer.SetActive(project.CustomVersion.HasValue);

            // An empty logo path, or a path with no matching media, leaves the texture as it was.
            if (!string.IsNullOrEmpty(project.Logo.Value))
            {
                var logoMedia = MediaManager.Instance.GetMediaByPath(project.Logo.Value);
                if (logoMedia != null)
                {
                    _logoImage.texture = logoMedia.texture;
                    _logoImage.SetAspectRatioFromTexture();
                }
            }
            // The logo's grandparent container is hidden whenever no texture is assigned, whether
            // none was found here or the prefab had none.
            _logoImage.transform.parent.parent.gameObject.SetActive(_logoImage.texture != null);

            var accountManager = AccountManager.Instance;
            bool accountActivated = accountManager.LoginIsValidForPlayer();
            _notConnectedLabel.gameObject.SetActive(!accountActivated);
            _accountContainer.SetActive(accountActivated);
            // Name and login are written even when the account container is hidden.
            _userNameLabel.text = accountManager.FullName;
            _loginLabel.text = accountManager.Login;
        }
    }
}
