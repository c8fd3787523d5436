/*
 * Drives PrivatesGame through inherited helpers (Start with a quick-start mode, Tick, Run,
 * RunUntil and Type of key strings), reads the text menu from ConsoleScreen.LastLine and checks
 * the options, keys and attainments files in the working directory. The exit test instead runs the
 * program's real entry point on the test thread, while a second thread watches ConsoleScreen and
 * feeds ConsoleInput.
 */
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

            // The menu must be missing at RunUntil's limit of 10 yet present by 20, which pins the
            // title sequence's length between the two.
            Assert.False(RunUntil(game, MainMenu, 10));
            Assert.True(RunUntil(game, MainMenu, 20));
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
            // The chosen resolution, 1024 x 768 after one Right from 800 x 600, goes to
            // testoptions.txt only, and gameoptions.txt stays unwritten.
            Assert.Equal("1024 x 768", File.ReadAllLines("testoptions.txt")[0]);
            Assert.False(File.Exists("gameoptions.txt"));

            game = Start(QuickStart.StartMainMenu);
            Assert.Equal("1024 x 768", PrivatesGame.GameOptions.Resolution);
            Assert.True(RunUntil(game, MainMenu, 6));
            // Reaching the main menu with the tried options is what keeps them: one tick later
            // testoptions.txt has been replaced by gameoptions.txt holding the same resolution.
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
            // A, freed by Run Left, can be bound again.
            Type(game, Times(Down, 2) + Confirm + "a");
            Assert.StartsWith("Run Left  J | Run Right  D | Jump  A |", ConsoleScreen.LastLine);
            // Six more Downs reach the item that saves and leaves, after which keys.dat holds one
            // Int32 key code per action in screen order: Run Left, Run Right, Jump.
            Type(game, Times(Down, 6) + Confirm);

            using (BinaryReader reader = new BinaryReader(File.OpenRead("keys.dat")))
            {
                Assert.Equal((int)Keys.J, reader.ReadInt32());
                Assert.Equal((int)Keys.D, reader.ReadInt32());
                Assert.Equal((int)Keys.A, reader.ReadInt32());
            }
        }

        /// <summary>
        /// `Privates.exe levelselect` with a keys.dat that makes Enter the blaster key, which also
        /// picks menu items, and an attainments.dat with the sperm unlocked: Back, then Exit.
        /// </summary>
        [Fact]
        public void TheProgramStartsWhereItsArgumentSaysWithTheSavedKeysAndLeavesByExit()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create("keys.dat")))
            {
                foreach (Keys key in new[] { Keys.A, Keys.D, Keys.W, Keys.Space, Keys.Enter, Keys.D2, Keys.D3, Keys.D4 })
                    writer.Write((int)key);
            }
            byte[] attainments = new byte[(int)Attainments.Max];
            attainments[(int)Attainments.Sperm] = 1;
            File.WriteAllBytes("attainments.dat", attainments);

            ManualResetEvent ended = new ManualResetEvent(false);
            bool stoppedByTest = false;
            Thread player = new Thread(() =>
            {
                // Polls every 20 ms until the last line starts with text, giving false if the
                // program has ended or 30 s have passed, then returns true only if the program is
                // still running 200 ms later.
                Func<string, bool> shown = text =>
                {
                    Stopwatch clock = Stopwatch.StartNew();
                    while (!ConsoleScreen.LastLine.StartsWith(text))
                    {
                        if (ended.WaitOne(20) || clock.Elapsed.TotalSeconds > 30)
                            return false;
                    }
                    return !ended.WaitOne(200);
                };
                if (shown("Back"))
                {
                    ConsoleInput.Feed(Up + "\n");
                    if (shown(MainMenu))
                        ConsoleInput.Feed(Down + Down + "\n");
                }
                // If the program has not ended 5 s after the keys were fed, the thread exits the
                // game itself and records that, so the test fails at stoppedByTest instead of
                // hanging.
                if (!ended.WaitOne(5000))
                {
                    stoppedByTest = true;
                    PrivatesGame.Game.Exit();
                }
            });
            player.Start();

            typeof(PrivatesGame).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "levelselect" } });
            ended.Set();
            player.Join();

            Assert.False(stoppedByTest);
            Assert.True(AttainmentManager.AttainmentList[(int)Attainments.Sperm].Unlocked);
        }

        [Fact]
        public void TheEndCreditsPlayOverTheLevelAndHandItBack()
        {
            PrivatesGame.Map = "Content/levels/Untitled Map 2.zcl";
            PrivatesGame game = Start(QuickStart.StartInGame);
            Captain captain = null;
            // The level's clock runs whenever no cutscene letterbox is up.
            float clock = -1;
            // Ticks at most 30 * 60 frames, keeping the captain seen each frame, until the game
            // clock is seen to rise from a value above zero; clock then holds that reading.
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
            // Two units of Run into the credits leave the game clock exactly at its recorded
            // value, so the level's clock stands still while they play.
            Assert.Equal(clock, InGameScore.Instance.GameClock);

            // Escape ends the credits, and the level comes back with the same Captain instance and
            // its clock running again.
            Type(game, Escape);
            Run(game, 1);

            Assert.True(SetUpLevels.DoneCredits);
            Assert.Same(captain, PrivatesHelper.Captain);
            Assert.True(InGameScore.Instance.GameClock > clock);
        }
    }
}
