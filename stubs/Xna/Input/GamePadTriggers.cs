// Stand-in for XNA Framework 3.1: the triggers of a game pad, 0 (released) to 1 (fully pressed).
namespace Microsoft.Xna.Framework.Input
{
    public struct GamePadTriggers
    {
        private float right;

        public float Right
        {
            get { return right; }
        }
    }
}
