// Stand-in for the Unity engine: Resources. No asset is in the repository: Load answers what
// was registered with EngineLoop.RegisterAsset, else null (LoadAll: an empty array), as the
// engine does for a missing asset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Resources
    {
        sealed class Entry
        {
            public string path;
            public string folder;
            public Object asset;
        }

        static readonly List<Entry> s_Assets = new List<Entry>();

        static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/').ToLowerInvariant();
        }

        internal static void Register(string path, Object asset)
        {
            Entry entry = new Entry();
            entry.path = Normalize(path);
            int slash = entry.path.LastIndexOf('/');
            entry.folder = slash < 0 ? "" : entry.path.Substring(0, slash);
            entry.asset = asset;
            s_Assets.Add(entry);
        }

        internal static bool IsRegistered(Object asset)
        {
            return s_Assets.Exists(e => ReferenceEquals(e.asset, asset));
        }

        internal static void Clear()
        {
            s_Assets.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = Normalize(path);
            foreach (Entry entry in s_Assets)
            {
                if (entry.path == key && systemTypeInstance.IsInstanceOfType(entry.asset) && entry.asset)
                {
                    return entry.asset;
                }
            }
            return null;
        }

        // The assets registered at the path itself (e.g. the sprites of a sheet) and directly in
        // the folder of that name.
        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] found = LoadAll(path, typeof(T));
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++)
            {
                result[i] = (T)found[i];
            }
            return result;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string key = Normalize(path);
            List<Object> found = new List<Object>();
            foreach (Entry entry in s_Assets)
            {
                if ((entry.path == key || entry.folder == key) && systemTypeInstance.IsInstanceOfType(entry.asset) && entry.asset)
                {
                    found.Add(entry.asset);
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// Nothing is released here and the operation comes back already complete, unlike Unity,
        /// where this unloads assets that nothing references over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
