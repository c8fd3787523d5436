/*
 * HepB states. Max has value 3, so Coughing, Jumping, Grabbing and Sleeping, which follow it, take
 * values 4 to 7.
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
    public enum HepBState
    {
        Exploring,
        Hunting,
        Dying,
        Max,
        Coughing,
        Jumping,
        Grabbing,
        Sleeping,
    }
}
