/*
 * Vomit styles: arc, air, splat from air, from air, straight and delay, with None last at value 6.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Graphics;
using IxvaZa.Maths;
using Microsoft.Xna.Framework.Input;
using IxvaZa.Utility;

namespace Privates
{
    public enum VomitStyle
    {
        Arc,
        Air,
        SplatFromAir,
        FromAir,
        Straight,
        Delay,
        None
    }
}
