/*
 * Holds one waypoint of a jump connection (position, velocity, animation name and facing), which
 * the navigation manager writes and reads field by field in that order.
 */
namespace IxvaZa.Navigation
{
    using Microsoft.Xna.Framework;
    using IxvaZa.Graphics;

    public struct NavJump
    {
        public Vector2 Pos;
        public Vector2 Vel;
        public string Anim;
        public Facing Facing;

        public NavJump(Vector2 pos, Vector2 vel, string anim, Facing facing)
        {
            this.Pos = pos;
            this.Vel = vel;
            this.Anim = anim;
            this.Facing = facing;
        }
    }
}
