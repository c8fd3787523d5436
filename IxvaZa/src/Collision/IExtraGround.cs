using System.Collections.Generic;
using IxvaZa.Graphics;

namespace IxvaZa.Collision
{
    /// <summary>
    /// Ground that lives outside the map's tiles (a level's own moving or breakable floor). The
    /// map collides with it and draws its models.
    /// </summary>
    public interface IExtraGround
    {
        List<Ground> GroundList { get; }
        List<Ground> WallList { get; }
        List<StaticInstance> StaticModelList { get; }
    }
}
