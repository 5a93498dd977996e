/*
 * Shows a character's preview image on a RawImage that has its own copy of the preview material,
 * and tints the image and an optional border. A character id, plain or observable, is bound
 * through SetCharacter or SetCharacterID; each binding or value change works out a state and picks
 * a texture. The choices are an override media preview, the player texture, the avatar preview, a
 * voice-over image loaded from disk, or the missing-media texture. Subclasses hook in through
 * OnAwake, UpdateDisplay(state) and Dispose.
 */
using SYDENOR.VTS.Catalog;
using SYDENOR.VTS.Medias;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public class UICharacterPreview : MonoBehaviour
    {
        /// <summary>
        /// When false, per-character preview colors and override images are ignored and the project
        /// main color is used.
        /// </summary>
        [SerializeField] private bool _allowOverride = true;
        [SerializeField] private Image _imageBorder = null;

        private Project _project;
        private IObservableValue<string> _characterID;
        private RawImage _image;

        /// <summary>
        /// Holds the last override media load so UpdateDisplay can stop it before choosing a new
        /// image.
        /// </summary>
        protected Coroutine _loadMediaCoroutine;
        [SerializeField] private GameObject _tooltipTarget = null;
        protected Project Project => _project;
        protected string CharacterID => _characterID?.Value;
        protected RawImage Image => _image;

        protected enum EPreviewState
        {
            None, MissingCharacter, Player, MissingAvatar, Character
        }

        private void Awake()
        {
            _project = VTSEngine.Instance.Project;
            _image = this.GetOrAddComponent<RawImage>();
            // A fresh material per preview, so setting the texture ratio and color here does not
            // touch other previews that share the asset material.
            _image.material = new Material(EngineAssets.CharacterPreviewMaterial);
            _image.color = Color.white;

            if (_imageBorder != null)
            {
                _imageBorder.color = Color.white;
            }

            // Runs after the project and image are set up, so subclasses can use them.
            OnAwake();
        }

        protected virtual void OnAwake() { }

        /// <summary>
        /// A null id clears the binding; any other id is wrapped in an ObservableString that fires
        /// no outside changes.
        /// </summary>
        public void SetCharacter(string characterID)
        {
            if (characterID == null)
            {
                SetCharacterID(null);
                return;
            }
            SetCharacterID(new ObservableString(characterID));
        }

        /// <summary>
        /// Unsubscribes from the old source before subscribing to the new one, so only the current
        /// source triggers updates. The tooltip goes on _tooltipTarget, or on this object when none
        /// is set, and is removed when the character is not found.
        /// </summary>
        public void SetCharacterID(IObservableValue<string> characterID)
        {
            if (_characterID != null)
            {
                _characterID.OnValueChanged -= CharacterID_OnValueChanged;
            }

            _characterID = characterID;

            if (_characterID != null)
            {
                _characterID.OnValueChanged += CharacterID_OnValueChanged;
            }

            var character = _project.GetCharacter(CharacterID);
            var tooltipTarget = gameObject;
            if (_tooltipTarget != null)
            {
                tooltipTarget = _tooltipTarget;
            }
            
            if(tooltipTarget != null)
            {
                if (character != null)
                {
                    tooltipTarget.GetOrAddComponent<UITooltipTrigger>().Text = 
                        _project.GetCharacterName(character);
                }
                else
                {
                    tooltipTarget.DestroyComponent<UITooltipTrigger>();
                }
            }
            
            UpdateDisplay();
        }

        private void CharacterID_OnValueChanged(IObservableValue<string> sender, string oldValue, string newValue)
        {
            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            UpdateDisplay(GetState(CharacterID));
        }

        /// <summary>
        /// Checks run in order: an empty id gives None, an unknown id gives MissingCharacter, a
        /// player gives Player before any avatar lookup, and an avatar missing from the catalog
        /// gives MissingAvatar.
        /// </summary>
        private EPreviewState GetState(string characterID)
        {
            if (string.IsNullOrEmpty(characterID)) return EPreviewState.None;

            var character = _project.GetCharacter(characterID);
            if (character == null) return EPreviewState.MissingCharacter;
            if (character.IsPlayer) return EPreviewState.Player;

            var avatar = CatalogManager.GetAvatar(character.AvatarID.Value);
            if (avatar == null) return EPreviewState.MissingAvatar;
            return EPreviewState.Character;
        }

        protected virtual void UpdateDisplay(EPreviewState state)
        {
            if(_loadMediaCoroutine != null)
            {
                StopCoroutine(_loadMediaCoroutine);
            }
            switch (state)
            {
                case EPreviewState.None:
                    // None leaves whatever texture is already shown.
                    break;
                case EPreviewState.MissingCharacter:
                    SetImage(GetMissingTexture());
                    break;
                case EPreviewState.Player:
                    SetCharacterImage();
                    break;
                case EPreviewState.MissingAvatar:
                    SetVoiceOverPreview();
                    break;
                case EPreviewState.Character:
                    SetCharacterImage();
                    break;
            }
        }

        private void SetVoiceOverPreview()
        {
            // In the editor a character without an avatar shows the missing texture instead of
            // loading a voice-over image.
            if (VTSInfos.Editor)
            {
                SetImage(GetMissingTexture());
                return;
            }

            // missing avatar -> voice over
            SetCharacterImage((color) =>
            {
                // Runs only when the character has no usable override and is not a player.
                VTSEngine.LaunchCoroutine(LoadVoiceOverPreview(color));
            });
        }

        protected void SetCharacterImage()
        {
            SetCharacterImage((color) =>
            {
                // Only non-player characters reach this callback, so it comes from the Character
                // state, where GetState has already found the avatar.
                var avatar = CatalogManager.GetAvatar(Project.GetCharacter(CharacterID).AvatarID.Value);
                SetImage(avatar.preview, color);
            });
        }

        protected void SetCharacterImage(System.Action<Color> SetImageAction)
        {
            var character = Project.GetCharacter(CharacterID);
            Color color;
            
            // The tint is the character's hex color when overrides are allowed and enabled, and
            // the project main color otherwise.
            if(_allowOverride && character.PreviewColorOverride.Value)
            {
                color = character.PreviewColor.Value.HexaToColor();
            }
            else
            {
                color = VTSEngine.GetProjectMainColor();
            }
            
            // override
            if (_allowOverride && character.HasPreviewOverride() &&
                MediaManager.Instance.TryGetMediaByPath(character.PreviewOverride, out var media))
            {
                if (media.preview == null)
                {
                    _loadMediaCoroutine = VTSEngine.LaunchCoroutine(LoadMediaPreview(media, color));
                }
                else
                {
                    SetImage(media.preview, color);
                }
            }
            // player
            else if (character.IsPlayer)
            {
                // Players get the fixed player texture with the default gray tint from
                // SetImage(Texture).
                SetImage(EngineAssets.PlayerTexture);
            }
            // standard character
            else
            {
                SetImageAction.Invoke(color);
            }
        }

        protected IEnumerator LoadMediaPreview(MediaElement media, Color color)
        {
            yield return MediaManager.Instance.LoadPreview(media);
            SetImage(media.preview, color);
        }

        protected IEnumerator LoadVoiceOverPreview(Color color)
        {
            // voice over
            var dirPath = Path.Combine(AppInfos.WebGL ? Application.streamingAssetsPath : Project.Directory, "VoiceOverPreviews");
            var voiceOverPath = Path.Combine(dirPath, CharacterID + ".png");

            var textureContainer = new AssetContainer(voiceOverPath);
            // A successful load shows the texture with the character tint; a failed load shows the
            // missing texture in gray.
            yield return AssetManager.Instance.LoadTexture2D(textureContainer, 
                () =>
                {
                    SetImage(textureContainer.content as Texture2D, color);
                }, () =>
                {
                    SetImage(GetMissingTexture());
                });
        }

        protected void SetImage(Texture image)
        {
            SetImage(image, Color.gray);
        }

        protected void SetImage(Texture image, Color color)
        {
            _image.texture = image;
            // The shader receives the image's aspect ratio, so it must be set again whenever the
            // texture changes.
            _image.material.SetFloat("_MainTexRatio", image.GetAspectRatio());
            _image.material.color = color;
            if (_imageBorder != null)
            {
                _imageBorder.color = color;
            }
            gameObject?.Reactivate(); // allows to avoid incoherence between the shader and the image display (lateupdate)
        }

        private Texture2D GetMissingTexture()
        {
            return EngineAssets.MissingMediaRaw;
        }

        private void OnDestroy()
        {
            // Unsubscribes so an observable that outlives this component no longer calls into it,
            // then runs the subclass Dispose hook.
            if (_characterID != null)
            {
                _characterID.OnValueChanged -= CharacterID_OnValueChanged;
            }

            Dispose();
        }

        protected virtual void Dispose() { }
    }
}
