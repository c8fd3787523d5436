/*
 * Sets up a large, slow-drifting particle layer that uses a texture name supplied by the caller.
 * It allows up to 10000 long-lived particles, tinted a muted red, whose alpha range runs down to
 * zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
	public class CloudParticleSystem : ParticleSystem
	{
        private string Tex;
		public CloudParticleSystem(Microsoft.Xna.Framework.Game game, ContentManager content,string Tex)
			: base(game, content)
		{
            this.Tex = Tex;
			// The base constructor applied the settings before Tex was stored, so they are
			// applied again for the texture name.
			InitializeSettings (settings);
		}

        protected override void InitializeSettings (ParticleSettings settings)
		{

            settings.TextureName = Tex;

			settings.Visible = true; 

			settings.MaxParticles = 10000;

			settings.Duration = TimeSpan.FromSeconds(32);
			
			settings.DurationRandomness = 32;

			settings.EmitterVelocitySensitivity = 0.7f;

			settings.MinHorizontalVelocity = -0.0555555555f;
			settings.MaxHorizontalVelocity = 0.0555555555f;

			settings.MinVerticalVelocity = -0.0555555555f;
			settings.MaxVerticalVelocity = 0.0555555555f;

		
			// The color range runs from a muted red at alpha 200 to a darker red at alpha 0.
			settings.MinColor = new Color(128, 64 , 64, 200);
			settings.MaxColor = new Color(64, 32, 32, 0);

			// Rotate the particles in a random direction.
			settings.MinRotateSpeed = 0.1f;
			settings.MaxRotateSpeed = -0.1f;
						
			// The start and end sizes are all 10000, so every particle keeps one fixed size for
			// its whole life.
			settings.MinStartSize = 10000;
			settings.MaxStartSize = 10000;

			settings.MinEndSize = 10000;
			settings.MaxEndSize = 10000;
		}
		
	}
}
