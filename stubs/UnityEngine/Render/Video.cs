// Stand-in for the Unity engine: UnityEngine.Video. The game names the namespace; no member of
// VideoPlayer is used.
namespace UnityEngine.Video
{
    public partial class VideoPlayer : Behaviour
    {
    }
}
