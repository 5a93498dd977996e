/*
 * Helpers for Unity components: copying one component's state onto another of the exact same type
 * through reflection, finding a component up the transform chain or on a named child, and removing
 * a component of a given type from the same GameObject. Destroy removes it after the current
 * frame's update, while DestroyImmediate removes it at once.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
    public static class ComponentExtensions
    {
        public static T GetCopyOf<T>(this Component comp, T other) where T : Component
        {
            Type type = comp.GetType();
            // Runtime types must match exactly, so an instance of a derived type yields default
            // and comp is left unchanged.
            if (type != other.GetType())
            {
                return default(T);
            }

            foreach (System.Reflection.FieldInfo info in type.GetFields(
                System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance))
            {
                info.SetValue(comp, info.GetValue(other));
            }

            foreach (System.Reflection.PropertyInfo info in type.GetProperties(
                System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance))
            {
                // GetSetMethod() without arguments returns only a public setter, so properties
                // with private or missing setters are skipped.
                if (info.GetSetMethod() != null)
                {
                    info.SetValue(comp, info.GetValue(other, null), null);
                }
            }

            return comp as T;
        }

        public static T ForceGetComponentInParent<T>(this Component comp) where T : Component
        {
            Transform parent = comp.transform;

            T result = null;
            // Starts at comp's own transform, so a T on the same object is found first; the loop
            // ends at the first hit or past the root, and then yields null.
            for(; result == null && parent != null; parent = parent.parent)
            {
                result = parent.GetComponent<T>();
            }
            return result;
        }
        
        public static T GetComponentInChildren<T>(this Component comp, string name)
        {
            Transform objTransform = comp.transform.FindChildInHierarchy(name);

            if (objTransform == null)
            {
                return default(T);
            }

            return objTransform.GetComponent<T>();
        }

        public static void DestroyComponent<T>(this Component comp) where T : Component
        {
            T component = comp.GetComponent<T>();
            if (component != null)
            {
                GameObject.Destroy(component);
            }
        }

        public static void DestroyComponentImmediate<T>(this Component comp) where T : Component
        {
            T component = comp.GetComponent<T>();
            if (component != null)
            {
                GameObject.DestroyImmediate(component);
            }
        }
    }
}
