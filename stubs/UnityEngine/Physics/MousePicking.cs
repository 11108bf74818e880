// Stand-in for the Unity engine: the OnMouse* messages. Each frame the collider under the pointer
// (nearest the camera; the "Ignore Raycast" layer and layers the camera does not see are skipped) is found from Input.mousePosition through
// Camera.main, and its object gets OnMouseEnter/Over/Exit, OnMouseDown on a left press, OnMouseDrag while
// held, OnMouseUp (to the object that got the press) and OnMouseUpAsButton on release.
namespace UnityEngine
{
    internal static class MousePicking
    {
        static GameObject hovered;
        static GameObject pressed;

        public static void Step()
        {
            GameObject under = ObjectUnderPointer();
            if (Input.GetMouseButtonDown(0))
            {
                pressed = under;
                Send(pressed, "OnMouseDown");
            }
            if (Input.GetMouseButtonUp(0))
            {
                Send(pressed, "OnMouseUp");
                if (pressed != null && pressed == under)
                {
                    Send(pressed, "OnMouseUpAsButton");
                }
                pressed = null;
            }
            else if (pressed != null && Input.GetMouseButton(0))
            {
                Send(pressed, "OnMouseDrag");
            }
            if (under != hovered)
            {
                Send(hovered, "OnMouseExit");
                Send(under, "OnMouseEnter");
            }
            hovered = under;
            Send(hovered, "OnMouseOver");
        }

        static GameObject ObjectUnderPointer()
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                return null;
            }
            Vector2 point = camera.ScreenToWorldPoint(Input.mousePosition);
            int layerMask = Physics2D.DefaultRaycastLayers & camera.cullingMask & camera.eventMask;
            Collider2D best = null;
            float bestZ = float.PositiveInfinity;
            foreach (Collider2D collider in Physics2D.Colliders(layerMask, float.NegativeInfinity, float.PositiveInfinity, Physics2D.queriesHitTriggers))
            {
                float z = collider.transform.position.z;
                if (z < bestZ && collider.ContainsPoint(point))
                {
                    best = collider;
                    bestZ = z;
                }
            }
            if (best == null)
            {
                return null;
            }
            Rigidbody2D body = best.body;
            return body != null ? body.gameObject : best.gameObject;
        }

        static void Send(GameObject target, string message)
        {
            if (target != null)
            {
                target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
