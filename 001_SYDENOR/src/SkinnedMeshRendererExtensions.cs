using UnityEngine;

namespace SYDENOR
{
	public static class SkinnedMeshRendererExtensions
	{
		/// <summary>
		/// Since in versions of unity <=2019.4.5 it seems that a SetBlendShapeWeight with an invalid index throws an exception.
		/// </summary>
		/// <param name="skinnedMeshRenderer"> The skinnedMeshRenderer on with the blendShape index should be changed </param>
		/// <param name="index"> The BlendShape index whose weight should be changed</param>
		/// <param name="weight"> New weight for the blendShape</param>
		public static void CheckIndexAndSetBlendShapeWeight(this SkinnedMeshRenderer skinnedMeshRenderer, int index, float weight)
		{
			// Indices at or above the blend shape count are skipped silently. A negative index is
			// not filtered here, and sharedMesh must not be null.
			if (index < skinnedMeshRenderer.sharedMesh.blendShapeCount)
			{
				skinnedMeshRenderer.SetBlendShapeWeight( index, weight );
			}
		}
	}
}
