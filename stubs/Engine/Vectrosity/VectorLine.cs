// Stand-in for Vectrosity's VectorLine: keeps a line's points, width and look on a GameObject of its own; draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Discrete, Points }

    public enum Joins { None, Fill }

    public class VectorLine
    {
        readonly GameObject lineObject;
        readonly Dictionary<int, float> segmentWidths = new Dictionary<int, float>();
        readonly LineType lineType;
        readonly float lineWidth;

        public List<Vector2> points2 { get; set; }
        public List<Vector3> points3 { get; set; }
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Joins joins { get; set; } = Joins.None;
        public RectTransform rectTransform => (RectTransform)lineObject.transform;

        public VectorLine(string name, List<Vector2> points, float width, LineType lineType) : this(name, width, lineType) { points2 = points; }

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType) : this(name, width, lineType) { points3 = points; }

        VectorLine(string name, float width, LineType lineType)
        {
            lineObject = new GameObject(name);
            lineWidth = width;
            this.lineType = lineType;
        }

        public void SetCanvas(GameObject canvas) => lineObject.transform.SetParent(canvas.transform, false);

        // Width of one segment (a pair of points for Discrete lines).
        public void SetWidth(float width, int index) => segmentWidths[index] = width;

        // Nothing is drawn: the points and look are kept for whoever reads them.
        public void Draw() { }

        public void Draw3D() { }
    }
}
