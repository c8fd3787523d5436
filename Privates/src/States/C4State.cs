/*
 * Shows a full-screen splash texture that fades in from black and fades back to black before the
 * state leaves. Enter starts both timers. During ends the screen after 5000 ms or on an A press.
 * Exit waits for the fade-out. Draw reads the FadeIn flag that During clears.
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
    public class C4State : IxvaZa.States.State
    {
        public Timer FadeoutTimer = new Timer();
        public Timer ScreenTimer = new Timer();
        public Timer MusicStartTimer = new Timer();

        /// <summary>
        /// Set to false once During decides to leave. Draw uses it to choose whether the black
        /// overlay's alpha falls or rises with FadeoutTimer.Delta.
        /// </summary>
        private bool FadeIn = true;

        public override StateAction Enter(GameTime gameTime)
        {
            // The 5000 ms is the longest the splash stays without input, and the 1000 ms is the
            // length of each fade.
            ScreenTimer.MillisecondsUntilExpire = 5000;
            FadeoutTimer.MillisecondsUntilExpire = 1000;

            ScreenTimer.Start();
            FadeoutTimer.Start();

            return base.Enter(gameTime);
        }

        public override StateAction During(GameTime gameTime)
        {
            // Either the screen timer running out or A on control system 4 ends the screen; no
            // other input is checked.
            if (ScreenTimer.Expired || IxvaZa.Control.Manager.GetSystem(4).Pressed(IxvaZa.Control.ControlSystemButtons.ControlSystemButtonA))
            {
                FadeIn = false;
                // FadeoutTimer is started again here so the fade-out is timed from this moment
                // rather than from Enter.
                FadeoutTimer.Start();
                return IxvaZa.States.StateAction.Exit;
            }

            return IxvaZa.States.StateAction.Continue;
        }

        public override StateAction Exit(GameTime gameTime)
        {
            // Until FadeoutTimer expires, Exit returns Continue instead of reaching base.Exit, so
            // the state does not finish before the overlay's fade has run.
            if (!FadeoutTimer.Expired)
                return IxvaZa.States.StateAction.Continue;

            return base.Exit(gameTime);
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime, IxvaZa.States.Stage stage)
        {
            batch.Begin(SpriteBlendMode.AlphaBlend);
            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("UI/Splash_Veltelio"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.White);

            // With FadeIn the overlay alpha is 1 minus Delta, so a Delta of 0.25 gives 0.75; after
            // During clears FadeIn it is Delta itself, so 0.25 gives 0.25.
            if (FadeIn)
                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(1f, 1f, 1f, 1.0f - FadeoutTimer.Delta));
            else
                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(1f, 1f, 1f, FadeoutTimer.Delta));

            batch.End();
        }
    }
}
