// Stand-in for XNA Framework 3.1: the keyboard and mouse are the console. Standard input is read
// as a stream of characters: newline (or CR) is Enter, space is Space, letters and digits their
// keys, ESC alone Escape, ESC [ A/B/C/D (or ESC O A/B/C/D) the arrows, and the terminal's SGR
// mouse reports (ESC [ < b ; col ; row M|m) move the mouse and press or release its left button.
// Time is counted in frames of the game loop: each key is held for HoldFrames frames, then
// released for one frame before the next queued key is taken; mouse reports are taken at the next
// frame, at most one button change a frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Input
{
    internal static class ConsoleInput
    {
        // 6 frames of 1/60 s = 100 ms.
        internal const int HoldFrames = 6;

        // The terminal's size in cells, which mouse reports are scaled from.
        internal static int Columns = 80;
        internal static int Rows = 24;

        private enum MouseEventKind
        {
            Move,
            Press,
            Release,
        }

        private struct MouseEvent
        {
            public MouseEventKind Kind;
            public int Column;
            public int Row;
        }

        private static readonly object sync = new object();
        private static readonly Queue<Keys> keyQueue = new Queue<Keys>();
        private static readonly Queue<MouseEvent> mouseQueue = new Queue<MouseEvent>();

        // An escape sequence cut off at the end of the last piece of input.
        private static string pending = string.Empty;
        private static bool lastWasCarriageReturn;

        private static Keys heldKey = Keys.None;
        private static int heldFrames;
        private static int gapFrames;

        private static int mouseX;
        private static int mouseY;
        private static ButtonState leftButton;

        private static bool started;
        private static bool terminal;
        private static bool restored;
        private static string savedTerminalSettings;

        // Starts reading standard input on a background thread; on a terminal, first turns off
        // line editing and echo and turns on mouse reporting, all put back by Stop.
        internal static void Start()
        {
            if (started)
            {
                return;
            }
            started = true;

            if (!Console.IsInputRedirected)
            {
                terminal = true;
                savedTerminalSettings = Stty("-g").Trim();
                Stty("-icanon -echo");
                Console.Out.Write("\u001b[?1000h\u001b[?1003h\u001b[?1006h");
                Console.Out.Flush();
                ReadTerminalSize();
                AppDomain.CurrentDomain.ProcessExit += delegate { Stop(); };
                Console.CancelKeyPress += delegate { Stop(); };
            }

            Thread reader = new Thread(ReadStandardInput);
            reader.IsBackground = true;
            reader.Name = "Console input";
            reader.Start();
        }

        // Puts the terminal back as Start found it.
        internal static void Stop()
        {
            lock (sync)
            {
                if (!terminal || restored)
                {
                    return;
                }
                restored = true;
            }
            Console.Out.Write("\u001b[?1000l\u001b[?1003l\u001b[?1006l");
            Console.Out.Flush();
            Stty(savedTerminalSettings);
        }

        // Takes characters as if they had come from standard input.
        internal static void Feed(string chars)
        {
            lock (sync)
            {
                Parse(chars);
            }
        }

        // Forgets all input: nothing queued, nothing held, the mouse at 0,0 with its button up.
        internal static void Reset()
        {
            lock (sync)
            {
                keyQueue.Clear();
                mouseQueue.Clear();
                pending = string.Empty;
                lastWasCarriageReturn = false;
                heldKey = Keys.None;
                heldFrames = 0;
                gapFrames = 0;
                mouseX = 0;
                mouseY = 0;
                leftButton = ButtonState.Released;
            }
        }

        // Called by Game.Tick at the start of each frame; the device's back buffer is what mouse
        // reports are scaled to (800x600 when there is no device).
        internal static void NextFrame(GraphicsDevice device)
        {
            int width = 800;
            int height = 600;
            if (device != null)
            {
                width = device.PresentationParameters.BackBufferWidth;
                height = device.PresentationParameters.BackBufferHeight;
            }

            lock (sync)
            {
                if (heldFrames > 0)
                {
                    heldFrames--;
                    if (heldFrames == 0)
                    {
                        heldKey = Keys.None;
                        gapFrames = 1;
                    }
                }
                else if (gapFrames > 0)
                {
                    gapFrames--;
                }
                if (heldKey == Keys.None && gapFrames == 0 && keyQueue.Count > 0)
                {
                    heldKey = keyQueue.Dequeue();
                    heldFrames = HoldFrames;
                }

                bool buttonChanged = false;
                while (mouseQueue.Count > 0)
                {
                    MouseEvent e = mouseQueue.Peek();
                    bool isButton = e.Kind == MouseEventKind.Press || e.Kind == MouseEventKind.Release;
                    if (isButton && buttonChanged)
                    {
                        break;
                    }
                    mouseQueue.Dequeue();
                    mouseX = (e.Column - 1) * width / Columns;
                    mouseY = (e.Row - 1) * height / Rows;
                    if (isButton)
                    {
                        leftButton = e.Kind == MouseEventKind.Press ? ButtonState.Pressed : ButtonState.Released;
                        buttonChanged = true;
                    }
                }
            }
        }

        internal static KeyboardState GetKeyboardState()
        {
            lock (sync)
            {
                return heldKey == Keys.None ? new KeyboardState() : new KeyboardState(heldKey);
            }
        }

        internal static MouseState GetMouseState()
        {
            lock (sync)
            {
                return new MouseState(mouseX, mouseY, leftButton);
            }
        }

        internal static void SetMousePosition(int x, int y)
        {
            lock (sync)
            {
                mouseX = x;
                mouseY = y;
            }
        }

        private static void ReadStandardInput()
        {
            Stream input = Console.OpenStandardInput();
            byte[] buffer = new byte[256];
            while (true)
            {
                int count;
                try
                {
                    count = input.Read(buffer, 0, buffer.Length);
                }
                catch (IOException)
                {
                    // Standard input that cannot be read is taken as its end.
                    return;
                }
                if (count <= 0)
                {
                    return;
                }
                char[] chars = new char[count];
                for (int i = 0; i < count; i++)
                {
                    chars[i] = (char)buffer[i];
                }
                if (terminal)
                {
                    ReadTerminalSize();
                }
                Feed(new string(chars));
            }
        }

        // Parses one piece of input; an escape sequence cut off at its end waits for the next
        // piece, but an ESC that ends the piece is the Escape key.
        private static void Parse(string chars)
        {
            string s = pending + chars;
            pending = string.Empty;
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                bool carriageReturn = lastWasCarriageReturn;
                lastWasCarriageReturn = false;
                if (c == '\u001b')
                {
                    if (i + 1 == s.Length)
                    {
                        keyQueue.Enqueue(Keys.Escape);
                        i++;
                    }
                    else if (s[i + 1] == '[' || s[i + 1] == 'O')
                    {
                        int end = ParseSequence(s, i);
                        if (end < 0)
                        {
                            pending = s.Substring(i);
                            return;
                        }
                        i = end;
                    }
                    else
                    {
                        keyQueue.Enqueue(Keys.Escape);
                        i++;
                    }
                    continue;
                }

                if (c == '\r')
                {
                    keyQueue.Enqueue(Keys.Enter);
                    lastWasCarriageReturn = true;
                }
                else if (c == '\n')
                {
                    if (!carriageReturn)
                    {
                        keyQueue.Enqueue(Keys.Enter);
                    }
                }
                else if (c == ' ')
                {
                    keyQueue.Enqueue(Keys.Space);
                }
                else if (c >= 'a' && c <= 'z')
                {
                    keyQueue.Enqueue(Keys.A + (c - 'a'));
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    keyQueue.Enqueue(Keys.A + (c - 'A'));
                }
                else if (c >= '0' && c <= '9')
                {
                    keyQueue.Enqueue(Keys.D0 + (c - '0'));
                }
                i++;
            }
        }

        // Parses the sequence that starts with ESC [ or ESC O at start; returns the index after
        // it, or -1 when the input ends before the sequence does.
        private static int ParseSequence(string s, int start)
        {
            int i = start + 2;
            if (i == s.Length)
            {
                return -1;
            }

            if (s[start + 1] == '[' && s[i] == '<')
            {
                int end = i + 1;
                while (end < s.Length && (char.IsDigit(s[end]) || s[end] == ';'))
                {
                    end++;
                }
                if (end == s.Length)
                {
                    return -1;
                }
                if (s[end] == 'M' || s[end] == 'm')
                {
                    string[] fields = s.Substring(i + 1, end - i - 1).Split(';');
                    if (fields.Length == 3)
                    {
                        MouseReport(int.Parse(fields[0]), int.Parse(fields[1]), int.Parse(fields[2]), s[end] == 'M');
                    }
                    return end + 1;
                }
                return end;
            }

            // Parameters and intermediates run up to the final byte, '@' to '~'.
            int final = i;
            while (final < s.Length && (s[final] < '@' || s[final] > '~'))
            {
                final++;
            }
            if (final == s.Length)
            {
                return -1;
            }
            if (final == i)
            {
                switch (s[final])
                {
                    case 'A':
                        keyQueue.Enqueue(Keys.Up);
                        break;
                    case 'B':
                        keyQueue.Enqueue(Keys.Down);
                        break;
                    case 'C':
                        keyQueue.Enqueue(Keys.Right);
                        break;
                    case 'D':
                        keyQueue.Enqueue(Keys.Left);
                        break;
                }
            }
            return final + 1;
        }

        // b & 3: 0 left, 1 middle, 2 right, 3 none; b & 32: motion; b & 64: the wheel. The game
        // reads only the position and the left button, so the wheel is skipped and the other
        // buttons only move the mouse.
        private static void MouseReport(int b, int column, int row, bool press)
        {
            if ((b & 64) != 0)
            {
                return;
            }
            MouseEvent e = new MouseEvent();
            e.Column = column;
            e.Row = row;
            if ((b & 32) != 0 || (b & 3) != 0)
            {
                e.Kind = MouseEventKind.Move;
            }
            else
            {
                e.Kind = press ? MouseEventKind.Press : MouseEventKind.Release;
            }
            mouseQueue.Enqueue(e);
        }

        private static void ReadTerminalSize()
        {
            try
            {
                Columns = Console.WindowWidth > 0 ? Console.WindowWidth : 80;
                Rows = Console.WindowHeight > 0 ? Console.WindowHeight : 24;
            }
            catch (IOException)
            {
                Columns = 80;
                Rows = 24;
            }
        }

        // Runs stty on the terminal that is standard input and gives back what it printed.
        private static string Stty(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("stty", arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
