// Stand-in for the Unity engine (UnityEngine): Transform, with the engine's parent/child pose maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();
        Vector3 mLocalPosition = Vector3.zero;
        Quaternion mLocalRotation = Quaternion.identity;
        Vector3 mLocalScale = Vector3.one;

        public Vector3 localPosition { get => mLocalPosition; set => mLocalPosition = value; }
        public Quaternion localRotation { get => mLocalRotation; set => mLocalRotation = Quaternion.Normalize(value); }
        public Vector3 localScale { get => mLocalScale; set => mLocalScale = value; }
        public Vector3 localEulerAngles { get => mLocalRotation.eulerAngles; set => mLocalRotation = Quaternion.Euler(value); }

        public Transform parent { get => mParent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }
        public int childCount => mChildren.Count;
        public Transform GetChild(int i) => mChildren[i];
        public IEnumerator GetEnumerator() => mChildren.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, mParent)) return;
            for (Transform t = p; t != null; t = t.mParent)
                if (ReferenceEquals(t, this)) { Debug.LogError("Cannot make a transform a child of itself."); return; }
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            var before = Lifecycle.Collect(gameObject);
            mParent?.mChildren.Remove(this);
            mParent = p;
            p?.mChildren.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                mLocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            Lifecycle.Refresh(before);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;


        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in cur.mChildren) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public Vector3 position
        {
            get => mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition);
            set => mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation;
            set => localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale);
                return mParent == null ? m : Multiply(mParent.localToWorldMatrix, m);
            }
        }
        static Matrix4x4 Multiply(Matrix4x4 a, Matrix4x4 b)
        {
            float[,] x = ToArr(a), y = ToArr(b), r = new float[4, 4];
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) for (int k = 0; k < 4; k++) r[i, j] += x[i, k] * y[k, j];
            return new Matrix4x4
            {
                m00 = r[0, 0], m01 = r[0, 1], m02 = r[0, 2], m03 = r[0, 3], m10 = r[1, 0], m11 = r[1, 1], m12 = r[1, 2], m13 = r[1, 3],
                m20 = r[2, 0], m21 = r[2, 1], m22 = r[2, 2], m23 = r[2, 3], m30 = r[3, 0], m31 = r[3, 1], m32 = r[3, 2], m33 = r[3, 3]
            };
        }
        static float[,] ToArr(Matrix4x4 m) => new float[,] { { m.m00, m.m01, m.m02, m.m03 }, { m.m10, m.m11, m.m12, m.m13 }, { m.m20, m.m21, m.m22, m.m23 }, { m.m30, m.m31, m.m32, m.m33 } };

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 w = mLocalRotation * Vector3.Scale(mLocalScale, p) + mLocalPosition;
            return mParent == null ? w : mParent.TransformPoint(w);
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 l = mParent == null ? p : mParent.InverseTransformPoint(p);
            l = Quaternion.Inverse(mLocalRotation) * (l - mLocalPosition);
            return new Vector3(Div(l.x, mLocalScale.x), Div(l.y, mLocalScale.y), Div(l.z, mLocalScale.z));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        /// <summary>The world box around local bounds: its eight corners through the world matrix.</summary>
        internal Bounds TransformBounds(Bounds l)
        {
            var b = new Bounds(TransformPoint(l.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(TransformPoint(l.center + Vector3.Scale(l.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(Vector3 t, Space s) { if (s == Space.World) position += t; else position += TransformDirection(t); }
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Translate(Vector3 t, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(t) : t; }
        public void Rotate(Vector3 e) => Rotate(e, Space.Self);
        public void Rotate(Vector3 e, Space s)
        {
            Quaternion q = Quaternion.Euler(e);
            if (s == Space.Self) localRotation = mLocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space s)
        {
            if (s == Space.Self) localRotation = mLocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform t) => LookAt(t.position, Vector3.up);
        public void LookAt(Vector3 p) => LookAt(p, Vector3.up);
        public void LookAt(Vector3 p, Vector3 worldUp) { Vector3 d = p - position; if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d, worldUp); }
    }
}
