// Stand-in for the Unity engine: Canvas (the root that draws UI graphics) and
// RectTransformUtility (screen/rectangle conversions, with real maths on the rectangles).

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

        public Camera worldCamera { get; set; }

        public int sortingOrder { get; set; }

        public bool overrideSorting { get; set; }

        public static Material GetDefaultCanvasMaterial()
        {
            if (s_DefaultMaterial == null)
            {
                s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
                s_DefaultMaterial.name = "Default UI Material";
            }
            return s_DefaultMaterial;
        }

        // The camera that screen points are converted through: none for an overlay canvas.
        internal Camera EventCamera()
        {
            return renderMode == RenderMode.ScreenSpaceOverlay ? null : worldCamera;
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
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 screenPoint = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(screenPoint.x, screenPoint.y);
        }

        // Where the line of sight through the screen point meets the rectangle's plane. Without
        // a camera (overlay canvas) screen pixels are world units, looked at along +z.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
            Vector3 direction = Vector3.forward;
            if (cam != null)
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
                direction = (cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane + 1f)) - origin).normalized;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float facing = Vector3.Dot(direction, normal);
            if (Mathf.Approximately(facing, 0f))
            {
                return false;
            }
            worldPoint = origin + direction * (Vector3.Dot(rect.position - origin, normal) / facing);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 worldPoint;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint))
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(worldPoint);
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }
    }
}
