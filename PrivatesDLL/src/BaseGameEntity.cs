/*
 * Shared game-entity layer that moves an entity along a PositionalSpline attack path, runs a timed
 * teleport in/out effect, and saves and restores its state to a binary stream. GenerateAttackPath
 * sets the per-step speed from the path length and switches Attacking on. Each FollowPath call, or
 * FollowPathSlow when UseSlowPathSystem is set, then advances CurrentAttackDelta, places the
 * entity, and derives Velocity and GamePlaneAngle from the move; the attack ends at the end of a
 * non-looped path. TeleportIn and TeleportOut start TeleportTimer. While it runs, Update drives
 * UpdateTeleport, and on expiry it clears the tint. DrawLast draws the beam quad that
 * UpdateTeleport sized, and ReadStream must read fields in exactly the order Serialize writes
 * them.
 */
using IxvaZa.Entities;
using System;
using Microsoft.Xna.Framework;
using IxvaZa.Graphics;
using IxvaZa.Maths;
using IxvaZa.Map;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Assets;
using IxvaZa.Utility;
using IxvaZa.Debug;
using IxvaZa.Audio;

namespace Privates
{
    public class BaseGameEntity : BaseEntity
    {
        /// <summary>
        /// Spline followed while attacking. ReadStream may replace it with a map spline looked up
        /// by name, and reaching the end of a non-looped path clears it.
        /// </summary>
        public PositionalSpline AttackPath = new PositionalSpline();
        /// <summary>
        /// Base step along the path per call, before FollowPath's scaling. GenerateAttackPath
        /// recomputes it from AttackSpeedMod and the path length.
        /// </summary>
        public float AttackSpeedDelta = 0.34f;
        /// <summary>
        /// Scales AttackSpeedDelta in GenerateAttackPath, so raising it speeds up travel on every
        /// path length alike.
        /// </summary>
        protected float AttackSpeedMod = 0.2f;
        public bool IsShootable = true;
        public Timer ColourAddClear = new Timer();
        /// <summary>
        /// Position along AttackPath in the 0..1 range passed to the interpolation calls. A looped
        /// path wraps it back below 1, and a finished non-looped path leaves it at exactly 1.
        /// </summary>
        public float CurrentAttackDelta = 0;
        public bool IgnorePathDepth = false;
        protected Vector3 SplinePoint = new Vector3();
        public float GamePlaneAngle = 0;
        public float Radius = 1.0f;
        public float ScriptAngle = 0;
        public float PathSpeed = 1.6f;
        /// <summary>
        /// Offset distance applied from the direction of travel with X and Y swapped. A value of 0
        /// keeps the entity exactly on the spline.
        /// </summary>
        public float SplineDeviation = 0;
        public BaseSoldier Target = null;
        public int TrailIndex = 29;
        public int TrailIndexTotal = 0;
        public bool UseScriptAngle = false;
        public bool AllowCutsceneAttack = false;
        public bool UseSlowPathSystem = false;
        public BaddieSquad baddieSquad = new BaddieSquad();
        /// <summary>
        /// Override this to give each type of enemy a different name.
        /// </summary>
        public virtual string Name { get; set; }
        /// <summary>
        /// Times a teleport in or out. Its Delta drives every stage of UpdateTeleport, and Update
        /// handles its expiry.
        /// </summary>
        public Timer TeleportTimer = new Timer();
        /// <summary>
        /// Shared by AddRandom, the particle speeds in UpdateTeleport, and TestPrivateBoast.
        /// </summary>
        public Random rand = new Random();

        public bool Visible { get; set; }

       /// <summary>
        /// Used to make a teleport effect
        /// </summary>
        private float TeleportWidthDelta = 0;

        /// <summary>
        /// If true we scale down, and up the alpha were as i its false TeleportIn all ready called to about to scale up.
        /// </summary>
        public bool bTeleportingOut = false;

        /// <summary>
        /// Used to make a teleport effect
        /// </summary>
        private float TeleportMainWidth = 0;

        public BaseGameEntity(AnimatedInstance Instance) : base(Instance)
        {
        }

        /// <summary>
        /// override this to modify what happens when you shoot this entity.
        /// </summary>
        /// <param name="pos">position where it was shot</param>
        /// <param name="Type">Type of shot that was fired</param>
        /// <returns></returns>
        public virtual bool Shot(Vector3 pos, AmmoType Type)
        {
            return false;
        }

