// Stand-in for XNA Framework 3.1: placeholder until the stand-in's types land.
namespace Microsoft.Xna.Framework
{
    internal static class Placeholder
    {
    }
}
