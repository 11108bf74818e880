// Stand-in for the Unity engine: 2D colliders (box, circle, polygon), answering the Physics2D queries
// from their transform, offset and size.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract partial class Collider2D : Behaviour
    {
        // The first collider made starts the per-frame contact and mouse messages.
        static Collider2D()
        {
            EngineLoop.frameHooks.Add(Contacts2D.Step);
            EngineLoop.frameHooks.Add(MousePicking.Step);
        }

        // Every collider made as a component, for the queries (destroyed ones are dropped there).
        internal static readonly List<Collider2D> s_All = new List<Collider2D>();

        protected Collider2D()
        {
            s_All.Add(this);
        }

        public bool isTrigger;

        public Vector2 offset;

        // World AABB; z is the object's z with no depth, as for Unity's 2D colliders.
        public Bounds bounds
        {
            get
            {
                List<Shape2D> shapes = new List<Shape2D>();
                CollectShapes(shapes);
                if (shapes.Count == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Vector2 min = shapes[0].min;
                Vector2 max = shapes[0].max;
                foreach (Shape2D shape in shapes)
                {
                    min = Vector2.Min(min, shape.min);
                    max = Vector2.Max(max, shape.max);
                }
                float z = transform.position.z;
                Bounds result = new Bounds();
                result.SetMinMax(new Vector3(min.x, min.y, z), new Vector3(max.x, max.y, z));
                return result;
            }
        }

        internal Rigidbody2D body
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        // The collider's shapes in world space.
        internal abstract void CollectShapes(List<Shape2D> shapes);

        // The shapes that may touch the world rectangle min..max (all of them, but for tilemaps).
        internal virtual void CollectShapesIn(Vector2 min, Vector2 max, List<Shape2D> shapes)
        {
            CollectShapes(shapes);
        }

        internal virtual bool ContainsPoint(Vector2 point)
        {
            List<Shape2D> shapes = new List<Shape2D>();
            CollectShapes(shapes);
            foreach (Shape2D shape in shapes)
            {
                if (shape.Contains(point))
                {
                    return true;
                }
            }
            return false;
        }

        // Nearest entry of origin + dir * t, t in [0, maxT], into the collider.
        internal virtual bool Cast(Vector2 origin, Vector2 dir, float maxT, out float t, out Vector2 normal)
        {
            List<Shape2D> shapes = new List<Shape2D>();
            CollectShapes(shapes);
            return CastShapes(shapes, origin, dir, maxT, out t, out normal);
        }

        internal static bool CastShapes(List<Shape2D> shapes, Vector2 origin, Vector2 dir, float maxT, out float t, out Vector2 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector2.zero;
            foreach (Shape2D shape in shapes)
            {
                float shapeT;
                Vector2 shapeNormal;
                if (shape.Cast(origin, dir, maxT, out shapeT, out shapeNormal) && shapeT < t)
                {
                    t = shapeT;
                    normal = shapeNormal;
                }
            }
            return !float.IsPositiveInfinity(t);
        }

        internal Vector2 WorldPoint(Vector2 local)
        {
            return transform.TransformPoint(new Vector3(offset.x + local.x, offset.y + local.y, 0f));
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override void CollectShapes(List<Shape2D> shapes)
        {
            Vector3 scale = transform.lossyScale;
            shapes.Add(Shape2D.Box(WorldPoint(Vector2.zero), new Vector2(size.x * scale.x, size.y * scale.y)));
        }
    }

    public partial class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override void CollectShapes(List<Shape2D> shapes)
        {
            Vector3 scale = transform.lossyScale;
            float factor = Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            shapes.Add(Shape2D.Circle(WorldPoint(Vector2.zero), radius * factor));
        }
    }

    public partial class PolygonCollider2D : Collider2D
    {
        // A unit square until points are set.
        public Vector2[] points =
        {
            new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f)
        };

        internal override void CollectShapes(List<Shape2D> shapes)
        {
            Vector2[] world = new Vector2[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                world[i] = WorldPoint(points[i]);
            }
            shapes.Add(Shape2D.Polygon(world));
        }
    }
}
