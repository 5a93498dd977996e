/*
 * Fills one badge row with a localized name and description for the given context, plus an image
 * loaded in the background, and dims the row when the badge is not earned. The image comes from
 * MediaManager when it serves the engine's current project, otherwise from a ProjectInfoController
 * passed as picObject. Whenever neither path yields a texture, the default badge texture is used.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR.VTS.Badges;

namespace SYDENOR.VTS.PL
{
    public class UIBadgeItem : MonoBehaviour
    {
        [SerializeField]
        private RawImage _image;
        [SerializeField]
        private TMP_Text _nameLabel;
        [SerializeField]
        private TMP_Text _descriptionLabel;

        public void Init(Badge badge, bool isActive, string contextID, object picObject)
        {
            // Name and description text are resolved for the given contextID.
            _nameLabel.text = badge.Name.GetText(contextID, true).Value;
            _descriptionLabel.text = badge.Description.GetText(contextID, true).Value;

            // The texture is set asynchronously, so it can arrive after Init returns.
            StartCoroutine(SetImage(picObject, badge));

            // Inactive badges are dimmed per element: the image to 0.1, the name to 0.4 and the
            // description to 0.5; active badges keep the prefab's opacity.
            if (!isActive)
            {
                _image.gameObject.SetOpacity(0.1f);
                _nameLabel.gameObject.SetOpacity(0.4f);
                _descriptionLabel.gameObject.SetOpacity(0.5f);
            }
        }

        private IEnumerator SetImage(object picObject, Badge badge)
        {
            if (badge.UseCustomImage())
            {
                Project project = PersistentSingleton<VTSEngine>.Instance.Project;
                // MediaManager is used only if it exists and holds the very same Project instance
                // as the engine; otherwise the picObject path is tried.
                if (project != null && PersistentSingleton<SYDENOR.VTS.Medias.MediaManager>.Exists && ReferenceEquals(PersistentSingleton<SYDENOR.VTS.Medias.MediaManager>.Instance.Project, project))
                {
                    SYDENOR.VTS.Medias.MediaManager mediaManager = PersistentSingleton<SYDENOR.VTS.Medias.MediaManager>.Instance;
                    SYDENOR.VTS.Medias.MediaElement media = mediaManager.GetMediaByPath(badge.Image.Value);
                    // Loads the media first if it is not loaded yet; a missing media, or one
                    // without a texture, gives the default image.
                    if (media != null && !media.IsLoaded)
                    {
                        yield return mediaManager.LoadMedia(media);
                    }
                    if (media != null && media.texture != null)
                    {
                        this._image.texture = media.texture;
                    }
                    else
                    {
                        SetDefaultBadgeImage();
                    }
                }
                else
                {
                    // picObject is untyped, and anything other than a ProjectInfoController leads
                    // straight to the default image.
                    PLM.PageHome.ProjectInfoController pic = picObject as PLM.PageHome.ProjectInfoController;
                    if (pic != null)
                    {
                        // After LoadBadgeImage, the texture is read from the controller's
                        // BadgeMediasTexture, keyed by the badge's image path.
                        yield return PersistentSingleton<PLM.PageHome.PlayerProjectManager>.Instance.LoadBadgeImage(pic, badge.Image.Value);
                        Texture2D picTex;
                        if (pic.BadgeMediasTexture.TryGetValue(badge.Image.Value, out picTex) && picTex != null)
                        {
                            this._image.texture = picTex;
                        }
                        else
                        { 
                            SetDefaultBadgeImage();
                        }
                    }
                    else
                    {
                        SetDefaultBadgeImage();
                    }
                }
            }
            else
            {
                // Badges without a custom image use the built-in image for their default image
                // key.
                _image.texture = BadgesAssets.GetDefaultBadgeImage(badge.GetDefaultImageKey());
            }
        }

        private void SetDefaultBadgeImage()
        {
            // The default texture comes from the BadgesAssets prefab instance.
            this._image.texture = PersistentSingleton<BadgesAssets>.CreateFromPrefab().DefaultBadge;
        }
    }
}
