/*
 * Shows the "UI/ZCS_contextInSitu" texture across the whole screen under a black overlay that
 * fades out, then fades the overlay back in before leaving. Enter starts the 5080 ms screen timer
 * and the 1000 ms fade timer. During ends the screen on expiry or an A press. Exit waits on the
 * fade timer. Draw picks the fade direction from FadeIn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using IxvaZa;
using IxvaZa.States;
using IxvaZa.Control;
using IxvaZa.Utility;
using IxvaZa.Graphics;
using IxvaZa.Assets;

namespace Privates.States
{
    public class IxvaZaState : IxvaZa.States.State
    {
        public Timer FadeoutTimer = new Timer();
        public Timer ScreenTimer = new Timer();
        public Timer MusicStartTimer = new Timer();

        /// <summary>
        /// Cleared by During when the screen ends. This switches Draw from fading the black overlay
        /// out to fading it back in.
        /// </summary>
        private bool FadeIn = true;

        public override StateAction Enter(GameTime gameTime)
        {
            // The screen lasts 5080 ms unless skipped, and each fade takes 1000 ms.
            ScreenTimer.MillisecondsUntilExpire = 5080;
            FadeoutTimer.MillisecondsUntilExpire = 1000;

            ScreenTimer.Start();
            FadeoutTimer.Start();

            return base.Enter(gameTime);
        }

        public override StateAction During(GameTime gameTime)
        {
            // Only the screen timer or A on control system 4 ends the screen.
            if(ScreenTimer.Expired || IxvaZa.Control.Manager.GetSystem(4).Pressed(IxvaZa.Control.ControlSystemButtons.ControlSystemButtonA))
            {
                FadeIn = false;
                // Restarting FadeoutTimer times the fade to black from the moment the screen ends.
                FadeoutTimer.Start();
                return IxvaZa.States.StateAction.Exit;
            }

            return IxvaZa.States.StateAction.Continue;
        }

        public override StateAction Exit(GameTime gameTime)
        {
            // Exit keeps returning Continue until the fade to black has had its full 1000 ms; only
            // then does it defer to base.Exit.
            if(!FadeoutTimer.Expired)
                return IxvaZa.States.StateAction.Continue;

            return base.Exit(gameTime);
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime, IxvaZa.States.Stage stage)
        {
            batch.Begin(SpriteBlendMode.AlphaBlend);
            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("UI/ZCS_contextInSitu"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
            
            // The overlay alpha is 1 minus Delta while fading in (Delta 0.6 gives 0.4) and Delta
            // while fading out (Delta 0.6 gives 0.6).
            if (FadeIn)
                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(1f, 1f, 1f, 1.0f - FadeoutTimer.Delta));
            else
                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(1f, 1f, 1f, FadeoutTimer.Delta));

            batch.End();
        }
    }
}
