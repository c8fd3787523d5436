/*
 * An enemy creature that sleeps until the captain comes within 20 units or it is shot. It then
 * hunts a randomly chosen private, walks toward it and leaps onto it along a three-point arc.
 * Update runs the state machine each frame: Hunting refreshes the target, Grabbing pins the model
 * to the target's transform and hurts it on a timer, and on the ground the creature may ride map
 * splines through CheckForSplineJump and FollowPathNav. FollowPath advances the leap arc and
 * switches to Grabbing once the target is close. Shot only counts down Life for anti-viral ammo,
 * and past zero it moves to Dying, frees the target, adds score and spawns particles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using ObdaDex;
using IxvaZa;
using IxvaZa.Graphics;
using IxvaZa.Map;
using IxvaZa.Maths;
using IxvaZa.Utility;
using IxvaZa.Audio;
using KiloWatt.Base.Physics;

namespace Privates
{
    /// <summary>
    /// Ground-walking enemy whose behaviour is selected by State, with NavPath and Attacking
    /// choosing which path-following routine moves it.
    /// </summary>
    public class HepB : WalkingGameEntity
    {
        /// <summary>
        /// One generator shared by every instance, used for target choice, jump chances, hit
        /// effects and the randomized stats set in Create.
        /// </summary>
        private static Random rand = new Random();

        /// <summary>
        /// Set in Shot to the position at death moved 10 units down.
        /// </summary>
        public Vector2 DyingPos;

        public bool LatchedOn;

        /// <summary>
        /// Started for 3000 ms when a spline ride ends; while it runs CheckForSplineJump refuses,
        /// so the creature cannot immediately take the spline it just landed from.
        /// </summary>
        public IxvaZa.Utility.Timer NoFollowPathTimer = new IxvaZa.Utility.Timer();

        /// <summary>
        /// Create adds rand.Next(4) to this, so instances end up with a value from 4 to 7.
        /// </summary>
        public int Range = 4;

        /// <summary>
        /// True when the ride was entered at the spline's last point, so FollowPathNav samples at 1
        /// - CurrentAttackDelta and travels the spline backwards.
        /// </summary>
        bool ReversedPath;
        private float size = 0.3f;

        /// <summary>
        /// True while riding a map spline; Update then calls FollowPathNav instead of running the
        /// ground logic.
        /// </summary>
        bool NavPath;
        public HepBState State;

        public float TargetAngle;

        Timer CoughTimer = new Timer();

        public Cue AmbientCue;
        public Cue RidingCue;
        public float Speed = 0.15f;
        /// <summary>
        /// Replaced by PrivatesHelper.Tweakables.HepBHealth in Create and decremented by Shot for
        /// each anti-viral hit.
        /// </summary>
        public int Life = 10;

        public float ThinkDelay = 1300.0f;

        public Timer ThinkTimer = new Timer();

        public BaseSoldier TargetFollow;

        Timer CoughFireTimer = new Timer();

        /// <summary>
        /// Static scratch list shared by all instances; PickTarget clears and rebuilds it on every
        /// call that needs a new target.
        /// </summary>
        static List<Private> PrivateTargetList = new List<Private>();

        /// <summary>
        /// Scales the per-call step of a spline ride, so a ride moves at 40% of the
        /// length-normalized attack speed.
        /// </summary>
        float NavPathSpeedScale = 0.4f;

        /// <summary>
        /// Sets the interval between damage ticks dealt to a ridden target while in Grabbing.
        /// </summary>
        public Timer JockeyHurtTimer = new Timer();

        public HepB(AnimatedInstance Instance) : base(Instance) {}

        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Tilts the model a fixed amount by facing, -80 degrees when facing left and +70 when
        /// facing right, and turns off alignment to the ground slope.
        /// </summary>
        public override void SetPreferredFacingAngle()
        {
            Instance.IgnoreGroundAngle = true;
            if (Instance.Facing == Facing.Left)
            {
                TargetFacingAngle = -80.0f;
            }
            else
            {
                TargetFacingAngle = +70.0f;
            }
        }

        public static void CreateTemplates()
        {
        }

        public static void UpdateTemplates(GameTime gameTime)
        {
        }

        /// <summary>
        /// Moves along a jump spline at a roughly constant world speed. The step is divided by the
        /// length of the current segment, so short and long segments take similar time. For
        /// example, AttackSpeedDelta 0.02 on a segment of length 4 with NavPathSpeedScale 0.4 adds
        /// 0.02 * 0.25 * 0.4 = 0.002 per call.
        /// </summary>
        public void FollowPathNav()
        {
            // The reciprocal of the current segment's length; it is reused for the look-ahead
            // sample below, so the heading uses the same step as the advance.
            float mod = 0.0f;
            // A reversed ride measures the segment at 1 - delta because progress is counted from
            // the spline's far end.
            if (ReversedPath)
            {
                mod = 1.0f / AttackPath.LengthOfSegment(1.0f - CurrentAttackDelta);
                CurrentAttackDelta += AttackSpeedDelta * mod * NavPathSpeedScale;
            }
            else
            {
                mod = 1.0f / AttackPath.LengthOfSegment(CurrentAttackDelta);
                CurrentAttackDelta += AttackSpeedDelta * mod * NavPathSpeedScale;
            }




            // At the end of the ride it restores gravity and collision, releases the ground
            // anchor, returns to Hunting and starts the 3000 ms NoFollowPathTimer lockout.
            if (CurrentAttackDelta >= 1.0f)
            {
                DoGravity = true;
                NavPath = false;
                CurrentAttackDelta = 1.0f;
                Attacking = false;
                GroundAnchor.Anchored = false;
                DoCollision = true;
                NoFollowPathTimer.MillisecondsUntilExpire = 3000.0f;
                State = HepBState.Hunting;
                NoFollowPathTimer.Start();


                return;
            }


            // Samples the current point and a point one step further along; their difference gives
            // the direction of travel.
            Vector3 current;
            Vector3 pos;
            if (ReversedPath)
            {
                current = AttackPath.InterpolateFast(1.0f - CurrentAttackDelta);
                pos = AttackPath.InterpolateFast(1.0f - CurrentAttackDelta - AttackSpeedDelta * mod * NavPathSpeedScale);
            }
            else
            {
                current = AttackPath.InterpolateFast(CurrentAttackDelta);
                pos = AttackPath.InterpolateFast(CurrentAttackDelta + AttackSpeedDelta * mod * NavPathSpeedScale);
            }

            // Only X and Y become the 2D position; the spline's Z is used as the draw depth.
            Position.X = current.X;
            Position.Y = current.Y;


            Depth = current.Z;
            // current - pos points backwards, so negating it gives a velocity along the travel
            // direction, ten times the step, with Y then flipped. When X is zero the facing falls
            // to Left.
            Vector3 diff32 = current - pos;
            Vector2 diff3 = new Vector2(diff32.X, diff32.Y);
            Velocity = -diff3 * 10.0f;
            Velocity.Y = -Velocity.Y;
            if (Velocity.X > 0.0f)
            {
                Instance.Facing = Facing.Right;
            }
            else
            {
                Instance.Facing = Facing.Left;
            }

            // A zero step is skipped because normalizing a zero vector is undefined. For travel to
            // the right diff3 is (-1,0), so Atan2(-1,0) + pi/2 = 0; for travel up (+Y) diff3 is
            // (0,-1), giving Atan2(0,1) + pi/2 = pi/2.
            if (diff3 != Vector2.Zero)
            {
                diff3.Normalize();
                GamePlaneAngle = (float)Math.Atan2(diff3.X, -diff3.Y) + MathHelper.PiOver2;
            }

            SplinePoint = current;
        }

        public void Explore()
        {
        }

        public void Dying()
        {
        }

        /// <summary>
        /// Returns true only after it has set up a spline ride. Each map spline is tested first at
        /// its start point, and at its end point only when the start is more than 2 units away.
        /// </summary>
        bool CheckForSplineJump()
        {
            // While the lockout after a ride is running, no spline can be taken.
            if (NoFollowPathTimer.Running == true)
            {
                return false;
            }
            float dist1;
            float dist2;
            foreach (PositionalSpline spline in IxvaZa.Map.Manager.Instance.Splines.Values)
            {
                // Position is lifted to Z = 0, so the spline's depth counts toward this 2-unit
                // distance, while the second test below only checks horizontal distance within 1
                // unit.
                Vector3 temp = spline.GetPoint(0) - new Vector3(Position, 0.0f);
                dist1 = temp.Length();
                dist2 = (spline.GetPoint(spline.PointCount - 1) - new Vector3(Position, 0.0f)).Length();
                if (dist1 <= 2.0f)
                {
                    if (Math.Abs(spline.GetPoint(0).X - Position.X) <= 1.0f)
                    {
                        // Refuses a spline whose first segment heads away from the current facing;
                        // for example, facing left with the start at X=5 and the next point at X=7
                        // means the spline heads right. The method returns false at once instead
                        // of checking the remaining splines.
                        if (Facing == Facing.Left && spline.GetPoint(0).X < spline.GetPoint(1).X)
                        {
                            return false;
                        }
                        if (Facing == Facing.Right && spline.GetPoint(0).X > spline.GetPoint(1).X)
                        {
                            return false;
                        }


                        AudioManager.Instance.PlaySound("HepB_jump");
                        // Sets Attacking so Update plays the Jump animation, and turns gravity off
                        // so the ride is not pulled off the curve.
                        NavPath = true;
                        ReversedPath = false;
                        Attacking = true;
                        AttackPath = spline;
                        DoGravity = false;
                        CurrentAttackDelta = 0.0f;
                        return true;
                    }
                }
                else if (dist2 <= 2.0f)
                {
                    if (Math.Abs(spline.GetPoint(spline.PointCount - 1).X - Position.X) <= 1.0f)
                    {
                        // Same facing test mirrored for the last segment, because the ride runs
                        // from the last point back toward the first.
                        if (Facing == Facing.Left && spline.GetPoint(spline.PointCount - 1).X < spline.GetPoint(spline.PointCount - 2).X)
                        {
                            return false;
                        }
                        if (Facing == Facing.Right && spline.GetPoint(spline.PointCount - 1).X > spline.GetPoint(spline.PointCount - 2).X)
                        {
                            return false;
                        }
                        // Delta still starts at 0; ReversedPath makes FollowPathNav map it to 1 -
                        // delta.
                        NavPath = true;
                        ReversedPath = true;
                        Attacking = true;
                        AttackPath = spline;
                        CurrentAttackDelta = 0.0f;
                        DoGravity = false;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the per-frame state machine. Several branches return early, and those returns also
        /// skip base.Update for that frame.
        /// </summary>
        public override void Update(GameTime time)
        {
            // A dying creature only advances its animation, so no movement or physics from
            // base.Update happens.
            if (State == HepBState.Dying)
            {
                Instance.Update(time);
                return;
            }

            if (State == HepBState.Hunting)
            {
                PickTarget();
            }

            // This pinning runs before the browser-camera return, so a rider stays on its target
            // even when the rest of the update is skipped.
            if (State == HepBState.Grabbing)
            {
                Instance.explicitWorld = true;
                // The Y translation is lowered by 1.3, and the yaw-pitch-roll rotation is
                // multiplied on the left, so it turns the model in the target's local frame before
                // that frame is applied.
                Matrix Base = Target.CalculateTransform(10);
                Base.Translation = new Vector3(Base.Translation.X, Base.Translation.Y - 1.3f, Base.Translation.Z);
                Matrix modifiedT = Base;
                modifiedT = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(180), MathHelper.ToRadians(-90)) * modifiedT;

                // The 2D position is copied from the pinned matrix so bounds and later logic
                // follow the target.
                Position = new Vector2(modifiedT.Translation.X, modifiedT.Translation.Y);
                Instance.worldMatrix = modifiedT;
                Target.IsJockeyed = true;
                Attacking = false;
                GroundAngle = Target.GroundAngle;
                Instance.PlayAnim("OnHead");
            }

            if (State == HepBState.Sleeping)
            {
                // Waking also starts the ambient loop, the same as when a sleeping creature is
                // shot.
                if ((Captain.Get().Instance.Position - Instance.Position).Length() < 20.0f)
                {
                    AmbientCue = AudioManager.Instance.PlayTimedCue("HepB_ambient");
                    State = HepBState.Hunting;
                }
            }

            if (Camera.Instance.Mode == CameraMode.Browser)
            {
                return;
            }

            if (Attacking == true && State != HepBState.Grabbing)
            {
                Instance.PlayAnim("Jump");
            }

            // The riding loop is paused on every frame the creature is not in Grabbing.
            if (State != HepBState.Grabbing && RidingCue != null)
            {
                RidingCue.Pause();
            }

            // During a spline ride all ground logic is skipped, but base.Update still runs at the
            // end.
            if (NavPath == true && State != HepBState.Grabbing)
            {
                FollowPathNav();
            }
            else
            {
                Privates.HepB.ConnectedStyle con = ConnectedStyleToCapByGround();

                // About one update in 50 tries a spline jump, whatever the ground state; on
                // success the frame ends early.
                if (rand.Next(50) == 0)
                {
                    if (CheckForSplineJump() == true)
                    {
                        return;
                    }
                }

                if (State == HepBState.Grabbing)
                {
                    // Damage is dealt on the update where the timer has expired and
                    // Target.Hit(false) reports true, then the timer is restarted once it no
                    // longer runs. HepBRideDamageSeconds 1.5, for example, gives a 1500 ms
                    // interval.
                    if (JockeyHurtTimer.Expired)
                    {
                        if (Target.Hit(false) == true)
                        {
                            Target.Health -= PrivatesHelper.Tweakables.HepBRideDamage;
                        }
                    }
                    if (JockeyHurtTimer.Running == false)
                    {
                        JockeyHurtTimer.MillisecondsUntilExpire = PrivatesHelper.Tweakables.HepBRideDamageSeconds * 1000.0f;
                        JockeyHurtTimer.Start();
                    }
                }

                // Left and Right force the facing and Any leaves it alone. Any other result tries
                // a spline jump when grounded and not attacking, or otherwise turns toward the
                // captain with a 1 in 300 chance. An equal X keeps the current facing.
                if (con == Privates.HepB.ConnectedStyle.Left)
                {
                    Instance.Facing = Facing.Left;
                }
                else if (con == Privates.HepB.ConnectedStyle.Right)
                {
                    Instance.Facing = Facing.Right;
                }
                else if (con != Privates.HepB.ConnectedStyle.Any)
                {
                    bool foundPath = false;
                    if (Attacking == false)
                    {
                        if (GroundAnchor.Anchored == true)
                        {
                            foundPath = CheckForSplineJump();
                        }
                    }
                    if (foundPath == false)
                    {
                        if (rand.Next(300) == 0)
                        {
                    
                            if (Captain.Get().Position.X > Position.X)
                            {
                                Instance.Facing = Facing.Right;
                            }
                            else if (Captain.Get().Position.X < Position.X)
                            {
                                Instance.Facing = Facing.Left;
                            }
                        }

                    }
                    else
                    {
                        return;
                    }
                }


                // Explicit world placement is cleared every frame and turned back on only by the
                // Grabbing block below.
                Instance.explicitWorld = false;
                if (Target != null)
                {
                    // A dead, super-dead or teleporting target is released and the state set to
                    // Hunting before the Grabbing block below, so that block never runs with
                    // Target set to null.
                    if (Target.Dead || Target.SuperDead || Target.TeleportTimer.Running)
                    {
                        Target.IsJockeyed = false;
                        Target = null;
                        State = HepBState.Hunting;
                    }
                }


                // Pins the model to the target again after the release check, with the same
                // transform as at the top of Update.
                if (State == HepBState.Grabbing)
                {
                    Instance.explicitWorld = true;
                    Matrix Base = Target.CalculateTransform(10);
                    Base.Translation = new Vector3(Base.Translation.X, Base.Translation.Y-1.3f, Base.Translation.Z);
                    Matrix modifiedT = Base;
                    modifiedT = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(180), MathHelper.ToRadians(-90)) * modifiedT;

                    Position = new Vector2(modifiedT.Translation.X, modifiedT.Translation.Y);
                    Instance.worldMatrix = modifiedT;
                    Target.IsJockeyed = true;
                    GroundAngle = Target.GroundAngle;
                    Instance.PlayAnim("OnHead");
                }
                else
                {
                    // When GroundAnchor.TimeSinceAnchored exceeds 6000 ms, the creature is snapped
                    // to the nearest floor at its X and reset to Hunting.
                    if (GroundAnchor.TimeSinceAnchored > 6000.0f)
                    {
                        if (State != HepBState.Grabbing)
                        {
                            PlaceOnClosestYFloor(Position.X);
                            Jumping = false;
                            Attacking = false;
                            State = HepBState.Hunting;
                        }
                    }
                }
                if (GroundAnchor.Anchored == true)
                {
                    Jumping = false;
                }
                // While jumping it drifts 0.1 horizontally in the facing direction and the jump is
                // continued.
                if (Jumping == true)
                {
                    if (Instance.Facing == Facing.Left)
                    {
                        Velocity.X = -0.1f;
                    }
                    else
                    {
                        Velocity.X = 0.1f;
                    }
                    ContinueJump();
                }
                else if (GroundAnchor.Anchored == true)
                {
                    // Landing ends the Jumping state so hunting can resume on the same frame.
                    if (State == HepBState.Jumping)
                    {
                        State = HepBState.Hunting;
                    }
                    if (State == HepBState.Hunting)
                    {
                        if (TargetFollow != null)
                        {
                            if (TargetFollow.Position.X > Position.X)
                            {
                                Instance.Facing = Facing.Right;
                            }
                            else
                            {
                                Instance.Facing = Facing.Left;
                            }

                            Instance.PlayAnim("Walk");

                            if (Instance.Facing == Facing.Left)
                            {
                                // Walks 0.08 along the ground per update toward TargetFollow.
                                GroundAnchor.Move(-0.08f);
                            }
                            else
                            {
                                GroundAnchor.Move(0.08f);
                            }
                            // The 16-unit trigger matches the distance limit in
                            // GenerateAttackPath. A 1 in 10 chance per update starts the leap by
                            // unanchoring, setting Jumping and building the arc.
                            if ((Position - TargetFollow.Position).Length() < 16.0f)
                            {
                                if (rand.Next(10) == 0)
                                {
                                    GroundAnchor.Anchored = false;
                                    Jumping = true;
                                    GenerateAttackPath();
                                }
                            }
                        }
                    }
                }
            }


            base.Update(time);
        }

        /// <summary>
        /// The box spans 1.2 * Scale.X on each side and rises 4 * Scale.Y from the feet, with a
        /// fixed depth range of -5 to 5; at scale 0.5 that is X within ±0.6 and a height of 2.
        /// </summary>
        public override void MakeBoundingBox()
        {
            Bounds = new AABB(new Vector3(Position, 0.0f), new Vector3(Position, 0.0f));
            Bounds.Include(new Vector3(Position - new Vector2(1.2f * Instance.Scale.X, 0.0f), 0.0f));
            Bounds.Include(new Vector3(Position + new Vector2(1.2f * Instance.Scale.X, 0.0f), 0.0f));
            Bounds.Include(new Vector3(Position + new Vector2(0.0f, 4.0f * Instance.Scale.Y), 0.0f));
            Bounds.Lo.Z = -5.0f;
            Bounds.Hi.Z = 5.0f;
        }

        /// <summary>
        /// Advances the leap arc by a fixed AttackSpeedDelta per call, with no length
        /// normalization. Target is read without a null check; GenerateAttackPath only sets
        /// Attacking after Target has passed its checks.
        /// </summary>
        public override void FollowPath()
        {
            if (State == HepBState.Dying)
            {
                return;
            }

            CurrentAttackDelta += AttackSpeedDelta;

            // Within 3 units the leap ends early. The creature switches to Grabbing, starts the
            // riding loop and clears the arc.
            if ((Target.Position - Position).Length() < 3.0f)
            {
                State = HepBState.Grabbing;

                RidingCue = AudioManager.Instance.PlayTimedCue("HepB_ridePrivate");

                CurrentAttackDelta = 1.0f;
                Attacking = false;
                GroundAnchor.Anchored = false;
                AttackPath.Clear();

                return;
            }


            // Running past the end of the arc clears it and releases the anchor without grabbing
            // anything.
            if (CurrentAttackDelta > 1.0f)
            {
                CurrentAttackDelta = 1.0f;
                Attacking = false;
                GroundAnchor.Anchored = false;
                AttackPath.Clear();
                return;
            }

            // Uses Interpolate here, while spline rides use InterpolateFast; the heading and
            // facing math matches FollowPathNav.
            Vector3 pos = AttackPath.Interpolate(CurrentAttackDelta);
            Vector3 pos2 = AttackPath.Interpolate(CurrentAttackDelta + AttackSpeedDelta);

            Position.X = pos.X;
            Position.Y = pos.Y;

            Depth = pos.Z;

            Vector3 diff32 = pos - pos2;
            Vector2 diff3 = new Vector2(diff32.X, diff32.Y);
            Velocity = -diff3 * 10.0f;
            Velocity.Y = -Velocity.Y;

            if (Velocity.X > 0.0f)
            {
                Instance.Facing = Facing.Right;
            }
            else
            {
                Instance.Facing = Facing.Left;
            }

            if (diff3 != Vector2.Zero)
            {
                diff3.Normalize();
                GamePlaneAngle = (float)Math.Atan2(diff3.X, -diff3.Y) + MathHelper.PiOver2;
            }

            SplinePoint = pos;
        }

        /// <summary>
        /// Keeps TargetFollow valid. When it is empty, one private is chosen uniformly at random
        /// from those that are not jockeyed and have Health above 0; with none available it stays
        /// null.
        /// </summary>
        public void PickTarget()
        {
            if (TargetFollow == null)
            {
                PrivateTargetList.Clear();
                if (PrivatesHelper.Privates.Count > 0)
                {
                    foreach (Private p in PrivatesHelper.Privates)
                    {
                        if (p.IsJockeyed == false && p.Health > 0.0f)
                        {
                            PrivateTargetList.Add(p);
                        }
                    }
                }
                if (PrivateTargetList.Count > 0)
                {
                    TargetFollow = PrivateTargetList[rand.Next(PrivateTargetList.Count)];
                }
            }
            else
            {
                // An existing target is dropped only when Health is below zero or it is dead, so a
                // target at exactly 0 health is kept here even though it would not be chosen
                // above.
                if (TargetFollow.Health < 0.0f || TargetFollow.Dead || TargetFollow.SuperDead)
                {
                    TargetFollow = null;
                    return;
                }
            }

            if (TargetFollow == null)
            {
                return;
            }
            // A target that has become jockeyed is dropped, so the next call chooses a different
            // one.
            if (TargetFollow.IsJockeyed == true)
            {
                TargetFollow = null;
            }
        }

        /// <summary>
        /// Builds the leap arc toward Target, which falls back to TargetFollow. An early return
        /// leaves Update's Jumping state in place, so the creature continues through the Jumping
        /// branch without an arc.
        /// </summary>
        public override void GenerateAttackPath()
        {
            AttackSpeedMod = 1.3f;
            CurrentAttackDelta = 0.0f;

            if (Target == null)
            {
                Target = TargetFollow;
            }

            // A dead captain, a missing or already jockeyed target, or one more than 16 units away
            // clears Target and cancels the leap.
            if (Target == PrivatesHelper.Captain && Target.Dead == true)
            {
                Target = null;
                return;
            }

            if (Target == null)
            {
                return;
            }

            if (Target.IsJockeyed == true)
            {
                Target = null;
                return;
            }

            if ((Position - Target.Position).Length() > 16.0f)
            {
                Target = null;
                return;
            }
            AudioManager.Instance.PlaySound("HepB_jumpOntoPrivate");
            AttackPath.Clear();

            // The middle point is halfway to the target and raised 3 units, and the end is 1 unit
            // above the target. For example, from (0,0) to (8,2) the points are (0,0), (4,4) and
            // (8,3). The middle and end use the target's depth.
            Vector2 tempVector = Position;
            tempVector += ((Target.Position - Position) / 2.0f);

            AttackPath.AddPoint(new Vector3(Position.X, Position.Y, Depth));
            AttackPath.AddPoint(new Vector3(tempVector.X, tempVector.Y + 3, Target.Depth));
            AttackPath.AddPoint(new Vector3(Target.Position.X, Target.Position.Y + 1, Target.Depth));
            AttackPath.Quick = true;
            AttackPath.RecalculateTangents();

            // Attacking is set only here, after every check has passed, and the attacker is
            // registered with the AI director.
            Attacking = true;
            AIDirector.Instance.AddAttack(this);
            base.GenerateAttackPath();
        }

        /// <summary>
        /// Copies the 2D position and Depth into the model, sets a white specular highlight with
        /// power 32, and removes the hit flash once its timer has expired.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Instance.Position.X = Position.X;
            Instance.Position.Y = Position.Y;
            Instance.Position.Z = Depth;
            Instance.specularEnabled = true;
            Instance.SpecularColor = new Vector3(1.0f, 1.0f, 1.0f);
            Instance.SpecularPower = 32.0f;

            if (ColourAddClear.Expired == true)
            {
                Instance.ColourAdd = Vector4.Zero;
            }


            base.Draw(gameTime);
        }

        /// <summary>
        /// Offsets each axis by a value in [-Max/2, Max/2) in steps of 0.001. For Max 0.2 that is
        /// rand.Next(200)/1000 - 0.1, from -0.1 to 0.099. Math.Max keeps a negative Max from
        /// reaching Random.Next, which throws on a negative argument.
        /// </summary>
        public Vector3 AddRandom(Vector3 Position, float Max)
        {
            Position.X = Position.X + (((float)rand.Next(Math.Max(0, (int)(Max * 1000))) / 1000.0f) - Max / 2.0f);
            Position.Y = Position.Y + (((float)rand.Next(Math.Max(0, (int)(Max * 1000))) / 1000.0f) - Max / 2.0f);
            Position.Z = Position.Z + (((float)rand.Next(Math.Max(0, (int)(Max * 1000))) / 1000.0f) - Max / 2.0f);

            return Position;
        }

        /// <summary>
        /// Any shot wakes a sleeping creature, even a shot that deals no damage.
        /// </summary>
        public override bool Shot(Vector3 pos, AmmoType Type)
        {
            if (State == HepBState.Sleeping)
            {
                State = HepBState.Hunting;
                AmbientCue = AudioManager.Instance.PlayTimedCue("HepB_ambient");
            }
            // During the brief invincibility window the shot is rejected with false; other ammo
            // types return true without doing damage.
            if (InvincibleTimer.Running == true)
            {
                if (InvincibleTimer.Expired == false)
                {
                    return false;
                }
            }

            if (Type != AmmoType.AntiViral)
            {
                return true;
            }

            // Anti-viral hits flash the model for 50 ms and start 16 ms of invincibility, so more
            // hits in the same moment are ignored.
            Instance.ColourAdd = new Vector4(1.0f, 0.6f, 0.5f, 1.0f);
            ColourAddClear.MillisecondsUntilExpire = 50.0f;
            ColourAddClear.Start();

            InvincibleTimer.MillisecondsUntilExpire = 16.0f;
            InvincibleTimer.Start();


            Life--;

            // The damage sound plays on about half of the hits, and only while Life is still
            // positive.
            if (rand.Next(2) == 0)
            {
                if (Life > 0)
                {
                    AudioManager.Instance.PlaySound("HepB_takeDamage");
                }
            }

            // Death needs Life to drop below zero, so a creature with Life 10 dies on the 11th
            // anti-viral hit.
            if (Life < 0)
            {
                if (AmbientCue != null)
                {
                    AmbientCue.Pause();
                }
                if (RidingCue != null)
                {
                    RidingCue.Pause();
                }
                AudioManager.Instance.PlaySound("hepB_die");

                // The score popup is offset by up to ±0.5 in X and Y. Its Z becomes pos.Z plus
                // Depth, because Depth is passed as the offset's Z.
                Vector2 Offset = new Vector2();
                Offset.X = (float)rand.Next(100) / 100.0f;
                Offset.X -= 0.5f;
                Offset.Y = (float)rand.Next(100) / 100.0f;
                Offset.Y -= 0.5f;

                InGameScore.Instance.AddScore(1500);
                InGameScore.Instance.ScoreFloatyList.Add(new InGameScore.ScoreFloaty(1500, pos + new Vector3(Offset, Depth), Color.Red));


                // The target is freed so other creatures can choose it again.
                if (Target != null)
                {
                    Target.IsJockeyed = false;
                }
                StreamEnabled = false;
                // Dying makes Update do nothing but animate, and the death animation plays once.
                State = HepBState.Dying;
                Instance.PlayAnimUnlooped("Death", null);
                // Ten passes of six calls add 60 explosion particles, each within ±0.1 of the
                // position at Z = 0.
                for (int i = 0; i < 10; i++)
                {
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(AddRandom(new Vector3(Position,0.0f), 0.2f), new Vector3(0.0f));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(AddRandom(new Vector3(Position,0.0f), 0.2f), new Vector3(0.0f));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(AddRandom(new Vector3(Position,0.0f), 0.2f), new Vector3(0.0f));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(AddRandom(new Vector3(Position,0.0f), 0.2f), new Vector3(0.0f));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(AddRandom(new Vector3(Position,0.0f), 0.2f), new Vector3(0.0f));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(AddRandom(new Vector3(Position,0.0f), 0.2f), new Vector3(0.0f));
                }
                DyingPos = Position;
                DyingPos.Y -= 10.0f;
                Attacking = false;
                // The creature is removed from the director's attackers and made unshootable.
                AIDirector.Instance.CurrentAttackers.Remove(this);
                IsShootable = false;


                TestPrivateBoast(Type);

                return true;
            }

            return true;
        }

        /// <summary>
        /// Builds an instance with its own copy of the model, starting in the Idle animation. Size
        /// is 0.3 plus rand.Next(40)/100, so 0.30 to 0.69. Range becomes 4 to 7 and Life comes from
        /// the tweakables, with anti-viral ammo marked as its weakness.
        /// </summary>
        public static HepB Create()
        {
            AnimatedInstance hepB = new AnimatedInstance();

            hepB.CreateUnique(@"Characters/HepB");

            HepB Result = new HepB(hepB);

            Result.Instance.PlayAnim("Idle");

            Result.Size = 0.3f + (rand.Next(40) / 100.0f);
            Result.AmmoWeakType = (int)AmmoType.AntiViral;

            Result.Range += rand.Next(4);

            Result.Life = PrivatesHelper.Tweakables.HepBHealth;


            foreach (Effect effect in Result.Instance.Model.Meshes[0].Effects)
            {
            }

            return Result;
        }


    }
}
