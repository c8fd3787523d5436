// Stand-in for XNA Framework 3.1: the mouse at one moment, in back buffer pixels.
namespace Microsoft.Xna.Framework.Input
{
    public struct MouseState
    {
        private readonly int x;
        private readonly int y;
        private readonly int scrollWheelValue;
        private readonly ButtonState leftButton;
        private readonly ButtonState middleButton;
        private readonly ButtonState rightButton;

        internal MouseState(int x, int y, int scrollWheelValue, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton)
        {
            this.x = x;
            this.y = y;
            this.scrollWheelValue = scrollWheelValue;
            this.leftButton = leftButton;
            this.middleButton = middleButton;
            this.rightButton = rightButton;
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }

        public int ScrollWheelValue
        {
            get { return scrollWheelValue; }
        }

        public ButtonState LeftButton
        {
            get { return leftButton; }
        }

        public ButtonState MiddleButton
        {
            get { return middleButton; }
        }

        public ButtonState RightButton
        {
            get { return rightButton; }
        }
    }
}
