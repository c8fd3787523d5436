using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace IxvaZa.Particles.ParticleSystems
{
    public class AntiFungalParticleSystem : ParticleSystem
    {
        public AntiFungalParticleSystem(Game game, ContentManager content) : base(game, content) { }

        /// <summary>
        /// Projectile for the antifungal weapon, fired every frame next to the spray: up to 300
        /// green rounds that live one second, aligned to their direction of travel.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/BulletG";
            bBehindGamePlane = false;

            settings.MaxParticles = 300;
            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DirectionAngle = true;
            settings.DurationRandomness = 0;
            settings.EmitterVelocitySensitivity = .6f;
            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0.055555556f;
            settings.MinVerticalVelocity = -0.055555556f;
            settings.MaxVerticalVelocity = 0.055555556f;

            settings.MinColor = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 255);
            settings.MaxColor = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 255);

            // Movement is tied to the frame rate, like the other weapon rounds.
            bFrameDependant = true;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 1.5f;
            settings.MaxStartSize = 1.5f;

            settings.MinEndSize = 1.5f;
            settings.MaxEndSize = 1.5f;
        }
    }
}
