// Stand-in for the KiloWatt library: PointLightSpec, one dynamic light handed over in DrawDetails.
using Microsoft.Xna.Framework;

namespace KiloWatt.Base.Graphics
{
    /// <summary>
    /// The caller fills these five fields of an unassigned local and adds it, so the struct holds
    /// no other field.
    /// </summary>
    public struct PointLightSpec
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 Color;
        public int Type;
        public float Intensity;
    }
}
