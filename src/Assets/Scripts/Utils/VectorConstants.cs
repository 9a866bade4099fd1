/*
 * Names nine normalized positions on a unit square (corners, edge midpoints and centre), with x
 * going from 0 at left to 1 at right and y from 0 at bottom to 1 at top.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    class VectorConstants
    {
        /// <summary>
        /// These fields are static but not readonly, so assigning to one changes it for every later
        /// reader.
        /// </summary>
        public static Vector2 Center_Center = new Vector2(0.5f, 0.5f);
        public static Vector2 Center_Top = new Vector2(0.5f, 1);
        public static Vector2 Center_Bottom = new Vector2(0.5f, 0);
        public static Vector2 Left_Center = new Vector2(0, 0.5f);
        public static Vector2 Left_Top = new Vector2(0, 1);
        public static Vector2 Left_Bottom = new Vector2(0, 0);
        public static Vector2 Right_Center = new Vector2(1, 0.5f);
        public static Vector2 Right_Top = new Vector2(1, 1);
        public static Vector2 Right_Bottom = new Vector2(1, 0);
    }
}
