/*
 * Gates the project behind a password. Start creates a persistent variables manager, hides the
 * error, focuses the field and wires the buttons; the cancel button is hidden on WebGL and
 * otherwise exits the experience. A coroutine loads the menu background before fading the
 * transition to clear. Validate launches the project only when the text equals the project
 * password exactly; otherwise it shows the error, which the field's listener hides again.
 */
using SYDENOR.VTS.Medias;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.PagePassword
{
    public class UIPasswordPage : Singleton<UIPasswordPage>
    {
        [SerializeField]
        private RawImage _backgroundImage = null;
        [SerializeField]
        private TMP_InputField _passwordField = null;
        [SerializeField]
        private TMP_Text _errorLabel = null;
        [SerializeField]
        private Button _validateButton = null;
        [SerializeField]
        private Button _cancelButton = null;

        public VariablesManager VariablesManager { get; private set; }

        /// <summary>
        /// Name of the scene holding this page.
        /// </summary>
        public const string SCENE_NAME = "PasswordScene";

        #region INIT

        // Start is called before the first frame update
        void Start()
        {
            VariablesManager = VTSPlayer.Instance.CreatePersistentVariablesManager();

            _errorLabel.gameObject.SetActive(false);
            _passwordField.Select();
            _passwordField.AddListener(() => _errorLabel.gameObject.SetActive(false));
            _passwordField.SupportWebMobile();
            _validateButton.AddListener(Validate);
            if(AppInfos.WebGL)
            {
                _cancelButton.gameObject.SetActive(false);
            }
            else
            {
                _cancelButton.AddListener(VTSPlayer.Instance.ExitExperience);
            }

            StartCoroutine(InitCoroutine());
        }

        IEnumerator InitCoroutine()
        {
            MediaElement backgroundMedia = MediaManager.Instance.GetMediaByPath(VTSEngine.Instance.Project.MenuBackground.Value);
            // The background is loaded before the fade, so the page appears with its image already
            // in place.
            yield return MediaManager.Instance.LoadMedia(backgroundMedia);
            if(backgroundMedia != null)
            {
                _backgroundImage.texture = backgroundMedia.texture;
            }

            yield return StartCoroutine(TransitionManager.Instance.FadeToClear(0.35f));
        }

        #endregion INIT

        #region VALIDATION

        private void Validate()
        {
            // Plain string comparison: case and spaces must match exactly.
            if(_passwordField.text == VTSEngine.Instance.Project.Password.Value)
            {
                VTSPlayer.Instance.LaunchProject();
            }
            else
            {
                _errorLabel.gameObject.SetActive(true);
            }
        }

        #endregion VALIDATION
    }
}
