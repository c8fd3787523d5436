/*
 * Five HPV states: sitting, moving while growing, moving, firing and sweeping fire.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Graphics;
using IxvaZa.Maths;
using Microsoft.Xna.Framework.Input;

namespace Privates
{
    public enum HPVState
    {
        Sitting,
        MovingAndGrowing,
        Moving,
        Firing,
        FiringSweep
    }
}
