/*
 * Supplies the settings for a fire-style particle effect through the InitializeSettings override;
 * the constructor only forwards to the base class.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// Custom particle system for creating a fire effect.
    /// </summary>
    class Fire2ParticleSystem : ParticleSystem
    {
        public Fire2ParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }


        /// <summary>
        /// Sets up the custom particle system's effect parameters.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/BulletR_Circle";

            settings.MaxParticles = 2400;

            settings.Duration = TimeSpan.FromSeconds(1.5);

            settings.DurationRandomness = 2;

            settings.MinHorizontalVelocity = -1;
            settings.MaxHorizontalVelocity = 1;

            settings.MinVerticalVelocity = -1;
            settings.MaxVerticalVelocity = 1;

            // Gravity points along positive Y rather than down.
            settings.Gravity = new Vector3(0, 1, 0);

            settings.MinColor = new Color(255, 255, 255, 128);
            // Both colour bounds are white and differ only in alpha, 128 against 0.
            settings.MaxColor = new Color(255, 255, 255, 000);

            settings.MinStartSize = .5f;
            settings.MaxStartSize = 1;

            // End sizes are 20 to 80 times the start sizes (20 / 1 up to 40 / 0.5), so particles
            // swell as they age.
            settings.MinEndSize = 20.0f;
            settings.MaxEndSize = 40.0f;

            // SourceAlpha with a destination of One is additive blending, so overlapping particles
            // brighten rather than cover each other.
            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;
        }
    }
}
