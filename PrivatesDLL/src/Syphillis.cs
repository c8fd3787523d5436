/*
 * Runs one enemy as a state machine driven by Update each frame. It waits Unsighted until the
 * captain comes within 20 units, hunts by running toward the captain, and within Range switches to
 * Coughing, which spits projectiles on a timer. When coughing ends it turns invisible for a second
 * and reappears 4 to 10 units to either side of the captain. Shot takes damage only from AntiBac
 * ammo and, when Life falls below zero, awards score and starts the death. FollowPath and
 * GenerateAttackPath supply a leap along a three-point spline that moves away from the captain.
 */
using System;
using System.Collections.Generic;
using IxvaZa;
using IxvaZa.Audio;
using IxvaZa.Graphics;
using IxvaZa.Utility;
using IxvaZa.Maths;
using KiloWatt.Base.Physics;
using KiloWatt.Base.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Audio = IxvaZa.Audio;

namespace Privates
{
    public class Syphillis : WalkingGameEntity
    {
        public enum SyphillisState
        {
            Unsighted,
            Spawning,
            Hunting,
            Coughing,
            Dying,
            Jumping,
            Invisible,
        }

        public SyphillisState State = SyphillisState.Unsighted;

        private static readonly Random rand = new Random();
        /// <summary>
        /// Distance to the captain at which hunting turns into coughing; Create adds 0 to 3 to it.
        /// </summary>
        public int Range = 8;
        private float size = 0.3F;
        private Timer CoughTimer = new Timer();
        public float Speed = 0.15F;
        /// <summary>
        /// Default only; Create replaces it with the tweakable health value.
        /// </summary>
        public int Life = 1400;
        public Vector2 DyingPos;

        public float ThinkDelay = 1300;
        public Timer ThinkTimer = new Timer();

        Timer CoughFireTimer = new Timer();
        public Timer TurnTimer = new Timer();

        public float TargetAngle;
        public bool LatchedOn = false;

        Timer InvisibleTimer = new Timer();

        public Syphillis(AnimatedInstance Instance)
            : base(Instance)
        {

        }

        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Ground slope is ignored, so the body keeps a fixed lean of -80 when facing left or 70
        /// when facing right.
        /// </summary>
        public override void SetPreferredFacingAngle()
        {
            Instance.IgnoreGroundAngle = true;
            if (Instance.Facing == IxvaZa.Graphics.Facing.Left)
            {
                TargetFacingAngle = -80;
            }
            else
            {
                TargetFacingAngle = 70;
            }
        }

        public static void CreateTemplates()
        {

        }

        public static void UpdateTemplates(GameTime gameTime)
        {

        }

        public void Explore()
        {

        }

        public void Dying()
        {

        }

        /// <summary>
        /// The box spans 1.2 times the X scale to each side of Position and 4 times the Y scale
        /// upward, with a fixed depth range of -5 to 5.
        /// </summary>
        public override void MakeBoundingBox()
        {
            Bounds = new AABB(new Vector3((Vector2)Position, 0), new Vector3((Vector2)Position, 0));
            Bounds.Include(new Vector3((Vector2)Position - new Vector2(1.2F * Instance.Scale.X, 0), 0));
            Bounds.Include(new Vector3((Vector2)Position + new Vector2(1.2F * Instance.Scale.X, 0), 0));
            Bounds.Include(new Vector3((Vector2)Position + new Vector2(0, 4 * Instance.Scale.Y), 0));
            Bounds.Lo.Z = -5;
            Bounds.Hi.Z = 5;
        }

