// Stand-in for the Unity engine: Input (keys, mouse, axes, touches). Nothing is pressed unless a caller sets it through EngineInput.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static partial class Input
    {
        public static Vector3 mousePosition { get { return EngineInput.mousePosition; } }

        public static bool anyKey { get { return EngineInput.held.Count > 0; } }
        public static bool anyKeyDown { get { return EngineInput.AnyDown(); } }

        public static int touchCount { get { return EngineInput.touches.Count; } }
        public static Touch[] touches { get { return EngineInput.touches.ToArray(); } }

        public static Touch GetTouch(int index)
        {
            return EngineInput.touches[index];
        }

        public static bool GetKey(KeyCode key) { return EngineInput.held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return EngineInput.IsDown(key); }
        public static bool GetKeyUp(KeyCode key) { return EngineInput.IsUp(key); }

        public static bool GetKey(string name) { return GetKey(EngineInput.KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(EngineInput.KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(EngineInput.KeyFromName(name)); }

        public static bool GetMouseButton(int button) { return GetKey(EngineInput.MouseKey(button)); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(EngineInput.MouseKey(button)); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(EngineInput.MouseKey(button)); }

        /// <summary>
        /// A name never passed to SetAxis gives 0 here, whereas Unity throws an ArgumentException
        /// for an axis not defined in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float value;
            return EngineInput.axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        /// <summary>
        /// Unity's GetAxis applies the Input Manager's smoothing and GetAxisRaw does not; here
        /// neither smooths, so both return the value SetAxis stored.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }

        public static string[] GetJoystickNames()
        {
            return EngineInput.joystickNames.ToArray();
        }

        // Every key and axis reads as released and zero until it is set again.
        public static void ResetInputAxes()
        {
            // Unity returns axes and buttons to zero for one frame only; here held keys stay
            // released and set axes stay forgotten until PressKey or SetAxis is called again.
            EngineInput.ReleaseAllAndZeroAxes();
        }
    }

    // Stand-in only: how a start or a test drives Input. A key pressed or released is held (GetKey)
    // at once, and reads as Down/Up during the next frame the player loop runs (Time.frameCount),
    // as in Unity, whether the change came between frames or inside one.
    public static partial class EngineInput
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly List<Touch> touches = new List<Touch>();
        internal static readonly List<string> joystickNames = new List<string>();

        public static Vector3 mousePosition { get; set; }

        internal static bool IsDown(KeyCode key)
        {
            int frame;
            return downFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        internal static bool IsUp(KeyCode key)
        {
            int frame;
            return upFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        internal static bool AnyDown()
        {
            return downFrame.ContainsValue(Time.frameCount);
        }

        public static void PressKey(KeyCode key)
        {
            if (held.Add(key))
            {
                downFrame[key] = Time.frameCount + 1;
            }
        }

        public static void ReleaseKey(KeyCode key)
        {
            if (held.Remove(key))
            {
                upFrame[key] = Time.frameCount + 1;
            }
        }

        public static void PressKey(string name) { PressKey(KeyFromName(name)); }
        public static void ReleaseKey(string name) { ReleaseKey(KeyFromName(name)); }

        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed)
            {
                PressKey(MouseKey(button));
            }
            else
            {
                ReleaseKey(MouseKey(button));
            }
        }

        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        public static void AddTouch(Touch touch)
        {
            touches.Add(touch);
        }

        public static void ClearTouches()
        {
            touches.Clear();
        }

        public static void SetJoystickNames(params string[] names)
        {
            joystickNames.Clear();
            joystickNames.AddRange(names);
        }

        // Releases everything and forgets axes, touches and joysticks.
        public static void Reset()
        {
            ReleaseAllAndZeroAxes();
            touches.Clear();
            joystickNames.Clear();
            mousePosition = Vector3.zero;
        }

        internal static void ReleaseAllAndZeroAxes()
        {
            held.Clear();
            downFrame.Clear();
            upFrame.Clear();
            axes.Clear();
        }

        internal static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6)
            {
                throw new ArgumentException("Invalid mouse button index.");
            }
            return KeyCode.Mouse0 + button;
        }

        // Unity's key names: "a", "1", "up", "space", "left shift", "f5", "[1]", ";", "joystick button 9", "joystick 2 button 0", "mouse 0".
        internal static KeyCode KeyFromName(string name)
        {
            KeyCode key;
            if (name != null && KeyNames.TryGetValue(name, out key))
            {
                return key;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        private static Dictionary<string, KeyCode> keyNames;

        private static Dictionary<string, KeyCode> KeyNames
        {
            get
            {
                if (keyNames == null)
                {
                    keyNames = BuildKeyNames();
                }
                return keyNames;
            }
        }

        private static Dictionary<string, KeyCode> BuildKeyNames()
        {
            Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>();
            for (int i = 0; i < 26; i++)
            {
                names[((char)('a' + i)).ToString()] = KeyCode.A + i;
            }
            for (int i = 0; i < 10; i++)
            {
                names[i.ToString()] = KeyCode.Alpha0 + i;
                names["[" + i + "]"] = KeyCode.Keypad0 + i;
            }
            for (int i = 1; i <= 15; i++)
            {
                names["f" + i] = KeyCode.F1 + (i - 1);
            }
            for (int i = 0; i <= 6; i++)
            {
                names["mouse " + i] = KeyCode.Mouse0 + i;
            }
            for (int i = 0; i < 20; i++)
            {
                names["joystick button " + i] = KeyCode.JoystickButton0 + i;
                for (int j = 1; j <= 8; j++)
                {
                    names["joystick " + j + " button " + i] = KeyCode.JoystickButton0 + 20 * j + i;
                }
            }
            string symbols = "!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~";
            foreach (char c in symbols)
            {
                names[c.ToString()] = (KeyCode)c;
            }
            names["[.]"] = KeyCode.KeypadPeriod;
            names["[/]"] = KeyCode.KeypadDivide;
            names["[*]"] = KeyCode.KeypadMultiply;
            names["[-]"] = KeyCode.KeypadMinus;
            names["[+]"] = KeyCode.KeypadPlus;
            names["[=]"] = KeyCode.KeypadEquals;
            names["enter"] = KeyCode.KeypadEnter;
            names["up"] = KeyCode.UpArrow;
            names["down"] = KeyCode.DownArrow;
            names["left"] = KeyCode.LeftArrow;
            names["right"] = KeyCode.RightArrow;
            names["space"] = KeyCode.Space;
            names["backspace"] = KeyCode.Backspace;
            names["tab"] = KeyCode.Tab;
            names["return"] = KeyCode.Return;
            names["escape"] = KeyCode.Escape;
            names["delete"] = KeyCode.Delete;
            names["insert"] = KeyCode.Insert;
            names["home"] = KeyCode.Home;
            names["end"] = KeyCode.End;
            names["page up"] = KeyCode.PageUp;
            names["page down"] = KeyCode.PageDown;
            names["left shift"] = KeyCode.LeftShift;
            names["right shift"] = KeyCode.RightShift;
            names["left ctrl"] = KeyCode.LeftControl;
            names["right ctrl"] = KeyCode.RightControl;
            names["left alt"] = KeyCode.LeftAlt;
            names["right alt"] = KeyCode.RightAlt;
            names["left cmd"] = KeyCode.LeftCommand;
            names["right cmd"] = KeyCode.RightCommand;
            return names;
        }
    }
}
