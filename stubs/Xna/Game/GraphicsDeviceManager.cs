// Stand-in for XNA Framework 3.1: creates the game's device from the preferred settings and
// serves it to the game and its components.
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        private PresentationParameters presentationParameters;

        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            SynchronizeWithVerticalRetrace = true;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            game.GraphicsDeviceManager = this;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        public int PreferredBackBufferWidth { get; set; }

        public int PreferredBackBufferHeight { get; set; }

        public bool IsFullScreen { get; set; }

        public bool PreferMultiSampling { get; set; }

        public bool SynchronizeWithVerticalRetrace { get; set; }

        // Creates the device when there is none yet; otherwise the device takes the new settings.
        public void ApplyChanges()
        {
            if (presentationParameters == null)
            {
                presentationParameters = new PresentationParameters();
            }
            presentationParameters.BackBufferWidth = PreferredBackBufferWidth;
            presentationParameters.BackBufferHeight = PreferredBackBufferHeight;
            presentationParameters.IsFullScreen = IsFullScreen;
            if (GraphicsDevice == null)
            {
                GraphicsDevice = new GraphicsDevice(presentationParameters);
            }
        }

        // Called by Game.Run before Initialize.
        internal void CreateDevice()
        {
            if (GraphicsDevice == null)
            {
                ApplyChanges();
            }
        }
    }
}
