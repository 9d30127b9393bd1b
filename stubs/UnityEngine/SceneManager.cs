// Stand-in for UnityEngine.SceneManagement. There are no scene files: the project registers one builder per
// scene name (SceneManager.RegisterScene), and LoadScene runs it as Unity loads a scene: the old scene's objects
// go (but those kept with DontDestroyOnLoad), the new ones are made, then all of them get Awake/OnEnable together.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string scene_name;
        internal int index;
        public string name { get { return scene_name; } }
        public int buildIndex { get { return index; } }
        public bool isLoaded { get { return scene_name != null && scene_name == SceneManager.active; } }
        public bool IsValid() { return scene_name != null && SceneManager.builders.ContainsKey(scene_name); }
        /// <summary>
        /// Unity returns only this scene's roots, but this stub returns Engine.RootObjects()
        /// whatever the scene, so objects kept with DontDestroyOnLoad are included.
        /// </summary>
        public GameObject[] GetRootGameObjects() { return Engine.RootObjects(); }
        public int rootCount { get { return Engine.RootObjects().Length; } }
        public static bool operator ==(Scene a, Scene b) { return a.scene_name == b.scene_name; }
        public static bool operator !=(Scene a, Scene b) { return a.scene_name != b.scene_name; }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return (scene_name ?? "").GetHashCode(); }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> order = new List<string>();
        internal static string active;
        static string pending;
        static AsyncOperation pending_op;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static void RegisterScene(string name, Action build) { if (!builders.ContainsKey(name)) order.Add(name); builders[name] = build; }
        internal static void Reset() { active = null; pending = null; pending_op = null; }
        public static int sceneCount { get { return active == null ? 0 : 1; } }
        public static int sceneCountInBuildSettings { get { return order.Count; } }

        static Scene Make(string name) { return new Scene { scene_name = name, index = order.IndexOf(name) }; }
        public static Scene GetActiveScene() { return Make(active); }
        public static Scene GetSceneByName(string name) { return Make(name); }
        /// <summary>
        /// In Unity, i picks among the loaded scenes, but this stub ignores i and always returns
        /// the active scene.
        /// </summary>
        public static Scene GetSceneAt(int i) { return Make(active); }
        public static bool SetActiveScene(Scene s) { return s.name == active; }

        public static void LoadScene(int index) { LoadScene(order[index]); }
        public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
        /// <summary>
        /// Unity keeps the open scenes for Additive, but this stub ignores mode: ProcessPending
        /// unloads every root not kept on load and reports LoadSceneMode.Single.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(name)) name = builders.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) ?? name; // names match in any case
            if (!builders.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            pending = name;
            if (!Engine.in_frame) ProcessPending();
        }
        public static AsyncOperation LoadSceneAsync(string name) { return LoadSceneAsync(name, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int index) { return LoadSceneAsync(order[index], LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            pending_op = new AsyncOperation { progress = 0.9f };
            LoadScene(name, mode);
            return pending_op;
        }

        internal static void ProcessPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            var old = GetActiveScene();
            var unloaded = Engine.RootObjects().Where(root => !root.keep_on_load).ToList();
            foreach (var root in unloaded) root.DisableForDestroy();    // the whole scene is disabled, then destroyed
            foreach (var root in unloaded) root.DoDestroy();
            if (old.name != null) sceneUnloaded?.Invoke(old);
            active = name;
            Time.level_load_time = Time.time;
            Engine.BuildScene(builders[name]);
            var op = pending_op;
            pending_op = null;
            activeSceneChanged?.Invoke(old, GetActiveScene());
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
            op?.Complete();
        }
    }
}
