/*
 * Extension methods on GameObject for adding children, finding or adding components, switching
 * activation, reloading shaders, setting layers down the hierarchy, and driving UI state. Most UI
 * setters go through GetOrAddComponent, so the first call adds a CanvasGroup, Canvas or
 * LayoutElement and later calls reuse it. SetOpacity, SetVisible, SetInteractable and
 * SetBlocksRaycasts therefore share one CanvasGroup per object. GetOpacity reads that group
 * without adding one. Blink and DoPopAnim pass the work on to RectTransform and Tweener helpers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR
{
	public static class GameObjectExtensions
	{
		// Child
		public static GameObject CreateChildNormalized(this GameObject parent, string name)
		{
			var child = new GameObject(name);
			// A new GameObject starts at the scene root, so it is handed to the parent's transform
			// before being returned.
			parent.transform.AddChildNormalized(child);
			return child;
		}

		// AddComponent
		public static bool TryGetComponent<T>(this GameObject go, out T component) where T : Component
		{
			// Returns false when the object has no T; the comparison uses Unity's null check.
			component = go.GetComponent<T>();
			return component != null;
		}
		public static T GetOrAddComponent<T>(this GameObject go) where T : Component
		{
			// An existing T is returned unchanged and never replaced.
			if (go.GetComponent<T>() == null)
				return go.AddComponent<T>();
			return go.GetComponent<T>();
		}

		public static T GetOrAddComponent<T>(this GameObject go, T source) where T : Component
		{
			// Only a freshly added component gets source's values through GetCopyOf; an existing T
			// is returned as it is, and source is ignored.
			if (go.GetComponent<T>() == null)
				return go.AddComponent<T>().GetCopyOf(source);
			return go.GetComponent<T>();
		}

		public static bool HasComponent<T>(this GameObject go) where T : Component
		{
			return go.GetComponent<T>() != null;
		}

		/// <summary>
		/// Deactivates and activates the game object.
		/// This is useful to refresh the UI.
		/// </summary>
		public static void Reactivate(this GameObject gameObject)
		{
			// OnDisable and OnEnable run even if the object was already active, and an inactive
			// object ends up active.
			gameObject.SetActive(false);
			gameObject.SetActive(true);
		}

		public static void RefreshState(this GameObject gameObject)
		{
			// activeSelf is flipped twice, so the object keeps its original state, active or
			// inactive, after briefly passing through the opposite one.
			gameObject.SetActive(!gameObject.activeSelf);
			gameObject.SetActive(!gameObject.activeSelf);
		}

		/// <summary>
		/// Toggles object between active/inactive state.
		/// </summary>
		public static void ToggleActivationState(this GameObject gameObject)
		{
			gameObject.SetActive(!gameObject.activeSelf);
		}

		public static void ResetAllShaders(this GameObject gameObject)
		{
			// GetComponentsInChildren without the includeInactive flag skips renderers on inactive
			// objects.
			foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>())
			{
				foreach (Material material in renderer.sharedMaterials)
					material.ResetShader();
				// Reading renderer.materials creates per-renderer material instances when needed,
				// so this pass also covers instances beyond the shared materials.
				foreach (Material material in renderer.materials)
					material.ResetShader();
				renderer.UpdateGIMaterials();
			}
		}

		public static void SetLayerRecursively(this GameObject gameObject, int layer)
		{
			gameObject.layer = layer;
			// Iterating a Transform yields its direct children, and the recursion reaches every
			// descendant whether or not it is active.
			foreach (Transform t in gameObject.transform)
				t.gameObject.SetLayerRecursively(layer);
		}

		public static T AddComponent<T>(this GameObject go, T toAdd) where T : Component
		{
			// Unlike GetOrAddComponent, this always adds a new T, even if one exists, and then
			// copies toAdd's values into it through GetCopyOf.
			return go.AddComponent<T>().GetCopyOf(toAdd);
		}

		public static CanvasGroup SetOpaque(this GameObject go)
		{
			return go.SetOpacity(1.0f);
		}

		public static CanvasGroup SetTransparent(this GameObject go)
		{
			return go.SetOpacity(0.0f);
		}

		/// <summary>
		/// The default opacity of 0 means a call with no argument makes the object fully
		/// transparent.
		/// </summary>
		public static CanvasGroup SetOpacity(this GameObject go, float opacity = 0.0f)
		{
			CanvasGroup canvasGroup = go.GetOrAddComponent<CanvasGroup>();
			canvasGroup.alpha = opacity;
			return canvasGroup;
		}

		public static float GetOpacity(this GameObject go)
		{
			// An object without a CanvasGroup counts as fully opaque, and none is added here.
			if (!go.TryGetComponent<CanvasGroup>(out CanvasGroup cg))
				return 1;
			return cg.alpha;
		}

		/// <summary>
		/// Add a canvas group component if the gameobject doesn't have one and set blocksRaycasts property to True.
		/// </summary>
		public static CanvasGroup ActivateRaycast(this GameObject go)
		{
			return go.SetBlocksRaycasts(true);
		}

		/// <summary>
		/// Add a canvas group component if the gameobject doesn't have one and set blocksRaycasts property to False.
		/// </summary>
		public static CanvasGroup DeactivateRaycast(this GameObject go)
		{
			return go.SetBlocksRaycasts(false);
		}

		/// <summary>
		/// Add a canvas group component if the gameobject doesn't have one and set blocksRaycasts property.
		/// </summary>
		public static CanvasGroup SetBlocksRaycasts(this GameObject go, bool blocksRaycasts)
		{
			CanvasGroup canvasGroup = go.GetOrAddComponent<CanvasGroup>();
			go.GetOrAddComponent<CanvasRenderer>();
			canvasGroup.blocksRaycasts = blocksRaycasts;
			return canvasGroup;
		}

		public static CanvasGroup SetVisible(this GameObject go, bool visible, float hiddenAlpha = 0.0f)
		{
			CanvasGroup canvasGroup = go.GetOrAddComponent<CanvasGroup>();
			// Example: SetVisible(false, 0.3f) sets alpha to 0.3 and turns blocksRaycasts off, so
			// the object stays faint while clicks pass through it.
			canvasGroup.alpha = visible ? 1 : hiddenAlpha;
			canvasGroup.blocksRaycasts = visible;
			return canvasGroup;
		}

		public static CanvasGroup SetVisibleInLayout(this GameObject go, bool visible, float hiddenAlpha = 0.0f)
		{
			var layout = go.GetOrAddComponent<LayoutElement>();
			// With ignoreLayout set to true, the parent layout leaves a hidden element out of its
			// calculation. The CanvasGroup step then sets its alpha and raycasts.
			layout.ignoreLayout = !visible;
			return go.SetVisible(visible, hiddenAlpha);
		}

		public static CanvasGroup SetInteractable(this GameObject go, bool interactable)
		{
			CanvasGroup canvasGroup = go.GetOrAddComponent<CanvasGroup>();
			canvasGroup.interactable = interactable;
			return canvasGroup;
		}

		public static Image Blink(this GameObject go, Sprite sprite = null)
		{
			return go.Blink(new Color(1, 1, 1), sprite);
		}

		public static Image Blink(this GameObject go, Color color, Sprite sprite = null)
		{
			// This needs a RectTransform; on a plain Transform the as-cast yields null.
			return (go.transform as RectTransform).Blink(color, sprite);
		}

		public static void ExecuteOnDestroy(this GameObject go, Action action)
		{
			// Each call adds another handler, and the sender argument is ignored.
			go.GetOrAddComponent<UnityEventsObserver>().OnDestroyEvent += (GameObject sender) =>
			{
				action();
			};
		}

		public static void DestroyComponent<T>(this GameObject go) where T : Component
		{
			// Does nothing when no T is present; Unity defers Destroy until the end of the current
			// frame.
			if (go.TryGetComponent(out T t))
				GameObject.Destroy(t);
		}

		public static void DestroyComponentImmediate<T>(this GameObject go) where T : Component
		{
			// Does nothing when no T is present; DestroyImmediate removes the component at once.
			if (go.TryGetComponent(out T t))
				GameObject.DestroyImmediate(t);
		}

		public static Tweener DoPopAnim(this GameObject gameObject, float duration, float startScale, float startOpacity = 1.0f, float endOpacity = 1.0f)
		{
			// The start scale and opacity are applied immediately; the tween is then given scale 1
			// and endOpacity as its end values.
			gameObject.transform.SetLocalScale(startScale);
			gameObject.SetOpacity(startOpacity);

			return Tweener.Begin(gameObject, duration)
				.Scale(1)
				.Opacity(endOpacity);
		}

		public static void SetCanvasSorting(this GameObject gameObject, int sortingOrder)
		{
			Canvas canvas = gameObject.GetOrAddComponent<Canvas>();
			// overrideSorting makes this Canvas use its own sortingOrder instead of its parent's.
			// The GraphicRaycaster lets its UI still receive pointer events.
			canvas.overrideSorting = true;
			canvas.sortingOrder = sortingOrder;
			gameObject.GetOrAddComponent<GraphicRaycaster>();
		}

		public static void RemoveCanvasSorting(this GameObject gameObject)
		{
			// The GraphicRaycaster requires a Canvas, so it must be removed before the Canvas can
			// be destroyed.
			gameObject.DestroyComponentImmediate<GraphicRaycaster>();
			gameObject.DestroyComponentImmediate<Canvas>();
		}

		public static bool HasAnyActiveChild(this GameObject gameObject)
		{
			// Checks direct children only, by their own activeSelf flag, so a child counts even
			// when this object is inactive.
			foreach (Transform child in gameObject.transform)
				if (child.gameObject.activeSelf)
					return true;
			return false;
		}

		public static GameObject GetParentGameObject(this GameObject gameObject)
		{
			// On a root object transform.parent is null, so this throws.
			return gameObject.transform.parent.gameObject;
		}
	}
}
