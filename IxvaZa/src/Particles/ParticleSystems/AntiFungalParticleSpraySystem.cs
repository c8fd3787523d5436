/*
 * Configures a particle system for a short, bright spray. BulletG billboards live about 0.3
 * seconds, drift slowly in any direction and are drawn with additive blending.
 */
namespace IxvaZa.Particles.ParticleSystems
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    public class AntiFungalParticleSpraySystem : ParticleSystem
    {
        public AntiFungalParticleSpraySystem(Game game, ContentManager content) : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/BulletG";
            settings.MaxParticles = 20000;

            // DurationRandomness of 0.6 varies particle lifetimes around the 0.3 second base.
            settings.Duration = System.TimeSpan.FromSeconds(0.3f);

            settings.DirectionAngle = false;
            settings.DurationRandomness = 0.6f;
            settings.EmitterVelocitySensitivity = 0.7f;

            // Each velocity bound is 1/36 ≈ 0.0278, the same on both axes, so the spray spreads
            // evenly around the emitter.
            settings.MinHorizontalVelocity = -360f / (360f * 36f);
            settings.MaxHorizontalVelocity = 360f / (360f * 36f);
            settings.MinVerticalVelocity = -360f / (360f * 36f);
            settings.MaxVerticalVelocity = 360f / (360f * 36f);

            // The two colours differ only in alpha, from opaque 255 to transparent 0.
            settings.MinColor = new Color(255, 255, 255, 255);
            settings.MaxColor = new Color(255, 255, 255, 0);

            settings.MinRotateSpeed = 0f;
            settings.MaxRotateSpeed = 0f;

            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.3f;

            // SourceAlpha with One adds the alpha-weighted texture onto what is already drawn, so
            // overlapping particles brighten.
            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;

            // End sizes of 0 to 0.3 against start sizes of 0.1 to 0.3 let particles shrink away to
            // nothing.
            settings.MinEndSize = 0f;
            settings.MaxEndSize = 0.3f;
        }
    }
}
