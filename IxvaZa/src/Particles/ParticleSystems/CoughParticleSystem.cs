/*
 * Configures an untextured, frame-dependent particle system of at most 10 particles. Each particle
 * lives exactly one second, has a zero velocity range and keeps a constant size of 1.7.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace IxvaZa.Particles.ParticleSystems
{
    public class CoughParticleSystem : ParticleSystem
    {
        public CoughParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }

        /// <summary>
        /// Set the values for our ParticleSettings
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = null;

            settings.MaxParticles = 10;
            settings.Duration = TimeSpan.FromSeconds(1);

            settings.DirectionAngle = true;
            // With DurationRandomness at 0, every particle lasts the full second.
            settings.DurationRandomness = 0;

            settings.HorizontalAirFriction = .0002f;

            settings.EmitterVelocitySensitivity = 1f;
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0;

            settings.MinVerticalVelocity = -0;
            settings.MaxVerticalVelocity = 0;

            // Both colour bounds are white with alpha 0, so every particle gets the same colour.
            settings.MinColor = new Color(255, 255, 255, 0);
            settings.MaxColor = new Color(255, 255, 255, 0);
            bFrameDependant = true;
            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            // Start and end sizes are equal, so size stays at 1.7 for the whole life.
            settings.MinStartSize = 1.7f;
            settings.MaxStartSize = 1.7f;

            settings.MinEndSize = 1.7f;
            settings.MaxEndSize = 1.7f;
        }
    }
}
