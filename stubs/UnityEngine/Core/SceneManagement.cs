// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are not assets here: a
// load (at the end of the frame) destroys the objects not kept by DontDestroyOnLoad and calls
// EngineLoop.sceneBuilder to make the new scene's objects. Build indices follow EngineLoop.buildScenes.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public partial struct Scene
    {
        internal string m_Name;
        internal int m_BuildIndex;
        internal bool m_KeptOnLoad;

        public string name
        {
            get { return m_Name; }
        }

        public int buildIndex
        {
            get { return m_BuildIndex; }
        }

        public bool isLoaded
        {
            get { return m_Name != null; }
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            // A scene that is not loaded, such as a default Scene, gives an empty array here,
            // unlike Unity, which throws an ArgumentException.
            if (m_Name == null)
            {
                return roots.ToArray();
            }
            foreach (GameObject go in World.LiveObjects())
            {
                if (go.transform.parent == null && go.m_DontDestroyOnLoad == m_KeptOnLoad)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }
    }

    public static partial class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene> sceneUnloaded;

        public static int sceneCountInBuildSettings
        {
            get { return EngineLoop.buildScenes.Count; }
        }

        public static Scene GetActiveScene()
        {
            return World.ActiveScene;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            World.RequestLoad(sceneName, mode, null);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(SceneUtility.NameOf(sceneBuildIndex), LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation operation = new AsyncOperation();
            return World.RequestLoad(sceneName, mode, operation) ? operation : null;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(SceneUtility.NameOf(sceneBuildIndex), LoadSceneMode.Single);
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            if (sceneLoaded != null)
            {
                sceneLoaded(scene, mode);
            }
        }

        internal static void RaiseUnloaded(Scene scene)
        {
            if (sceneUnloaded != null)
            {
                sceneUnloaded(scene);
            }
        }
    }

    public static partial class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            string name = NameOf(buildIndex);
            return name == null ? "" : PathOf(name);
        }

        internal static string PathOf(string sceneName)
        {
            // The path is built from the name under one fixed folder, whatever the scene, whereas
            // Unity returns the path the scene really has in the build settings.
            return "Assets/Scenes/" + sceneName + ".unity";
        }

        internal static string NameOf(int buildIndex)
        {
            List<string> scenes = EngineLoop.buildScenes;
            return buildIndex >= 0 && buildIndex < scenes.Count ? scenes[buildIndex] : null;
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    internal static partial class World
    {
        sealed class LoadRequest
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        static readonly List<LoadRequest> s_Loads = new List<LoadRequest>();
        static Scene s_ActiveScene = NewScene("", -1);

        internal static Scene ActiveScene
        {
            get { return s_ActiveScene; }
        }

        static Scene NewScene(string name, int buildIndex)
        {
            Scene scene = new Scene();
            scene.m_Name = name;
            scene.m_BuildIndex = buildIndex;
            return scene;
        }

        internal static Scene SceneOf(GameObject go)
        {
            if (go.IsAsset)
            {
                return new Scene();
            }
            if (go.transform.root.gameObject.m_DontDestroyOnLoad)
            {
                Scene kept = NewScene("DontDestroyOnLoad", -1);
                kept.m_KeptOnLoad = true;
                return kept;
            }
            return s_ActiveScene;
        }

        // Queues a load; it happens at the end of a frame (an async one once allowSceneActivation is set).
        internal static bool RequestLoad(string name, LoadSceneMode mode, AsyncOperation operation)
        {
            List<string> scenes = EngineLoop.buildScenes;
            // When EngineLoop.buildScenes is empty, every name is accepted and queued, unlike
            // Unity, which refuses a scene that is missing from the build settings.
            if (name == null || scenes.Count > 0 && scenes.FindIndex(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase)) < 0)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return false;
            }
            LoadRequest request = new LoadRequest();
            request.name = name;
            request.mode = mode;
            request.operation = operation;
            s_Loads.Add(request);
            return true;
        }

        // End of frame: the first queued load goes ahead if it may; the ones behind it wait. A
        // LoadScene (not async) forces every load queued before it to complete, held or not, and
        // then loads, all at this end of frame (as Unity's LoadScene does).
        internal static void ProcessSceneLoad()
        {
            int forcedUpTo = s_Loads.FindLastIndex(r => r.operation == null);
            do
            {
                if (s_Loads.Count == 0)
                {
                    return;
                }
                LoadRequest request = s_Loads[0];
                if (request.operation != null)
                {
                    request.operation.m_Progress = 0.9f;
                    if (!request.operation.allowSceneActivation && forcedUpTo < 0)
                    {
                        return;
                    }
                }
                s_Loads.RemoveAt(0);
                forcedUpTo--;
                LoadNow(request.name, request.mode);
                if (request.operation != null)
                {
                    request.operation.Complete();
                }
            }
            while (forcedUpTo >= 0);
        }

        static void LoadNow(string name, LoadSceneMode mode)
        {
            Scene previous = s_ActiveScene;
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in LiveObjects())
                {
                    if (go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad && !go.m_Destroyed)
                    {
                        DestroyGameObject(go);
                    }
                }
                s_DestroyQueue.RemoveAll(p => !p.target);
                SceneManager.RaiseUnloaded(previous);
                s_ActiveScene = NewScene(name, EngineLoop.buildScenes.FindIndex(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase)));
            }
            BeginDeferring();
            try
            {
                if (EngineLoop.sceneBuilder != null)
                {
                    EngineLoop.sceneBuilder(name);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EndDeferring();
            }
            // An additive load reports a new scene with build index -1 even when the scene is in
            // the build list, and its objects count as part of the active scene (see SceneOf),
            // unlike Unity, which gives it its own scene and build index.
            SceneManager.RaiseLoaded(mode == LoadSceneMode.Single ? s_ActiveScene : NewScene(name, -1), mode);
        }

        static void ClearScenes()
        {
            s_Loads.Clear();
            s_ActiveScene = NewScene("", -1);
        }
    }
}
