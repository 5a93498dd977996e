/*
 * Animates properties of one GameObject over a duration by turning elapsed time into a blend
 * factor and handing it to every interpolator the component holds. Begin adds the component, runs
 * Init and starts play, and the chained builders then capture current property values as starts.
 * Each Update runs Process once Init is done and the tween is not Finished. Process waits out the
 * delay, advances or rewinds time, bounces, wraps or clamps at the ends, applies easing and pushes
 * the alpha through OnAlphaChanged. Setting Finished to true runs the end callback and then
 * destroys the component or its GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
	public class Tweener : MonoBehaviour
	{
		#region Members

		private Transform _transform;
		private RectTransform _rect;
		private CanvasGroup _canvasGroup;
		private Action _endCallback;

		private float _duration;
		private float _delay;
		/// <summary>
		/// This is on by default, so a finished tween removes itself unless
		/// SetDestroyWhenFinished(false) keeps it for replay.
		/// </summary>
		private bool _destroyWhenFinished = true;
		private bool _initialized;
		private bool _destroyGameObjectWhenFinished;

		private bool _loop;
		private bool _reverse;
		private bool _smoothStart;
		private bool _smoothEnd;
		private bool _smoothInBack;
		private float _smoothCoeff = 2f;
		/// <summary>
		/// For a coefficient of 2, Smooth sets this to 0.5 / 0.25 = 2.
		/// </summary>
		private float _powCoeff;

		private List<IInterpolator> _interps;

		private float _waitDelay;
		private bool _reversing;
		private float _alpha;
		private float _time;
		private bool _finished;
		/// <summary>
		/// This is on by default, so tweens run on unscaled time and keep moving while
		/// Time.timeScale is 0.
		/// </summary>
		private bool _ignoreTimeSale = true;
		#endregion

		#region Accessors

		public bool Finished
		{
			get { return this._finished; }
			// Setting false only clears the flag. Setting true runs the callback and then
			// destroys, removing the whole GameObject when DestroyGameObjectOnEnd was called,
			// whatever _destroyWhenFinished says.
			set
			{
				this._finished = value;

				if (value)
				{
					this._endCallback?.Invoke();

					if (this._destroyGameObjectWhenFinished)
					{
						Destroy(this.gameObject);
					}
					else if (this._destroyWhenFinished)
					{
						Destroy(this);
					}
				}
			}
		}

		#endregion

		#region Core

		private void Update()
		{
			// _initialized keeps a Tweener added without Init idle, since _interps is only created
			// there.
			if (this._initialized && !this.Finished)
				this.Process(_ignoreTimeSale ? Time.unscaledDeltaTime : Time.deltaTime);
		}

		private void OnDestroy()
		{
			this._transform = null;
			this._canvasGroup = null;
			this._rect = null;

			if (this._interps != null)
			{
				this._interps.Clear();
				this._interps = null;
			}
		}

		private void Process(float dt)
		{
			// Wait delay
			if (this._waitDelay < this._delay)
			{
				this._waitDelay += dt;
				return;
			}

			// Update time
			if (this._reversing)
				this._time -= dt;
			else
				this._time += dt;

			if (this._time >= this._duration)
			{
				// With _reverse, the overshoot is reflected back. For a duration of 1 and a time
				// of 1.2, time becomes 0.8 and play runs backwards, whether or not _loop is set.
				if (this._reverse)
				{
					this._time = this._duration * 2 - this._time;
					this._reversing = true;
				}
				else if (this._loop)
				{
					// Plain looping wraps instead: a time of 1.2 over a duration of 1 becomes 0.2,
					// and play restarts from the start values.
					this._time -= this._duration;
				}
				else
				{
					// Without loop or reverse, the tween clamps to its end, applies alpha 1 one
					// last time and finishes.
					this._time = this._duration;
					this._alpha = 1f;
					OnAlphaChanged();
					this.Finished = true;
					return;
				}
			}
			else if (this._time < 0)
			{
				// Reaching 0 while rewinding reflects forward again only when looping. So
				// Loop(false, true) plays out and back once, and Loop(true, true) swings forever.
				if (this._loop)
				{
					this._time = -this._time;
					this._reversing = false;
				}
				else
				{
					this._time = 0;
					this._alpha = 0f;
					OnAlphaChanged();
					this.Finished = true;
					return;
				}
			}

			// Update alpha
			this._alpha = this._time / this._duration;

			// Smooth alpha
			if (this._smoothStart)
			{
				if (this._smoothEnd)
					this._alpha = SmoothInOut(this._alpha, this._smoothCoeff);
				else
					this._alpha = Mathf.Pow(this._alpha, this._smoothCoeff);
			}
			else if (this._smoothEnd)
			{
				this._alpha = 1f - Mathf.Pow(1f - this._alpha, this._smoothCoeff);
			}

			// Ease-in-back: the value first backs off below its start, by about 10% at most, then
			// rises to 1.
			if (this._smoothInBack)
				this._alpha = this._alpha * this._alpha * (2.70158f * this._alpha - 1.70158f);

			OnAlphaChanged();
		}

		/// <summary>
		/// Hands the same alpha to every interpolator in the order they were added, so a later one
		/// wins when two write the same property.
		/// </summary>
		private void OnAlphaChanged()
		{
			foreach (var interp in this._interps)
				interp.MakeInterp(this._alpha);
		}

		/// <summary>
		/// Applies the current alpha without advancing time, for example to show the start values
		/// during a delay before the first Update.
		/// </summary>
		public Tweener ForceUpdate()
		{
			OnAlphaChanged();
			return this;
		}

		#endregion

		#region Interpolation Methods

		/// <summary>
		/// The curve eases in up to 0.5 and eases out after it, and each half is scaled by
		/// _powCoeff so the halves meet at 0.5. With coeff 2, 0.25 gives 0.0625 × 2 = 0.125 and
		/// 0.75 gives 0.9375 × 2 + 1 − 2 = 0.875.
		/// </summary>
		private float SmoothInOut(float alpha, float coeff)
		{
			if (alpha < 0.5f)
				alpha = Mathf.Pow(alpha, coeff) * this._powCoeff;
			else
				alpha = (1 - Mathf.Pow(1 - alpha, coeff)) * this._powCoeff + 1 - this._powCoeff;

			return alpha;
		}

		private float Lerp(float a, float b, float alpha)
		{
			return a * (1 - alpha) + b * alpha;
		}

		#endregion

		#region Static Interface

		/// <summary>
		/// Finished is set false with no callback. The delay is not reset here.
		/// </summary>
		public Tweener Play()
		{
			this._alpha = 0;
			this._time = 0;
			this.Finished = false;
			this._reversing = false;
			return this;
		}

		/// <summary>
		/// Starts at the end values and runs time down to 0; without looping, it finishes there at
		/// alpha 0.
		/// </summary>
		public Tweener PlayReversed()
		{
			this._alpha = 1;
			this._time = this._duration;
			this.Finished = false;
			this._reversing = true;
			return this;
		}

		/// <summary>
		/// With triggerCallback false, the callback is cleared before finishing, so this finish
		/// does not run it and it stays cleared afterwards.
		/// </summary>
		public Tweener Stop(bool triggerCallback = true)
		{
			if (!triggerCallback)
			{
				this._endCallback = null;
			}
			this.Finished = true;
			return this;
		}

		/// <summary>
		/// Also clears the caller's variable, so a second StopRef on the same field does nothing.
		/// </summary>
		public static void StopRef(ref Tweener tweener, bool triggerCallback = true)
		{
			if (tweener != null)
			{
				tweener.Stop(triggerCallback);
				tweener = null;
			}
		}

		/// <summary>
		/// Jumps to the resting end without finishing. Alpha is 0 when _reverse is set, since a
		/// bouncing tween ends back at its start, and 1 otherwise; time is set to the duration in
		/// both cases.
		/// </summary>
		public Tweener SetAtTarget()
		{
			this._alpha = this._reverse ? 0 : 1;
			this._time = this._duration;
			OnAlphaChanged();
			return this;
		}

		/// <summary>
		/// Each Swap applies the old end value immediately, while the current time and alpha are
		/// left as they are.
		/// </summary>
		public Tweener SwitchWithTarget()
		{
			foreach (var i in this._interps)
				i.Swap();
			return this;
		}

		/// <summary>
		/// AddComponent, then Init, then Play. Interpolators added afterwards capture the object's
		/// values at that moment as their start.
		/// With playForward false it plays reversed, from the end.
		/// </summary>
		public static Tweener Begin(GameObject go, float duration = 1f, bool stopOthers = false, bool playForward = true)
		{
			// Other Tweeners on the object are stopped without callbacks and, by default, destroy
			// themselves.
			if (stopOthers)
				Stop(go);

			var tweener = go.AddComponent<Tweener>();
			tweener.Init(go, duration);
			if (playForward)
				tweener.Play();
			else
				tweener.PlayReversed();
			return tweener;
		}

		public static void Stop(GameObject go)
		{
			var tweeners = go.GetComponents<Tweener>();
			foreach (var tweener in tweeners)
				tweener.Stop(false);
		}

		#endregion

		#region Variables Setters

		/// <summary>
		/// Must run before any builder or AddInterpolator, since it creates _interps. _rect stays
		/// null for objects without a RectTransform, which makes the pivot and anchored position
		/// builders throw. The CanvasGroup obtained here is the one Opacity animates.
		/// </summary>
		public void Init(GameObject go, float duration = 1f)
		{
			this._transform = go.transform;
			this._rect = go.GetComponent<RectTransform>();
			this._canvasGroup = go.GetOrAddComponent<CanvasGroup>();
			this._duration = duration;
			this._interps = new List<IInterpolator>();
			this._initialized = true;
		}

		/// <summary>
		/// Changing the duration mid-play keeps the elapsed time, so the alpha jumps to time
		/// divided by the new duration.
		/// </summary>
		public Tweener SetDuration(float duration)
		{
			this._duration = duration;
			return this;
		}

		public Tweener SetDelay(float delay)
		{
			this._delay = delay;
			return this;
		}

		public Tweener SetCallback(Action endCallback)
		{
			this._endCallback = endCallback;
			return this;
		}

		public Tweener SetIgnoreTimeScale(bool ignoreTimeScale)
		{
			this._ignoreTimeSale = ignoreTimeScale;
			return this;
		}

		/// <summary>
		/// With the default arguments, Loop() makes a ping-pong tween that never finishes on its
		/// own.
		/// </summary>
		public Tweener Loop(bool loop = true, bool reverse = true)
		{
			this._loop = loop;
			this._reverse = reverse;
			return this;
		}

		/// <summary>
		/// _powCoeff is only computed here, so SmoothInOut relies on Smooth having been called,
		/// which is the only path that enables smoothing.
		/// smoothInBack adds a back-off at the start.
		/// </summary>
		public Tweener Smooth(bool smoothStart = true, bool smoothEnd = true, float smoothCoeff = 2f, bool smoothInBack = false)
		{
			this._smoothInBack = smoothInBack;
			this._smoothStart = smoothStart;
			this._smoothEnd = smoothEnd;
			this._smoothCoeff = smoothCoeff;
			this._powCoeff = 0.5f / Mathf.Pow(0.5f, this._smoothCoeff);
			return this;
		}

		public Tweener Smooth(float smoothCoeff)
		{
			return this.Smooth(true, true, smoothCoeff);
		}

		public Tweener SetDestroyWhenFinished(bool destroy = true)
		{
			this._destroyWhenFinished = destroy;
			return this;
		}

		public Tweener DestroyGameObjectOnEnd()
		{
			this._destroyGameObjectWhenFinished = true;
			return this;
		}

		public Tweener AddInterpolator(IInterpolator interpolator)
		{
			this._interps.Add(interpolator);
			return this;
		}

		#endregion

		#region Interpolators Builtin

		#region CanvasGroup/Visibility

		public Tweener Visibility(bool visible)
		{
			return this.Opacity(visible ? 1 : 0);
		}

		public Tweener Hidden()
		{
			return this.Opacity(0);
		}

		public Tweener Visible()
		{
			return this.Opacity(1);
		}

		/// <summary>
		/// The start is the group's alpha at call time, so set any initial opacity before building
		/// the tween.
		/// </summary>
		public Tweener Opacity(float opacity)
		{
			if (this._canvasGroup == null)
				throw new Exception("This object must have a CanvasGroup component.\nA CanvasGroup is needed for UI opacity interpolation.");

			this._interps.Add(new FloatInterpolator(this._canvasGroup.alpha, opacity, v => this._canvasGroup.alpha = v));
			return this;
		}

		#endregion

		#region RectTransform/Pivot

		public Tweener PivotX(float x)
		{
			this.CheckRectTransform();

			return this.Pivot(new Vector2(x, this._rect.pivot.y));
		}

		public Tweener PivotY(float y)
		{
			this.CheckRectTransform();

			return this.Pivot(new Vector2(this._rect.pivot.x, y));
		}

		public Tweener Pivot(Vector2 pivot)
		{
			this.CheckRectTransform();

			this._interps.Add(new Vector2Interpolator(this._rect.pivot, pivot, v => this._rect.pivot = v));
			return this;
		}

		#endregion

		#region RectTransform/Anchored Position

		public Tweener AnchoredPositionX(float x)
		{
			this.CheckRectTransform();

			var vec = this._rect.anchoredPosition;
			return this.AnchoredPosition(new Vector2(x, vec.y));
		}

		public Tweener AnchoredPositionY(float y)
		{
			this.CheckRectTransform();

			var vec = this._rect.anchoredPosition;
			return this.AnchoredPosition(new Vector2(vec.x, y));
		}

		public Tweener AnchoredPosition(Vector2 position)
		{
			this.CheckRectTransform();

			this._interps.Add(new Vector2Interpolator(this._rect.anchoredPosition, position, v => this._rect.anchoredPosition = v));
			return this;
		}

		#endregion

		#region Position

		/// <summary>
		/// worldSpace decides both where the start is read and which setter writes, so the start
		/// and the writes stay in the same space.
		/// </summary>
		public Tweener PositionX(float x, bool worldSpace = false)
		{
			InterpSetter<float> setter = null;
			if (worldSpace)
				setter = v => this._transform.SetWorldX(v);
			else
				setter = v => this._transform.SetLocalX(v);

			this._interps.Add(new FloatInterpolator(worldSpace ? this._transform.position.x : this._transform.localPosition.x, x, setter));
			return this;
		}

		public Tweener PositionY(float y, bool worldSpace = false)
		{
			InterpSetter<float> setter = null;
			if (worldSpace)
				setter = v => this._transform.SetWorldY(v);
			else
				setter = v => this._transform.SetLocalY(v);

			this._interps.Add(new FloatInterpolator(worldSpace ? this._transform.position.y : this._transform.localPosition.y, y, setter));
			return this;
		}

		public Tweener PositionZ(float z, bool worldSpace = false)
		{
			InterpSetter<float> setter = null;
			if (worldSpace)
				setter = v => this._transform.SetWorldZ(v);
			else
				setter = v => this._transform.SetLocalZ(v);

			this._interps.Add(new FloatInterpolator(worldSpace ? this._transform.position.z : this._transform.localPosition.z, z, setter));
			return this;
		}

		public Tweener Position(Vector3 position, bool worldSpace = false)
		{
			InterpSetter<Vector3> setter = null;
			if (worldSpace)
				setter = v => this._transform.position = v;
			else
				setter = v => this._transform.localPosition = v;

			this._interps.Add(new Vector3Interpolator(worldSpace ? this._transform.position : this._transform.localPosition, position, setter));
			return this;
		}

		#endregion

		#region Rotation

		/// <summary>
		/// The other two axes come from the local Euler angles, matching the local space that
		/// Rotation uses by default.
		/// </summary>
		public Tweener RotationY(float yRotation, bool shortestDistance = true)
		{
			return this.Rotation(new Vector3(this._transform.localEulerAngles.x, yRotation, this._transform.localEulerAngles.z), shortestDistance);
		}

		public Tweener RotationZ(float zRotation, bool shortestDistance = true)
		{
			return this.Rotation(new Vector3(this._transform.localEulerAngles.x, this._transform.localEulerAngles.y, zRotation), shortestDistance);
		}

		/// <summary>
		/// local false turns the object in world space instead of its parent's.
		/// </summary>
		public Tweener Rotation(Vector3 rotation, bool shortestDistance = true, bool local = true)
		{
			// Writes local or world Euler angles on each call, according to the local parameter.
			void setter(Vector3 v)
			{
				if (local)
					this._transform.localEulerAngles = v;
				else
					this._transform.eulerAngles = v;
			}
			Vector3 start = local ? this._transform.localEulerAngles : this._transform.eulerAngles;

			// Shortest distance goes through Vector3AngleInterpolator, which rewrites the end
			// angle. Otherwise each axis moves straight from start to target, so going from 350 to
			// 10 sweeps back through 180.
			if (shortestDistance)
				this._interps.Add(new Vector3AngleInterpolator(start, rotation, setter));
			else
				this._interps.Add(new Vector3Interpolator(start, rotation, setter));

			return this;
		}

		/// <summary>
		/// The FloatInterpolator from 0 to 1 serves only as a clock: z rotation is origin +
		/// sin(alpha × wiggleCount × 2π) × strength. With 8 wiggles, the object makes eight full
		/// swings of strength degrees and is back at its start angle at alpha 1.
		/// </summary>
		public Tweener Wiggle(float strength = 1f, int wiggleCount = 8)
		{
			float originRotation = this._transform.localEulerAngles.z;
			this._interps.Add(new FloatInterpolator(0f, 1f, lerp =>
			{
				this._transform.SetLocalAngleZ(originRotation + Mathf.Sin(lerp * wiggleCount * 2 * Mathf.PI) * strength);
			}));

			return this;
		}

		#endregion

		#region Scale

		/// <summary>
		/// Unlike the Pivot and AnchoredPosition methods, this does not check for a RectTransform.
		/// It reads and writes the scale through _transform.
		/// </summary>
		public Tweener ScaleX(float scale, bool bounce = false)
		{
			var vec = this._transform.localScale;
			vec.x = scale;
			return this.Scale(vec, bounce);
		}

		public Tweener ScaleY(float scale, bool bounce = false)
		{
			var vec = this._transform.localScale;
			vec.y = scale;
			return this.Scale(vec, bounce);
		}

		public Tweener Scale(float scale, bool bounce = false)
		{
			return this.Scale(Vector3.one * scale, bounce);
		}

		/// <summary>
		/// With bounce, WaveInterpolator carries the scale past the target by about 24% of the
		/// change before it settles on the target.
		/// </summary>
		public Tweener Scale(Vector3 scale, bool bounce = false)
		{
			if (bounce)
				this._interps.Add(new WaveInterpolator(this._transform.localScale, scale, v => this._transform.localScale = v));
			else
				this._interps.Add(new Vector3Interpolator(this._transform.localScale, scale, v => this._transform.localScale = v));

			return this;
		}

		#endregion

		#endregion

		#region Utils

		private void CheckRectTransform()
		{
			if (this._rect == null)
				throw new Exception("This object must have a RectTransform component.\nA RectTransform is needed for pivot interpolation.");
		}

		#endregion
	}
}
