// Stand-in for the Unity engine: Grid and GridLayout (cell <-> world conversion), and
// UnityEngine.Tilemaps: Tilemap (a sparse grid of tiles), TileBase, Tile, TilemapRenderer.
using System.Collections.Generic;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    // Cells of cellSize in the object's local space; a cell's centre is at tileAnchor within it.
    public partial class GridLayout : Behaviour
    {
        internal virtual Vector3 LayoutCellSize
        {
            get { return new Vector3(1f, 1f, 0f); }
        }

        internal virtual Vector3 LayoutAnchor
        {
            get { return new Vector3(0.5f, 0.5f, 0f); }
        }

        // A cell size of 0 (z by default) counts as 1, so z comes out as whole world units.
        static float Step(float size)
        {
            return size == 0f ? 1f : size;
        }

        /// <summary>
        /// Cells here are plain rectangles of the cell size, with no cell gap, swizzle or hexagonal
        /// or isometric layout, unlike Unity's GridLayout, which applies cellGap, cellLayout and
        /// cellSwizzle in its conversions.
        /// </summary>
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 local = transform.InverseTransformPoint(worldPosition);
            Vector3 size = LayoutCellSize;
            return new Vector3Int(Mathf.FloorToInt(local.x / Step(size.x)), Mathf.FloorToInt(local.y / Step(size.y)), Mathf.FloorToInt(local.z / Step(size.z)));
        }

        public Vector3 CellToWorld(Vector3Int cellPosition)
        {
            return CellPointToWorld(new Vector3(cellPosition.x, cellPosition.y, cellPosition.z));
        }

        public Vector3 GetCellCenterWorld(Vector3Int position)
        {
            Vector3 anchor = LayoutAnchor;
            return CellPointToWorld(new Vector3(position.x + anchor.x, position.y + anchor.y, position.z + anchor.z));
        }

        Vector3 CellPointToWorld(Vector3 cell)
        {
            Vector3 size = LayoutCellSize;
            return transform.TransformPoint(cell.x * Step(size.x), cell.y * Step(size.y), cell.z * Step(size.z));
        }
    }

    public partial class Grid : GridLayout
    {
        Vector3 m_CellSize = new Vector3(1f, 1f, 0f);

        public Vector3 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }

        internal override Vector3 LayoutCellSize
        {
            get { return m_CellSize; }
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public partial class TileBase : ScriptableObject
    {
    }

    public partial class Tile : TileBase
    {
        public enum ColliderType
        {
            None = 0,
            Sprite = 1,
            Grid = 2
        }

        Sprite m_Sprite;
        Color m_Color = Color.white;
        ColliderType m_ColliderType = ColliderType.Sprite;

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

        public ColliderType colliderType
        {
            get { return m_ColliderType; }
            set { m_ColliderType = value; }
        }
    }

    // Tiles by cell. cellBounds grows to take in each tile set and shrinks only by CompressBounds.
    public partial class Tilemap : GridLayout
    {
        Dictionary<Vector3Int, TileBase> m_Tiles = new Dictionary<Vector3Int, TileBase>();
        Vector3Int m_Origin;
        Vector3Int m_Size;
        Color m_Color = Color.white;
        Vector3 m_TileAnchor = new Vector3(0.5f, 0.5f, 0f);

        // The Grid this tilemap is laid out on (on its object or a parent).
        public GridLayout layoutGrid
        {
            get { return GetComponentInParent<Grid>(); }
        }

        internal override Vector3 LayoutCellSize
        {
            get
            {
                Grid grid = GetComponentInParent<Grid>();
                return grid != null ? grid.cellSize : base.LayoutCellSize;
            }
        }

        internal override Vector3 LayoutAnchor
        {
            get { return m_TileAnchor; }
        }

        public Vector3 tileAnchor
        {
            get { return m_TileAnchor; }
            set { m_TileAnchor = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public Vector3Int origin
        {
            get { return m_Origin; }
        }

        public Vector3Int size
        {
            get { return m_Size; }
        }

        public BoundsInt cellBounds
        {
            get { return new BoundsInt(m_Origin, m_Size); }
        }

        // The cells holding a tile (for the stand-in's tilemap collider).
        internal ICollection<Vector3Int> occupiedCells
        {
            get { return m_Tiles.Keys; }
        }

        /// <summary>
        /// The tile is only stored under the cell; its GetTileData and StartUp are never called and
        /// nothing is refreshed, unlike Unity, which builds the cell's sprite, colour and flags
        /// from the tile when it is set.
        /// </summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                m_Tiles.Remove(position);
                return;
            }
            m_Tiles[position] = tile;
            Include(position);
        }

        void Include(Vector3Int position)
        {
            if (m_Size.x == 0 || m_Size.y == 0 || m_Size.z == 0)
            {
                m_Origin = position;
                m_Size = new Vector3Int(1, 1, 1);
                return;
            }
            Vector3Int end = m_Origin + m_Size;
            Vector3Int min = new Vector3Int(Mathf.Min(m_Origin.x, position.x), Mathf.Min(m_Origin.y, position.y), Mathf.Min(m_Origin.z, position.z));
            Vector3Int max = new Vector3Int(Mathf.Max(end.x, position.x + 1), Mathf.Max(end.y, position.y + 1), Mathf.Max(end.z, position.z + 1));
            m_Origin = min;
            m_Size = max - min;
        }

        public TileBase GetTile(Vector3Int position)
        {
            TileBase tile;
            return m_Tiles.TryGetValue(position, out tile) ? tile : null;
        }

        public T GetTile<T>(Vector3Int position) where T : TileBase
        {
            return GetTile(position) as T;
        }

        public bool HasTile(Vector3Int position)
        {
            return GetTile(position) != null;
        }

        // The sprite that the cell's tile shows.
        public Sprite GetSprite(Vector3Int position)
        {
            Tile tile = GetTile(position) as Tile;
            return tile != null ? tile.sprite : null;
        }

        // The tiles of a block, x fastest, then y, then z.
        public TileBase[] GetTilesBlock(BoundsInt bounds)
        {
            Vector3Int size = bounds.size;
            TileBase[] tiles = new TileBase[size.x * size.y * size.z];
            int i = 0;
            for (int z = 0; z < size.z; z++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    for (int x = 0; x < size.x; x++)
                    {
                        tiles[i++] = GetTile(bounds.position + new Vector3Int(x, y, z));
                    }
                }
            }
            return tiles;
        }

        // Every cell holding changeTile gets newTile instead.
        public void SwapTile(TileBase changeTile, TileBase newTile)
        {
            foreach (Vector3Int position in new List<Vector3Int>(m_Tiles.Keys))
            {
                if (m_Tiles[position] == changeTile)
                {
                    SetTile(position, newTile);
                }
            }
        }

        public void ClearAllTiles()
        {
            m_Tiles.Clear();
            m_Origin = Vector3Int.zero;
            m_Size = Vector3Int.zero;
        }

        // Shrinks cellBounds to the cells that hold tiles.
        public void CompressBounds()
        {
            m_Origin = Vector3Int.zero;
            m_Size = Vector3Int.zero;
            foreach (Vector3Int position in m_Tiles.Keys)
            {
                Include(position);
            }
        }

        // The box of cellBounds in the tilemap's local space.
        public Bounds localBounds
        {
            get
            {
                Vector3 cell = LayoutCellSize;
                Vector3 min = new Vector3(m_Origin.x * cell.x, m_Origin.y * cell.y, 0f);
                Vector3 max = new Vector3((m_Origin.x + m_Size.x) * cell.x, (m_Origin.y + m_Size.y) * cell.y, 0f);
                Bounds bounds = new Bounds(min, Vector3.zero);
                bounds.Encapsulate(max);
                return bounds;
            }
        }
    }

    public partial class TilemapRenderer : Renderer
    {
        Vector3 m_ChunkCullingBounds;

        /// <summary>
        /// The value is only stored and has no effect on culling or bounds in this stub, unlike
        /// Unity, where it widens the bounds used to cull tilemap chunks.
        /// </summary>
        public Vector3 chunkCullingBounds
        {
            get { return m_ChunkCullingBounds; }
            set { m_ChunkCullingBounds = value; }
        }

        internal override Bounds WorldBounds()
        {
            Tilemap tilemap = GetComponent<Tilemap>();
            return tilemap == null ? base.WorldBounds() : ToWorld(tilemap.localBounds);
        }
    }
}
