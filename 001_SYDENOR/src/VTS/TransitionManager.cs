/*
 * A persistent singleton that covers the screen with a colour and loads scenes behind that cover.
 * Awake builds the transition display, gives it its own camera that renders only the Transition
 * layer, and starts fully clear. Fades change either the panel's CanvasGroup alpha or, when a
 * VRCamera exists, the VR fader. StartSceneInstantFading fades to a colour, runs the callback,
 * loads the scene, unloads unused assets and fades back unless asked to stay filled. While a scene
 * change runs, Status stays Loading, and the inner fades are written so they do not overwrite it.
 */
using SYDENOR.UIStyle;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    /// <summary>
    /// Settings for one scene change. _fadeDuration applies only to the fade in; the fade out after
    /// loading always uses DEFAULT_FADE_DURATION. _callback runs once the cover is fully opaque,
    /// just before the scene loads.
    /// </summary>
    public class TransitionData
    {
        public string _levelToLoad;
        public Color _color;
        public bool _keepFilled;
        public float _fadeDuration = TransitionManager.DEFAULT_FADE_DURATION;
        public bool _textualizedTransition;
        public Action _callback;
    }

    public class TransitionManager : PersistentSingleton<TransitionManager>
    {
        public ETransitionStatus Status { get; private set; }
        public string PreviousScene { get; private set; }
        public Camera TransitionCamera { get; private set; }
        public Canvas TransitionCanvas { get; private set; }
        public UITransitionDisplay Display { get; private set; }
        private CanvasGroup _transitionPanel;

        public const float DEFAULT_FADE_DURATION = 0.35f;

        protected override void Awake()
        {
            base.Awake();

            Display = Prefabs.Instantiate<UITransitionDisplay>();

            var transitionCanvas = Display.GetComponent<Canvas>();
            transitionCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            // The camera is parented to the canvas, so it stays loaded along with the canvas.
            transitionCanvas.worldCamera = new GameObject("CameraTransition").AddComponent<Camera>();
            transitionCanvas.worldCamera.transform.parent = transitionCanvas.transform;
            TransitionCanvas = transitionCanvas;
            TransitionCamera = transitionCanvas.worldCamera;
            TransitionCamera.orthographic = true;
            // A depth of 100 makes this camera draw after any camera with a lower depth.
            transitionCanvas.worldCamera.depth = 100;
            transitionCanvas.worldCamera.allowHDR = false;
            transitionCanvas.worldCamera.allowMSAA = false;
            // This applies to the canvas's GameObject, and with it the child camera.
            DontDestroyOnLoad(transitionCanvas);

            _transitionPanel = Display.TransitionPanel;
            transitionCanvas.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Transition"));
            // Only the Transition layer's bit is set. For example, if that layer is 8 the mask is
            // 1 << 8 = 256.
            transitionCanvas.worldCamera.cullingMask = (1 << (LayerMask.NameToLayer("Transition")));
            transitionCanvas.worldCamera.clearFlags = CameraClearFlags.SolidColor;

            SetCanvasRenderMode();
            // With a duration of zero the loop in Fade never runs, so alpha goes straight to 0,
            // the panel and camera are turned off and Status becomes Clear.
            StartCoroutine(FadeToClear(0f));
            // After each scene load the render mode is picked again for the new active scene.
            SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        }

        private void SceneManager_sceneLoaded(UnityEngine.SceneManagement.Scene arg0, LoadSceneMode arg1)
        {
            SetCanvasRenderMode();
        }

        public void ShowBlack()
        {
            // Sets the cover at once without a fade. The panel is shown only when there is no VR
            // camera, because in VR the VR fader is used instead.
            _transitionPanel.gameObject.SetActive(!VRCamera.Exists);
            SetAlpha(1);
        }

        private void SetCanvasRenderMode()
        {
            // Only the scene with this name gets a world-space canvas; every other scene uses the
            // transition camera.
            if (SceneManager.GetActiveScene().name == "PlayerStartScene")
            {
                TransitionCanvas.renderMode = RenderMode.WorldSpace;
            }
            else
            {
                TransitionCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            }
        }

        public IEnumerator FadeToColor(Color color, float fadeDuration = DEFAULT_FADE_DURATION)
        {
            Display.LoadingText.color = color.Invert();
            Display.RefreshStyle();
            // The fade starts from the current alpha, so a fade cut off halfway continues from
            // where it stopped.
            yield return Fade(GetAlpha(), 1f, ETransitionStatus.Filled, color, fadeDuration);
        }

        public IEnumerator FadeToClear(float fadeDuration = DEFAULT_FADE_DURATION)
        {
            // The panel keeps its current colour and only its alpha changes.
            yield return Fade(GetAlpha(), 0f, ETransitionStatus.Clear, _transitionPanel.GetComponentInChildren<RawImage>().color, fadeDuration);
        }

        private IEnumerator Fade(float startAlpha, float targetAlpha, ETransitionStatus endStatus, Color color, float fadeDuration = DEFAULT_FADE_DURATION)
        {
            TransitionCamera.enabled = true;
            SetCanvasRenderMode();

            // A running scene change owns Status, so Fading is set only outside a Loading phase.
            if(Status != ETransitionStatus.Loading)
            {
                Status = ETransitionStatus.Fading;
            }

            if (VRCamera.Exists)
            {
                VRCamera.Instance.Fader.GetComponent<Image>().color = color;
            }
            else
            { 
                _transitionPanel.GetComponentInChildren<RawImage>().color = color;
            }
            _transitionPanel.gameObject.SetActive(!VRCamera.Exists);


            // Uses scaled Time.time, so the fade length follows Time.timeScale. Example: from 0 to
            // 1 over 0.35 s, at t = 0.175 the alpha is 0.5.
            var startTime = Time.time;
            for (var t = Time.time - startTime; t < fadeDuration; t = Time.time - startTime)
            {
                SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, t / fadeDuration));
                yield return null;
            }
            // The loop can exit before reaching the target, so the exact end value is set here.
            SetAlpha(targetAlpha);

            if (endStatus == ETransitionStatus.Clear)
            {
                // Only a fade to clear hides the panel and turns off the camera; a fade to a
                // colour leaves them on.
                _transitionPanel.gameObject.SetActive(false);
                TransitionCamera.enabled = false;
            }

            if (Status != ETransitionStatus.Loading)
            {
                Status = endStatus;
            }
        }

        public void StartSceneInstantFading(string levelToLoad, Color color, bool textualizedTransition = false, bool keepfilled = false)
        {
            var transitionData = new TransitionData()
            {
                _levelToLoad = levelToLoad,
                _color = color,
                _keepFilled = keepfilled,
                _textualizedTransition = textualizedTransition
            };
            StartSceneInstantFading(transitionData);

        }
        public void StartSceneInstantFading(TransitionData transitionData)
        {
            // Requests made during a scene change are ignored. Otherwise StopAllCoroutines cancels
            // any running fade, so two fades do not both write the alpha.
            if (Status == ETransitionStatus.Loading) return;
            StopAllCoroutines();
            StartCoroutine(Coroutine_StartSceneInstantFading(transitionData));
        }

        private IEnumerator Coroutine_StartSceneInstantFading(TransitionData transitionData)
        {
            TransitionCamera.enabled = true;
            // Status is set to Loading before the fade, so the Fade calls inside leave it
            // unchanged.
            Status = ETransitionStatus.Loading;

            Display.UpdateStyle(transitionData._textualizedTransition);

            yield return StartCoroutine(FadeToColor(transitionData._color, transitionData._fadeDuration));

            transitionData._callback?.Invoke();
            // The sceneLoaded handler sets the render mode again once the new scene is active.
            SceneManager.LoadScene(transitionData._levelToLoad);
            SetCanvasRenderMode();

            // Yielding on the unload operation waits until it has finished before the garbage
            // collection.
            yield return Resources.UnloadUnusedAssets();

            GC.Collect();

            if (!transitionData._keepFilled)
            {
                yield return StartCoroutine(FadeToClear(DEFAULT_FADE_DURATION));
            }

            // With keepFilled the cover stays opaque and Status becomes LoadingFinished; a later
            // FadeToClear then sets it to Fading and finally Clear.
            Status = transitionData._keepFilled ? ETransitionStatus.LoadingFinished : ETransitionStatus.Clear;
        }

        public void SetClear()
        {
            SetAlpha(0f);
        }

        /// <summary>
        /// When a VR camera exists, the VR fader takes the alpha and the panel is left unchanged.
        /// </summary>
        private void SetAlpha(float alpha)
        {
            if (VRCamera.Exists)
            {
                VRCamera.Instance.Fader.alpha = alpha;
            }
            else
            {
                _transitionPanel.alpha = alpha;
            }
        }

        /// <summary>
        /// The panel's alpha is read first and then replaced by the VR fader's alpha when a VR
        /// camera exists, matching SetAlpha.
        /// </summary>
        private float GetAlpha()
        {
            var alpha = _transitionPanel.alpha;
            if (VRCamera.Exists)
            {
                alpha = VRCamera.Instance.Fader.alpha;
            }
            return alpha;
        }
    }
}
