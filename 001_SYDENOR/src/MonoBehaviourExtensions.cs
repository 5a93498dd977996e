/*
 * MonoBehaviour extensions for coroutine handles, destroying objects, component lookup,
 * re-enabling and UI layout. Most of them forward to the GameObject helpers or to Unity calls on
 * the behaviour's object. Coroutine handles are passed by ref, so the caller's field is cleared or
 * replaced in place.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace SYDENOR
{
	public  static class MonoBehaviourExtensions
	{
		public static void StopCoroutineIfNotNull(this MonoBehaviour behaviour, ref Coroutine coroutine)
		{
			if (behaviour != null && coroutine != null) behaviour.StopCoroutine(coroutine);
			// The handle is cleared even when the behaviour is null or destroyed, so later checks
			// see no coroutine.
			coroutine = null;
		}

		public static void StopAndStartCoroutine(this MonoBehaviour behaviour, ref Coroutine coroutineRef, IEnumerator coroutine)
		{
			behaviour.StopCoroutineIfNotNull(ref coroutineRef);
			// Stopping first means coroutineRef tracks at most one coroutine, which then runs on
			// this behaviour.
			coroutineRef = behaviour.StartCoroutine(coroutine);
		}

		public static void DestroyGameObjectIfNotNull(this MonoBehaviour me, GameObject gameObject)
		{
			if (gameObject != null)
				GameObject.Destroy(gameObject);
		}

		public static void DestroyGameObjectIfNotNull(this MonoBehaviour me, Component behaviour)
		{
			if (behaviour != null)
				GameObject.Destroy(behaviour.gameObject);
		}

		public static void DestroyGameObject(this MonoBehaviour me)
		{
			// Unity's null check also matches a destroyed behaviour, so a repeated call does
			// nothing.
			if (me != null)
				GameObject.Destroy(me.gameObject);
		}

		public static bool TryGetComponent<T>(this MonoBehaviour me, out T component) where T : Component
		{
			component = me.GetComponent<T>();
			return component != null;
		}

		public static T GetOrAddComponent<T>(this MonoBehaviour me) where T : Component
		{
			return me.gameObject.GetOrAddComponent<T>();
		}

		public static void Reactivate(this MonoBehaviour me)
		{
			// Toggling enabled runs OnDisable and OnEnable without changing the GameObject's
			// active state.
			me.enabled = false;
			me.enabled = true;
		}

		public static void ForceDestroyAllBinds(this MonoBehaviour behaviour)
		{
			foreach (var b in behaviour.GetComponents<BoundBehaviour>())
				b.DestroyAllBinds();
		}

		public static void ForceDestroyAllBindsInChildren(this MonoBehaviour behaviour)
		{
			// With includeInactive set to true, this also reaches BoundBehaviours on inactive
			// children, whereas ForceDestroyAllBinds looks only at this object.
			foreach (var b in behaviour.GetComponentsInChildren<BoundBehaviour>(true))
				b.DestroyAllBinds();
		}

		public static void ForceRebuildLayout(this MonoBehaviour behaviour)
		{
			// Rebuilds the layout immediately instead of waiting for the next canvas update; it
			// needs a RectTransform on this object.
			LayoutRebuilder.ForceRebuildLayoutImmediate(behaviour.GetComponent<RectTransform>());
		}

		public static void ExecuteOnDestroy(this MonoBehaviour behaviour, Action action)
		{
			behaviour.gameObject.ExecuteOnDestroy(action);
		}

		public static void SetActive(this MonoBehaviour behaviour, bool value)
		{
			// A null or destroyed behaviour is ignored instead of causing an exception.
			if (behaviour == null) return;
			behaviour.gameObject.SetActive(value);
		}

		public static void DisableAllChildren<T>(this MonoBehaviour behaviour) where T : MonoBehaviour
		{
			// Includes the behaviour's own object but skips inactive children.
			foreach (var component in behaviour.GetComponentsInChildren<T>())
			{
				component.enabled = false;
			}
		}

		public static GameObject GetParentGameObject(this MonoBehaviour behaviour)
		{
			// On a root object transform.parent is null, so this throws.
			return behaviour.transform.parent.gameObject;
		}
	}
}
