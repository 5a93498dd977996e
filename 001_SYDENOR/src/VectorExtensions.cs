using UnityEngine;

namespace SYDENOR
{
	public static class VectorExtensions
	{
		public static string Serialize2(this Vector2 vector, string separator = ";")
		{
			// Number formatting uses the current culture, so a decimal comma can collide with a
			// comma separator.
			return vector.x + separator + vector.y;
		}

		public static string Serialize3To2(this Vector3 vector, string separator = ";")
		{
			return vector.x + separator + vector.y;
		}

		public static string Serialize3(this Vector3 vector, string separator = ";")
		{
			return vector.x + separator + vector.y + separator + vector.z;
		}

		/// <summary>
		/// Rotates a vector around with an angle.
		/// </summary>
		public static Vector2 Rotate(this Vector2 v, float degrees)
		{
			// The vector is rotated about the z-axis, counter-clockwise for positive degrees.
			return (Vector2) ( Quaternion.Euler( 0f, 0f, degrees ) * v );
		}

		/// <summary>
		/// Rotates a vector around another vector with an angle.
		/// </summary>
		public static Vector2 RotateAround(this Vector2 v, Vector2 center, float degrees)
		{
			return ( v - center ).Rotate( degrees ) + center;
		}
	}
}
