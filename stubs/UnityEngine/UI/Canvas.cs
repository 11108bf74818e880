// Stand-in for the Unity engine: Canvas (the root that draws UI graphics) and
// RectTransformUtility (screen/rectangle conversions, with real maths on the rectangles).
using System;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed partial class Canvas : Behaviour
    {
        static Material s_DefaultMaterial;

        public RenderMode renderMode { get; set; }

        public int sortingOrder { get; set; }

        public bool overrideSorting { get; set; }

        public static Material GetDefaultCanvasMaterial()
        {
            if (s_DefaultMaterial == null)
            {
                s_DefaultMaterial = (Material)Activator.CreateInstance(typeof(Material), true);
                s_DefaultMaterial.name = "Default UI Material";
            }
            return s_DefaultMaterial;
        }

        // A nested canvas sorts with its root unless it overrides the sorting.
        internal int SortingOrderUsed()
        {
            Canvas sorting = this;
            for (Transform t = transform.parent; t != null && !sorting.overrideSorting; t = t.parent)
            {
                Canvas above = t.GetComponent<Canvas>();
                if (above != null)
                {
                    sorting = above;
                }
            }
            return sorting.sortingOrder;
        }
    }

    public static partial class RectTransformUtility
    {
        // Where a ray meets the rectangle's plane.
        static bool RayToRectanglePlane(RectTransform rect, Vector3 origin, Vector3 direction, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 normal = rect.rotation * Vector3.back;
            float facing = Vector3.Dot(direction, normal);
            if (Mathf.Approximately(facing, 0f))
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / facing;
            worldPoint = origin + direction * distance;
            return true;
        }

        // Overlay canvases: screen pixels are world units, looked at along +z.
        internal static bool RectangleContainsOverlayPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector3 worldPoint;
            if (!RayToRectanglePlane(rect, new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward, out worldPoint))
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(worldPoint);
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }
    }
}
