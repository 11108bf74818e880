// Stand-in for the Unity engine, with no counterpart in the engine: the control class that the
// start and the tests use to play the engine's part (run frames, scenes, assets).
//
// Frame order: Starts pending -> FixedUpdate steps (and WaitForFixedUpdate) -> Update ->
// coroutines (null, WaitForSeconds, custom instructions, nested routines, AsyncOperation) ->
// Invokes due -> Starts pending -> LateUpdate -> frameHooks -> WaitForEndOfFrame -> Destroy takes effect ->
// a queued scene load.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        // Unscaled seconds per frame.
        public static float frameStep = 1f / 60f;

        // Called once a frame after LateUpdate (other stand-ins register here).
        public static readonly List<Action> frameHooks = new List<Action>();

        // Makes a scene's objects, given its name, during a load; Awake/OnEnable follow.
        public static Action<string> sceneBuilder;

        // Scene names by build index. When empty, any name loads.
        public static readonly List<string> buildScenes = new List<string>();

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                RunFrame();
            }
        }

        // Runs frames until done() holds (checked before each frame); false if maxFrames ran out.
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                {
                    return true;
                }
                RunFrame();
            }
            return done();
        }

        static void RunFrame()
        {
            Time.BeginFrame(frameStep);
            World.RunStarts();
            World.RunFixedSteps();
            World.RunMessage("Update");
            World.ResumeCoroutines(false, false);
            World.RunInvokes();
            // Scripts made or enabled during the frame start before its end.
            World.RunStarts();
            World.RunMessage("LateUpdate");
            foreach (Action hook in frameHooks.ToArray())
            {
                try
                {
                    hook();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            World.ResumeCoroutines(true, false);
            World.ProcessDestroys();
            World.ProcessSceneLoad();
        }

        // Destroys every scene object (DontDestroyOnLoad ones too) without messages, and resets
        // Time, coroutines, Invokes, the scene and the quit and URL records. Registered assets and
        // prefabs stay.
        public static void Reset()
        {
            World.Clear();
            Time.Reset();
            Application.quitRequested = false;
            Application.openedURL = null;
        }

        // A prefab asset: an object outside the scene whose scripts get no messages; Instantiate
        // makes live copies of it.
        public static GameObject NewPrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.m_IsPrefabRoot = true;
            return prefab;
        }

        // Makes an asset answer Resources.Load(path) (path without extension, '/' separated).
        public static void RegisterAsset(string path, Object asset)
        {
            Resources.Register(path, asset);
        }

        // Forgets every registered asset and drops the prefabs.
        public static void ClearAssets()
        {
            Resources.Clear();
            World.ClearAssets();
        }
    }
}
