namespace IxvaZa.Particles.ParticleSystems
{
    #region Using Statements
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    #endregion

    /// <summary>
    /// Short-lived splats that fly outward, spin and shrink to nothing.
    /// </summary>
    public class HerpesSplatParticleSystem : ParticleSystem
    {

        private string Tex;

        public HerpesSplatParticleSystem(Game game, ContentManager content)
            : base(game, content)
        {

            // The settings are applied a second time here, on top of whatever the base constructor
            // did.
            this.InitializeSettings(this.settings);
        }

        /// <summary>
        /// Set the values for our ParticleSettings
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Billboards/VomitSplat";
            // The large cap allows dense bursts without running out of particle slots.
            settings.MaxParticles = 100000;

            settings.DirectionAngle = false;

            // Configure the age and speed of the particles.
            settings.Duration = TimeSpan.FromSeconds(.6);
            // Lifetimes vary by up to 70% around the 0.6-second Duration.
            settings.DurationRandomness = .7f;
            settings.MinHorizontalVelocity = -6;
            settings.MaxHorizontalVelocity = 6f;
            settings.MinVerticalVelocity = -6;
            settings.MaxVerticalVelocity = 6f;

            settings.MinColor = new Color(255, 255, 200, 190);
            // Both colours share the same RGB and differ only in alpha, from 190 down to 0, so
            // that is the only part that varies between particles.
            settings.MaxColor = new Color(255, 255, 200, 0);

            // Allow the particles to rotate as they fly around.
            settings.MinRotateSpeed = -2;
            settings.MaxRotateSpeed = 2;

            // Customize the particle size and fade rate.
            settings.MinStartSize = 1;
            settings.MaxStartSize = 1;

            // End size 0 makes every splat shrink to nothing over its lifetime.
            settings.MinEndSize = 0;
            settings.MaxEndSize = 0;
            bBehindGamePlane = false;
        }
    }
}
