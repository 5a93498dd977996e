/*
 * Shows a short-lived floating score label and removes itself when its animation ends. Init places
 * it at the given point on desktop, or in front of the player in VR. It then writes the signed
 * score, colours the graphics, toggles the thumb icons, optionally plays a sound, and tweens the
 * object before destroying it. CheckValue is the one rule that maps a score to its good, neutral
 * or bad variant, and it treats zero as bad when the project flags neutral scores as negative. On
 * WebGL the sound is loaded from a streaming-assets file by a coroutine and cached in a static
 * dictionary shared by every pop-up; elsewhere the serialized clips play directly.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS.PL.SP.Score
{
    /// <summary>
    /// Add this component to a world UI GameObject to display activity scores in-game when a score change occurs.
    /// </summary>
    public class UIScorePopup : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;

        [Header("Thumb displays")]
        [SerializeField] private GameObject _goodDisplay;
        [SerializeField] private GameObject _badDisplay;

        [SerializeField] private Graphic[] _colored;

        [Header("Colors")]
        [SerializeField] private Color _goodColor = Color.white;
        [SerializeField] private Color _neutralColor = Color.white;
        [SerializeField] private Color _badColor = Color.white;

        [Header("Sounds")]
        [SerializeField] private AudioClip _goodAudioClip;
        [SerializeField] private AudioClip _neutralAudioClip;
        [SerializeField] private AudioClip _badAudioClip;

        /// <summary>
        /// Keyed by full file path and static, so a clip loaded once on WebGL is reused by every
        /// later pop-up instead of being fetched again; created lazily on first use.
        /// </summary>
        private static Dictionary<string, AudioClip> _loadedClips;

        /// <summary>
        /// Init the in-game score pop-up.
        /// </summary>
        /// <param name="startPosition">Target position for the pop-up.
        /// This position works for non-vr only, on vr, the pop-up is placed in front of the camera.</param>
        /// <param name="score">Score value. Positive scores are displayed with a leading "+".</param>
        public void Init(Vector3 startPosition, int score)
        {
            float scale;
            Vector3 smallScale;

            ScenarioMain main = ScenarioMain.Instance;

            // Outside VR the pop-up keeps scale 1, is handed to DisplayOverBlocksUI, and then
            // moved to the requested position.
            if (!main.VR)
            {
                scale = 1;
                main.DisplayOverBlocksUI(transform, false);
                transform.position = startPosition;
            }
            else
            {
                // In VR a world-space Canvas is added at run time with sorting order 100.
                var canvas = this.gameObject.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.WorldSpace;
                canvas.sortingOrder = 100;

                // The pop-up is placed in front of the camera when vr mode is on.
                Vector3 position = main.PlayerTransform.position + main.Camera.transform.forward * 0.6f;
                // Target is 0.6 units along the camera's forward from the player position, then
                // lowered by 0.1 units.
                position.y -= 0.1f;
                transform.position = position;


                // This VR scale of 0.001 is reused below for both the rise distance and the
                // starting pop-in scale.
                scale = 0.001f;
                transform.SetLocalScale(scale);
                main.LookAtPlayerHorizontal(transform);
            }


            string s = "+" + score;
            // Good and neutral both get the leading "+", and bad uses plain ToString. So 5 shows
            // "+5" and -3 shows "-3", while 0 shows "+0", or "0" when neutral scores count as
            // negative.
            _text.text = CheckValue(score, s, s, score.ToString());

            // Sound part
            if (main.Project.PlayScoreSounds.Value)
            {
                if (AppInfos.WebGL)
                {
                    // The file name comes from the score category: a score of 2 gives Sound_Good
                    // plus the engine's sound extension, under StreamingAssets/InternalAssets.
                    string scoreType = CheckValue(score, "Good", "Neutral", "Bad");
                    string customClipPath = Application.streamingAssetsPath +
                                            "/InternalAssets/Sound_" + scoreType + VTSEngine.SoundTargetExtension;
                    StartCoroutine(LoadAndPlaySound(customClipPath));
                }
                else
                {
                    // One AudioSource is reused or added. A category with no assigned clip plays
                    // nothing, and volume is project score volume times the user's effects volume.
                    var source = gameObject.GetOrAddComponent<AudioSource>();
                    source.clip = CheckValue(score, _goodAudioClip, _neutralAudioClip, _badAudioClip);
                    if (source.clip != null)
                    {
                        source.volume = main.Project.GlobalScoresVolume.Value *
                                        VTSPlayer.Instance.UserOptions.EffectsVolume.Value;
                        source.Play();
                    }
                }
            }

            Color color = CheckValue(score, _goodColor, _neutralColor, _badColor);
            foreach (Graphic colored in _colored)
                colored.color = color;

            // The thumbs use a strict sign test rather than CheckValue, so a zero score always
            // shows the bad thumb.
            bool good = score > 0;
            _goodDisplay.SetActive(good);
            _badDisplay.SetActive(!good);

            // This is just some juice, not important.
            float distance = 48 * scale;
            // Rise distance is 48 scaled units: full for good, half for neutral, negated (a drop)
            // for bad. In VR that is 0.048, 0.024 or -0.048.
            distance = CheckValue(score, distance, distance * 0.5f, -distance);

            // Pop-in starts at a quarter of the target scale and tweens back to full scale over
            // 0.25 seconds.
            smallScale = Vector3.one * scale * 0.25f;
            transform.localScale = smallScale;
            Tweener.Begin(gameObject, 0.25f).Scale(scale, true);

            // Over 2 seconds local Y moves by the distance, and the tween's completion callback
            // destroys the GameObject, so each Init produces one self-removing effect.
            Tweener.Begin(gameObject, 2).PositionY(transform.localPosition.y + distance, false)
                .SetCallback(() => Destroy(gameObject));
        }

        /// <summary>
        /// Plays the clip at soundPath through this object's AudioSource. On a cache miss it waits
        /// for AssetManager to load the file, stores the result under the path, then plays.
        /// </summary>
        private IEnumerator LoadAndPlaySound(string soundPath)
        {
            var source = gameObject.GetOrAddComponent<AudioSource>();
            if (_loadedClips == null) _loadedClips = new Dictionary<string, AudioClip>();

            if (_loadedClips.ContainsKey(soundPath))
            {
                source.clip = _loadedClips[soundPath];
            }
            else
            {
                var container = new AssetContainer(soundPath);
                yield return AssetManager.Instance.LoadSound(container);
                var audioClip = container.content as AudioClip;
                _loadedClips[soundPath] = audioClip;
                source.clip = audioClip;
            }

            source.Play();
        }

        /// <summary>
        /// Positive returns good, negative returns bad, and zero returns neutral unless the
        /// project's NeutralScoresAsNegative setting is on, in which case it returns bad.
        /// </summary>
        private T CheckValue<T>(int score, T good, T neutral, T bad)
        {
            if (score > 0)
                return good;
            else if (score < 0)
                return bad;
            else
                return 
                    Singleton<ScenarioMain>.Instance.Project.NeutralScoresAsNegative.Value ?
                    bad :
                    neutral;
        }
    }
}
