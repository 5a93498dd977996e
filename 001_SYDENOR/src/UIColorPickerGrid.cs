/*
 * Builds a rectangular colour grid texture the size of the RectTransform for the picker. Columns
 * run through red, yellow, green, cyan, blue, magenta and back to red, and end in a grey column.
 * Rows shift each column from lightened toward darkened between _maxLight and _minLight. Pixel
 * coordinates are snapped to the top-left corner of their grid cell, so every cell is a flat
 * colour. Init only generates the texture when the first source image's RawImage has none or
 * regeneration is forced.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
    public class UIColorPickerGrid : UIColorPicker
    {
        [SerializeField]
        private int    _greyColumnWidth = 10;
        [SerializeField]
        private int    _nbLines         = 10;
        [SerializeField]
        private int    _nbColumns       = 12;
        [SerializeField]
        private float  _minLight        = 0.6f;
        [SerializeField]
        private float  _maxLight        = 1.4f;

        private int _width;
        private int _height;

        public int NbLines      { get => _nbLines;      set => _nbLines      = value; }
        public int NbColumns    { get => _nbColumns;    set => _nbColumns    = value; }
        public float MinLight   { get => _minLight;     set => _minLight     = value; }
        public float MaxLight   { get => _maxLight;     set => _maxLight     = value; }


        protected override void OnStart()
        {
            Init();
        }

        public void Init(bool forceGenerateTexture = false)
        {
            var rect = (RectTransform)transform;
            _width  = (int) rect.GetRect().width;
            _height = (int) rect.GetRect().height;

            if (((RawImage) _sourceImages[0].targetGraphic).texture == null || forceGenerateTexture)
                ((RawImage) _sourceImages[0].targetGraphic).texture = GenerateTexture(_width, _height);
        }

        public  Texture2D GenerateTexture(int width, int height)
        {
            // RGB24 keeps no alpha channel, and the texture has no mipmaps.
            Texture2D generated = new Texture2D(width, height, TextureFormat.RGB24, false);
            Color[] colors  = new Color[width * height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Rows are stored one after another, so pixel (x, y) sits at x + y * width.
                    colors[x + y * width] = GenerateColorFromPixel(x, y, width, height);
                }
            }

            generated.SetPixels(colors);
            generated.wrapMode = TextureWrapMode.Clamp;
            generated.Apply();

            return generated;
        }

        private Color GenerateColorFromPixel(int x, int y, int width, int height)
        {
            // We will do a grid with several columns to gradually get all colors
            // Complete will go through all colors, missing pink
            Color[] tabColor = new Color[]
            {
                Color.red,
                Color.yellow,
                Color.green,
                Color.cyan,
                Color.blue,
                Color.magenta,
                Color.red
            };

            // The first part of the picker will split the x-axe in color-columns, which can be partial (see GreyColumnWidth)
            int completeColumnswidth = width - _greyColumnWidth;
            // These defaults only apply when _nbColumns is zero. In that case the grey band is the
            // rightmost _greyColumnWidth pixels, and x is not snapped.
            int greyColumnsStart = width - _greyColumnWidth;

            if (_nbColumns != 0)
            {
                float columnWidth         = (float)width / (float)_nbColumns;
                // With width 240 and 12 columns, each column is 20 pixels, x snaps to 0, 20, ...,
                // 220, the hue span is 220 and grey starts after 200.
                x                         = Mathf.RoundToInt(Mathf.FloorToInt(x/columnWidth) * columnWidth);
                completeColumnswidth      = Mathf.RoundToInt(columnWidth * (_nbColumns - 1));
                greyColumnsStart          = Mathf.RoundToInt(columnWidth * (_nbColumns - 2));
            }

            if (_nbLines != 0)
            {
                float lineHeight          = (float)height / (float)_nbLines;
                // y snaps to the start of its line in the same way, so brightness is constant
                // within a cell.
                y                         = Mathf.RoundToInt(Mathf.FloorToInt(y/lineHeight) * lineHeight);
            }

            // Six hue segments share the hue span: 220 / 6 is about 36.67 pixels each. x = 60
            // gives segment 1 (yellow) with fraction 0.64, which blends to about (0.36, 1, 0).
            float completeColorWidth = (float)completeColumnswidth / (float)(tabColor.Length - 1);

            int increment            = Mathf.FloorToInt(x / completeColorWidth);
            increment                = Mathf.Clamp(increment, 0, tabColor.Length - 1);

            float fraction           = x / completeColorWidth - increment;

            // Columns past greyColumnsStart are mid-grey. The column that starts exactly at
            // greyColumnsStart takes its segment colour without blending, which is magenta in the
            // 240-pixel example.
            Color color         = x > greyColumnsStart ? new Color(0.5f, 0.5f, 0.5f) : tabColor[increment];
            Vector3 rgbComponent     = new Vector3(color.r, color.g, color.b);

            if (fraction != 0 && x < greyColumnsStart)
            {
                int nextIncrement = Mathf.Clamp(increment + 1, 0, tabColor.Length - 1);
                Vector3 nextRgbComponent = new Vector3(tabColor[nextIncrement].r, tabColor[nextIncrement].g, tabColor[nextIncrement].b);

                rgbComponent = Vector3.Lerp(rgbComponent, nextRgbComponent, fraction);
            }

            // Then we must add light / to progress toward white
            float multiplier = (((float)y - (float)height/2f) / ((float)height))*2 + 1;
            // The first formula reduces to 2y / height, which runs from 0 at row 0 to about 2 at
            // the last row. The second maps that linearly from _maxLight down to _minLight, so
            // with the defaults row 0 gets 1.4 and the middle row gets 1.0.
            multiplier       = _maxLight + multiplier/2 * (_minLight - _maxLight);

            // Values below 1 blend toward black by 1 - value, and values above 1 blend toward
            // white by value - 1. A value of 1.4 moves 40% toward white.
            if (multiplier < 1)
                return Color.Lerp(new Color(rgbComponent.x, rgbComponent.y, rgbComponent.z, 1), Color.black, 1 - multiplier);
            else
                return Color.Lerp(new Color(rgbComponent.x, rgbComponent.y, rgbComponent.z, 1), Color.white, multiplier - 1);
        }
    }
}
