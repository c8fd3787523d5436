// Stand-in for XNA Framework 3.1: the game's window; the screen is the console, so it only keeps
// its settings and reports the back buffer as its client area.
namespace Microsoft.Xna.Framework
{
    public class GameWindow
    {
        private readonly Game game;

        internal GameWindow(Game game)
        {
            this.game = game;
            Title = string.Empty;
        }

        public string Title { get; set; }

        public bool AllowUserResizing { get; set; }

        public Rectangle ClientBounds
        {
            get
            {
                if (game.GraphicsDevice == null)
                {
                    return new Rectangle(0, 0, 800, 600);
                }
                return new Rectangle(0, 0, game.GraphicsDevice.PresentationParameters.BackBufferWidth, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            }
        }
    }
}
