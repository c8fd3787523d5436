/*
 * End-of-level score categories: main, time, hat and private, followed by Max at value 4, which
 * equals their count.
 */
using IxvaZa.Maths;
using IxvaZa.Utility;
using IxvaZa.Graphics;
using IxvaZa.Map;
using AGX;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using KiloWatt.Base;
using KiloWatt.Base.Physics;

namespace Privates
{
    public enum EndLevelScoreType
    {
        Main,
        Time,
        Hat,
        Private,
        Max
    }
}
