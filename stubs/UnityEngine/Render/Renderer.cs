// Stand-in for the Unity engine: Renderer and the kinds the game uses (SpriteRenderer,
// SpriteMask, MeshRenderer, LineRenderer, TrailRenderer), and SortingLayer. They hold their
// values; nothing is drawn. isVisible is kept by the visibility pass (RenderLoop).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        // Every renderer made as a component (destroyed ones are dropped by RenderLoop).
        internal static readonly List<Renderer> s_All = new List<Renderer>();

        bool m_Enabled = true;
        Material m_Material;
        // True once this renderer's material is its own (taken with `material`).
        bool m_OwnMaterial;
        int m_SortingLayerID;
        int m_SortingOrder;
        [NonSerialized]
        internal bool m_Visible;

        public Renderer()
        {
            s_All.Add(this);
            RenderLoop.Hook();
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isVisible
        {
            get { return m_Visible; }
        }

        // The renderer's own copy of its material, made on first use as in the engine.
        public Material material
        {
            get
            {
                if (!m_OwnMaterial)
                {
                    // The copy keeps the shared material's name as it is, where Unity adds "
                    // (Instance)" to the name of the copy.
                    m_Material = m_Material == null ? Material.NewDefault() : new Material(m_Material);
                    m_OwnMaterial = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                m_OwnMaterial = true;
            }
        }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set
            {
                m_Material = value;
                m_OwnMaterial = false;
            }
        }

        public int sortingLayerID
        {
            get { return m_SortingLayerID; }
            set { m_SortingLayerID = value; }
        }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(m_SortingLayerID); }
            set { m_SortingLayerID = SortingLayer.NameToID(value); }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        // World bounds: a point at the object's position unless the kind of renderer knows a size.
        public Bounds bounds
        {
            get { return WorldBounds(); }
        }

        internal virtual Bounds WorldBounds()
        {
            // Kinds that don't override this (MeshRenderer, LineRenderer and TrailRenderer here)
            // get a zero-size box at the object's position, where Unity's bounds cover the mesh,
            // the line or the trail.
            return new Bounds(transform.position, Vector3.zero);
        }

        // The world box around a local box (from a sprite or tiles) placed by the object's transform.
        internal Bounds ToWorld(Bounds local)
        {
            Vector3 min = local.min;
            Vector3 max = local.max;
            Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int corner = 1; corner < 8; corner++)
            {
                world.Encapsulate(transform.TransformPoint((corner & 1) != 0 ? max.x : min.x, (corner & 2) != 0 ? max.y : min.y, (corner & 4) != 0 ? max.z : min.z));
            }
            return world;
        }
    }

    public partial class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        Color m_Color = Color.white;
        bool m_FlipX;
        bool m_FlipY;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public bool flipX
        {
            get { return m_FlipX; }
            set { m_FlipX = value; }
        }

        public bool flipY
        {
            get { return m_FlipY; }
            set { m_FlipY = value; }
        }

        internal override Bounds WorldBounds()
        {
            if (m_Sprite == null)
            {
                return base.WorldBounds();
            }
            Bounds local = m_Sprite.bounds;
            Vector3 center = local.center;
            if (m_FlipX)
            {
                center.x = -center.x;
            }
            if (m_FlipY)
            {
                center.y = -center.y;
            }
            local.center = center;
            return ToWorld(local);
        }
    }

    // Masks sprites in its shape for the sorting range front..back.
    public partial class SpriteMask : Renderer
    {
        Sprite m_Sprite;
        bool m_IsCustomRangeActive;
        int m_FrontSortingLayerID;
        int m_FrontSortingOrder;
        int m_BackSortingLayerID;
        int m_BackSortingOrder;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public bool isCustomRangeActive
        {
            get { return m_IsCustomRangeActive; }
            set { m_IsCustomRangeActive = value; }
        }

        public int frontSortingLayerID
        {
            get { return m_FrontSortingLayerID; }
            set { m_FrontSortingLayerID = value; }
        }

        public int frontSortingOrder
        {
            get { return m_FrontSortingOrder; }
            set { m_FrontSortingOrder = value; }
        }

        public int backSortingLayerID
        {
            get { return m_BackSortingLayerID; }
            set { m_BackSortingLayerID = value; }
        }

        public int backSortingOrder
        {
            get { return m_BackSortingOrder; }
            set { m_BackSortingOrder = value; }
        }

        internal override Bounds WorldBounds()
        {
            return m_Sprite == null ? base.WorldBounds() : ToWorld(m_Sprite.bounds);
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    // A line through positionCount points; obsolete setters SetColors/SetWidth/SetVertexCount too.
    public partial class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        bool m_UseWorldSpace = true;
        float m_StartWidth = 1f;
        float m_EndWidth = 1f;
        Color m_StartColor = Color.white;
        Color m_EndColor = Color.white;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public bool useWorldSpace
        {
            get { return m_UseWorldSpace; }
            set { m_UseWorldSpace = value; }
        }

        public float startWidth
        {
            get { return m_StartWidth; }
            set { m_StartWidth = value; }
        }

        public float endWidth
        {
            get { return m_EndWidth; }
            set { m_EndWidth = value; }
        }

        public Color startColor
        {
            get { return m_StartColor; }
            set { m_StartColor = value; }
        }

        public Color endColor
        {
            get { return m_EndColor; }
            set { m_EndColor = value; }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero;
        }

        [Obsolete("Use startColor, endColor")]
        public void SetColors(Color start, Color end)
        {
            m_StartColor = start;
            m_EndColor = end;
        }

        [Obsolete("Use startWidth, endWidth")]
        public void SetWidth(float start, float end)
        {
            m_StartWidth = start;
            m_EndWidth = end;
        }

        [Obsolete("Use positionCount")]
        public void SetVertexCount(int count)
        {
            positionCount = count;
        }
    }

    public partial class TrailRenderer : Renderer
    {
    }

    // Sorting layers by name: the project's layers, and any other name the first time it is used.
    public partial struct SortingLayer
    {
        static readonly List<string> s_Names = new List<string> { "Default", "Characters", "Tops", "Fences", "Foreground" };

        public static int NameToID(string name)
        {
            name = name ?? "";
            int index = s_Names.IndexOf(name);
            // An unknown name is added as a new layer here, where Unity doesn't create sorting
            // layers this way.
            if (index < 0)
            {
                s_Names.Add(name);
                index = s_Names.Count - 1;
            }
            // The id here is the layer's index in the list, where Unity gives each layer a unique
            // id that doesn't follow the layers' order.
            return index;
        }

        public static string IDToName(int id)
        {
            return id >= 0 && id < s_Names.Count ? s_Names[id] : "<unknown layer>";
        }
    }
}
