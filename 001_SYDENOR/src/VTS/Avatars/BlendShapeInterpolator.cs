/*
 * Drives one named blend shape on several skinned meshes. The weight written is a lasting global
 * weight plus a temporary offset. GoToValueProcess ramps the offset to a target and back to zero.
 * GoToValueProcessGlobalWeight eases the global weight to a new value. Callers store the running
 * coroutines in the public fields, which the processes reset to null when they finish.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace SYDENOR.VTS.Avatars
{
	public class BlendShapeInterpolator
	{
		public Coroutine goToValueCoroutine = null;
		public Coroutine goToValueGlobalCoroutine = null;
		private string _blendShapeName;
		private readonly SkinnedMeshRenderer[] _skinnedMeshRenderers;
		private float _defaultWeight;
		private float _globalWeight;
		/// <summary>
		/// Added on top of the global weight; returns to 0 at the end of GoToValueProcess.
		/// </summary>
		private float _offsetValue;

		public float GlobalWeight
		{
			set
			{
				_globalWeight = value;
				UpdateBlendShapesWeight();
			}
			get
			{
				return _globalWeight;
			}
		}

		public BlendShapeInterpolator(string blendShapeName, SkinnedMeshRenderer[] skinnedMeshRenderers, float defaultWeight)
		{
			_blendShapeName = blendShapeName;
			_defaultWeight = defaultWeight;
			_skinnedMeshRenderers = skinnedMeshRenderers;
		}
		
		public IEnumerator GoToValueProcess(float target, float duration)
		{
			float start = _offsetValue;

			float currentTime = 0.0f;
			while (currentTime < duration)
			{
				currentTime += Time.deltaTime;
				_offsetValue = Mathf.Lerp(start, target, Mathf.Clamp01(currentTime / duration));
				UpdateBlendShapesWeight();
				yield return null;
			}
			// The return leg is shorter: a 0.9 s rise is followed by a 0.5 s fall.
			duration /= 1.8f;
			currentTime = 0.0f;
			while (currentTime < duration)
			{
				currentTime += Time.deltaTime;
				_offsetValue = Mathf.Lerp(target, 0.0f, Mathf.Clamp01(currentTime / duration));
				UpdateBlendShapesWeight();
				yield return null;
			}
			goToValueCoroutine = null;
		}

		public IEnumerator GoToValueProcessGlobalWeight(int target, float duration, float coeff = 2)
		{
			float start = GlobalWeight;

			float currentTime = 0.0f;
			while (currentTime < duration)
			{
				GlobalWeight = Utils.SmoothInOut(start, target, currentTime / duration, coeff, false, true);
				currentTime += Time.deltaTime;
				yield return null;
			}

			// The loop stops before time/duration reaches 1, so the target is set exactly here.
			GlobalWeight = target;
			goToValueGlobalCoroutine = null;
		}

		void UpdateBlendShapesWeight()
		{
			foreach (var faceSkinnedMeshRenderer in _skinnedMeshRenderers)
			{
				// The index is looked up by name on every update; renderers without the shape are
				// skipped.
				int blendShapeIndex = faceSkinnedMeshRenderer.sharedMesh.GetBlendShapeIndex(_blendShapeName);
				if (blendShapeIndex != -1)
				{
					faceSkinnedMeshRenderer.SetBlendShapeWeight(blendShapeIndex, _globalWeight + _offsetValue);
				}
			}
		}

		/// <summary>
		/// Restores only the global weight; any offset in progress is left alone.
		/// </summary>
		public void Reset()
		{
			GlobalWeight = _defaultWeight;
			
		}
	}
}