        /// <summary>
        /// Subclasses return false to opt out; VelvetRopes does this.
        /// </summary>
        public virtual bool CanBeAIDirected() { return true; }



        public virtual void PickTarget()
        {

        }

        public BaseBaddieEntity.RayHit CastRayAhead(float MaxDist, bool EntitiesOnly)
        {
            BaseBaddieEntity.RayHit rh = new BaseBaddieEntity.RayHit();
            foreach (BaseEntity entity in IxvaZa.Map.Manager.Instance.ObjectList)
            {
            }
            return rh;
        }

        /// <summary>
        /// Call after AttackPath has points. For a TrueLength of 10 and the default AttackSpeedMod
        /// of 0.2, AttackSpeedDelta becomes 1/10*0.2 = 0.02, so longer paths get a smaller step and
        /// travel time stays tied to AttackSpeedMod rather than length.
        /// </summary>
        public virtual void GenerateAttackPath()
        {
            float Length = AttackPath.TrueLength;

            // A zero-length path switches Attacking off and leaves AttackSpeedDelta alone instead
            // of dividing by zero.
            if (Length == 0)
            {
                Attacking = false;
                return;
            }

            AttackSpeedDelta = 1.0f / Length * AttackSpeedMod;
            Attacking = true;
        }

        /// <summary>
        /// Jitters Position by up to Max on each axis. rand.Next(200)/100 gives 0..1.99, and
        /// subtracting 1 gives -1..0.99, so with Max 1 each axis shifts between -1 and 0.99.
        /// Vector3 is a struct, so the caller's vector is unchanged and only the return value
        /// carries the offset.
        /// </summary>
        public Vector3 AddRandom(Vector3 Position, float Max)
        {
            Vector3 Random = new Vector3(rand.Next(200) / (float)100, rand.Next(200) / (float)100, rand.Next(200) / (float)100);
            Random.X -= 1;
            Random.Y -= 1;
            Random.Z -= 1;

            Random *= Max;

            Position += Random;



            return Position;
        }

        /// <summary>
        /// Dividing the step by LengthOfSegment at the current delta makes long segments advance
        /// the parameter more slowly. A segment of length 4 gets half the step of one of length 2,
        /// so both are crossed at a similar world speed.
        /// </summary>
        public void FollowPathSlow()
        {
            // Setup the timings so that the baddie always moves at a fixed rate along the path
            float RealSpeedDelta = 1.0f / AttackPath.LengthOfSegment(CurrentAttackDelta);

            CurrentAttackDelta += (AttackSpeedDelta * RealSpeedDelta) * 2;

            // Past the end, a non-looped path finishes the attack and returns without moving the
            // entity this call. A looped path wraps instead, so 1.03 becomes 0.03.
            if (CurrentAttackDelta >= 1.0f)
            {
                if (!AttackPath.Looped)
                {
                    // End the run, we are at the end of the path
                    if (Target != null)
                        Target.bTargeted = false;
                    // Reset the path
                    CurrentAttackDelta = 1.0f;
                    // End the attack/mark that we need to run again
                    Attacking = false;
                    // Our movement will now be handeled by gravity, so we release our ground anchor
                    GroundAnchor.Anchored = false;
                    AttackPath.Clear();
                    return;
                }
                else
                {
                    CurrentAttackDelta -= 1.0f;
                }
            }

            
            // Interpolate between the two points
            Vector3 CurrentPos = AttackPath.Interpolate(CurrentAttackDelta);
            // Sampled one doubled step ahead of CurrentPos; it is used only for the direction of
            // travel in the offset below.
            Vector3 NextPos = AttackPath.Interpolate(CurrentAttackDelta + (AttackSpeedDelta * RealSpeedDelta) * 2);
            LastPosition = Position;
            // Work out the baddies new position, you can see that the z depth is also interpolated to get corrct depth that hopefuly wont cause 
            // clipping issues
            Position.X = CurrentPos.X;
            Position.Y = CurrentPos.Y;

            Vector3 Deviation = NextPos - CurrentPos;
            // Normalizing a zero vector yields NaN components, so the direction is normalized only
            // when the two samples differ.
            if (Deviation != Vector3.Zero) Deviation.Normalize();
            Deviation *= SplineDeviation;

            // The unit direction's Y goes into X and its X into Y. For travel along +X, that
            // shifts the entity SplineDeviation units in +Y.
            Position.X += Deviation.Y;
            Position.Y += Deviation.X;

            if (!IgnorePathDepth)
            {
                // Depth follows the spline's Z unless IgnorePathDepth is set, in which case the
                // entity keeps its current depth.
                Depth = CurrentPos.Z;
            }

            // velocity to stop the obsticale thats avoid system...

            Vector2 OldPos = LastPosition - Position;

            Vector2 NewVel = new Vector2(OldPos.X, OldPos.Y);

            // Velocity is ten times this step's movement with Y negated. Moving from (0,0) to
            // (0.1,0.2) gives OldPos (-0.1,-0.2) and Velocity (1,-2).
            Velocity = -NewVel * 10.0f;
            Velocity.Y = -Velocity.Y;

            if (NewVel != Vector2.Zero)
            {
                NewVel.Normalize();
                // NewVel points from the new position back to the old one. With the quarter turn
                // added, travel along +X gives an angle of 0 and travel along +Y gives pi/2.
                GamePlaneAngle = (float)Math.Atan2(NewVel.X, -NewVel.Y) + (float)(Math.PI / 2.0f);
            }

            // SplinePoint holds the raw spline point without the deviation offset, and it is
            // written to the save stream.
            SplinePoint = CurrentPos;
        }

