/*
 * Sets up a short particle burst that uses a texture name supplied by the caller. Particles fly
 * out in any direction at up to 6 units per axis, live about 0.6 seconds, spin either way, and
 * shrink from a start size of 1–2 down to 0.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
	public class BlasterHitParticleSystem : ParticleSystem
	{
        private string Tex;

        public BlasterHitParticleSystem(Microsoft.Xna.Framework.Game game, ContentManager content,string Tex)
			: base(game, content)
		{
            this.Tex = Tex;
			// Runs after Tex is assigned, so TextureName gets the name passed to the constructor
			// rather than an unset field.
			InitializeSettings (settings);
		}

        protected override void InitializeSettings (ParticleSettings settings)
		{
            settings.TextureName = Tex;

			settings.MaxParticles = 1000;

			settings.DirectionAngle = false;

			settings.Duration = TimeSpan.FromSeconds(0.6f);

			settings.DurationRandomness = 0.3f;

			settings.MinHorizontalVelocity = -6;
			settings.MaxHorizontalVelocity = 6f;

			settings.MinVerticalVelocity = -6;
			settings.MaxVerticalVelocity = 6f;

			settings.MinColor = new Color(255, 255, 200, 64);
			settings.MaxColor = new Color(255, 255, 200, 0);
			
			settings.MinRotateSpeed = -2;
			settings.MaxRotateSpeed = 2;

			settings.MinStartSize = 1;
			settings.MaxStartSize = 2;

			settings.MinEndSize = 0;
			settings.MaxEndSize = 0;

			bBehindGamePlane = false;

		}
		
	}
}
