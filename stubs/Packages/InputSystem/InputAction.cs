// Stand-in for the Unity Input System package: an input action and the context that its
// callbacks receive. No device drives actions here; a caller (the start or a test) builds a
// CallbackContext with its stand-in-only constructor and passes it to a handler.
namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public partial class InputAction
    {
        /// <summary>
        /// The control that last drove this action, or null. The setter is stand-in only.
        /// </summary>
        public InputControl activeControl { get; set; }

        public partial struct CallbackContext
        {
            private readonly InputActionPhase _phase;
            private readonly object value;

            /// <summary>
            /// Stand-in only: a context in the given phase carrying the given value (a float for
            /// a trigger, a Vector2 for a stick, nothing for a button).
            /// </summary>
            public CallbackContext(InputActionPhase phase, object value = null)
            {
                _phase = phase;
                this.value = value;
            }

            public bool started { get { return _phase == InputActionPhase.Started; } }
            public bool performed { get { return _phase == InputActionPhase.Performed; } }
            public bool canceled { get { return _phase == InputActionPhase.Canceled; } }

            /// <summary>
            /// The value carried, or default(T) when it holds no T.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct
            {
                return value is TValue ? (TValue)value : default(TValue);
            }
        }
    }
}
