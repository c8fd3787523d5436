// Stand-in for the KiloWatt library: IEffectCreator, through which ModelDraw gets each part's effect.
using Microsoft.Xna.Framework.Graphics;

namespace KiloWatt.Base.Graphics
{
    public interface IEffectCreator
    {
        /// <summary>
        /// Returns the effect to use in place of a mesh part's own effect.
        /// </summary>
        Effect CreateFrom(Effect effect);
    }
}
