/*
 * Sets up the smoke partner of the explosion fire effect. It uses the same particle count, motion,
 * spin and size ranges, but a smoke texture, twice the lifetime at 8 seconds and a much fainter
 * alpha. No blend modes are set here, so drawing uses whatever ParticleSettings holds by default.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems {
    public class EndExplosionSmokeEffectSystem : ParticleSystem {

        #region Initialization

        public EndExplosionSmokeEffectSystem(Game game, ContentManager content) : base(game, content) {
        }


        protected override void InitializeSettings(ParticleSettings settings) {
            settings.TextureName = "Billboards/Explosion_Smoke";

            settings.MaxParticles = 200;

            // At 8 seconds, smoke outlives the 4-second fire particles, so it lingers after the
            // flames are gone.
            settings.Duration = TimeSpan.FromSeconds(8);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = -1.0f;
            settings.MaxHorizontalVelocity = 1.0f;

            settings.MinVerticalVelocity = -1.0f;
            settings.MaxVerticalVelocity = 1.0f;

            settings.Gravity = new Vector3(0, 0, 0);

            // Alpha ranges from 64 down to 0, so a smoke particle is at most about a quarter
            // opaque (64/255 ≈ 0.25).
            settings.MinColor = new Color(255, 255, 255, 64);
            settings.MaxColor = new Color(255, 255, 255, 0);

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 4;
            settings.MaxStartSize = 4;

            settings.MinEndSize = 4;
            settings.MaxEndSize = 6;
        }

        #endregion
    }
}
