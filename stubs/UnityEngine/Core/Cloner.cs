// Stand-in for the Unity engine: Object.Instantiate. A GameObject is cloned with its whole
// hierarchy: new objects and new component instances (field initializers run), then the
// serialized fields are copied as the engine's serializer would (public or [SerializeField],
// not static/const/readonly/[NonSerialized]; [Serializable] classes, lists and arrays copied
// deeply; references to objects inside the cloned hierarchy pointed at their clones).
// Dictionaries, delegates and other non-serializable values keep their initializer value.
// Stand-in (engine) component classes have all their instance fields copied that way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 10;

        sealed class IdentityComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component == null)
            {
                return CloneAsset(original);
            }
            GameObject source = go != null ? go : component.gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(new IdentityComparer());
            List<Component[]> pairs = new List<Component[]>();
            GameObject clone = CloneObject(source.transform, null, map, pairs);
            clone.name = source.name + "(Clone)";
            foreach (Component[] pair in pairs)
            {
                CopyFields(pair[0], pair[1], map, 0);
            }

            Transform src = source.transform;
            Transform dst = clone.transform;
            dst.m_LocalScale = src.m_LocalScale;
            if (parent != null)
            {
                dst.m_Parent = parent;
                parent.m_Children.Add(dst);
            }
            if (setPose)
            {
                dst.position = position;
                dst.rotation = rotation;
            }
            else if (parent == null || worldPositionStays)
            {
                dst.position = src.position;
                dst.rotation = src.rotation;
            }
            else
            {
                dst.m_LocalPosition = src.m_LocalPosition;
                dst.m_LocalRotation = src.m_LocalRotation;
            }
            if (!clone.IsAsset)
            {
                World.ActiveChanged(clone, false);
            }
            return (Object)map[original];
        }

        // Makes the copy of one object and its children, attaching components without messages.
        static GameObject CloneObject(Transform src, Transform parent, Dictionary<object, object> map, List<Component[]> pairs)
        {
            GameObject source = src.m_GameObject;
            GameObject clone = src is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.layer = source.layer;
            clone.tag = source.tag;
            Transform dst = clone.transform;
            map[source] = clone;
            map[src] = dst;
            if (src is RectTransform)
            {
                ((RectTransform)dst).CopyRect((RectTransform)src);
            }
            dst.m_LocalPosition = src.m_LocalPosition;
            dst.m_LocalRotation = src.m_LocalRotation;
            dst.m_LocalScale = src.m_LocalScale;
            if (parent != null)
            {
                dst.m_Parent = parent;
                parent.m_Children.Add(dst);
            }
            foreach (Component c in source.m_Components.ToArray())
            {
                if (c is Transform)
                {
                    continue;
                }
                Component copy = World.Attach(clone, c.GetType());
                Behaviour behaviour = c as Behaviour;
                if (behaviour != null)
                {
                    ((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
                }
                map[c] = copy;
                pairs.Add(new Component[] { c, copy });
            }
            foreach (Transform child in src.m_Children.ToArray())
            {
                CloneObject(child, dst, map, pairs);
            }
            return clone;
        }

        // Assets and ScriptableObjects: a new instance with the fields copied.
        static Object CloneAsset(Object original)
        {
            Object clone;
            if (original is ScriptableObject)
            {
                clone = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, clone, new Dictionary<object, object>(new IdentityComparer()), 0);
            }
            else
            {
                clone = original.MemberwiseCopy();
            }
            clone.name = original.name + "(Clone)";
            return clone;
        }

        // A script added to an object (or a script asset made with CreateInstance) gets its
        // serialized fields as the engine's serializer makes them: null strings, lists, arrays and
        // [Serializable] class values come out empty.
        internal static void Deserialize(Object component)
        {
            if (!IsEngineType(component.GetType()))
            {
                CopyFields(component, component, new Dictionary<object, object>(new IdentityComparer()), 0);
            }
        }

        static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Object).Assembly;
        }

        // The serialized fields of a type: for engine classes every instance field except the
        // object model's own bookkeeping; for script classes public or [SerializeField] fields.
        static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (s_Fields.TryGetValue(type, out fields))
            {
                return fields;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                    || t == typeof(ScriptableObject) || typeof(Transform).IsAssignableFrom(t))
                {
                    continue;
                }
                bool engine = IsEngineType(t);
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsLiteral || f.IsNotSerialized || !IsSerializable(f.FieldType, engine))
                    {
                        continue;
                    }
                    if (!engine && (f.IsInitOnly || !f.IsPublic && !HasSerializeField(f)))
                    {
                        continue;
                    }
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        static bool HasSerializeField(FieldInfo f)
        {
            return f.IsDefined(typeof(SerializeField), true);
        }

        static bool IsSerializable(Type type, bool engine)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType)
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType(), engine);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0], engine);
            }
            if (engine && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                return true;
            }
            return IsSerializableClass(type);
        }

        static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type)
                && type.Assembly != typeof(object).Assembly && (type.Namespace == null || !type.Namespace.StartsWith("System"));
        }

        // Copies the serialized fields of the target's type (a value of a derived class is cut
        // down to the field's declared class, as the engine's serializer does).
        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                bool engine = IsEngineType(f.DeclaringType);
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, depth, engine));
            }
        }

        // A copy of one serialized value. Script data follows the engine's serializer: null
        // strings, lists, arrays and [Serializable] class values come out empty, not null.
        static object CopyValue(object value, Type type, Dictionary<object, object> map, int depth, bool engine)
        {
            if (type == typeof(string))
            {
                return value == null && !engine ? "" : value;
            }
            if (type.IsValueType)
            {
                return value;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                object mapped;
                return value != null && map.TryGetValue(value, out mapped) ? mapped : value;
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                Array array = (Array)value;
                if (array == null)
                {
                    return engine ? null : Array.CreateInstance(element, 0);
                }
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), element, map, depth + 1, engine), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                IList list = (IList)value;
                if (list == null)
                {
                    return engine ? null : Activator.CreateInstance(type);
                }
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, element, map, depth + 1, engine));
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                if (value == null)
                {
                    return null;
                }
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    dictionary[entry.Key] = entry.Value;
                }
                return dictionary;
            }
            if (value == null)
            {
                return engine ? null : New(type);
            }
            object result = New(type);
            if (result != null)
            {
                CopyFields(value, result, map, depth + 1);
            }
            return result;
        }

        static object New(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }
    }
}
