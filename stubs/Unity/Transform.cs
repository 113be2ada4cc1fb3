// Stand-in for UnityEngine (Unity engine): Transform, the parent/child tree and its maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only Self is defined here; Unity's Space also has World.
    /// </summary>
    public enum Space { Self }

    public class Transform : Component, IEnumerable
    {
        private Transform parentT;
        private readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal Transform() { }

        /// <summary>
        /// Read-only here; in Unity parent can also be assigned, which acts like SetParent(p,
        /// true).
        /// </summary>
        public Transform parent => parentT;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// Index-based, like Unity's, so a child removed meanwhile does not break the loop
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            var ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        /// The product of the scales up the tree (rotation skew ignored, as Unity's is approximate)
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentT == null ? q : parentT.TransformPoint(q);
        }
        public Vector3 TransformVector(Vector3 v)
        {
            var q = localRotation * Vector3.Scale(localScale, v);
            return parentT == null ? q : parentT.TransformVector(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = parentT == null ? p : parentT.InverseTransformPoint(p);
            return Unscale(Quaternion.Inverse(localRotation) * (q - localPosition));
        }
        private Vector3 Unscale(Vector3 v) => new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        /// <summary>
        /// relativeTo is ignored: the Euler rotation always post-multiplies localRotation. Unity
        /// does the same for Space.Self, but with Space.World it rotates about world axes.
        /// </summary>
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => localRotation = localRotation * Quaternion.Euler(eulers);

        /// A child by name, or a slash path of direct-child names; inactive children count
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentT) if (t == p) return true;
            return false;
        }
    }
}
