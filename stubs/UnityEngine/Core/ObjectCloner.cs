// Stand-in for the Unity engine: the copy of an object hierarchy made by Instantiate, and the defaults of serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject with its children and components. Script fields are copied as the engine
    /// serializes them (public or [SerializeField] fields of serializable types; lists, arrays and
    /// [Serializable] classes copied, references to objects inside the copied hierarchy pointed at
    /// their copies); the other fields keep the values the constructor gives. Engine components copy
    /// every field that way. Event listeners added at run time are not copied.
    /// </summary>
    internal static class ObjectCloner
    {
        private const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Nested [Serializable] classes are copied only to this depth, while Unity's serializer
        /// goes down to a depth of 10; below it the copy shares the original's instance.
        /// </summary>
        private const int MaxDepth = 7;

        internal static Object CloneHierarchy(Object original)
        {
            var sourceRoot = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copies = new List<GameObject>();
            var copyRoot = CreateCopies(sourceRoot, null, map, copies);
            copyRoot.name = sourceRoot.name + "(Clone)";

            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is Component source && !(source is Transform))
                {
                    CopyFields(source, (Component)pair.Value, map);
                }
            }

            foreach (var copy in copies)
            {
                copy._suspended = false;
            }
            FrameLoop.RefreshActivation(copyRoot);
            return map[original];
        }

        private static GameObject CreateCopies(GameObject source, Transform parent, Dictionary<Object, Object> map, List<GameObject> copies)
        {
            var copy = new GameObject(source.name, false);
            copy._suspended = true;
            copies.Add(copy);
            copy.ActiveSelfField = source.activeSelf;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;

            var sourceTransform = (RectTransform)source.transform;
            var copyTransform = (RectTransform)copy.transform;
            CopyAllFields(typeof(RectTransform), sourceTransform, copyTransform, map, 0);
            copyTransform._localPosition = sourceTransform._localPosition;
            copyTransform._localRotation = sourceTransform._localRotation;
            copyTransform._localScale = sourceTransform._localScale;
            map[sourceTransform] = copyTransform;
            if (parent != null)
            {
                copyTransform._parent = parent;
                parent._children.Add(copyTransform);
            }

            foreach (var component in source._components)
            {
                if (component is Transform || component._destroyed)
                {
                    continue;
                }
                var componentCopy = Component.Create(component.GetType(), copy);
                copy._components.Add(componentCopy);
                map[component] = componentCopy;
            }

            foreach (var child in sourceTransform._children)
            {
                if (!child.gameObject._destroyed)
                {
                    CreateCopies(child.gameObject, copyTransform, map, copies);
                }
            }
            return copy;
        }

        private static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            if (source is Behaviour sourceBehaviour)
            {
                ((Behaviour)copy).enabled = sourceBehaviour.enabled;
            }
            var engineAssembly = typeof(Object).Assembly;
            for (var type = source.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                if (type.Assembly == engineAssembly)
                {
                    CopyAllFields(type, source, copy, map, 0);
                }
                else
                {
                    CopySerializedFields(type, source, copy, map, 0);
                }
            }
        }

        /// <summary>
        /// Copies the fields the engine type declares, but the run-time state its constructor made
        /// (readonly fields, events, other collections than lists and arrays).
        /// </summary>
        private static void CopyAllFields(Type type, object source, object copy, Dictionary<Object, Object> map, int depth)
        {
            foreach (var field in type.GetFields(DeclaredFields))
            {
                if (field.IsLiteral || field.IsStatic || field.IsInitOnly || IsRunTimeState(field.FieldType))
                {
                    continue;
                }
                field.SetValue(copy, CopyValue(field.GetValue(source), map, depth, false));
            }
        }

        private static bool IsRunTimeState(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type) || typeof(UnityEventBase).IsAssignableFrom(type))
            {
                return true;
            }
            if (type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                return false;
            }
            return typeof(IEnumerable).IsAssignableFrom(type);
        }

        /// <summary>
        /// Copies the serialized fields the script type declares; an event keeps the one the
        /// constructor made, as listeners added at run time are not serialized.
        /// </summary>
        private static void CopySerializedFields(Type type, object source, object copy, Dictionary<Object, Object> map, int depth)
        {
            foreach (var field in type.GetFields(DeclaredFields))
            {
                if (!SerializedFields.IsSerialized(field))
                {
                    continue;
                }
                if (typeof(UnityEventBase).IsAssignableFrom(field.FieldType))
                {
                    var sourceEvent = field.GetValue(source);
                    if (field.GetValue(copy) == null && sourceEvent != null)
                    {
                        // Only an empty event is created, so listeners set in the Inspector are
                        // lost here; Unity serializes them and copies them with the object.
                        field.SetValue(copy, Activator.CreateInstance(sourceEvent.GetType(), true));
                    }
                    continue;
                }
                field.SetValue(copy, CopyValue(field.GetValue(source), map, depth, true));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth, bool serialized)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case string _:
                    return value;
                case Array array when array.Rank == 1:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                    {
                        copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1, serialized), i);
                    }
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsValueType)
            {
                return value;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    copy.Add(CopyValue(item, map, depth + 1, serialized));
                }
                return copy;
            }
            if (serialized && depth < MaxDepth && SerializedFields.IsSerializableClass(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = Activator.CreateInstance(type);
                for (var current = type; current != null && current != typeof(object); current = current.BaseType)
                {
                    CopySerializedFields(current, value, copy, map, depth + 1);
                }
                return copy;
            }
            return value;
        }
    }

    /// <summary>
    /// Which fields the engine serializes, and the values it gives them when a script is created
    /// (strings "", arrays and lists empty, [Serializable] classes created).
    /// </summary>
    internal static class SerializedFields
    {
        private const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsLiteral || field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            return IsSerializableType(field.FieldType);
        }

        private static bool IsSerializableType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializableElement(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(type.GetGenericArguments()[0]);
            }
            return IsSerializableElement(type);
        }

        private static bool IsSerializableElement(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsValueType)
            {
                return type.IsDefined(typeof(SerializableAttribute), false);
            }
            return IsSerializableClass(type);
        }

        internal static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type)
                && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>));
        }

        /// <summary>
        /// Gives the unset serialized fields of a new script the engine's defaults.
        /// </summary>
        internal static void FillDefaults(object target)
        {
            var engineAssembly = typeof(Object).Assembly;
            for (var type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (type.Assembly == engineAssembly && (type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component) || type == typeof(Object)))
                {
                    break;
                }
                FillDeclared(type, target, 0);
            }
        }

        private static void FillDeclared(Type type, object target, int depth)
        {
            foreach (var field in type.GetFields(DeclaredFields))
            {
                if (!IsSerialized(field) || field.GetValue(target) != null)
                {
                    continue;
                }
                var value = DefaultOf(field.FieldType, depth);
                if (value != null)
                {
                    field.SetValue(target, value);
                }
            }
        }

        private static object DefaultOf(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            // Defaults stop at the same depth of 7, below Unity's limit of 10; deeper fields are
            // left null.
            if (depth < 7 && IsSerializableClass(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var value = Activator.CreateInstance(type);
                for (var current = type; current != null && current != typeof(object); current = current.BaseType)
                {
                    FillDeclared(current, value, depth + 1);
                }
                return value;
            }
            return null;
        }
    }
}
