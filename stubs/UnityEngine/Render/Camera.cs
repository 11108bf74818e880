// Stand-in for the Unity engine: Camera (held values; screen, viewport and world conversions by
// orthographic maths from its position, orthographicSize and the screen or target size; the
// camera looks along +z, unrotated), GeometryUtility (frustum planes of that view) and Plane.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        // Every camera made as a component (destroyed ones are skipped).
        static readonly List<Camera> s_All = new List<Camera>();

        float m_OrthographicSize = 5f;
        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f;
        internal float m_FarClipPlane = 1000f;
        int m_CullingMask = -1;
        int m_EventMask = -1;
        RenderTexture m_TargetTexture;
        [NonSerialized]
        internal RenderTexture m_Frame;

        public Camera()
        {
            s_All.Add(this);
            RenderLoop.Hook();
        }

        // The enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            get
            {
                List<Camera> cameras = Enabled();
                Camera tagged = cameras.Find(c => c.CompareTag("MainCamera"));
                return tagged != null ? tagged : cameras.Count > 0 ? cameras[0] : null;
            }
        }

        // Enabled cameras on active scene objects, in the order they were made.
        internal static List<Camera> Enabled()
        {
            s_All.RemoveAll(c => !c.IsAlive());
            return s_All.FindAll(c => c.isActiveAndEnabled);
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        // The layers whose objects get mouse events through this camera.
        public int eventMask
        {
            get { return m_EventMask; }
            set { m_EventMask = value; }
        }

        // Where the camera draws: a texture, or the screen when null.
        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        public int pixelWidth
        {
            get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; }
        }

        public float aspect
        {
            get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }
        }

        // The matrices follow the size and position each time, so there is nothing to reset.
        public void ResetWorldToCameraMatrix()
        {
        }

        public void ResetProjectionMatrix()
        {
        }

        // Half the width and height of the view in world units.
        Vector2 HalfView()
        {
            return new Vector2(m_OrthographicSize * aspect, m_OrthographicSize);
        }

        // The view rectangle in world units (x, y; z is ignored).
        internal Rect ViewRect()
        {
            Vector3 p = transform.position;
            Vector2 half = HalfView();
            return new Rect(p.x - half.x, p.y - half.y, half.x * 2f, half.y * 2f);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            Vector2 half = HalfView();
            return new Vector3((position.x - p.x) / (2f * half.x) + 0.5f, (position.y - p.y) / (2f * half.y) + 0.5f, position.z - p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            Vector2 half = HalfView();
            return new Vector3(p.x + (position.x - 0.5f) * 2f * half.x, p.y + (position.y - 0.5f) * 2f * half.y, p.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }
    }

    // A plane: points p with Dot(normal, p) + distance == 0; the normal's side is inside.
    public partial struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Vector3 normal
        {
            get { return m_Normal; }
        }

        public float distance
        {
            get { return m_Distance; }
        }

        public float GetDistanceToPoint(Vector3 point)
        {
            return Vector3.Dot(m_Normal, point) + m_Distance;
        }
    }

    public static partial class GeometryUtility
    {
        // Left, right, bottom, top, near, far planes of the camera's box-shaped view, facing in.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Rect view = camera.ViewRect();
            float z = camera.transform.position.z;
            return new Plane[]
            {
                new Plane(Vector3.right, new Vector3(view.xMin, 0f, 0f)),
                new Plane(Vector3.left, new Vector3(view.xMax, 0f, 0f)),
                new Plane(Vector3.up, new Vector3(0f, view.yMin, 0f)),
                new Plane(Vector3.down, new Vector3(0f, view.yMax, 0f)),
                new Plane(Vector3.forward, new Vector3(0f, 0f, z + camera.nearClipPlane)),
                new Plane(Vector3.back, new Vector3(0f, 0f, z + camera.m_FarClipPlane))
            };
        }

        // True unless the box lies wholly outside one of the planes.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                Vector3 farthest = new Vector3(n.x >= 0f ? max.x : min.x, n.y >= 0f ? max.y : min.y, n.z >= 0f ? max.z : min.z);
                if (plane.GetDistanceToPoint(farthest) < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
