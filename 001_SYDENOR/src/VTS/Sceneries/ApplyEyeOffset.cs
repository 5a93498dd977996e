using UnityEngine;

namespace SYDENOR.VTS.Sceneries
{
	/// <summary>
	/// Put on one eye's layer of a VR scenery (the "#LeftEye" or "#RightEye" child) when a headset
	/// drives the camera: keeps that layer centred on the eye that sees it, so each eye stays at
	/// the centre of its own image while the head moves.
	/// </summary>
	public class ApplyEyeOffset : MonoBehaviour
	{
		/// <summary>
		/// The VRCamera eye this layer belongs to; null when there is no VRCamera, and then the
		/// layer is left where it is.
		/// </summary>
		public VRCamera.EyeInfo Eye { get; set; }

		private void LateUpdate()
		{
			if (Eye == null)
				return;

			if (Eye.camera != null)
				transform.position = Eye.camera.transform.position;
			else
				transform.localPosition = Eye.offset;
		}
	}
}
