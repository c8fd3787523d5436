/*
 * Big egg states: exploring, hunting and dying, with Max last at value 3.
 */
using IxvaZa.Maths;
using IxvaZa.Utility;
using IxvaZa.Graphics;
using IxvaZa.Map;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using KiloWatt.Base;
using KiloWatt.Base.Physics;

namespace Privates
{
    public enum BigEggState
    {
        Exploring,
        Hunting,
        Dying,
        Max
    }
}
