/*
 * Configures a muzzle-flash billboard system whose particles keep a fixed size of 3.4.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace IxvaZa.Particles.ParticleSystems
{
    public class BlasterMuzzleParticleSystem : ParticleSystem
    {
        public BlasterMuzzleParticleSystem(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            bBehindGamePlane = false;

            settings.TextureName = "Billboards/BlasterMuzzle";
            settings.MaxParticles = 10;
            // One sixtieth of a second is about 16.7 milliseconds; with DurationRandomness 0,
            // every flash lasts exactly that long.
            settings.Duration = TimeSpan.FromSeconds(1.0 / 60);
            settings.DirectionAngle = true;
            settings.DurationRandomness = 0;
            settings.EmitterVelocitySensitivity = 1f;
            // All four velocity bounds are .01, so every particle gets the same velocity on both
            // axes.
            settings.MinHorizontalVelocity = .01f;
            settings.MaxHorizontalVelocity = .01f;
            settings.MinVerticalVelocity = .01f;
            settings.MaxVerticalVelocity = .01f;

            // Alpha is picked between 0 and 255, so flashes range from invisible to opaque.
            settings.MinColor = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 0);
            settings.MaxColor = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 255);

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 3.4f;
            settings.MaxStartSize = 3.4f;

            settings.MinEndSize = 3.4f;
            settings.MaxEndSize = 3.4f;
        }
    }
}
