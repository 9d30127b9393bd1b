// Stand-in for UnityEngine.AssetBundle. No bundle files ship with the project and the format is Unity's own:
// LoadFromMemory gives an empty bundle, so every lookup falls through to Resources.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static AssetBundle LoadFromMemory(byte[] data) { return new AssetBundle { name = "bundle" }; }
        public bool Contains(string name) { return assets.ContainsKey(name.ToLowerInvariant()); }
        public string[] GetAllAssetNames() { return new List<string>(assets.Keys).ToArray(); }
        public T LoadAsset<T>(string name) where T : Object { return assets.TryGetValue(name.ToLowerInvariant(), out var o) ? o as T : null; }
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { var o = LoadAsset<T>(name); return o == null ? new T[0] : new[] { o }; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
