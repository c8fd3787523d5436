// Stand-in for XNA Framework 3.1: the mouse at one moment, in back buffer pixels.
namespace Microsoft.Xna.Framework.Input
{
    public struct MouseState
    {
        private readonly int x;
        private readonly int y;
        private readonly ButtonState leftButton;

        internal MouseState(int x, int y, ButtonState leftButton)
        {
            this.x = x;
            this.y = y;
            this.leftButton = leftButton;
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }

        public ButtonState LeftButton
        {
            get { return leftButton; }
        }
    }
}
