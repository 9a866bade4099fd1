/*
 * Static checks of Application.platform that tell which runtime the app is on, each answering true
 * or false from a single comparison with no cached state.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    class PlatformUtil
    {
        public static bool isAndroid()
        {
            bool result = false;
            result = Application.platform == RuntimePlatform.Android;
            return result;
        }

        public static bool isWin()
        {
            bool result = false;
            // Counts both the Windows editor and a Windows standalone player as Windows.
            result = Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer;
            return result;
        }

        public static bool isIOS()
        {
            bool result = false;
            result = Application.platform == RuntimePlatform.IPhonePlayer;
            return result;
        }

        public static bool isIpad()
        {
            return false;
        }

        public static bool isMacOS()
        {
            // The macOS player, the macOS editor and the dashboard player value all count as
            // macOS.
            return Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXDashboardPlayer;
        }
    }
}
