/*
 * Builds a ring-shaped hue wheel texture for the picker. The ring goes from the inner radius (a
 * fraction of the outer one) to half the RectTransform width, with a gap around the downward
 * direction. Hue follows the angle in steps of _bottomCutAngle degrees, and brightness follows the
 * distance from the centre in seven bands, from dark near the inner edge to whitened near the
 * outer edge. Init runs at start and writes the result into the first source image's RawImage,
 * unless that image already has a texture and no regeneration is forced.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIColorPickerCircular : UIColorPicker
    {
        private const float NB_COLORS = 6;

        [SerializeField]
        private float    _minRadiusFactor = 0.3f;
        [SerializeField]
        private float    _bottomCutAngle  = 15.0f;

        private int _radius;
        private int _minradius;

        public float MinRadiusFactor { get => _minRadiusFactor; set => _minRadiusFactor = value; }
        public float BottomCutAngle  { get => _bottomCutAngle;  set => _bottomCutAngle  = value; }

        protected override void OnStart()
        {
            Init();
        }

        public void Init(bool forceGenerateTexture = false)
        {
            // The width is truncated to an int before integer division, so a width of 301.7 gives
            // a radius of 150.
            _radius  = (int) ((RectTransform) transform).GetRect().width / 2;
            _minradius = Mathf.RoundToInt(_radius * _minRadiusFactor);

            // Keeps an existing texture and only generates one when none is set or
            // forceGenerateTexture is true, for example after the size or factors change.
            if (((RawImage) _sourceImages[0].targetGraphic).texture == null || forceGenerateTexture)
                ((RawImage) _sourceImages[0].targetGraphic).texture = GenerateTexture(_radius, _minradius);
        }
        
        public  Texture2D GenerateTexture(int radius, int minradius)
        {
            Texture2D generated = new Texture2D(radius * 2, radius * 2);
            // The square is 2r by 2r, so it needs (2r)^2 = 4r^2 colours. Rows are stored one after
            // another, so pixel (x, y) sits at x + y * 2r.
            Color[] colors  = new Color[radius * radius * 4];

            for (int y = 0; y < radius*2; y++)
            {
                for (int x = 0; x < radius*2; x++)
                {
                    colors[x + y * radius * 2] = GenerateColorFromPixel(x, y, radius, minradius);
                }
            }

            generated.SetPixels(colors);
            generated.wrapMode = TextureWrapMode.Clamp;
            generated.Apply();

            return generated;
        }

        private Color GenerateColorFromPixel(int x, int y, int whiteRadius, int blackRadius)
        {
            Vector2 distFromMiddle = new Vector2(x - whiteRadius, y - whiteRadius);
            float distance = distFromMiddle.magnitude;
            // Pixels outside the outer radius or inside the inner radius are left fully
            // transparent.
            if (distance > whiteRadius || distance < blackRadius)
            {
                return new Color(0, 0, 0, 0);
            }

            // Angle with center to know in which part of the circle we are (so in which part of the rainbow)
            float value = Vector2.Angle(-Vector2.up, distFromMiddle);

            // If on the left part of the circle, we must continue the angle (> 180°)
            if (distFromMiddle.x > 0)
                value = 360 - value;

            // If in the bottom right quart => black part, to fill the color holder
            if (value < 45-_bottomCutAngle/2 || value > 315+_bottomCutAngle/2)
                return new Color(0, 0, 0, 0);

            // Calculation of the shadow parts (between two main parts)
            if (_bottomCutAngle != 0)
                value = Mathf.RoundToInt(value / _bottomCutAngle) * _bottomCutAngle;

            // Each 45-degree phase uses its bits as red, green and blue: phase 1 is red, 2 green,
            // 3 yellow, 4 blue, 5 magenta, 6 cyan and 7 white. With a step of 15, an angle of 105
            // gives phase 2, lerped a third of the way toward phase 3, which is (0.33, 1, 0).
            int phase             = Mathf.FloorToInt(value / 45f);
            float coefficientLerp = value / 45f - phase;

            Vector3 rgbComponent = Vector3.zero;
            if ((phase & 1) != 0)
                rgbComponent.x = 1;
            if ((phase & 2) != 0)
                rgbComponent.y = 1;
            if ((phase & 4) != 0)
                rgbComponent.z = 1;

            // Blends toward the next phase's colour only when the snapped angle falls between two
            // phase boundaries.
            if (coefficientLerp != 0)
            {
                Vector3     nextRgbComponent = Vector3.zero;
                int nextPhase        = phase + 1;
                if (((phase + 1) & 1) != 0)
                    nextRgbComponent.x = 1;
                if ((nextPhase & 2) != 0)
                    nextRgbComponent.y = 1;
                if ((nextPhase & 4) != 0)
                    nextRgbComponent.z = 1;

                rgbComponent = Vector3.Lerp(rgbComponent, nextRgbComponent, coefficientLerp);
            }

            // Then we must add light / to progress toward black or white
            float multiplier = (distance - blackRadius) / ((whiteRadius - blackRadius)/2f);
            // Distance maps to 0..2 over the ring, then to 0..12/7, and is then rounded up to a
            // multiple of 2/7. A point a quarter of the way out gives 0.5, then 3/7, then
            // ceil(1.5) = 2 steps, which is 4/7.
            multiplier       = multiplier / 2f * (12f / 7f);
            multiplier       = Mathf.CeilToInt(multiplier / (2f / 7f)) * (2f / 7f);

            // Bands below 1 (2/7, 4/7, 6/7) scale the hue toward black.
            if (multiplier < 1)
                return new Color(rgbComponent.x * multiplier, rgbComponent.y * multiplier, rgbComponent.z * multiplier, 1);
            else
            {
                // Bands 8/7, 10/7 and 12/7 become lerp factors of about 0.11, 0.23 and 0.34 toward
                // white.
                multiplier = (multiplier - 1) * 0.8f;
                return Color.Lerp(new Color(rgbComponent.x, rgbComponent.y, rgbComponent.z, 1), Color.white, multiplier);
            }
        }
    }
}
