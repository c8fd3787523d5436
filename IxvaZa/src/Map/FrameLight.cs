using Microsoft.Xna.Framework;

namespace IxvaZa.Map
{
    /// <summary>
    /// A light as the shaders take it: position, normal (direction of a spot light), colour, type
    /// and intensity (range). A value type, so copies can be marked Initialised on their own.
    /// </summary>
    public struct FrameLight
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 Color;
        public int Type;
        public float Intensity;
        public bool Initialised;

        public FrameLight(Vector3 position, Vector3 normal, Vector3 color, int type, float intensity)
        {
            Position = position;
            Normal = normal;
            Color = color;
            Type = type;
            Intensity = intensity;
            Initialised = false;
        }
    }
}
