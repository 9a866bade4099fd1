/*
 * Keeps a copy of the latest path points for the ball; StartDrawPath replaces the whole list and
 * renders nothing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 3D 谱面游戏里小球的路径线（不绘制），StartDrawPath 换上新的路径点
/// </summary>
public class DrawPath : Singleton<DrawPath>
{
    private List<Vector3> pathPoints = new List<Vector3>();

    public void StartDrawPath(List<Vector3> points)
    {
        // A new list is built, so later edits to the caller's list do not change the stored path.
        pathPoints = new List<Vector3>(points);
    }
}
