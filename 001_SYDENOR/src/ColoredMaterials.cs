/*
 * Caches one tinted copy of a Resources material per name and color, so repeated requests share an
 * instance and the loaded asset itself is never recolored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
	public static class ColoredMaterials
	{
		private static Dictionary<string, Material> _coloredMaterials = new Dictionary<string, Material>();

		public static Material GetMaterial(string materialName, Color color)
		{
			string key = materialName + color.ToString();

			Material mat;
			if (!_coloredMaterials.TryGetValue(key, out mat))
			{
				mat = new Material(Resources.Load<Material>(materialName));
				mat.color = color;
				_coloredMaterials[key] = mat;
			}

			return mat;
		}
	}
}
