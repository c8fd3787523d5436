/*
 * Supplies fixed settings to the ParticleSystem base: the "Billboards/VomitBlobSmoke" texture, up
 * to 25000 particles and a 3.5 second duration with zero randomness. It also sets small random
 * velocities, grey colours with alpha between 0 and 32, zero rotation speeds, and a size that goes
 * from 3.3 to 1.3. Both layer flags are set to false.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    public class GonnoPukeParticleSystem : ParticleSystem
    {
        public GonnoPukeParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {

            settings.TextureName = "Billboards/VomitBlobSmoke";

            settings.MaxParticles = 25000;

            settings.Duration = TimeSpan.FromSeconds(3.5);

            settings.DirectionAngle = true;

            settings.DurationRandomness = 0;
            bBehindGamePlane = false;
            bBehindWallBackground = false;
            settings.EmitterVelocitySensitivity = 0.6f;

            // The f suffix makes this a float division, giving about ±0.056. Written as 1/18, it
            // would be an integer division giving 0.
            settings.MinHorizontalVelocity = -1/18f;
            settings.MaxHorizontalVelocity = 1/18f;

            settings.MinVerticalVelocity = -1/18f;
            settings.MaxVerticalVelocity = 1/18f;

            settings.MinColor = new Color(128, 128, 128, 32);
            settings.MaxColor = new Color(128, 128, 128, 0);

            // Customize the rotation speed of the particles.
            settings.MinRotateSpeed = 0;
            // -0 is the integer 0, so both rotation speed bounds are 0.
            settings.MaxRotateSpeed = -0;

            settings.HorizontalAirFriction = 0;

            // Configure the starting and ending size of the particles.
            settings.MinStartSize = 3.3f;
            settings.MaxStartSize = 3.3f;
            settings.MinEndSize = 1.3f;
            settings.MaxEndSize = 1.3f;

        }
    }
}
