/*
 * Clammy states: standing, attacking while standing, swimming and waiting, with Max last at value
 * 4.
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
    public enum ClammyState
    {
        Standing,
        StandAttack,
        Swimming,
        Waiting,
        Max
    }
}
