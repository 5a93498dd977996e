/*
 * Reloads a material's shader by looking up its current name with Shader.Find, skipping null
 * materials, null shaders and unnamed shaders.
 */
using UnityEngine;

namespace SYDENOR
{
	public static class MaterialExtensions
	{
		public static void ResetShader(this Material material)
		{
			if (material != null && material.shader != null && !string.IsNullOrEmpty(material.shader.name))
			{
				material.shader = Shader.Find(material.shader.name);
			}
		}
	}
}
