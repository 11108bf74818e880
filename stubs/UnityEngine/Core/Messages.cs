// Stand-in for the Unity engine: finds script methods by name, as the engine does for its
// messages (Awake, Update...), SendMessage, Invoke and StartCoroutine(string). Private,
// protected and inherited methods count; lookups are cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        // Every instance method with that name, the most derived declarations first.
        internal static MethodInfo[] Find(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!s_Cache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo[]>();
                s_Cache[type] = byName;
            }
            MethodInfo[] methods;
            if (!byName.TryGetValue(name, out methods))
            {
                List<MethodInfo> found = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition && !found.Exists(f => f.GetBaseDefinition() == m.GetBaseDefinition()))
                        {
                            found.Add(m);
                        }
                    }
                }
                methods = found.ToArray();
                byName[name] = methods;
            }
            return methods;
        }

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Parameterless = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // The parameterless method with that name, or null.
        internal static MethodInfo FindParameterless(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!s_Parameterless.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                s_Parameterless[type] = byName;
            }
            MethodInfo method;
            if (!byName.TryGetValue(name, out method))
            {
                method = Array.Find(Find(type, name), m => m.GetParameters().Length == 0);
                byName[name] = method;
            }
            return method;
        }

        // Calls a method, logging what it throws as the engine does; an IEnumerator result runs
        // as a coroutine of the behaviour.
        internal static void Call(MonoBehaviour target, MethodInfo method, object[] args)
        {
            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return;
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            if (routine != null)
            {
                World.StartCoroutine(target, routine, null);
            }
        }

        // Calls a parameterless message (Awake, Update...) if the behaviour's type has it.
        internal static void Send(MonoBehaviour target, string name)
        {
            MethodInfo method = FindParameterless(target.GetType(), name);
            if (method != null)
            {
                Call(target, method, null);
            }
        }

        // SendMessage on one behaviour: true if it has a method of that name.
        internal static bool SendTo(MonoBehaviour target, string name, object value, bool hasValue)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            if (methods.Length == 0)
            {
                return false;
            }
            MethodInfo noArgs = null;
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] parameters = m.GetParameters();
                if (hasValue && parameters.Length == 1 && Accepts(parameters[0].ParameterType, value))
                {
                    Call(target, m, new object[] { value });
                    return true;
                }
                if (parameters.Length == 0 && noArgs == null)
                {
                    noArgs = m;
                }
            }
            if (noArgs != null)
            {
                Call(target, noArgs, null);
                return true;
            }
            Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name
                + (hasValue ? "\nCalling function " + name + " with the wrong parameter type." : "\nCalling function " + name + " with no parameters but the function requires 1."));
            return true;
        }

        static bool Accepts(Type parameterType, object value)
        {
            if (value == null)
            {
                return !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
            }
            return parameterType.IsInstanceOfType(value);
        }
    }
}
