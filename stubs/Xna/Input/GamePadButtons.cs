// Stand-in for XNA Framework 3.1: the buttons of a game pad; the default has every button released.
namespace Microsoft.Xna.Framework.Input
{
    public struct GamePadButtons
    {
        private ButtonState a;

        public ButtonState A
        {
            get { return a; }
        }
    }
}
