// Stand-in for the Android Native Audio plug-in: this is not Android, so pausing the native
// music player does nothing.
namespace PelviNia.AndroidNativeAudio
{
    public static partial class ANAMusic
    {
        public static void OnApplicationPause(bool isPaused)
        {
        }
    }
}
