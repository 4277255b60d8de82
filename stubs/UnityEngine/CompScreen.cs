// Stand-in for UnityEngine.Screen and ScreenOrientation: the screen size, dpi and safe area of the phone the
// host describes (default 1080x1920 portrait at 420 dpi; the host calls Screen.SetResolution and may set dpi
// and safeArea); orientation and the auto-rotation flags are held as set.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Screen
    {
        private static Rect? _safeArea;
        private static ScreenOrientation _orientation = ScreenOrientation.Portrait;

        public static int width { get; private set; } = 1080;

        public static int height { get; private set; } = 1920;

        /// <summary>Set by the host: the device's pixel density.</summary>
        public static float dpi { get; set; } = 420f;

        /// <summary>The whole screen unless the host sets a smaller area (a notch, rounded corners).</summary>
        public static Rect safeArea
        {
            get => _safeArea ?? new Rect(0f, 0f, width, height);
            set => _safeArea = value;
        }

        public static bool autorotateToPortrait { get; set; } = true;

        public static bool autorotateToPortraitUpsideDown { get; set; } = true;

        public static bool autorotateToLandscapeLeft { get; set; } = true;

        public static bool autorotateToLandscapeRight { get; set; } = true;

        /// <summary>A fixed portrait or landscape orientation turns the screen so its sides match.</summary>
        public static ScreenOrientation orientation
        {
            get => _orientation;
            set
            {
                _orientation = value;
                var portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                var landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                if ((portrait && width > height) || (landscape && height > width))
                {
                    SetResolution(height, width, true);
                }
            }
        }

        /// <summary>The host's hook: the size of the screen in pixels.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            _safeArea = null;
        }
    }
}
