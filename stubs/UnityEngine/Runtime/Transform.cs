// Stand-in for UnityEngine (Unity engine core): Transform, the parent/child tree with local and world placement.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;
        internal Vector3? eulerHint;

        protected internal Transform() { }

        public Transform parent
        {
            get => parentT;
            set => SetParent(value, true);
        }

        internal Transform Root => parentT == null ? this : parentT.Root;

        public Vector3 localPosition
        {
            get => localPos;
            set => localPos = value;
        }

        public Quaternion localRotation
        {
            get => localRot;
            set { localRot = value; eulerHint = null; }
        }

        public Vector3 localScale
        {
            get => localScl;
            set => localScl = value;
        }

        public Vector3 localEulerAngles
        {
            get => eulerHint ?? localRot.eulerAngles;
            set { localRot = Quaternion.Euler(value); eulerHint = value; }
        }

        public Vector3 position
        {
            get => parentT == null ? localPos : parentT.TransformPoint(localPos);
            set => localPos = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; eulerHint = null; }
        }

        public Vector3 eulerAngles
        {
            get => parentT == null ? localEulerAngles : rotation.eulerAngles;
            set
            {
                if (parentT == null) localEulerAngles = value;
                else rotation = Quaternion.Euler(value);
            }
        }

        public Vector3 lossyScale => parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentT == null ? m : parentT.localToWorldMatrix * m;
            }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            p = localRot * Vector3.Scale(localScl, p) + localPos;
            return parentT == null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(localRot) * (p - localPos), localScl);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (parentT != null) v = parentT.InverseTransformVector(v);
            return Div(Quaternion.Inverse(localRot) * v, localScl);
        }

        private static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public void Rotate(Vector3 eulers) => localRotation = localRot * Quaternion.Euler(eulers);

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (!p) p = null;
            if (p == parentT || p != null && p.IsChildOf(this)) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool wasActive = go.activeInHierarchy;
            if (parentT != null) parentT.children.Remove(this);
            if (p == null) go.sceneHandle = parentT?.Root.go.sceneHandle ?? go.sceneHandle;
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScale = p == null ? ws : Div(ws, p.lossyScale);
            }
            if (wasActive != go.activeInHierarchy) EngineLoop.PropagateActive(go, !wasActive);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        private void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, whereas Unity also reorders root objects
            // within their scene.
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
        }

        internal bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentT)
            {
                if (t == p) return true;
            }
            return false;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal Transform ReplaceWith(Transform n)
        {
            n.go = go;
            n.objectName = objectName;
            n.parentT = parentT;
            n.localPos = localPos;
            n.localRot = localRot;
            n.localScl = localScl;
            n.children.AddRange(children);
            foreach (var c in children) c.parentT = n;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = n;
            go.components[go.components.IndexOf(this)] = n;
            go.tr = n;
            isDestroyed = true;
            return n;
        }
    }
}
