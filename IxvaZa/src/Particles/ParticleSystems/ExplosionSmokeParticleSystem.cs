/*
 * Configures a textured smoke system of up to 200 particles lasting four seconds. They start at
 * size 10, grow to between 100 and 200, spin at up to 2 either way and are tinted between light
 * gray and white.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace IxvaZa.Particles.ParticleSystems
{
    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {

        }

        /// <summary>
        /// Set the values for our ParticleSettings
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "smoke";
            
            settings.MaxParticles = 200;

            settings.Duration = TimeSpan.FromSeconds(4);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 50;

            // Vertical speed is picked from -10 to 50, with a gravity of -20 on Y set below.
            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 50;

            settings.Gravity = new Vector3(0, -20, 0);
            
            settings.EndVelocity = 0;

            settings.MinColor = Color.LightGray;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 10;
            settings.MaxStartSize = 10;

            // End sizes vary from 100 to 200 while start sizes are fixed at 10, so each particle
            // grows 10 to 20 times.
            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;
        }
    }
}
