/*
 * Simulates and draws screen-space sprite particles for the frontend. Update ages each live
 * particle, recomputes size, colour and alpha from its share of life left, moves it, returns
 * expired ones to a pool shared by all instances, and emits at most one new particle per call.
 * EmitParticle initialises a pooled particle from Settings, which must be filled first; Draw
 * renders each particle centred on its position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Allocation;
using Microsoft.Xna.Framework;
using IxvaZa.Graphics;

namespace Privates.Frontend
{
    public class ParticleSystem2D
    {
        public ParticleSettings Settings;
        /// <summary>
        /// Fixed seed 221, so every instance draws the same random sequence each run.
        /// </summary>
        public Random rand = new Random(221);
        public List<Particle> ActiveParticles = new List<Particle>();
        /// <summary>
        /// Collects expired particles during the update loop, since ActiveParticles can't change
        /// inside its foreach.
        /// </summary>
        public List<Particle> Remove = new List<Particle>();

        public List<Particle> SortedParticles = new List<Particle>();
        
        public static ReusableAllocationStore<Particle> Store = new ReusableAllocationStore<Particle>(400);
        
        private float EmitTimer;

        private Vector2 _position;
        /// <summary>
        /// Given in 800 by 600 reference coordinates and stored scaled to the screen; e.g. (400,
        /// 300) on a 1280 by 720 screen is stored as (640, 360).
        /// </summary>
        public Vector2 Position
        {
            get { return _position; }
            set
            {
                _position = value;
                _position.X *= Manager.ScreenWidth / 800f;
                _position.Y *= Manager.ScreenHeight / 600f;
            }
        }

        public virtual void SetupEffect()
        {
            Settings.SizeRand = 0;
            Settings.MaxParticles = 100;
            Settings.EmitsPerSecond = 10;
            Settings.EmitRect = Rectangle.Empty;
        }
        /// <summary>
        /// altPos shifts every particle; the destination size is texture size times Size, and the
        /// origin at the texture centre centres the sprite on its position. Draws newest first.
        /// </summary>
        public virtual void Draw(SpriteBatch batch, Vector2 altPos)
        {
            Particle p;
            for (int i = ActiveParticles.Count - 1; i >= 0; i--)
            {
                p = ActiveParticles[i];
                Color col = new Color(p.Col);
                Rectangle rect = new Rectangle();
                rect.X = (int)p.Pos.X;
                rect.Y = (int)p.Pos.Y;
                rect.X += (int)altPos.X;
                rect.Y += (int)altPos.Y;
                rect.Width = (int)(p.Texture.Width * p.Size.X);
                rect.Height = (int)(p.Texture.Height * p.Size.Y);

                batch.Draw(p.Texture, rect, null, col, p.Rotation, new Vector2((float)(p.Texture.Width / 2), (float)(p.Texture.Height / 2)), SpriteEffects.None, 1);
            }
        }
        
        /// <summary>
        /// Orders particles by ascending size length.
        /// </summary>
        private static int ParticleSort(Particle a, Particle b)
        {
            if (a.Size.Length() > b.Size.Length())
                return 1;
            else
                return -1;
        }

        public virtual void Update(GameTime time)
        {
            foreach (Particle p in ActiveParticles)
            {
                // Life counts down in milliseconds. Particles marked Invincible stay listed after
                // Life reaches zero.
                p.Life -= time.ElapsedGameTime.Milliseconds;
                if (p.Life <= 0 && p.Invincible == false)
                {
                    Remove.Add(p);
                }
                // Runs from 1 at emission to 0 at the end of life; flipped below so it runs 0 to
                // 1.
                float curveAmount = p.Life / p.StartLife;

                if (Settings.CurveMode == Curve.Ramped)
                {
                    curveAmount = 1 - curveAmount;
                    // Ramped mode: size follows t^7 and colour t^3, so at t = 0.5 size is 0.0078
                    // of the way and colour 0.125, while alpha is then set linearly to 0.5 below.
                    float pInterp = curveAmount * curveAmount *  curveAmount * curveAmount * curveAmount * curveAmount * curveAmount;
                    p.Size = Vector2.Lerp(Settings.StartSize, Settings.EndSize, pInterp);
                    p.Size.X *= p.ParticleSizeMod;
                    p.Size.Y *= p.ParticleSizeMod;

                    pInterp = curveAmount * curveAmount * curveAmount;
                    p.Col = Vector4.Lerp(Settings.StartCol, Settings.EndCol, pInterp);
                    p.Size *= Manager.ScreenHeight / 600f;
                    
                }
                else
                {
                    curveAmount = 1 - curveAmount;
                    // Other modes ease size with SmoothStep; RGB keeps the value set at emission.
                    p.Size = Vector2.SmoothStep(Settings.StartSize, Settings.EndSize, curveAmount);
                    p.Size.X *= p.ParticleSizeMod;
                    p.Size.Y *= p.ParticleSizeMod;
                    p.Size *= Manager.ScreenHeight / 600f;
                }
                p.Col.W = Vector4.Lerp(Settings.StartCol, Settings.EndCol, curveAmount).W;
                // Velocity is added once per Update, not scaled by elapsed time.
                p.Pos += p.Vel;
            }
            foreach (Particle p in Remove)
            {
                ActiveParticles.Remove(p);
                Store.Free(p);
            }
            Remove.Clear();
            // Emits at most one particle per call, and only while below MaxParticles.
            EmitTimer -= time.ElapsedGameTime.Milliseconds;
            if (EmitTimer <= 0 && Settings.MaxParticles > ActiveParticles.Count)
            {
                EmitTimer = (1 / Settings.EmitsPerSecond) * 1000;
                EmitParticle();
            }
        }
        public void EmitParticle()
        {
            Particle p = Store.Get();
            p.Invincible = Settings.Invincible;
            // LifeMilli plus a random 0 to LifeRandomMilli - 1 ms.
            p.Life = rand.Next((int)Settings.LifeRandomMilli) + Settings.LifeMilli;
            p.StartLife = p.Life;
            p.Pos = Position;

            // A non-empty EmitRect replaces Position with a random point inside it, and that point
            // is not screen-scaled.
            if (Settings.EmitRect != Rectangle.Empty)
            {
                p.Pos.X = Settings.EmitRect.X + rand.Next(Settings.EmitRect.Width);
                p.Pos.Y = Settings.EmitRect.Y + rand.Next(Settings.EmitRect.Height);
            }

            p.Size = Settings.StartSize;
            p.Col = Settings.StartCol;
            p.Vel = Settings.MinXVelocity;
            // SizeRand 1 gives (Next(100) - 50) / 100, a modifier from 0.5 to 1.49; SizeRand 0
            // gives exactly 1.
            p.ParticleSizeMod = 1 + ( (rand.Next(Settings.SizeRand * 100) - (Settings.SizeRand * 50)) / 100.0f);
            p.Texture = Settings.Texture;
            // 0 to 5.99 shifted by -π, about -3.14 to 2.85 radians.
            p.Rotation = rand.Next(600) / 100.0f;
            p.Rotation -= (float)(Math.PI);
            ActiveParticles.Add(p);
        }
    }
}
