// Stand-in for the Unity Input System package: a game pad. No pad is plugged in unless a caller
// (the start or a test) sets Gamepad.current. Rumble only holds the motor speeds it is given.
namespace UnityEngine.InputSystem
{
    public partial class Gamepad : InputControl
    {
        /// <summary>
        /// The pad in use, or null. The setter is stand-in only: it plugs a pad in.
        /// </summary>
        public static Gamepad current { get; set; }

        /// <summary>
        /// Stand-in only: the motor speeds last set (0 after ResetHaptics).
        /// </summary>
        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }

        public void ResetHaptics()
        {
            lowFrequencyMotorSpeed = 0f;
            highFrequencyMotorSpeed = 0f;
        }
    }
}
