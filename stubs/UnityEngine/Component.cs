// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject game_object;
        public GameObject gameObject { get { return game_object; } }
        public Transform transform { get { return game_object.transform; } }
        public override string name { get { return game_object != null ? game_object.name : base.name; } set { if (game_object != null) game_object.name = value; else base.name = value; } }
        public string tag { get { return game_object.tag; } set { game_object.tag = value; } }

        public Component GetComponent(Type t) { return game_object.GetComponent(t); }
        public T GetComponent<T>() { return game_object.GetComponent<T>(); }
        public Component GetComponent(string type) { return game_object.GetComponent(type); }
        public bool TryGetComponent<T>(out T c) { return game_object.TryGetComponent(out c); }
        public Component[] GetComponents(Type t) { return game_object.GetComponents(t); }
        public T[] GetComponents<T>() { return game_object.GetComponents<T>(); }
        public void GetComponents<T>(List<T> into) { game_object.GetComponents(into); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return game_object.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type t, bool includeInactive = false) { return game_object.GetComponentInChildren(t, includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return game_object.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> into) { game_object.GetComponentsInChildren(includeInactive, into); }
        public void GetComponentsInChildren<T>(List<T> into) { game_object.GetComponentsInChildren(false, into); }
        public T GetComponentInParent<T>() { return game_object.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return game_object.GetComponentsInParent<T>(includeInactive); }
        public bool CompareTag(string t) { return game_object.CompareTag(t); }

        public void SendMessage(string method) { game_object.SendMessage(method); }
        public void SendMessage(string method, object value) { game_object.SendMessage(method, value); }
        public void SendMessage(string method, SendMessageOptions options) { game_object.SendMessage(method, options); }
        public void SendMessage(string method, object value, SendMessageOptions options) { game_object.SendMessage(method, value, options); }
        public void SendMessageUpwards(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { game_object.SendMessageUpwards(method, value, options); }
        public void BroadcastMessage(string method) { game_object.BroadcastMessage(method); }
        public void BroadcastMessage(string method, object value) { game_object.BroadcastMessage(method, value); }
        public void BroadcastMessage(string method, SendMessageOptions options) { game_object.BroadcastMessage(method, options); }
        public void BroadcastMessage(string method, object value, SendMessageOptions options) { game_object.BroadcastMessage(method, value, options); }

        internal override void DoDestroy()
        {
            if (destroyed) return;
            // Unity refuses to destroy a Transform and logs an error instead; this stub destroys
            // the whole GameObject.
            if (this is Transform) { game_object.DoDestroy(); return; }
            if (this is MonoBehaviour mb && mb.awoken)
            {
                if (mb.enabled && game_object.activeInHierarchy) Messages.Send(mb, "OnDisable", null, false);
                Messages.Send(mb, "OnDestroy", null, false);
            }
            destroyed = true;
            game_object.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool enabled_flag = true;
        public bool enabled
        {
            get { return enabled_flag; }
            set
            {
                if (enabled_flag == value) return;
                enabled_flag = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy)
                    Messages.Send(mb, value ? "OnEnable" : "OnDisable", null, false);
            }
        }
        public bool isActiveAndEnabled { get { return enabled_flag && game_object != null && game_object.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public bool useGUILayout = true;

        /// <summary>
        /// Unity will not start a coroutine on an inactive GameObject and logs an error instead.
        /// This stub starts the routine and runs it to its first yield anyway; it is dropped at the
        /// next coroutine pass.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine(string method) { return StartCoroutine(method, null); }
        public Coroutine StartCoroutine(string method, object value)
        {
            var m = Messages.Find(GetType(), method);
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            var c = StartCoroutine(routine);
            c.method = method;
            return c;
        }
        public void StopCoroutine(Coroutine c) { if (c != null) c.done = true; }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.routine == routine); }
        public void StopCoroutine(string method) { Engine.StopCoroutines(this, c => c.method == method); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

        public void Invoke(string method, float time) { Engine.Invoke(this, method, time, -1); }
        public void InvokeRepeating(string method, float time, float repeatRate) { Engine.Invoke(this, method, time, repeatRate); }
        public void CancelInvoke() { Engine.CancelInvoke(this, null); }
        public void CancelInvoke(string method) { Engine.CancelInvoke(this, method); }
        public bool IsInvoking(string method) { return Engine.IsInvoking(this, method); }
        public bool IsInvoking() { return Engine.IsInvoking(this, null); }

        public static void print(object message) { Debug.Log(message); }
    }
}
