using ProtoBuf;
using UnityEngine;

namespace LANDAREL
{
    /// <summary>
    /// Stands in for Quaternion in protobuf as four floats; both conversions copy components
    /// unchanged, with no normalisation.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields)]
    public struct QuaternionSurrogate
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static implicit operator Quaternion(QuaternionSurrogate convert)
        {
            return new Quaternion { x = convert.x, y = convert.y, z = convert.z, w = convert.w };
        }

        public static implicit operator QuaternionSurrogate(Quaternion convert)
        {
            return new QuaternionSurrogate { x = convert.x, y = convert.y, z = convert.z, w = convert.w };
        }
    }
}
