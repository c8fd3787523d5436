using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#if XBOX360
using Microsoft.Xna.Framework.GamerServices;
#endif
using IxvaZa;

namespace Privates
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class FrameRateCounter : DrawableGameComponent
    {
        private readonly ContentManager content;
        private int frameCounter = 0;
        private int frameRate = 0;
        private TimeSpan elapsedTime = TimeSpan.Zero;
        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;

        public FrameRateCounter(Game game)
            : base(game)
        {
            content = game.Content;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = content.Load<SpriteFont>("Font");
        }

        protected override void UnloadGraphicsContent(bool unloadAllContent)
        {
            if (unloadAllContent)
            {
                content.Unload();
            }
        }

        public override void Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;
            
            SetUpLevels.FrameRate = frameRate;

            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            frameCounter++;
        }
    }
}
