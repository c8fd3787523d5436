/*
 * Builds and runs a cluster of pulsing bubbles, either herpes or yeast, anchored at one world
 * point. Bubbles pop when the captain or privates come near or are hit by AntiBac ammo. The
 * constructors lay out each bubble's offset, size, pulse phase, rotation and health, and build a
 * bounding sphere around them. Update loads the model on first use, advances the pulse, tests
 * nearby soldiers, and removes popped bubbles with sound and particles. Draw scales each bubble by
 * its pulse and its pop or health state. Serialize and ReadStream must read and write the same
 * fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Graphics;
using IxvaZa.Assets;
using IxvaZa.Utility;
using Manager = IxvaZa.Assets.Manager;

namespace Privates
{
    /// <summary>
    /// Bubble positions are stored relative to worldMatrix.Translation, and Bounds is kept in world
    /// space.
    /// </summary>
    public class Herpes
    {
        /// <summary>
        /// Per-bubble state, read by Update and Draw through the owning Herpes.
        /// </summary>
        public class HerpesBubble
        {
            public Vector3 LocalPosition; //Offset to the center point
            public Vector3 Scale; //Scale For this herpes bubble
            public float Offset; //The current offset of the pulse, by default this will loop ~ 0- 2
            /// <summary>
            /// Update sets it to the timer phase plus Offset, wrapped once so it stays at most 2;
            /// Draw folds values above 1 back down, so 1.5 pulses like 0.5.
            /// </summary>
            public float Delta; //Stores the Offset
            public float Range; //Specifies the range of the pulse as a percentage of the scale
            /// <summary>
            /// Random orientation in whole degrees, applied between scale and translation in Draw.
            /// </summary>
            public Matrix rot;
            /// <summary>
            /// Milliseconds accumulated by Update once Popping is set; the bubble is queued for
            /// removal when this exceeds MaxPopTime.
            /// </summary>
            public float PopTime;
            public bool Popping;
            /// <summary>
            /// Selects the proximity radius in Close, knockback on contact instead of popping, and
            /// shrink-by-health in Draw.
            /// </summary>
            public bool bYeast;
            /// <summary>
            /// Subtracts Damage and flags Popping at zero or below, but does not remove the bubble;
            /// Update does that after MaxPopTime. For example, with Lives 1, Pop(1000) gives -999
            /// and starts popping. Further calls keep lowering Lives.
            /// </summary>
            public void Pop(int Damage)
            {
                Lives -= Damage;
                if (Lives <= 0)
                {
                    Popping = true;
                }
            }
            /// <summary>
            /// Only the first constructor leaves this at 1; the others set it from the tweakables.
            /// </summary>
            public int Lives = 1;
        }

        /// <summary>
        /// Shared by every instance and fixed-seeded, so the sequence of random layouts repeats
        /// from run to run.
        /// </summary>
        public static Random rand = new Random(121);
        /// <summary>
        /// Length of the pop animation in milliseconds: the growth in Draw and the delay before
        /// removal in Update.
        /// </summary>
        public static float MaxPopTime = 150f;

        /// <summary>
        /// When non-null, each constructor calls FindLights on every module and Draw calls
        /// PrepareLights before drawing.
        /// </summary>
        private LightShaderModule[] LightModules;
        /// <summary>
        /// Fetched from the asset manager with its Textured technique selected in each constructor.
        /// </summary>
        private Effect Shader;
        /// <summary>
        /// Flipped each time the timer expires, and written and read by Serialize and ReadStream.
        /// </summary>
        private bool bAlt; //Used as a handy variable to see if we are alt or not
        /// <summary>
        /// Draw returns early while this is null, so Update must run once before the cluster
        /// appears.
        /// </summary>
        public Model HerpesModel; //Stores the model that I will use to draw herpes with :) Load me at first update
        /// <summary>
        /// Gates the per-bubble proximity checks in Update and the culling in Draw; it is not
        /// shrunk as bubbles are removed.
        /// </summary>
        public BoundingSphere Bounds;
        /// <summary>
        /// Upper bound on the random depth added to each bubble: rand.Next(150)/100 gives 0 to
        /// 1.49.
        /// </summary>
        public float ZWidth = 1.5f;
        /// <summary>
        /// Sets both the bubble count of the parameterless constructor (Radius*50 = 150) and the
        /// maximum random radial distance (up to 2.99).
        /// </summary>
        public float Radius = 3f;
        public List<HerpesBubble> Bubbles = new List<HerpesBubble>();
        /// <summary>
        /// Staging list, so that Bubbles is not changed while Update enumerates it.
        /// </summary>
        public List<HerpesBubble> RemoveBubbles = new List<HerpesBubble>();
        public bool bYeast;
        /// <summary>
        /// A 500 ms cycle that drives the pulse phase; Update restarts it each time it expires.
        /// </summary>
        public StopwatchTimer timer = new StopwatchTimer();
        public Matrix worldMatrix = Matrix.Identity;
        /// <summary>
        /// Stored as a float so that the remaining-fraction division in Update is not integer
        /// division.
        /// </summary>
        private float BubblesStartCount;

        /// <summary>
        /// One bubble per point, anchored at the first point; an empty list throws at points[0].
        /// Lives keeps its default of 1.
        /// </summary>
        public Herpes(List<Vector2> points)
        {
            BubblesStartCount = points.Count;
            int Count = 0;
            Shader = Manager.Instance.GetShader("velvety", true);
            Shader.CurrentTechnique = Shader.Techniques["Textured"];
            if (LightModules != null)
            {
                foreach (LightShaderModule lsm in LightModules)
                {
                    lsm.FindLights();
                }
            }

            // Only the translation of worldMatrix is used, with Z set to 0.
            worldMatrix.Translation = new Vector3(points[0], 0);

            foreach (Vector2 position in points)
            {
                Bubbles.Add(new HerpesBubble());
                // Stored relative to the anchor, so the first bubble always sits at offset zero.
                Bubbles[Bubbles.Count - 1].LocalPosition = new Vector3(position, 0) - worldMatrix.Translation;
                float x, y, z;
                // Each component is rand.Next(200)/100 minus 1, giving -1 to 0.99 in 0.01 steps; Z
                // is then zeroed so the direction lies in the XY plane.
                x = rand.Next(200) / 100f;
                y = rand.Next(200) / 100f;
                z = rand.Next(200) / 100f;
                x--; y--; z--;
                z = 0;
                Vector3 RadiusAdd = new Vector3(x, y, z);
                RadiusAdd.Normalize();
                float YSquish = -RadiusAdd.Y;
                YSquish += 2;
                RadiusAdd *= (float)rand.Next((int)(Radius * 100)) / 100f;
                RadiusAdd.X *= (YSquish * 1.4f); //HACK!
                // Uniform scale from (3+0)*1.2 = 3.6 up to (3+3.99)*1.2 ≈ 8.39.
                Bubbles[Bubbles.Count - 1].Scale = Vector3.One * (3 + ((float)rand.Next(400) / 100f)) * 1.2f;
                Bubbles[Bubbles.Count - 1].LocalPosition.Z += (float)rand.Next((int)(ZWidth * 100)) / 100f;
                // Phase 0 to 1.99; Delta is its triangle fold, so an Offset of 1.5 gives a Delta
                // of 0.5.
                Bubbles[Bubbles.Count - 1].Offset = (float)rand.Next(200) / 100f;
                // Pulse amplitude of 5% to 14.9% of Scale, used by Draw as Scale*(1±Range).
                Bubbles[Bubbles.Count - 1].Range = .05f + ((float)rand.Next(100) / 1000f);
                if (Bubbles[Bubbles.Count - 1].Offset > 1)
                {
                    Bubbles[Bubbles.Count - 1].Delta = 1 - (Bubbles[Bubbles.Count - 1].Offset - 1);
                }
                else
                {
                    Bubbles[Bubbles.Count - 1].Delta = Bubbles[Bubbles.Count - 1].Offset;
                }
                // The first bubble seeds the sphere with three times its scale; each later one is
                // merged in with radius Scale.X only.
                if (Count == 0) //IF this is our first bubble then set it up
                {
                    Bounds = new BoundingSphere(Bubbles[Bubbles.Count - 1].LocalPosition, Bubbles[Bubbles.Count - 1].Scale.X * 3);
                }
                else
                {
                    Bounds = BoundingSphere.CreateMerged(new BoundingSphere(Bubbles[Bubbles.Count - 1].LocalPosition, Bubbles[Bubbles.Count - 1].Scale.X), Bounds);
                }
                Bubbles[Bubbles.Count - 1].rot = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rand.Next(360)), MathHelper.ToRadians(rand.Next(360)), MathHelper.ToRadians(rand.Next(360)));
                Count++;
            }
            // Bounds was built from local offsets, so it is shifted here into world space.
            Bounds.Center += worldMatrix.Translation;

            timer.MillisecondsUntilExpire = 500;
            timer.MillisecondsUntilStart = 500;
            timer.Start();
        }

        /// <summary>
        /// 150 bubbles scattered around the origin with HerpesHealth lives; worldMatrix stays at
        /// identity until Create moves it.
        /// </summary>
        public Herpes()
        {
            Shader = Manager.Instance.GetShader("velvety", true);
            Shader.CurrentTechnique = Shader.Techniques["Textured"];
            HerpesModel = null;
            if (LightModules != null)
            {
                foreach (LightShaderModule lsm in LightModules)
                {
                    lsm.FindLights();
                }
            }

            // Radius*50 = 150 iterations.
            for (int i = 0; i < Radius * 50; i++)
            {
                Bubbles.Add(new HerpesBubble());
                Bubbles[Bubbles.Count - 1].LocalPosition = Vector3.Zero; //Hard Code to the position
                float x, y, z;
                x = rand.Next(200) / 100f;
                y = rand.Next(200) / 100f;
                z = rand.Next(200) / 100f;
                x--; y--;z--;
                z = 0;
                Vector3 RadiusAdd = new Vector3(x, y, z);
                RadiusAdd.Normalize();
                // YSquish = 2 - Y ranges from 1 to 3, so X is stretched by 1.4 to 4.2. For
                // example, Y = -1 gives YSquish 3 and multiplies X by 4.2, widening the bubbles
                // below the center the most.
                float YSquish = -RadiusAdd.Y;
                YSquish += 2;
                RadiusAdd *= (float)rand.Next((int)(Radius * 100)) / 100f;
                RadiusAdd.X *= (YSquish * 1.4f); //HACK!
                Bubbles[Bubbles.Count - 1].Scale = Vector3.One * (3 + ((float)rand.Next(400) / 100f)) * 1.2f;
                // Unlike the point constructors, the random radial offset is added to the position
                // here.
                Bubbles[Bubbles.Count - 1].LocalPosition += RadiusAdd;
                Bubbles[Bubbles.Count - 1].LocalPosition.Z += (float)rand.Next((int)(ZWidth * 100)) / 100f;
                Bubbles[Bubbles.Count - 1].Offset = (float)rand.Next(200) / 100f;
                Bubbles[Bubbles.Count - 1].Range = .05f + ((float)rand.Next(100) / 1000f);
                if (Bubbles[Bubbles.Count - 1].Offset > 1)
                {
                    Bubbles[Bubbles.Count - 1].Delta = 1 - (Bubbles[Bubbles.Count - 1].Offset - 1);
                }
                else
                {
                    Bubbles[Bubbles.Count - 1].Delta = Bubbles[Bubbles.Count - 1].Offset;
                }
                Bubbles[Bubbles.Count - 1].Lives = PrivatesHelper.Tweakables.HerpesHealth;
                if (i == 0) //IF this is our first bubble then set it up
                {
                    Bounds = new BoundingSphere(Bubbles[Bubbles.Count - 1].LocalPosition, Bubbles[Bubbles.Count - 1].Scale.X * 3);
                }
                else
                {
                    Bounds = BoundingSphere.CreateMerged(new BoundingSphere(Bubbles[Bubbles.Count - 1].LocalPosition, Bubbles[Bubbles.Count - 1].Scale.X), Bounds);
                }
                Bubbles[Bubbles.Count - 1].rot = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rand.Next(360)), MathHelper.ToRadians(rand.Next(360)), MathHelper.ToRadians(rand.Next(360)));
            }
            timer.MillisecondsUntilExpire = 500;
            timer.MillisecondsUntilStart = 500;
            timer.Start();
            // Set after the loop, because the count is only known once all bubbles exist.
            BubblesStartCount = Bubbles.Count;
        }

        /// <summary>
        /// Same layout as the point constructor, but each bubble copies the flag and takes
        /// YeastHealth or HerpesHealth as its lives.
        /// </summary>
        public Herpes(List<Vector2> points, bool bYeast)
        {
            this.bYeast = bYeast;
            int Count = 0;
            Shader = Manager.Instance.GetShader("velvety", true);
            Shader.CurrentTechnique = Shader.Techniques["Textured"];
            if (LightModules != null)
            {
                foreach (LightShaderModule lsm in LightModules)
                {
                    lsm.FindLights();
                }
            }

            worldMatrix.Translation = new Vector3(points[0], 0);

            foreach (Vector2 position in points)
            {
                Bubbles.Add(new HerpesBubble());
                Bubbles[Bubbles.Count - 1].LocalPosition = new Vector3(position, 0) - worldMatrix.Translation;
                Bubbles[Bubbles.Count - 1].bYeast = bYeast;
                float x, y, z;
                x = rand.Next(200) / 100f;
                y = rand.Next(200) / 100f;
                z = rand.Next(200) / 100f;
                x--; y--; z--;
                z = 0;
                Vector3 RadiusAdd = new Vector3(x, y, z);
                RadiusAdd.Normalize();
                float YSquish = -RadiusAdd.Y;
                YSquish += 2;
                RadiusAdd *= (float)rand.Next((int)(Radius * 100)) / 100f;
                RadiusAdd.X *= (YSquish * 1.4f); //HACK!
                Bubbles[Bubbles.Count - 1].Scale = Vector3.One * (3 + ((float)rand.Next(400) / 100f)) * 1.2f;
                Bubbles[Bubbles.Count - 1].LocalPosition.Z += (float)rand.Next((int)(ZWidth * 100)) / 100f;
                Bubbles[Bubbles.Count - 1].Offset = (float)rand.Next(200) / 100f;
                Bubbles[Bubbles.Count - 1].Range = .05f + ((float)rand.Next(100) / 1000f);
                if (Bubbles[Bubbles.Count - 1].Offset > 1)
                {
                    Bubbles[Bubbles.Count - 1].Delta = 1 - (Bubbles[Bubbles.Count - 1].Offset - 1);
                }
                else
                {
                    Bubbles[Bubbles.Count - 1].Delta = Bubbles[Bubbles.Count - 1].Offset;
                }
                if (Count == 0) //IF this is our first bubble then set it up
                {
                    Bounds = new BoundingSphere(Bubbles[Bubbles.Count - 1].LocalPosition, Bubbles[Bubbles.Count - 1].Scale.X * 3);
                }
                else
                {
                    Bounds = BoundingSphere.CreateMerged(new BoundingSphere(Bubbles[Bubbles.Count - 1].LocalPosition, Bubbles[Bubbles.Count - 1].Scale.X), Bounds);
                }
                Bubbles[Bubbles.Count - 1].rot = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rand.Next(360)), MathHelper.ToRadians(rand.Next(360)), MathHelper.ToRadians(rand.Next(360)));
                Count++;
                if (bYeast) //New stuff for yeast
                {
                    Bubbles[Bubbles.Count - 1].Lives = PrivatesHelper.Tweakables.YeastHealth;
                }
                else
                {
                    Bubbles[Bubbles.Count - 1].Lives = PrivatesHelper.Tweakables.HerpesHealth;
                }
            }
            Bounds.Center += worldMatrix.Translation;

            timer.MillisecondsUntilExpire = 500;
            timer.MillisecondsUntilStart = 500;
            timer.Start();
        }

        /// <summary>
        /// Measures from one unit above the soldier's position to the bubble's world position. For
        /// example, a soldier at the origin and a bubble at (0,3.5,0) give 2.5, which is close for
        /// herpes (under 3) but not for yeast (under 2).
        /// </summary>
        public bool Close(BaseSoldier soldier, HerpesBubble Bubble)
        {
            if (Bubble.bYeast)
            {
                Vector3 dif = (soldier.Instance.Position + new Vector3(0, 1, 0)) - (worldMatrix.Translation + Bubble.LocalPosition);
                if (dif.Length() < 2f)
                {
                    return true;
                }
            }
            else if ((soldier.Instance.Position + new Vector3(0, 1, 0) - (worldMatrix.Translation + Bubble.LocalPosition)).Length() < 3f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// On contact, when soldier.Hit(true) returns true, the bubble is damaged and the soldier
        /// loses 10 health, is unanchored and is knocked back.
        /// </summary>
        public void DoCollide(BaseSoldier soldier, HerpesBubble Bubble)
        {
            if (Close(soldier, Bubble))
            {
                if (soldier.Hit(true))
                {
                    // Damage equal to YeastHealth, so a bubble with at most that many lives starts
                    // popping.
                    Bubble.Pop(PrivatesHelper.Tweakables.YeastHealth);
                    soldier.Health -= 10f;
                    soldier.GroundAnchor.Anchored = false;
                    // Direction from the bubble to the soldier, normalized and scaled by 3 before
                    // Y is forced to -3. A soldier straight to the right gets velocity (3,-3).
                    Vector3 Dif = (soldier.Instance.Position) - (worldMatrix.Translation + Bubble.LocalPosition);
                    Dif.Normalize();
                    Dif *= 3;
                    Dif.Y = -3f;
                    soldier.Velocity.X = Dif.X;
                    soldier.Velocity.Y = Dif.Y;
                }
            }
        }

        /// <summary>
        /// Steps run in a fixed order: lazy model load, timer cycle, broad-phase test against
        /// Bounds, per-bubble contact and phase, pop timing, then removal of queued bubbles.
        /// </summary>
        public void Update(GameTime time)
        {
            // The effects are cast to BasicEffect, so a model with any other effect type throws
            // here.
            if (HerpesModel == null)
            {
                if (!bYeast)
                {
                    HerpesModel = Manager.Instance.GetModelUnskinned("Characters/Herpes");
                }
                else
                {
                    HerpesModel = Manager.Instance.GetModelUnskinned("Characters/Yeast");
                }
                foreach (ModelMesh mm in HerpesModel.Meshes)
                {
                    foreach (Effect effect in mm.Effects)
                    {
                        BasicEffect be = (BasicEffect)effect;
                        if (!bYeast)
                        {
                            be.Texture = Manager.Instance.GetTexture("Characters/HerpesTex");
                        }
                        else
                        {
                            be.Texture = Manager.Instance.GetTexture("Characters/YeastTex");
                        }
                        // Projection is set once at load; View is refreshed in Draw.
                        be.Projection = Camera.Instance.Projection;
                        be.LightingEnabled = false;
                    }
                }
            }
            // Restarts the timer with no start delay after it expires and flips bAlt.
            if (timer.Expired)
            {
                if (bAlt)
                {
                    timer.MillisecondsUntilStart = 0;
                }
                else
                {
                    timer.MillisecondsUntilStart = 0;
                }
                timer.Start();
                bAlt = !bAlt;
            }
            // Added to each bubble's Offset below; the sum is wrapped by subtracting 2 once.
            float Speed = timer.Delta * 2;
            // This local shadows the Close method, which is why the calls below use this.Close.
            bool Close = false;
            // Broad phase: the per-bubble checks run only when the captain or some private lies
            // inside Bounds.
            if (Bounds.Contains(Captain.Get().Instance.Position) != ContainmentType.Disjoint)
            {
                Close = true;
            }
            // Iterates a copy of the privates list.
            foreach (Private p in Captain.Get().Privates.ToArray())
            {
                if (Bounds.Contains(p.Instance.Position) != ContainmentType.Disjoint)
                {
                    Close = true;
                }
            }
            foreach (HerpesBubble hb in Bubbles)
            {
                // Herpes bubbles pop at once on contact with 1000 damage, and soldiers are hit
                // only when the bubble is removed. Yeast bubbles apply DoCollide every frame
                // instead.
                if (!hb.bYeast)
                {
                    if (Close)
                    {
                        if (this.Close(Captain.Get(), hb))
                        {
                            hb.Pop(1000);
                        }
                        foreach (Private p in Captain.Get().Privates.ToArray())
                        {
                            if (this.Close(p, hb))
                            {
                                hb.Pop(1000);
                            }
                        }
                    }
                }
                else
                {
                    if (Close)
                    {
                        DoCollide(Captain.Get(), hb);
                        foreach (Private p in Captain.Get().Privates.ToArray())
                        {
                            DoCollide(p, hb);
                        }
                    }
                }
                // Yeast bubbles keep Delta at 0, so Draw sizes them at Scale*(1-Range) with no
                // pulse.
                if (!hb.bYeast)
                {
                    hb.Delta = Speed + hb.Offset;
                    if (hb.Delta > 2)
                    {
                        hb.Delta -= 2;
                    }
                }
                else
                {
                    hb.Delta = 0;
                }
                if (hb.Popping)
                {
                    // Adds the milliseconds component of the elapsed frame time.
                    hb.PopTime += time.ElapsedGameTime.Milliseconds;
                    if (hb.PopTime > MaxPopTime)
                    {
                        RemoveBubbles.Add(hb);
                    }
                }
            }
            // Half the time a death sound plays. Herpes bubbles also hit and knock back nearby
            // soldiers as they burst and emit 50 splat and 50 pop particles.
            foreach (HerpesBubble hb in RemoveBubbles)
            {
                if (rand.Next(2) == 0)
                {
                    if (!hb.bYeast)
                    {
                        IxvaZa.Audio.AudioManager.Instance.PlaySound("herpespop");
                        IxvaZa.Audio.AudioManager.Instance.PlaySound("HERPES_pop");
                    }
                    else
                    {
                        IxvaZa.Audio.AudioManager.Instance.PlaySound("YEAST_die");
                    }
                }
                if (!hb.bYeast)
                {
                    DoCollide(Captain.Get(), hb);
                    foreach (Private p in Captain.Get().Privates.ToArray())
                    {
                        DoCollide(p, hb);
                    }
                }
                if (!hb.bYeast)
                {
                    for (int i = 0; i < 50; i++)
                    {
                        // Pop particles fall straight down at a speed of 10 to 14.
                        Vector3 Dir = new Vector3(0, -(10 + rand.Next(5)), 0);

                        // Splat particles get a random XY velocity from -5 to 4.9.
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.HerpesSplat].AddParticle(worldMatrix.Translation + hb.LocalPosition, new Vector3(rand.Next(100) / 10f - 5, rand.Next(100) / 10f - 5, 0));
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.HerpesPop].AddParticle(worldMatrix.Translation + hb.LocalPosition, Dir);
                    }
                }
                Bubbles.Remove(hb);
            }
            RemoveBubbles.Clear();
            // Fraction of bubbles remaining; for example, 75 of 150 gives 0.5.
            float Percent = (float)Bubbles.Count / BubblesStartCount; //Not used at the moment :)
        }

        /// <summary>
        /// Nothing is drawn without a model, beyond 80 units from the camera, or when Bounds misses
        /// the view frustum.
        /// </summary>
        public void Draw(GameTime time)
        {
            if (HerpesModel == null)
            {
                return;
            }
            if ((Camera.Instance.Position - Bounds.Center).Length() > 80f) { return; }

            if (Bounds.Contains(Camera.Instance.BoundingFrustum) == ContainmentType.Disjoint)
            {
                return;
            }

            if (LightModules != null)
            {
                foreach (LightShaderModule lsm in LightModules)
                {
                    lsm.PrepareLights();
                }
            }

            bool First = true;

            foreach (HerpesBubble hb in Bubbles)
            {
                float Delta = hb.Delta;
                // Folds the 0–2 phase into 0–1 and back, so 1.3 becomes 0.7.
                if (Delta > 1)
                {
                    Delta = 1 - (Delta - 1);
                }
                // Smooth pulse between Scale*(1-Range) and Scale*(1+Range).
                Vector3 Scale = Vector3.SmoothStep(hb.Scale * (1f - hb.Range), hb.Scale * (1f + hb.Range), Delta);
                if (!hb.bYeast)
                {
                    // A popping herpes bubble grows up to double size over MaxPopTime; at PopTime
                    // 75 the smoothstep gives 0.5, so the size is about 1.5x.
                    Scale += Vector3.SmoothStep(Vector3.Zero, Scale, hb.PopTime / MaxPopTime);
                }
                else
                {
                    // Yeast shrinks with lost health: Lives at half of YeastHealth halves the
                    // size, and Lives at zero shrinks it to nothing.
                    Scale -= Vector3.SmoothStep(Vector3.Zero, Scale, 1f - ((float)hb.Lives / (float)PrivatesHelper.Tweakables.YeastHealth));
                }
                // Scale, then rotation, then the local offset; worldMatrix is applied after this
                // when World is assigned.
                Matrix World = Matrix.CreateScale(Scale) * hb.rot * Matrix.CreateTranslation(hb.LocalPosition);
                Matrix[] boneMatrix = new Matrix[HerpesModel.Bones.Count];
                HerpesModel.CopyAbsoluteBoneTransformsTo(boneMatrix);
                foreach (ModelMesh mm in HerpesModel.Meshes)
                {
                    foreach (Effect effect in mm.Effects)
                    {
                        BasicEffect be = (BasicEffect)effect;
                        // Every bubble draws through the same model's effects, so View is set once
                        // for the first bubble, and only when the camera reports a change.
                        if (Camera.Instance.ViewChanged)
                        {
                            if (First)
                            {
                                be.View = Camera.Instance.View;
                            }
                        }
                        be.World = World * worldMatrix;
                    }
                    // Each mesh is drawn once per bubble, after World has been set for that
                    // bubble.
                    mm.Draw();
                }
                First = false;
            }
        }

        /// <summary>
        /// Builds a 150-bubble cluster at the origin and moves it to pos; Bounds.Center is reset to
        /// pos because its offset from the origin is lost.
        /// </summary>
        public static Herpes Create(Vector3 pos)
        {
            Herpes h = new Herpes();
            h.worldMatrix = Matrix.CreateTranslation(pos);
            h.Bounds.Center = pos;
            return h;
        }

        /// <summary>
        /// Field order must match ReadStream. Rotation, Range, Delta, PopTime and Popping are not
        /// written, and ReadStream regenerates the rotation at random.
        /// </summary>
        public void Serialize(System.IO.BinaryWriter stream)
        {
            stream.Write(bAlt);
            stream.Write(bYeast);

            stream.Write(Bounds.Center.X);
            stream.Write(Bounds.Center.Y);
            stream.Write(Bounds.Center.Z);
            stream.Write(Bounds.Radius);

            stream.Write(worldMatrix.Translation.X);
            stream.Write(worldMatrix.Translation.Y);
            stream.Write(worldMatrix.Translation.Z);

            stream.Write(Bubbles.Count);

            foreach (HerpesBubble hb in Bubbles)
            {
                stream.Write(hb.Lives);
                stream.Write(hb.LocalPosition.X);
                stream.Write(hb.LocalPosition.Y);
                stream.Write(hb.LocalPosition.Z);
                stream.Write(hb.Offset);
                stream.Write(hb.Scale.X);
                stream.Write(hb.Scale.Y);
                stream.Write(hb.Scale.Z);
            }
        }

        /// <summary>
        /// Replaces all bubbles with those read, gives each one the instance's flag, and restarts
        /// the timer.
        /// </summary>
        public void ReadStream(System.IO.BinaryReader stream)
        {
            bAlt = stream.ReadBoolean();
            bYeast = stream.ReadBoolean();

            // C# evaluates arguments left to right, so X, Y, Z and then the radius are read in the
            // order Serialize wrote them.
            Bounds = new BoundingSphere(new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle()), stream.ReadSingle());

            worldMatrix = Matrix.CreateTranslation(new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle()));

            int Count = stream.ReadInt32();
            Bubbles.Clear();

            for (int i = 0; i < Count; i++)
            {
                HerpesBubble hb = new HerpesBubble();

                hb.Lives = stream.ReadInt32();
                hb.LocalPosition = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());
                hb.Offset = stream.ReadSingle();
                hb.bYeast = bYeast;
                hb.Scale = new Vector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle());

                Bubbles.Add(hb);
                Bubbles[Bubbles.Count - 1].rot = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rand.Next(360)), MathHelper.ToRadians(rand.Next(360)), MathHelper.ToRadians(rand.Next(360)));
            }


            timer.MillisecondsUntilExpire = 500;
            timer.MillisecondsUntilStart = 500;
            timer.Start();
        }

        /// <summary>
        /// Only AntiBac ammo counts. The first bubble whose LocalPosition is within 2 of vector3
        /// removes the particle at index and takes 10 damage, so each call hits at most one bubble.
        /// </summary>
        public void Collide(IxvaZa.Particles.ParticleSystem position, int index, Vector3 vector3, AmmoType type)
        {
            if (type != AmmoType.AntiBac)
            {
                return;
            }
            foreach (HerpesBubble hb in Bubbles)
            {
                if ((hb.LocalPosition - vector3).Length() < 2f)
                {
                    position.Remove(index);
                    hb.Pop(10);
                    return;
                }
            }
        }

        /// <summary>
        /// A box from the anchor grown to include each bubble's center; bubble sizes are not
        /// included.
        /// </summary>
        public KiloWatt.Base.Physics.AABB GetAABB()
        {
            KiloWatt.Base.Physics.AABB ret = new KiloWatt.Base.Physics.AABB(worldMatrix.Translation, worldMatrix.Translation);

            foreach (HerpesBubble hb in Bubbles)
            {
                ret.Include(worldMatrix.Translation + hb.LocalPosition);
            }

            return ret;
        }
    }
}
