using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// Vomit splats thrown out by a burst: they arc up, fall under gravity and fade.
    /// </summary>
    public class PukeSplatParticleSystem : ParticleSystem
    {
        public PukeSplatParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/VomitSplat";

            settings.MaxParticles = 5000;

            settings.Duration = TimeSpan.FromSeconds(1.5);
            settings.DurationRandomness = 0.5f;

            settings.DirectionAngle = true;

            // The burst gives each splat its speed; only a little spread is added.
            settings.EmitterVelocitySensitivity = 1f;
            settings.MinHorizontalVelocity = -0.5f;
            settings.MaxHorizontalVelocity = 0.5f;
            settings.MinVerticalVelocity = -0.5f;
            settings.MaxVerticalVelocity = 0.5f;

            settings.Gravity = new Vector3(0, -9f, 0);

            settings.MinColor = new Color(255, 255, 255, 255);
            settings.MaxColor = new Color(255, 255, 255, 0);

            settings.MinRotateSpeed = 0f;
            settings.MaxRotateSpeed = 0f;

            settings.MinStartSize = 0.5f;
            settings.MaxStartSize = 1f;
            settings.MinEndSize = 1f;
            settings.MaxEndSize = 1.5f;

            bBehindGamePlane = false;
        }
    }
}
