/*
 * Configures a single short-lived additive flare particle that falls under gravity and shrinks.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    public class BacterialFalloffParticleSystem : ParticleSystem
    {
        public BacterialFalloffParticleSystem(Game game, ContentManager content) : base(game, content) { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/BulletY_Flare";
            // Only one particle fits. It lives 0.2 seconds, with 0.5 duration randomness.
            settings.MaxParticles = 1;
            settings.Duration = TimeSpan.FromSeconds(.2f);
            settings.DirectionAngle = false;
            settings.DurationRandomness = .5f;
            settings.EmitterVelocitySensitivity = .6f;
            settings.MinHorizontalVelocity = -0.055555556f;
            settings.MaxHorizontalVelocity = 0.055555556f;
            settings.MinVerticalVelocity = -0.055555556f;
            settings.MaxVerticalVelocity = 0.055555556f;

            // Source and destination are each weighted by one and summed, so overlapping flares
            // brighten the scene rather than cover it.
            settings.SourceBlend = Blend.One;
            settings.DestinationBlend = Blend.One;

            settings.MinColor = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 128);
            settings.MaxColor = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 0);

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            // Gravity pulls 0.012 downward on Y, and size shrinks from 0.2 to 0.1 over the
            // lifetime.
            settings.Gravity = new Vector3(0, -0.012f, 0);
            settings.HorizontalAirFriction = 0.0008f;

            settings.MinStartSize = 0.2f;
            settings.MaxStartSize = 0.2f;

            settings.MinEndSize = 0.1f;
            settings.MaxEndSize = 0.1f;
        }
    }
}
