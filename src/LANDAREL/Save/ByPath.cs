/*
 * Serialises a reference to a component as the path of its GameObject and resolves it only when
 * needed. The implicit conversion to T gets the component from the path's object on first use and
 * caches it. Set clears that cache.
 */
using ProtoBuf;
using UnityEngine;

namespace LANDAREL
{
    [ProtoContract]
    public class ByPath<T> where T : Component
    {
        private T cached;

        [ProtoMember(1)]
        private GameObjectPath path = new GameObjectPath();

        public ByPath()
        {
        }

        public ByPath(T target)
        {
            Set(target);
        }

        public override int GetHashCode()
        {
            // The Object cast uses Unity's equality, so a destroyed component counts as null, here
            // and when resolving.
            return (Object)cached == null ? 0 : cached.GetHashCode();
        }

        public void Set(T target)
        {
            cached = null;
            if ((Object)target == null)
                path.Set(null);
            else
                path.Set(target.gameObject);
        }

        public static implicit operator T(ByPath<T> cpath)
        {
            if ((Object)cpath.cached == null)
            {
                GameObject obj = cpath.path.Get();
                if (obj != null)
                    cpath.cached = obj.GetComponent<T>();
                else
                    cpath.cached = null;
            }
            return cpath.cached;
        }
    }
}
