using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// Small glowing specks from the HPV's eyes that drift with their emitter and fade quickly.
    /// </summary>
    public class HPVEyesParticleSystem : ParticleSystem
    {
        public HPVEyesParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/HPVEye";

            settings.MaxParticles = 500;

            settings.Duration = TimeSpan.FromSeconds(0.5f);
            settings.DurationRandomness = 0.5f;

            settings.EmitterVelocitySensitivity = 1f;
            settings.MinHorizontalVelocity = -0.5f;
            settings.MaxHorizontalVelocity = 0.5f;
            settings.MinVerticalVelocity = -0.5f;
            settings.MaxVerticalVelocity = 0.5f;

            settings.MinColor = new Color(255, 255, 255, 255);
            settings.MaxColor = new Color(255, 255, 255, 0);

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            // The specks shrink from 0.6 to nothing.
            settings.MinStartSize = 0.6f;
            settings.MaxStartSize = 0.6f;
            settings.MinEndSize = 0f;
            settings.MaxEndSize = 0f;

            // Additive, so the specks glow over what is behind them.
            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;

            bBehindGamePlane = false;
        }
    }
}
