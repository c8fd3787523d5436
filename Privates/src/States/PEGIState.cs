/*
 * Shows a full-screen warning splash that fades in from black over one second. The splash ends
 * after five seconds, or earlier when B2 is pressed on the key control system; the fade timer is
 * then restarted so Exit fades back to black over one second before leaving. The FadeIn flag tells
 * Draw which direction the black overlay should ramp.
 */
using System;
using IxvaZa.Control;
using IxvaZa.Graphics;
using IxvaZa.States;
using IxvaZa.UI;
using IxvaZa.Assets;
using IxvaZa.Utility;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Privates.Frontend;

namespace Privates.States
{
    public class PEGIState : State
    {
        public Timer FadeoutTimer = new Timer();
        public Timer ScreenTimer = new Timer();
        bool FadeIn = true;

        public override StateAction Enter(GameTime gameTime)
        {
            PrivatesGame.Bloom.Visible = false;
            // ScreenTimer caps how long the splash stays up; FadeoutTimer is reused for both the
            // fade-in and the fade-out.
            ScreenTimer.MillisecondsUntilExpire = 5000f;
            FadeoutTimer.MillisecondsUntilExpire = 1000f;
            ScreenTimer.Start();
            FadeoutTimer.Start();
            return base.Enter(gameTime);
        }

        public override StateAction During(GameTime gameTime)
        {
            // A B2 press on the key control system skips the remaining splash time.
            if (ScreenTimer.Expired || IxvaZa.Control.Manager.GetSystem(IxvaZa.Control.ControlSystem.Type.KeyControlSystem).Pressed(ControlSystemButtons.B2))
            {
                // Flipping FadeIn and restarting the timer turns Draw's overlay into a fade to
                // black, which Exit waits out.
                FadeIn = false;
                FadeoutTimer.Start();
                return StateAction.Next;
            }

            return StateAction.Remain;
        }
        public override StateAction Exit(GameTime gameTime)
        {
            if (false == FadeoutTimer.Expired)
                return StateAction.Remain;

            return base.Exit(gameTime);
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime, Stage stage)
        {
            batch.Begin(SpriteBlendMode.AlphaBlend);

            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("UI/Splash_Warning"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth,  IxvaZa.Graphics.Manager.ScreenHeight),  Color.White);

            // While fading in, the black overlay's alpha is 1 minus the timer's delta; after the
            // switch it is the delta itself.
            if(FadeIn)
                    batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"),new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(1, 1, 1, (1 - FadeoutTimer.Delta)));
             else
                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Black"),new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(1, 1, 1, (FadeoutTimer.Delta)));


            batch.End();
        }


    }
}
