// Stand-in for UnityEngine's Transform: a plain engine replacement written from src/'s callers.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal List<Transform> childList = new List<Transform>();
        private Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        protected internal Transform() { }

        internal void CopyFrom(Transform old)
        {
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
            parentRef = old.parentRef;
            childList = old.childList;
            if (parentRef != null) parentRef.childList[parentRef.childList.IndexOf(old)] = this;
            foreach (Transform c in childList) c.parentRef = this;
            old.destroyed = true;
        }

        public Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }

        public Vector3 position
        {
            get => parentRef != null ? parentRef.TransformPoint(localPositionValue) : localPositionValue;
            set => localPositionValue = parentRef != null ? parentRef.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentRef != null ? parentRef.rotation * localRotationValue : localRotationValue;
            set => localRotationValue = parentRef != null ? Quaternion.Inverse(parentRef.rotation) * value : value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentRef != null ? Vector3.Scale(parentRef.lossyScale, localScaleValue) : localScaleValue;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localRotationValue * Vector3.Scale(localScaleValue, p) + localPositionValue;
            return parentRef != null ? parentRef.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentRef != null ? parentRef.InverseTransformPoint(p) : p;
            v = Quaternion.Inverse(localRotationValue) * (v - localPositionValue);
            return new Vector3(Div(v.x, localScaleValue.x), Div(v.y, localScaleValue.y), Div(v.z, localScaleValue.z));
        }

        private static float Div(float a, float b) => b == 0 ? 0 : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(float x, float y, float z) => position += TransformDirection(new Vector3(x, y, z));

        public Transform parent => parentRef;
        public Transform root { get { Transform t = this; while (t.parentRef != null) t = t.parentRef; return t; } }
        public int childCount => childList.Count;
        public Transform GetChild(int index) => childList[index];
        /// <summary>
        /// A root transform always reports 0 here, unlike Unity, which gives its index among the
        /// scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentRef != null ? parentRef.childList.IndexOf(this) : 0;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (parentRef == p) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentRef?.childList.Remove(this);
            parentRef = p;
            p?.childList.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (p != null) gameObject.isAsset = p.gameObject.isAsset;
            if (!gameObject.isAsset) Engine.Activate(gameObject);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.childList.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentRef) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() => childList.ToArray().GetEnumerator();

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform c in childList.ToArray())
                foreach (Transform d in c.SelfAndDescendants()) yield return d;
        }
    }
}
