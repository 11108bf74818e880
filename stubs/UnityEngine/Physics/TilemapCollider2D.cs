// Stand-in for the Unity engine: TilemapCollider2D, a 1x1-cell box for each occupied cell of the Tilemap
// on the same object.
using System;
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public partial class TilemapCollider2D : Collider2D
    {
        // The grid in world space: cell (x, y) spans origin + (x, y) * cell .. origin + (x + 1, y + 1) * cell.
        bool Grid(out Tilemap tilemap, out Vector2 origin, out Vector2 cell)
        {
            tilemap = GetComponent<Tilemap>();
            origin = Vector2.zero;
            cell = Vector2.one;
            if (tilemap == null)
            {
                return false;
            }
            // Only the world positions of cells (0, 0) and (1, 1) are used, so the grid is taken
            // as rectangular and unrotated; Unity's tilemap colliders also follow isometric and
            // hexagonal layouts.
            origin = tilemap.CellToWorld(Vector3Int.zero);
            Vector2 corner = tilemap.CellToWorld(new Vector3Int(1, 1, 0));
            cell = new Vector2(corner.x - origin.x, corner.y - origin.y);
            return cell.x != 0f && cell.y != 0f;
        }

        static bool HasTileAt(Tilemap tilemap, int x, int y)
        {
            BoundsInt cells = tilemap.cellBounds;
            for (int z = cells.zMin; z < cells.zMax; z++)
            {
                if (tilemap.HasTile(new Vector3Int(x, y, z)))
                {
                    return true;
                }
            }
            return false;
        }

        static Shape2D CellBox(Vector2 origin, Vector2 cell, int x, int y)
        {
            Vector2 center = new Vector2(origin.x + (x + 0.5f) * cell.x, origin.y + (y + 0.5f) * cell.y);
            return Shape2D.Box(center, cell);
        }

        internal override void CollectShapes(List<Shape2D> shapes)
        {
            CollectShapesIn(new Vector2(float.NegativeInfinity, float.NegativeInfinity),
                new Vector2(float.PositiveInfinity, float.PositiveInfinity), shapes);
        }

        internal override void CollectShapesIn(Vector2 min, Vector2 max, List<Shape2D> shapes)
        {
            Tilemap tilemap;
            Vector2 origin;
            Vector2 cell;
            if (!Grid(out tilemap, out origin, out cell))
            {
                return;
            }
            BoundsInt cells = tilemap.cellBounds;
            int xFrom, xTo, yFrom, yTo;
            CellRange((min.x - origin.x) / cell.x, (max.x - origin.x) / cell.x, cells.xMin, cells.xMax, out xFrom, out xTo);
            CellRange((min.y - origin.y) / cell.y, (max.y - origin.y) / cell.y, cells.yMin, cells.yMax, out yFrom, out yTo);
            for (int x = xFrom; x <= xTo; x++)
            {
                for (int y = yFrom; y <= yTo; y++)
                {
                    // Any tile fills its whole cell here, whereas Unity uses each tile's collider
                    // type, giving no shape for None and the sprite's physics shape for Sprite.
                    if (HasTileAt(tilemap, x, y))
                    {
                        shapes.Add(CellBox(origin, cell, x, y));
                    }
                }
            }
        }

        // The cells from .. to (within cellsMin .. cellsMax - 1) that the cell-space interval a..b touches,
        // edges included; a and b in either order.
        static void CellRange(float a, float b, int cellsMin, int cellsMax, out int from, out int to)
        {
            from = Math.Max(cellsMin, ToInt(Math.Ceiling(Math.Min(a, b)) - 1));
            to = Math.Min(cellsMax - 1, ToInt(Math.Floor(Math.Max(a, b))));
        }

        static int ToInt(double value)
        {
            return value <= int.MinValue ? int.MinValue : value >= int.MaxValue ? int.MaxValue : (int)value;
        }

        internal override bool ContainsPoint(Vector2 point)
        {
            List<Shape2D> shapes = new List<Shape2D>();
            CollectShapesIn(point, point, shapes);
            foreach (Shape2D shape in shapes)
            {
                if (shape.Contains(point))
                {
                    return true;
                }
            }
            return false;
        }

        // Walks the columns of cells that the segment crosses, so a long cast looks at few cells.
        internal override bool Cast(Vector2 origin, Vector2 dir, float maxT, out float t, out Vector2 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector2.zero;
            if (dir.x == 0f && dir.y == 0f)
            {
                bool inside = ContainsPoint(origin);
                t = inside ? 0f : t;
                return inside;
            }
            Tilemap tilemap;
            Vector2 gridOrigin;
            Vector2 cell;
            if (!Grid(out tilemap, out gridOrigin, out cell))
            {
                return false;
            }
            BoundsInt cells = tilemap.cellBounds;
            Vector2 a = new Vector2((origin.x - gridOrigin.x) / cell.x, (origin.y - gridOrigin.y) / cell.y);
            Vector2 d = new Vector2(dir.x / cell.x, dir.y / cell.y);
            float tFrom = 0f;
            float tTo = maxT;
            if (!Clip(a.x, d.x, cells.xMin, cells.xMax, ref tFrom, ref tTo) || !Clip(a.y, d.y, cells.yMin, cells.yMax, ref tFrom, ref tTo))
            {
                return false;
            }
            List<Shape2D> shapes = new List<Shape2D>();
            int xFrom, xTo;
            CellRange(a.x + d.x * tFrom, a.x + d.x * tTo, cells.xMin, cells.xMax, out xFrom, out xTo);
            for (int x = xFrom; x <= xTo; x++)
            {
                float columnFrom = tFrom;
                float columnTo = tTo;
                if (!Clip(a.x, d.x, x, x + 1, ref columnFrom, ref columnTo))
                {
                    continue;
                }
                int yFrom, yTo;
                CellRange(a.y + d.y * columnFrom, a.y + d.y * columnTo, cells.yMin, cells.yMax, out yFrom, out yTo);
                for (int y = yFrom; y <= yTo; y++)
                {
                    if (HasTileAt(tilemap, x, y))
                    {
                        shapes.Add(CellBox(gridOrigin, cell, x, y));
                    }
                }
            }
            return CastShapes(shapes, origin, dir, maxT, out t, out normal);
        }

        // Narrows tFrom..tTo to where a + d * t lies within lo..hi; false when nothing is left.
        static bool Clip(float a, float d, float lo, float hi, ref float tFrom, ref float tTo)
        {
            if (d == 0f)
            {
                return a >= lo && a <= hi && tFrom <= tTo;
            }
            float t1 = (lo - a) / d;
            float t2 = (hi - a) / d;
            tFrom = Math.Max(tFrom, Math.Min(t1, t2));
            tTo = Math.Min(tTo, Math.Max(t1, t2));
            return tFrom <= tTo;
        }
    }
}
