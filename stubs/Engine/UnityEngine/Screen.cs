// Stand-in for Unity's device display and device info (Screen, ScreenOrientation, Resolution, SleepTimeout, Handheld, SystemInfo): a 1334x750 landscape phone screen whose size and orientation the app may change.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        static ScreenOrientation current = ScreenOrientation.LandscapeLeft;

        public static int width { get; private set; } = 1334;
        public static int height { get; private set; } = 750;
        /// <summary>
        /// This is a fixed value; Unity reports the display's real dpi, or 0 when that is unknown.
        /// </summary>
        public static float dpi => 326f;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        // Reads the current orientation; setting a fixed one turns the screen (width and height swap), AutoRotation keeps the current one.
        public static ScreenOrientation orientation
        {
            get => current;
            set
            {
                if (value == ScreenOrientation.AutoRotation || value == ScreenOrientation.Unknown) return;
                current = value;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                if (portrait != height > width) { int w = width; width = height; height = w; }
            }
        }

        // For EngineLoop.Reset: back to the starting phone screen.
        internal static void ResetState()
        {
            current = ScreenOrientation.LandscapeLeft;
            SetResolution(1334, 750, true);
            sleepTimeout = SleepTimeout.SystemSetting;
            autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class Handheld
    {
        // This machine does not vibrate.
        public static void Vibrate() { }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This is a fixed value; Unity reports the device's own model.
        /// </summary>
        public static string deviceModel => "PC";
        public static string operatingSystem => Environment.OSVersion.ToString();
        /// <summary>
        /// This is a fixed value; Unity reports the graphics API actually in use.
        /// </summary>
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Direct3D11;
    }
}
