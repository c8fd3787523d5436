using Microsoft.Xna.Framework;

namespace IxvaZa.Graphics
{
    /// <summary>
    /// One slot of a shader's light array: where the light is, which way it points, its colour, its
    /// kind (Type 1 is directional) and its range.
    /// </summary>
    public interface IPointLight
    {
        Vector3 Position { get; set; }
        Vector3 Color { get; set; }
        Vector3 Normal { get; set; }
        int Type { get; set; }
        float Intensity { get; set; }
    }
}
