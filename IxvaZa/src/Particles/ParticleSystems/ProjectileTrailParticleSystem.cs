#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// Invisible single-particle system: it draws nothing itself, and its settings only shape the
    /// one particle that other code reads from it.
    /// </summary>
    public class ProjectileTrailParticleSystem : ParticleSystem
    {
        public ProjectileTrailParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {

        }

        /// <summary>
        /// Set the values for our ParticleSettings
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            // No texture is loaded, which matches Visible being false below.
            settings.TextureName = null;

            settings.Visible = false;

            // One particle at a time, so each new emit has room only when the previous particle is
            // gone.
            settings.MaxParticles = 1;

            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DirectionAngle = true;

            // Zero randomness keeps every particle alive for exactly the two-second Duration.
            settings.DurationRandomness = 0;

            // The particle inherits 60% of the emitter's own velocity, so it moves along with the
            // projectile.
            settings.EmitterVelocitySensitivity = .6f;

            // We want each particle to remain in pretty much the same place.
            // A low amount of horizontal velocity ensures that the particles
            // drift only very slightly as time goes by.
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 1f / 18;

            settings.MinVerticalVelocity = -1f / 18;
            settings.MaxVerticalVelocity = 1f / 18;

            settings.MinColor = new Color(255, 255, 255, 255);
            settings.MaxColor = new Color(255, 255, 255, 255);
            // Set on the base system, not in settings, so it applies to the whole system rather
            // than to each particle.
            bFrameDependant = true;
            // No rotation
            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            bBehindGamePlane = false;

            // Start and end sizes are equal, so the particle keeps a fixed 1.4 size for its whole
            // life.
            settings.MinStartSize = 1.4f;
            settings.MaxStartSize = 1.4f;

            settings.MinEndSize = 1.4f;
            settings.MaxEndSize = 1.4f;
        }
    }
}
