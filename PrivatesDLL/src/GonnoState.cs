/*
 * Eight Gonno states from Rising through Dead, with values 0 to 7 and no count entry.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Graphics;
using IxvaZa.Maths;
using Microsoft.Xna.Framework.Input;

namespace Privates
{
    public enum GonnoState
    {
        Rising,
        Puking,
        Falling,
        Firing,
        Waiting,
        Teleporting,
        Dying,
        Dead
    }
}