        public override void Update(GameTime time)
        {
            if (State == SyphillisState.Unsighted)
            {
                // Sighting is blocked while the letterbox is on, so the enemy stays idle during a
                // letterboxed sequence.
                if ((Captain.Get().Instance.Position - Instance.Position).Length() < 20 && !Manager.Instance.Letterbox)
                {
                    State = SyphillisState.Hunting;
                }
            }
            
            // Smoke is emitted every frame in every state; the X velocity lies in -0.5 to 0.95 and
            // the Y velocity in 0.5 to 1.45.
            Manager.Instance.ParticleSystems[(int)Manager.ParticleTypes.Smoke].AddParticle(AddRandom(Instance.Position, 4), new Vector3((float)rand.Next(-10, 20) / 20, (float)rand.Next(10, 30) / 20, 0));

            // While the teleport-in animation plays, only the animation advances, which delays
            // hunting until it hands over to Idle.
            if (Instance.Anim == "TeleportIn")
            {
                Instance.Update(time);
                return;
            }

            if (State == SyphillisState.Invisible && !InvisibleTimer.Expired)
            {
                Instance.Alpha = 0;
                Instance.Update(time);
                return;
            }
            else if (State == SyphillisState.Invisible && InvisibleTimer.Expired)
            {
                // Reappearing picks a side at random, then an X of 4 to 9 units from the captain
                // because Next excludes its upper bound; with the captain at X 20 this gives 10 to
                // 15 on the left or 24 to 29 on the right.
                float PosX = 0;

                if (rand.Next(2) == 0)
                {
                    PosX = rand.Next((int)(Captain.Get().Position.X - 10), (int)(Captain.Get().Position.X - 4));
                }
                else
                {
                    PosX = rand.Next((int)(Captain.Get().Position.X + 4), (int)(Captain.Get().Position.X + 10));
                }

                PlaceOnClosestYFloor(PosX);
                IsShootable = true;
                Visible = true;
                Audio.AudioManager.Instance.PlaySound("syphteleport");
                Instance.Alpha = 1;
                // Instance.Position is synced here because this path returns before Draw would
                // normally sync it from Position.
                Instance.Position = new Vector3((Vector2)Position, Depth);
                for (int i = 0; i < 150; i++)
                {
                    Manager.Instance.ParticleSystems[(int)Manager.ParticleTypes.SmokeTeleport].AddParticle(AddRandom(Instance.Position + new Vector3(0, 2, 0), 3), new Vector3((float)rand.Next(-10, 20) / 20, (float)rand.Next(10, 30) / 20, 0));
                }
                Instance.PlayAnimUnlooped("TeleportIn", "Idle");
                State = SyphillisState.Hunting;
                Instance.Update(time);
                return;

                
            }


            // The turn interval is reset to 5 seconds on every frame; the timer itself is started
            // only when it is not already running.
            TurnTimer.MillisecondsUntilExpire = 5000;

            if( Camera.Instance.Mode == CameraMode.DeathView )
                return;

            // After more than 6 seconds off the ground, the enemy is snapped to the nearest floor
            // and forced back to hunting, which ends any jump or attack.
            if (GroundAnchor.TimeSinceAnchored > 6000)
            {
                PlaceOnClosestYFloor(Position.X);
                Jumping = false;
                Attacking = false;
                State = SyphillisState.Hunting;
            }

            if (GroundAnchor.Anchored)
            {
                Jumping = false;
            }

            if (Jumping)
            {
                if (Instance.Facing == Facing.Left)
                {
                    Velocity.X = -0.1F;
                }
                else
                {
                    Velocity.X = 0.1F;
                }

                ContinueJump();
            }
            else if (GroundAnchor.Anchored)
            {
                if (State == SyphillisState.Jumping)
                {
                    State = SyphillisState.Hunting;
                }


                if (State == SyphillisState.Hunting)
                {

                    // Facing is re-aimed at the captain only when the turn timer has expired, so
                    // between checks it keeps running in the old direction.
                    if (TurnTimer.Expired)
                    {
                        if (Captain.Get().Position.X > Position.X)
                        {
                            Instance.Facing = Facing.Right;
                        }
                        else
                        {
                            Instance.Facing = Facing.Left;
                        }
                    }
                    
                    Instance.PlayAnim("Run");
                    if (Instance.Facing == Facing.Left)
                    {
                        GroundAnchor.Move(-0.08f);
                    }
                    else
                    {
                        GroundAnchor.Move(0.08f);
                    }
                }
            }

            if (!TurnTimer.Running)
            {
                TurnTimer.Start();
            }



            if (State == SyphillisState.Coughing)
            {
                // While coughing, a spit fires every 700 ms, because the fire timer is reset after
                // each shot; in a 2900 ms cough that is four spits.
                if (CoughFireTimer.Expired)
                {
                    Spit();
                    Instance.PlayAnimUnlooped("Teleport", "Idle");
                    CoughFireTimer.Reset();
                }

                // Unlike hunting, coughing tracks the captain on every frame.
                if (Captain.Get().Position.X > Position.X)
                {
                    Instance.Facing = Facing.Right;
                }
                else
                {
                    Instance.Facing = Facing.Left;
                }
                
                // When the cough ends the enemy hides for 1000 ms and cannot be shot, and the
                // Invisible branch above then teleports it.
                if (CoughTimer.Expired)
                {
                    State = SyphillisState.Invisible;
                    
                    InvisibleTimer.MillisecondsUntilExpire = 1000;
                    IsShootable = false;
                    InvisibleTimer.Start();
                    Visible = false;

                    Audio.AudioManager.Instance.PlaySound("syphteleport");
                    
                    for (int i = 0; i < 150; i++)
                    {
                        Manager.Instance.ParticleSystems[(int)Manager.ParticleTypes.SmokeTeleport].AddParticle(AddRandom(Instance.Position + new Vector3(0, 2, 0), 3), new Vector3((float)rand.Next(-10, 20) / 20, (float)rand.Next(10, 30) / 20, 0));
                    }
                    
                }

            }

            if (State == SyphillisState.Hunting)
            {
                // Coughing needs no ground contact, so a hunting enemy within Range starts
                // coughing even in mid-jump.
                if ((Captain.Get().Position - Position).Length() < Range)
                {
                    State = SyphillisState.Coughing;
                    Instance.PlayAnim("Cough");
                    CoughTimer.MillisecondsUntilExpire = 2900;
                    CoughTimer.Start();
                    CoughFireTimer.MillisecondsUntilExpire = 700;
                    CoughFireTimer.Start();
                    Audio.AudioManager.Instance.PlaySound("syph_projectile");
                }
                else if (rand.Next(800) == 0)
                {
                    Audio.AudioManager.Instance.PlaySound("syph_cough");
                }
            }


            base.Update(time);
        }

