/*
 * Holds a string together with its own new Timer instance.
 */
using System;
using IxvaZa.Utility;

namespace IxvaZa.UI
{
    public class DebugTimerText
    {
        public string String;
        public Timer Timer = new Timer();

    }
}
