// Stand-in for Unity's player loop. Unity runs this itself; here the runner and the tests call Engine.Frame().
// Each frame: FixedUpdate at 50 Hz, Start before the first Update, Update, coroutines, LateUpdate,
// the audio callbacks, end-of-frame coroutines, then Destroy and a pending scene load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroy_queue = new List<KeyValuePair<Object, float>>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        internal static bool building_asset, in_frame;
        static float fixed_accumulator;
        static bool initialised;
        internal static Action audio_frame = Speakers.Frame;

        class Invocation { public MonoBehaviour target; public string method; public float at, repeat; }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void Unregister(GameObject go) { objects.Remove(go); }
        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(o => !o.is_asset && !o.destroyed).ToList(); }
        internal static IEnumerable<GameObject> Roots() { return SceneObjects().Where(o => o.transform.parent == null); }
        public static GameObject[] RootObjects() { return Roots().ToArray(); }

        // Runs the [RuntimeInitializeOnLoadMethod] methods of every loaded assembly once, as Unity does at start.
        public static void Init()
        {
            if (initialised) return;
            initialised = true;
            // the game's scripts, as Unity loads them, even if the host has not touched one of their types yet
            try { Assembly.Load(new AssemblyName("Assembly-CSharp")); } catch (System.IO.IOException) { }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // only scripts (assemblies built against this engine) carry the attribute
                if (!asm.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                // The attribute's load type is ignored. Every marked method runs here at once, in
                // reflection order, while Unity runs each at its own stage (after the first scene
                // load by default).
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false).Length > 0) m.Invoke(null, null);
            }
        }

        // Makes prefab/asset objects: they are kept out of the scene and get no messages until instantiated.
        public static T BuildAsset<T>(Func<T> build)
        {
            bool was = building_asset;
            building_asset = true;
            try { return build(); } finally { building_asset = was; }
        }

        // Makes a scene's objects, then wakes them all together, as Unity does after loading a scene.
        internal static readonly List<GameObject> scene_pending = new List<GameObject>();
        internal static bool building_scene;
        internal static void BuildScene(Action build)
        {
            building_scene = true;
            try { build(); }
            finally { building_scene = false; }
            var made = scene_pending.ToList();
            scene_pending.Clear();
            foreach (var go in made) go.is_asset = false;
            foreach (var go in made)
                if (!go.destroyed && (go.transform.parent == null || !made.Contains(go.transform.parent.gameObject)))
                    ActivationChanged(go, new List<MonoBehaviour>());
        }

        // Everything back to an empty scene at time 0 (the tests start each case from here).
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) go.destroyed = true;
            objects.Clear(); coroutines.Clear(); destroy_queue.Clear(); invocations.Clear();
            fixed_accumulator = 0;
            Time.Reset();
            Input.Reset();
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            Speakers.Reset();
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb) || c.gameObject.is_asset || !c.gameObject.activeInHierarchy) return;
            Wake(mb);
        }
        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Messages.Send(mb, "Awake", null, false); }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Send(mb, "OnEnable", null, false);
        }

        internal static List<MonoBehaviour> ActiveBehaviours(GameObject go)
        {
            var list = new List<MonoBehaviour>();
            if (go.activeInHierarchy) Collect(go, list);
            return list;
        }
        static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            if (!go.active_self) return;
            foreach (var c in go.components) if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
            foreach (var t in go.transform.children) Collect(t.gameObject, list);
        }
        internal static void ActivationChanged(GameObject go, List<MonoBehaviour> before)
        {
            var after = ActiveBehaviours(go);
            foreach (var mb in before)
                if (!after.Contains(mb))
                {
                    if (mb.awoken && mb.enabled) Messages.Send(mb, "OnDisable", null, false);
                    StopCoroutines(mb, c => true);
                }
            foreach (var mb in after)
                if (!before.Contains(mb) && !mb.destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
        }

        static List<MonoBehaviour> Running()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects.ToArray())
                if (!go.is_asset && !go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed) list.Add(mb);
            if (execution_order.Count > 0) list = list.OrderBy(mb => ExecutionOrder(mb.GetType())).ToList();
            return list;
        }

        // The project's Script Execution Order settings: a script with a lower number gets Start, Update and the
        // other per-frame messages before the others (0 is the default); the project registers its values.
        static readonly Dictionary<Type, int> execution_order = new Dictionary<Type, int>();
        public static void SetExecutionOrder(Type script, int order) { execution_order[script] = order; }
        static int ExecutionOrder(Type t) { return execution_order.TryGetValue(t, out var o) ? o : 0; }
        static void Call(string message)
        {
            foreach (var mb in Running())
                if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Send(mb, message, null, false);
        }

        // One rendered frame of Time.frameDeltaTime (1/60 s unless the runner changes it).
        public static void Frame()
        {
            Init();
            in_frame = true;
            try
            {
                Time.BeginFrame();
                Graphics.drawn.Clear();
                Debug.drawn_lines.Clear();
                Input.BeginFrame();
                fixed_accumulator += Time.deltaTime;
                while (fixed_accumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
                {
                    fixed_accumulator -= Time.fixedDeltaTime;
                    Time.in_fixed = true;
                    Time.fixedTime += Time.fixedDeltaTime;
                    StartPending();
                    Call("FixedUpdate");
                    Physics2D.Step();
                    Time.in_fixed = false;
                    RunCoroutines(Coroutine.Wait.FixedUpdate);
                }
                StartPending();
                Call("Update");
                RunInvocations();
                RunCoroutines(Coroutine.Wait.Frame);
                Call("LateUpdate");
                audio_frame?.Invoke();
                RunCoroutines(Coroutine.Wait.EndOfFrame);
                Input.EndFrame();
                // Unity carries out destruction after the Update loop and before rendering, so
                // objects destroyed during Update are gone before WaitForEndOfFrame coroutines
                // resume. Here they are destroyed only after those coroutines have run.
                ProcessDestroys();
            }
            finally { in_frame = false; }
            SceneManagement.SceneManager.ProcessPending();
        }
        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        static void StartPending()
        {
            foreach (var mb in Running())
                if (!mb.started && mb.awoken)
                {
                    mb.started = true;
                    Messages.Send(mb, "Start", null, false);
                }
        }

        internal static void QueueDestroy(Object o, float at)
        {
            // Outside a frame, a due destroy happens at once, inside the call. Unity always delays
            // destruction until after the current Update loop.
            if (!in_frame && at <= Time.time) { o.DoDestroy(); return; }
            destroy_queue.Add(new KeyValuePair<Object, float>(o, at));
        }
        static void ProcessDestroys()
        {
            var due = destroy_queue.Where(d => d.Value <= Time.time).ToList();
            foreach (var d in due) destroy_queue.Remove(d);
            foreach (var d in due) d.Key.DoDestroy();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.ToArray()) if (c.owner == (object)owner && which(c)) { c.done = true; coroutines.Remove(c); }
        }
        static void RunCoroutines(Coroutine.Wait phase)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) { coroutines.Remove(c); continue; }
                if (c.owner != null && (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)) { c.done = true; coroutines.Remove(c); continue; }
                if (c.wait != phase && !(c.wait == Coroutine.Wait.Frame && phase == Coroutine.Wait.Frame)) continue;
                if (c.Ready()) Step(c);
            }
        }
        // A coroutine that throws is logged and ends; the frame goes on.
        static void Step(Coroutine c)
        {
            try { Advance(c); } catch (Exception e) { Debug.LogException(e); c.done = true; coroutines.Remove(c); }
        }
        static void Advance(Coroutine c)
        {
            if (c.nested != null && c.nested.Count > 0)
            {
                var inner = c.nested.Peek();
                if (!inner.MoveNext()) { c.nested.Pop(); if (c.nested.Count > 0) { Set(c, c.nested.Peek().Current); return; } }
                else { Set(c, inner.Current); return; }
            }
            if (!c.routine.MoveNext()) { c.done = true; coroutines.Remove(c); return; }
            Set(c, c.routine.Current);
        }
        static void Set(Coroutine c, object y)
        {
            c.wait = Coroutine.Wait.Frame; c.until = 0; c.custom = null; c.child = null; c.realtime = false;
            if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
            else if (y is WaitForEndOfFrame) c.wait = Coroutine.Wait.EndOfFrame;
            else if (y is WaitForFixedUpdate) c.wait = Coroutine.Wait.FixedUpdate;
            else if (y is CustomYieldInstruction cy) c.custom = cy;
            else if (y is Coroutine inner) c.child = inner;
            else if (y is IEnumerator e)
            {
                if (c.nested == null) c.nested = new Stack<IEnumerator>();
                c.nested.Push(e);
                Step(c);
            }
        }

        internal static void Invoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            invocations.Add(new Invocation { target = mb, method = method, at = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) { invocations.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour mb, string method) { return invocations.Any(i => i.target == (object)mb && (method == null || i.method == method)); }
        static void RunInvocations()
        {
            foreach (var i in invocations.ToArray())
            {
                if (i.target.destroyed) { invocations.Remove(i); continue; }
                if (i.at > Time.time || !i.target.isActiveAndEnabled) continue;
                if (i.repeat >= 0) i.at += Math.Max(i.repeat, 1e-4f); else invocations.Remove(i);
                Messages.Send(i.target, i.method, null, false);
            }
        }
    }

    // Finds and calls message methods (public or private, on the class or its bases), as Unity's messages do.
    internal static class Messages
    {
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
        internal static MethodInfo Find(Type t, string name)
        {
            var key = new KeyValuePair<Type, string>(t, name);
            if (cache.TryGetValue(key, out var m)) return m;
            for (var type = t; type != null && m == null; type = type.BaseType)
                m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return cache[key] = m;
        }
        internal static void SendPlain(object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m != null && m.GetParameters().Length == 0) m.Invoke(target, null);
        }
        internal static bool Send(MonoBehaviour mb, string name, object value, bool with_value)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { value };
            if (ps.Length == 1 && value == null && ps[0].ParameterType.IsValueType) args[0] = Activator.CreateInstance(ps[0].ParameterType);
            object result;
            try { result = m.Invoke(mb, args); }
            catch (TargetInvocationException thrown) { Debug.LogException(thrown.InnerException); return true; }   // logged, and the frame goes on
            if (result is IEnumerator e && (name == "Start" || with_value || name.StartsWith("On"))) mb.StartCoroutine(e);
            return true;
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, EndOfFrame, FixedUpdate }
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Stack<IEnumerator> nested;
        internal string method;
        internal bool done, realtime;
        internal Wait wait;
        internal float until;
        internal CustomYieldInstruction custom;
        internal Coroutine child;
        internal bool Ready()
        {
            if (until > 0 && Time.time < until) return false;
            if (custom != null && custom.keepWaiting) return false;
            if (child != null && !child.done) return false;
            return true;
        }
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }
}
