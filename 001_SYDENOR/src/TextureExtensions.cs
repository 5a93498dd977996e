using UnityEngine;

namespace SYDENOR
{
	public static class TextureExtensions
	{
		public static float GetAspectRatio(this Texture texture)
		{
			// A null texture gives 1. A texture with a height of 0 would divide by zero.
			return texture != null ? (float) texture.width / texture.height : 1f;
		}

		/// <summary>
		/// Returns true if any pixel has an alpha lower than 1.
		/// </summary>
		public static bool HasTransparency(this Texture2D texture)
		{
			if (texture == null)
			{
				return false;
			}

			// GetPixels needs a readable texture and allocates a copy of every pixel.
			var pixels = texture.GetPixels();
			var count = pixels.Length;
			for (var i = 0; i < count; i++)
			{
				// The 0.999 threshold allows for float rounding, so pixels at full alpha are not
				// counted.
				if (pixels[i].a < 0.999f)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Compresses the texture but only if its size is a multiple of 4.
		/// </summary>
		public static bool TryCompress(this Texture2D texture)
		{
			// Avoid crashes to ETC texture format if size is not multiple of 4.
			if (!texture || texture.width % 4 != 0 || texture.height % 4 != 0)
			{
				return false;
			}

			texture.Compress( false );
			return true;
		}
	}
}
