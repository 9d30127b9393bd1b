// Instantiate as Unity does it: a new object per component, its serialized fields (public or [SerializeField],
// lists, arrays and [Serializable] classes deep-copied) taken from the original, and references to objects
// inside the copied hierarchy pointed at their copies. Private unserialized fields keep their initial values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Action<Transform> place)
        {
            if (original is GameObject go) return CloneGameObject(go, parent, worldPositionStays, place);
            if (original is Component c)
            {
                var copy = CloneGameObject(c.gameObject, parent, worldPositionStays, place);
                return copy.GetComponents(c.GetType())[Array.IndexOf(c.gameObject.GetComponents(c.GetType()), c)];
            }
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<object, object>());
                copy.name = so.name + "(Clone)";
                Messages.SendPlain(copy, "Awake");
                Messages.SendPlain(copy, "OnEnable");
                return copy;
            }
            var o = (Object)original.CloneShallow();
            o.id = new Object().id;
            return o;
        }

        static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, Action<Transform> place)
        {
            var map = new Dictionary<object, object>();
            bool was = Engine.building_asset;
            Engine.building_asset = true;   // no messages until the copy is complete
            GameObject copy;
            try { copy = Copy(original, map); }
            finally { Engine.building_asset = was; }
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            copy.name = original.name + "(Clone)";
            var root_t = copy.transform;
            if (parent != null)
            {
                if (worldPositionStays) { var p = root_t.position; var r = root_t.rotation; root_t.parent_t = parent; parent.children.Add(root_t); root_t.position = p; root_t.rotation = r; }
                else { root_t.parent_t = parent; parent.children.Add(root_t); }
            }
            place?.Invoke(root_t);
            MarkScene(copy, was);
            if (!was && copy.activeInHierarchy)
                Engine.ActivationChanged(copy, new List<MonoBehaviour>());
            return copy;
        }
        static void MarkScene(GameObject go, bool asset)
        {
            go.is_asset = asset;
            foreach (var t in go.transform.children) MarkScene(t.gameObject, asset);
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> map)
        {
            var copy = new GameObject(original.name, true);
            copy.active_self = original.active_self;
            copy.layer = original.layer;
            copy.tag = original.tag;
            map[original] = copy;
            foreach (var c in original.components)
            {
                if (c.destroyed) continue;
                var nc = copy.AddComponentInternal(c.GetType(), false);
                map[c] = nc;
                if (c is Transform t)
                {
                    var nt = (Transform)nc;
                    nt.localPosition = t.localPosition; nt.localRotation = t.localRotation; nt.localScale = t.localScale;
                }
                else if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
            }
            foreach (var child in original.transform.children)
            {
                var cc = Copy(child.gameObject, map);
                cc.transform.parent_t = copy.transform;
                copy.transform.children.Add(cc.transform);
            }
            return copy;
        }

        internal static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        static IEnumerable<FieldInfo> Fields(Type t, Type stop)
        {
            for (var type = t; type != null && type != stop && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            Type stop = from is Transform ? typeof(Transform) : from is MonoBehaviour ? typeof(MonoBehaviour) : from is ScriptableObject ? typeof(ScriptableObject) : from is Component ? typeof(Component) : typeof(object);
            foreach (var f in Fields(from.GetType(), stop))
                if (Serialized(f) || from is Component && !(from is MonoBehaviour)) f.SetValue(to, CopyValue(f.GetValue(from), map, f.FieldType));
        }

        static object CopyValue(object v, Dictionary<object, object> map, Type declared)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, t.GetElementType()), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) nl.Add(CopyValue(x, map, t.GetGenericArguments()[0]));
                return nl;
            }
            if (t.IsValueType || t.GetCustomAttribute<SerializableAttribute>() != null && !(v is IEnumerable))
            {
                object copy;
                try { copy = t.IsValueType ? v : Activator.CreateInstance(t, true); } catch (MissingMethodException) { return v; }
                foreach (var f in Fields(t, typeof(object)))
                    if (!f.IsStatic && !f.IsInitOnly && !f.IsLiteral) f.SetValue(copy, CopyValue(f.GetValue(v), map, f.FieldType));
                return copy;
            }
            // Any other object, such as an instance of a class without [Serializable] or a
            // dictionary, is handed over as the same reference, so original and copy share it;
            // Unity does not serialize such fields and leaves the copy with its own initial value.
            return v;
        }
    }
}
