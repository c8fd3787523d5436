/*
 * Static helpers that draw and lay out text with a SpriteBatch, so callers must be between the
 * batch's Begin and End. Every drawing path ends in DrawString: the shadowed variants first stamp
 * the string several times in the shadow color at diagonal offsets, then draw it once in the main
 * color on top. The short DrawText overloads look up a font by asset name through Assets.Manager
 * and forward to the full DrawText. The wrapping methods split text at spaces to fit a rectangle's
 * width, and the Scaled variants first map positions from an 800 by 600 layout onto the current
 * screen size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace IxvaZa.UI
{
    public class TextManager
    {        
        private static readonly List<DebugTimerText> RemoveList = new List<DebugTimerText>();
        private static readonly List<DebugTimerText> TimerDebugText = new List<DebugTimerText>();

        #region Main Help Text Function
        /// <summary>
        /// Draw text with my default font and 2-pixel black border
        /// </summary>
        public static void DrawText(SpriteBatch batch, string text, Vector2 Pos, Color Color)
        {
            DrawText(batch, Assets.Manager.Instance.GetFont("Font/HelpText"), text, Pos, TextAlignment.Left, Color, 2, Color.Black);
        }

        /// <summary>
        /// Draws with the "Debug" font through DrawTextQuickShadow with a shadow size of 1; that
        /// method's shadow loop starts at 2, so only the main string is drawn.
        /// </summary>
        public static void DebugText(SpriteBatch batch, string text, Vector2 Pos, Color Color)
        {
            DrawTextQuickShadow(batch, Assets.Manager.Instance.GetFont("Debug"), text, Pos, TextAlignment.Left, Color, 1, Color.Black);
        }

        /// <summary>
        /// Looks the named font up through Assets.Manager on every call, then draws it left-aligned
        /// with a 2-pixel black shadow.
        /// </summary>
        public static void DrawText(SpriteBatch batch, string font, string text, Vector2 Pos, Color Color)
        {
            DrawText(batch, Assets.Manager.Instance.GetFont(font), text, Pos, TextAlignment.Left, Color, 2, Color.Black);
        }
        /// <summary>
        /// Same as the overload above, but with a shadow color chosen by the caller.
        /// </summary>
        public static void DrawText(SpriteBatch batch, string font, string text, Vector2 Pos, Color Color, Color BorderCol)
        {
            DrawText(batch, Assets.Manager.Instance.GetFont(font), text, Pos, TextAlignment.Left, Color, 2, BorderCol);
        }
        #endregion

        public static void Debug(string Text, float Seconds)
        {
            DebugTimerText d = new DebugTimerText();
            d.Timer.SecondsUntilExpire = Seconds;
            d.String = Text;
            d.Timer.Start();
        }

        #region All Other Text Functions

        public static void DrawText(SpriteBatch batch, SpriteFont font, string text, Vector2 Pos, TextAlignment Alignment, Color Color, int ShadowSize, Color ShadowColor)
        {
            // Centre shifts X left by half the measured width, Right shifts it by the whole width,
            // and Left leaves it unchanged. For example, a 120-pixel-wide string centred at X 400
            // starts at 340.
            if (Alignment == TextAlignment.Centre)
            {
                Pos.X = Pos.X - (font.MeasureString(text).X / 2);
            }
            else if (Alignment == TextAlignment.Right)
            {
                Pos.X = Pos.X - font.MeasureString(text).X;
            }

            // Each ring i draws the string four times, offset i pixels diagonally. Despite the
            // names Up, Down, Left and Right, the offsets are (-i,-i), (-i,+i), (+i,+i) and
            // (+i,-i). ShadowSize 2 gives eight shadow draws, and 0 or less gives none.
            for (int i = 1; i <= ShadowSize; i++)
            {
                Vector2 Up = Pos;
                Vector2 Down = Pos;
                Vector2 Right = Pos;
                Vector2 Left = Pos;

                Left.X -= i; Left.Y -= i;
                Right.X -= i; Right.Y += i;
                Up.X += i; Up.Y += i;
                Down.X += i; Down.Y -= i;

                batch.DrawString(font, text, Left, ShadowColor);
                batch.DrawString(font, text, Right, ShadowColor);
                batch.DrawString(font, text, Up, ShadowColor);
                batch.DrawString(font, text, Down, ShadowColor);
            }


            // Drawn last, so the main color lies on top of every shadow copy.
            batch.DrawString(font, text, Pos, Color);
        }

        /// <summary>
        /// Splits the trimmed text into lines that fit Rect.Width, then draws them top to bottom
        /// with left alignment through DrawText.
        /// </summary>
        public static void DrawWrappedText(SpriteBatch batch, SpriteFont font, string text, Rectangle Rect, Color Color, int ShadowSize, Color ShadowColor)
        {
            Vector2 Size = Vector2.Zero;
            List<string> strings = new List<string>();

            text = text.Trim();

            while (true)
            {
                // A leading newline, including one left at the start of the text after a split,
                // becomes a line holding one space, so it still takes up a line's height.
                if (text.Length > 0 && text[0] == '\n')
                {
                    strings.Add(" ");
                    text = text.Substring(1);
                }

                Size = font.MeasureString(text);
                // Once the remaining text is narrower than the rectangle, it becomes the last
                // line.
                if (Size.X < Rect.Width) // One short line
                {
                    break;
                }

                Vector2 LastStringSize = Size;

                int count = 0;
                // Grows the prefix one character at a time. It stops at the end of the text, or at
                // the first space reached once the prefix is at least Rect.Width wide, so the
                // prefix ends with the word that crossed the edge.
                do
                {
                    count++;
                    LastStringSize = font.MeasureString(text.Substring(0, count));
                    if (text.Length < count)
                    {
                        if (text[count] == '\n')
                        {
                            break;
                        }
                    }
                } while (count < text.Length && (LastStringSize.X < Rect.Width || text[count] != ' '));
                // Strip end words
                string WrappedString = text.Substring(0, count);

                if (text.Length >= count || text[count] != '\n') // Check to see if it is newlined
                {
                    // Cutting at the last space drops that crossing word. For example, if "hello
                    // world again" first reaches the width inside "world", the line becomes
                    // "hello" and the text continues with "world again". A single word wider than
                    // the rectangle stays whole on its own line.
                    if (WrappedString.Contains(' '))
                    {
                        WrappedString = WrappedString.Substring(0, WrappedString.LastIndexOf(' '));
                    }
                }
                // If the line would take all but at most one character, the loop stops and the
                // whole remaining text becomes the last line, even if it is wider than the
                // rectangle.
                if ( WrappedString.Length +1 >= text.Length) break;
                strings.Add(WrappedString.Trim());
                // The +1 skips the space that the line was cut at.
                text = text.Substring(WrappedString.Length + 1);
            }
            

            strings.Add(text);

            // The first line's top sits a fixed 25 pixels below Rect.Y.
            float Y = Rect.Y + 25;
            float X = Rect.X;

            foreach (string s in strings)
            {
                DrawText(batch, font, s, new Vector2(X, Y), TextAlignment.Left, Color, ShadowSize, ShadowColor);
                Size = font.MeasureString(s);
                // Each line moves Y down by its own measured height, so a one-space placeholder
                // line still adds a full line of height.
                Y += Size.Y;
            }
        }

        /// <summary>
        /// Splits the text with the same steps as DrawWrappedText, except that the text is not
        /// trimmed first. Returns Rect.X as X and the total height as Y.
        /// </summary>
        public static Vector2 MeasureWrappedText(SpriteFont font, string text, Rectangle Rect)
        {
            float YTot = 0;
            Vector2 Size = Vector2.Zero;
            List<string> strings = new List<string>();

            while (true)
            {
                if (text.Length > 0 && text[0] == '\n')
                {
                    strings.Add(" ");
                    text = text.Substring(1);
                }

                Size = font.MeasureString(text);
                if (Size.X < Rect.Width) // One short line
                {
                    break;
                }

                Vector2 LastStringSize = Size;

                int count = 0;
                do
                {
                    count++;
                    LastStringSize = font.MeasureString(text.Substring(0, count));
                    if (text.Length < count)
                    {
                        if (text[count] == '\n')
                        {
                            break;
                        }
                    }
                } while (count < text.Length && (LastStringSize.X < Rect.Width || text[count] != ' '));
                // Strip end words
                string WrappedString = text.Substring(0, count);
                if (text.Length >= count || text[count] != '\n') // Check to see if it is newlined
                {
                    if (WrappedString.Contains(' '))
                    {
                        WrappedString = WrappedString.Substring(0, WrappedString.LastIndexOf(' '));
                    }
                }
                if (WrappedString.Length + 1 >= text.Length) break;
                strings.Add(WrappedString.Trim());
                text = text.Substring(WrappedString.Length + 1);
            }

            strings.Add(text);

            float Y = Rect.Y + Size.Y;
            float X = Rect.X;

            // Every line adds the same height, because Size holds the last measurement the loop
            // took of the remaining text, not a measure of each line. For example, 3 lines with a
            // last measurement 20 pixels tall give a Y of 60.
            foreach (string s in strings)
            {
                Y += Size.Y;
                YTot += Size.Y;
            }

            return new Vector2(X, YTot);
        }

        /// <summary>
        /// Uses the same alignment and diagonal shadow as DrawText, but the rings start at i = 2.
        /// ShadowSize 1 or less draws only the main string, and ShadowSize 3 draws rings 2 and 3,
        /// which is eight copies.
        /// </summary>
        public static void DrawTextQuickShadow(SpriteBatch batch, SpriteFont font, string text, Vector2 Pos, TextAlignment Alignment, Color Color, int ShadowSize, Color ShadowColor)
        {
            if (Alignment == TextAlignment.Centre)
            {
                Pos.X = Pos.X - (font.MeasureString(text).X / 2);
            }
            else if (Alignment == TextAlignment.Right)
            {
                Pos.X = Pos.X - font.MeasureString(text).X;
            }

            for (int i = 2; i <= ShadowSize; i++)
            {
                // Inside the loop the anchor is truncated to whole pixels, so the shadow copies
                // and the main string land on integer positions. When the loop does not run, the
                // main string keeps its fractional position.
                Pos.X = (int)Pos.X;
                Pos.Y = (int)Pos.Y;
                Vector2 Up = Pos;
                Vector2 Down = Pos;
                Vector2 Right = Pos;
                Vector2 Left = Pos;

                Left.X -= i; Left.Y -= i;
                Right.X -= i; Right.Y += i;
                Up.X += i; Up.Y += i;
                Down.X += i; Down.Y -= i;

                batch.DrawString(font, text, Left, ShadowColor);
                batch.DrawString(font, text, Right, ShadowColor);
                batch.DrawString(font, text, Up, ShadowColor);
                batch.DrawString(font, text, Down, ShadowColor);
            }

            batch.DrawString(font, text, Pos, Color);
        }

        #endregion

        #region Scaled Text Functions

        /// <summary>
        /// Pos is given in an 800 by 600 layout and is mapped to the current screen size before
        /// alignment. For example, on a 1280-pixel-wide screen X 400 becomes 640. Neither the font
        /// size nor the shadow offsets are scaled.
        /// </summary>
        public static void DrawTextScaled(SpriteBatch batch, SpriteFont font, string text, Vector2 Pos, TextAlignment Alignment, Color Color, int ShadowSize, Color ShadowColor)
        {
            Pos.X = Pos.X / 800 * IxvaZa.Graphics.Manager.ScreenWidth;
            Pos.Y = Pos.Y / 600 * IxvaZa.Graphics.Manager.ScreenHeight;


            if (Alignment == TextAlignment.Centre)
            {
                Pos.X = Pos.X - (font.MeasureString(text).X / 2);
            }
            else if (Alignment == TextAlignment.Right)
            {
                Pos.X = Pos.X - font.MeasureString(text).X;
            }

            for (int i = 1; i <= ShadowSize; i++)
            {
                Vector2 Up = Pos;
                Vector2 Down = Pos;
                Vector2 Right = Pos;
                Vector2 Left = Pos;

                Left.X -= i; Left.Y -= i;
                Right.X -= i; Right.Y += i;
                Up.X += i; Up.Y += i;
                Down.X += i; Down.Y -= i;

                batch.DrawString(font, text, Left, ShadowColor);
                batch.DrawString(font, text, Right, ShadowColor);
                batch.DrawString(font, text, Up, ShadowColor);
                batch.DrawString(font, text, Down, ShadowColor);
            }


            batch.DrawString(font, text, Pos, Color);
        }

        /// <summary>
        /// Scales the rectangle from the 800 by 600 layout, truncating each field to an int. It
        /// then wraps like DrawWrappedText, but without trimming the text or the lines and without
        /// the leading-newline handling.
        /// </summary>
        public static void DrawWrappedTextScaled(SpriteBatch batch, SpriteFont font, string text, Rectangle Rect, Color Color, int ShadowSize, Color ShadowColor)
        {
            Rect.X = (int)(((float)Rect.X / 800) * IxvaZa.Graphics.Manager.ScreenWidth);
            Rect.Y = (int)(((float)Rect.Y / 600) * IxvaZa.Graphics.Manager.ScreenHeight);
            Rect.Width = (int)(((float)Rect.Width / 800) * IxvaZa.Graphics.Manager.ScreenWidth);
            Rect.Height = (int)(((float)Rect.Height / 600) * IxvaZa.Graphics.Manager.ScreenHeight);

            Vector2 Size;
            List<string> strings = new List<string>();

            while (true)
            {
                Size = font.MeasureString(text);
                if (Size.X < Rect.Width) // One short line
                {
                    break;
                }

                Vector2 LastStringSize = Size;

                int count = 0;
                do
                {
                    count++;
                    LastStringSize = font.MeasureString(text.Substring(0, count));
                } while (count < text.Length && (LastStringSize.X < Rect.Width || text[count] != ' '));
                // Strip end words
                string WrappedString = text.Substring(0, count);
                if (WrappedString.Contains(' '))
                {
                    WrappedString = WrappedString.Substring(0, WrappedString.LastIndexOf(' '));
                }
                if (WrappedString.Length + 1 >= text.Length) break;
                strings.Add(WrappedString);

                text = text.Substring(WrappedString.Length + 1);
            }

            strings.Add(text);

            // The first line starts one line height below the scaled Rect.Y, using the height of
            // the last measurement the loop took.
            float Y = Rect.Y + Size.Y;
            float X = Rect.X;

            foreach (string s in strings)
            {
                // Calls the unscaled DrawText because the rectangle is already in screen pixels;
                // the scaled version would scale the position a second time.
                DrawText(batch, font, s, new Vector2(X, Y), TextAlignment.Left, Color, ShadowSize, ShadowColor);
                Size = font.MeasureString(s);
                Y += Size.Y;
            }
        }

        /// <summary>
        /// Scales Pos from the 800 by 600 layout as DrawTextScaled does, then behaves like
        /// DrawTextQuickShadow. Shadows start at ring 2, and the anchor is truncated to whole
        /// pixels only when a ring is drawn.
        /// </summary>
        public static void DrawTextQuickShadowScaled(SpriteBatch batch, SpriteFont font, string text, Vector2 Pos, TextAlignment Alignment, Color Color, int ShadowSize, Color ShadowColor)
        {
            Pos.X = Pos.X / 800 * IxvaZa.Graphics.Manager.ScreenWidth;
            Pos.Y = Pos.Y / 600 * IxvaZa.Graphics.Manager.ScreenHeight;

            if (Alignment == TextAlignment.Centre)
            {
                Pos.X = Pos.X - (font.MeasureString(text).X / 2);
            }
            else if (Alignment == TextAlignment.Right)
            {
                Pos.X = Pos.X - font.MeasureString(text).X;
            }

            for (int i = 2; i <= ShadowSize; i++)
            {
                Pos.X = (int)Pos.X;
                Pos.Y = (int)Pos.Y;
                Vector2 Up = Pos;
                Vector2 Down = Pos;
                Vector2 Right = Pos;
                Vector2 Left = Pos;

                Left.X -= i; Left.Y -= i;
                Right.X -= i; Right.Y += i;
                Up.X += i; Up.Y += i;
                Down.X += i; Down.Y -= i;

                batch.DrawString(font, text, Left, ShadowColor);
                batch.DrawString(font, text, Right, ShadowColor);
                batch.DrawString(font, text, Up, ShadowColor);
                batch.DrawString(font, text, Down, ShadowColor);
            }


            batch.DrawString(font, text, Pos, Color);
        }

        #endregion
    }
}
