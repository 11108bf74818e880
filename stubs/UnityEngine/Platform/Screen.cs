// Stand-in for the Unity engine: Screen, Resolution, Display, QualitySettings, Cursor and their enums. A 1920x1080 display; setters only hold their values.
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public sealed partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static partial class Screen
    {
        private static FullScreenMode mode = FullScreenMode.FullScreenWindow;

        public static int width { get; private set; } = Display.SystemWidth;
        public static int height { get; private set; } = Display.SystemHeight;
        /// <summary>
        /// Fixed at 96 here; Unity reports the screen's actual DPI, or 0 when it cannot determine
        /// it.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }

        /// <summary>
        /// Always 1920 x 1080 at 60 Hz here, whatever SetResolution was given; Unity reports the
        /// display's actual mode.
        /// </summary>
        public static Resolution currentResolution
        {
            get { return new Resolution { width = Display.SystemWidth, height = Display.SystemHeight, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions
        {
            get { return new Resolution[] { currentResolution }; }
        }

        public static FullScreenMode fullScreenMode
        {
            get { return mode; }
            set { mode = value; }
        }

        public static bool fullScreen
        {
            get { return mode != FullScreenMode.Windowed; }
            set { mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        /// <summary>
        /// Width and height change at once here, whereas Unity applies a resolution switch only
        /// when the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            mode = fullscreenMode;
        }
    }

    public partial class Display
    {
        internal const int SystemWidth = 1920;
        internal const int SystemHeight = 1080;

        private static readonly Display mainDisplay = new Display();

        public static Display main { get { return mainDisplay; } }
        public static Display[] displays { get { return new Display[] { mainDisplay }; } }

        public int systemWidth { get { return SystemWidth; } }
        public int systemHeight { get { return SystemHeight; } }
        public int renderingWidth { get { return Screen.width; } }
        public int renderingHeight { get { return Screen.height; } }
    }

    public partial class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static float resolutionScalingFixedDPIFactor { get; set; } = 1f;
    }

    public partial class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
