using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Privates.Tests
{
    /// <summary>
    /// The program as a user meets it: PrivatesGame runs frame by frame, keys come in through the
    /// console, and the screen is the console line of the text drawn. Each test plays in a fresh
    /// working folder that holds a copy of Content, with the game's statics as a new process has
    /// them.
    /// </summary>
    public abstract class Play : IDisposable
    {
        protected const string Down = "\u001b[B";
        protected const string Up = "\u001b[A";
        protected const string Right = "\u001b[C";
        protected const string Escape = "\u001b";

        /// <summary>
        /// The key that picks a menu item.
        /// </summary>
        protected const string Confirm = "1";

        private readonly string oldDirectory = Environment.CurrentDirectory;
        private readonly string directory = Path.Combine(Path.GetTempPath(), "privates-play-" + Guid.NewGuid().ToString("N"));

        protected Play()
        {
            CopyDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content"), Path.Combine(directory, "Content"));
            Environment.CurrentDirectory = directory;

            NewProcess();
        }

        /// <summary>
        /// Puts back the statics as a new process has them, with the default keys Program.Main
        /// sets when there is no keys.dat.
        /// </summary>
        protected static void NewProcess()
        {
            Fresh.Engine();
            new Keys[] { Keys.A, Keys.D, Keys.W, Keys.Space, Keys.D1, Keys.D2, Keys.D3, Keys.D4 }.CopyTo(SetUpLevels.KeyBindings, 0);
        }

        /// <summary>
        /// Leaves the statics as a new process has them for the tests that follow (an Exit from
        /// the pause menu leaves it open, for one).
        /// </summary>
        public void Dispose()
        {
            NewProcess();
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Writes Content/leveldata.dat: the first `open` places open, and the five high scores.
        /// </summary>
        protected static void WriteLevelData(int open, params int[] highScores)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create("Content/leveldata.dat")))
            {
                for (int slot = 0; slot < 5; slot++)
                {
                    writer.Write(slot < open);
                    writer.Write(highScores[slot]);
                }
            }
        }

        private static void CopyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from))
                CopyDirectory(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        protected static PrivatesGame Start(QuickStart quickStart)
        {
            PrivatesGame.QuickStart = quickStart;
            return new PrivatesGame();
        }

        /// <summary>
        /// Starts play on the map, as `Privates.exe "Content/levels/..."` does, and runs its first
        /// frame, which enters the level.
        /// </summary>
        protected static PrivatesGame StartOn(string map)
        {
            PrivatesGame.Map = "Content/levels/" + map;
            PrivatesGame game = Start(QuickStart.StartInGame);
            game.Tick();
            return game;
        }

        /// <summary>
        /// Runs frames until the screen shows a line that starts with the text, for at most the
        /// given seconds of game time.
        /// </summary>
        protected static bool RunUntil(PrivatesGame game, string text, double seconds)
        {
            return RunUntil(game, () => ConsoleScreen.LastLine.StartsWith(text), seconds);
        }

        /// <summary>
        /// Runs frames until the condition holds, for at most the given seconds of game time.
        /// </summary>
        protected static bool RunUntil(PrivatesGame game, Func<bool> done, double seconds)
        {
            for (int frame = 0; frame < seconds * 60; frame++)
            {
                game.Tick();
                if (done())
                    return true;
            }
            return false;
        }

        protected static void Run(PrivatesGame game, double seconds)
        {
            for (int frame = 0; frame < seconds * 60; frame++)
                game.Tick();
        }

        /// <summary>
        /// Types the keys and runs the frames they take (each is held 6 frames, then let go for
        /// one), and half a second more.
        /// </summary>
        protected static void Type(PrivatesGame game, string keys)
        {
            ConsoleInput.Feed(keys);
            int count = keys.Replace(Down, "v").Replace(Up, "^").Replace(Right, ">").Length;
            for (int frame = 0; frame < count * 7 + 30; frame++)
                game.Tick();
        }

        protected static string Times(string key, int count)
        {
            return string.Concat(Enumerable.Repeat(key, count));
        }
    }
}
