using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// Level select over Content/leveldata.dat: a level opens when the one before it is finished,
    /// and shows its high score. The menu's third and fourth places hold the fourth and third
    /// maps, whose level indexes (and so high-score slots) are 3 and 2.
    /// </summary>
    public class LevelSelectTests : Play
    {
        /// <summary>
        /// Starts in level select and waits until the menu takes keys: it shows the first level's
        /// high score (or Back alone) and lets 100 ms pass.
        /// </summary>
        private static PrivatesGame StartLevelSelect(string screen)
        {
            PrivatesGame game = Start(QuickStart.StartLevelSelect);
            Assert.True(RunUntil(game, screen, 2));
            Run(game, 0.1);
            return game;
        }

        [Fact]
        public void OnlyAnOpenLevelStartsAndItsHighScoreShows()
        {
            WriteLevelData(1, 1234567, 0, 0, 0, 0);
            PrivatesGame game = StartLevelSelect("Back | hiscore: | 1,234,567");

            Type(game, Down + Confirm);
            Run(game, 1);
            Assert.Equal("Back", ConsoleScreen.LastLine);
            Assert.Equal(-1, SetUpLevels.Level);

            Type(game, Up + Confirm);
            Assert.True(RunUntil(game, () => SetUpLevels.Level == 0, 2));
        }

        [Fact]
        public void TheThirdAndFourthPlacesShowAndPlayTheFourthAndThirdLevels()
        {
            WriteLevelData(5, 1000, 2000, 3000, 4000, 5000);
            PrivatesGame game = StartLevelSelect("Back | hiscore: | 1,000");
            foreach (string highScore in new[] { "2,000", "4,000", "3,000", "5,000" })
            {
                Type(game, Down);
                Assert.StartsWith("Back | hiscore: | " + highScore, ConsoleScreen.LastLine);
            }

            Type(game, Up + Up + Confirm);
            Assert.True(RunUntil(game, () => SetUpLevels.Level == 3, 2));
        }
    }
}
