/*
 * Moves, measures and reshapes UI RectTransforms in world and local space. The rect getters fill
 * one shared static corner buffer and read it right away, so each result must be taken before
 * another call reuses the buffer. Placement flows from DisplayBelow and DisplayOnSide through
 * IsInScreen to KeepInScreen. KeepInScreen narrows to KeepInRect on the screen rect and shifts the
 * element by the clamped difference. SetPivot and SetAnchors change layout values but restore the
 * world position, so the element does not move on screen. Blink adds a temporary overlay child
 * that a tween removes.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace SYDENOR
{
	public static class RectTransformExtensions
	{
		/// <summary>
		/// Four-slot buffer reused by every corner query here. Unity fills it bottom-left,
		/// top-left, top-right, bottom-right, so indexes 0 and 2 are opposite corners.
		/// </summary>
		private static Vector3[] _corners = new Vector3[4];

		public static void SetPivotX(this RectTransform t, float x)
		{
			t.pivot = new Vector2( x, t.pivot.y );
		}
		
		public static void SetPivotY(this RectTransform t, float y)
		{
			t.pivot = new Vector2( t.pivot.x, y );
		}
		
		public static void SetOffsetMaxX(this RectTransform t, float x)
		{
			t.offsetMax = new Vector2( x, t.offsetMax.y );
		}
		
		public static void SetOffsetMaxY(this RectTransform t, float y)
		{
			t.offsetMax = new Vector2( t.offsetMax.x, y );
		}

		public static void SetOffsetToZero(this RectTransform t)
		{
			t.offsetMin = Vector2.zero;
			t.offsetMax = Vector2.zero;
		}

		/// <summary>
		/// Stretches a RectTransform over its whole parent with unit scale, anchors 0 to 1 and zero
		/// offsets; a plain Transform is left untouched.
		/// </summary>
		public static void FitParentRect(this Transform transform)
		{
			if (transform is RectTransform rectTransform)
			{
				rectTransform.localScale = Vector3.one;
				rectTransform.anchorMin = Vector2.zero;
				rectTransform.anchorMax = Vector2.one;
				rectTransform.offsetMin = Vector2.zero;
				rectTransform.offsetMax = Vector2.zero;
			}
		}

		#region GetRect

		/// <summary>
		/// https://forum.unity.com/threads/convert-recttransform-to-rect-in-world-units.1012060/
		/// https://stackoverflow.com/questions/48108965/required-size-of-a-rect-transform-converted-from-worldcorners/
		/// </summary>
		/// <returns>
		/// Rect placed from the pivot position; with screenRelative the size is scaled by the lossy scale.
		/// </returns>
		public static Rect GetRect( this RectTransform rectTransform, bool screenRelative = false )
		{
			// lossyScale is applied only when screenRelative is true; otherwise the size stays in
			// the element's own rect units.
			var width  = rectTransform.rect.width  * ( screenRelative ? rectTransform.lossyScale.x : 1f );
			var height = rectTransform.rect.height * ( screenRelative ? rectTransform.lossyScale.y : 1f );

			// x is shifted left by pivot times width from the pivot position, while y is shifted
			// down by pivot times height, so the rect's y is measured from the bottom edge.
			var x = rectTransform.position.x - rectTransform.pivot.x *  width;
			var y = rectTransform.position.y - rectTransform.pivot.y * height;

			// Example: position (100, 200), pivot (0.5, 0.5) and a 40 by 20 rect give x 80 and y
			// 190, so the rect spans 80..120 and 190..210.
			return new Rect( x, y, width, height );
		}
		
		/// <summary>
		/// Conversion to world rect can have inconsistant results dependant on hierarchy, no easy resolution to this.
		/// https://answers.unity.com/questions/444828/inconsistency-on-transformtransformrect.html
		/// Use world rect as alternative.
		/// </summary>
		public static Rect GetLocalRect( this RectTransform rectTransform )
		{
			rectTransform.GetLocalCorners( _corners );
			// Corners 0 and 2 are the minimum and maximum in local space, because local corners
			// are not rotated.
			return Rect.MinMaxRect( _corners[0].x, _corners[0].y, _corners[2].x, _corners[2].y );
		}

		public static Rect GetWorldRect( this RectTransform rectTransform )
		{
			rectTransform.GetWorldCorners( _corners );
			// Under rotation, corners 0 and 2 are not the extremes; GetBounds covers that case by
			// taking the min and max of all four corners.
			return Rect.MinMaxRect( _corners[0].x, _corners[0].y, _corners[2].x, _corners[2].y );
		}

		/// <summary>
		/// Gets world layout bounds (minimum and maximum world corners)
		/// </summary>
		public static Rect GetBounds( this RectTransform rectTransform )
		{
			GetMinMaxCorners( rectTransform, out var min, out var max );
			return Rect.MinMaxRect( min.x, min.y, max.x, max.y );
		}

		public static Rect GetBoundsWithChildren( this RectTransform rectTransform )
		{
			// min and max are copied out of the shared buffer before the loop, so the recursive
			// calls below can overwrite the buffer without affecting them.
			GetMinMaxCorners( rectTransform, out var min, out var max );

			foreach (RectTransform child in rectTransform)
			{
				// Only activeSelf is checked. An inactive child is skipped together with its whole
				// subtree.
				if (child.gameObject.activeSelf)
				{
					var rect = child.GetBoundsWithChildren();
					min = new Vector2( Mathf.Min( min.x, rect.min.x ), Mathf.Min( min.y, rect.min.y ) );
					max = new Vector2( Mathf.Max( max.x, rect.max.x ), Mathf.Max( max.y, rect.max.y ) );
				}
			}

			return Rect.MinMaxRect( min.x, min.y, max.x, max.y );
		}

		private static void GetMinMaxCorners(RectTransform rectTransform, out Vector2 min, out Vector2 max)
		{
			rectTransform.GetWorldCorners( _corners );
			// Builds an axis-aligned box around the four world corners, so a rotated element gives
			// a box larger than its rect.
			min = new Vector2( Mathf.Min( _corners[0].x, _corners[1].x, _corners[2].x, _corners[3].x ), Mathf.Min( _corners[0].y, _corners[1].y, _corners[2].y, _corners[3].y ) );
			max = new Vector2( Mathf.Max( _corners[0].x, _corners[1].x, _corners[2].x, _corners[3].x ), Mathf.Max( _corners[0].y, _corners[1].y, _corners[2].y, _corners[3].y ) );
		}

		#endregion

		#region RectTransform

		public static bool ContainsWithOffset(this RectTransform rectTransform, RectTransform other)
		{
			// Both elements are compared as world rects through the Rect overload of
			// ContainsWithOffset.
			return rectTransform.GetWorldRect().ContainsWithOffset( other.GetWorldRect() );
		}
		
		#endregion

		#region Effects

		public static Image Blink(this RectTransform rectTransform, Sprite sprite = null)
		{
			return rectTransform.Blink( Color.white, sprite );
		}

		public static Image Blink(this RectTransform rectTransform, Color color, Sprite sprite = null)
		{
			// Builds a full-size overlay child. Its LayoutElement ignores layout, so a parent
			// layout group leaves it alone, and FitParentRect stretches it over the element.
			var blinkGo = new GameObject( "Blink" );
			blinkGo.GetOrAddComponent<RectTransform>();
			blinkGo.AddComponent<LayoutElement>().ignoreLayout = true;
			rectTransform.AddChildNormalized( blinkGo );
			blinkGo.transform.FitParentRect();

			var image = blinkGo.AddComponent<Image>();
			image.color = color;
			if (sprite != null)
			{
				image.sprite = sprite;
			}

			// The overlay takes no raycasts and starts transparent. A 0.25 second Tweener then
			// runs on it with the Loop and Visible settings shown, and its callback destroys the
			// object, so the returned Image only lives until then.
			blinkGo.DeactivateRaycast();
			blinkGo.SetTransparent();
			Tweener.Begin( blinkGo, 0.25f, false )
			       .Loop( false, true )
			       .Visible()
			       .SetCallback( () => { UnityEngine.Object.Destroy( blinkGo ); } );

			return image;
		}

		#endregion

		#region Transform

		public static void KeepInScreen( this RectTransform target, int margin = 0 )
		{
			// Uses the same margin on all four sides; KeepInRect multiplies it by lossyScale.
			target.KeepInScreen( new RectOffset( margin, margin, margin, margin ) );
		}

		/// <summary>
		/// Keeps an UI element inside the screen with a margin per side
		/// </summary>
		public static void KeepInScreen( this RectTransform target, RectOffset limitOffset )
		{
			target.KeepInRect( CanvasCoords.ScreenRect, limitOffset );
		}

		public static void KeepInRect( this RectTransform rectTransform, Rect bounds, int margin = 0 )
		{
			rectTransform.KeepInRect( bounds, new RectOffset( margin, margin, margin, margin ) );
		}

		public static void KeepInRect( this RectTransform rectTransform, Rect bounds, RectOffset limitOffset )
		{
			// Bounds shrink by the margins, multiplied by lossyScale so they are in the same world
			// units as the rect.
			var rect = rectTransform.GetWorldRect();
			bounds.x += limitOffset.left   * rectTransform.lossyScale.x;
			bounds.y += limitOffset.bottom * rectTransform.lossyScale.y;
			bounds.width  -= ( limitOffset.right + limitOffset.left ) * rectTransform.lossyScale.x;
			bounds.height -= ( limitOffset.top + limitOffset.bottom ) * rectTransform.lossyScale.y;

			// When the area is wider than the rect, x is clamped so both edges stay inside: with
			// bounds 0..100, a rect 30 wide at x 90 moves to 70. When the area is narrower, the
			// range is swapped so Mathf.Clamp gets min below max and the rect covers the whole
			// area: a width of 150 gives the range -50..0.
			var x = bounds.width > rect.width
				? Mathf.Clamp( rect.x, bounds.x, bounds.x + bounds.width - rect.width )
				: Mathf.Clamp( rect.x, bounds.x + bounds.width - rect.width, bounds.x );

			var y = bounds.height > rect.height
				? Mathf.Clamp( rect.y, bounds.y, bounds.y + bounds.height - rect.height )
				: Mathf.Clamp( rect.y, bounds.y + bounds.height - rect.height, bounds.y );

			// Moving the world position by the difference between the clamped and current rect
			// origins moves the rect by the same amount, whatever the pivot.
			var offset = new Vector2( x, y ) - rect.position;
			rectTransform.position += (Vector3) offset;
		}

		public static bool IsInScreen( this RectTransform rectTransform )
		{
			// True only when the whole world rect lies inside the screen rect; partial overlap
			// counts as outside.
			return CanvasCoords.ScreenRect.Contains( rectTransform.GetWorldRect() );
		}

		/// <summary>
		/// Y-Axis
		/// </summary>
		public static void DisplayBelow(this RectTransform rectTransform, RectTransform target)
		{
			// Rebuild layouts.
			LayoutRebuilder.ForceRebuildLayoutImmediate( rectTransform );

			var rect   = target.GetWorldRect();
			// A 2 unit vertical gap passed through CanvasCoords.ConvertVector. It is subtracted
			// for the below placement and added for the above fallback.
			var margin = (Vector2) CanvasCoords.ConvertVector( new Vector2( 0f, 2f ) );

			// A top-left pivot at the target's bottom-left corner, minus the gap, hangs the
			// element under the target with left edges aligned.
			rectTransform.pivot    = new Vector2( 0f, 1f );
			rectTransform.position = rect.min - margin;

			// Placed below is not inside the screen
			if (!IsInScreen( rectTransform ))
			{
				rectTransform.pivot    = new Vector2( 0f, 0f );
				// Fallback: a bottom-left pivot at the target's top-left corner, plus the gap,
				// puts the element above the target.
				rectTransform.position = new Vector2( rect.xMin, rect.yMax ) + margin;
			}

			// If it still overlays to the screen make it fit
			rectTransform.KeepInScreen();
		}

		/// <summary>
		/// X-Axis
		/// </summary>
		public static void DisplayOnSide(this RectTransform rectTransform, RectTransform target)
		{
			// Rebuild layouts.
			LayoutRebuilder.ForceRebuildLayoutImmediate( rectTransform );

			var rect   = target.GetWorldRect();
			// Because x is -2, subtracting this margin from rect.max adds a gap on the right, and
			// adding it at the flip moves the element left.
			var margin = (Vector2) CanvasCoords.ConvertVector( new Vector2( -2f, 0f ) );

			// Place on right, align tops
			rectTransform.pivot    = new Vector2( 0f, 1f );
			rectTransform.position = rect.max - margin;

			// Get the right rect to check for excess
			var checkRect = rectTransform;
			// When the element has no CanvasRenderer and has children, its first child is measured
			// instead.
			if (!rectTransform.HasComponent<CanvasRenderer>() && rectTransform.childCount > 0)
			{
				if (rectTransform.GetChild( 0 ) is RectTransform childRect)
				{
					checkRect = childRect;
				}
			}

			// If off screen, move left.
			if (!IsInScreen( checkRect ))
			{
				// Get the layout group, if any
				var layoutGroup = rectTransform.GetComponent<LayoutGroup>();
				if (layoutGroup != null)
				{
					// Right alignment keeps the content against the right edge, which now faces
					// the target.
					layoutGroup.childAlignment = TextAnchor.UpperRight;
				}

				// A top-right pivot at the target's top-left corner, plus the margin, places the
				// element 2 units left of the target with tops aligned.
				rectTransform.pivot    = new Vector2( 1f, 1f );
				rectTransform.position = new Vector2( rect.xMin, rect.yMax ) + margin;
			}

			// If still off screen, keep inside.
			if (!IsInScreen( checkRect ))
			{
				rectTransform.KeepInScreen();
			}
		}

		#endregion

		#region LayoutRect

		public static void SetPivot( this RectTransform rectTransform, Vector2 pivot )
		{
			// Converts the pivot change into a local offset and moves the position by it in world
			// space, so the rect stays put. Example: a 100 by 50 rect going from pivot (0.5, 0.5)
			// to (0, 0) moves its position by (-50, -25), transformed by the RectTransform.
			var deltaPivot = pivot - rectTransform.pivot;
			deltaPivot.Scale( rectTransform.rect.size );
			var newPosition = rectTransform.position + rectTransform.TransformVector( deltaPivot );
			rectTransform.pivot    = pivot;
			rectTransform.position = newPosition;
		}

		public static void SetAnchors(this RectTransform rectTransform, Vector2 min, Vector2 max)
		{
			// The world position is saved and restored because the anchor changes below shift
			// where anchoredPosition places the element.
			var position = rectTransform.position;

			SetAnchorSmart( rectTransform, min.x, 0, false );
			SetAnchorSmart( rectTransform, min.y, 1, false );
			SetAnchorSmart( rectTransform, max.x, 0, true );
			SetAnchorSmart( rectTransform, max.y, 1, true );

			rectTransform.position = position;
		}

		// https://stackoverflow.com/questions/43449181/unity-positioning-ui-with-python-console/43483017#43483017
		private static void SetAnchorSmart(this RectTransform rect, float value, int axis, bool isMax)
		{
			// Needs a parent with a RectTransform. The anchor shift, in parent units, is fed back
			// into sizeDelta so the size on that axis holds.
			var parent = rect.parent.GetComponent<RectTransform>();
			var oldAnchor = isMax ? rect.anchorMax[axis] : rect.anchorMin[axis];
			var anchorDelta = value - oldAnchor;
			var parentDelta = anchorDelta * parent.rect.size[axis];

			Vector2 anchor;
			if (isMax)
			{
				anchor = rect.anchorMax;
				anchor[axis] = value;
				rect.anchorMax = anchor;
			}
			else
			{
				anchor = rect.anchorMin;
				anchor[axis] = value;
				rect.anchorMin = anchor;
			}

			var sizeDelta = rect.sizeDelta;
			// Example: with a parent 200 wide, anchorMin.x going from 0 to 0.25 gives parentDelta
			// 50, and sizeDelta.x grows by 50. anchorMax.x going from 1 to 0.75 gives -50, which
			// is negated to +50.
			sizeDelta[axis] += parentDelta * (isMax ? -1 : 1);
			rect.sizeDelta = sizeDelta;
		}

		#endregion

		#region LayoutElement

		public static void SetCenterByAnchor(this RectTransform rect)
		{
			rect.anchorMin = Vector2.one / 2;
			rect.anchorMax = Vector2.one / 2;
			// The position is taken from the centred anchor, whatever the canvas origin.
			rect.anchoredPosition = Vector2.zero;
		}

		#endregion
	}
}
