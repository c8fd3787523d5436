/*
 * Sets up a fire effect with a fixed texture. Particles rise under an upward gravity vector and
 * grow from about 0.1–0.2 to 4–8 in size over roughly half a second. They are blended additively.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace IxvaZa.Particles.ParticleSystems
{
    class FireParticleSystem : ParticleSystem
    {
        /// <summary>
        /// The texture path is fixed, so no texture argument is taken and InitializeSettings is not
        /// run again here.
        /// </summary>
        public FireParticleSystem(Microsoft.Xna.Framework.Game game, ContentManager content)
            : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/BulletR_Circle";

            settings.MaxParticles = 10400;

            settings.Duration = TimeSpan.FromSeconds(0.5f);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = -1;
            settings.MaxHorizontalVelocity = 1;

            settings.MinVerticalVelocity = -1;
            settings.MaxVerticalVelocity = 1;

            settings.Gravity = new Vector3(0, 1, 0);

            settings.MinColor = new Color(255, 255, 255, 128);
            settings.MaxColor = new Color(255, 255, 255, 0);

            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.2f;

            settings.MinEndSize = 4;
            settings.MaxEndSize = 8;  
          
            // SourceAlpha with One adds the alpha-weighted particle color onto whatever is already
            // drawn, so overlapping particles brighten instead of covering each other.
            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;

        }
    }
}
