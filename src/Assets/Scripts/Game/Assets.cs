/*
 * Resolves asset names to Unity objects by searching the asset bundles in the shared static list
 * first, and otherwise falling back to Resources. checkLoad turns a pending byte array into a
 * bundle and appends it to that list, so lookups only see that bundle after checkLoad has run. For
 * each bundle the loaders build a lowercase path of the form Assets/<bundle name>/<name>. The
 * Resources fallback strips the final extension from the name.
 */
using UnityEngine;
using System.Collections.Generic;

public class Assets
{
    /// <summary>
    /// Searched in list order by loadAll and load, and the first bundle that matches wins. While
    /// this is null, every lookup goes straight to Resources.
    /// </summary>
    public static List<AssetBundle> bundles = null;

    /// <summary>
    /// Bytes waiting for checkLoad. They are set back to null once turned into a bundle, so the
    /// same bytes are not loaded twice.
    /// </summary>
    public static byte[] decrypted_tape = null;
    public static bool loaded = false;

    static public void init(List<int> path = null)
    {
    }

    /// <summary>
    /// Meant to be polled: it does nothing until decrypted_tape is set, then loads it as a bundle,
    /// appends it and sets loaded.
    /// </summary>
    static public void checkLoad()
    {
        if (decrypted_tape != null)
        {
            // load in assets 
            AssetBundle new_bundle = AssetBundle.LoadFromMemory(decrypted_tape);
            // The bundle name becomes part of every lookup path built for this bundle, so its
            // assets must sit under that folder name, compared lowercased.
            new_bundle.name = "Less Cool Tapes";
            bundles.Add(new_bundle);
            decrypted_tape = null;
            loaded = true;
            Tools.trace("Less cool tapes finished loading");
        }

    }

    static public T[] loadSpriteSheet<T>(string name) where T : UnityEngine.Object
    {
        return loadAll<T>(name, true);
    }

    static public T[] loadAllFromPath<T>(string name) where T : UnityEngine.Object
    {
        return loadAll<T>(name, false);
    }

    /// <summary>
    /// With subassets, returns every subasset of the one exact path match, such as the slices of a
    /// sprite sheet. Without it, returns every asset whose path starts with the name, so the name
    /// acts as a folder prefix. A bundle that yields nothing moves the search on to the next
    /// bundle.
    /// </summary>
    static public T[] loadAll<T>(string name, bool subassets = false) where T : Object
    {
        if(bundles != null)
        {
            foreach(AssetBundle bundle in bundles)
            {
                // these bundles are loaded directly from asset folder
                string name_test = ("Assets/" + bundle.name + "/" + name).ToLower();
                if(subassets)
                {
                    if(bundle.Contains(name_test))
                    {
                        return bundle.LoadAssetWithSubAssets<T>(name_test);
                    }
                }
                else
                {
                    List<T> assets = new List<T>();
                    foreach(string asset_name in bundle.GetAllAssetNames())
                    {
                        if(asset_name.StartsWith(name_test))
                        {
                            assets.Add(bundle.LoadAsset<T>(asset_name));
                        }
                    }
                    if(assets.Count > 0)
                    {
                        return assets.ToArray();
                    }
                }
            }
        }

        // this is loading directly from a folder build into the bundle, good for development
        string new_name = name;
        // Resources paths carry no extension: "ui/font.png" becomes "ui/font". Only the part from
        // the last dot onward is dropped.
        if(new_name.Contains("."))
        {
            new_name = new_name.Substring(0, new_name.LastIndexOf("."));
        }
        return Resources.LoadAll<T>(new_name);
    }

    /// <summary>
    /// Returns from the first bundle that contains the path even if loading it yields null. In that
    /// case no later bundle and no Resources lookup is tried.
    /// </summary>
    static public T load<T>(string name) where T : UnityEngine.Object
    {
        if(bundles != null)
        {
            foreach(AssetBundle bundle in bundles)
            {
                // these bundles are loaded directly from asset folder
                string name_test = ("Assets/" + bundle.name + "/" + name).ToLower();
                if(bundle.Contains(name_test))
                {
                    UnityEngine.Object loaded_obj = bundle.LoadAsset<T>(name_test);
                    if(loaded_obj == null)
                    {
                        Tools.trace("Couldn't load asset ", name, name_test);
                    }
                    return (T)loaded_obj;
                }
            }

        }

        // this is loading directly from a folder build into the bundle, good for development
        string new_name = name;
        if(new_name.Contains("."))
        {
            new_name = new_name.Substring(0, new_name.LastIndexOf("."));
        }
        UnityEngine.Object obj = Resources.Load<T>(new_name);
        if(obj == null)
        {
            Tools.trace("Couldn't load resource ", name, new_name);
        }
        return (T)obj;
    }
}