        public override void FollowPath()
        {
            // Each call advances along the spline by AttackSpeedDelta; once past 1 the attack
            // ends, ground contact is dropped so the enemy falls, and the path is cleared for the
            // next attack.
            CurrentAttackDelta += AttackSpeedDelta;

            if (CurrentAttackDelta > 1)
            {
                CurrentAttackDelta = 1;

                Attacking = false;
                GroundAnchor.Anchored = false;
                AttackPath.Clear();
                return;
            }
            
            Vector3 v = AttackPath.Interpolate(CurrentAttackDelta);
            // A second sample one step ahead gives the direction of travel, scaled by 10 into a
            // velocity with Y flipped.
            Vector3 n = AttackPath.Interpolate(CurrentAttackDelta + AttackSpeedDelta);

            Position.X = v.X;
            Position.Y = v.Y;
            Depth = v.Z;

            Vector3 diff = v - n;
            Vector2 xy = new Vector2(diff.X, diff.Y);
            Velocity = -xy * 10;
            Velocity.Y = -Velocity.Y;

            // Zero horizontal velocity counts as facing left.
            if (Velocity.X > 0)
            {
                Instance.Facing = Facing.Right;
            }
            else
            {
                Instance.Facing = Facing.Left;
            }


            if (xy != Vector2.Zero)
            {
                xy.Normalize();
                // The body angle follows the step direction; a step of (1,0) gives atan2(1,0) plus
                // pi/2, which is pi.
                GamePlaneAngle = (float)Math.Atan2(xy.X, -xy.Y) + (float)(Math.PI / 2);
            }

            SplinePoint = v;
        }

