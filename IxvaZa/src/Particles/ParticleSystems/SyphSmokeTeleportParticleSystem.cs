/*
 * Configures a slow, faint smoke system. Large Smoke billboards last around 6 seconds with wide
 * variation, rotate, grow from 3.5 to 5 up to 9 to 12, and are not flagged to draw behind the game
 * plane or wall background. The constructor applies these settings itself once the base
 * constructor has run.
 */
namespace IxvaZa.Particles.ParticleSystems
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class SyphSmokeTeleportParticleSystem : ParticleSystem
    {
        private string Tex = null;
        public SyphSmokeTeleportParticleSystem(Game game, Microsoft.Xna.Framework.Content.ContentManager content) : base(game, content)
        {
            // Applies the settings to the inherited settings object after the base constructor
            // finishes.
            InitializeSettings(settings);
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "BillBoards/Smoke";
            settings.Visible = true;
            settings.MaxParticles = 10000;

            settings.Duration = System.TimeSpan.FromSeconds(6);

            // A randomness of 5 on a 6 second base gives lifetimes a wide spread.
            settings.DurationRandomness = 5;

            settings.EmitterVelocitySensitivity = 0.7f;

            // The bounds are ±1/18 ≈ ±0.0556 on both axes.
            settings.MinHorizontalVelocity = -360f / (360f * 18f); ;
            settings.MaxHorizontalVelocity = 360f / (360f * 18f); 
            settings.MinVerticalVelocity = -360f / (360f * 18f); 
            settings.MaxVerticalVelocity = 360f / (360f * 18f);

            // Alpha tops out at 64, so the smoke stays mostly transparent.
            settings.MinColor = new Color(255, 255, 255, 64);
            settings.MaxColor = new Color(255, 255, 255, 0);

            settings.MinRotateSpeed = 0.5f;
            settings.MaxRotateSpeed = -0.5f;

            bBehindGamePlane = false;
            bBehindWallBackground = false;

            // Sizes roughly double or more over each particle's life: start 3.5 to 5, end 9 to 12.
            settings.MinStartSize = 3.5f;
            settings.MaxStartSize = 5f;
            settings.MinEndSize = 9f;
            settings.MaxEndSize = 12.0f;
        }
    }
}
