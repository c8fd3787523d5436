// Stand-in for XNA Framework 3.1: the screen is the console. The text drawn in a frame is written
// to standard output as one line when it differs from the last line written.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    internal static class ConsoleScreen
    {
        private static readonly List<string> frame = new List<string>();

        /// <summary>
        /// The last line written: what the screen shows. Empty until a frame shows text.
        /// </summary>
        internal static string LastLine { get; private set; } = string.Empty;

        /// <summary>
        /// Called by SpriteBatch.DrawString. Text drawn fully transparent does not show, and a text
        /// drawn again straight after itself (its shadow copies) shows once. Line breaks become
        /// spaces so that a frame stays one line.
        /// </summary>
        internal static void Add(string text, Color color)
        {
            if (color.A == 0)
            {
                return;
            }
            string shown = text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            if (frame.Count > 0 && frame[frame.Count - 1] == shown)
            {
                return;
            }
            frame.Add(shown);
        }

        /// <summary>
        /// Called by Game once per frame: writes the frame's text joined by " | " if it differs from
        /// the last line written, then starts the next frame.
        /// </summary>
        internal static void EndFrame()
        {
            string line = string.Join(" | ", frame);
            frame.Clear();
            if (line != LastLine)
            {
                LastLine = line;
                Console.WriteLine(line);
            }
        }
    }
}
