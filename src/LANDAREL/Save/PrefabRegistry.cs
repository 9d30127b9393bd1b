/*
 * Maps asset base names, such as a name ending in .asset, to Unity objects so they can be looked
 * up by name. Instance loads the registry asset from Resources once and then reuses it. Set writes
 * an entry and applies the override list again, so overridden names keep their override objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LANDAREL
{
    public class PrefabRegistry : ScriptableObject
    {
        public StringToObjDict basename_to_asset;
        public List<RegisterPrefabOverride> overrides = new List<RegisterPrefabOverride>();
        public List<string> file_extensions = new List<string>();
        public List<string> exclude_dirs = new List<string>();
        public string asset_root_path = "Assets/";

        private static PrefabRegistry instance = null;

        public static PrefabRegistry Instance
        {
            get
            {
                if (instance == null)
                    instance = Resources.Load("prefab_registry") as PrefabRegistry;
                return instance;
            }
        }

        private bool IsDirExcluded(string path)
        {
            // Substring match: a path is excluded if any listed entry appears anywhere in it.
            foreach (string dir in exclude_dirs)
            {
                if (path.Contains(dir))
                    return true;
            }
            return false;
        }

        private void ApplyOverrides()
        {
            foreach (RegisterPrefabOverride entry in overrides)
            {
                // Each override replaces whatever is stored under its filename and logs when it
                // replaces an existing entry.
                if (basename_to_asset.ContainsKey(entry.filename))
                    Debug.Log(string.Format("{0}: Overriding {1} with {2}", entry.filename, basename_to_asset[entry.filename], entry.obj));
                basename_to_asset[entry.filename] = entry.obj;
            }
        }

        public Object Get(string base_name)
        {
            Object asset;
            // A missing name logs an error and returns null.
            if (!basename_to_asset.TryGetValue(base_name, out asset))
                Debug.LogError(string.Format("Couldn't find prefab '{0}'", base_name));
            return asset;
        }

        public T Get<T>(string base_name) where T : Object
        {
            // A wrong type gives null through the as cast.
            return Get(base_name) as T;
        }

        public void Set(string base_name, Object obj)
        {
            Object existing = null;
            basename_to_asset.TryGetValue(base_name, out existing);
            // An unchanged value skips both the write and the override pass.
            if (existing != obj)
            {
                basename_to_asset[base_name] = obj;
                ApplyOverrides();
            }
        }

        [System.Serializable]
        public class StringToObjDict : SerializableDictionary<string, Object>
        {
        }
    }
}
