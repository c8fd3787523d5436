/*
 * Configures a particle system that allows one particle at a time, drawn with the BulletY
 * billboard texture. Each particle lives exactly 0.6 seconds and keeps one size with no rotation.
 * Only the values set in InitializeSettings differ from what the ParticleSystem base class
 * supplies.
 */
using System;
using System.IO.Compression;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    public class AntiBacterialParticleSystem : ParticleSystem
    {
        public AntiBacterialParticleSystem(Game game, ContentManager content) : base(game, content)
        {

        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/BulletY";

            // Only one particle can be alive at a time.
            settings.MaxParticles = 1;

            settings.Duration = TimeSpan.FromSeconds(.6f);

            settings.DirectionAngle = true;

            // With no randomness, every particle lasts exactly the Duration above.
            settings.DurationRandomness = 0;

            settings.EmitterVelocitySensitivity = 1f;

            // Horizontal speed runs from zero upward, while vertical speed is symmetric around
            // zero.
            settings.MinHorizontalVelocity = 0.00f;
            settings.MaxHorizontalVelocity = 0.055555556f;

            settings.MinVerticalVelocity = -0.055555556f;
            settings.MaxVerticalVelocity = 0.055555556f;

            settings.MinColor = new Color(255, 255, 255, 255);
            // The two colours differ only in alpha, which is 255 for MinColor and 0 for MaxColor.
            settings.MaxColor = new Color(255, 255, 255, 0);
            bFrameDependant = true;

            // Both speeds are 0, so particles never rotate.
            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            // The start and end sizes are all equal, so particle size stays at 1.7 for the whole
            // lifetime.
            settings.MinStartSize = 1.7f;
            settings.MaxStartSize = 1.7f;

            settings.MinEndSize = 1.7f;
            settings.MaxEndSize = 1.7f;
        }
    }
}
