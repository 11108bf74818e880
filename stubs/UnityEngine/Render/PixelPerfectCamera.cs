// Stand-in for the 2D Pixel Perfect package (UnityEngine.U2D): PixelPerfectCamera holds its
// settings; it does not resize the camera.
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
    }
}
