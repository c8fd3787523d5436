using IxvaZa.Particles;

namespace IxvaZa.Collision
{
    /// <summary>
    /// An object that owns ground segments (GroundSegment.Attached) and is told when something
    /// collides with one of them: Segment is the index in ground.Segments.
    /// </summary>
    public interface IGroundConnectedObject
    {
        void HandleCollision(Ground ground, int Segment, IHasPosition particle);
        void HandleCollision(Ground ground, int Segment, GroundAnchor anchor);
    }
}
