/*
 * Sets up a particle system for the fire of a final explosion. It holds up to 200 additive
 * billboard particles that last about 4 seconds, drift slowly in any direction with no gravity,
 * spin both ways, grow from size 4 to as much as 6 and fade from opaque to transparent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems {

    public class EndExplosionFireEffectSystem : ParticleSystem {

        #region Initialization

        public EndExplosionFireEffectSystem(Game game, ContentManager content) : base(game, content) {
        }


        protected override void InitializeSettings(ParticleSettings settings) {
            settings.TextureName = "Billboards/Explosion_Fire";

            settings.MaxParticles = 200;

            settings.Duration = TimeSpan.FromSeconds(4);

            settings.DurationRandomness = 1;

            // Horizontal and vertical speeds share the same symmetric range of -1 to 1, so the
            // fire spreads evenly instead of rising.
            settings.MinHorizontalVelocity = -1.0f;
            settings.MaxHorizontalVelocity = 1.0f;

            settings.MinVerticalVelocity = -1.0f;
            settings.MaxVerticalVelocity = 1.0f;

            settings.Gravity = new Vector3(0, 0, 0);

            settings.MinColor = new Color(255, 255, 255, 255);
            // The two colors differ only in alpha, from 255 down to 0, so the color range runs
            // from fully opaque to fully transparent white, and the texture keeps its own hues.
            settings.MaxColor = new Color(255, 255, 255, 0);

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 4;
            settings.MaxStartSize = 4;

            settings.MinEndSize = 4;
            settings.MaxEndSize = 6;

            // SourceAlpha with a destination of One adds the faded texture onto what lies behind
            // it, so overlapping flames brighten the scene instead of hiding it.
            settings.SourceBlend = Blend.SourceAlpha;
            settings.DestinationBlend = Blend.One;
        }

        #endregion
    }
}