        /// <summary>
        /// Advances by AttackSpeedDelta divided by the GlobalSplineSpeedDiv tweakable. If that
        /// divisor were 2 and AttackSpeedDelta 0.02, each call would add 0.01, and a non-looped
        /// path would end after 100 calls. Unlike FollowPathSlow, it samples with InterpolateFast
        /// and skips the offset and velocity updates when nothing moved.
        /// </summary>
        public virtual void FollowPath()
        {
            if (UseSlowPathSystem)
            {
                FollowPathSlow();
                return;
            }

            // Setup the timings so that the baddie always moves at a fixed rate along the path
            float InvAttackLength = 1.0f / PrivatesHelper.Tweakables.GlobalSplineSpeedDiv;

            CurrentAttackDelta += AttackSpeedDelta * InvAttackLength;

            // Same end-of-path handling as FollowPathSlow: release the target, pin the delta at 1,
            // stop attacking, drop the ground anchor and clear the path before returning.
            if (CurrentAttackDelta >= 1.0f)
            {
                if (!AttackPath.Looped)
                {
                    // End the run, we are at the end of the path
                    if (Target != null)
                        Target.bTargeted = false;
                    // Reset the path
                    CurrentAttackDelta = 1.0f;
                    // End the attack/mark that we need to run again
                    Attacking = false;
                    // Our movement will now be handeled by gravity, so we release our ground anchor
                    GroundAnchor.Anchored = false;
                    AttackPath.Clear();
                    return;
                }
                else
                {
                    CurrentAttackDelta -= 1.0f;
                }
            }

            // Interpolate between the two points
            Vector3 CurrentPos = AttackPath.InterpolateFast(CurrentAttackDelta);
            // InterpolateFastNext supplies the look-ahead point, so no extra step is added to the
            // delta here.
            Vector3 NextPos = AttackPath.InterpolateFastNext(CurrentAttackDelta);
            LastPosition = Position;
            // Work out the baddies new position, you can see that the z depth is also interpolated to get corrct depth that hopefuly wont cause 
            // clipping issues
            Position.X = CurrentPos.X;
            Position.Y = CurrentPos.Y;

            Vector3 Deviation = NextPos - CurrentPos;

            // Skipped when both samples coincide, which leaves the entity exactly on the spline
            // point.
            if (Deviation.Length() > 0)
            {
                Deviation.Normalize();
                Deviation *= SplineDeviation;

                Position.X += Deviation.Y;
                Position.Y += Deviation.X;
            }

            if (!IgnorePathDepth)
            {
                Depth = CurrentPos.Z;
            }

            // velocity to stop the obsticale thats avoid system...

            Vector2 OldPos = LastPosition - Position;

            Vector2 NewVel = new Vector2(OldPos.X, OldPos.Y);

            // A zero move keeps the previous Velocity instead of overwriting it with zero.
            if (NewVel.Length() > 0)
            {
                Velocity = -NewVel * 10.0f;
                Velocity.Y = -Velocity.Y;
            }

            if (NewVel != Vector2.Zero)
            {
                NewVel.Normalize();
                GamePlaneAngle = (float)Math.Atan2(NewVel.X, -NewVel.Y) + ((float)Math.PI / 2.0f);
            }

            // Any NaN in Velocity.X resets the whole velocity to zero.
            if (float.IsNaN(Velocity.X) == true)
            {
                Velocity = Vector2.Zero;
            }

            // Stored after positioning, so Serialize saves this step's spline point without the
            // deviation offset.
            SplinePoint = CurrentPos;

            if (float.IsNaN(Position.X) == true || float.IsNaN(Position.Y) == true)
            {
                Position = Position;
            }

        }

