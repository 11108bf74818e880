// Stand-in for the Unity engine: Physics2D queries, answered from the shapes of every enabled collider
// on an active scene object whose layer is in the mask. Nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool queriesHitTriggers { get; set; } = true;

        public static bool queriesStartInColliders { get; set; } = true;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            List<RaycastHit2D> hits = RayHits(origin, direction, distance, layerMask, minDepth, maxDepth);
            return hits.Count > 0 ? hits[0] : default(RaycastHit2D);
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            List<RaycastHit2D> hits = Cast(start, end - start, 1f, 1f, layerMask, minDepth, maxDepth);
            return hits.Count > 0 ? hits[0] : default(RaycastHit2D);
        }

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Cast(start, end - start, 1f, 1f, layerMask, minDepth, maxDepth).ToArray();
        }

        // Steps the simulation by hand; there is none to step.
        public static bool Simulate(float step)
        {
            // The step is ignored and the result is always true, whereas Unity's Simulate returns
            // false when it is called during a physics callback.
            return true;
        }

        static List<RaycastHit2D> RayHits(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            float length = direction.magnitude;
            Vector2 dir = length > 0f ? direction / length : Vector2.zero;
            float maxT = Math.Max(distance, 0f);
            return Cast(origin, dir, maxT, float.IsPositiveInfinity(maxT) ? 0f : maxT, layerMask, minDepth, maxDepth);
        }

        // Hits of origin + dir * t, t in [0, maxT], sorted by distance; fraction is t / fractionOf.
        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 dir, float maxT, float fractionOf, int layerMask, float minDepth, float maxDepth)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            float speed = dir.magnitude;
            foreach (Collider2D collider in Colliders(layerMask, minDepth, maxDepth, queriesHitTriggers))
            {
                float t;
                Vector2 normal;
                if (!collider.Cast(origin, dir, maxT, out t, out normal))
                {
                    continue;
                }
                if (t == 0f && !queriesStartInColliders && speed > 0f && collider.ContainsPoint(origin))
                {
                    continue;
                }
                RaycastHit2D hit = new RaycastHit2D();
                hit.collider = collider;
                hit.point = origin + dir * t;
                hit.normal = normal;
                hit.distance = t * speed;
                hit.fraction = fractionOf > 0f ? t / fractionOf : 0f;
                hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // Colliders that queries can see: enabled, on an active object, layer in the mask, z within the depths.
        internal static List<Collider2D> Colliders(int layerMask, float minDepth, float maxDepth, bool withTriggers)
        {
            List<Collider2D> result = new List<Collider2D>();
            Collider2D.s_All.RemoveAll(c => !c.IsAlive());
            foreach (Collider2D collider in Collider2D.s_All)
            {
                if (!collider.enabled || collider.gameObject.IsAsset || !collider.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if ((layerMask & (1 << collider.gameObject.layer)) == 0 || (collider.isTrigger && !withTriggers))
                {
                    continue;
                }
                float z = collider.transform.position.z;
                if (z < minDepth || z > maxDepth)
                {
                    continue;
                }
                result.Add(collider);
            }
            return result;
        }
    }
}
