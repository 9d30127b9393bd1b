/*
 * Saves a ScriptableObject definition and a count with protobuf. The definition is written as its
 * asset name and found again in PrefabRegistry, with ".asset" appended, when loaded. Equality and
 * hashing both use that name and the count.
 */
using ProtoBuf;
using UnityEngine;

namespace LANDAREL
{
    [System.Serializable]
    [ProtoContract]
    public class InventoryEntry : Equatable<InventoryEntry>
    {
        public ScriptableObject definition;

        [ProtoMember(1)]
        public int count;

        /// <summary>
        /// protobuf-net checks a matching Specified member before writing a field. Returning true
        /// means count is written even when it is zero.
        /// </summary>
        public bool countSpecified
        {
            get { return true; }
        }

        [ProtoMember(2)]
        private string DefByName
        {
            get { return definition.name; }
            set { definition = PrefabRegistry.Instance.Get<ScriptableObject>(value + ".asset"); }
        }

        public override int GetHashCode()
        {
            return count ^ DefByName.GetHashCode();
        }

        public override bool Equals(InventoryEntry other)
        {
            if ((Equatable<InventoryEntry>)other == null)
                return false;
            return other.DefByName == DefByName && other.count == count;
        }
    }
}
