// Stand-in for XNA Framework 3.1: the keys held down at one moment.
using System;

namespace Microsoft.Xna.Framework.Input
{
    public struct KeyboardState
    {
        private readonly Keys[] pressedKeys;

        /// <summary>
        /// This stub's constructor is internal; in XNA it is public.
        /// </summary>
        internal KeyboardState(params Keys[] keys)
        {
            pressedKeys = (Keys[])keys.Clone();
        }

        public bool IsKeyDown(Keys key)
        {
            return pressedKeys != null && Array.IndexOf(pressedKeys, key) >= 0;
        }

        public Keys[] GetPressedKeys()
        {
            return pressedKeys == null ? new Keys[0] : (Keys[])pressedKeys.Clone();
        }
    }
}
