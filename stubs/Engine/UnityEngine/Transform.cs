// Stand-in for Unity's Transform and RectTransform: parent and children, local and world position, rotation and scale, UI anchoring and size.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentValue;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; } = new Vector3(0f, 0f, 0f);
        public Quaternion localRotation { get; set; } = new Quaternion(0f, 0f, 0f, 1f);
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public int childCount { get { return children.Count; } }
        // in a scene or prefab made by the stand-in, a child that the code reaches by its place is made as Find makes one by name
        public Transform GetChild(int index)
        {
            while (gameObject.standIn && index >= children.Count && index >= 0) StandIn.MakeChild(this, gameObject.name + "Child" + children.Count);
            return children[index];
        }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        /// <summary>
        /// A root always reports 0 here, while Unity gives its place among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() { return parentValue != null ? parentValue.children.IndexOf(this) : 0; }
        public void SetSiblingIndex(int index)
        {
            // Roots are not reordered here; Unity moves them among the scene's root objects.
            if (parentValue == null) return;
            List<Transform> list = parentValue.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public bool IsChildOf(Transform other) { for (Transform t = this; t != null; t = t.parentValue) if (t == other) return true; return false; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue) return;
            Vector3 pos = position; Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentRaw(p);
            // Only position and rotation are kept; Unity also adjusts localScale so the world
            // scale stays, so under a parent of scale 2 Unity would halve it.
            if (worldPositionStays) { position = pos; rotation = rot; }
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive) gameObject.ActiveChanged(nowActive);
        }
        internal void SetParentRaw(Transform p)
        {
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
        }
        public void DetachChildren() { foreach (Transform c in children.ToArray()) c.SetParent(null); }

        // path lookup; in a scene or prefab made by the stand-in a missing object is made (the scene would hold it),
        // unless a part of the path is a name that the app gives to objects it makes (StandIn.AppMade)
        public Transform Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return this;
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.gameObject.name == part && !c.destroyed) { next = c; break; }
                if (next == null)
                {
                    if (!gameObject.standIn || StandIn.AppMade(path.Split('/'))) return null;
                    next = StandIn.MakeChild(t, part);
                }
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }
        internal Transform FindActiveChild(string name)
        {
            foreach (Transform c in children) if (c.gameObject.name == name && c.gameObject.activeSelf) return c;
            return null;
        }

        public Vector3 lossyScale { get { return parentValue == null ? localScale : Mul(parentValue.lossyScale, localScale); } }
        public Quaternion rotation
        {
            get { return parentValue == null ? localRotation : QMul(parentValue.rotation, localRotation); }
            set { localRotation = parentValue == null ? value : QMul(QInv(parentValue.rotation), value); }
        }
        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }
        public Vector3 TransformPoint(Vector3 p) { return Add(position, Rotate(rotation, Mul(lossyScale, p))); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 local = Rotate(QInv(rotation), Sub(p, position));
            return new Vector3(s.x != 0 ? local.x / s.x : 0, s.y != 0 ? local.y / s.y : 0, s.z != 0 ? local.z / s.z : 0);
        }
        public Vector3 localEulerAngles { get { return ToEuler(localRotation); } set { localRotation = FromEuler(value); } }
        public Vector3 eulerAngles { get { return ToEuler(rotation); } set { rotation = FromEuler(value); } }
        public void Rotate(Vector3 eulers) { localRotation = QMul(localRotation, FromEuler(eulers)); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        /// <summary>
        /// The delta is added straight to localPosition, whereas Unity's default Space.Self moves
        /// along the object's own rotated axes; for example, an object turned 90 degrees about y
        /// and moved by (1,0,0) goes along world -z in Unity, but along its parent's x here.
        /// </summary>
        public void Translate(Vector3 delta) { localPosition = Add(localPosition, delta); }
        public Vector3 up { get { return Rotate(rotation, new Vector3(0, 1, 0)); } }
        public Vector3 right { get { return Rotate(rotation, new Vector3(1, 0, 0)); } }
        public Vector3 forward { get { return Rotate(rotation, new Vector3(0, 0, 1)); } }

        // small vector and quaternion helpers over the value types' fields
        static Vector3 Add(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        static Vector3 Sub(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        static Quaternion QMul(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }
        static Quaternion QInv(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
        static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            Quaternion r = QMul(QMul(q, new Quaternion(v.x, v.y, v.z, 0f)), QInv(q));
            return new Vector3(r.x, r.y, r.z);
        }
        // Unity's order: Z, then X, then Y
        internal static Quaternion FromEuler(Vector3 e)
        {
            double d = Math.PI / 360.0;
            Quaternion qx = new Quaternion((float)Math.Sin(e.x * d), 0f, 0f, (float)Math.Cos(e.x * d));
            Quaternion qy = new Quaternion(0f, (float)Math.Sin(e.y * d), 0f, (float)Math.Cos(e.y * d));
            Quaternion qz = new Quaternion(0f, 0f, (float)Math.Sin(e.z * d), (float)Math.Cos(e.z * d));
            return QMul(QMul(qy, qx), qz);
        }
        internal static Vector3 ToEuler(Quaternion q)
        {
            double sinx = 2.0 * (q.w * q.x - q.y * q.z);
            double x = Math.Abs(sinx) >= 1 ? Math.PI / 2 * Math.Sign(sinx) : Math.Asin(sinx);
            double y = Math.Atan2(2.0 * (q.w * q.y + q.x * q.z), 1 - 2.0 * (q.x * q.x + q.y * q.y));
            double z = Math.Atan2(2.0 * (q.w * q.z + q.x * q.y), 1 - 2.0 * (q.x * q.x + q.z * q.z));
            return new Vector3(Deg(x), Deg(y), Deg(z));
        }
        static float Deg(double r) { double d = r * 180.0 / Math.PI; d %= 360.0; if (d < 0) d += 360.0; if (d > 359.9995) d = 0; return (float)Math.Round(d, 4); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// This is read as localPosition's x and y, with anchors and parent size left out; in Unity
        /// the two differ once the anchor point is away from the parent's pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }

        // the size: the parent's size between the anchors plus sizeDelta
        Vector2 Size()
        {
            Vector2 size = sizeDelta;
            if (parentValue is RectTransform p)
            {
                Vector2 ps = p.Size();
                size = new Vector2(size.x + ps.x * (anchorMax.x - anchorMin.x), size.y + ps.y * (anchorMax.y - anchorMin.y));
            }
            return size;
        }
        public Rect rect { get { Vector2 s = Size(); return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }

        public Vector2 offsetMin
        {
            get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
            set
            {
                Vector2 old = offsetMin;
                float dx = value.x - old.x, dy = value.y - old.y;
                sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * (1 - pivot.x), anchoredPosition.y + dy * (1 - pivot.y));
            }
        }
        public Vector2 offsetMax
        {
            get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y)); }
            set
            {
                Vector2 old = offsetMax;
                float dx = value.x - old.x, dy = value.y - old.y;
                sizeDelta = new Vector2(sizeDelta.x + dx, sizeDelta.y + dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * pivot.x, anchoredPosition.y + dy * pivot.y);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = parentValue is RectTransform p ? p.Size() : new Vector2(0, 0);
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - ps.x * (anchorMax.x - anchorMin.x), sizeDelta.y);
            else sizeDelta = new Vector2(sizeDelta.x, size - ps.y * (anchorMax.y - anchorMin.y));
        }
        public enum Axis { Horizontal, Vertical }
    }
}
