// Stand-in for the Unity engine: UnityEngine.Audio. The game names the namespace but uses none of its
// members; only the mixer type is declared.
namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
    }
}
