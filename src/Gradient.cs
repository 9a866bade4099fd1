using UnityEngine;

/// <summary>
/// 文字的上下渐变色（UI 效果，不绘制）；全局类，遮住 UnityEngine.Gradient
/// </summary>
public class Gradient : MonoBehaviour
{
    /// <summary>
    /// Files that also need the engine type must write UnityEngine.Gradient in full.
    /// </summary>
    public Color TopColor = Color.white;
    public Color BottomColor = Color.black;
}
