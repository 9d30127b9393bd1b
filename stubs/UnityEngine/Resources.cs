// Stand-in for UnityEngine.Resources. Data files are read from the Resources folders under Application.dataPath,
// as Unity does; prefabs and assets that a scene would hold are made by builders the project registers
// (Resources.Register); missing art (textures, sprites, sounds, fonts, materials) is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Func<Object>> builders = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static List<string> roots;
        static readonly HashSet<Type> art = new HashSet<Type> { typeof(Texture), typeof(Texture2D), typeof(Sprite), typeof(AudioClip), typeof(Font), typeof(Material), typeof(Shader) };

        public static void Register(string path, Func<Object> build) { builders[path] = build; loaded.Remove(path); }
        internal static void Reset() { loaded.Clear(); roots = null; }

        static IEnumerable<string> Roots()
        {
            if (roots == null)
                roots = Directory.Exists(Application.dataPath)
                    ? Directory.GetDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories).OrderBy(d => d).ToList()
                    : new List<string>();
            return roots;
        }
        static string FindFile(string path)
        {
            foreach (var root in Roots())
            {
                var dir = FindDirectory(root, Path.GetDirectoryName(path) ?? "");
                if (dir == null) continue;
                var name = Path.GetFileName(path);
                var hit = Directory.GetFiles(dir).Where(f => !f.EndsWith(".cs") && !f.EndsWith(".meta"))
                    .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase));
                if (hit != null) return hit;
            }
            return null;
        }

        // Unity's resource paths ignore case ("Synth/songs" and "synth/patches" share a folder).
        static string FindDirectory(string root, string relative)
        {
            var dir = root;
            foreach (var part in relative.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                dir = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return dir;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            string key = path + "|" + type.Name;
            if (loaded.TryGetValue(key, out var o) && o) return o;
            if (builders.TryGetValue(path, out var build))
            {
                o = Engine.BuildAsset(build);
                if (o != null && !type.IsInstanceOfType(o) && o is GameObject g) o = g.GetComponent(type);
                return loaded[key] = o;
            }
            var file = FindFile(path);
            if (file != null && (type == typeof(Object) || type == typeof(TextAsset)) && !IsArt(file))
                return loaded[key] = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            if (file != null && file.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) && (type == typeof(AudioClip) || type == typeof(Object)))
                return loaded[key] = Wav.Read(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file));
            // For art types, Unity's Load gives null when no asset exists at the path, but this
            // stub returns a cached blank placeholder named after the path, even when no file is
            // found.
            if (art.Contains(type) || file != null && IsArt(file) && type == typeof(Object))
                return loaded[key] = Placeholder(type == typeof(Object) ? typeof(Texture2D) : type, Path.GetFileName(path));
            return null;
        }
        static bool IsArt(string file)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            return ext == ".png" || ext == ".jpg" || ext == ".wav" || ext == ".ogg" || ext == ".mp3" || ext == ".ttf";
        }

        // A blank stand-in for missing art: an opaque white 32x32 texture or sprite, a silent four-second clip.
        public static Object Placeholder(Type type, string name)
        {
            Object o;
            if (type == typeof(Sprite)) { var t = new Texture2D(32, 32) { name = name }; t.Fill(Color.white); o = Sprite.Create(t, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 1); }
            else if (type == typeof(Texture2D) || type == typeof(Texture)) { var t = new Texture2D(32, 32); t.Fill(Color.white); o = t; }
            else if (type == typeof(AudioClip)) o = AudioClip.Create(name, 4 * 44100, 1, 44100, false);
            else if (type == typeof(Material)) o = new Material((Shader)null);
            else o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static Object[] LoadAll(string path, Type type)
        {
            var found = new List<Object>();
            var names = new HashSet<string>();
            string prefix = path.TrimEnd('/') + "/";
            foreach (var b in builders.Keys.ToList())
                if (b.StartsWith(prefix) || b == path)
                {
                    var o = Load(b, type);
                    if (o != null) found.Add(o);
                    names.Add(Path.GetFileName(b));
                }
            foreach (var root in Roots())
            {
                var dir = Path.Combine(root, path);
                if (!Directory.Exists(dir)) continue;
                foreach (var f in Directory.GetFiles(dir).Where(f => !f.EndsWith(".cs") && !f.EndsWith(".meta")).OrderBy(f => f))
                {
                    var name = Path.GetFileNameWithoutExtension(f);
                    if (!names.Add(name)) continue;
                    var o = Load(Path.Combine(path, name), type);
                    if (o != null) found.Add(o);
                }
            }
            // A sprite sheet whose image is missing: Unity keeps the names of its sprites in the image's .meta file
            // (TextureImporter, spriteSheet: sprites: - name: ...); each named sprite is a blank placeholder.
            if (art.Contains(type) || type == typeof(Object))
                foreach (var root in Roots())
                {
                    var dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
                    if (!Directory.Exists(dir)) continue;
                    foreach (var meta in Directory.GetFiles(dir, Path.GetFileName(path) + ".*.meta"))
                    {
                        bool in_sprites = false;
                        foreach (var line in File.ReadAllLines(meta))
                        {
                            var t = line.Trim().TrimStart('-').Trim();
                            if (t == "sprites:") in_sprites = true;
                            else if (in_sprites && t.StartsWith("name:") && names.Add(t.Substring(5).Trim()))
                                found.Add(Placeholder(type == typeof(Object) ? typeof(Sprite) : type, t.Substring(5).Trim()));
                        }
                    }
                }
            return found.ToArray();
        }
        /// <summary>
        /// Unity unloads the asset from memory, but this stub's body is empty and the object stays
        /// live, including in the cache behind Load.
        /// </summary>
        public static void UnloadAsset(Object o) { }
        /// <summary>
        /// Unity unloads unused assets in the background, but this stub unloads nothing and returns
        /// an operation that is already done, with progress 1.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1 }; }
        /// <summary>
        /// Unity loads in the background and isDone starts false, but this stub loads synchronously
        /// through Load&lt;T&gt; and returns a request that is already complete.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { asset = Load<T>(path), isDone = true, progress = 1 }; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; progress = 1; completed?.Invoke(this); }
    }
    public class ResourceRequest : AsyncOperation { public Object asset { get; internal set; } }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(string type) { return CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(type)).First(t => t != null)); }
        public static ScriptableObject CreateInstance(Type t)
        {
            var so = (ScriptableObject)Activator.CreateInstance(t, true);
            so.name = "";
            Messages.SendPlain(so, "Awake");
            Messages.SendPlain(so, "OnEnable");
            return so;
        }
    }
}
