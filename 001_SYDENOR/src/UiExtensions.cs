/*
 * Small Unity UI helpers: matching an AspectRatioFitter to a texture's proportions, and attaching
 * or clearing click handlers on buttons, including ones that open a URL.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SYDENOR
{
    public static class AspectRatioFitterExtensions
    {
        public static void SetAspectRatioFromTexture(this AspectRatioFitter fitter, Texture texture)
        {
            if (texture != null)
            {
                // Width over height as float: 1920x1080 gives about 1.778; a null texture leaves
                // the ratio as it was.
                fitter.aspectRatio = (float)texture.width / texture.height;
            }
        }
    }
    
    public static class ButtonExtensions
    {
        public static void AddListener(this Button button, UnityAction call)
        {
            button.onClick.AddListener(call);
        }

        public static void OpenUrlOnClick(this Button button, string url)
        {
            // Each call adds a further listener rather than replacing one; the URL, and Loc.Get's
            // result in the localized variant, is resolved at click time.
            button.AddListener(() => Utils.OpenURL(url));
        }
        
        public static void OpenLocalizedUrlOnClick(this Button button, string url)
        {
            button.AddListener(() => Utils.OpenURL(Loc.Get(url)));
        }
        
        public static void OpenUrlOnClickWithLangParam(this Button button, string url)
        {
            button.AddListener(() => Utils.OpenUrlWithLangParam(url));
        }

        public static void RemoveAllListener(this Button button)
        {
            // Removes only listeners added from script; persistent ones set in the Inspector
            // remain.
            button.onClick.RemoveAllListeners();
        }
    }
}
