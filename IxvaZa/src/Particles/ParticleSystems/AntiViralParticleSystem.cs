/*
 * Configures a particle system whose particles are fixed-size, opaque white bullet billboards.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace IxvaZa.Particles.ParticleSystems
{
    public class AntiViralParticleSystem : ParticleSystem
    {
        public AntiViralParticleSystem(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/BulletR";
            bBehindGamePlane = false;

            settings.MaxParticles = 300;
            settings.Duration = TimeSpan.FromSeconds(2);
            settings.DirectionAngle = true;
            // With no duration randomness, every particle lasts the full 2 seconds.
            settings.DurationRandomness = 0;
            settings.EmitterVelocitySensitivity = .6f;
            settings.MinHorizontalVelocity = 0;
            // Horizontal velocity ranges from 0 to about 0.0556, so the random spread goes only
            // toward positive X, while the vertical spread is symmetric.
            settings.MaxHorizontalVelocity = 0.055555556f;
            settings.MinVerticalVelocity = -0.055555556f;
            settings.MaxVerticalVelocity = 0.055555556f;

            settings.MinColor = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 255);
            settings.MaxColor = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 255);

            bFrameDependant = true;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            // Start and end sizes are both 4 and rotation speed is 0, so particles neither grow,
            // shrink nor spin.
            settings.MinStartSize = 4f;
            settings.MaxStartSize = 4f;

            settings.MinEndSize = 4f;
            settings.MaxEndSize = 4f;
        }
    }
}
