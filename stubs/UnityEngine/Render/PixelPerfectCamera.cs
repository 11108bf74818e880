// Stand-in for the 2D Pixel Perfect package (UnityEngine.U2D): PixelPerfectCamera holds its
// settings and, while enabled, sizes its camera each frame so that a world unit is assetsPPU
// pixels times the whole zoom that fits the reference resolution on the screen (cropped to the
// reference height when cropFrameY is set). No pixel snapping, no upscaled render texture.
namespace UnityEngine.U2D
{
    public partial class PixelPerfectCamera : MonoBehaviour
    {
        int m_AssetsPPU = 100;
        int m_RefResolutionX = 320;
        int m_RefResolutionY = 180;
        bool m_CropFrameX;
        bool m_CropFrameY;

        public int assetsPPU
        {
            get { return m_AssetsPPU; }
            set { m_AssetsPPU = value; }
        }

        public int refResolutionX
        {
            get { return m_RefResolutionX; }
            set { m_RefResolutionX = value; }
        }

        public int refResolutionY
        {
            get { return m_RefResolutionY; }
            set { m_RefResolutionY = value; }
        }

        public bool cropFrameX
        {
            get { return m_CropFrameX; }
            set { m_CropFrameX = value; }
        }

        public bool cropFrameY
        {
            get { return m_CropFrameY; }
            set { m_CropFrameY = value; }
        }

        void LateUpdate()
        {
            Camera camera = GetComponent<Camera>();
            if (camera == null || m_AssetsPPU <= 0 || m_RefResolutionX <= 0 || m_RefResolutionY <= 0)
            {
                return;
            }
            int zoom = System.Math.Max(1, System.Math.Min(camera.pixelHeight / m_RefResolutionY, camera.pixelWidth / m_RefResolutionX));
            int height = m_CropFrameY ? m_RefResolutionY * zoom : camera.pixelHeight;
            camera.orthographicSize = height * 0.5f / (zoom * m_AssetsPPU);
        }
    }
}
