/*
 * Sets single components of Transform position, rotation and scale, and handles hierarchy:
 * parenting with reset values, finding children by name, listing the parent chain, copying values
 * and destroying children. The Rect helpers cast to RectTransform and call the RectTransform
 * extensions, so they require a RectTransform. Fit combines AddChildNormalized with FitParentRect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public static class TransformExtensions
	{
		#region Setter

		public static void SetLocalX(this Transform t, float x)
		{
			// Each setter rebuilds the vector with one component replaced, because Transform
			// returns a struct copy that cannot be edited in place.
			t.localPosition = new Vector3( x, t.localPosition.y, t.localPosition.z );
		}

		public static void SetLocalY(this Transform t, float y)
		{
			t.localPosition = new Vector3( t.localPosition.x, y, t.localPosition.z );
		}

		public static void SetLocalZ(this Transform t, float z)
		{
			t.localPosition = new Vector3( t.localPosition.x, t.localPosition.y, z );
		}

		public static void SetWorldX(this Transform t, float x)
		{
			t.position = new Vector3( x, t.position.y, t.position.z );
		}

		public static void SetWorldY(this Transform t, float y)
		{
			t.position = new Vector3( t.position.x, y, t.position.z );
		}

		public static void SetWorldZ(this Transform t, float z)
		{
			t.position = new Vector3( t.position.x, t.position.y, z );
		}

		public static void SetLocalScale(this Transform t, float scale)
		{
			t.localScale = new Vector3( scale, scale, scale );
		}

		public static void SetLocalScaleX(this Transform t, float x)
		{
			t.localScale = new Vector3( x, t.localScale.y, t.localScale.z );
		}

		public static void SetLocalScaleY(this Transform t, float y)
		{
			t.localScale = new Vector3( t.localScale.x, y, t.localScale.z );
		}

		public static void SetLocalScaleZ(this Transform t, float z)
		{
			t.localScale = new Vector3( t.localScale.x, t.localScale.y, z );
		}

		public static void SetLocalAngleX(this Transform t, float x)
		{
			// localEulerAngles reads back normalized to 0..360, so the kept components may differ
			// from the values set earlier: -10 reads back as 350.
			t.localEulerAngles = new Vector3( x, t.localEulerAngles.y, t.localEulerAngles.z );
		}

		public static void SetLocalAngleY(this Transform t, float y)
		{
			t.localEulerAngles = new Vector3( t.localEulerAngles.x, y, t.localEulerAngles.z );
		}

		public static void SetLocalAngleZ(this Transform t, float z)
		{
			t.localEulerAngles = new Vector3( t.localEulerAngles.x, t.localEulerAngles.y, z );
		}

		public static void SetWorldAngleX(this Transform t, float x)
		{
			t.eulerAngles = new Vector3( x, t.eulerAngles.y, t.eulerAngles.z );
		}

		public static void SetWorldAngleY(this Transform t, float y)
		{
			t.eulerAngles = new Vector3( t.eulerAngles.x, y, t.eulerAngles.z );
		}

		public static void SetWorldAngleZ(this Transform t, float z)
		{
			t.eulerAngles = new Vector3( t.eulerAngles.x, t.eulerAngles.y, z );
		}
		#endregion

		#region Hierarchy
		
		/// <summary>
		/// Gets a direct child of the transform with the specified name.
		/// </summary>
		public static Transform GetChild(this Transform t, string name)
		{
			// Searches direct children only and returns the first exact name match, or null when
			// none matches.
			foreach (Transform child in t)
			{
				if (child.name == name)
				{
					return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Parent will fill out entire Child via transform.localScale reset and relevant rect anchors on parent and child set to 0 to 1.
		/// Children also reset.
		/// </summary>
		public static void Fit(this Transform parent, GameObject child)
		{
			parent.Fit( child.transform );
		}

		/// <summary>
		/// Parent will fill out entire Child via transform.localScale reset and relevant rect anchors on parent and child set to 0 to 1.
		/// Children also reset.
		/// </summary>
		public static void Fit(this Transform parent, Transform child)
		{
			// Every child gets unit scale and zero local position; only a RectTransform child also
			// gets its anchors and offsets stretched.
			parent.AddChildNormalized( child );
			child.FitParentRect();
		}

		public static void AddChildNormalized(this Transform parent, Transform child, bool setPositionAtOrigin = true)
		{
			// SetParent keeps the world position by default, so scale and position are reset
			// afterwards in local space. With setPositionAtOrigin false, the kept world position
			// stays.
			child.SetParent( parent );
			child.localScale = Vector3.one;
			if (setPositionAtOrigin)
			{
				child.localPosition = Vector3.zero;
			}
		}

		public static void AddChildNormalized(this Transform parent, Component child, bool setPositionAtOrigin = true)
		{
			parent.AddChildNormalized( child.transform, setPositionAtOrigin );
		}

		public static void AddChildNormalized(this Transform parent, GameObject child, bool setPositionAtOrigin = true)
		{
			parent.AddChildNormalized( child.transform, setPositionAtOrigin );
		}

		public static void AddChildReset(this Transform parent, Transform child)
		{
			// Works like AddChildNormalized but also clears local rotation and always resets
			// position.
			child.SetParent( parent );
			child.localPosition    = Vector3.zero;
			child.localEulerAngles = Vector3.zero;
			child.localScale       = Vector3.one;
		}

		/// <summary>
		/// Finds a child in the hierarchy by name, and if not found, also searches
		/// immediate children depth first.
		/// </summary>
		public static Transform FindChildInHierarchy(this Transform me, string name)
		{
			// Each level checks all direct children before descending, so a direct child wins over
			// a deeper match; descent goes into the children in order.
			foreach (Transform t in me)
			{
				if (t.name == name)
				{
					return t;
				}
			}

			foreach (Transform child in me)
			{
				var result = FindChildInHierarchy( child, name );
				if (result != null)
				{
					return result;
				}
			}

			// Not found
			return null;
		}

		public static string GetHierarchyNames(this Transform transform)
		{
			var names = new List<string>();
			// Walks up to the root and then reverses the list, so the root name comes first; the
			// names are passed to ToStringList with " > " and wrapped in brackets.
			while (transform != null)
			{
				names.Add( transform.name );
				transform = transform.parent;
			}

			names.Reverse();
			return $"[{names.ToStringList( " > " )}]";
		}
		
		public static void CopyValues(this Transform transform, Transform source)
		{
			transform.localPosition    = source.localPosition;
			transform.localEulerAngles = source.localEulerAngles;
			transform.localScale       = source.localScale;
			// Pivot and sizeDelta are copied only when both transforms are RectTransforms; anchors
			// are not copied.
			if (transform is RectTransform rectTransform && source is RectTransform sourceRectTransform)
			{
				rectTransform.pivot     = sourceRectTransform.pivot;
				rectTransform.sizeDelta = sourceRectTransform.sizeDelta;
			}
		}

		/// <summary>
		/// Destroys all children; when alsoRemoveChildren is set they are detached first so the hierarchy is empty right away.
		/// </summary>
		public static void DestroyAllChildren(this Transform transform, bool alsoRemoveChildren = false)
		{
			// Children are gathered first because detaching them while iterating would change the
			// child list being walked.
			var children = new List<Transform>();
			foreach (Transform child in transform)
			{
				children.Add( child );
			}

			if (alsoRemoveChildren)
			{
				foreach (var child in children)
				{
					// Destroy only takes effect at the end of the frame, so detaching first leaves
					// childCount at 0 right away.
					child.SetParent( null );
					Object.Destroy( child.gameObject );
				}
			}
			else
			{
				foreach (var child in children)
				{
					Object.Destroy( child.gameObject );
				}
			}
		}
		#endregion

		#region Rect
		
		/// <summary>
		/// Conversion to world rect can have inconsistant results dependant on hierarchy, no easy resolution to this.
		/// https://answers.unity.com/questions/444828/inconsistency-on-transformtransformrect.html
		/// Use world rect as alternative.
		/// </summary>
		public static Rect GetLocalRect(this Transform rectTransform)
		{
			// The cast throws InvalidCastException for a Transform that is not a RectTransform;
			// the same holds for GetWorldRect and ForceRebuildLayout.
			return ( (RectTransform) rectTransform ).GetLocalRect();
		}

		public static Rect GetWorldRect(this Transform rectTransform)
		{
			return ( (RectTransform) rectTransform ).GetWorldRect();
		}

		public static bool IsPointerInside(this Transform transform)
		{
			// True when CanvasCoords.ControlPos lies inside the world rect.
			return transform.GetWorldRect().Contains( CanvasCoords.ControlPos );
		}

		#endregion

		#region Extensions

		public static void ForceRebuildLayout(this Transform rectTransform)
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate( (RectTransform) rectTransform );
		}

		public static bool HasComponent<T>(this Transform transform) where T : Component
		{
			return transform.GetComponent<T>() != null;
		}

		public static int ActiveChildCount(this Transform transform)
		{
			var count = 0;
			foreach (Transform transchild in transform)
			{
				// Uses activeSelf, so children that are switched on themselves are counted even
				// when this object is inactive.
				if (transchild.gameObject.activeSelf) count++;
			}

			return count;
		}

		#endregion
	}
}
