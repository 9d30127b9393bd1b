// Stand-in for UnityEngine.GameObject: components, the active flag, Find, messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active_self = true, keep_on_load, is_asset;
        public int layer;
        /// <summary>
        /// Any string is taken here; Unity throws when a tag that is not defined in the project is
        /// assigned.
        /// </summary>
        public string tag = "Untagged";
        public bool isStatic;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            is_asset = Engine.building_asset || Engine.building_scene;
            if (Engine.building_scene && !Engine.building_asset) Engine.scene_pending.Add(this);
            transform = (Transform)AddComponentInternal(typeof(Transform), false);
            Engine.Register(this);
            foreach (var t in types) AddComponent(t);
        }
        internal GameObject(string name, bool no_transform)
        {
            this.name = name;
            is_asset = Engine.building_asset;
            Engine.Register(this);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active_self; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || is_asset) return false;
                for (var t = transform; t != null; t = t.parent)
                    if (!t.gameObject.active_self) return false;
                return true;
            }
        }
        /// <summary>
        /// Always the active scene here; Unity gives the scene the object is in, which differs when
        /// several scenes are loaded.
        /// </summary>
        public UnityEngine.SceneManagement.Scene scene { get { return SceneManagement.SceneManager.GetActiveScene(); } }

        public void SetActive(bool value)
        {
            if (active_self == value) return;
            var before = Engine.ActiveBehaviours(this);
            active_self = value;
            Engine.ActivationChanged(this, before);
            if (value && activeInHierarchy) foreach (var anim in GetComponentsInChildren<Animator>()) anim.Restart();
        }

        public bool CompareTag(string t) { return tag == t; }

        internal Component AddComponentInternal(Type t, bool wake)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            c.game_object = this;
            c.name = name;
            if (t == typeof(Transform) || t.IsSubclassOf(typeof(Transform)))
            {
                if (transform != null) { components.Remove(transform); transform.destroyed = true; }   // a RectTransform takes the Transform's place
                transform = (Transform)c;
            }
            components.Add(c);
            if (wake) Engine.Added(c);
            return c;
        }
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent req in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            return AddComponentInternal(t, true);
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type t) { return components.FirstOrDefault(c => !c.destroyed && t.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public Component[] GetComponents(Type t) { return components.Where(c => !c.destroyed && t.IsInstanceOfType(c)).ToArray(); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> into) { into.Clear(); into.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return transform.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type t, bool includeInactive = false) { return transform.GetComponentInChildren(t, includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transform.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> into) { into.Clear(); into.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>() { return transform.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return transform.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string method, SendMessageOptions options) { SendMessage(method, null, options); }
        public void SendMessage(string method, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) received |= Messages.Send(mb, method, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }
        public void SendMessageUpwards(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // options is ignored here, so a message with no receiver anywhere up the chain logs
            // nothing; Unity logs an error for RequireReceiver.
            for (var t = transform; t != null; t = t.parent) t.gameObject.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string method) { BroadcastMessage(method, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string method, object value) { BroadcastMessage(method, value, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string method, SendMessageOptions options) { BroadcastMessage(method, null, options); }
        public void BroadcastMessage(string method, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy && !is_asset) return;
            // Receivers are never required from here down, so RequireReceiver with no receiver
            // anywhere logs nothing, unlike Unity, which logs an error.
            SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.active_self) child.gameObject.BroadcastMessage(method, value, SendMessageOptions.DontRequireReceiver);
        }

        // "/a/b" starts at a root object; "a/b" (or "b") may start anywhere in the scene, as in Unity.
        public static GameObject Find(string path)
        {
            bool rooted = path.StartsWith("/");
            path = path.TrimStart('/');
            var parts = path.Split('/');
            foreach (var go in Engine.Roots())
            {
                if (go.name != parts[0]) continue;
                var t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            if (!rooted)
                foreach (var go in Engine.SceneObjects())
                {
                    if (go.name != parts[0] || !go.activeInHierarchy) continue;
                    var t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        /// <summary>
        /// A tag that is not defined just finds nothing here; Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }

        /// <summary>
        /// The object gets an empty mesh and no collider; Unity's primitives have the shape's mesh,
        /// a default material and a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = new Mesh();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        // The whole hierarchy is disabled first (OnDisable, while every object of it is still there), then destroyed.
        // As in Unity, a dying hierarchy (a destroyed object, or a scene's roots on unload) gets OnDisable,
        // while every object of it is still there, before any of it is destroyed.
        internal override void DoDestroy()
        {
            if (destroyed) return;
            DisableForDestroy();
            Teardown();
        }

        bool disabled_for_destroy;
        internal void DisableForDestroy()
        {
            if (destroyed || disabled_for_destroy) return;
            disabled_for_destroy = true;
            bool was_active = activeInHierarchy;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && was_active && mb.enabled && mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDisable", null, false);
            foreach (var child in transform.children.ToArray()) child.gameObject.DisableForDestroy();
        }

        void Teardown()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.Teardown();
            foreach (var c in components.ToArray())   // every OnDestroy first: one may still read its siblings
                if (c is MonoBehaviour mb2 && mb2.awoken) Messages.Send(mb2, "OnDestroy", null, false);
            foreach (var c in components.ToArray()) c.destroyed = true;
            destroyed = true;
            if (transform.parent != null) transform.parent.children.Remove(transform);
            Engine.Unregister(this);
        }
    }
}
