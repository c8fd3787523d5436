using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles.ParticleSystems
{
    /// <summary>
    /// The visible smoke of a cough: faint puffs shed by the invisible cough carriers, rising and
    /// spreading as they fade.
    /// </summary>
    public class CoughParticleSmokeSystem : ParticleSystem
    {
        public CoughParticleSmokeSystem(Game game, ContentManager content)
            : base(game, content)
        {
        }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "BillBoards/Smoke";

            settings.MaxParticles = 10000;

            settings.Duration = TimeSpan.FromSeconds(1.5);
            settings.DurationRandomness = 0.5f;

            // The puffs take a third of the speed they are given, plus a small drift.
            settings.EmitterVelocitySensitivity = 0.3f;
            settings.MinHorizontalVelocity = -0.2f;
            settings.MaxHorizontalVelocity = 0.2f;
            settings.MinVerticalVelocity = -0.2f;
            settings.MaxVerticalVelocity = 0.2f;

            settings.MinColor = new Color(200, 255, 200, 48);
            settings.MaxColor = new Color(200, 255, 200, 0);

            settings.MinRotateSpeed = -0.5f;
            settings.MaxRotateSpeed = 0.5f;

            settings.MinStartSize = 0.5f;
            settings.MaxStartSize = 1f;
            settings.MinEndSize = 2f;
            settings.MaxEndSize = 3f;

            bBehindGamePlane = false;
            bBehindWallBackground = false;
        }
    }
}
