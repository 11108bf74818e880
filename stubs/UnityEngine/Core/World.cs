// Stand-in for the Unity engine: the world of live objects and their life cycle (Awake,
// OnEnable, Start, Update..., OnDisable, OnDestroy), destruction at the end of the frame,
// SendMessage and finding objects. Driven by EngineLoop.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static partial class World
    {
        // Every GameObject made and not yet destroyed, scene objects and prefab assets alike.
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        // Every attached MonoBehaviour not yet destroyed, in the order they were added.
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();

        struct PendingDestroy
        {
            public Object target;
            public double time;
        }

        static readonly List<PendingDestroy> s_DestroyQueue = new List<PendingDestroy>();

        // While a scene is being built, Awake/OnEnable wait until the builder is done.
        static bool s_Deferring;
        static readonly List<GameObject> s_Created = new List<GameObject>();

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
            if (s_Deferring)
            {
                go.m_AwaitingLoad = true;
                s_Created.Add(go);
            }
        }

        // Scene objects: alive, not part of a prefab asset.
        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && !go.IsAsset)
                {
                    yield return go;
                }
            }
        }

        internal static int RootIndex(Transform t)
        {
            int index = 0;
            foreach (GameObject go in s_Objects)
            {
                if (go.m_Transform == t)
                {
                    return index;
                }
                if (go.m_Transform.m_Parent == null)
                {
                    index++;
                }
            }
            return -1;
        }

        // ---- components ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.Name));
                return null;
            }
            if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform))
            {
                return ToRectTransform(go);
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return go.m_Transform;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new Type[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && go.GetComponent(needed) == null)
                    {
                        AddComponent(go, needed);
                    }
                }
            }
            Component component = Attach(go, type);
            Cloner.Deserialize(component);
            if (component is MonoBehaviour && go.activeInHierarchy && !go.IsAsset && !go.m_AwaitingLoad)
            {
                Activate((MonoBehaviour)component);
            }
            return component;
        }

        // Adding a RectTransform replaces the object's Transform, keeping its place and children.
        static RectTransform ToRectTransform(GameObject go)
        {
            Transform old = go.m_Transform;
            RectTransform rect = new RectTransform();
            rect.m_GameObject = go;
            rect.m_LocalPosition = old.m_LocalPosition;
            rect.m_LocalRotation = old.m_LocalRotation;
            rect.m_LocalScale = old.m_LocalScale;
            rect.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                List<Transform> siblings = old.m_Parent.m_Children;
                siblings[siblings.IndexOf(old)] = rect;
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rect;
                rect.m_Children.Add(child);
            }
            old.m_Children.Clear();
            old.m_Parent = null;
            old.m_Destroyed = true;
            go.m_Components[0] = rect;
            go.m_Transform = rect;
            return rect;
        }

        // Makes and attaches a component without running any of its messages.
        internal static Component Attach(GameObject go, Type type)
        {
            Component component;
            try
            {
                component = (Component)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                // A script with only constructors taking arguments: made without a constructor.
                component = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            }
            component.m_GameObject = go;
            go.m_Components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                s_Behaviours.Add(behaviour);
            }
            return component;
        }

        // ---- activation ----

        static void Activate(MonoBehaviour behaviour)
        {
            GameObject go = behaviour.m_GameObject;
            if (!behaviour.m_Awoken)
            {
                behaviour.m_Awoken = true;
                Messages.Send(behaviour, "Awake");
            }
            if (behaviour.m_Enabled && !behaviour.m_EnableCalled && !behaviour.m_Destroyed && go.activeInHierarchy)
            {
                behaviour.m_EnableCalled = true;
                Messages.Send(behaviour, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour behaviour)
        {
            StopCoroutines(behaviour, c => true);
            if (behaviour.m_EnableCalled)
            {
                behaviour.m_EnableCalled = false;
                Messages.Send(behaviour, "OnDisable");
            }
        }

        // Awake/OnEnable for the behaviours of one object (not its children); objects of a scene
        // being built wait for the end of the build.
        static void ActivateObject(GameObject go)
        {
            if (go.m_AwaitingLoad)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour behaviour = c as MonoBehaviour;
                if (behaviour != null && !behaviour.m_Destroyed && go.activeInHierarchy)
                {
                    Activate(behaviour);
                }
            }
        }

        internal static void ActivateHierarchy(Transform t)
        {
            GameObject go = t.m_GameObject;
            if (!go.activeInHierarchy)
            {
                return;
            }
            ActivateObject(go);
            foreach (Transform child in t.m_Children.ToArray())
            {
                if (child.m_Parent == t && child.m_GameObject.m_ActiveSelf)
                {
                    ActivateHierarchy(child);
                }
            }
        }

        static void DeactivateHierarchy(Transform t)
        {
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
            {
                MonoBehaviour behaviour = c as MonoBehaviour;
                if (behaviour != null && !behaviour.m_Destroyed)
                {
                    Deactivate(behaviour);
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                if (child.m_Parent == t && child.m_GameObject.m_ActiveSelf)
                {
                    DeactivateHierarchy(child);
                }
            }
        }

        // After SetActive or SetParent: runs OnEnable/OnDisable if activeInHierarchy changed.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.IsAsset || go.m_Destroyed)
            {
                return;
            }
            bool nowActive = go.activeInHierarchy;
            if (nowActive == wasActive)
            {
                return;
            }
            if (nowActive)
            {
                ActivateHierarchy(go.m_Transform);
            }
            else
            {
                DeactivateHierarchy(go.m_Transform);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour behaviour = b as MonoBehaviour;
            if (behaviour == null || !behaviour.IsAlive() || !behaviour.m_Awoken)
            {
                return;
            }
            GameObject go = behaviour.m_GameObject;
            if (!go.activeInHierarchy || go.IsAsset)
            {
                return;
            }
            if (behaviour.m_Enabled && !behaviour.m_EnableCalled)
            {
                behaviour.m_EnableCalled = true;
                Messages.Send(behaviour, "OnEnable");
            }
            else if (!behaviour.m_Enabled && behaviour.m_EnableCalled)
            {
                behaviour.m_EnableCalled = false;
                Messages.Send(behaviour, "OnDisable");
            }
        }

        // Scene building: objects made meanwhile get Awake/OnEnable once the builder is done.
        internal static void BeginDeferring()
        {
            s_Deferring = true;
            s_Created.Clear();
        }

        internal static void EndDeferring()
        {
            s_Deferring = false;
            GameObject[] created = s_Created.ToArray();
            s_Created.Clear();
            foreach (GameObject go in created)
            {
                go.m_AwaitingLoad = false;
            }
            foreach (GameObject go in created)
            {
                if (!go.m_Destroyed && !go.IsAsset && go.activeInHierarchy)
                {
                    ActivateObject(go);
                }
            }
        }

        // ---- the per-frame messages ----

        internal static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
            {
                if (!behaviour.m_Started && behaviour.m_Awoken && behaviour.m_Enabled && behaviour.IsAlive()
                    && behaviour.m_GameObject.activeInHierarchy && !behaviour.m_GameObject.IsAsset)
                {
                    behaviour.m_Started = true;
                    Messages.Send(behaviour, "Start");
                }
            }
        }

        internal static void RunMessage(string name)
        {
            foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
            {
                if (behaviour.m_Started && behaviour.m_Enabled && behaviour.IsAlive() && behaviour.m_GameObject.activeInHierarchy)
                {
                    Messages.Send(behaviour, name);
                }
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float t)
        {
            PendingDestroy pending;
            pending.target = obj;
            pending.time = Time.s_Time + t;
            s_DestroyQueue.Add(pending);
        }

        // End of frame: every Destroy that is due takes effect.
        internal static void ProcessDestroys()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                List<Object> due = new List<Object>();
                for (int i = 0; i < s_DestroyQueue.Count; i++)
                {
                    if (s_DestroyQueue[i].time <= Time.s_Time + TimeEpsilon)
                    {
                        due.Add(s_DestroyQueue[i].target);
                        s_DestroyQueue.RemoveAt(i);
                        i--;
                    }
                }
                if (due.Count == 0)
                {
                    return;
                }
                foreach (Object obj in due)
                {
                    if (obj)
                    {
                        DestroyNow(obj);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                if (component is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null)
                {
                    Deactivate(behaviour);
                    CancelInvokes(behaviour, null);
                    if (behaviour.m_Awoken)
                    {
                        Messages.Send(behaviour, "OnDestroy");
                    }
                    s_Behaviours.Remove(behaviour);
                }
                component.m_Destroyed = true;
                component.m_GameObject.m_Components.Remove(component);
                return;
            }
            // Any other kind of Object, a ScriptableObject included, is only flagged destroyed
            // here, with no OnDisable or OnDestroy sent, whereas Unity sends OnDestroy to a
            // ScriptableObject it destroys.
            obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            if (go.activeInHierarchy && !go.IsAsset)
            {
                DeactivateHierarchy(go.m_Transform);
            }
            SendOnDestroy(go.m_Transform);
            Transform parent = go.m_Transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(go.m_Transform);
            }
            MarkDestroyed(go.m_Transform);
        }

        static void SendOnDestroy(Transform t)
        {
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
            {
                MonoBehaviour behaviour = c as MonoBehaviour;
                if (behaviour != null && !behaviour.m_Destroyed)
                {
                    CancelInvokes(behaviour, null);
                    StopCoroutines(behaviour, co => true);
                    if (behaviour.m_Awoken)
                    {
                        Messages.Send(behaviour, "OnDestroy");
                    }
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                SendOnDestroy(child);
            }
        }

        static void MarkDestroyed(Transform t)
        {
            GameObject go = t.m_GameObject;
            go.m_Destroyed = true;
            s_Objects.Remove(go);
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                MonoBehaviour behaviour = c as MonoBehaviour;
                if (behaviour != null)
                {
                    s_Behaviours.Remove(behaviour);
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                MarkDestroyed(child);
            }
        }

        // Removes every scene object at once, without messages (EngineLoop.Reset).
        // Drops the prefab assets' objects (their registrations are cleared with them).
        internal static void ClearAssets()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.IsAsset)
                {
                    go.m_Destroyed = true;
                    foreach (Component c in go.m_Components)
                    {
                        c.m_Destroyed = true;
                    }
                }
            }
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        internal static void Clear()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.IsAsset)
                {
                    go.m_Destroyed = true;
                    foreach (Component c in go.m_Components)
                    {
                        c.m_Destroyed = true;
                    }
                }
            }
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            // The UI's lists of enabled parts forget the old world too (nothing disables them).
            UI.Graphic.s_Enabled.Clear();
            UI.Selectable.s_Selectables.Clear();
            s_DestroyQueue.Clear();
            s_Created.Clear();
            s_Deferring = false;
            ClearRoutines();
            ClearScenes();
        }

        // ---- messages by name ----

        internal static void SendMessage(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            if (!SendToObject(go, methodName, value, hasValue) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        internal static void BroadcastMessage(GameObject go, string methodName, object value, SendMessageOptions options)
        {
            if (!BroadcastTo(go.m_Transform, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        static bool BroadcastTo(Transform t, string methodName, object value)
        {
            bool received = SendToObject(t.m_GameObject, methodName, value, value != null);
            foreach (Transform child in t.m_Children.ToArray())
            {
                received |= BroadcastTo(child, methodName, value);
            }
            return received;
        }

        // Messages are not sent to inactive objects.
        static bool SendToObject(GameObject go, string methodName, object value, bool hasValue)
        {
            if (go.m_Destroyed || !go.activeInHierarchy || go.IsAsset)
            {
                return false;
            }
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour behaviour = c as MonoBehaviour;
                if (behaviour != null && !behaviour.m_Destroyed)
                {
                    received |= Messages.SendTo(behaviour, methodName, value, hasValue);
                }
            }
            return received;
        }

        // ---- finding ----

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            for (int i = 0; i < s_Objects.Count; i++)
            {
                GameObject go = s_Objects[i];
                if (!includeInactive && !go.activeInHierarchy || go.IsAsset)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        result.Add(c);
                    }
                }
                if (firstOnly && result.Count > 0)
                {
                    break;
                }
            }
            return result;
        }

        // GameObject.Find: an active object by name, or by a path "a/b" ("/a/b" from a root).
        internal static GameObject FindGameObject(string name)
        {
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in LiveObjects())
            {
                if (go.name != parts[0] || !go.activeInHierarchy || (fromRoot && go.m_Transform.m_Parent != null))
                {
                    continue;
                }
                Transform found = parts.Length == 1 ? go.m_Transform : go.m_Transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (found != null && found.m_GameObject.activeInHierarchy)
                {
                    return found.m_GameObject;
                }
            }
            return null;
        }
    }
}
