/*
 * Fills a profile header from AccountManager when it starts: the full name, a company label,
 * upper-case initials, and the profile picture once one is loaded or finishes loading. The picture
 * replaces both the initials and the default display. SetAnonymousMode switches the name to a
 * fixed placeholder that depends on the app language and hides the company.
 */
namespace SYDENOR.VTS.Profile
{
    using SYDENOR.VTS.Account;

    using TMPro;

    using UnityEngine;
    using UnityEngine.UI;

    public class UIProfileDisplay : MonoBehaviour
    {
        [SerializeField]
        private GameObject _defaultDisplay;
        [SerializeField]
        private RawImage _image;
        [SerializeField]
        private GameObject _initialsContainer;
        [SerializeField]
        private TMP_Text _initialsLabel;
        [SerializeField]
        private TMP_Text _nameLabel;
        [SerializeField]
        private TMP_Text _companyLabel;

        private void Start()
        {
            AccountManager accMan = AccountManager.Instance;
            string firstName = accMan.FirstName;
            string lastName = accMan.LastName;
            // Trim covers a missing half: an empty first name leaves just the last name, without a
            // leading space.
            string fullName = (firstName + " " + lastName).Trim();

            if (string.IsNullOrEmpty(fullName))
            {
                _nameLabel?.SetActive(false);
            }
            else
            {
                _nameLabel.text = fullName;
            }

            // The company text is empty unless AccountManager.UserIsSF holds.
            _companyLabel.text = !AccountManager.UserIsSF ? string.Empty : "Northwind Studio";

            string initials = firstName.Truncate(1) + lastName.Truncate(1);
            // When there are no initials, the default display is shown instead.
            bool hasInitials = initials.Length > 0;

            _defaultDisplay.SetActive(!hasInitials);
            _initialsLabel.SetActive(hasInitials);

            if (hasInitials)
            {
                _initialsLabel.text = initials.ToUpper();
            }

            // The picture stays hidden until an image is available.
            _image.SetActive(false);

            if (accMan.ProfileImage != null)
            {
                this.SetImage(accMan.ProfileImage);
            }
            else if (accMan.IsLoadingProfileImage)
            {
                this.StartCoroutine(this.WaitForImage(accMan));
            }
        }

        private System.Collections.IEnumerator WaitForImage(AccountManager accountManager)
        {
            // Polls once per frame until loading ends; if no image results, the initials or the
            // default display remain.
            while (accountManager.IsLoadingProfileImage)
            {
                yield return null;
            }

            if (accountManager.ProfileImage != null)
            {
                this.SetImage(accountManager.ProfileImage);
            }
        }

        private void SetImage(Texture2D image)
        {
            _image.SetActive(true);
            _image.texture = image;

            _initialsContainer.SetActive(false);
            _defaultDisplay.SetActive(false);
        }

        public void SetAnonymousMode()
        {
            _defaultDisplay.SetActive(true);
            // The name text comes from a getter that returns one placeholder name for the FR app
            // language and another otherwise.
            _nameLabel.SetTextGetter(() => Loc.GetAppLanguage() == "FR" ? "Jean DUPONT" : "John DOE");
            _companyLabel.SetActive(false);
        }
    }
}
