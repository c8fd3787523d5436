/*
 * Syphillis states. Max is 3, and Coughing, Jumping and Invisible follow it at values 4 to 6.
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
    public enum SyphillisState
    {
        Exploring,
        Hunting,
        Dying,
        Max,
        Coughing,
        Jumping,
        Invisible,
    }
}