        /// <summary>
        /// updates the teleport effect
        /// </summary>
        public void UpdateTeleport()
        {
            // Both branches turn the timer's Delta into a factor t. First t = Delta*1.1, capped at
            // 1; then it rises as t*3 over the first third, holds at 1 over the middle third, and
            // falls as 1-(t-0.66666)*3 over the last. For Delta 0.8, t = 0.88 and the factor is
            // about 0.36; once Delta reaches about 0.91, the cap drives it to about 0.
            if (bTeleportingOut)
            {
                TeleportWidthDelta = TeleportTimer.Delta;
                TeleportWidthDelta *= 1.1f;
                if (TeleportWidthDelta > 1.0f)
                    TeleportWidthDelta = 1.0f;

                if (TeleportWidthDelta <= 0.33333f)
                {
                    TeleportWidthDelta *= 3.0f;
                }
                else if (TeleportWidthDelta <= 0.66666f)
                {
                    TeleportWidthDelta = 1.0f;
                }
                else
                {
                    // Scale and alpha change only in this last third. Teleporting out, they shrink
                    // with the falling factor, so the entity narrows and fades.
                    TeleportWidthDelta = 1.0f - ((TeleportWidthDelta - 0.66666f) * 3.0f);

                    Instance.Scale.X = TeleportWidthDelta;
                    Instance.Alpha = TeleportWidthDelta;
                }
                // Tint strength follows the raw timer Delta, so the tint grows throughout the
                // teleport out.
                Vector3 ThisColour = new Vector3(0.90f, 0.90f, 1.0f);
                Instance.Colourise = true;
                Instance.ColouriseColor = ThisColour;
                Instance.ColouriseFactor = TeleportTimer.Delta;

                // Beam quad width from 0 to 3 units; DrawLast draws it only while it is above 0.
                TeleportMainWidth = MathHelper.Lerp(0.0f, 3.0f, TeleportWidthDelta);
            }
            else
            {
                TeleportWidthDelta = TeleportTimer.Delta;
                TeleportWidthDelta *= 1.1f;
                if (TeleportWidthDelta > 1.0f)
                    TeleportWidthDelta = 1.0f;

                if (TeleportWidthDelta <= 0.33333f)
                {
                    TeleportWidthDelta *= 3.0f;
                }
                else if (TeleportWidthDelta <= 0.66666f)
                {
                    TeleportWidthDelta = 1.0f;
                }
                else
                {
                    // Teleporting in, scale and alpha rise as 1 minus the falling factor. Before
                    // this stage alpha stays at the 0 set by TeleportIn, so the entity is hidden
                    // until the capped delta passes 0.66666.
                    TeleportWidthDelta = 1.0f - ((TeleportWidthDelta - 0.66666f) * 3.0f);

                    Instance.Scale.X = 1.0f - TeleportWidthDelta;
                    Instance.Alpha = 1.0f - TeleportWidthDelta;
                }

                Vector3 ThisColour = new Vector3(0.50f, 0.50f, 1.0f);
                Instance.Colourise = true;
                Instance.ColouriseColor = ThisColour;
                // Teleporting in, the tint fades out as the timer runs.
                Instance.ColouriseFactor = 1.0f - TeleportTimer.Delta;

                TeleportMainWidth =
                MathHelper.Lerp(0.0f, 3.0f, TeleportWidthDelta);

               
            }

            // Four teleporter particles are emitted per call: two at 1 unit and two at 2 units
            // above the instance. Each is jittered up to about one unit per axis by AddRandom and
            // given an upward speed from 0 to 1.99.
            IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Teleporter].AddParticle(AddRandom(Instance.Position + new Vector3(0, 1, 0), 1.0f), new Vector3(0, rand.Next(200) / (float)100, 0));
            IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Teleporter].AddParticle(AddRandom(Instance.Position + new Vector3(0, 1, 0), 1.0f), new Vector3(0, rand.Next(200) / (float)100, 0));
            IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Teleporter].AddParticle(AddRandom(Instance.Position + new Vector3(0, 2, 0), 1.0f), new Vector3(0, rand.Next(200) / (float)100, 0));
            IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Teleporter].AddParticle(AddRandom(Instance.Position + new Vector3(0, 2, 0), 1.0f), new Vector3(0, rand.Next(200) / (float)100, 0));
            
        }

        public override void Update(GameTime time)
        {
            if (TeleportTimer.Running)
            {
                UpdateTeleport();
            }

            // On expiry, the tint is removed and the timer reset. Only a teleport in turns gravity
            // back on, undoing the DoGravity = false set by TeleportIn.
            if (TeleportTimer.Expired)
            {
                Instance.Colourise = false;
                TeleportTimer.Reset();
                if (!bTeleportingOut)
                {
                    DoGravity = true;
                }
            }
            base.Update(time);
        }

        /// <summary>
        /// Looks for any private in PrivatesHelper.Privates using the given ammo type. On a match,
        /// the boast sound plays with a 1-in-30 chance, since rand.Next(30) returns 0..29; with no
        /// match, nothing plays.
        /// </summary>
        protected void TestPrivateBoast(AmmoType type)
        {
            bool found = false;

            foreach (Private p in PrivatesHelper.Privates)
            {
                if (p.AmmoType == type)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                if (rand.Next(30) == 0)
                {
                    AudioManager.Instance.PlaySound("p_pewpew");
                }
            }
        }

        public override void DrawLast(GameTime time, int index)
        {
            // Depth and alpha testing are off while the beam quad is drawn, then both are set to
            // enabled before the base draw, whatever their earlier state.
            IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.RenderState.DepthBufferEnable = false;
            IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.RenderState.AlphaTestEnable = false;

            // TeleportMainWidth stays 0 until UpdateTeleport has run, so idle entities skip the
            // beam.
            if (TeleportMainWidth > 0)
            {
                DrawTeleportTristrip();
            }

            IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.RenderState.AlphaTestEnable = true;
            IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.RenderState.DepthBufferEnable = true;

            base.DrawLast(time, index);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        private void DrawTeleportTristrip()
        {
            // Culling is off so the quad shows from either side. The batch is a triangle list,
            // which is why DoQuad emits six vertices. The quad's bottom centre sits one unit below
            // the instance, and it is 4 units tall.
            IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.RenderState.CullMode = CullMode.None;
            PrimitiveBatch3D.primitiveBatch.Begin(PrimitiveType.TriangleList, IxvaZa.Assets.Manager.Instance.GetTexture("BillBoards/TeleportEffect"), null, null, TeleportWidthDelta, false);
            DoQuad(Instance.Position + new Vector3(0, -1, 0), new Vector2(TeleportMainWidth, 4));
            PrimitiveBatch3D.primitiveBatch.End();
        }

        /// <summary>
        /// Starts a 6-second teleport out. Position and gravity are left as they are, and on expiry
        /// Update does not turn gravity on for this direction.
        /// </summary>
        public void TeleportOut()
        {
            AudioManager.Instance.PlaySound("teleporter");
            TeleportTimer.MillisecondsUntilExpire = 6000; // 6 secs
            TeleportTimer.Start();
            bTeleportingOut = true;
          
        }

        /// <summary>
        /// Moves the entity to pos with gravity off, no velocity and no ground anchor, so it hangs
        /// in place while the 6-second effect fades it in from alpha 0. Update re-enables gravity
        /// when the timer expires.
        /// </summary>
        public void TeleportIn(Vector2 pos)
        {
            AudioManager.Instance.PlaySound("teleporter");
            DoGravity = false;
            Velocity = Vector2.Zero;
            Position = pos;
            GroundAnchor.Anchored = false;

            TeleportTimer.MillisecondsUntilExpire = 6000; // 6 secs
            TeleportTimer.Start();
            bTeleportingOut = false;

            Instance.Alpha = 0;
        }

        /// <summary>
        /// Same as the other overload with the duration scaled: a timedelta of 0.5 gives 3000 ms.
        /// </summary>
        public void TeleportIn(Vector2 pos, float timedelta)
        {
            AudioManager.Instance.PlaySound("teleporter");

            DoGravity = false;
            Velocity = Vector2.Zero;
            Position = pos;
            GroundAnchor.Anchored = false;

            TeleportTimer.MillisecondsUntilExpire = 6000 * timedelta; // 6 secs
            TeleportTimer.Start();
            bTeleportingOut = false;

            Instance.Alpha = 0;
        }

        public virtual void OnSpawn()
        {
        }

        /// <summary>
        /// Same corner layout as DoQuad, but it only draws the quad's two diagonals as white lines
        /// through DebugDrawer.
        /// </summary>
        public void DoQuadFake(Vector3 Pos, Vector2 Size)
        {
            Pos.Y += Size.Y;
            Pos.X -= Size.X / 2;

            Vector3 TopLeft = new Vector3(Pos.X, Pos.Y, Pos.Z);
            Vector3 TopRight = TopLeft + new Vector3(Size.X, 0, 0);
            Vector3 BottomLeft = TopLeft + new Vector3(0, -Size.Y, 0);
            Vector3 BottomRight = TopLeft + new Vector3(Size.X, -Size.Y, 0);

                       DebugDrawer.Instance.AddLine(BottomRight, TopLeft, Color.White);

            DebugDrawer.Instance.AddLine(TopRight, BottomLeft, Color.White);

        }

        /// <summary>
        /// Pos is the bottom centre of the quad. Raising Y by the height and moving X left by half
        /// the width gives the top-left corner, so Pos (0,-1,z) with Size (3,4) spans (-1.5,3) to
        /// (1.5,-1). It only adds vertices; DrawTeleportTristrip opens and closes the batch around
        /// it.
        /// </summary>
        public void DoQuad(Vector3 Pos, Vector2 Size)
        {
            Pos.Y += Size.Y;
            Pos.X -= Size.X / 2;

            Vector3 TopLeft = new Vector3(Pos.X, Pos.Y, Pos.Z);
            Vector3 TopRight = TopLeft + new Vector3(Size.X, 0, 0);
            Vector3 BottomLeft = TopLeft + new Vector3(0, -Size.Y, 0);
            Vector3 BottomRight = TopLeft + new Vector3(Size.X, -Size.Y, 0);

            Vector3 Normal = new Vector3(0, 0, 1);

            /// the Z axis is fully flipped.
            PrimitiveBatch3D.primitiveBatch.AddVertex(BottomRight, Color.White, Normal, new Vector2(1, 1));
            PrimitiveBatch3D.primitiveBatch.AddVertex(TopRight, Color.White, Normal, new Vector2(1, 0));
            PrimitiveBatch3D.primitiveBatch.AddVertex(TopLeft, Color.White, Normal, new Vector2(0, 0));

            // Second triangle. Together with the first, it covers the quad across the
            // TopLeft–BottomRight diagonal, with UV (0,0) at top-left and (1,1) at bottom-right.
            PrimitiveBatch3D.primitiveBatch.AddVertex(BottomLeft, Color.White, Normal, new Vector2(0, 1));
            PrimitiveBatch3D.primitiveBatch.AddVertex(BottomRight, Color.White, Normal, new Vector2(1, 1));
            PrimitiveBatch3D.primitiveBatch.AddVertex(TopLeft, Color.White, Normal, new Vector2(0, 0));

        }

        /// <summary>
        /// Reads the base entity's data first, then each field in the exact order Serialize writes
        /// it, so a change to one method must be mirrored in the other.
        /// </summary>
        public override void ReadStream(System.IO.BinaryReader stream)
        {
            base.ReadStream(stream);
            this.AllowCutsceneAttack = stream.ReadBoolean();
            // Flag for whether an attack path was saved; when it is false, AttackPath keeps its
            // current value.
            if (stream.ReadBoolean() == true)
            {
                bool IsMapGeneratedPath = stream.ReadBoolean();
                if (IsMapGeneratedPath == true)
                {
                    string AttackPathName = stream.ReadString();
                    // Map-generated paths are saved by name only, so the spline with that name
                    // must be in the map manager's Splines when loading.
                    AttackPath = IxvaZa.Map.Manager.Instance.Splines[AttackPathName];
                }
                else
                {
                    // Inline paths are rebuilt point by point into a fresh spline, followed by its
                    // Looped, Deviation and Accuracy values.
                    AttackPath = new PositionalSpline();
                    int Count = stream.ReadInt32();
                    for (int i = 0; i < Count; i++)
                    {
                        Vector3 p = new Vector3();
                        p.X = stream.ReadSingle();
                        p.Y = stream.ReadSingle();
                        p.Z = stream.ReadSingle();
                        AttackPath.AddPoint(p);
                    }
                    AttackPath.Looped = stream.ReadBoolean();
                    AttackPath.Deviation = stream.ReadSingle();
                    AttackPath.Accuracy = stream.ReadSingle();
                }
            }
            this.AttackSpeedDelta = stream.ReadSingle();
            this.AttackSpeedMod = stream.ReadSingle();
            this.ColourAddClear.ReadStream(stream);
            this.CurrentAttackDelta = stream.ReadSingle();
            this.IgnorePathDepth = stream.ReadBoolean();
            this.IsShootable = stream.ReadBoolean();
            this.SplinePoint.X = stream.ReadSingle();
            this.SplinePoint.Y = stream.ReadSingle();
            this.SplinePoint.Z = stream.ReadSingle();
            // A name follows only when the flag is true; otherwise Name keeps its current value.
            if (stream.ReadBoolean() == true)
            {
                this.Name = stream.ReadString();
            }
            this.PathSpeed = stream.ReadSingle();
            this.Radius = stream.ReadSingle();
            this.ScriptAngle = stream.ReadSingle();
            this.SplineDeviation = stream.ReadSingle();
            this.TrailIndex = stream.ReadInt32();
            this.TrailIndexTotal = stream.ReadInt32();
            this.UseScriptAngle = stream.ReadBoolean();
        }

        public override void Serialize(System.IO.BinaryWriter stream)
        {
            base.Serialize(stream);
            stream.Write(this.AllowCutsceneAttack);
            // A null path writes only a false flag, which ReadStream checks before reading any
            // path data.
            if (this.AttackPath != null)
            {
                stream.Write(true);
                stream.Write(AttackPath.MapGenerated);
                if (AttackPath.MapGenerated == true)
                {
                    stream.Write(AttackPath.Name);
                }
                else
                {
                    stream.Write(AttackPath.PointCount);
                    for (int i = 0; i < AttackPath.PointCount; i++)
                    {
                        var p = AttackPath.GetPoint(i);
                        stream.Write(p.X);
                        stream.Write(p.Y);
                        stream.Write(p.Z);
                    }
                    stream.Write(AttackPath.Looped);
                    stream.Write(AttackPath.Deviation);
                    stream.Write(AttackPath.Accuracy);
                }
            }
            else
            {
                stream.Write(false);
            }
            stream.Write(this.AttackSpeedDelta);
            stream.Write(this.AttackSpeedMod);
            this.ColourAddClear.Serialize(stream);
            stream.Write(this.CurrentAttackDelta);
            stream.Write(this.IgnorePathDepth);
            stream.Write(this.IsShootable);
            stream.Write(this.SplinePoint.X);
            stream.Write(this.SplinePoint.Y);
            stream.Write(this.SplinePoint.Z);
            // Null and empty names both write false and no string, so ReadStream leaves Name
            // untouched for either.
            if (string.IsNullOrEmpty(this.Name) == true)
            {
                stream.Write(false);
            }
            else
            {
                stream.Write(true);
                stream.Write(this.Name);
            }
            stream.Write(this.PathSpeed);
            stream.Write(this.Radius);
            stream.Write(this.ScriptAngle);
            stream.Write(this.SplineDeviation);
            stream.Write(this.TrailIndex);
            stream.Write(this.TrailIndexTotal);
            stream.Write(this.UseScriptAngle);
        }
    }
}
