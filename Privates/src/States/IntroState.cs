/*
 * Runs the title sequence held by the shared TitleBackground instance, then hands over to the main
 * menu. Enter initialises it with false, During advances it each frame until its timer reports the
 * sequence finished, and Draw renders it.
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
    public class IntroState : State
    {
        public override StateAction Enter(GameTime gameTime)
        {
            TitleBackground.Instance.Init(false);
            return base.Enter(gameTime);
        }

        public override StateAction During(GameTime gameTime)
        {
            TitleBackground.Instance.Update(gameTime);

            if (TitleBackground.Instance.Timer.FinishedTitleSequence)
                return StateAction.Exit;
            return StateAction.Stay;
        }

        public override State OverrideGetNext()
        {
            MainMenuState st = new MainMenuState();
            // The menu state copies bDoMusic from the title timer, so the intro's music setting is
            // passed on to MainMenuState.
            st.DoMusic = TitleBackground.Instance.Timer.bDoMusic;
            return st;
        }

        public override StateAction Exit(GameTime gameTime)
        {
            return base.Exit(gameTime);
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime, Stage stage)
        {
            TitleBackground.Instance.Draw(batch, false);
            base.Draw(batch, gameTime, stage);
        }
    }
}
