// Stand-in for XNA Framework 3.1: a font in which every character is 10 by 20 pixels.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class SpriteFont
    {
        private const int CharacterWidth = 10;

        private const int LineSpacing = 20;

        /// <summary>
        /// The widest line's characters side by side, by one line spacing per line; lines end at
        /// '\n' and '\r' takes no room. "ab\ncde" measures 30 by 40.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            if (text.Length == 0)
            {
                return Vector2.Zero;
            }
            string[] lines = text.Replace("\r", string.Empty).Split('\n');
            int widest = 0;
            foreach (string line in lines)
            {
                widest = Math.Max(widest, line.Length);
            }
            return new Vector2(widest * CharacterWidth, lines.Length * LineSpacing);
        }
    }
}
