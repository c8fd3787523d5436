/*
 * Configures a smoke particle system: up to 600 particles lasting ten seconds each, with vertical
 * speed 10 to 20, horizontal speed up to 15, and sizes growing from 5–10 to 50–200.
 */
using Microsoft.Xna.Framework;
using System;

namespace IxvaZa.Particles
{
    class SmokePlumeParticleSystem : Particles.ParticleSystem
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SmokePlumeParticleSystem(Game game, Microsoft.Xna.Framework.Content.ContentManager content)
            : base(game, content)
        { }


        /// <summary>
        /// Set the properties that will be used by InitializeParticle.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke";

            settings.MaxParticles = 600;

            settings.Duration = TimeSpan.FromSeconds(10);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 15;

            settings.MinVerticalVelocity = 10;
            settings.MaxVerticalVelocity = 20;

            // Gravity pulls mostly along negative X and slightly downward, so the plume drifts
            // sideways as it rises.
            settings.Gravity = new Vector3(-20, -5, 0);

            settings.EndVelocity = .75f;

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 5;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 50;
            settings.MaxEndSize = 200;
        }
    }
}
