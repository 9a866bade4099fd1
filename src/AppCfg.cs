/*
 * Holds global, mutable app settings: a debug flag, a bundle-mode flag and the version string.
 */
using UnityEngine;

public static class AppCfg {
	public static bool DebugMode = false;

    public static string AppVersion = "2.0.0.0";

    public static bool BundleMode = true;
}
