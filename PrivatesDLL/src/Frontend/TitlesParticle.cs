/*
 * Sets up the title-screen particle effect at (400, 300), emitting 4 particles a second. Each
 * lives 6000 ms, grows from 0.5 to 8 and ramps from dark red with negative alpha to opaque white.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxvaZa.Assets;
using IxvaZa.Graphics;

namespace Privates.Frontend
{
    public class TitlesParticle : ParticleSystem2D
    {
        public override void SetupEffect()
        {
            Settings.EmitsPerSecond = 4;
            Settings.Texture = IxvaZa.Assets.Manager.Instance.GetTexture("Billboards/Tube");

            Position = new Vector2(800 / 2, 600 / 2);

            // At 4 per second and 6 seconds each, about 24 particles are alive at once, well under
            // the 1000 cap.
            Settings.LifeMilli = 6000;

            Settings.StartSize = new Vector2(0.5f, 0.5f);
            Settings.EndSize = new Vector2(8f, 8f);

            Settings.CurveMode = Curve.Ramped;

            Settings.StartCol = new Vector4(0.3f, 0.1f, 0.1f, -0.5f);
            Settings.EndCol = new Vector4(1f, 1f, 1f, 1f);
            Settings.MaxParticles = 1000;
        }
    }
}
