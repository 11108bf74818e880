// Stand-in for the Unity engine: AudioListener; pause is held.
namespace UnityEngine
{
    public partial class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
