/*
 * Fills in the settings the base ParticleSystem asks for through InitializeSettings: a splat
 * texture, at most 1000 particles living about 0.6 s, and speeds from -6 to 6 on both axes so
 * splats fly out every way from the hit. Each particle also gets a spin between -2 and 2 and a
 * start size of 1 to 2.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// Green splats scattered where an antifungal round hits.
    /// </summary>
    public class FungalHitParticleSystem : ParticleSystem
    {
        public FungalHitParticleSystem(Microsoft.Xna.Framework.Game game, ContentManager content)
            : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/FungalSplat";

            settings.MaxParticles = 1000;

            settings.DirectionAngle = false;

            settings.Duration = TimeSpan.FromSeconds(0.6f);

            settings.DurationRandomness = 0.3f;

            settings.MinHorizontalVelocity = -6;
            settings.MaxHorizontalVelocity = 6f;

            settings.MinVerticalVelocity = -6;
            settings.MaxVerticalVelocity = 6f;

            // Both colours share the same pale green and differ only in alpha, 64 against 0.
            settings.MinColor = new Color(200, 255, 200, 64);
            settings.MaxColor = new Color(200, 255, 200, 0);

            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            settings.MinStartSize = 1;
            settings.MaxStartSize = 2;

            // End size 0 makes every splat shrink to nothing by the end of its life.
            settings.MinEndSize = 0;
            settings.MaxEndSize = 0;

            bBehindGamePlane = false;
        }
    }
}