        /// <summary>
        /// The path runs from the current position through a point three captain-offsets away from
        /// the captain and 6 units higher, to a point six offsets away; with the enemy at X 10 and
        /// the captain at X 12, the points are at X 10, 4 and -2.
        /// </summary>
        public override void GenerateAttackPath()
        {
            AttackSpeedMod = 0.5f;
            
            CurrentAttackDelta = 0;
            
            Vector2 mid = (Vector2)Position;
            Vector2 midend = (Vector2)Position;

            midend = midend - (Captain.Get().Position - (Vector2)Position) * 6;
            mid = mid - (Captain.Get().Position - (Vector2)Position) * 3;

            AttackPath.AddPoint(new Vector3(Position.X, Position.Y, Depth));
            AttackPath.AddPoint(new Vector3(mid.X, Position.Y + 6, Depth));
            AttackPath.AddPoint(new Vector3(midend.X, Position.Y, Depth));
            AttackPath.RecalculateTangents();

            Attacking = true;
            AIDirector.Instance.AddAttack(this);
            base.GenerateAttackPath();
        }

        void Syphillis_EndReached(AnimationInstance instance)
        {
            if (instance.Name == "Cough")
            {
            }
        }

        void Spit()
        {
            // The spit starts at this entity's transform 11 and aims at the captain's transform 8.
            Matrix m = this.CalculateTransform(11);
            Vector3 start = m.Translation;


            Matrix CaptainMP = Captain.Get().CalculateTransform(8);
            Vector3 end = CaptainMP.Translation;
            
            
            // Depth is removed before normalising, so the spit travels in the play plane at speed
            // 0.2 and starts one step ahead of the transform.
            Vector3 axis = end - start;
            axis.Z = 0;
            axis.Normalize();
            axis *= 0.2f;
            start += axis;
                        
            Manager.Instance.ParticleSystems[(int)Manager.ParticleTypes.Cough].AddParticle(start, axis);
        }

        public override void Draw(GameTime gameTime)
        {
            // The model is moved to the entity's position and depth just before drawing, because
            // movement code updates Position rather than the instance.
            Instance.Position.X = Position.X;
            Instance.Position.Y = Position.Y;
            Instance.Position.Z = Depth;
            
            Instance.specularEnabled = true;
            Instance.SpecularColor = new Vector3(1, 1, 1);
            Instance.SpecularPower = 32;

            // Clears the hit tint that Shot applies for 50 ms.
            if( ColourAddClear.Expired )
                Instance.ColourAdd = new Vector4(0, 0, 0, 0);

            base.Draw(gameTime);
        }



        public Vector3 AddRandom(Vector3 Position, float Max)
        {
            // Max is cast to int before multiplying, so the offset on each axis is
            // Next((int)Max*1000)/1000 minus Max/2; for 4 this lies in -2 to 1.999, while for 0.2
            // Next(0) returns 0 and every axis moves by exactly -0.1.
            Position.X += rand.Next((int)Max * 1000) / 1000f - Max / 2;
            Position.Y += rand.Next((int)Max * 1000) / 1000f - Max / 2;
            Position.Z += rand.Next((int)Max * 1000) / 1000f - Max / 2;
            return Position;
        }

