using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Privates.States;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// The program as a user meets it: PrivatesGame runs frame by frame, keys come in through the
    /// console, and the screen is the console line of the text drawn. Each test plays in a fresh
    /// working folder that holds a copy of Content.
    /// </summary>
    public class StartTests : IDisposable
    {
        private const string MainMenu = "Play | Options | Exit";
        private const string Down = "\u001b[B";
        private const string Up = "\u001b[A";
        private const string Right = "\u001b[C";
        private const string Escape = "\u001b";

        /// <summary>
        /// The key that picks a menu item.
        /// </summary>
        private const string Confirm = "1";

        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string directory = Path.Combine(Path.GetTempPath(), "privates-start-" + Guid.NewGuid().ToString("N"));

        public StartTests()
        {
            CopyDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content"), Path.Combine(directory, "Content"));
            Environment.CurrentDirectory = directory;

            // What a new process starts with: no input, the title sequence not yet run, no menu
            // music, the default keys (Program.Main), no level script running.
            Fresh.Engine();
            TitleBackground.Instance.Timer.TimerList.Clear();
            TitleBackground.Instance.Timer.FinishedTitleSequence = false;
            TitleBackground.Instance.Timer.bDoMusic = true;
            MainMenuState.MusicStartTimer.Reset();
            MainMenuState.menu1 = null;
            MainMenuState.menu3 = null;
            new Keys[] { Keys.A, Keys.D, Keys.W, Keys.Space, Keys.D1, Keys.D2, Keys.D3, Keys.D4 }.CopyTo(SetUpLevels.KeyBindings, 0);
            SetUpLevels.Level = -1;
            PrivatesHelper.Captain = null;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(directory, true);
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from))
                CopyDirectory(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        private static PrivatesGame Start(QuickStart quickStart)
        {
            PrivatesGame.QuickStart = quickStart;
            return new PrivatesGame();
        }

        /// <summary>
        /// Runs frames until the screen shows a line that starts with the text, for at most the
        /// given seconds of game time.
        /// </summary>
        private static bool RunUntil(PrivatesGame game, string text, double seconds)
        {
            for (int frame = 0; frame < seconds * 60; frame++)
            {
                game.Tick();
                if (ConsoleScreen.LastLine.StartsWith(text))
                    return true;
            }
            return false;
        }

        private static void Run(PrivatesGame game, double seconds)
        {
            for (int frame = 0; frame < seconds * 60; frame++)
                game.Tick();
        }

        /// <summary>
        /// Types the keys and runs the frames they take (each is held 6 frames, then let go for
        /// one), and half a second more.
        /// </summary>
        private static void Type(PrivatesGame game, string keys)
        {
            ConsoleInput.Feed(keys);
            int count = keys.Replace(Down, "v").Replace(Up, "^").Replace(Right, ">").Length;
            for (int frame = 0; frame < count * 7 + 30; frame++)
                game.Tick();
        }

        private static string Times(string key, int count)
        {
            return string.Concat(Enumerable.Repeat(key, count));
        }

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
