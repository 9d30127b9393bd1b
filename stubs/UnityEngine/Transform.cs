// Stand-in for UnityEngine.Transform: the hierarchy, Find by name and path, local and world placement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parent_t;
        internal List<Transform> children = new List<Transform>();
        Vector3 local_position;
        Quaternion local_rotation = Quaternion.identity;
        Vector3 local_scale = Vector3.one;
        public bool hasChanged { get; set; }

        public Vector3 localPosition { get { return local_position; } set { local_position = value; hasChanged = true; } }
        public Quaternion localRotation { get { return local_rotation; } set { local_rotation = value; hasChanged = true; } }
        public Vector3 localScale { get { return local_scale; } set { local_scale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return local_rotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parent_t == null ? local_position : parent_t.TransformPoint(local_position); }
            set { localPosition = parent_t == null ? value : parent_t.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parent_t == null ? local_rotation : parent_t.rotation * local_rotation; }
            set { localRotation = parent_t == null ? value : Quaternion.Inverse(parent_t.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// This multiplies the scales component by component and ignores the parents' rotations, so
        /// a rotated parent with non-uniform scale gives a different result than Unity, which
        /// derives the scale from the world matrix.
        /// </summary>
        public Vector3 lossyScale { get { return parent_t == null ? local_scale : Vector3.Scale(parent_t.lossyScale, local_scale); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Matrix4x4 localToWorldMatrix { get { var m = Matrix4x4.TRS(local_position, local_rotation, local_scale); return parent_t == null ? m : parent_t.localToWorldMatrix * m; } }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Transform parent { get { return parent_t; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.parent_t != null) t = t.parent_t; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parent_t) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            var before = Engine.ActiveBehaviours(gameObject);
            if (parent_t != null) parent_t.children.Remove(this);
            parent_t = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                if (p != null) { var ps = p.lossyScale; local_scale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z)); }
                else local_scale = scale;
            }
            Engine.ActivationChanged(gameObject, before);
        }
        static float Div(float a, float b) { return b == 0 ? a : a / b; }
        public void SetPositionAndRotation(Vector3 pos, Quaternion rot) { position = pos; rotation = rot; }
        public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null); }
        /// <summary>
        /// Unity gives a root's index among the scene's root objects, but this stub returns 0 for
        /// every root.
        /// </summary>
        public int GetSiblingIndex() { return parent_t == null ? 0 : parent_t.children.IndexOf(this); }
        /// <summary>
        /// Unity moves a root object among the scene's roots, but in this stub the call does
        /// nothing when there is no parent.
        /// </summary>
        public void SetSiblingIndex(int i) { if (parent_t == null) return; parent_t.children.Remove(this); parent_t.children.Insert(Mathf.Clamp(i, 0, parent_t.children.Count), this); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { if (parent_t != null) SetSiblingIndex(parent_t.children.Count); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parent_t) if (t == p) return true; return false; }

        public Transform Find(string path)
        {
            if (path.StartsWith("/")) { var root = GameObject.Find(path); return root != null ? root.transform : null; } // from the scene's roots
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                if (part == "") continue;
                if (part == "..") { t = t.parent_t; if (t == null) return null; continue; }
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = local_position + local_rotation * Vector3.Scale(local_scale, p);
            return parent_t == null ? local : parent_t.TransformPoint(local);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent_t != null) p = parent_t.InverseTransformPoint(p);
            var v = Quaternion.Inverse(local_rotation) * (p - local_position);
            return new Vector3(Div(v.x, local_scale.x), Div(v.y, local_scale.y), Div(v.z, local_scale.z));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }
        public Vector3 InverseTransformVector(Vector3 v) { return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero); }

        public void Translate(Vector3 d) { Translate(d, Space.Self); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Translate(Vector3 d, Space space) { position += space == Space.Self ? TransformDirection(d) : d; }
        public void Translate(Vector3 d, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(d) : d; }
        public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(float x, float y, float z, Space space) { Rotate(new Vector3(x, y, z), space); }
        public void Rotate(Vector3 euler, Space space)
        {
            var q = Quaternion.Euler(euler);
            if (space == Space.Self) localRotation = local_rotation * q; else rotation = q * rotation;
        }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space space)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (space == Space.Self) localRotation = local_rotation * q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 target) { LookAt(target, Vector3.up); }
        public void LookAt(Vector3 target, Vector3 up) { rotation = Quaternion.LookRotation(target - position, up); }

        public new T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public new Component GetComponentInChildren(Type t, bool includeInactive = false)
        {
            if (!includeInactive && !gameObject.activeInHierarchy && !gameObject.is_asset) return null;
            var c = gameObject.GetComponent(t);
            if (c != null) return c;
            foreach (var child in children)
            {
                c = child.GetComponentInChildren(t, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !gameObject.active_self) return;
            list.AddRange(gameObject.GetComponents<T>());
            foreach (var child in children) child.Collect(list, includeInactive);
        }
        /// <summary>
        /// Unity's GetComponentInParent&lt;T&gt;() skips inactive GameObjects, but this loop checks
        /// every ancestor whatever its active state.
        /// </summary>
        public new T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t.parent_t)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
        /// <summary>
        /// Unity leaves out inactive GameObjects when includeInactive is false, but this stub
        /// ignores includeInactive and collects from every ancestor.
        /// </summary>
        public new T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = this; t != null; t = t.parent_t) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }
    }
}
