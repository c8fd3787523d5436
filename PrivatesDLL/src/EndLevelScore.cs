/*
 * Runs the end-of-level score tally. It works out the time, hat and private bonuses, then shows
 * them as splat texts that count down into the main score. Once Enable is set, Update builds an
 * EndLevelTimerArray on its first call and from then on steps each CurrentScore entry toward its
 * Score target every few milliseconds. The timer array's stages set those targets and create the
 * splats, and its per-update hook rewrites the splat texts from CurrentScore. All three score
 * arrays are indexed by EndLevelScoreType, and the Main entry moves by the amounts the bonus
 * entries give up.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using IxvaZa;
using IxvaZa.Graphics;
using IxvaZa.Assets;
using IxvaZa.Audio;
using IxvaZa.Utility;
using IxvaZa.UI;

using Privates.Frontend;


namespace Privates
{
    public class EndLevelScore
    {
        static readonly EndLevelScore _instance = new EndLevelScore();

        public static EndLevelScore Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The targets the tally counts toward, the values shown now, and the value each count
        /// started from; the step size is derived from the last two.
        /// </summary>
        public int[] Score = new int[4];
        public int[] StartCurrentScore = new int[4];
        public int[] CurrentScore = new int[4];
        Timer IncreaseTimer = new Timer();
        public EndLevelTimerArray TimerArray;
        public bool bFirstUpdate = true;

        /// <summary>
        /// Created by the timer array's splat stages and refreshed in OnStageUpdate; each stays
        /// null until its stage starts.
        /// </summary>
        SplatText splatMain, splatTime, splatHat, splatPrivate;
        
        public int currentType = 0;
        public bool Enable = false;

        /// <summary>
        /// Inserts thousands separators into a digit string, so "12345" becomes "12,345". For more
        /// than six characters the second insert uses the length after the first one, so "1234567"
        /// becomes "1234,567" and then "1,234,567".
        /// </summary>
        public string AddScoreCommas(string scoreString)
        {
            if (scoreString.Length > 6)
            {
                scoreString = scoreString.Insert(scoreString.Length - 3, ",");
                scoreString = scoreString.Insert(scoreString.Length - 7, ",");
            }
            else if (scoreString.Length > 3)
            {
                scoreString = scoreString.Insert(scoreString.Length - 3, ",");
            }
            return scoreString;
        }

        /// <summary>
        /// Label text for a tally line, built from the value currently shown. The hat count is the
        /// number of privates, plus the captain, who are not Unprotected.
        /// </summary>
        public string GetScoreString(EndLevelScoreType type)
        {
            int score = CurrentScore[(int)type];

            string scoreString = AddScoreCommas(score.ToString());

            int hat = 0;
            foreach (Private p in PrivatesHelper.Privates)
            {
                if (!p.Unprotected)
                {
                    hat++;
                }
            }
            if (!Captain.Get().Unprotected)
            {
                hat++;
            }
            switch (type)
            {
                case EndLevelScoreType.Main:
                    scoreString = "SCORE: " + scoreString;
                    break;
                case EndLevelScoreType.Private:
                    scoreString = "> privates alive bonus x " + PrivatesHelper.Privates.Count + " : " + scoreString;
                    break;
                case EndLevelScoreType.Hat:
                    scoreString = "> hats survived bonus x " + hat + " : " + scoreString;
                    break;
                case EndLevelScoreType.Time:
                    scoreString = "> time bonus: " + scoreString;
                    break;
            }
            
            return scoreString;
        }
        /// <summary>
        /// Same label as GetScoreString but for a given value; it is used as the final text a splat
        /// settles on.
        /// </summary>
        public string GetScoreFinalString(EndLevelScoreType type, int score)
        {
            string scoreString = AddScoreCommas(score.ToString());

            int hat = 0;
            foreach (Private p in PrivatesHelper.Privates)
            {
                if (!p.Unprotected)
                {
                    hat++;
                }
            }
            if (!Captain.Get().Unprotected)
            {
                hat++;
            }
            switch (type)
            {
                case EndLevelScoreType.Main:
                    scoreString = "SCORE: " + scoreString;
                    break;
                case EndLevelScoreType.Private:
                    scoreString = "> privates alive bonus x " + PrivatesHelper.Privates.Count + " : " + scoreString;
                    break;
                case EndLevelScoreType.Hat:
                    scoreString = "> hats survived bonus x " + hat + " : " + scoreString;
                    break;
                case EndLevelScoreType.Time:
                    scoreString = "> time bonus: " + scoreString;
                    break;
            }

            return scoreString;
        }

        /// <summary>
        /// Ignores zero and negative values and stores ten times any other value: AddScore(0, 5)
        /// adds 50 to that entry.
        /// </summary>
        public void AddScore(int type, int Value)
        {
            if (Value > 0)
            {
                Score[type] += Value * 10;
            }
        }
        public void Update(GameTime time)
        {
            if (!Enable)
            {
                return;
            }

            // The first enabled update clears leftover splat texts and starts the stage sequence.
            if (bFirstUpdate)
            {
                SplatRenderer.Instance.SplatTextList.Clear();

                TimerArray = new EndLevelTimerArray(this);
                TimerArray.Start();

                bFirstUpdate = false;
            }

            
            // Ticks when the 5 ms IncreaseTimer has run out or was never started.
            if (IncreaseTimer.Expired || !IncreaseTimer.Running)
            {
                for (int i = 0; i < 4; i++)
                {
                    
                    if (CurrentScore[i] < Score[i])
                    {
                        float deltaDelta = 100.0f;

                        // The step is one hundredth of the distance from where this count started,
                        // truncated, and clamped so it does not pass the target. For Main going
                        // from 0 to 123456, the step is 1234.
                        int moveScore = (int)((Score[i] - StartCurrentScore[i]) / deltaDelta);
                        if ((Score[i] - CurrentScore[i]) < moveScore)
                        {
                            moveScore = Score[i] - CurrentScore[i];
                        }

                        CurrentScore[i] += moveScore;

                        // Any change in a bonus entry is mirrored, with the opposite sign, in
                        // Main's target.
                        if (i > 0)
                        {
                            Score[(int)EndLevelScoreType.Main] -= moveScore;
                        }
                    }
                    else if (CurrentScore[i] > Score[i])
                    {
                        float deltaDelta = 100.0f;

                        // When counting down, the step is negative. For example, a 50000 time
                        // bonus whose target drops to 0 moves by -500 per tick, and Main's target
                        // gains 500 each tick.
                        int moveScore = (int)((Score[i] - StartCurrentScore[i]) / deltaDelta);
                        if ((Score[i] - CurrentScore[i]) > moveScore)
                        {
                            moveScore = Score[i] - CurrentScore[i];
                        }

                        CurrentScore[i] += moveScore;

                        if (i > 0)
                        {
                            Score[(int)EndLevelScoreType.Main] -= moveScore;
                        }
                    }
                    else
                    {
                        // At rest, the start point follows the shown value, so the next change of
                        // target measures its step from here.
                        StartCurrentScore[i] = CurrentScore[i];
                    }

                    IncreaseTimer.MillisecondsUntilExpire = 5;
                    IncreaseTimer.Start();

                }
            }
        }
        public void Draw(SpriteBatch batch, Vector2 pos)
        {
        }

        /// <summary>
        /// Stages added with their durations in milliseconds. Each Splat stage adds a line of text,
        /// and each Add stage sets a target for Update to count toward.
        /// </summary>
        public class EndLevelTimerArray : TimerArray
        {
            public EndLevelScore Score;

            public EndLevelTimerArray(EndLevelScore score)
                : base(DeltaStyle.Linear)
            {
                Score = score;


                AddStage("PrepareScores", 0);

                AddStage("SplatMainScore", 1000);
                AddStage("AddMainScore", 3000);

                AddStage("SplatTimeBonusScore", 1000);
                AddStage("AddTimeBonusScore", 3000);
                AddStage("SplatHatBonusScore", 1000);
                AddStage("AddHatBonusScore", 3000);
                AddStage("SplatPrivatesBonusScore", 1000);
                AddStage("AddPrivatesBonusScore", 3000);
            }

            public override void OnStageStart(string stage)
            {
                // Computes all the bonuses once. Score and CurrentScore get the same value, so
                // nothing counts until a later Add stage changes the target.
                if (stage == "PrepareScores")
                {
                    int hat = 0;
                    foreach (Private p in PrivatesHelper.Privates)
                    {
                        if (!p.Unprotected)
                        {
                            hat++;
                        }
                    }
                    if (!Captain.Get().Unprotected)
                    {
                        hat++;
                    }

                    {
                        // GameClock is converted from milliseconds to minutes and compared with a
                        // par time per level, which is 11 for any level not listed. Finishing at
                        // or under par gives 50000 and anything slower gives 0: on level 0, 7.5
                        // minutes earns the bonus and 9 minutes does not.
                        float time = InGameScore.Instance.GameClock;

                        float scoreMax = 50000;
                        

                        int minutes = 11;
                        switch (SetUpLevels.Level)
                        {
                            case 0:
                                minutes = 8;
                                break;
                            case 1:
                                minutes = 7;
                                break;
                            case 2:
                                minutes = 12;
                                break;
                            case 3:
                                minutes = 7;
                                break;
                            case 4:
                                minutes = 11;
                                break;
                        }

                        time /= 1000;
                        time /= 60;
                        if (time > minutes)
                        {
                            time = 0;
                        }
                        else if (time <= minutes)
                        {
                            time = scoreMax;
                        }

                        {
                            // Each hat left gives 20000 and each private still in the list gives
                            // 50000; three hats and two privates give 60000 and 100000.
                            int hatScore = hat * 20000;

                            Score.Score[(int)EndLevelScoreType.Time] = (int)time;
                            Score.CurrentScore[(int)EndLevelScoreType.Time] = (int)time;

                            Score.Score[(int)EndLevelScoreType.Private] = PrivatesHelper.Privates.Count * 50000;
                            Score.CurrentScore[(int)EndLevelScoreType.Private] = PrivatesHelper.Privates.Count * 50000;

                            Score.Score[(int)EndLevelScoreType.Hat] = hatScore;
                            Score.CurrentScore[(int)EndLevelScoreType.Hat] = hatScore;
                        }
                    }
                }

                if (stage == "SplatMainScore")
                {
                    string text = Score.GetScoreString(EndLevelScoreType.Main);
                    // The final text is the in-game score plus all three bonuses, so the main
                    // splat settles on the grand total.
                    string text2 = Score.GetScoreFinalString(EndLevelScoreType.Main, InGameScore.Instance.Score + Score.CurrentScore[(int)EndLevelScoreType.Private] + Score.CurrentScore[(int)EndLevelScoreType.Hat] + Score.CurrentScore[(int)EndLevelScoreType.Time]);
                    Score.splatMain = new SplatText(IxvaZa.Assets.Manager.Instance.GetFont("MainMenuFont4"), text, text2, new Vector2(400, 100), 5.0f, 0.0f, false);

                    SplatRenderer.Instance.SplatTextList.Add(Score.splatMain);
                    Score.splatMain.sizeMultiplier *= 1.2f;
                }

                if (stage == "AddMainScore")
                {
                    // Main counts up from its current value to the in-game score.
                    Score.Score[(int)EndLevelScoreType.Main] = InGameScore.Instance.Score;
                }

                if (stage == "SplatTimeBonusScore")
                {
                    string text = Score.GetScoreString(EndLevelScoreType.Time);
                    string text2 = Score.GetScoreFinalString(EndLevelScoreType.Time, 0);
                    Score.splatTime = new SplatText(IxvaZa.Assets.Manager.Instance.GetFont("MainMenuFont6"), text, text2, new Vector2(300, 250), -6.0f, 0.0f, false);
                    SplatRenderer.Instance.SplatTextList.Add(Score.splatTime);
                }
                if (stage == "AddTimeBonusScore")
                {
                    // The bonus target becomes 0, so Update drains this bonus into Main step by
                    // step.
                    Score.splatTime.DoRecalc = false;
                    Score.Score[(int)EndLevelScoreType.Time] = 0;
                }

                if (stage == "SplatHatBonusScore")
                {
                    string text = Score.GetScoreString(EndLevelScoreType.Hat);
                    string text2 = Score.GetScoreFinalString(EndLevelScoreType.Hat, 0);
                    Score.splatHat = new SplatText(IxvaZa.Assets.Manager.Instance.GetFont("MainMenuFont6"), text, text2, new Vector2(380, 300), 0.0f, 0.0f, false);

                    SplatRenderer.Instance.SplatTextList.Add(Score.splatHat);
                }
                if (stage == "AddHatBonusScore")
                {
                    Score.splatHat.DoRecalc = false;
                    Score.Score[(int)EndLevelScoreType.Hat] = 0;
                }

                if (stage == "SplatPrivatesBonusScore")
                {
                    string text = Score.GetScoreString(EndLevelScoreType.Private);
                    string text2 = Score.GetScoreFinalString(EndLevelScoreType.Private, 0);
                    Score.splatPrivate = new SplatText(IxvaZa.Assets.Manager.Instance.GetFont("MainMenuFont6"), text, text2, new Vector2(370, 370), 5.0f, 0.0f, false);
                    SplatRenderer.Instance.SplatTextList.Add(Score.splatPrivate);
                }
                if (stage == "AddPrivatesBonusScore")
                {
                    Score.splatPrivate.DoRecalc = false;
                    Score.Score[(int)EndLevelScoreType.Private] = 0;
                }

                base.OnStageStart(stage);
            }
            /// <summary>
            /// Refreshes every existing splat from CurrentScore on each stage update, so the shown
            /// numbers follow the counting done in Update.
            /// </summary>
            public override void OnStageUpdate(string stage, GameTime time)
            {
                if (Score.splatMain != null)
                {
                    Score.splatMain.Text = Score.GetScoreString(EndLevelScoreType.Main);
                }
                if (Score.splatTime != null)
                {
                    Score.splatTime.Text = Score.GetScoreString(EndLevelScoreType.Time);
                }
                if (Score.splatPrivate != null)
                {
                    Score.splatPrivate.Text = Score.GetScoreString(EndLevelScoreType.Private);
                }
                if (Score.splatHat != null)
                {
                    Score.splatHat.Text = Score.GetScoreString(EndLevelScoreType.Hat);
                }

                base.OnStageUpdate(stage, time);
            }
            public override void OnStageEnd(string stage)
            {
                base.OnStageEnd(stage);
            }
        }
    }
}
