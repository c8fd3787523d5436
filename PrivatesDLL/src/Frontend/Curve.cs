using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Maths;
using IxvaZa.Graphics;
using KiloWatt.Base;
using KiloWatt.Base.Physics;

namespace Privates.Frontend
{
    /// <summary>
    /// Specifies whether to use a curve or not.
    /// </summary>
    public enum Curve { Linear, Ramped }
}
