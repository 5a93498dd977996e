/*
 * Persistent singleton that holds the sprites and default texture set up in the Unity inspector.
 * GetPlayerButtonSprite maps each project state to a button sprite. Both update states share the
 * update sprite, and any state not listed, including ready-to-play ones, falls back to the play
 * sprite.
 */
using UnityEngine;

namespace SYDENOR.VTS.PLM.PageHome
{
    public class UIDefaultPlayerImage : PersistentSingleton<UIDefaultPlayerImage>
    {
        [SerializeField] private Sprite _mySessionsBackground;
        [SerializeField] Sprite _playTexture;
        [SerializeField] Sprite _downloadTexture;
        [SerializeField] Sprite _downloadingTexture;
        [SerializeField] Sprite _updateTexture;
        [SerializeField] Sprite _lockedTexture;
        
        [SerializeField] private Texture _defaultImage;
            

        /// <summary>
        /// Texture to use when a player has no image of their own.
        /// </summary>
        public Texture DefaultImage => _defaultImage;

        public Sprite GetPlayerButtonSprite(EProjectState state) {
            switch (state) {
                case EProjectState.ToDownload:
                    return _downloadTexture;
                case EProjectState.Downloading:
                    return _downloadingTexture;
                case EProjectState.UpdateProject:
                case EProjectState.UpdateCatalog:
                    return _updateTexture;
                case EProjectState.Locked:
                    return _lockedTexture;
                default:
                    return _playTexture;
            }
        }

        /// <summary>
        /// Always returns the my-sessions background sprite.
        /// </summary>
        public Sprite GetBackgroundDisplayMode()
        {
            return _mySessionsBackground;
        }
    }
}
