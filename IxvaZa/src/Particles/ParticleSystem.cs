using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Particles
{
    /// <summary>
    /// A pool of particles of one kind. Subclasses set the look and motion in InitializeSettings;
    /// the base runs it from its constructor, and Initialize sizes the pool from the settings, so
    /// settings changed between the two still apply. Each particle moves by its velocity, gravity,
    /// air friction and EndVelocity, and is gone once its life is over. The game updates and draws
    /// the systems itself, in the order of Graphics.Manager.ParticleSystems.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        private static readonly Random random = new Random();

        public ParticleSettings settings = new ParticleSettings();

        /// <summary>
        /// Index of this system in Graphics.Manager.ParticleSystems; each particle carries it so
        /// collision code can tell which system a particle came from.
        /// </summary>
        public byte id;

        /// <summary>
        /// Back buffer height, which scales the particle sizes on screen.
        /// </summary>
        public float Height;

        /// <summary>
        /// Multiplies the alpha of every particle when drawn.
        /// </summary>
        public float Alpha = 1;

        /// <summary>
        /// True moves the particles one velocity step per update and ages them one 60 Hz frame per
        /// update; false moves and ages them by the elapsed time in seconds.
        /// </summary>
        public bool bFrameDependant = false;

        /// <summary>
        /// Where the game draws the system: behind the wall background, behind the game plane, or
        /// (both false) in front with the play.
        /// </summary>
        public bool bBehindGamePlane = false;
        public bool bBehindWallBackground = false;

        private readonly ContentManager content;
        private ParticleVertex[] particles;
        private ParticleVertex[] drawBuffer;
        private int[] freeSlots;
        private int freeCount;

        private Effect effect;
        private Texture2D texture;
        private VertexDeclaration vertexDeclaration;

        protected ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            this.content = content;
            InitializeSettings(settings);
        }

        protected abstract void InitializeSettings(ParticleSettings settings);

        /// <summary>
        /// The number of particle slots; Get takes an index below it.
        /// </summary>
        public int Count
        {
            get { return particles.Length; }
        }

        public override void Initialize()
        {
            particles = new ParticleVertex[settings.MaxParticles];
            drawBuffer = new ParticleVertex[settings.MaxParticles];
            freeSlots = new int[settings.MaxParticles];
            // Slots are handed out from the end of the stack, so slot 0 goes first.
            for (int i = 0; i < freeSlots.Length; i++)
            {
                freeSlots[i] = freeSlots.Length - 1 - i;
            }
            freeCount = freeSlots.Length;

            base.Initialize();
        }

        protected override void LoadContent()
        {
            effect = content.Load<Effect>("ParticleEffect").Clone(GraphicsDevice);
            if (settings.TextureName != null)
            {
                texture = content.Load<Texture2D>(settings.TextureName);
            }
            vertexDeclaration = new VertexDeclaration(GraphicsDevice, ParticleVertex.VertexElements);
        }

        /// <summary>
        /// Emits one particle at position. It keeps EmitterVelocitySensitivity of the emitter's
        /// velocity and adds a random horizontal (X) and vertical (Y) speed from the settings.
        /// Nothing happens while every slot holds a live particle.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            if (freeCount == 0)
            {
                return;
            }
            int slot = freeSlots[--freeCount];

            velocity *= settings.EmitterVelocitySensitivity;
            velocity.X += MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            ParticleVertex p = new ParticleVertex();
            p.Position = position;
            p.Velocity = velocity;
            p.Random = new Color((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
            p.Time = 0;
            p.Life = (float)settings.Duration.TotalSeconds * (1 + settings.DurationRandomness * (float)random.NextDouble());
            p.bActive = true;
            p.system = id;
            particles[slot] = p;
        }

        public IHasPosition Get(int index)
        {
            return particles[index];
        }

        /// <summary>
        /// The particle stays and is drawn to the end of its life, but no longer counts as active,
        /// so it hits nothing more.
        /// </summary>
        public void Disable(int index)
        {
            particles[index].bActive = false;
        }

        /// <summary>
        /// Ends the particle's life now and frees its slot.
        /// </summary>
        public void Remove(int index)
        {
            if (IsAlive(index))
            {
                Kill(index);
            }
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            float step = bFrameDependant ? 1f : elapsed;
            float age = bFrameDependant ? 1f / 60f : elapsed;

            for (int i = 0; i < particles.Length; i++)
            {
                if (!IsAlive(i))
                {
                    continue;
                }

                particles[i].Time += age;
                if (particles[i].Time >= particles[i].Life)
                {
                    Kill(i);
                    continue;
                }

                float speed = MathHelper.Lerp(1, settings.EndVelocity, particles[i].Time / particles[i].Life);
                particles[i].Velocity += settings.Gravity * step;
                particles[i].Velocity.X *= Math.Max(0, 1 - settings.HorizontalAirFriction * step);
                particles[i].Position += particles[i].Velocity * speed * step;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the live particles as point sprites with the settings' texture and blend.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!settings.Visible || texture == null)
            {
                return;
            }

            int count = 0;
            for (int i = 0; i < particles.Length; i++)
            {
                if (IsAlive(i))
                {
                    drawBuffer[count++] = particles[i];
                }
            }
            if (count == 0)
            {
                return;
            }

            GraphicsDevice device = GraphicsDevice;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = settings.SourceBlend;
            device.RenderState.DestinationBlend = settings.DestinationBlend;
            device.VertexDeclaration = vertexDeclaration;

            effect.Parameters["View"].SetValue(IxvaZa.Graphics.Camera.Instance.View);
            effect.Parameters["Projection"].SetValue(IxvaZa.Graphics.Camera.Instance.Projection);
            effect.Parameters["ViewportHeight"].SetValue(Height);
            effect.Parameters["Texture"].SetValue(texture);
            effect.Parameters["Alpha"].SetValue(Alpha);
            effect.Parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            effect.Parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
            effect.Parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
            effect.Parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            effect.Parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));
            effect.Parameters["DirectionAngle"].SetValue(settings.DirectionAngle);

            effect.Begin();
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Begin();
                device.DrawUserPrimitives(PrimitiveType.PointList, drawBuffer, 0, count);
                effect.CurrentTechnique.Passes[i].End();
            }
            effect.End();
        }

        private bool IsAlive(int index)
        {
            return particles[index].Time < particles[index].Life;
        }

        private void Kill(int index)
        {
            particles[index].Time = particles[index].Life;
            particles[index].bActive = false;
            freeSlots[freeCount++] = index;
        }
    }
}
