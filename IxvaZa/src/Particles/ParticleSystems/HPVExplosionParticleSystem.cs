using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// Gas smoke thrown out when the HPV bursts: grey puffs that spread, slow to a stop, swell and
    /// fade over a few seconds.
    /// </summary>
    public class HPVExplosionParticleSystem : ParticleSystem
    {
        public HPVExplosionParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/Gas";

            settings.MaxParticles = 2000;

            settings.Duration = TimeSpan.FromSeconds(4);
            settings.DurationRandomness = 1;

            // Sideways both ways, but mostly upward.
            settings.MinHorizontalVelocity = -2;
            settings.MaxHorizontalVelocity = 2;
            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 3;
            settings.EndVelocity = 0;

            settings.MinColor = new Color(160, 160, 160, 192);
            settings.MaxColor = new Color(160, 160, 160, 0);

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 2;
            settings.MaxStartSize = 3;
            settings.MinEndSize = 6;
            settings.MaxEndSize = 8;

            bBehindGamePlane = false;
            bBehindWallBackground = false;
        }
    }
}
