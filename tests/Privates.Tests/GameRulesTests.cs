using System;
using System.IO;
using IxvaZa.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// These tests change the working directory and tick the shared timer manager, so they run
    /// alone.
    /// </summary>
    [CollectionDefinition("GameRules", DisableParallelization = true)]
    public class GameRulesCollection
    {
    }

    /// <summary>
    /// Attainments and level progress survive a restart through their files, and the end-of-level
    /// tally adds the time, hat and privates bonuses to the score.
    /// </summary>
    [Collection("GameRules")]
    public class GameRulesTests
    {
        /// <summary>
        /// Runs the body with a fresh temporary folder as the working directory.
        /// </summary>
        static void InTempDirectory(Action body)
        {
            string old = Environment.CurrentDirectory;
            string dir = Path.Combine(Path.GetTempPath(), "privates-rules-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            try
            {
                body();
            }
            finally
            {
                Environment.CurrentDirectory = old;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UnlockedAttainmentsAreSavedAndLoadedBack()
        {
            InTempDirectory(() =>
            {
                AttainmentManager manager = AttainmentManager.Instance;
                foreach (Attainment a in AttainmentManager.AttainmentList)
                    a.Unlocked = false;

                manager.UnlockAttainment(Attainments.Lice);
                manager.UnlockAttainment(Attainments.Yeast);
                Assert.Equal((long)Attainments.Max, new FileInfo("attainments.dat").Length);

                foreach (Attainment a in AttainmentManager.AttainmentList)
                    a.Unlocked = false;
                float delta = manager.UnlockDelta;
                manager.LoadAttainments();

                foreach (Attainment a in AttainmentManager.AttainmentList)
                    Assert.Equal(a.attainment == Attainments.Lice || a.attainment == Attainments.Yeast, a.Unlocked);
                // Each unlock loaded makes the privates switch ammo faster.
                Assert.Equal(delta - 0.2f, manager.UnlockDelta, 3);
            });
        }

        [Fact]
        public void LevelDataIsSavedAndLoadedBack()
        {
            InTempDirectory(() =>
            {
                Directory.CreateDirectory("Content");
                Array.Clear(SetUpLevels.LevelUnlocked, 0, 5);
                Array.Clear(SetUpLevels.HighScore, 0, 5);

                // Without the file only the first level is open.
                SetUpLevels.LoadLevelData();
                Assert.Equal(new[] { true, false, false, false, false }, SetUpLevels.LevelUnlocked);

                SetUpLevels.LevelUnlocked[1] = true;
                SetUpLevels.LevelUnlocked[4] = true;
                SetUpLevels.HighScore[0] = 123456;
                SetUpLevels.HighScore[2] = 7;
                SetUpLevels.SaveLevelData();
                Assert.Equal(25, new FileInfo("Content/leveldata.dat").Length);

                Array.Clear(SetUpLevels.LevelUnlocked, 0, 5);
                Array.Clear(SetUpLevels.HighScore, 0, 5);
                SetUpLevels.LoadLevelData();
                Assert.Equal(new[] { true, true, false, false, true }, SetUpLevels.LevelUnlocked);
                Assert.Equal(new[] { 123456, 0, 7, 0, 0 }, SetUpLevels.HighScore);
            });
        }

        static GameTime Frame()
        {
            TimeSpan step = TimeSpan.FromMilliseconds(16);
            return new GameTime(TimeSpan.Zero, step, TimeSpan.Zero, step);
        }

        /// <summary>
        /// Sets up a captain and three privates as the level does, the captain and the first
        /// private with their hats and the other two without, and a fresh tally.
        /// </summary>
        static EndLevelScore StartTally(int level, float minutesPlayed, int inGameScore)
        {
            Game game = new Game();
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(game);
            graphics.ApplyChanges();
            IxvaZa.Assets.Manager.Instance.Initialise(new ContentManager(game.Services), graphics.GraphicsDevice, new SpriteBatch(graphics.GraphicsDevice));
            new SplatRenderer(game);

            PrivatesHelper.Captain = Captain.Create();
            PrivatesHelper.Privates.Clear();
            for (int i = 0; i < 3; i++)
                PrivatesHelper.Privates.Add(Private.Create(PrivatesHelper.Captain));
            PrivatesHelper.Privates[1].Unprotected = true;
            PrivatesHelper.Privates[2].Unprotected = true;

            SetUpLevels.Level = level;
            InGameScore.Instance.GameClock = minutesPlayed * 60 * 1000;
            InGameScore.Instance.Score = inGameScore;

            EndLevelScore score = EndLevelScore.Instance;
            Array.Clear(score.Score, 0, 4);
            Array.Clear(score.CurrentScore, 0, 4);
            Array.Clear(score.StartCurrentScore, 0, 4);
            score.bFirstUpdate = true;
            score.Enable = true;
            return score;
        }

        [Fact]
        public void TallyAddsTimeHatAndPrivatesBonusesToTheScore()
        {
            // Level 1 gives the time bonus up to 7 minutes.
            EndLevelScore score = StartTally(1, 6.5f, 12340);

            for (int i = 0; i < 2000; i++)
            {
                TimerManager.Instance.Update(Frame());
                score.Update(Frame());
            }
            score.Enable = false;

            Assert.Equal(12340 + 50000 + 2 * 20000 + 3 * 50000, score.Score[0]);
            Assert.Equal(score.Score[0], score.CurrentScore[0]);
            Assert.Equal(new[] { 0, 0, 0 }, new[] { score.Score[1], score.Score[2], score.Score[3] });
        }

        [Fact]
        public void TimeBonusOnlyUnderTheLevelsLimit()
        {
            // Nine minutes is over level 0's 8 minute limit.
            EndLevelScore score = StartTally(0, 9, 0);
            score.Update(Frame());
            score.Enable = false;
            Assert.Equal(0, score.Score[1]);
        }
    }
}
