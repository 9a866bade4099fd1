// Stand-in for Unity's immediate-mode GUI and GL (GUI, GUILayout, GUILayoutOption, GL, ScaleMode): settings are kept, nothing is drawn.
namespace UnityEngine
{
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public static class GUI
    {
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
        /// <summary>
        /// Unity allows GUILayout calls only inside OnGUI and throws elsewhere; this stub accepts
        /// them anywhere.
        /// </summary>
        public static void BeginVertical(string style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
    }

    public static class GL
    {
        public static void InvalidateState() { }
    }
}
