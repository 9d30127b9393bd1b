/*
 * Holds a GameObject reference that can be written as, and read back from, a slash-separated name
 * path rooted at SaveRoot's transform. ToString climbs from the object to the top of its hierarchy
 * and joins the names with the root first. Parse starts at SaveRoot and looks up each name as a
 * direct child. A path only reads back to the same object when sibling names are unique, which
 * CheckSiblingsUnique and the recursive UnitTest check.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace LANDAREL
{
    [ProtoContract]
    public class GameObjectPath
    {
        private GameObject cached;

        public GameObjectPath()
        {
        }

        public GameObjectPath(GameObject target)
        {
            Set(target);
        }

        public override string ToString()
        {
            // An empty reference becomes the empty string, which Parse turns back into an empty
            // path.
            if (cached == null)
                return string.Empty;

            List<string> names = new List<string>(10);
            for (Transform tf = cached.transform; tf != null; tf = tf.parent)
                names.Add(tf.name);

            // The list still runs from leaf to root here, so its last entry is the topmost
            // ancestor.
            if (names[names.Count - 1] != SaveRoot.Instance.Tform.name)
                Debug.LogWarning("GameObjectPath points outside SaveRoot (Reversed list): " + string.Join("/", names.ToArray()));

            names.Reverse();
            // Example: Leaf under Plant under a root named R gives /R/Plant/Leaf.
            return "/" + string.Join("/", names.ToArray());
        }

        public static GameObjectPath Parse(string txt)
        {
            if (string.IsNullOrEmpty(txt))
                return new GameObjectPath();

            int pos = 0;
            Transform current = SaveRoot.Instance.Tform;
            string root_prefix = "/" + current.name;
            if (!txt.StartsWith(root_prefix))
            {
                Debug.LogError("GameObjectPath points outside SaveRoot: " + txt);
                // Text outside the root falls back to a scene-wide GameObject.Find on the whole
                // string.
                return new GameObjectPath(GameObject.Find(txt));
            }

            // Skips the root name and the slash after it, so parsing /R/Plant/Leaf starts at
            // Plant. For the text /R alone, pos ends past the end and the root is returned.
            pos += root_prefix.Length + 1;
            while (pos < txt.Length)
            {
                int slash = txt.IndexOf('/', pos);
                string child_name;
                if (slash == -1)
                {
                    child_name = txt.Substring(pos);
                    pos = txt.Length;
                }
                else
                {
                    child_name = txt.Substring(pos, slash - pos);
                    pos = slash + 1;
                }

                // FindChild takes the first child with that name, which is why sibling names must
                // be unique.
                Transform child = current.FindChild(child_name);
                if (child == null)
                {
                    Debug.LogError("Failed to look up " + txt);
                    // A missing segment returns null rather than an empty path.
                    return null;
                }
                current = child;
            }
            return new GameObjectPath(current.gameObject);
        }

        public static implicit operator GameObject(GameObjectPath path)
        {
            return path.Get();
        }

        public void Set(GameObject obj)
        {
            cached = obj;
        }

        public GameObject Get()
        {
            return cached;
        }

        private void CheckUnique(Transform tf, string name)
        {
            if (tf.parent == null)
                return;

            for (int i = 0; i < tf.parent.childCount; i++)
            {
                Transform sibling = tf.parent.GetChild(i);
                if (sibling != tf && sibling.name == name)
                    Debug.LogError("Non unique name: " + name);
            }
        }

        public static void CheckSiblingsUnique(Transform parent)
        {
            List<string> seen = new List<string>();
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (seen.Contains(child.name))
                    Debug.LogError("Non unique name: " + child.name);
                seen.Add(child.name);
            }
        }

        private static bool UnitTestRoundTrip(GameObject obj)
        {
            GameObjectPath path = new GameObjectPath(obj);
            string text = path.ToString();
            path = Parse(text);
            if (path.Get() != obj)
            {
                Debug.LogError(string.Format("GameObjectPath roundtrip failed: {0}: {1}", obj, text));
                return false;
            }
            return true;
        }

        public static bool UnitTest(Transform test_under = null)
        {
            if (test_under == null)
                test_under = SaveRoot.Instance.Tform;

            bool ok = true;
            // The call comes before && so that an earlier failure does not skip the remaining
            // checks.
            ok = UnitTestRoundTrip(test_under.gameObject) && ok;
            for (int i = 0; i < test_under.childCount; i++)
                ok = UnitTest(test_under.GetChild(i)) && ok;
            return ok;
        }
    }
}
