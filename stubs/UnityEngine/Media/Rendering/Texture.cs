// Stand-in for the Unity engine: textures (Texture, Texture2D, RenderTexture), held as plain pixel data.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Pixel layouts a texture can be made with.
    /// </summary>
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    /// <summary>
    /// What a texture gives for coordinates outside it.
    /// </summary>
    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    /// <summary>
    /// Base of the textures: a size and sampling settings.
    /// </summary>
    public class Texture : Object
    {
        protected Texture()
        {
        }

        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>
    /// A texture whose pixels are held in memory. Pixels are stored from the bottom-left corner,
    /// row after row. Nothing is drawn: Apply has no graphics card to upload to.
    /// </summary>
    public class Texture2D : Texture
    {
        private int _width;
        private int _height;
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            SetSize(width, height, new Color(0f, 0f, 0f, 0f));
        }

        public override int width
        {
            get { return _width; }
            set { throw new InvalidOperationException("Texture2D width can not be set; use Reinitialize"); }
        }

        public override int height
        {
            get { return _height; }
            set { throw new InvalidOperationException("Texture2D height can not be set; use Reinitialize"); }
        }

        public TextureFormat format { get; private set; }

        /// <summary>
        /// Whether the pixels can be read; they are always held in memory.
        /// </summary>
        public bool isReadable => true;

        /// <summary>
        /// Reads a PNG or JPEG image (or another format StbImageSharp knows) and takes on its size
        /// and pixels; false when the data is no image.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            bool hasAlpha = image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha || image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha;
            format = hasAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            SetSize(image.Width, image.Height, new Color(0f, 0f, 0f, 0f));
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    int i = ((_height - 1 - y) * _width + x) * 4;
                    _pixels[y * _width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            }
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            return _pixels[Wrap(y, _height) * _width + Wrap(x, _width)];
        }

        /// <summary>
        /// The colour at normalised coordinates (0 to 1 across the texture), mixed from the four
        /// nearest pixels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * _width - 0.5f;
            float y = v * _height - 0.5f;
            int left = (int)Math.Floor(x);
            int bottom = (int)Math.Floor(y);
            float fx = x - left;
            float fy = y - bottom;
            Color c00 = GetPixel(left, bottom);
            Color c10 = GetPixel(left + 1, bottom);
            Color c01 = GetPixel(left, bottom + 1);
            Color c11 = GetPixel(left + 1, bottom + 1);
            return new Color(
                Mix(Mix(c00.r, c10.r, fx), Mix(c01.r, c11.r, fx), fy),
                Mix(Mix(c00.g, c10.g, fx), Mix(c01.g, c11.g, fx), fy),
                Mix(Mix(c00.b, c10.b, fx), Mix(c01.b, c11.b, fx), fy),
                Mix(Mix(c00.a, c10.a, fx), Mix(c01.a, c11.a, fx), fy));
        }

        public Color[] GetPixels()
        {
            return (Color[])_pixels.Clone();
        }

        /// <summary>
        /// Replaces every pixel; the array holds width * height colours, bottom row first.
        /// </summary>
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length)
            {
                throw new ArgumentException("SetPixels needs an array of width * height colours");
            }
            Array.Copy(colors, _pixels, colors.Length);
        }

        /// <summary>
        /// Uploads the pixels to the graphics card; there is none, the pixels are already in use.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Compresses the texture for the graphics card; the stand-in keeps its pixels as they are.
        /// </summary>
        public void Compress(bool highQuality)
        {
        }

        /// <summary>
        /// The pixels as a PNG file.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            MemoryStream file = new MemoryStream();
            new ImageWriter().WritePng(GetBytes(), _width, _height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file);
            return file.ToArray();
        }

        /// <summary>
        /// The pixels as a JPEG file of quality 75.
        /// </summary>
        public byte[] EncodeToJPG()
        {
            MemoryStream file = new MemoryStream();
            new ImageWriter().WriteJpg(GetBytes(), _width, _height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file, 75);
            return file.ToArray();
        }

        /// <summary>
        /// The pixels as 8-bit RGBA, top row first, as image files hold them.
        /// </summary>
        private byte[] GetBytes()
        {
            byte[] bytes = new byte[_pixels.Length * 4];
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    Color colour = _pixels[y * _width + x];
                    int i = ((_height - 1 - y) * _width + x) * 4;
                    bytes[i] = ToByte(colour.r);
                    bytes[i + 1] = ToByte(colour.g);
                    bytes[i + 2] = ToByte(colour.b);
                    bytes[i + 3] = ToByte(colour.a);
                }
            }
            return bytes;
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);
        }

        private void SetSize(int newWidth, int newHeight, Color fill)
        {
            if (newWidth <= 0 || newHeight <= 0)
            {
                throw new ArgumentException("Texture2D size must be above zero");
            }
            _width = newWidth;
            _height = newHeight;
            _pixels = new Color[newWidth * newHeight];
            for (int i = 0; i < _pixels.Length; i++)
            {
                _pixels[i] = fill;
            }
        }

        private static float Mix(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        private int Wrap(int coordinate, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                int wrapped = coordinate % size;
                return wrapped < 0 ? wrapped + size : wrapped;
            }
            return Math.Max(0, Math.Min(size - 1, coordinate));
        }
    }

    /// <summary>
    /// A texture that a camera or video would draw into; it only has a size here.
    /// </summary>
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return new RenderTexture(width, height, 0);
        }

        /// <summary>
        /// Frees the graphics memory; there is none to free.
        /// </summary>
        public void Release()
        {
        }
    }
}
