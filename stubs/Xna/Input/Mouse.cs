// Stand-in for XNA Framework 3.1: the mouse is the console's mouse reports (see ConsoleInput).
namespace Microsoft.Xna.Framework.Input
{
    public static class Mouse
    {
        public static MouseState GetState()
        {
            return ConsoleInput.GetMouseState();
        }

        public static void SetPosition(int x, int y)
        {
            ConsoleInput.SetMousePosition(x, y);
        }
    }
}
