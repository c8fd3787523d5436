using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles
{
    /// <summary>
    /// How the particles of one system look and move. Each system fills these in
    /// InitializeSettings; a new particle draws its own values between each Min and Max.
    /// </summary>
    public class ParticleSettings
    {
        /// <summary>
        /// Content name of the particle texture; null loads none and the system draws nothing.
        /// </summary>
        public string TextureName = null;

        /// <summary>
        /// The number of particles that can be alive at once; an emit finds no slot while all are
        /// alive.
        /// </summary>
        public int MaxParticles = 100;

        public TimeSpan Duration = TimeSpan.FromSeconds(1);

        /// <summary>
        /// A particle lives Duration times a random factor from 1 to 1 + DurationRandomness.
        /// </summary>
        public float DurationRandomness = 0;

        /// <summary>
        /// The share of the emitter's velocity a new particle keeps.
        /// </summary>
        public float EmitterVelocitySensitivity = 1;

        /// <summary>
        /// Horizontal is along X, vertical along Y; Z motion comes only from the emitter.
        /// </summary>
        public float MinHorizontalVelocity = 0;
        public float MaxHorizontalVelocity = 0;
        public float MinVerticalVelocity = 0;
        public float MaxVerticalVelocity = 0;

        /// <summary>
        /// Added to every particle's velocity over time.
        /// </summary>
        public Vector3 Gravity = Vector3.Zero;

        /// <summary>
        /// Speed at the end of life as a share of the speed at birth: 1 keeps the speed, 0
        /// slows the particle to a stop.
        /// </summary>
        public float EndVelocity = 1;

        /// <summary>
        /// Slows the horizontal (X) speed by this share per time step.
        /// </summary>
        public float HorizontalAirFriction = 0;

        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;

        public float MinRotateSpeed = 0;
        public float MaxRotateSpeed = 0;

        public float MinStartSize = 1;
        public float MaxStartSize = 1;
        public float MinEndSize = 1;
        public float MaxEndSize = 1;

        /// <summary>
        /// True turns each particle to face its direction of travel instead of spinning.
        /// </summary>
        public bool DirectionAngle = false;

        /// <summary>
        /// False keeps the system from drawing; its particles still move and collide.
        /// </summary>
        public bool Visible = true;

        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
    }
}
