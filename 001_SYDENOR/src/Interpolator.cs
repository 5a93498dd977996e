/*
 * Drives a value from a start to an end as a blend factor moves from 0 to 1, pushing each result
 * into a setter delegate instead of returning it. Subclasses supply only Interp, for floats,
 * vectors, colours, Euler angles and an overshooting wave curve. A caller such as a tween feeds
 * MakeInterp its alpha each frame.
 */
using UnityEngine;

namespace SYDENOR
{
	public abstract class Interpolator<T> : IInterpolator
	{
		#region Members

		public T start;
		public T end;

		public InterpSetter<T> setter;

		#endregion
		#region Core

		protected abstract T Interp(float alpha);

		#endregion

		#region IInterpolator

		public Interpolator(T start, T end, InterpSetter<T> setter)
		{
			this.start = start;
			this.end = end;
			this.setter = setter;
		}

		/// <summary>
		/// Exchanges the two ends and applies the new start at once, so the target jumps to what
		/// was the end value.
		/// </summary>
		public void Swap()
		{
			var tmp = this.start;
			this.start = this.end;
			this.end = tmp;
			this.setter.Invoke(this.start);
		}

		public void MakeInterp(float alpha)
		{
			this.setter.Invoke(this.Interp(alpha));
		}

		#endregion
	}

	#region Interpolator Types

	public class FloatInterpolator : Interpolator<float>
	{
		public FloatInterpolator(float start, float end, InterpSetter<float> setter) : base(start, end, setter)
		{ }

		protected override float Interp(float alpha)
		{
			return start * (1 - alpha) + end * alpha;
		}
	}

	public class Vector2Interpolator : Interpolator<Vector2>
	{
		public Vector2Interpolator(Vector2 start, Vector2 end, InterpSetter<Vector2> setter) : base(start, end, setter)
		{ }

		protected override Vector2 Interp(float alpha)
		{
			return start * (1 - alpha) + end * alpha;
		}
	}

	public class Vector3Interpolator : Interpolator<Vector3>
	{
		public Vector3Interpolator(Vector3 start, Vector3 end, InterpSetter<Vector3> setter) : base(start, end, setter)
		{ }

		protected override Vector3 Interp(float alpha)
		{
			return start * (1 - alpha) + end * alpha;
		}
	}

	public class Vector4Interpolator : Interpolator<Vector4>
	{
		public Vector4Interpolator(Vector4 start, Vector4 end, InterpSetter<Vector4> setter) : base(start, end, setter)
		{ }

		protected override Vector4 Interp(float alpha)
		{
			return start * (1 - alpha) + end * alpha;
		}
	}

	public class Vector3AngleInterpolator : Interpolator<Vector3>
	{
		/// <summary>
		/// end is rebuilt from start plus each axis difference reduced by Utils.ModCentered with
		/// period 360. The blend then turns through that reduced difference instead of the raw gap
		/// between the two angle readings.
		/// </summary>
		public Vector3AngleInterpolator(Vector3 start, Vector3 end, InterpSetter<Vector3> setter) : base(start, end, setter)
		{
			var dif = end - start;
			dif.x = Utils.ModCentered(dif.x, 360);
			dif.y = Utils.ModCentered(dif.y, 360);
			dif.z = Utils.ModCentered(dif.z, 360);

			this.end = this.start + dif;
		}

		protected override Vector3 Interp(float alpha)
		{
			return start * (1 - alpha) + end * alpha;
		}
	}

	public class ColorInterpolator : Interpolator<Color>
	{
		public ColorInterpolator(Color start, Color end, InterpSetter<Color> setter) : base(start, end, setter)
		{ }

		protected override Color Interp(float alpha)
		{
			return Color.Lerp(start, end, alpha);
		}
	}

	#endregion

	#region Wave Interpolators

	public class WaveInterpolator : Vector3Interpolator
	{
		public WaveInterpolator(Vector3 start, Vector3 end, InterpSetter<Vector3> setter) : base(start, end, setter)
		{ }

		/// <summary>
		/// The alpha is remapped to sin(alpha × 2.1991) / sin(2.1991). 0 stays 0 and 1 stays 1, but
		/// the curve peaks near alpha 0.714 at about 1.236, so the value overshoots its end by
		/// about 24% of the distance before settling.
		/// </summary>
		protected override Vector3 Interp(float alpha)
		{
			const float pow = 2.1991148f; // 126 degree
			alpha = UnityEngine.Mathf.Sin(alpha * pow) * (1f / UnityEngine.Mathf.Sin(pow));
			return base.Interp(alpha);
		}
	}

	public class WaveScaleInterpolator : WaveInterpolator
	{
		/// <summary>
		/// Reads the transform's current local scale as the start when constructed, and writes
		/// every result back to that same local scale.
		/// </summary>
		public WaveScaleInterpolator(Vector3 end, Transform transform) : base(transform.localScale, end, v => transform.localScale = v)
		{ }
	}

	#endregion
}
