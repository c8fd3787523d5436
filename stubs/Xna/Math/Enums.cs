// Stand-in for XNA Framework 3.1: plain enums of Microsoft.Xna.Framework.
namespace Microsoft.Xna.Framework
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects
    }

    public enum PlaneIntersectionType
    {
        Front,
        Back,
        Intersecting
    }
}
