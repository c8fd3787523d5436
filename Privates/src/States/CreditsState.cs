/*
 * Runs the credits screen. Enter stops the menu music, starts an ending or looping cue and
 * initialises the Credits singleton. During updates it until its timer reports the sequence
 * finished. Exit flags SetUpLevels.DoneCredits, and Delay also picks what state follows.
 */
using IxvaZa.States;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using IxvaZa.Assets;
using IxvaZa.UI;
using IxvaZa.Graphics;
using Privates.Frontend;
using IxvaZa.Audio;

namespace Privates.States
{
    public class CreditsState : State
    {
        private bool Delay;

        /// <summary>
        /// Static so that MainMenuState.Enter can stop this cue when the menu takes over.
        /// </summary>
        public static Cue music;

        public CreditsState(bool bDelay)
        {
            Delay = bDelay;
        }

        public CreditsState()
        {

        }

        public override StateAction Enter(GameTime gameTime)
        {
            // Both menu cues are stopped only when menu1 exists and is still playing.
            if (MainMenuState.menu1 != null && MainMenuState.menu1.IsPlaying)
            {
                MainMenuState.menu1.Stop(AudioStopOptions.Immediate);
                MainMenuState.menu3.Stop(AudioStopOptions.Immediate);
            }


            // With Delay the "ending" cue plays; otherwise the "Scatting" category is set to full
            // volume and "menu3(loop)" plays.
            if (Delay)
            {
                music = AudioManager.Instance.PlayTimedCue("ending");
            }
            else
            {
                AudioManager.Instance.GetCategory("Scatting").SetVolume(1.0f);
                music = AudioManager.Instance.PlayTimedCue("menu3(loop)");
            }

            Credits.Instance.Init(Delay);

            return base.Enter(gameTime);
        }

        public override StateAction During(GameTime gameTime)
        {
            Credits.Instance.Update(gameTime);

            // Finishing the credits sequence is the only way this state returns Next.
            if (Credits.Instance.Timer.FinishedCreditsSequence)
            {
                return StateAction.Next;
            }

            return StateAction.None;
        }

        public override StateAction Exit(GameTime gameTime)
        {
            SetUpLevels.DoneCredits = true;

            return base.Exit(gameTime);
        }

        public override State OverrideGetNext()
        {
            // With Delay no next state is given; otherwise control returns to a fresh
            // MainMenuState.
            if (Delay)
            {
                return null;
            }
            return new MainMenuState();
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime, Stage stage)
        {
            Credits.Instance.Draw(batch, false);

            base.Draw(batch, gameTime, stage);
        }

    }
}
