/*
 * Draws floating splat texts and the sliding pause overlay each frame, and prunes finished splats
 * in Update. Callers add SplatText items to SplatTextList; Update advances each one and drops
 * those marked Dead, while Draw renders the survivors. The pause overlay appears only while
 * bPauseMenu is set, and its position and fade follow PauseMenuSlideTimer.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxvaZa;
using IxvaZa.UI;
using Privates;
using IxvaZa.Utility;
using Privates.Frontend;

namespace Privates
{
    public class SplatRenderer : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Set by the constructor, so it points at the most recently built renderer.
        /// </summary>
        public static SplatRenderer Instance = null;
        public bool bInit = false;
        public bool bPauseMenu = false;
        public SuperMenu PauseMenu = new SuperMenu();
        public Timer PauseMenuSlideTimer = new Timer();
        
        public SplatRenderer(Game game): base (game)
        {
            SplatRenderer.Instance = this;
        }

        public override void Initialize()
        {
            base.Initialize();
            bInit = true;
        }

        public List<SplatText> SplatTextList = new List<SplatText>();

        public bool DoDraw = true;

        public override void Draw(GameTime gameTime)
        {
            if (!DoDraw)
                return;
            
            IxvaZa.Assets.Manager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            // All splat backgrounds are drawn before any text inside one deferred batch, so every
            // text lies above every splat, not only above its own.
            foreach (SplatText s in SplatTextList)
            {
                s.Draw(IxvaZa.Assets.Manager.Instance.SpriteBatch, gameTime);
            }

            foreach (SplatText s in SplatTextList)
            {
                s.DrawText(IxvaZa.Assets.Manager.Instance.SpriteBatch, gameTime);
            }

            IxvaZa.Assets.Manager.Instance.SpriteBatch.End();

            // The overlay moves from 600 pixels above the screen to its centre as the timer
            // progresses; its alpha also follows the timer's Delta.
            if (bPauseMenu)
            {
                var Instance = IxvaZa.Assets.Manager.Instance.GetTexture("PausedSpunk");

                //draw center screen
                var StartVec = new Vector2(IxvaZa.Graphics.Manager.ScreenWidth / 2f, -600);
                var EndVec = new Vector2(IxvaZa.Graphics.Manager.ScreenWidth / 2f, IxvaZa.Graphics.Manager.ScreenHeight / 2f);
                var v = PauseMenuSlideTimer.Vector2SmoothStep(StartVec, EndVec);
            
                // The rectangle is ScreenHeight wide and half as tall, offset by half its size so
                // that v is its centre; at 1280x720 the end point (640,360) gives a 720x360
                // rectangle at (280,180).
                var r = v;
                r.X -= IxvaZa.Graphics.Manager.ScreenHeight / 2f;
                r.Y -= IxvaZa.Graphics.Manager.ScreenHeight / 4f;
                var rect = new Rectangle((int)r.X, (int)r.Y, IxvaZa.Graphics.Manager.ScreenHeight, IxvaZa.Graphics.Manager.ScreenHeight / 2);
                IxvaZa.Assets.Manager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                IxvaZa.Assets.Manager.Instance.SpriteBatch.Draw(Instance, rect, new Color(1, 1, 1, PauseMenuSlideTimer.Delta));
                // The menu is drawn centred on the same sliding point, in the same batch as the
                // backdrop.
                PauseMenu.Draw(IxvaZa.Assets.Manager.Instance.SpriteBatch, new Point((int)v.X, (int)v.Y), IxvaZa.UI.AlignedTo.Centre);
                IxvaZa.Assets.Manager.Instance.SpriteBatch.End();
            }
            
            base.Draw(gameTime);

            // The cull mode is set only once Initialize has run.
            if (bInit)
                base.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
        }

        /// <summary>
        /// Reused buffer for dead splats; it is cleared at the end of every Update.
        /// </summary>
        public List<SplatText> Remove = new List<SplatText>();

        public override void Update(GameTime gameTime)
        {
            foreach(SplatText s in SplatTextList)
            {
                s.Update(gameTime);
                if (s.Dead)
                {
                    Remove.Add(s);
                }
            }

            // Removal happens after the loop because changing a List while a foreach walks it
            // throws InvalidOperationException.
            foreach(SplatText s in Remove)
            {
                SplatTextList.Remove(s);
            }
            
            Remove.Clear();

            base.Update(gameTime);
        }
    }
}
