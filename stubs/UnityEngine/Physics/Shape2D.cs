// Stand-in for the Unity engine: world-space shapes of the 2D colliders (stand-in-only helper).
using System;

namespace UnityEngine
{
    // An axis-aligned box, a circle or a polygon in world space; rotation of boxes is ignored.
    internal sealed class Shape2D
    {
        public enum Kind { Box, Circle, Polygon }

        public Kind kind;
        public Vector2 min;
        public Vector2 max;
        public Vector2 center;
        public float radius;
        public Vector2[] points;

        public static Shape2D Box(Vector2 center, Vector2 size)
        {
            Vector2 half = new Vector2(Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f);
            return new Shape2D
            {
                kind = Kind.Box,
                center = center,
                min = new Vector2(center.x - half.x, center.y - half.y),
                max = new Vector2(center.x + half.x, center.y + half.y)
            };
        }

        public static Shape2D Circle(Vector2 center, float radius)
        {
            return new Shape2D
            {
                kind = Kind.Circle,
                center = center,
                radius = radius,
                min = new Vector2(center.x - radius, center.y - radius),
                max = new Vector2(center.x + radius, center.y + radius)
            };
        }

        public static Shape2D Polygon(Vector2[] points)
        {
            Shape2D shape = new Shape2D { kind = Kind.Polygon, points = points };
            if (points.Length == 0)
            {
                return shape;
            }
            shape.min = points[0];
            shape.max = points[0];
            foreach (Vector2 p in points)
            {
                shape.min = new Vector2(Math.Min(shape.min.x, p.x), Math.Min(shape.min.y, p.y));
                shape.max = new Vector2(Math.Max(shape.max.x, p.x), Math.Max(shape.max.y, p.y));
            }
            shape.center = new Vector2((shape.min.x + shape.max.x) * 0.5f, (shape.min.y + shape.max.y) * 0.5f);
            return shape;
        }

        public bool Contains(Vector2 p)
        {
            switch (kind)
            {
                case Kind.Box:
                    return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
                case Kind.Circle:
                    float dx = p.x - center.x;
                    float dy = p.y - center.y;
                    return dx * dx + dy * dy <= radius * radius;
                default:
                    return PolygonContains(p);
            }
        }

        bool PolygonContains(Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[i];
                Vector2 b = points[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        // First point of origin + dir * t, t in [0, maxT], inside the shape. A start inside gives t = 0;
        // a zero dir is a test of the origin alone.
        public bool Cast(Vector2 origin, Vector2 dir, float maxT, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = new Vector2(-dir.x, -dir.y);
            if (Contains(origin))
            {
                float length = (float)Math.Sqrt(dir.x * dir.x + dir.y * dir.y);
                if (length > 0f)
                {
                    normal = new Vector2(-dir.x / length, -dir.y / length);
                }
                return true;
            }
            if (dir.x == 0f && dir.y == 0f)
            {
                return false;
            }
            switch (kind)
            {
                case Kind.Box:
                    return CastBox(origin, dir, maxT, out t, out normal);
                case Kind.Circle:
                    return CastCircle(origin, dir, maxT, out t, out normal);
                default:
                    return CastPolygon(origin, dir, maxT, out t, out normal);
            }
        }

        bool CastBox(Vector2 origin, Vector2 dir, float maxT, out float t, out Vector2 normal)
        {
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            normal = Vector2.zero;
            t = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y;
                float d = axis == 0 ? dir.x : dir.y;
                float lo = axis == 0 ? min.x : min.y;
                float hi = axis == 0 ? max.x : max.y;
                if (d == 0f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                float near = Math.Min(t1, t2);
                float far = Math.Max(t1, t2);
                if (near > enter)
                {
                    enter = near;
                    float side = d > 0f ? -1f : 1f;
                    normal = axis == 0 ? new Vector2(side, 0f) : new Vector2(0f, side);
                }
                exit = Math.Min(exit, far);
            }
            if (enter > exit || enter < 0f || enter > maxT)
            {
                return false;
            }
            t = enter;
            return true;
        }

        bool CastCircle(Vector2 origin, Vector2 dir, float maxT, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = Vector2.zero;
            float ox = origin.x - center.x;
            float oy = origin.y - center.y;
            float a = dir.x * dir.x + dir.y * dir.y;
            float b = 2f * (ox * dir.x + oy * dir.y);
            float c = ox * ox + oy * oy - radius * radius;
            float disc = b * b - 4f * a * c;
            if (disc < 0f)
            {
                return false;
            }
            float enter = (-b - (float)Math.Sqrt(disc)) / (2f * a);
            if (enter < 0f || enter > maxT)
            {
                return false;
            }
            t = enter;
            float nx = origin.x + dir.x * t - center.x;
            float ny = origin.y + dir.y * t - center.y;
            float length = (float)Math.Sqrt(nx * nx + ny * ny);
            normal = length > 0f ? new Vector2(nx / length, ny / length) : Vector2.zero;
            return true;
        }

        bool CastPolygon(Vector2 origin, Vector2 dir, float maxT, out float t, out Vector2 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector2.zero;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[j];
                Vector2 e = new Vector2(points[i].x - a.x, points[i].y - a.y);
                float denom = dir.x * e.y - dir.y * e.x;
                if (denom == 0f)
                {
                    continue;
                }
                float ax = a.x - origin.x;
                float ay = a.y - origin.y;
                float s = (ax * e.y - ay * e.x) / denom;
                float u = (ax * dir.y - ay * dir.x) / denom;
                if (s < 0f || s > maxT || u < 0f || u > 1f || s >= t)
                {
                    continue;
                }
                t = s;
                float length = (float)Math.Sqrt(e.x * e.x + e.y * e.y);
                normal = new Vector2(e.y / length, -e.x / length);
                if (normal.x * dir.x + normal.y * dir.y > 0f)
                {
                    normal = new Vector2(-normal.x, -normal.y);
                }
            }
            return !float.IsPositiveInfinity(t);
        }
    }
}
