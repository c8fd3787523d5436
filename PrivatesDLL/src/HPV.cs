/*
 * Drives a boss enemy through a timed state machine. It sits until the camera's Follow2 is this
 * entity, then rises and grows along a liftoff spline, then alternates between moving along a
 * network of splines and firing. Update dispatches on HPVState every frame, while DrawLast draws
 * the beam from FireTo and TargetCell, state that the firing methods and HitTest also read and
 * write. Firing picks between a targeted attack that cancerizes floor cells and a sweeping beam
 * that raycasts against ground. Shot takes health only from anti-viral ammo; the health fraction
 * shrinks the model and shortens the move and fire timers, and death spawns a head and runs the
 * ending script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KiloWatt.Base.Physics;
using Microsoft.Xna.Framework;
using IxvaZa.Graphics;
using IxvaZa.Maths;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Privates
{
    /// <summary>
    /// Boss entity with its own state machine; CanBeAIDirected returns false and all of its
    /// behaviour below is driven from Update.
    /// </summary>
    public class HPV:BaseBaddieEntity
    {
        /// <summary>
        /// Current phase; it starts at Sitting, and Update calls exactly one Do method for it each
        /// frame.
        /// </summary>
        public HPVState HPVState = HPVState.Sitting;

        /// <summary>
        /// Scale range: MovingAndGrowing lerps from MinScale to MaxScale by GrowTimer, and later
        /// states lerp by sizeDelta, so the model stays at MaxScale at full health and shrinks
        /// toward MinScale as it takes damage.
        /// </summary>
        public static Vector3 MinScale = new Vector3(1, 1, 1);
        public static Vector3 MaxScale = new Vector3(3, 3, 3);

        /// <summary>
        /// Static, so one flame cue is shared by every instance; it is created on the first firing
        /// frame, then paused and resumed rather than recreated, and stopped on death.
        /// </summary>
        public static Cue fireCue = null;
        public IxvaZa.Utility.Timer ShootDelay = new IxvaZa.Utility.Timer(); 
        /// <summary>
        /// ShootTimer measures each firing turn, and its Delta drives the sweep angle and the
        /// impact particles; SitTimer, GrowTimer and MoveTimer time the other phases, and their
        /// Delta values are used as spline parameters.
        /// </summary>
        public IxvaZa.Utility.Timer ShootTimer = new IxvaZa.Utility.Timer();
        public IxvaZa.Utility.Timer SitTimer = new IxvaZa.Utility.Timer();
        public IxvaZa.Utility.Timer GrowTimer = new IxvaZa.Utility.Timer();
        public IxvaZa.Utility.Timer MoveTimer = new IxvaZa.Utility.Timer();
        public Vector3 BeamTarget = Vector3.Zero;

        public float ShootDelayMax = 80;

        /// <summary>
        /// Replaced from tweakables in the constructor; Shot divides Life by it to get sizeDelta.
        /// </summary>
        private int StartLife = 5000;
        public int Life;
        public Facing Facing = Facing.Right;

        /// <summary>
        /// Floor cell chosen by the targeted attack; it is set back to null whenever a firing turn
        /// ends.
        /// </summary>
        private Cell TargetCell;
        public bool bFireAlt;
        public bool NoIdle;
        public bool SuperDead;
        public bool bReverseSweep;
        /// <summary>
        /// Spline followed during Moving; null means GetSplineHere picks a new one on the next
        /// Moving frame.
        /// </summary>
        private PositionalSpline Current;
        /// <summary>
        /// Beam end point: set from ground hits during the sweep, or from TargetCell in DrawLast
        /// during the targeted attack. HitTest reads it, and DoMovingNew zeroes it so DrawLast
        /// draws no leftover beam.
        /// </summary>
        private Vector3 FireTo;

        public Vector2 MinPos = new Vector2(1100, -312);
        public Vector2 MaxPos = new Vector2(1166, -312);

        public Vector2 TargetPosition = Vector2.Zero;
        public string TalkAnim = "Talking_C";

        /// <summary>
        /// Starts at full tweakable health, arms ShootDelay for 5000 ms and turns gravity off, so
        /// only splines position the boss.
        /// </summary>
        public HPV(IxvaZa.Graphics.AnimatedInstance Instance):base(Instance)
        {
            StartLife = PrivatesHelper.Tweakables.HPVHealth;
            this.Life = StartLife;
            ShootDelay.MillisecondsUntilExpire = 5000;
            ShootDelay.Start();
            this.DoGravity = false;
        }

        //draw
        public override void Draw(GameTime gameTime)
        {
            // Copies the 2D entity position and the separate Depth into the model each frame;
            // Depth is what MovingAndGrowing lerps from 0 to -4.
            Instance.Position.X = Position.X;
            Instance.Position.Y = Position.Y;
            Instance.Position.Z = Depth;

            Instance.FacingAngle = FacingAngle;

            // Ends the damage tint that Shot starts with a 50 ms ColourAddClear timer.
            if (ColourAddClear.Expired)
                Instance.ColourAdd = Vector4.Zero;

            Instance.Draw(gameTime);

            if (!IxvaZa.Map.Manager.Instance.DrawMap)
                return;

            if (ShootTimer.Running)
            {
                // Barrel point and direction come from CalculateTransform(22); the three particles
                // below sit 0, 0.1 and 0.2 units along its up vector, dropped by 0.3 and flattened
                // to Z 0.
                Matrix trans = CalculateTransform(22);
                Vector3 BarrelPos = trans.Translation;
                Vector3 BarrelUp = CalculateTransform(22).Up;

                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiViral_Fire].AddParticle(new Vector3(BarrelPos.X + BarrelUp.X * 0.1f, BarrelPos.Y + BarrelUp.Y * 0.1f - 0.3f, 0), BarrelUp);


                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiViral_Fire].AddParticle(new Vector3(BarrelPos.X + BarrelUp.X * 0.2f, BarrelPos.Y + BarrelUp.Y * 0.2f - 0.3f, 0), BarrelUp);
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiViral_Fire].AddParticle(new Vector3(BarrelPos.X, BarrelPos.Y - 0.3f, 0), BarrelUp);
            }
        }

        /// <summary>
        /// Draws the beam only while ShootTimer runs. In targeted mode this method also writes
        /// FireTo, so HitTest in DoFiring measures distance from the point last written here.
        /// </summary>
        public override void DrawLast(Microsoft.Xna.Framework.GameTime time, int index)
        {
            if (!ShootTimer.Running)

                return;

            //draw beam!
            Matrix trans = CalculateTransform(22);
            Vector3 BarrelPos = trans.Translation;
            Vector3 BarrelUp = CalculateTransform(22).Up;

            // Moves the beam start 0.4 along the barrel direction and 0.4 up, so the strip starts
            // beyond the barrel point.
            BarrelPos += BarrelUp * 0.4f;
            BarrelPos.Y += 0.4f;

            if (bFireAlt && this.TargetCell != null)
            {
                // Impact particles stop for the last tenth of the shot; FireTo is the cell centre
                // raised by 1 unit, with each particle jittered 0 to 0.99 units in X.
                if (ShootTimer.Delta < 0.9f)
                {
                    FireTo = this.TargetCell.Centre;

                    FireTo.Y += 1f;

                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiViral_Hit].AddParticle(FireTo + new Vector3(((float)rand.Next(100)) / 100f,0,0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiViral_Hit].AddParticle(FireTo + new Vector3(((float)rand.Next(100)) / 100f,0,0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiViral_Hit].AddParticle(FireTo + new Vector3(((float)rand.Next(100)) / 100f,0,0), Vector3.Zero);
                }
                // The beam itself aims at the cell centre without the 1-unit raise.
                GenerateTriStrip(BarrelPos, this.TargetCell.Centre);
            }
            else if (FireTo != Vector3.Zero)
            {
                if (ShootTimer.Delta < 0.9f)
                {
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiViral_Hit].AddParticle(FireTo + new Vector3(((float)rand.Next(100)) / 100f, 0, 0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiViral_Hit].AddParticle(FireTo + new Vector3(((float)rand.Next(100)) / 100f, 0, 0), Vector3.Zero);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.AntiViral_Hit].AddParticle(FireTo + new Vector3(((float)rand.Next(100)) / 100f, 0, 0), Vector3.Zero);
                }
                // The beam ends 3 units below the hit point.
                GenerateTriStrip(BarrelPos, FireTo + new Vector3(0, -3, 0));
            }
            base.DrawLast(time, index);
        }

        /// <summary>
        /// Texture U offset for the beam. Update lowers it over time and adds 10 once it goes
        /// negative, which leaves the look unchanged because U wraps.
        /// </summary>
        float scrollDelta = 0;

        /// <summary>
        /// Builds a widening textured strip from From to To: one vertex pair at From plus five
        /// more, each step moving a fifth of the distance. For a 50-unit beam dist is 5, the
        /// centres land 10, 20, 30, 40 and 50 units out, and the widths are 2 at the start and then
        /// 2, 3.1, 4.2, 5.3 and 6.4.
        /// </summary>
        private void GenerateTriStrip(Vector3 From, Vector3 To)
        {
            Vector3 Dir = To - From;
            Dir.Z = 0;
            Dir.Normalize();
            // Left is Dir rotated 90 degrees about Z, the in-plane perpendicular used to offset
            // each vertex pair by half the width.
            Vector3 Left = Vector3.Transform(Dir, Matrix.CreateRotationZ(MathHelper.ToRadians(90)));

            GraphicsDevice device = IxvaZa.Assets.Manager.Instance.GraphicsDevice;
            // U wraps so the scrolling texX offset repeats along the beam; V is clamped across the
            // width and set back to Wrap before End.
            device.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            device.SamplerStates[0].AddressV = TextureAddressMode.Clamp;

            float width = 2;

            float thickness = width;

            float defaultthickness = thickness;

            // Starting U at scrollDelta makes the plasma texture appear to flow along the beam.
            float texX = scrollDelta;

            Vector3 Centre = From;
            Vector3 NormFacing = new Vector3(0, 0, -1);
            Vector3 LeftPos = Centre - (Left * (thickness / 2));
            Vector3 RightPos = Centre + (Left * (thickness / 2));

            IxvaZa.Graphics.Manager.Instance.Batch3d.Begin(PrimitiveType.TriangleStrip, IxvaZa.Assets.Manager.Instance.GetTexture("Billboards/Plasma"), null, null, 1.0f, false);

            IxvaZa.Graphics.Manager.Instance.Batch3d.AddVertex(LeftPos, Color.White, NormFacing, new Vector2(texX, 0));
            IxvaZa.Graphics.Manager.Instance.Batch3d.AddVertex(RightPos, Color.White, NormFacing, new Vector2(texX, 1));

            IxvaZa.Graphics.Manager.Instance.Batch3d.Alpha = 1;

            float dist;
            int num;

            // One tenth of the beam length; each pair in the loop below advances two of these.
            dist = Math.Abs((From - To).Length() / 10);

            // Scatters 21 spark particles at random fractions (0 to 0.999) along the straight line
            // from From to To.
            for (int count = 0; count < 21; count++)
            {
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes._2DSpark].AddParticle(Vector3.Lerp(From, To, (((float)rand.Next(1000)) / 1000)), Vector3.Zero);
            }


            for (num = 0; num < 5; num++)
            {
                // (num * dist) / length is num / 10, so the widths do not depend on beam length.
                // Width is computed before Centre advances, so the widest pair sits at the far
                // end.
                thickness = (MathHelper.Lerp(defaultthickness, 13, ((num * dist) / (From - To).Length())));

                Centre += (Dir * (dist * 2));
                LeftPos = Centre - (Left * (thickness / 2));
                RightPos = Centre + (Left * (thickness / 2));
                // U advances 0.2 per pair, so the texture spans exactly 1.0 from the first pair to
                // the last.
                texX +=0.2f;

                IxvaZa.Graphics.Manager.Instance.Batch3d.AddVertex(LeftPos, Color.White, NormFacing, new Vector2(texX, 0));
                IxvaZa.Graphics.Manager.Instance.Batch3d.AddVertex(RightPos, Color.White, NormFacing, new Vector2(texX, 1));
            }

            device.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
            IxvaZa.Graphics.Manager.Instance.Batch3d.End();
        }

        /// <summary>
        /// Sets a facing-angle target of -30 when the model faces left and 60 otherwise. It reads
        /// Instance.Facing, which DoMovingNew updates from the direction of travel, and Update
        /// calls it before base.Update.
        /// </summary>
        public virtual void SetPreferredFacingAngle()
        {
            if (this.Instance.Facing == Facing.Left)
            {
                this.TargetFacingAngle = -30;
            }
            else
            {
                this.TargetFacingAngle = 60;
            }
        }

        public override bool CanBeAIDirected()
        {
            return false;
        }

        public override void Update(GameTime time)
        {
            // On a 16 ms frame the offset falls by about 0.107. The +10 is applied before the
            // subtraction, so the value can sit just below zero until the next frame.
            if (scrollDelta < 0)
                scrollDelta += 10;

            scrollDelta -= time.ElapsedGameTime.Milliseconds / 150f;

            // Outside Sitting and MovingAndGrowing, scale follows health: sizeDelta 0.5 gives a
            // scale of (2,2,2).
            if (this.HPVState != HPVState.MovingAndGrowing && this.HPVState != Privates.HPVState.Sitting)
                this.Instance.Scale = Vector3.Lerp(MinScale, MaxScale, sizeDelta);

            switch (this.HPVState)
            {
                case HPVState.Sitting:
                    DoSitting(time);
                    break;
                case HPVState.MovingAndGrowing:
                    // Switches the level's water on every frame of the liftoff.
                    SetUpLevels.water.Active = true;
                    DoMovingGrowing(time);
                    break;
                case HPVState.Moving:
                    // About one frame in 300 plays the ambient sound while moving.
                    if (rand.Next(300) == 0)
                    {
                        IxvaZa.Audio.AudioManager.Instance.PlaySound("hpv_ambient");
                    }
                    DoMovingNew(time);
                    break;
                case HPVState.Firing:
                    // bFireAlt flips each time Moving ends, so the targeted attack runs on
                    // alternate firing turns. It stops once it has ended by timeout twice
                    // (cancerCount), or once a search has found no usable bottom-row cell
                    // (bDoCancer); after that every turn is a sweep.
                    if (bFireAlt && bDoCancer && cancerCount < 2)
                        DoFiring(time);
                    else
                        DoFiringSweep(time);
                    break;
            }
            this.SetPreferredFacingAngle();
            base.Update(time);
        }

        /// <summary>
        /// Remaining health as a fraction of StartLife, set by Shot; 1 at full health. It scales
        /// the model and the move and fire durations.
        /// </summary>
        float sizeDelta = 1;

        /// <summary>
        /// The box spans 1.6 times the X scale either side of Position and 6 times the Y scale
        /// above it, with Z fixed from -4 to 4. At MaxScale that is 9.6 wide and 18 tall, so the
        /// box shrinks with the model.
        /// </summary>
        public override void MakeBoundingBox()
        {
            this.Bounds = new AABB(new Vector3((Vector2)Position, 0), new Vector3((Vector2)Position, 0));
            this.Bounds.Include(new Vector3(Position - new Vector2(1.6f * this.Instance.Scale.X, 0f), 0));
            this.Bounds.Include(new Vector3(Position + new Vector2(1.6f * this.Instance.Scale.X, 0f), 0));
            this.Bounds.Include(new Vector3(Position + new Vector2(0f, 6f * this.Instance.Scale.Y), 0));
            this.Bounds.Lo.Z = -4;
            this.Bounds.Hi.Z = 4;
        }

        /// <summary>
        /// Sweeps the beam between a forward-down direction and nearly straight down over
        /// ShootTimer. Each frame it casts a 60-unit ray from the barrel against every ExtraGround
        /// segment to set FireTo, then damages soldiers near it. On expiry the boss returns to
        /// Moving and DangerCount drops, matching the increase made when the turn began.
        /// </summary>
        private void DoFiringSweep(GameTime time)
        {
            // Aims forward and down, mirrored in X when facing right.
            Vector3 straight = new Vector3(-1, -0.4f, 0);
            if (this.Facing == Facing.Right)
                straight.X = -straight.X;

            if (!ShootTimer.Running && !ShootTimer.Expired)
            {
                ShootTimer.Start();
            }

            straight.Normalize();
            // down keeps a tenth of straight's X, so even the steepest angle still leans slightly
            // forward.
            Vector3 down = new Vector3(straight.X / 10, -1, 0);
            down.Normalize();

            // A normal sweep moves from straight to 90% of the way to down. The reversed blend is
            // 1 - 0.9 * Delta, so it moves from down to a point 10% of the way toward down.
            if (bReverseSweep)
                SweepDir = Vector3.Lerp(straight, down, 1 - (ShootTimer.Delta * 0.9f));
            else
                SweepDir = Vector3.Lerp(straight, down, (ShootTimer.Delta * 0.9f));

            SweepDir.Normalize();

            if (ShootTimer.Expired)
            {
                ShootTimer.Reset();
                this.ShootDelay.Reset();
                this.TargetCell = null;
                this.MoveTimer.Start();
                HPVState = HPVState.Moving;
                Privates.Captain.Get().DangerCount--;

                if (fireCue != null)
                {
                    fireCue.Pause();
                }

            }
            else if (ShootTimer.Running)
            {
                if (fireCue == null)
                {
                    fireCue = IxvaZa.Audio.AudioManager.Instance.PlayTimedCue("flame1");
                }
                else
                {
                    fireCue.Resume();
                }
                
                Matrix trans = CalculateTransform(22);
                Vector3 BarrelPos = trans.Translation;

                Vector3 Target = BarrelPos + (SweepDir * 60);

                Target.Z = 0;

                // Every hit overwrites FireTo, so the last ground in list order that the ray
                // touches wins, which is not necessarily the nearest.
                foreach (IxvaZa.Collision.IExtraGround extraGround in IxvaZa.Map.Manager.Instance.ExtraGround)
                {
                    foreach (IxvaZa.Collision.Ground ground in extraGround.GroundList)
                    {
                        Vector3 Hit = Vector3.Zero;

                        bool hitSomething = ground.TestCollide(BarrelPos, Target, ref Hit);

                        if (hitSomething)
                        {
                            FireTo = Hit;
                        }
                    }
                }

                // The Captain and every private in the Captain's list are tested against FireTo
                // each frame.
                BaseSoldier Captain = Privates.Captain.Get();
                HitTest(Captain);

                for (int i = 0; i < Privates.Captain.Get().Privates.Count; i++)
                {
                    this.HitTest(Privates.Captain.Get().Privates[i]);
                }

                this.Instance.PlayAnim("FireFloat", 0.1f);

                // Adds an orange light at Z 20, pointing along SweepDir, for this frame only.
                IxvaZa.Map.Manager.Instance.LightsForFrame.Add(new IxvaZa.Map.FrameLight(new Vector3(BarrelPos.X, BarrelPos.Y, 20), SweepDir, new Vector3(1, 0.68f, 0.1f), 0, 40));
            }

        }

        /// <summary>
        /// Takes 1 health per call from a soldier anchored to ground whose model is under 5 units
        /// from FireTo, when soldier.Hit accepts the hit. Callers run it every firing frame, so the
        /// damage adds up per frame.
        /// </summary>
        private void HitTest(BaseSoldier soldier)
        {
            if (!soldier.GroundAnchor.Anchored)
                return;

            Vector3 FiringPos = FireTo;

            if ((soldier.Instance.Position - FiringPos).Length() < 5)
            {
                if (soldier.Hit(false))
                    soldier.Health -= 1;
            }
        }

        /// <summary>
        /// Set to false for good when a target search finds no usable bottom-row cell.
        /// </summary>
        bool bDoCancer = true;

        /// <summary>
        /// Movement network that Create gathers from splines whose names contain HPV_network_.
        /// </summary>
        public List<PositionalSpline> SplineList = new List<PositionalSpline>();

        List<PositionalSpline> SplineChoices = new List<PositionalSpline>();

        Vector2 LastPos = Vector2.Zero;

        List<int> TargetChoices = new List<int>();

        Vector3 SweepDir = Vector3.Zero;

        /// <summary>
        /// Counts targeted attacks that ended by ShootTimer expiry; Update stops choosing DoFiring
        /// once it reaches 2.
        /// </summary>
        int cancerCount = 0;

        /// <summary>
        /// Targeted attack. On the first frame of a turn it picks a floor cell; then each frame it
        /// cancerizes that cell, spawns virus cloud and damages soldiers near FireTo. The turn
        /// returns to Moving on timer expiry, a destroyed cell, 100 failed attempts, or when the
        /// captain dies or has no privates left.
        /// </summary>
        private void DoFiring(GameTime time)
        {
            // Expiry is the only exit that adds to cancerCount.
            if (ShootTimer.Expired)
            {
                ShootTimer.Reset();
                this.ShootDelay.Reset();
                this.TargetCell = null;
                this.MoveTimer.Start();
                this.cancerCount++;
                HPVState = HPVState.Moving;
                Captain.Get().DangerCount--;

                if (fireCue != null)
                {
                    fireCue.Pause();
                }
                return;
            }

            if (!ShootTimer.Running)
            {
                bool needNewTarget = false;
                // TargetCell is cleared just before the check, so a new target is always searched
                // for.
                TargetCell = null;
                // The duration scales with health but never drops below 80%: sizeDelta 0.5 gives
                // 4000 ms.
                ShootTimer.MillisecondsUntilExpire = 5000 * (sizeDelta < 0.8f ? 0.8f : sizeDelta);

                if (TargetCell == null)
                    needNewTarget = true;
                else
                {
                    if (TargetCell.Destroyed || TargetCell.Cancerous)
                        needNewTarget = true;
                }

                int attempts = 0;

                if (needNewTarget && CellFloor.leftCount > 0)
                {
                    bool targetAccepted = false;
                    do
                    {
                        bool good = false;
                        int P = rand.Next(13);
                        int R = 0;

                        TargetChoices.Clear();
                        // Candidates are the row-0 cells of each column that are neither destroyed
                        // nor cancerous.
                        for (int p = 0; p <= SetUpLevels.floor.CellArray.GetUpperBound(0); p++)
                        {
                            if (!SetUpLevels.floor.CellArray[p, 0].Destroyed && !SetUpLevels.floor.CellArray[p, 0].Cancerous)
                                TargetChoices.Add(p);
                        }

                        if (TargetChoices.Count > 0)
                        {
                            P = TargetChoices[rand.Next(TargetChoices.Count)];
                            good = true;
                        }
                        else
                        {
                            // With no candidate left, later turns stop using this attack.
                            bDoCancer = false;
                        }

                        // Only when there is no candidate does it scan rows 0 to 5 of the random
                        // column P (0 to 12) for a usable cell.
                        if (!good)
                        {
                            while (R < 6 && (SetUpLevels.floor.CellArray[P, R].Cancerous || SetUpLevels.floor.CellArray[P, R].Destroyed))
                            {
                                R++;
                            }
                        }

                        if (R < 6)
                        {
                            TargetCell = SetUpLevels.floor.CellArray[P, R];
                            attempts++;

                            Vector3 targetDiff = TargetCell.Centre - this.Instance.Position;

                            // A target is accepted only if it lies more than 20 units away in X,
                            // in the direction the boss faces.
                            if (targetDiff.X > 20 && this.Facing == Facing.Right)
                            {
                                targetAccepted = true;
                            }
                            else if (targetDiff.X < -20 && this.Facing == Facing.Left)
                            {
                                targetAccepted = true;
                            }
                            else
                                targetAccepted = false;
                        }
                        else
                        {
                            // No usable row: it falls back to row 0, which keeps the loop going.
                            TargetCell = SetUpLevels.floor.CellArray[P, 0];
                        }

                        // attempts rises twice when a cell was found and once otherwise, so the
                        // 100 cap allows between 50 and 100 tries.
                        attempts++;

                    } while (attempts < 100 && (TargetCell.Destroyed || TargetCell.Cancerous ||  (!targetAccepted)));
                }
                
                // Giving up skips the shot and returns to Moving without changing cancerCount.
                if (attempts >= 100)
                {
                    this.MoveTimer.Start();
                    HPVState = HPVState.Moving;
                    Privates.Captain.Get().DangerCount--;
                }
                else
                    ShootTimer.Start();
            }

            if (ShootTimer.Running)
            {
                if (fireCue == null)
                {
                    fireCue = IxvaZa.Audio.AudioManager.Instance.PlayTimedCue("flame1");
                }
                else
                {
                    fireCue.Resume();
                }

                Matrix trans = CalculateTransform(22);
                Vector3 BarrelPos = trans.Translation;

                IxvaZa.Map.Manager.Instance.LightsForFrame.Add(new IxvaZa.Map.FrameLight(new Vector3(BarrelPos.X, BarrelPos.Y, 20), SweepDir, new Vector3(1, 0.68f, 0.1f), 0, 40));

                BaseSoldier Captain = Privates.Captain.Get();
                bool CaptainDied = false;
                HitTest(Captain);

                // An empty private list also sets CaptainDied, which ends the turn early.
                if (Captain.Health <= 0)
                    CaptainDied = true;

                for (int i = 0; i < Privates.Captain.Get().Privates.Count; i++)
                {
                    this.HitTest(Privates.Captain.Get().Privates[i]);
                }

                if(Privates.Captain.Get().Privates.Count == 0)
                    CaptainDied = true;

                this.Instance.PlayAnim("FireFloat", 0.1f);

                for(int i = 0;i < 10;i++)
                {
                    // Ten virus-cloud particles near the cell centre, placed at Z 2.
                    Vector3 AddPos = AddRandom(TargetCell.Centre, 7);
                    AddPos.Z = 2;
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.VirusCloud].AddParticle(AddPos, Vector3.Zero);
                }

                // Resetting the timer here stops firing and returns the boss to Moving.
                if (CaptainDied)
                {
                    this.ShootTimer.Reset();
                    fireCue.Pause();
                    this.ShootDelay.Reset();
                    this.TargetCell = null;
                    this.MoveTimer.Start();
                    HPVState = HPVState.Moving;
                    Privates.Captain.Get().DangerCount--;
                    return;
                }

                // Cancerize runs every frame until the cell reports Destroyed. That exit restarts
                // ShootDelay instead of resetting it and does not add to cancerCount.
                TargetCell.Cancerize();
                if (TargetCell.Destroyed)
                {
                    ShootTimer.Reset();
                    this.ShootDelay.Start();
                    this.TargetCell = null;
                    this.MoveTimer.Start();
                    HPVState = HPVState.Moving;
                    Privates.Captain.Get().DangerCount--;

                    if (fireCue != null)
                    {
                        fireCue.Pause();
                    }
                }
            }
        }

        /// <summary>
        /// Follows one spline from the network by MoveTimer.Delta and sets Facing from the
        /// direction of X travel. When MoveTimer expires it prepares a firing turn: random sweep
        /// direction, DangerCount raised, bFireAlt toggled, and ShootTimer reset to 2000 ms scaled
        /// by health (floor 60%). Current is cleared so the next Moving phase picks a spline from
        /// the new position.
        /// </summary>
        private void DoMovingNew(GameTime time)
        {
            this.Instance.PlayAnim("IdleFloat");
            FireTo = Vector3.Zero;

            if (Current == null)
                Current = GetSplineHere();

            PositionalSpline currentUsing = Current;

            // The position is computed before the expiry check, so the final frame still moves the
            // boss along the spline.
            Vector3 Interp = currentUsing.InterpolateFast(this.MoveTimer.Delta);


            if (MoveTimer.Expired)
            {
                bReverseSweep = rand.Next(2) == 0;

                Vector3 straight = new Vector3(-1, -0.4f, 0);
                if (this.Facing == Facing.Right)
                    straight.X = -straight.X;

                Vector3 down = new Vector3(straight.X / 10, -1, 0);
                down.Normalize();


                straight.Normalize();

                SweepDir = straight;

                if (bReverseSweep)
                    SweepDir = down;

                Privates.Captain.Get().DangerCount++;
                HPVState = HPVState.Firing;
                bFireAlt = !bFireAlt;

                ShootTimer.Reset();
                ShootTimer.MillisecondsUntilExpire = 2000 * (sizeDelta < 0.6f ? 0.6f : sizeDelta);
                this.Current = null;
            }

            // Facing stays as it was when X doesn't change.
            this.LastPos = (Vector2)this.Position;

            this.Position = new ZcVector2(Interp.X, Interp.Y);

            if (this.Position.X < this.LastPos.X)
                this.Facing = Facing.Left;
            else if (this.Position.X > this.LastPos.X)
                this.Facing = Facing.Right;
            
            this.Instance.Facing = this.Facing;
        }

        /// <summary>
        /// Rounds the position to whole units (halves round up) and returns a random spline whose
        /// first point is within 1 unit of it; (1100.6, -312.3) rounds to (1101, -312). With no
        /// match the list is empty and indexing it throws, so the boss must stop near some spline's
        /// start.
        /// </summary>
        private PositionalSpline GetSplineHere()
        {
            this.SplineChoices.Clear();

            Vector3 ZeroedPos = new Vector3(this.Position.X, this.Position.Y, 0);
            if (ZeroedPos.X - (float)Math.Floor(ZeroedPos.X) >= 0.5f)
                ZeroedPos.X = (float)Math.Floor(ZeroedPos.X)+1;
            else
                ZeroedPos.X = (float)Math.Floor(ZeroedPos.X);
            if(ZeroedPos.Y - (float)Math.Floor(ZeroedPos.Y) >= 0.5f)
                ZeroedPos.Y = (float)Math.Floor(ZeroedPos.Y)+1;
            else
                ZeroedPos.Y = (float)Math.Floor(ZeroedPos.Y);

            foreach (PositionalSpline spline in SplineList)
            {
                if ((ZeroedPos - spline.GetPoint(0)).Length() < 1)
                {
                    SplineChoices.Add(spline);
                }
            }

            return SplineChoices[rand.Next(SplineChoices.Count)];
        }

        /// <summary>
        /// GrowTimer.Delta drives the liftoff spline position, the scale from MinScale to MaxScale
        /// and Depth from 0 to -4 together. On expiry Life drops to 85% of StartLife with two
        /// privates or 70% with one, other counts keep Life, and a 6000 ms move begins.
        /// </summary>
        private void DoMovingGrowing(GameTime time)
        {
            PositionalSpline spline = IxvaZa.Map.Manager.Instance.Splines["spline_hpv_liftoff"];

            Vector3 Interp = spline.InterpolateFast(this.GrowTimer.Delta);

            this.Instance.Scale = Vector3.Lerp(MinScale, MaxScale, this.GrowTimer.Delta);

            this.Position = new ZcVector2(Interp.X, Interp.Y);

            this.Depth = MathHelper.Lerp(0, -4, this.GrowTimer.Delta);

            if (GrowTimer.Expired)
            {
                switch (PrivatesHelper.Privates.Count)
                {
                    case 2:
                        Life = (int)(StartLife * 0.85f);
                        break;

                    case 1:
                        Life = (int)(StartLife * 0.7f);
                        break;
                }
                HPVState = HPVState.Moving;
                MoveTimer.MillisecondsUntilExpire = 6000;
                this.MoveTimer.Start();
                
            }
        }

        /// <summary>
        /// Waits until the camera's Follow2 is this boss, then runs a 7000 ms sit; the Running and
        /// Expired checks start the timer only once. When it expires the boss becomes shootable and
        /// lifts off over 8000 ms.
        /// </summary>
        private void DoSitting(GameTime time)
        {
            this.Instance.PlayAnim("IdleSat");
            if (IxvaZa.Graphics.Camera.Instance.Follow2 == this && !SitTimer.Running && !SitTimer.Expired)
            {
                SitTimer.MillisecondsUntilExpire = 7000;
                SitTimer.Start();
            }

            if (SitTimer.Expired)
            {
                this.IsShootable = true;
                HPVState = HPVState.MovingAndGrowing;
                GrowTimer.MillisecondsUntilExpire = 8000;
                GrowTimer.Start();
                this.Instance.PlayAnimUnlooped("SatToFloat", "IdleFloat");
                IxvaZa.Audio.AudioManager.Instance.PlaySound("hpv_ambient");
            }
        }

        Random rand = new Random();

        /// <summary>
        /// Any hit sparks the action music, but only AntiViral ammo takes health, 10 per hit; it
        /// returns true either way. The health fraction becomes sizeDelta and sets the next
        /// MoveTimer length: Life 2500 of 5000 gives 0.5 and 4000 ms, with a floor of 40% (3200
        /// ms).
        /// </summary>
        public override bool Shot(Vector3 poshit, AmmoType Type)
        {
            AIDirector.Instance.SparkActionMusic();

            if (Type != AmmoType.AntiViral)
                return true;
            this.Life -= 10;
            float val = (float)Life / (float)StartLife * 10;
            sizeDelta = val / 10;
            MoveTimer.MillisecondsUntilExpire = 8000 * (sizeDelta < 0.4f ? 0.4f : sizeDelta);
            Vector2 scorePos = Vector2.Zero;
            // Random score-popup offset from -0.5 to 0.49 on each axis.
            scorePos.X = ((float)rand.Next(100)) / 100;
            scorePos.X = scorePos.X - 0.5f;
            scorePos.Y = ((float)rand.Next(100)) / 100;
            scorePos.Y = scorePos.Y - 0.5f;

            if (rand.Next(10) == 0)
            {
                IxvaZa.Audio.AudioManager.Instance.PlaySound("hpv_takeDamage");
            }

            // Tints the model for 50 ms; Draw clears the tint when ColourAddClear expires.
            this.Instance.ColourAdd = new Vector4(1, 0.6f, 0.5f, 1);
            this.ColourAddClear.MillisecondsUntilExpire = 50;
            this.ColourAddClear.Start();
            // Death once Life falls below zero: awards 50000, releases the camera, stops the
            // shared cue, spawns an HPVHead at the model position and runs the ending script, then
            // removes this entity.
            if (this.Life < 0)
            {
                Privates.InGameScore.Instance.AddScore(50000);
                Privates.InGameScore.Instance.ScoreFloatyList.Add(new InGameScore.ScoreFloaty(50000, poshit + new Vector3(scorePos, this.Depth), Color.Red)); 
                IxvaZa.Graphics.Camera.Instance.Follow2 = null;
                if (fireCue != null)
                {
                    fireCue.Stop(AudioStopOptions.Immediate);
                }
                Privates.HPVHead head = Privates.HPVHead.Create();
                head.Instance.Position = this.Instance.Position;

                IxvaZa.Map.Manager.Instance.AddObject(head);
                head.GenerateAttackPath();
                AGX.AGXManager.Instance.RunScript("Ending_trigger");
                IxvaZa.Map.Manager.Instance.Remove(this);
                this.Killed = true;
                
                IxvaZa.Audio.AudioManager.Instance.PlaySound("hpv_die_01");

                IxvaZa.Audio.AudioManager.Instance.PlaySound("hpv_explode");

                // 60 smoke particles in total, six per iteration.
                for (int i = 0; i < 10; i++)
                {
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.GasSmoke].AddParticle(AddRandom(new Vector3((Vector2)this.Position, 0), 0.2f), new Vector3(0));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.GasSmoke].AddParticle(AddRandom(new Vector3((Vector2)this.Position, 0), 0.2f), new Vector3(0));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.GasSmoke].AddParticle(AddRandom(new Vector3((Vector2)this.Position, 0), 0.2f), new Vector3(0));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.GasSmoke].AddParticle(AddRandom(new Vector3((Vector2)this.Position, 0), 0.2f), new Vector3(0));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.GasSmoke].AddParticle(AddRandom(new Vector3((Vector2)this.Position, 0), 0.2f), new Vector3(0));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.GasSmoke].AddParticle(AddRandom(new Vector3((Vector2)this.Position, 0), 0.2f), new Vector3(0));
                }

                this.IsShootable = false;
            }

            return true;
        }

        /// <summary>
        /// Builds the model and places it at the start of the liftoff spline, facing left. It then
        /// gathers the movement network and registers the boss in SetUpLevels.HPV. The boss starts
        /// unshootable, and DoSitting enables it.
        /// </summary>
        public static HPV Create()
        {
            IxvaZa.Graphics.AnimatedInstance instance = new IxvaZa.Graphics.AnimatedInstance();
            instance.Create("Characters/Witch");

            instance.Scale = MinScale;

            // Sets a 0.7 grey ambient light on each mesh part's effect.
            foreach (ModelMesh mesh in instance.Model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    (part.Effect as SkinnedModelBasicEffect).AmbientLightColor = new Vector3(0.7f, 0.7f, 0.7f);
                }
            }

            instance.PlayAnim("IdleSat");
            PositionalSpline spline = IxvaZa.Map.Manager.Instance.Splines["spline_hpv_liftoff"];

            Vector3 Interp = spline.InterpolateFast(0);

            instance.Position = Interp;

            instance.SharedInstance = false;
            instance.DrawMulti = true;
            instance.Facing = Facing.Left;
            
            HPV hpv = new HPV(instance);

            instance.name = "HPV";

            hpv.AmmoWeakType = (int)AmmoType.Normal;
            hpv.Facing = Facing.Left;
            hpv.CollisionEnabled = false;

            foreach (PositionalSpline spline2 in IxvaZa.Map.Manager.Instance.Splines.Values)
            {
                if (spline2.Name.Contains("HPV_network_"))
                {
                    hpv.SplineList.Add(spline2);
                }
            }

            hpv.IsShootable = false;
            SetUpLevels.HPV = hpv;
            // The entity position matches the model position set above from the spline start.
            hpv.Position = new ZcVector2(Interp.X, Interp.Y);

            return hpv;
        }
    }
}
