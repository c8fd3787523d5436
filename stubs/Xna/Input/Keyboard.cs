// Stand-in for XNA Framework 3.1: the keyboard is the console (see ConsoleInput).
namespace Microsoft.Xna.Framework.Input
{
    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            return ConsoleInput.GetKeyboardState();
        }
    }
}