        public override bool Shot(Vector3 pos, AmmoType Type)
        {
            // Hits during invincibility are not counted as hits; other ammo types count as hits
            // but do no damage.
            if (InvincibleTimer.Running && !InvincibleTimer.Expired)
            {
                return false;
            }

            if (Type != AmmoType.AntiBac)
            {
                return true;
            }
            
            Instance.ColourAdd = new Vector4(1.0f, 0.6f, 0.5f, 1);
            ColourAddClear.MillisecondsUntilExpire = 50;
            ColourAddClear.Start();
            
            // The enemy survives while Life is at least zero, so a Life of 1400 needs 1401 AntiBac
            // hits.
            Life--;
            
            if (Life >= 0)
            {
                if (rand.Next(500) == 0)
                {
                    Audio.AudioManager.Instance.PlaySound("syph_damage");
                }
                return true;
            }


            StreamEnabled = false;
            Audio.AudioManager.Instance.PlaySound("syph_die");
            
            // The floating score is placed at the hit point, shifted by up to half a unit on X and
            // Y.
            Vector2 random = new Vector2();
            random.X = ((float)rand.Next(100) / 100);
            random.X -= 0.5f;
            random.Y = ((float)rand.Next(100) / 100);
            random.Y -= 0.5f;
            InGameScore.Instance.AddScore(1500);
            InGameScore.Instance.ScoreFloatyList.Add(new InGameScore.ScoreFloaty(1500, pos + new Vector3(random, (float)Depth), Color.Yellow));

            State = SyphillisState.Dying;
            Instance.PlayAnimUnlooped("Death", "DeathFrame");
            // Ten passes of six calls each produce 60 explosion particles around the body.
            for (int i = 0; i < 10; i++)
            {
                Manager.Instance.ParticleSystems[(int)Manager.ParticleTypes.Explosion].AddParticle(AddRandom(
                new Vector3((Vector2)Position, 0), 0.2f
                ), new Vector3(0)    
                );
            
                Manager.Instance.ParticleSystems[(int)Manager.ParticleTypes.Explosion].AddParticle(AddRandom(
                new Vector3((Vector2)Position, 0), 0.2f
                ), new Vector3(0)
                );
                
                Manager.Instance.ParticleSystems[(int)Manager.ParticleTypes.Explosion].AddParticle(AddRandom(
                new Vector3((Vector2)Position, 0), 0.2f
                ), new Vector3(0)
                );
                
                Manager.Instance.ParticleSystems[(int)Manager.ParticleTypes.Explosion].AddParticle(AddRandom(
                new Vector3((Vector2)Position, 0), 0.2f
                ), new Vector3(0)
                );
                
                Manager.Instance.ParticleSystems[(int)Manager.ParticleTypes.Explosion].AddParticle(AddRandom(
                new Vector3((Vector2)Position, 0), 0.2f
                ), new Vector3(0)
                );
                
                Manager.Instance.ParticleSystems[(int)Manager.ParticleTypes.Explosion].AddParticle(
                AddRandom(new Vector3((Vector2)Position, 0), 0.2f), new Vector3(0));
            }
            
            // The death position is set 10 units below the body.
            DyingPos = (Vector2)Position;
            DyingPos.Y -= 10;



            Attacking = false;
            // Removing the enemy from the director's attackers and making it unshootable stops
            // further attacks on it and stops the score from being awarded again.
            AIDirector.Instance.CurrentAttackers.Remove(this);
            IsShootable = false;
            TestPrivateBoast(Type);
            
            
            return true;
        }

        public static Syphillis Create()
        {
            AnimatedInstance Instance = new AnimatedInstance();
            Instance.CreateUnique("Characters/Syphilis");
            Syphillis S = new Syphillis(Instance);
            S.Instance.PlayAnim("Idle");
            S.bDoAccurateCollision = false;
            // Size is randomised to 0.30 to 0.69, since Next(40) returns 0 to 39.
            S.Size = 0.3f + (rand.Next(40) / 100f);
            S.AmmoWeakType = (int)AmmoType.AntiBac;
            S.Range += rand.Next(4);
            S.Life = PrivatesHelper.Tweakables.SyphHealth;

            foreach (Effect e in S.Instance.Model.Meshes[0].Effects)
            {
            }

            return S;
        }
    }
}
