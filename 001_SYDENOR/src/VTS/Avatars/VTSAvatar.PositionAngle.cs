using UnityEngine;
using SYDENOR.Navigation3D;
using SYDENOR.VTS.Catalog;

namespace SYDENOR.VTS.Avatars
{
	public partial class VTSAvatar : MonoBehaviour
	{
		#region UTILITY
		/// <summary>
		/// Combines the parent's and grandparent's local Y rotations into one offset, so posture
		/// animations that do not face the camera can be corrected.
		/// </summary>
		private Quaternion GetRotationOffset(Transform avatarRef)
		{
			// Permet de regler les animations de positions qui ne font pas toutes face a la camera ...
			Quaternion offsetRotation = Quaternion.identity;
			Transform parent = avatarRef.parent;
			if (parent != null)
			{
				Transform grandpa = parent.parent;
				if (grandpa != null)
				{
					offsetRotation = Quaternion.Euler(0, grandpa.localEulerAngles.y, 0) * offsetRotation;

					// A grandparent with a nonzero local position is replaced by an empty object;
					// its rotation is already folded into the offset.
					if (grandpa.localPosition != Vector3.zero)
					{
						GameObject grandpaBis = new GameObject("grandpaBis"); // necessary to affected by the world transformation
						parent.SetParent(grandpaBis.transform);
						Destroy(grandpa.gameObject);
					}
				}

				offsetRotation = Quaternion.Euler(0, parent.localEulerAngles.y, 0) * offsetRotation;
				// A parent with a nonzero local position is destroyed once its Y rotation has been
				// captured.
				if (parent.localPosition != Vector3.zero)
				{
					avatarRef.SetParent(parent.parent);
					Destroy(parent.gameObject);
				}
			}

			return offsetRotation;
		}
		/// <summary>
		/// Si l'avatar vient de charger, les infos de position peuvent pas encore être définie ...
		/// </summary>
		private void CorrectPositionAngle(Transform avatarRef, Quaternion offsetRotation)
		{
			const string VRAvatarName = "VRAvatar";
			// The "VRAvatar" object carries no usable pose, so a sibling with another name is used
			// instead.
			if (avatarRef.name == VRAvatarName)
				avatarRef = avatarRef.parent.GetChid(a => a.name != VRAvatarName);

			_positionByAngle.SetValues(avatarRef.localPosition, offsetRotation * avatarRef.localRotation);
			avatarRef.transform.localPosition = avatarRef.localPosition;
			avatarRef.transform.localRotation = avatarRef.localRotation;
		}
		#endregion
	}
}
