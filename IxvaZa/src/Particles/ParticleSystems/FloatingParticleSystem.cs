using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// Slow particles that float the way they were sent, turning gently, for a long life. The
    /// texture comes from the constructor, so one class serves the floating cells and the gas.
    /// </summary>
    public class FloatingParticleSystem : ParticleSystem
    {
        private string Tex;

        public FloatingParticleSystem(Game game, ContentManager content, string Tex)
            : base(game, content)
        {
            this.Tex = Tex;
            // Settings are applied again here, after Tex is stored, because InitializeSettings
            // reads Tex.
            InitializeSettings(settings);
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = Tex;

            settings.MaxParticles = 2000;

            settings.Duration = TimeSpan.FromSeconds(20);
            settings.DurationRandomness = 1;

            // The emitter's velocity is kept whole, and only a small random drift is added.
            settings.EmitterVelocitySensitivity = 1;
            settings.MinHorizontalVelocity = -0.2f;
            settings.MaxHorizontalVelocity = 0.2f;
            settings.MinVerticalVelocity = -0.2f;
            settings.MaxVerticalVelocity = 0.2f;

            settings.MinColor = new Color(255, 255, 255, 255);
            settings.MaxColor = new Color(255, 255, 255, 128);

            settings.MinRotateSpeed = -0.1f;
            settings.MaxRotateSpeed = 0.1f;

            settings.MinStartSize = 1;
            settings.MaxStartSize = 3;
            settings.MinEndSize = 1;
            settings.MaxEndSize = 3;
        }
    }
}
