// Stand-in for the Unity engine: finds and calls the engine messages of the scripts by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The message methods (Awake, Update...) of each script type, found by name whatever their access,
    /// in the type or its bases.
    /// </summary>
    internal static class MessageTable
    {
        internal enum Kind
        {
            Awake,
            OnEnable,
            Start,
            FixedUpdate,
            Update,
            LateUpdate,
            OnDisable,
            OnDestroy,
            OnApplicationQuit
        }

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, MethodInfo[]> _methods = new Dictionary<Type, MethodInfo[]>();

        private static MethodInfo[] MethodsOf(Type type)
        {
            if (_methods.TryGetValue(type, out var methods))
            {
                return methods;
            }
            var names = Enum.GetNames(typeof(Kind));
            methods = new MethodInfo[names.Length];
            for (var i = 0; i < names.Length; i++)
            {
                methods[i] = FindMethod(type, names[i], 0);
            }
            _methods[type] = methods;
            return methods;
        }

        private static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            for (var current = type; current != null && current != typeof(MonoBehaviour); current = current.BaseType)
            {
                foreach (var method in current.GetMethods(Flags))
                {
                    if (method.Name == name && method.GetParameters().Length == parameterCount && !method.IsGenericMethodDefinition)
                    {
                        return method;
                    }
                }
            }
            return null;
        }

        internal static bool Has(MonoBehaviour behaviour, Kind kind) => MethodsOf(behaviour.GetType())[(int)kind] != null;

        /// <summary>
        /// Calls the message if the script has it; an exception is logged, as the engine does, and the frame goes on.
        /// </summary>
        internal static object Send(MonoBehaviour behaviour, Kind kind)
        {
            var method = MethodsOf(behaviour.GetType())[(int)kind];
            return method == null ? null : Call(behaviour, method, null);
        }

        /// <summary>
        /// Calls the named method with no argument, or with the value when it takes one.
        /// </summary>
        internal static object CallByName(MonoBehaviour behaviour, string methodName, object value)
        {
            var method = (value != null ? FindMethod(behaviour.GetType(), methodName, 1) : null)
                ?? FindMethod(behaviour.GetType(), methodName, 0)
                ?? FindMethod(behaviour.GetType(), methodName, 1);
            if (method == null)
            {
                return null;
            }
            return Call(behaviour, method, method.GetParameters().Length == 1 ? new[] { value } : null);
        }

        /// <summary>
        /// How many messages are running now (a message may send others).
        /// </summary>
        internal static int Depth { get; private set; }

        private static object Call(MonoBehaviour behaviour, MethodInfo method, object[] arguments)
        {
            Depth++;
            try
            {
                return method.Invoke(behaviour, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Depth--;
            }
            return null;
        }
    }
}
