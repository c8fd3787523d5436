/*
 * Configures a quick splat burst with the VomitSplat billboard. Particles last about 0.2 seconds,
 * are thrown to one horizontal side, are pulled down by gravity, and grow from 0.3 to 1.3 up to
 * 2.3 to 3.3.
 */
namespace IxvaZa.Particles.ParticleSystems
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    public class HerpesPopParticleSystem : ParticleSystem
    {
        public HerpesPopParticleSystem(Game game, ContentManager content) : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/VomitSplat";

            settings.MaxParticles = 10000;

            settings.Duration = System.TimeSpan.FromSeconds(0.2f);

            settings.DirectionAngle = true;
            settings.DurationRandomness = 0.3f;
            settings.EmitterVelocitySensitivity = 0.9f;

            // Horizontal velocity ranges from 0 to 1/18 ≈ 0.0556 and is never negative, while
            // vertical velocity spans ±1/18.
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 360f / (360f * 18f);
            settings.MinVerticalVelocity = -360f / (360f * 18f);
            settings.MaxVerticalVelocity = 360f / (360f * 18f);

            settings.MinColor = new Color(255, 255, 255, 255);
            settings.MaxColor = new Color(255, 255, 255, 0);

            settings.MinRotateSpeed = 0f;
            settings.MaxRotateSpeed = 0f;

            // Gravity pulls down along Y by 0.008.
            settings.Gravity = new Vector3(0, -0.008f, 0);
            settings.HorizontalAirFriction = 0.0008f;

            settings.MinStartSize = 0.3f;
            settings.MaxStartSize = 1.3f;

            // End sizes exceed start sizes, so each splat grows over its life.
            settings.MinEndSize = 2.3f;
            settings.MaxEndSize = 3.3f;
        }
    }
}
