using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// The HPV's glowing virus cloud: puffs that rise a little, swell and fade where a cell is
    /// being infected.
    /// </summary>
    public class HPVEyeGlowParticleSystem : ParticleSystem
    {
        public HPVEyeGlowParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/HPVEyeGlow";

            settings.MaxParticles = 2000;

            settings.Duration = TimeSpan.FromSeconds(2);
            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = -0.5f;
            settings.MaxHorizontalVelocity = 0.5f;
            // Vertical speed is only upward, so the cloud rises off the cell.
            settings.MinVerticalVelocity = 0f;
            settings.MaxVerticalVelocity = 1f;

            settings.MinColor = new Color(255, 255, 255, 128);
            settings.MaxColor = new Color(255, 255, 255, 0);

            settings.MinRotateSpeed = -0.5f;
            settings.MaxRotateSpeed = 0.5f;

            settings.MinStartSize = 1f;
            settings.MaxStartSize = 2f;
            settings.MinEndSize = 3f;
            settings.MaxEndSize = 4f;

            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;

            bBehindGamePlane = false;
        }
    }
}
