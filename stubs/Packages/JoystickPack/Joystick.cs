// Stand-in for the Joystick Pack package: the base class of the on-screen sticks. The sticks in
// src/ (FixedJoystick, FloatingJoystick, InteractionJoystick) do their own pointer handling in
// overrides and write inputVector; the base holds it and answers Horizontal/Vertical from it.
using UnityEngine;
using UnityEngine.EventSystems;

public partial class Joystick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public float handleLimit = 1f;
    public RectTransform background;
    public RectTransform handle;

    protected Vector2 inputVector = Vector2.zero;

    public float Horizontal { get { return inputVector.x; } }
    public float Vertical { get { return inputVector.y; } }

    public virtual void OnDrag(PointerEventData eventData)
    {
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Keeps the input inside the unit circle.
    /// </summary>
    protected void ClampJoystick()
    {
        if (inputVector.magnitude > 1f)
            inputVector = inputVector.normalized;
    }
}
