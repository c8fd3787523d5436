/*
 * Configures a long-lived grey particle system with the VomitBlobSmoke billboard. Every particle
 * lasts exactly 3.5 seconds and shrinks from a fixed 3.3 to 1.3. Both behind-plane flags are
 * cleared, so these particles are not flagged to draw behind the game plane or the wall
 * background.
 */
namespace IxvaZa.Particles.ParticleSystems
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class GonnoPukeParticle2System : ParticleSystem
    {
        public GonnoPukeParticle2System(Game game, Microsoft.Xna.Framework.Content.ContentManager content) : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/VomitBlobSmoke";

            settings.MaxParticles = 25000;

            settings.Duration = System.TimeSpan.FromSeconds(3.5);
            settings.DirectionAngle = true;

            // A randomness of 0 gives every particle the full 3.5 seconds.
            settings.DurationRandomness = 0;

            bBehindGamePlane = false;
            bBehindWallBackground = false;

            settings.EmitterVelocitySensitivity = 0.6f;
            // The bounds are ±1/18 ≈ ±0.0556 on both axes.
            settings.MinHorizontalVelocity = -360f / (360f * 18f);
            settings.MaxHorizontalVelocity = 360f / (360f * 18f);
            settings.MinVerticalVelocity = -360f / (360f * 18f);
            settings.MaxVerticalVelocity = 360f / (360f * 18f);

            // Mid-grey 128 in every colour channel; only alpha differs, from 255 to 0.
            settings.MinColor = new Color(128, 128, 128, 255);
            settings.MaxColor = new Color(128, 128, 128, 0);

            settings.MinRotateSpeed = 0f;
            settings.MaxRotateSpeed = 0f;

            settings.HorizontalAirFriction = 0f;

            // Equal minimum and maximum sizes remove size randomness: every particle goes from 3.3
            // to 1.3.
            settings.MinStartSize = 3.3f;
            settings.MaxStartSize = 3.3f;

            settings.MinEndSize = 1.3f;
            settings.MaxEndSize = 1.3f;
        }
    }
}
