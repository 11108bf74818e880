// Stand-in for the Unity engine: UnityEngine.UI Graphic, MaskableGraphic and Image. A graphic holds
// its colour, material and sprite (nothing is drawn) and answers pointer raycasts by its rectangle.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        internal static readonly List<Graphic> s_Enabled = new List<Graphic>();

        Color m_Color = Color.white;
        Material m_Material;
        bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public virtual Material defaultMaterial
        {
            get { return Canvas.GetDefaultCanvasMaterial(); }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        public virtual Material materialForRendering
        {
            // Unity passes the material through each IMaterialModifier component on the object, a
            // Mask for one. This stub returns it unchanged.
            get { return material; }
        }

        // The canvas that draws this graphic: the nearest one above it.
        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        protected override void OnEnable()
        {
            s_Enabled.Add(this);
        }

        protected override void OnDisable()
        {
            s_Enabled.Remove(this);
        }

        // Enabled raycast targets, drawn by an enabled canvas, whose rectangle holds the screen
        // point; top-most first.
        internal static List<Graphic> RaycastAll(Vector2 screenPoint)
        {
            List<Graphic> hits = new List<Graphic>();
            s_Enabled.RemoveAll(graphic => graphic == null);
            foreach (Graphic graphic in s_Enabled)
            {
                if (graphic.raycastTarget && graphic.isActiveAndEnabled && graphic.Hit(screenPoint))
                {
                    hits.Add(graphic);
                }
            }
            hits.Sort((a, b) => DrawOrder(b).CompareTo(DrawOrder(a)));
            return hits;
        }

        bool Hit(Vector2 screenPoint)
        {
            Canvas drawnBy = canvas;
            // Unity hits UI only through a GraphicRaycaster on the canvas and honours CanvasGroups
            // that block raycasts. This stub checks only that a canvas exists and is enabled.
            if (drawnBy == null || !drawnBy.enabled || rectTransform == null)
            {
                return false;
            }
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint, drawnBy.EventCamera());
        }

        // Canvases with a higher sorting order draw on top; within one, later in the hierarchy
        // (depth first) draws on top.
        static DrawKey DrawOrder(Graphic graphic)
        {
            List<int> path = new List<int>();
            for (Transform t = graphic.transform; t != null; t = t.parent)
            {
                path.Insert(0, t.GetSiblingIndex());
            }
            return new DrawKey(graphic.canvas.SortingOrderUsed(), path);
        }

        readonly struct DrawKey : IComparable<DrawKey>
        {
            readonly int m_SortingOrder;
            readonly List<int> m_Path;

            public DrawKey(int sortingOrder, List<int> path)
            {
                m_SortingOrder = sortingOrder;
                m_Path = path;
            }

            public int CompareTo(DrawKey other)
            {
                if (m_SortingOrder != other.m_SortingOrder)
                {
                    return m_SortingOrder.CompareTo(other.m_SortingOrder);
                }
                for (int i = 0; i < m_Path.Count && i < other.m_Path.Count; i++)
                {
                    if (m_Path[i] != other.m_Path[i])
                    {
                        return m_Path[i].CompareTo(other.m_Path[i]);
                    }
                }
                return m_Path.Count.CompareTo(other.m_Path.Count);
            }
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        Sprite m_Sprite;
        float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }
}
