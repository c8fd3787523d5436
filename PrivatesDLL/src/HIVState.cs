/*
 * Eight HIV states with values 0 to 7: waiting, chasing, following, running to a path, stomp
 * punch, falling over, getting up and showboating.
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
    public enum HIVState
    {
        Waiting,
        Chasing,
        Following,
        RunningToPath,
        StompPunch,
        FallOver,
        GettingUp,
        Showboating
    }
}
