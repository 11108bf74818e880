// Stand-in for the Unity engine: the rendering step of each frame (an EngineLoop frame hook).
// Nothing is drawn, but the messages the engine sends while rendering are sent: per enabled
// camera OnPreCull; then visibility against the main camera's view, OnBecameVisible and
// OnBecameInvisible as a renderer's bounds enter and leave it (no main camera: nothing is
// visible), OnWillRenderObject to the objects of visible renderers; then per camera OnPreRender,
// OnPostRender and OnRenderImage(source, destination).
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class RenderLoop
    {
        static RenderLoop()
        {
            EngineLoop.frameHooks.Add(Frame);
        }

        // Called when a renderer or camera is made: the first call registers the frame hook.
        internal static void Hook()
        {
        }

        static void Frame()
        {
            List<Camera> cameras = Camera.Enabled();
            foreach (Camera camera in cameras)
            {
                Send(camera, "OnPreCull");
            }
            foreach (Renderer renderer in UpdateVisibility(Camera.main))
            {
                if (renderer.IsAlive())
                {
                    renderer.SendMessage("OnWillRenderObject", SendMessageOptions.DontRequireReceiver);
                }
            }
            foreach (Camera camera in cameras)
            {
                Send(camera, "OnPreRender");
                Send(camera, "OnPostRender");
                SendRenderImage(camera);
            }
        }

        static void Send(Camera camera, string message)
        {
            if (camera.IsAlive())
            {
                camera.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Sets isVisible of every renderer in the scene, sending the messages of each change;
        // returns the visible renderers.
        static List<Renderer> UpdateVisibility(Camera main)
        {
            Rect view = main != null ? main.ViewRect() : new Rect();
            Renderer.s_All.RemoveAll(r => !r.IsAlive());
            List<Renderer> visible = new List<Renderer>();
            foreach (Renderer renderer in Renderer.s_All.ToArray())
            {
                if (!renderer.IsAlive() || renderer.gameObject.IsAsset)
                {
                    continue;
                }
                bool seen = main != null && renderer.enabled && renderer.gameObject.activeInHierarchy && Overlaps(view, renderer.bounds);
                if (seen != renderer.m_Visible)
                {
                    renderer.m_Visible = seen;
                    renderer.SendMessage(seen ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
                }
                if (seen)
                {
                    visible.Add(renderer);
                }
            }
            return visible;
        }

        static bool Overlaps(Rect view, Bounds bounds)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            return min.x <= view.xMax && max.x >= view.xMin && min.y <= view.yMax && max.y >= view.yMin;
        }

        // OnRenderImage of the camera's enabled scripts: the frame drawn, and where it goes.
        static void SendRenderImage(Camera camera)
        {
            if (!camera.IsAlive() || !camera.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in camera.GetComponents<MonoBehaviour>())
            {
                if (!behaviour.enabled)
                {
                    continue;
                }
                foreach (MethodInfo method in Messages.Find(behaviour.GetType(), "OnRenderImage"))
                {
                    if (method.GetParameters().Length == 2)
                    {
                        if (camera.m_Frame == null || camera.m_Frame.width != camera.pixelWidth || camera.m_Frame.height != camera.pixelHeight)
                        {
                            camera.m_Frame = new RenderTexture(camera.pixelWidth, camera.pixelHeight, 24);
                        }
                        Messages.Call(behaviour, method, new object[] { camera.m_Frame, camera.targetTexture });
                        break;
                    }
                }
            }
        }
    }
}
