/*
 * Static UI helpers for Unity uGUI and TextMeshPro. The ApplyShadow overloads chain from a shadow
 * type and integer margins down to one that builds a sliced shadow Image under a transform. The
 * shadow sprites they pick are loaded lazily from Resources and cached in static fields. Other
 * helpers colour a prefab button, insert layout spacers, size the game window and read what the
 * pointer hovers. They also tween panels in and out like popups and test RectTransform visibility
 * by counting on-screen corners.
 */
using SYDENOR.UIStyle;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SYDENOR
{
    public static class UIUtils
    {
        public const string SHADOW_SQUARED = "SquareShadow";
        private static Sprite _shadowSprite64;
        private static Sprite _shadowSprite128;
        private static Sprite _shadowSprite256;
        /// <summary>
        /// Each shadow sprite is loaded from Resources on first access, and the cached instance is
        /// returned after that. The 64, 128 and 256 variants serve the Squared type, chosen by rect
        /// size.
        /// </summary>
        private static Sprite ShadowSprite64 => _shadowSprite64 ?? (_shadowSprite64 = Resources.Load<Sprite>("SquareShadow64"));
        private static Sprite ShadowSprite128 => _shadowSprite128 ?? (_shadowSprite128 = Resources.Load<Sprite>("SquareShadow128"));
        private static Sprite ShadowSprite256 => _shadowSprite256 ?? (_shadowSprite256 = Resources.Load<Sprite>("SquareShadow256"));

        public const string SHADOW_ONEROUND = "OneRoundShadow";
        private static Sprite _oneRoundShadowSprite;
        private static Sprite OneRoundShadowSprite => _oneRoundShadowSprite ?? (_oneRoundShadowSprite = Resources.Load<Sprite>(SHADOW_ONEROUND));

        public const string SHADOW_HALFROUND = "HalfRoundShadow";
        private static Sprite _halfRoundShadowSprite;
        private static Sprite HalfRoundShadowSprite => _halfRoundShadowSprite ?? (_halfRoundShadowSprite = Resources.Load<Sprite>(SHADOW_HALFROUND));

        public const string SHADOW_ROUND = "RoundShadow";
        private static Sprite _roundShadowSprite;
        private static Sprite RoundShadowSprite => _roundShadowSprite ?? (_roundShadowSprite = Resources.Load<Sprite>(SHADOW_ROUND));

        private static Sprite _roundInputShadowSprite24;
        public static Sprite RoundInputShadowSprite24 => _roundInputShadowSprite24 ??
                (_roundInputShadowSprite24 = Resources.Load<Sprite>("RoundInputShadow24"));

        public static Image ApplyShadow(RectTransform transform, EShadowType type = EShadowType.Squared,
                                        int margin = 0, float shadowStrength = 1f, float multiplier = 1f)
        {
            return ApplyShadow(transform, type, margin, margin, margin, margin, shadowStrength, multiplier);
        }

        public static Image ApplyShadow(RectTransform transform, EShadowType type, int top, int left, int bottom, int right,
                                        float shadowStrength = 1f, float multiplier = 1f)
        {
            Sprite sprite = null;

            float delta = 0f;
            // Squared picks a sprite from the squared length of sizeDelta: below 4096 (a diagonal
            // under 64) it takes the 64 sprite, below 16384 (under 128) the 128 sprite, and
            // otherwise the 256 sprite. For sizeDelta (50, 30), 2500 + 900 = 3400 selects the 64
            // sprite. Each rounded type uses one sprite and a delta of 23, which pulls the shadow
            // inward by that much on every side.
            switch (type)
            {
                case EShadowType.Squared:
                    float sqrMagnitude = transform.sizeDelta.sqrMagnitude;
                    if (sqrMagnitude < 4096f)
                    {
                        sprite = ShadowSprite64;
                    }
                    else if (sqrMagnitude < 16384f)
                    {
                        sprite = ShadowSprite128;
                    }
                    else
                    {
                        sprite = ShadowSprite256;
                    }

                    break;
                case EShadowType.OneRound:
                    sprite = OneRoundShadowSprite;
                    delta = 23f;
                    break;
                case EShadowType.HalfRound:
                    sprite = HalfRoundShadowSprite;
                    delta = 23f;
                    break;
                case EShadowType.Round:
                    sprite = RoundShadowSprite;
                    delta = 23f;
                    break;
            }

            return ApplyShadow(transform, sprite, top, left, bottom, right, shadowStrength, multiplier, delta);
        }

        /// <summary>
        /// Uniform-margin form of the sprite overload; the margin is used for all four sides, and
        /// strength, multiplier and delta are forwarded unchanged.
        /// </summary>
        public static Image ApplyShadow(Transform transform, Sprite sprite, float margin = 0f, float shadowStrength = 1f,
                                        float multiplier = 1f, float delta = 0f)
        {
            return ApplyShadow(transform, sprite, margin, margin, margin, margin, shadowStrength, multiplier, delta);
        }

        public static Image ApplyShadow(Transform transform, Sprite sprite, float top, float left, float bottom, float right,
                                        float shadowStrength = 1f, float multiplier = 1f, float delta = 0f)
        {
            Image image = new GameObject("Shadow").AddComponent<Image>();
            // ignoreLayout keeps a parent layout group from positioning or sizing the shadow, and
            // turning off raycastTarget lets clicks pass through it.
            image.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            image.raycastTarget = false;
            transform.AddChildNormalized(image);
            // As the first sibling, the shadow is drawn before, and so beneath, the transform's
            // other children.
            image.transform.SetAsFirstSibling();
            // Sliced with fillCenter off draws only the sprite's border frame and leaves the
            // middle empty.
            image.type = Image.Type.Sliced;
            image.sprite = sprite;
            image.fillCenter = false;
            image.rectTransform.anchorMin = new Vector2(0f, 0f);
            image.rectTransform.anchorMax = new Vector2(1f, 1f);
            // The anchors stretch to the parent, so each offset is a distance from a parent edge:
            // outward by the sprite border plus the margin, inward by delta, all scaled by
            // multiplier. With a border of 20 on every side, margin 5 and delta 0, offsetMin is
            // (-25, -25) and offsetMax is (25, 25). With border 20, margin 0 and delta 23, both
            // sit 3 units inside.
            image.rectTransform.offsetMin = new Vector2(-sprite.border.x - left + delta, -sprite.border.y - bottom + delta) * multiplier;
            image.rectTransform.offsetMax = new Vector2(sprite.border.z + right - delta, +sprite.border.w + top - delta) * multiplier;
            // A strength of 1 or more leaves the Image colour as it is; below 1 the value becomes
            // the alpha, with negatives raised to 0.
            if (shadowStrength < 1f)
            {
                float a = shadowStrength > 0f ? shadowStrength : 0f;
                image.color = new Color(1f, 1f, 1f, a);
            }
            return image;
        }

        public static Button CreateColoredButton(string prefabName, Color color)
        {
            // The prefab is loaded by name from Resources and instantiated, and it must carry a
            // Button on its root. Any UISelectableStyle on it is destroyed, and Unity carries out
            // Destroy at the end of the current frame.
            var button = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefabName))).GetComponent<Button>();
            var selectableStyle = button.GetComponent<SYDENOR.UIStyle.UISelectableStyle>();
            if (selectableStyle != null) UnityEngine.Object.Destroy(selectableStyle);
            var colorBlock = button.colors;
            colorBlock.normalColor = color;
            // The hover, press and disabled tints come from Derive with factors 1.25, 0.75 and
            // 0.5, each applied to the same base colour.
            colorBlock.highlightedColor = color.Derive(1.25f);
            colorBlock.pressedColor = color.Derive(0.75f);
            colorBlock.disabledColor = color.Derive(0.5f);
            button.colors = colorBlock;
            return button;
        }

        public static void AddSpace(LayoutGroup layout, int space)
        {
            GameObject go = new GameObject("Space");
            go.transform.SetParent(layout.transform);
            // A vertical group gets a spacer of that height and a horizontal one a spacer of that
            // width; any other LayoutGroup gets a bare child with no LayoutElement.
            if (layout is VerticalLayoutGroup)
            {
                go.AddComponent<LayoutElement>().preferredHeight = space;
            }
            else if (layout is HorizontalLayoutGroup)
            {
                go.AddComponent<LayoutElement>().preferredWidth = space;
            }
        }

        public static void CheckScreenResolution(bool forceNotFullScreen = false)
        {
            // Full screen stays full screen: WebGL reuses the current screen size, and other
            // platforms take the last entry of Screen.resolutions. forceNotFullScreen skips this
            // branch and always goes windowed.
            if (Screen.fullScreen && !forceNotFullScreen)
            {
                if(AppInfos.WebGL)
                {
                    Utils.SetResolution(Screen.width, Screen.height, true, false);
                    return;
                } 
                Resolution maxRes = Screen.resolutions[Screen.resolutions.Length - 1];
                Utils.SetResolution(maxRes.width, maxRes.height, true, false);
                return;
            }

            float widthToApply = 0.9f;
            if (AppInfos.OSX)
            {
                widthToApply = 0.4f;
            }

            // The windowed size is 90% of the monitor width (40% when AppInfos.OSX is set),
            // keeping the monitor's aspect ratio. On 1920×1080 the width is 1728 and the height is
            // 1080 / 1920 × 1728 = 972.
            int width = (int)(Screen.currentResolution.width * widthToApply);
            int height = (int)((float)Screen.currentResolution.height / (float)Screen.currentResolution.width * width);

            Utils.SetResolution(width, height, false, false);
        }

        public static void SetPositionOnTop(Transform target, Transform container)
        {
            // container must be a RectTransform or the cast throws. The target is placed at the
            // top centre of the container's world rect, with z set to 0.
            Rect containerRect = ((RectTransform) container).GetWorldRect();
            target.position = new Vector3(containerRect.center.x, containerRect.yMax);
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no EventSystem, when the input module is
        /// not an SFInputModule, when it has no pointer data or when nothing is hovered. Destroyed
        /// objects are then removed from the list returned by Clone, which can leave that list
        /// empty.
        /// </summary>
        public static List<GameObject> GetHoveredObjects()
        {
            if (EventSystem.current == null)
            {
                return null;
            }

            SFInputModule inputModule = EventSystem.current.currentInputModule as SFInputModule;
            if (inputModule == null)
            {
                return null;
            }

            PointerEventData pointerData = inputModule.GetPointerData();
            if (pointerData == null)
            {
                return null;
            }

            if (pointerData.hovered.Count == 0)
            {
                return null;
            }

            List<GameObject> result = pointerData.hovered.Clone();
            result.RemoveAll(go => go == null);

            return result;
        }

        public static Tweener OpenPanelLikeAPopup(GameObject panel)
        {
            // SetVisible hides the panel and returns its CanvasGroup. Raycast blocking is turned
            // back on only in the tween callback, after the 0.3 second scale from 0.9 to 1.
            var canvasGroup = panel.SetVisible(false, 0f);
            panel.transform.SetLocalScale(0.9f);

            return Tweener.Begin(panel, 0.3f, false).Scale(1f, false).Visible().Smooth().SetCallback(() =>
            {
                canvasGroup.blocksRaycasts = true;
            });
        }

        public static Tweener ClosePanelLikeAPopup(GameObject panel, Action callback = null)
        {
            // Raycasts are turned off before the tween starts, so the panel stops taking input
            // while it shrinks back to 0.9 and hides; callback may be null.
            panel.DeactivateRaycast();

            return Tweener.Begin(panel, 0.3f, false).Scale(0.9f, false).Hidden().Smooth().SetCallback(callback);
        }

        /// <summary>
        /// True only when the selected object has a TMP_InputField that reports focus; false when
        /// there is no EventSystem or nothing is selected.
        /// </summary>
        public static bool IsInputfieldFocused()
        {
            if (EventSystem.current == null) return false;

            var go = EventSystem.current.currentSelectedGameObject;

            if (go == null) return false;

            var inputf = go.GetComponent<TMP_InputField>();

            return inputf != null && inputf.isFocused;
        }

        /// <summary>
        /// Projects the four world corners into screen space and counts those inside the screen
        /// rect; Rect.Contains on a Vector3 tests only x and y.
        /// </summary>
        private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height);
            Vector3[] objectCorners = new Vector3[4];
            rectTransform.GetWorldCorners(objectCorners);

            int visibleCorners = 0;
            Vector3 tempScreenSpaceCorner;
            for (var j = 0; j < objectCorners.Length; j++)
            {
                tempScreenSpaceCorner = camera.WorldToScreenPoint(objectCorners[j]);
                if (screenBounds.Contains(tempScreenSpaceCorner))
                {
                    visibleCorners++;
                }
            }

            return visibleCorners;
        }

        public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            return rectTransform.CountCornersVisibleFrom(camera) == 4;
        }

        public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            return rectTransform.CountCornersVisibleFrom(camera) > 0;
        }

        public static void DisplaySFCopyright(this TMP_Text text)
        {
            // The year comes from the local clock at call time and is passed as the format
            // argument for the SF_Copyright key.
            text.LocFormat("SF_Copyright", DateTime.Now.Year);
        }
    }
}
