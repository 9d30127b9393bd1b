/*
 * A plain struct of four floats that protobuf-net can serialise. Implicit conversions to and from
 * UnityEngine.Color copy r, g, b and a directly.
 */
using ProtoBuf;
using UnityEngine;

namespace LANDAREL
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields)]
    public struct ColorSurrogate
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static implicit operator Color(ColorSurrogate convert)
        {
            return new Color { r = convert.r, g = convert.g, b = convert.b, a = convert.a };
        }

        public static implicit operator ColorSurrogate(Color convert)
        {
            return new ColorSurrogate { r = convert.r, g = convert.g, b = convert.b, a = convert.a };
        }
    }
}
