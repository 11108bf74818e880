// Stand-in for the Unity engine: each frame, overlapping colliders where at least one has a Rigidbody2D
// get OnCollisionEnter2D/Stay2D/Exit2D (OnTriggerEnter2D/Stay2D/Exit2D when either is a trigger).
// Overlap is tested on the shapes' bounding boxes; nothing is pushed apart.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Contacts2D
    {
        sealed class Touch
        {
            public Collider2D a;
            public Collider2D b;
            public bool trigger;
            public List<ContactPoint2D> contacts = new List<ContactPoint2D>();
        }

        static Dictionary<long, Touch> touching = new Dictionary<long, Touch>();

        public static void Step()
        {
            List<Collider2D> colliders = Physics2D.Colliders(Physics2D.AllLayers, float.NegativeInfinity, float.PositiveInfinity, true);
            Dictionary<long, Touch> now = new Dictionary<long, Touch>();
            foreach (Collider2D a in colliders)
            {
                // Any Rigidbody2D lets the pair report, with no check of its body type. In Unity,
                // a kinematic body gets no collision messages against another kinematic body or a
                // static collider unless full kinematic contacts are turned on, though trigger
                // messages still come.
                Rigidbody2D bodyA = a.body;
                if (bodyA == null)
                {
                    continue;
                }
                List<Shape2D> shapesA = new List<Shape2D>();
                a.CollectShapes(shapesA);
                foreach (Collider2D b in colliders)
                {
                    long key = Key(a, b);
                    if (b == a || now.ContainsKey(key) || b.body == bodyA)
                    {
                        continue;
                    }
                    Touch touch = Overlap(a, shapesA, b);
                    if (touch != null)
                    {
                        now[key] = touch;
                    }
                }
            }
            Dictionary<long, Touch> before = touching;
            touching = now;
            foreach (KeyValuePair<long, Touch> pair in now)
            {
                Send(pair.Value, before.ContainsKey(pair.Key) ? "Stay2D" : "Enter2D");
            }
            foreach (KeyValuePair<long, Touch> pair in before)
            {
                if (!now.ContainsKey(pair.Key) && pair.Value.a != null && pair.Value.b != null)
                {
                    pair.Value.contacts.Clear();
                    Send(pair.Value, "Exit2D");
                }
            }
        }

        static long Key(Collider2D a, Collider2D b)
        {
            long x = a.GetInstanceID();
            long y = b.GetInstanceID();
            return x < y ? (x << 32) ^ (uint)y : (y << 32) ^ (uint)x;
        }

        // Contacts are the centres of the overlapping box pairs, normals along the axis of least
        // penetration, pointing from b towards a.
        static Touch Overlap(Collider2D a, List<Shape2D> shapesA, Collider2D b)
        {
            Touch touch = null;
            foreach (Shape2D shapeA in shapesA)
            {
                List<Shape2D> shapesB = new List<Shape2D>();
                b.CollectShapesIn(shapeA.min, shapeA.max, shapesB);
                foreach (Shape2D shapeB in shapesB)
                {
                    float minX = Math.Max(shapeA.min.x, shapeB.min.x);
                    float maxX = Math.Min(shapeA.max.x, shapeB.max.x);
                    float minY = Math.Max(shapeA.min.y, shapeB.min.y);
                    float maxY = Math.Min(shapeA.max.y, shapeB.max.y);
                    if (minX >= maxX || minY >= maxY)
                    {
                        continue;
                    }
                    if (touch == null)
                    {
                        touch = new Touch { a = a, b = b, trigger = a.isTrigger || b.isTrigger };
                    }
                    Vector2 normal = maxX - minX < maxY - minY
                        ? new Vector2(shapeA.center.x >= shapeB.center.x ? 1f : -1f, 0f)
                        : new Vector2(0f, shapeA.center.y >= shapeB.center.y ? 1f : -1f);
                    ContactPoint2D contact = new ContactPoint2D();
                    contact.point = new Vector2((minX + maxX) * 0.5f, (minY + maxY) * 0.5f);
                    contact.normal = normal;
                    touch.contacts.Add(contact);
                }
            }
            return touch;
        }

        static void Send(Touch touch, string phase)
        {
            if (touch.trigger)
            {
                SendTo(touch.a, "OnTrigger" + phase, touch.b);
                SendTo(touch.b, "OnTrigger" + phase, touch.a);
                return;
            }
            ContactPoint2D[] forA = touch.contacts.ToArray();
            ContactPoint2D[] forB = new ContactPoint2D[forA.Length];
            for (int i = 0; i < forA.Length; i++)
            {
                forB[i] = forA[i];
                forB[i].normal = Vector2.zero - forA[i].normal;
            }
            SendTo(touch.a, "OnCollision" + phase, new Collision2D { collider = touch.b, otherCollider = touch.a, contacts = forA });
            SendTo(touch.b, "OnCollision" + phase, new Collision2D { collider = touch.a, otherCollider = touch.b, contacts = forB });
        }

        // To the collider's object, and to its body's object when that is another one.
        static void SendTo(Collider2D receiver, string message, object argument)
        {
            if (receiver == null)
            {
                return;
            }
            receiver.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            Rigidbody2D body = receiver.body;
            if (body != null && body.gameObject != receiver.gameObject)
            {
                body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
