/*
 * Lice states. Max is 3, Fleeing follows it at 4, and Chase is a second name for Hunting.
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
    public enum LiceState
    {
        Exploring,
        Hunting,
        Dying,
        Max,
        Fleeing,
        Chase = Hunting
    }
}
