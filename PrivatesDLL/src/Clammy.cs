/*
 * Implements a chlamydia enemy that hangs on the roof until an untargeted private passes directly
 * below, then drops onto it along a short spline. After that it swims freely, picking a heading
 * toward a point above the captain every few seconds, and dives at soldiers along longer attack
 * splines. Its Alpha rises when the captain's gun points at it from close range, when it bites and
 * when it is shot, and falls back otherwise. Only anti-bacterial ammo costs it Life; once Life
 * drops below zero it scores, bursts into particles and removes itself from the map.
 * ClammyAnimatedInstance draws it using the GamePlaneAngle that Draw copies across each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvaZa.Graphics;
using IxvaZa.Entities;
using Microsoft.Xna.Framework;
using IxvaZa.Utility;
using IxvaZa.Maths;
using IxvaZa.Audio;

using Microsoft.Xna.Framework.Graphics;
using ParticleSystems = IxvaZa.Graphics.Manager.ParticleTypes;

namespace Privates
{
    /// <summary>
    /// Draw instance whose world matrix depends on the entity's bounds, the Facing value and the
    /// GamePlaneAngle set by Clammy.Draw.
    /// </summary>
    public class ClammyAnimatedInstance : AnimatedInstance
    {
        public float GamePlaneAngle = 0;

        public override bool SetWorldMatrix(BaseEntity baseEntity)
        {
            Bounds = baseEntity.Bounds;

            // The model is tilted 50 degrees about Y and then spun in the game plane by
            // GamePlaneAngle about Z. The zero-degree rotations in the product are identity terms.
            // The result is scaled to 0.65 and pushed 0.5 units back in Z, and facing right adds a
            // 180 degree turn about Y.
            Matrix rot = Matrix.CreateRotationY(MathHelper.ToRadians(50.0f)) *
            Matrix.CreateRotationZ(MathHelper.ToRadians(0.0f)) *
            Matrix.CreateRotationX(0) * Matrix.CreateRotationX
            (MathHelper.ToRadians(0.0f)) * Matrix.CreateRotationZ(GamePlaneAngle);

            float s = 0.65f;

            if (Facing == Facing.Left)
            {
                worldMatrix = Matrix.CreateScale(s, s, s) * rot *
                Matrix.CreateTranslation(Position + new Vector3(0, 0, -0.50f));
            }
            else
            {
                worldMatrix = Matrix.CreateScale(s, s, s) * rot *
                    Matrix.CreateRotationY(MathHelper.ToRadians(180.0f)) *
                    Matrix.CreateTranslation(Position + new Vector3(0, 0, -0.50f));
            }

            return true;
        }
    }
    /// <summary>
    /// State falls into three linked groups. The alpha fields (TargetAlpha, StartAlpha, Alpha,
    /// LastAlpha, LastTargetAlpha) are driven by AlphaTimer and AlphaFreezeTimer. The steering
    /// fields (TargetAngle, GamePlaneAngle, bAlt, Speed, ThinkTimer) are used while swimming. The
    /// attack fields (AttackPath, CurrentAttackDelta, AttackSpeedDelta, Target) hold the current
    /// dive.
    /// </summary>
    public class Clammy : BaseBaddieEntity
    {
        public Timer AlphaTimer = new Timer();
        public Timer AlphaFreezeTimer = new Timer();
        public bool bDetected = false;
        public bool bOnRoof = true;
        /// <summary>
        /// Distance moved per update along GamePlaneAngle while swimming, and also a factor in the
        /// turn rate.
        /// </summary>
        public float Speed = 0.12f;
        float LastTargetAlpha = 0;
        public float Alpha = 0;
        public float TargetAlpha = 0;
        public float LastAlpha = 0;
        float StartAlpha = 0;
        public bool Seen = false;
        /// <summary>
        /// Base milliseconds between heading choices; each think adds a further 0 to 499 ms.
        /// </summary>
        public float ThinkDelay = 5300;
        public ClammyState State = ClammyState.Waiting;
        public Timer ThinkTimer = new Timer();

        public bool bAlt = false;
        public float TargetAngle = 0;

        Timer DontTurnTimer = new Timer();
        public bool bLostTarget = false;

        private static readonly Random rand = new Random();

        /// <summary>
        /// Count of AntiBac hits left. Create overwrites the 40 with Tweakables.ClammyHealth, and
        /// death comes only when it goes below zero, so a value of 40 takes 41 hits.
        /// </summary>
        private int Life = 40;

        public Clammy(AnimatedInstance Instance) : base(Instance)
        {
            // Sets a 16 ms invincibility window after each damaging hit and a 350 ms alpha fade.
            InvincibleTimer.MillisecondsUntilExpire = 16;
            AlphaTimer.MillisecondsUntilExpire = 350;
        }

        /// <summary>
        /// Picks a new heading toward the captain. The horizontal gap is tripled so sideways travel
        /// dominates, and the aim point is 5 to 7 units above him. Half the time it also flips
        /// bAlt, which reverses the turn direction Update chooses.
        /// </summary>
        public void Explore()
        {
            Vector2 vec;
            vec.X = (Captain.Get().Position.X - Position.X) * 3;
            vec.Y = Captain.Get().Position.Y - Position.Y + 5 + rand.Next(3);
            GetTargetAngle(vec);
            if (rand.Next(2) == 0)
                bAlt = !bAlt;
        }

        public void Dying()
        {
        }
        /// <summary>
        /// Turns the vector into TargetAngle from the arctangent of X over Y plus a per-quadrant
        /// offset; results can exceed 2π and are wrapped by Update. For (3, 3): atan(1) = π/4, and
        /// the first branch gives 2π − π/4 + π/2 = 9π/4, which wraps to π/4. When either component
        /// is exactly zero, no branch runs and the raw arctangent is kept.
        /// </summary>
        private void GetTargetAngle(Vector2 vec)
        {
            TargetAngle = (float)Math.Atan(vec.X / vec.Y);

            if (vec.X > 0 && vec.Y > 0)
            {
                TargetAngle = (MathHelper.Pi * 2) - TargetAngle;
                TargetAngle += MathHelper.PiOver2;
            }
            if (vec.X > 0 && vec.Y < 0)
            {
                TargetAngle = (MathHelper.Pi * 2) - TargetAngle;
                TargetAngle -= MathHelper.PiOver2;
                TargetAngle -= MathHelper.PiOver2;
            }
            if (vec.X < 0 && vec.Y < 0)
            {
                TargetAngle = (MathHelper.Pi * 2) - TargetAngle;
                TargetAngle -= MathHelper.PiOver2;
            }
            if (vec.X < 0 && vec.Y > 0)
            {
                TargetAngle = (MathHelper.Pi * 2) - TargetAngle;
                TargetAngle += MathHelper.PiOver2;
            }
        }

        /// <summary>
        /// Builds a four-point dive: from the current spot, through the midpoint raised 6 units, to
        /// 8 units above the target and finally 2 units below it. Every point after the first uses
        /// the target's depth.
        /// </summary>
        public override void GenerateAttackPath()
        {
            CurrentAttackDelta = 0;

            if (Target == null)
            {
                bool found = false;
                if (PrivatesHelper.Privates.Count > 0)
                {
                    foreach (Private priv in PrivatesHelper.Privates)
                    {
                        if (priv.bTargeted == false && !priv.Dead && !priv.SuperDead)
                        {
                            found = true;
                        }
                    }
                }

                // When at least one untargeted living private exists, the pick is the first
                // private one time in three, otherwise a random private 23 times in 24, otherwise
                // the captain. That works out to about 33%, 64% and 3%. found only gates this
                // choice; the private itself is picked by index alone.
                if (PrivatesHelper.Privates.Count > 0 && found == true)
                {
                    if (rand.Next(3) == 0)
                    {
                        Target = PrivatesHelper.Privates[0];
                    }
                    else if (rand.Next(24) != 0)
                    {
                        Target = PrivatesHelper.Privates[rand.Next(PrivatesHelper.Privates.Count)];
                    }
                    else
                    {
                        Target = PrivatesHelper.Captain;
                    }
                }
                else
                {
                    Target = PrivatesHelper.Captain;
                }
            }
            // A dead captain is never attacked. The method then returns without building a path or
            // setting Attacking.
            if (Target == PrivatesHelper.Captain && Target.Dead)
                Target = null;

            if (Target == null)
              return;

            // Marks the target so PrivateDirectlyBelow and the found test skip it; FollowPath
            // clears the mark when the path ends.
            Target.bTargeted = true;

            AttackPath.Clear();

            Vector2 Diff = (Vector2)Position;
            Diff += (Target.Position - (Vector2)Position) / 2.0f;

            AttackPath.AddPoint(new Vector3(Position.X, Position.Y, Depth));
            AttackPath.AddPoint(new Vector3(Diff.X, Diff.Y + 6, Target.Depth));
            AttackPath.AddPoint(new Vector3(Target.Position.X, Target.Position.Y + 8, Target.Depth));
            AttackPath.AddPoint(new Vector3(Target.Position.X, Target.Position.Y - 2, Target.Depth));

            AttackPath.Quick = true;

            AttackPath.RecalculateTangents();

            Attacking = true;
            Seen = true;
            base.GenerateAttackPath();

            // Set after the base call, so the dive advances 0.01 per FollowPath update and takes
            // about 100 updates.
            AttackSpeedDelta = 0.01f;
        }

        /// <summary>
        /// Called each update while Attacking to keep the path's end 2 units below the moving
        /// target. Each call has a 1 in 100 chance to set bLostTarget, after which the end stops
        /// tracking. Within this class only GenerateCeilingAttackPath clears it.
        /// </summary>
        public void AdjustAttackPath()
        {
            if (bLostTarget)
                return;

            if (Target == null)
                return;

            if (rand.Next(100) == 0)
                bLostTarget = true;

            AttackPath.EditLastPoint(new Vector3(Target.Position.X, Target.Position.Y - 2, Target.Depth));
            AttackPath.Quick = true;

            AttackPath.RecalculateTangents();
        }
        /// <summary>
        /// Builds a straight two-point drop from the roof to 1 unit above the target. Update sets
        /// AttackSpeedDelta to 0.1 before calling this, so the drop takes roughly 10 updates.
        /// </summary>
        public void GenerateCeilingAttackPath()
        {
            CurrentAttackDelta = 0;

            if (Target == null)
            {
                Target = PrivatesHelper.Privates[rand.Next(PrivatesHelper.Privates.Count)];
            }

           AttackPath.Clear();

            Vector2 Diff = (Vector2)Position;
            Diff += (Target.Position - (Vector2)Position) / 2.0f;

            AttackPath.AddPoint(new Vector3(Position.X, Position.Y, Depth));
            AttackPath.AddPoint(new Vector3(Target.Position.X, Target.Position.Y + 1, Target.Depth));

            AttackPath.Quick = true;

            AttackPath.RecalculateTangents();

            Attacking = true;
            bLostTarget = false;
            base.GenerateAttackPath();
        }

        /// <summary>
        /// FaceLeft and FaceRight only set TargetAngle (π/2 and −π/2); the swim steering turns
        /// GamePlaneAngle toward it over later updates.
        /// </summary>
        public override void FaceLeft()
        {
            TargetAngle = MathHelper.PiOver2;
        }

        public override void FaceRight()
        {
            TargetAngle = -MathHelper.PiOver2;
        }

        /// <summary>
        /// Advances CurrentAttackDelta by AttackSpeedDelta and moves the clammy to the interpolated
        /// path point. The next step's point gives Velocity (ten times the step, with Y flipped)
        /// and GamePlaneAngle. Once the delta passes 1 the attack ends: the target mark is cleared,
        /// Attacking drops and the ground anchor is released.
        /// </summary>
        public override void FollowPath()
        {
            // With no target the attack ends at once, with the delta forced to 1.
            if (Target == null)
            {
                CurrentAttackDelta = 1;
                Attacking = false;
                AttackPath.Clear();
                return;
            }
            Target.bTargeted = true;

            CurrentAttackDelta += AttackSpeedDelta;

            if (CurrentAttackDelta > 1)
            {
                Target.bTargeted = false;
                CurrentAttackDelta = 1;
                Attacking = false;
                GroundAnchor.Anchored = false;
                AttackPath.Clear();
                return;
            }

            Vector3 newPos = AttackPath.Interpolate(CurrentAttackDelta);
            Vector3 nextPos = AttackPath.Interpolate(CurrentAttackDelta + AttackSpeedDelta);

            Position.X = newPos.X;
            Position.Y = newPos.Y;
            Depth = newPos.Z;

            Vector3 Sub = newPos - nextPos;
            Vector2 Velocity2 = new Vector2(Sub.X, Sub.Y);

            Velocity = -Velocity2 * 10;
            Velocity.Y = -Velocity.Y;

            // Skipped for a zero step, where Normalize would divide by zero; the previous angle is
            // kept.
            if (Velocity2 != Vector2.Zero)
            {
                Velocity2.Normalize();
                // Gives the step's heading in the cos/sin convention the swim code uses. Moving
                // along +X gives Velocity2 = (−1, 0), and atan2(−1, 0) + π/2 = 0. Moving along +Y
                // gives (0, −1), and atan2(0, 1) + π/2 = π/2.
                GamePlaneAngle = (float)Math.Atan2(Velocity2.X, -Velocity2.Y) + MathHelper.PiOver2;
            }

            SplinePoint = newPos;
        }

        /// <summary>
        /// Runs in a fixed order: roof ambush check, attack tracking and bite handling, then
        /// visibility, state changes, swim steering and the on-screen test that gates the instance
        /// update. Terminator camera mode skips everything from visibility on.
        /// </summary>
        public override void Update(GameTime time)
        {
            // Saved before this update's alpha change so the 0.2 threshold check below can detect
            // an upward crossing.
            LastAlpha = Alpha;

            MakeBoundingBox();

            // Ambush: while waiting on the roof, the first untargeted private within 1 unit
            // horizontally below starts the drop. The drop registers this attack with the AI
            // director and switches the state to Swimming.
            if (State == ClammyState.Waiting && bOnRoof)
            {
                Private priv = PrivateDirectlyBelow();

                if (priv != null)
                {
                    Target = priv;
                    State = ClammyState.Swimming;
                    Instance.PlayAnim("Fly");
                    Attacking = true;
                    AIDirector.Instance.AddAttack(this);
                    bOnRoof = false;
                    Seen = true;
                    AttackSpeedDelta = 0.1f;
                    GenerateCeilingAttackPath();
                }

            }

            if (Attacking)
            {
                AdjustAttackPath();
            }

            if (Target != null)
            {
                if (Instance.Anim == "Attack")
                {
                    // Within 5.8 units during the bite, alpha is raised to at least 0.6 and frozen
                    // for 500 ms, so the gun-aim calculation below cannot lower it.
                    Vector2 Distance = Position - (Vector2)Target.Position;
                    if (Distance.Length() < 5.8f && !AlphaFreezeTimer.Running)
                    {
                        if (Alpha < 0.6f)
                            TargetAlpha = 0.6f;

                        AlphaFreezeTimer.MillisecondsUntilExpire = 500;
                        AlphaFreezeTimer.Start();
                    }
                }

                if (Instance.Anim == "Attack")
                {
                    Vector2 Distance = Position - (Vector2)Target.Position;
                    // Within 3.8 units the bite applies on every update spent in range. Health
                    // drops only when Target.Hit(false) returns true, while both sounds play
                    // regardless.
                    if (Distance.Length() < 3.8f)
                    {
                        if (Target.Hit(false))
                        {
                            Target.Health -= PrivatesHelper.Tweakables.ClammyDamage;
                        }
                        AudioManager.Instance.PlaySound("CLAMMY_bite");
                        AudioManager.Instance.PlaySound("CLAMMY_suck");
                    }
                }
                // The attack animation starts once a fifth of the path is done.
                if (Attacking && Instance.Anim != "Attack" && CurrentAttackDelta > 0.2f)
                {
                    Instance.PlayAnim("Attack");
                }
                else if (State == ClammyState.Swimming && Instance.Anim != "Fly" && !Attacking && Target != null)
                {
                    // After an attack has ended while swimming, the target is released and the
                    // swim animation resumes, with DontTurnTimer restarted for 400 ms.
                    Target.bTargeted = false;
                    Target = null;

                    DontTurnTimer.Reset();
                    Instance.PlayAnim("Fly");
                    DontTurnTimer.MillisecondsUntilExpire = 400;
                    DontTurnTimer.Start();

                    ThinkTimer.Reset();
                    Instance.PlayAnim("Fly");
                }
            }


            // In Terminator camera mode everything after this is skipped: no fade, no steering, no
            // on-screen test and no instance update.
            if (Camera.Instance.Mode == IxvaZa.Graphics.CameraMode.Terminator)
                return;

            if (!AlphaFreezeTimer.Running)
            {
                // Remembers the old target so the change check below can restart the fade.
                LastTargetAlpha = TargetAlpha;

                // Visibility from the captain's gun starts with f, the cosine between the gun
                // direction and the direction to the clammy, which must exceed 0.5 (within 60
                // degrees). f is mapped to 0..1, boosted by 1.2 above 0.5 or halved below it, then
                // scaled by closeness within 14 units. Example: f = 0.9 gives 0.8, then 0.96; at
                // distance 7 this becomes 0.96 × 0.5 × 2 = 0.96, at 10.5 it is 0.48, and beyond 14
                // it is 0.
                Vector3 GunPos = Captain.Get().GunPos;
                Vector3 GunDir = Captain.Get().GunDir;
                Vector3 Dir = Instance.Position - GunPos;

                Dir.Normalize();
                GunDir.Normalize();

                float difference = (Position - new Vector2(GunPos.X, GunPos.Y)).Length();

                float f = 0;
                Vector3.Dot(ref GunDir, ref Dir, out f);

                if (f > 0.5f)
                    TargetAlpha = (f - 0.5f) * 2;
                else
                    TargetAlpha = 0;

                if (TargetAlpha > 0.5f)
                    TargetAlpha *= 1.2f;
                else
                    TargetAlpha *= 0.5f;

                if (difference > 14)
                    TargetAlpha = 0;
                else
                {
                    TargetAlpha *= (1 - (difference / 14f));
                    TargetAlpha *= 2;

                    if (TargetAlpha > 1)
                        TargetAlpha = 1;
                }
            }

            // A new target restarts the 350 ms fade from the current alpha.
            if (LastTargetAlpha != TargetAlpha)
            {
                LastTargetAlpha = TargetAlpha;
                StartAlpha = Alpha;
                AlphaTimer.Start();
            }

            // Frozen periods and jumps larger than 0.3 blend from StartAlpha using
            // AlphaTimer.Delta; smaller changes snap straight to the target.
            if (AlphaFreezeTimer.Running || Math.Abs(StartAlpha - TargetAlpha) > 0.3f)
                Alpha = MathHelper.Lerp(StartAlpha, TargetAlpha, AlphaTimer.Delta);
            else
                Alpha = TargetAlpha;

            Instance.DrawWithMap = false;

            // The first time alpha passes 0.5, a scream plays and the clammy is marked seen; a
            // separate scream plays on every rise through 0.2.
            if (Seen == false && Alpha > 0.5f)
            {
                AudioManager.Instance.PlaySound("GONHORREA_scream");
                Seen = true;
            }

            // Being clearly visible also wakes a waiting clammy, even one still on the roof,
            // without starting an attack; the ambush check then no longer runs.
            if (State == ClammyState.Waiting && Alpha > 0.8f)
            {
                State = ClammyState.Swimming;
                Instance.PlayAnim("Fly");
            }

            if (Alpha >= 0.2f && LastAlpha < 0.2f)
            {
                AudioManager.Instance.PlaySound("GONHORREA_scream");
            }

            if (State == ClammyState.Swimming && Position.Y < Captain.Get().Position.Y + 3f)
            {
                ThinkTimer.Reset();
            }

            if(State == ClammyState.Swimming && !Attacking)
            {
                Instance.PlayAnim("Fly");
                // Both angles are wrapped into −π..π before they are compared.
                while (TargetAngle > Math.PI)
                    TargetAngle -= MathHelper.Pi * 2;
                while (TargetAngle < -Math.PI)
                    TargetAngle += MathHelper.Pi * 2;
                while (GamePlaneAngle > Math.PI)
                    GamePlaneAngle -= MathHelper.Pi * 2;
                while (GamePlaneAngle < -Math.PI)
                    GamePlaneAngle += MathHelper.Pi * 2;
                if (Position.Y < Captain.Get().Position.Y + 3f)
                {
                    ThinkTimer.Reset();
                }
                // A new heading comes from Explore when ThinkTimer has expired or is not running;
                // the timer is then rearmed for 5300 to 5799 ms.
                if (ThinkTimer.Expired || !ThinkTimer.Running)
                {
                    Explore();
                    ThinkTimer.Reset();
                    ThinkTimer.MillisecondsUntilExpire = ThinkDelay + rand.Next(500);
                    ThinkTimer.Start();
                }
                float Start = GamePlaneAngle;
                bool bAdd = false;
                // bAdd picks the turn direction by comparing the direct gap with (π −
                // GamePlaneAngle) + TargetAngle; bAlt then inverts the choice.
                if (Math.Abs(TargetAngle - GamePlaneAngle) < Math.Abs((Math.PI - GamePlaneAngle) + TargetAngle))
                {
                    bAdd = true;
                }
                if (bAlt == true) bAdd = bAdd == true ? false : true;


                // At default Speed, the turn step is π/24 × 0.6 ≈ 0.079 rad per update while less
                // than 3 units above the captain, and π/24 × 0.36 ≈ 0.047 rad higher up.
                if (Position.Y < Captain.Get().Position.Y + 3f)
                {
                    if ((GamePlaneAngle > TargetAngle && bAdd == true) ||
                        ((GamePlaneAngle < TargetAngle && bAdd == false)))
                        GamePlaneAngle -= (MathHelper.Pi / 24f) * (Speed * 5);
                    else if ((GamePlaneAngle < TargetAngle && bAdd == true) ||
                             (GamePlaneAngle > TargetAngle && bAdd == false))
                        GamePlaneAngle += (MathHelper.Pi / 24f) * (Speed * 5);
                }
                else
                {
                    if ((GamePlaneAngle > TargetAngle && bAdd == true) ||
                        ((GamePlaneAngle < TargetAngle && bAdd == false)))
                        GamePlaneAngle -= (MathHelper.Pi / 24f) * (Speed * 3);
                    else if ((GamePlaneAngle < TargetAngle && bAdd == true) ||
                             (GamePlaneAngle > TargetAngle && bAdd == false))
                        GamePlaneAngle += (MathHelper.Pi / 24f) * (Speed * 3);
                }
                // Keeps an increasing turn from passing TargetAngle; decreasing turns are not
                // clamped here.
                if (Start < TargetAngle && GamePlaneAngle > TargetAngle)
                    GamePlaneAngle = TargetAngle;


                // Moves Speed units (0.12 by default) along the heading each update.
                Position.X += (float)Math.Cos(GamePlaneAngle) * Speed;
                Position.Y += (float)Math.Sin(GamePlaneAngle) * Speed;
            }

            // Frustum test on the bounds from MakeBoundingBox. Off-screen clammies still run their
            // logic but skip the alpha copy and Instance.Update.
            Instance.bOnScreen = Camera.Instance.BoundingFrustum.Contains(new BoundingBox(Bounds.Lo, Bounds.Hi)) != ContainmentType.Disjoint;
            if (Instance.bOnScreen)
            {
                Instance.Alpha = Alpha;
                Instance.Update(time);
            }
        }

        /// <summary>
        /// Returns the first private in list order that is lower, within 1 unit in X and not
        /// already targeted, or null.
        /// </summary>
        public Private PrivateDirectlyBelow()
        {
            foreach (Private p in PrivatesHelper.Privates)
            {
                if (p.Position.Y < Position.Y && Math.Abs(p.Position.X - Position.X) < 1 && !p.bTargeted)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Reports true only while swimming.
        /// </summary>
        public override bool CanBeAIDirected()
        {
            return State == ClammyState.Swimming;
        }

        /// <summary>
        /// Copies the entity's position, depth and heading onto the instance before drawing. The
        /// cast needs the ClammyAnimatedInstance that Create supplies. The hit tint is cleared once
        /// ColourAddClear expires.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Instance.Position.X = Position.X;
            Instance.Position.Y = Position.Y;
            Instance.Position.Z = Depth;
            ((ClammyAnimatedInstance)Instance).GamePlaneAngle = GamePlaneAngle;

            if (ColourAddClear.Expired)
                Instance.ColourAdd = Vector4.Zero;

            base.Draw(gameTime);
        }

        /// <summary>
        /// Offsets each axis by a random amount, in steps of 0.001, between −Max/2 and just under
        /// Max/2. For Max 0.2 that is rand.Next(200)/1000 − 0.1, giving −0.1 to 0.099.
        /// </summary>
        public Vector3 AddRandom(Vector3 Position, float Max)
        {
            Position.X += (rand.Next((int)(Max * 1000)) / 1000f - (Max / 2f));
            Position.Y += (rand.Next((int)(Max * 1000)) / 1000f - (Max / 2f));
            Position.Z += (rand.Next((int)(Max * 1000)) / 1000f - (Max / 2f));

            return Position;
        }

        /// <summary>
        /// Every hit outside the invincibility window reveals the clammy (alpha target 1, frozen
        /// for 1000 ms) and returns true. Only AntiBac ammo draws blood, costs a Life point, starts
        /// the 16 ms invincibility and flashes the tint for 50 ms. Returns false while invincible.
        /// </summary>
        public override bool Shot(Vector3 pos, AmmoType Type)
        {
            if (InvincibleTimer.Running == false || InvincibleTimer.Expired == true)
            {
                TargetAlpha = 1;
                AlphaFreezeTimer.MillisecondsUntilExpire = 1000;
                AlphaFreezeTimer.Start();
                if (Type != AmmoType.AntiBac)
                    return true;

                Manager.Instance.ParticleSystems[(int)ParticleSystems.ClammyBlood].AddParticle(AddRandom(new Vector3(Position, 0), 0.2f), new Vector3(0));
                Manager.Instance.ParticleSystems[(int)ParticleSystems.ClammyBlood].AddParticle(AddRandom(new Vector3(Position, 0), 0.2f), new Vector3(0));

                Life--;
                InvincibleTimer.Start();
                Instance.ColourAdd = new Vector4(1, 0.6f, 0.5f, 1);
                ColourAddClear.MillisecondsUntilExpire = 50;
                ColourAddClear.Start();

                // On death the target is released and 500 points are scored with a floating label.
                // The entity is removed from the map, 60 blood particles are spawned, and shooting
                // and streaming are turned off.
                if (Life < 0)
                {
                    StreamEnabled = false;
                    if (Target != null)
                        Target.bTargeted = false;
                    InGameScore.Instance.AddScore(500);
                    IxvaZa.Map.Manager.Instance.Remove(this);
                    Killed = true;
                    InGameScore.Instance.ScoreFloatyList.Add(new InGameScore.ScoreFloaty(500, new Vector3(Position, Depth), Color.Yellow));

                    AudioManager.Instance.PlaySound("spermsplat");
                    AudioManager.Instance.PlaySound("SPERM_explode2");
                    for (int i = 0; i < 10; i++)
                    {
                        Manager.Instance.ParticleSystems[(int)ParticleSystems.ClammyBlood].AddParticle(AddRandom(new Vector3(Position, 0), 0.2f), new Vector3(0));
                        Manager.Instance.ParticleSystems[(int)ParticleSystems.ClammyBlood].AddParticle(AddRandom(new Vector3(Position, 0), 0.2f), new Vector3(0));
                        Manager.Instance.ParticleSystems[(int)ParticleSystems.ClammyBlood].AddParticle(AddRandom(new Vector3(Position, 0), 0.2f), new Vector3(0));
                        Manager.Instance.ParticleSystems[(int)ParticleSystems.ClammyBlood].AddParticle(AddRandom(new Vector3(Position, 0), 0.2f), new Vector3(0));
                        Manager.Instance.ParticleSystems[(int)ParticleSystems.ClammyBlood].AddParticle(AddRandom(new Vector3(Position, 0), 0.2f), new Vector3(0));
                        Manager.Instance.ParticleSystems[(int)ParticleSystems.ClammyBlood].AddParticle(AddRandom(new Vector3(Position, 0), 0.2f), new Vector3(0));
                    }
                    TestPrivateBoast(Type);
                    IsShootable = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The state is read before the base data, matching the order in which Serialize writes it.
        /// </summary>
        public override void ReadStream(System.IO.BinaryReader stream)
        {
            State = (ClammyState)stream.ReadInt32();

            base.ReadStream(stream);
        }

        public override void Serialize(System.IO.BinaryWriter stream)
        {
            stream.Write((int)State);

            base.Serialize(stream);
        }

        /// <summary>
        /// Pairs the entity with its own draw instance, makes AntiBac its weak ammo, turns
        /// collision off, starts the heading at 180 degrees and takes Life from Tweakables.
        /// </summary>
        public static Clammy Create()
        {
            ClammyAnimatedInstance Inst = new ClammyAnimatedInstance();
            Inst.Create("Characters/Chlamydia");
            Inst.PlayAnim("StandIdle");
            Inst.bInterpolateFrames = false;
            Inst.SharedInstance = false;
            Inst.DrawMulti = true;

            Clammy Clam = new Clammy(Inst);
            Clam.AmmoWeakType = (int)AmmoType.AntiBac;
            Clam.CollisionEnabled = false;
            Clam.GamePlaneAngle = MathHelper.ToRadians(180);

            Clam.Life = PrivatesHelper.Tweakables.ClammyHealth;

            return Clam;
        }
    }
}
