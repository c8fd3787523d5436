using Microsoft.Xna.Framework;

namespace IxvaZa.Particles
{
    /// <summary>
    /// A particle as collision code sees it: where it is, how it moves, whether it can still hit
    /// something, and the system it belongs to.
    /// </summary>
    public interface IHasPosition
    {
        Vector3 Pos { get; }
        Vector3 Vel { get; }
        bool Active { get; }
        ParticleSystem System { get; }
    }
}
