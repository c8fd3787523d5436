// Stand-in for XNA Framework 3.1: the game's window; the screen is the console, so it only keeps
// its title.
namespace Microsoft.Xna.Framework
{
    public class GameWindow
    {
        internal GameWindow()
        {
            Title = string.Empty;
        }

        public string Title { get; set; }
    }
}
