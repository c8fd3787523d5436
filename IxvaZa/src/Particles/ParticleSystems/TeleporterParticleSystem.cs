/*
 * Supplies the settings for a sparkle particle effect and applies them to the inherited settings
 * object as soon as the base constructor returns.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// Custom particle system for creating a teleporter sparkle effect.
    /// </summary>
    public class TeleporterParticleSystem : ParticleSystem
    {
        public TeleporterParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
            // Runs after the base constructor, so these values overwrite any the base set for the
            // same fields.
            InitializeSettings(settings);
        }


        /// <summary>
        /// Sets up the custom particle system's effect parameters.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/TeleportEffectSparkle";

            settings.MaxParticles = 20000;

            settings.DirectionAngle = false;

            settings.Duration = TimeSpan.FromSeconds(1.3);

            settings.DurationRandomness = 0.3f;

            settings.EmitterVelocitySensitivity = .7f;

            // Horizontal speed only ranges from zero upward, while vertical speed is symmetric
            // around zero, both with the same small magnitude.
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0.055555556f;

            settings.MinVerticalVelocity = -0.055555556f;
            settings.MaxVerticalVelocity = 0.055555556f;

            // A pale yellow tint; the bounds differ only in alpha, 128 against 0.
            settings.MinColor = new Color(255, 255, 200, 128);
            settings.MaxColor = new Color(255, 255, 200, 0);

            settings.MinRotateSpeed = -2.0f;
            settings.MaxRotateSpeed = 2.0f;

            // Start and end sizes share the same 0 to 1 range.
            settings.MinStartSize = 0f;
            settings.MaxStartSize = 1.0f;

            settings.MinEndSize = 0.0f;
            settings.MaxEndSize = 1.0f;

            this.bBehindGamePlane = false;
        }
    }
}
