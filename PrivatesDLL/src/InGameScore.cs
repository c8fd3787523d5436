/*
 * Tracks the player's score and an elapsed game clock for the in-game HUD, through one shared
 * instance. Update advances the clock while letterboxing is off, creates the HUD text entries on
 * its first call and registers them with the splat renderer, then eases the displayed score toward
 * the real one and refreshes the text. It also ages and moves floating score popups and projects
 * each one into screen space. Draw then renders the popups fading out, so Update should run first
 * to give new popups a screen position.
 */
using System;
using System.Collections.Generic;
using IxvaZa.Utility;
using Microsoft.Xna.Framework;
using IxvaZa.Assets;
using Microsoft.Xna.Framework.Graphics;

namespace Privates
{
    public class InGameScore
    {

        /// <summary>
        /// Score is the true total, while CurrentScore is the value shown, which catches up to it
        /// over time.
        /// </summary>
        public  int Score {get;set;}
        /// <summary>
        /// Milliseconds of game time that have passed outside letterboxed stretches.
        /// </summary>
        public float GameClock = 0;
        public int CurrentScore=0;
        private Timer IncreaseTimer = new Timer();
        public bool bFirstUpdate = true;

        public List<ScoreFloaty> ScoreFloatyList = new List<ScoreFloaty>();

        private Privates.Frontend.SplatText splat;
        private Privates.Frontend.SplatText splatTime;

        public int TimeScore = 0;

        public void AddScore(int Value)
        {
            // Zero and negative values are ignored, so AddScore can only raise the score.
            if (Value > 0)
            {
                Score += Value;
            }
        }



        public void Update(Microsoft.Xna.Framework.GameTime time)
        {

            if (IxvaZa.Graphics.Manager.Instance.Letterbox == false)
                GameClock += (float)(time.ElapsedGameTime.Milliseconds);

            string counter = this.CurrentScore.ToString();
            // Builds an mm:ss string and pads each part to two digits; e.g. 125000 ms gives
            // "02:05". Minutes are not capped, so past 99 the string gets longer.
            string clock = ((int)GameClock / 1000) / 60 < 10 ? "0" : "";
            clock += ((int)GameClock / 1000) / 60;
            clock += ":";
            clock += ((int)GameClock / 1000) % 60 < 10 ? "0" : "";
            clock += ((int)GameClock / 1000) % 60;

            // Pads the counter to at least eight digits, e.g. 1234 becomes "00001234".
            while (counter.Length < 8)
                counter = "0" + counter;

            // The HUD labels and value entries are created only once, and later calls only change
            // the Text of the two value entries.
            if (bFirstUpdate)
            {
                Privates.SplatRenderer.Instance.SplatTextList.Add(new Privates.Frontend.SplatText( 
                    Manager.Instance.GetFont("MainMenuFont2"), ":score", new Vector2(740, 40),
                    -5, 0, false));
                SplatRenderer.Instance.SplatTextList[SplatRenderer.Instance.SplatTextList.Count - 1].ShowInCutscenes = false;

                splat = new Privates.Frontend.SplatText(Manager.Instance.GetFont("MainMenuFont"), counter, new Vector2(670, 90), 5, 0, false);
                splat.ShowInCutscenes = false;
                Privates.SplatRenderer.Instance.SplatTextList.Add(new Privates.Frontend.SplatText(
                    Manager.Instance.GetFont("MainMenuFont5"), "time:", new Vector2(60, 20),
                    7, 0, false));
               SplatRenderer.Instance.SplatTextList[SplatRenderer.Instance.SplatTextList.Count - 1].ShowInCutscenes = false;

                splatTime = new Privates.Frontend.SplatText(Manager.Instance.GetFont("MainMenuFont"), clock, new Vector2(110, 70), -5, 0, false);
                splatTime.ShowInCutscenes = false;
                Privates.SplatRenderer.Instance.SplatTextList.Add(splat);
                Privates.SplatRenderer.Instance.SplatTextList.Add(splatTime);
                splat.sizeMultiplier *= 0.7f;
                bFirstUpdate = false;
            }

            // Runs on the first call, while the timer has not been started, and then each time its
            // 5 ms period has expired.
            if (IncreaseTimer.Expired || IncreaseTimer.Running == false)
            {
                if (CurrentScore < Score)
                {
                    // Closes a twentieth of the remaining gap per step, with a minimum of 1; e.g.
                    // Score 1000 and CurrentScore 0 gives +50, and a gap of 15 gives +1, so the
                    // shown value never overshoots.
                    int increase = (Score - CurrentScore) / 20;
                    if (increase == 0)
                        increase = 1;

                    CurrentScore += increase;
                }

                IncreaseTimer.MillisecondsUntilExpire = 5;
                IncreaseTimer.Start();
            }


            splatTime.Text = clock;
            splat.Text = counter;

            // Removes popups older than 1500 ms; stepping i back after RemoveAt keeps the next
            // entry from being skipped.
            for (int i = 0; i < ScoreFloatyList.Count; i++)
            {
                ScoreFloaty floaty = ScoreFloatyList[i];
                floaty.Age += (float)time.ElapsedGameTime.Milliseconds;

                if (floaty.Age > 1500)
                {
                    ScoreFloatyList.RemoveAt(i);
                    i--;
                    continue;
                }

                // Moves the popup a little along Y in world space, then projects it through the
                // camera to find where to draw it.
                floaty.position.Y += 0.05f;
                var screenLoc = Manager.Instance.GraphicsDevice.Viewport.Project(floaty.position, IxvaZa.Graphics.Camera.Instance.Projection, IxvaZa.Graphics.Camera.Instance.View, Microsoft.Xna.Framework.Matrix.Identity);
                floaty.ScreenPos = new Vector2(screenLoc.X, screenLoc.Y);
            }
        }
        public class ScoreFloaty
        {
            public int Score;
            public Vector3 position;
            public float Age;
            public Vector2 ScreenPos;
            public float Scale;
            public Color color;
            public ScoreFloaty(int score, Vector3 pos, Color col)
            {
                color = col;
                Score = score;
                position = pos;
                Age = 0;
                Scale = 1;
            }


        }

        public void Draw(SpriteBatch batch)
        {
            foreach (ScoreFloaty floaty in ScoreFloatyList)
            {
                // Fades alpha linearly over the 1500 ms lifetime, e.g. age 750 gives about 127;
                // half the measured text size is used as origin, which centres the number on
                // ScreenPos.
                byte alpha = (byte)((1.0f-(floaty.Age / 1500) ) * 255);
                batch.DrawString(Manager.Instance.GetFont("MainMenuFont5"), Convert.ToString(floaty.Score),
                    floaty.ScreenPos, new Color(floaty.color.R, floaty.color.G, floaty.color.B, alpha), 0, 
                    Manager.Instance.GetFont("MainMenuFont5").MeasureString(Convert.ToString(floaty.Score)) / 2, floaty.Scale, 
                    SpriteEffects.None, 1);


            }
        }



        /// <summary>
        /// The shared instance is created along with the class, and every caller uses the same
        /// score and clock.
        /// </summary>
        private static readonly InGameScore _instance = new InGameScore();
        public static InGameScore Instance { get { return _instance; } }

    }
}
