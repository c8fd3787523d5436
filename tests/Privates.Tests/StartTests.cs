using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// Start-up, the quick starts, the options and key files, Exit and the credits over a level.
    /// </summary>
    public class StartTests : Play
    {
        private const string MainMenu = "Play | Options | Exit";

        [Fact]
        public void StartUpPlaysTheTitleSequenceThenReachesTheMainMenu()
        {
            PrivatesGame game = Start(QuickStart.Normal);

            Assert.False(RunUntil(game, MainMenu, 10));
            Assert.True(RunUntil(game, MainMenu, 20));
        }

        [Fact]
        public void SkipStartupOpensTheMainMenu()
        {
            Assert.True(RunUntil(Start(QuickStart.StartMainMenu), MainMenu, 6));
        }

        [Fact]
        public void LevelSelectOpensTheLevelSelection()
        {
            Assert.True(RunUntil(Start(QuickStart.StartLevelSelect), "Back", 2));
        }

        [Fact]
        public void AMapPathStartsPlayOnThatMap()
        {
            PrivatesGame.Map = "Content/levels/Untitled Map 2.zcl";
            PrivatesGame game = Start(QuickStart.StartInGame);

            game.Tick();

            Assert.Equal(1, SetUpLevels.Level);
            Assert.NotNull(PrivatesHelper.Captain);
        }

        [Fact]
        public void SavedOptionsAreTriedFirstAndKeptOnceTheMainMenuIsReached()
        {
            PrivatesGame game = Start(QuickStart.StartMainMenu);
            Assert.True(RunUntil(game, MainMenu, 6));
            Type(game, Down + Confirm);
            Assert.StartsWith("Resolution  < 800 x 600 >", ConsoleScreen.LastLine);

            // Save restarts the program with "skipstartup"; there is no Privates.exe to start here.
            Type(game, Right);
            Exception restart = Record.Exception(() => Type(game, Times(Down, 9) + Confirm));
            Assert.IsType<Win32Exception>(restart);
            Assert.Equal("1024 x 768", File.ReadAllLines("testoptions.txt")[0]);
            Assert.False(File.Exists("gameoptions.txt"));

            game = Start(QuickStart.StartMainMenu);
            Assert.Equal("1024 x 768", PrivatesGame.GameOptions.Resolution);
            Assert.True(RunUntil(game, MainMenu, 6));
            game.Tick();

            Assert.False(File.Exists("testoptions.txt"));
            Assert.Equal("1024 x 768", File.ReadAllLines("gameoptions.txt")[0]);
        }

        [Fact]
        public void TheKeyScreenSavesTheKeysToKeysDat()
        {
            PrivatesGame game = Start(QuickStart.StartMainMenu);
            Assert.True(RunUntil(game, MainMenu, 6));
            Type(game, Down + Confirm);
            Type(game, Times(Down, 8) + Confirm);
            Assert.StartsWith("Run Left  A", ConsoleScreen.LastLine);

            Type(game, Confirm + "j");
            Assert.StartsWith("Run Left  J", ConsoleScreen.LastLine);
            Type(game, Times(Down, 8) + Confirm);

            using (BinaryReader reader = new BinaryReader(File.OpenRead("keys.dat")))
            {
                Assert.Equal((int)Keys.J, reader.ReadInt32());
                Assert.Equal((int)Keys.D, reader.ReadInt32());
            }
        }

        [Fact]
        public void ExitEndsTheGame()
        {
            PrivatesGame game = Start(QuickStart.StartMainMenu);
            bool stoppedByTest = false;
            Thread player = new Thread(() =>
            {
                Stopwatch clock = Stopwatch.StartNew();
                while (ConsoleScreen.LastLine != MainMenu && clock.Elapsed.TotalSeconds < 20)
                    Thread.Sleep(20);
                ConsoleInput.Feed(Down + Down + Confirm);
                while (clock.Elapsed.TotalSeconds < 20)
                    Thread.Sleep(20);
                stoppedByTest = true;
                game.Exit();
            });
            player.IsBackground = true;
            player.Start();

            game.Run();

            Assert.False(stoppedByTest);
        }

        [Fact]
        public void TheEndCreditsPlayOverTheLevelAndHandItBack()
        {
            PrivatesGame.Map = "Content/levels/Untitled Map 2.zcl";
            PrivatesGame game = Start(QuickStart.StartInGame);
            Captain captain = null;
            // The level's clock runs whenever no cutscene letterbox is up.
            float clock = -1;
            for (int frame = 0; frame < 30 * 60 && clock < 0; frame++)
            {
                float before = InGameScore.Instance.GameClock;
                game.Tick();
                captain = PrivatesHelper.Captain;
                if (InGameScore.Instance.GameClock > before && before > 0)
                    clock = InGameScore.Instance.GameClock;
            }

            // What the last level's script does: SomeActionNode(Credits).
            SetUpLevels.levels.SomeActionInit(Privates.AGXNodes.SomeAction.Credits);
            Run(game, 2);
            Assert.False(SetUpLevels.StartCredits);
            Assert.False(SetUpLevels.DoneCredits);
            Assert.Equal(clock, InGameScore.Instance.GameClock);

            Type(game, Escape);
            Run(game, 1);

            Assert.True(SetUpLevels.DoneCredits);
            Assert.Same(captain, PrivatesHelper.Captain);
            Assert.True(InGameScore.Instance.GameClock > clock);
        }
    }
}
