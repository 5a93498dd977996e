/*
 * The stereo camera rig is a singleton that exposes its two eye cameras, a fader and a camera
 * offset.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
	public class VRCamera : Singleton<VRCamera>
	{
		public bool Stereoscopie { get; set; } = true;

		[Serializable]
		public class EyeInfo
		{
			public Vector3 offset;
			public Camera camera;
		}

		[SerializeField] EyeInfo _leftEye;
		[SerializeField] EyeInfo _rightEye;
		[SerializeField] CanvasGroup _fader;
		[SerializeField] Transform _cameraOffset;

		public EyeInfo LeftEye { get { return _leftEye; } }
		public EyeInfo RightEye { get { return _rightEye; } }
		public CanvasGroup Fader { get { return _fader; } }
		public Transform CameraOffset { get { return _cameraOffset; } }
		public Vector3 CursorPosition { get { return GetCursorPosition(); } }

		/// <summary>
		/// Stereoscopie is read only here, so it must be set before Start runs to take effect.
		/// </summary>
		void Start()
		{
			// Outside a valid VR platform the right eye camera is turned off, leaving only the
			// left eye to render.
			if(!VRUtils.IsValidVRPlatform && RightEye.camera != null)
			RightEye.camera.gameObject.SetActive(false);

			if(!Stereoscopie) 
			{
				LeftEye.camera.stereoSeparation = 0f;
				RightEye.camera.stereoSeparation = 0f;
			}
		}

		/// <summary>
		/// The base class always reports the origin; subclasses override this to place the cursor.
		/// </summary>
		protected virtual Vector3 GetCursorPosition()
		{
			return Vector3.zero;
		}
	}
}
