// Stand-in for the Unity engine: Transform and RectTransform (a real hierarchy, positions kept and composed).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a parent-child tree of local position, rotation and scale; world values are composed
    /// through the parent chain on each read and divided back through it on each write, and
    /// reparenting can keep the world pose.
    /// </summary>
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentF;
        internal readonly List<Transform> kids = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        /// <summary>
        /// Nothing here ever sets hasChanged, unlike Unity, which sets it to true whenever the
        /// transform changes.
        /// </summary>
        public bool hasChanged { get; set; }

        public Transform parent { get => parentF; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentF)) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            parentF?.kids.Remove(this);
            parentF = p;
            p?.kids.Add(this);
            if (worldPositionStays) { position = wp; rotation = wr; var ps = p == null ? Vector3.one : p.lossyScale; localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z)); }
            if (go != null && !go.destroyed) Engine.Refresh(go);
        }
        static float Div(float a, float b) => b == 0 ? a : a / b;

        public Vector3 position
        {
            get => parentF == null ? localPosition : parentF.TransformPoint(localPosition);
            set => localPosition = parentF == null ? value : parentF.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentF == null ? localRotation : parentF.rotation * localRotation;
            set => localRotation = parentF == null ? value : Quaternion.Inverse(parentF.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentF == null ? localScale : Vector3.Scale(parentF.lossyScale, localScale);
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale; var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => rotation * Vector3.Scale(lossyScale, v);
        public void Translate(Vector3 v, Space s = Space.Self) => position += s == Space.Self ? TransformDirection(v) : v;
        public void Translate(float x, float y, float z, Space s = Space.Self) => Translate(new Vector3(x, y, z), s);
        public void Translate(Vector3 v, Transform relativeTo) => position += relativeTo ? relativeTo.TransformDirection(v) : v;
        public void Rotate(Vector3 euler, Space s = Space.Self) { var q = Quaternion.Euler(euler); if (s == Space.Self) localRotation = localRotation * q; else rotation = q * rotation; }
        public void Rotate(float x, float y, float z, Space s = Space.Self) => Rotate(new Vector3(x, y, z), s);
        public void Rotate(Vector3 axis, float angle, Space s = Space.Self) { var q = Quaternion.AngleAxis(angle, axis); if (s == Space.Self) localRotation = localRotation * q; else rotation = q * rotation; }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { if (target) LookAt(target.position); }
        public void LookAt(Vector3 p) => LookAt(p, Vector3.up);
        public void LookAt(Vector3 p, Vector3 up) { var d = p - position; if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d, up); }

        public int childCount => kids.Count;
        public Transform root { get { var t = this; while (t.parentF != null) t = t.parentF; return t; } }
        /// <summary>
        /// On a placeholder object, an index past the end makes new blank children until that index
        /// exists (below 1000), where Unity throws for an out-of-range index.
        /// </summary>
        public Transform GetChild(int i)
        {
            while (go.placeholder && i >= kids.Count && i < 1000) Engine.Blank("Child" + kids.Count, this);
            return kids[i];
        }
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                var next = part == ".." ? t.parentF : t.kids.Find(k => !k.go.destroyed && k.go.name == part);
                // Under a placeholder, a missing name makes a new child instead of giving null as
                // Unity does.
                if (next == null && t.go.placeholder) next = Engine.Blank(part, t).transform;
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) => Find(path);
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentF) if (t == p) return true; return false; }
        public int GetSiblingIndex() => parentF == null ? 0 : parentF.kids.IndexOf(this);
        public void SetSiblingIndex(int i)
        {
            if (parentF == null) return;
            parentF.kids.Remove(this);
            parentF.kids.Insert(Math.Max(0, Math.Min(i, parentF.kids.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void DetachChildren() { foreach (var k in kids.ToArray()) k.SetParent(null); }
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
        public Vector2 sizeDelta, anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
        /// <summary>
        /// Only sizeDelta and pivot shape the rect here; Unity also adds the anchor spread times
        /// the parent's size.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size) { if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size; }
        /// <summary>
        /// The inset is ignored and the anchors are not moved; Unity anchors the rect to that edge
        /// and places it at the inset.
        /// </summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size) => SetSizeWithCurrentAnchors(edge <= Edge.Right ? Axis.Horizontal : Axis.Vertical, size);
        public void GetLocalCorners(Vector3[] c)
        {
            var r = rect;
            c[0] = new Vector3(r.xMin, r.yMin); c[1] = new Vector3(r.xMin, r.yMax); c[2] = new Vector3(r.xMax, r.yMax); c[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] c) { GetLocalCorners(c); for (int i = 0; i < 4; i++) c[i] = TransformPoint(c[i]); }
        public void ForceUpdateRectTransforms() { }
    }
}
