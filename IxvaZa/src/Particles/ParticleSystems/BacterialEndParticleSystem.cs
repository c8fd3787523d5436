/*
 * Configures a particle system for a brief flare burst. BulletY_Flare billboards live about half a
 * second, drift outward, sink slowly under gravity and shrink from 0.7 to 1.2 down to 0.1.
 */
namespace IxvaZa.Particles.ParticleSystems
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    public class BacterialEndParticleSystem : ParticleSystem
    {
        public BacterialEndParticleSystem(Game game, ContentManager content) : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/BulletY_Flare";

            settings.MaxParticles = 1000;

            settings.Duration = System.TimeSpan.FromSeconds(0.5);

            settings.DirectionAngle = false;
            // A randomness of 1.5 on a 0.5 second base spreads lifetimes widely.
            settings.DurationRandomness = 1.5f;
            settings.EmitterVelocitySensitivity = 0.6f;

            // The bounds are ±1/18 ≈ ±0.0556 on both axes.
            settings.MinHorizontalVelocity = -360f / (360f * 18f);
            settings.MaxHorizontalVelocity = 360f / (360f * 18f);
            settings.MinVerticalVelocity = -360f / (360f * 18f);
            settings.MaxVerticalVelocity = 360f / (360f * 18f);

            // Alpha ranges from 192, not full opacity, down to 0, while the colour channels stay
            // white.
            settings.MinColor = new Color(255, 255, 255, 192);
            settings.MaxColor = new Color(255, 255, 255, 0);

            // bFrameDependant is an inherited flag, set here together with the settings.
            bFrameDependant = false;

            settings.MinRotateSpeed = 0f;
            settings.MaxRotateSpeed = 0f;

            // Gravity works out to (0, -0.005, 0), that is one half divided by 100, pointing down
            // the Y axis.
            settings.Gravity = new Vector3(0, -(1 / 2f) / 100.0f, 0);
            settings.HorizontalAirFriction = 0.0008f;

            settings.MinStartSize = 0.7f;
            settings.MaxStartSize = 1.2f;

            settings.MinEndSize = 0.1f;
            settings.MaxEndSize = 0.1f;
        }
    }
}
