// Stand-in for the Unity engine: ParticleSystemRenderer, a Renderer that draws nothing.
namespace UnityEngine
{
    public partial class ParticleSystemRenderer : Renderer
    {
    }
}
