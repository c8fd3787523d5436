/*
 * Sets up a slow smoke effect with a fixed texture. Its faint white particles drift slightly, do
 * not spin, live around five seconds, and grow from a start size near 1–1.5 to an end size between
 * 3 and 12.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace IxvaZa.Particles.ParticleSystems
{
	public class SyphSmokeParticleSystem : ParticleSystem
	{
        private string Tex;

		public SyphSmokeParticleSystem(Microsoft.Xna.Framework.Game game, ContentManager content)
			: base(game, content)
		{
			// Applies the settings again once the base constructor has returned.
			InitializeSettings (settings);
		}

        protected override void InitializeSettings (ParticleSettings settings)
		{
            settings.TextureName = "BillBoards/Smoke2";

            settings.Visible = true;

			settings.MaxParticles = 10000;

			settings.Duration = TimeSpan.FromSeconds(5);
			
			settings.DurationRandomness = 3f;


			settings.EmitterVelocitySensitivity = 0.7f;
			settings.MinHorizontalVelocity = -0.0555555555f;
			settings.MaxHorizontalVelocity = 0.0555555555f;

			settings.MinVerticalVelocity = -0.0555555555f;
			settings.MaxVerticalVelocity = 0.0555555555f;
		
			// Alpha runs from 10 to 0 out of 255, so each particle is nearly transparent.
			settings.MinColor = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 10);
			settings.MaxColor = new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 000);

			// The spin speed range, passed to the shader as RotateSpeed.
			settings.MinRotateSpeed = 0;
			settings.MaxRotateSpeed = 0;
			
			bBehindGamePlane = false;
			bBehindWallBackground = false;

			settings.MinStartSize = 1.5f;
			settings.MaxStartSize = 1f;

			settings.MinEndSize = 3f;
			settings.MaxEndSize = 12f;

		}
		
	}
}
