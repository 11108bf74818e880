// Stand-in for the Unity engine: Light, RenderSettings and Graphics. They hold their values;
// nothing is lit or drawn.
namespace UnityEngine
{
    public partial class Light : Behaviour
    {
        float m_Intensity = 1f;
        Color m_Color = Color.white;
        float m_Range = 10f;
        int m_CullingMask = -1;

        public float intensity
        {
            get { return m_Intensity; }
            set { m_Intensity = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public float range
        {
            get { return m_Range; }
            set { m_Range = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }
    }

    public static partial class RenderSettings
    {
        // The engine's ambient colour of a new scene.
        public static Color ambientLight { get; set; } = new Color(54f / 255f, 58f / 255f, 66f / 255f, 1f);
    }

    public static partial class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }
}
