using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// Burst of splats flying out from a point, slowing to a stop as they fade. The texture can be
    /// given, so one class serves several bursts.
    /// </summary>
    public class ExplosionParticleSystem : ParticleSystem
    {
        private string Tex;

        public ExplosionParticleSystem(Game game, ContentManager content)
            : this(game, content, "Billboards/Explosion")
        {
        }

        public ExplosionParticleSystem(Game game, ContentManager content, string Tex)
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

            settings.MaxParticles = 1000;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = 1;

            // Speeds span -10 to 10 on both axes, and EndVelocity 0 brings every splat to rest by
            // the end of its life.
            settings.MinHorizontalVelocity = -10;
            settings.MaxHorizontalVelocity = 10;
            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 10;
            settings.EndVelocity = 0;

            settings.MinColor = new Color(255, 255, 255, 255);
            settings.MaxColor = new Color(255, 255, 255, 0);

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 1;
            settings.MaxStartSize = 2;
            settings.MinEndSize = 3;
            settings.MaxEndSize = 5;

            bBehindGamePlane = false;
        }
    }
}
