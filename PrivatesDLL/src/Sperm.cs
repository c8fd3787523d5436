/*
 * Implements a swimming enemy. On a randomized timer Sperm aims at a point offset from the
 * captain. Each update it turns GamePlaneAngle a fixed step toward that heading and moves Speed
 * along it, and it damages and knocks back soldiers within 1.5 units. Bullets kill it, which
 * awards score and plays sound and particles. SpermAnimatedInstance turns size, angle, position
 * and facing into a world matrix, and PreDraw fills those values in before each Draw.
 * CreateTemplates must run before Create, which builds every enemy on the first template.
 */
using IxvaZa.Entities;
using IxvaZa.Graphics;
using IxvaZa.Audio;

using System.Collections.Generic;
using IxvaZa;
using IxvaZa.Map;
using Microsoft.Xna.Framework;
using KiloWatt.Base.Physics;
using System;
using IxvaZa.Maths;
using IxvaZa.Utility;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using ObdaDex;
using Microsoft.Xna.Framework.Content;




using Privates.AGXNodes;

namespace Privates
{
    public class SpermAnimatedInstance : AnimatedInstance
    {
        public float Size = 1;

        public float GamePlaneAngle;
        public float LastGamePlaneAngle;
        //Compute local state from an external source like the owning Entity
        public override bool  SetWorldMatrix(BaseEntity baseEntity)
        {
            // The zero-degree rotations are identities; what remains is a 90 degree turn about Y,
            // then -GamePlaneAngle about X and GamePlaneAngle about Z, so the model tilts with its
            // heading.
            var rot = Matrix.CreateRotationY(MathHelper.ToRadians(90)) * Matrix.CreateRotationZ(MathHelper.ToRadians(0)) *
                      Matrix.CreateRotationX(-GamePlaneAngle) * Matrix.CreateRotationX(MathHelper.ToRadians(0)) * Matrix.CreateRotationZ(GamePlaneAngle);  //Make them upright and facing the right way

            // Scale applies first, then rotation, then translation, in XNA's row-vector order;
            // facing left adds a 180 degree turn about Y before the move to Position, which is
            // offset by -0.5 on Z.
            if (Facing == Facing.Right)
            {
                worldMatrix = Matrix.CreateScale(1 * Size, 1 * Size, 1 * Size) * rot *
                  Matrix.CreateTranslation(Position + new Vector3(0f, 0f,-0.5f));
            }
            else
            {
                worldMatrix = Matrix.CreateScale(1 * Size, 1 * Size, 1 * Size) * rot * Matrix.CreateRotationY(MathHelper.ToRadians(180)) * Matrix.CreateTranslation(Position + new Vector3(0f, 0f, -0.5f));  //Make them upright and facing the right way
            }

            return true;
        }
    }
    public class Sperm : BaseBaddieEntity
    {
        /// <summary>
        /// Two slots exist, but CreateTemplates and UpdateTemplates touch only slot 0, the one
        /// Create uses.
        /// </summary>
        static readonly SpermAnimatedInstance[] InstanceTemplates = new SpermAnimatedInstance[2];
        static readonly Random rand = new Random();

        public float Speed = 0.15f;
        public int Life = 1;

        /// <summary>
        /// Base delay in milliseconds between heading choices; Update adds 0 to 499 ms, giving 1300
        /// to 1799 by default.
        /// </summary>
        public float ThinkDelay = 1300;
        public Vector2 DyingPos;

        public Timer ThinkTimer = new Timer();
        public bool LatchedOn;
        public SpermState State;
        public float TargetAngle;

        public Vector2 LastDrawPos;
        public float Age;
        float size = 0.3f;
        /// <summary>
        /// Setting Size also writes it to the animated instance, so the instance scale follows it.
        /// </summary>
        public float Size { get { return size; } set { 
            size = value;
            (Instance as SpermAnimatedInstance).Size = size;
        } }
        public Sperm(AnimatedInstance Instance)
            : base(Instance) { }

        /// <summary>
        /// The loop body runs once, so slot 0 alone is built, with size 0.1.
        /// </summary>
        public static void CreateTemplates()
        {
            float sizDef = 0.1f;
            for (int i = 0; i < 1; i++)
            {
                InstanceTemplates[i] = new SpermAnimatedInstance { SharedInstance = true };
                InstanceTemplates[i].Create("Characters/Sperm");

                InstanceTemplates[i].PlayAnim("Swim");
                InstanceTemplates[i].Size = sizDef;

                sizDef += 0.05f;
            }  
        }
        
        public static void UpdateTemplates(GameTime gameTime)
        {
            for (int i = 0; i < 1; i++)
            {
                InstanceTemplates[i].Update(gameTime);
            }
        }


        /// <summary>
        /// X difference is tripled and Y is offset by 8, so the aim point sits to the captain's
        /// side and above. For example, dx 2 and dy 0 give (6, 8).
        /// </summary>
        public void Explore()
        {
            Vector2 plr;
            plr.X = (Captain.Get().Position.X - Position.X) * 3;
            plr.Y = Captain.Get().Position.Y - Position.Y+8;

            GetTargetAngle(plr);
        }
        public void Dying()
        {
        }
        /// <summary>
        /// Turns a direction into TargetAngle from the arctangent of X over Y plus a fixed
        /// correction per quadrant, which Update later wraps into -pi to pi. For (6, 8): Atan gives
        /// 0.6435 and the first branch gives 2pi - 0.6435 + pi/2 = 7.2105, wrapped to 0.927, whose
        /// cosine 0.6 and sine 0.8 point along (6, 8). With either component zero no branch runs
        /// and the raw Atan value stays.
        /// </summary>
        void GetTargetAngle(Vector2 vec)
        {
            TargetAngle = (float)Math.Atan(vec.X / vec.Y);

            if (vec.X > 0 && vec.Y > 0)
            {
                TargetAngle = MathHelper.TwoPi - TargetAngle;
                TargetAngle += MathHelper.Pi / 2;
            }
            if (vec.X > 0 && vec.Y < 0)
            {
                TargetAngle = MathHelper.TwoPi - TargetAngle;
                TargetAngle -= MathHelper.Pi / 2;
                TargetAngle -= MathHelper.Pi / 2;
            }
            if (vec.X < 0 && vec.Y < 0)
            {
                TargetAngle = MathHelper.TwoPi - TargetAngle;
                TargetAngle -= MathHelper.Pi / 2;
            }
            if (vec.X < 0 && vec.Y > 0)
            {
                TargetAngle = MathHelper.TwoPi - TargetAngle;
                TargetAngle += MathHelper.Pi / 2;
            }
        }

        public override void GenerateAttackPath()
        {
        }
        public override void FaceLeft()
        {
            TargetAngle = MathHelper.Pi / 2;
        }

        public override void FaceRight()
        {
            TargetAngle = -MathHelper.Pi / 2;
        }

        /// <summary>
        /// Only soldiers closer than 1.5 units are tested. When Hit(false) returns true they lose
        /// SpermDamage health, leave their ground anchor, and are pushed 1.5 along X opposite to
        /// this enemy's X velocity (positive when it is zero), with -2 on Y.
        /// </summary>
        public void DoCollide(BaseSoldier soldier)
        {
            if ((soldier.Position -   (Vector2)Position).Length() < 1.5f)
                if (soldier.Hit(false))
                    {
                        soldier.Health -= PrivatesHelper.Tweakables.SpermDamage;
                        soldier.GroundAnchor.Anchored = false;

                        if (Velocity.X < 0)
                            soldier.Velocity = new ZcVector2(-1.5f, -2f);
                        else
                            soldier.Velocity = new ZcVector2(1.5f, -2f);
                    }

        }
        public override void Update(GameTime time)
        {
            // Age grows by the frame's milliseconds even while the overview camera skips the rest
            // of the update.
            Age += time.ElapsedGameTime.Milliseconds;
            if (Camera.Instance.Mode == CameraMode.Overview)
                return;


            if (State == SpermState.Dying)
            {
                Speed = 0.19f;

                Dying();
            }
            // Collision runs against the captain and every private on each update in all states;
            // ToArray iterates a snapshot of the list.
            DoCollide(Captain.Get());
            foreach (var soldier in Captain.Get().Privates.ToArray())
            {
                DoCollide(soldier);
            }

            // Whatever was set above, Hunting ends up at 0.19 per update and every other state at
            // 0.13.
            if (State == SpermState.Hunting)
            {
                Speed = 0.19f;
            }
            else Speed = 0.13f;


            if (State != SpermState.Dying && !LatchedOn)
            {
                // While the enemy is below the captain's Y + 3, the timer is reset so a new state
                // is picked at once, every update.
                if (Position.Y < Captain.Get().Position.Y + 3)
                {
                    ThinkTimer.Reset();
                }
                if (ThinkTimer.Expired || !ThinkTimer.Running)
                {
                    // rand.Next(2) returns 0 or 1, so only the first two SpermState values are
                    // chosen, and both run Explore.
                    State = (SpermState)(rand.Next(2));

                    switch (State)
                    {
                        case SpermState.Exploring:
                            Explore();
                            break;
                        case SpermState.Hunting:
                            Explore();
                            break;
                    }
                    ThinkTimer.Reset();
                    ThinkTimer.MillisecondsUntilExpire = ThinkDelay + rand.Next(500);
                    ThinkTimer.Start();
                }
            }

            if (!Attacking)
            {
                // Both angles are wrapped into -pi to pi so the comparisons below work on one
                // range; for example, 7.2105 becomes 0.927.
                while (TargetAngle > Math.PI)
                    TargetAngle -= MathHelper.TwoPi;
                while (TargetAngle < -Math.PI)
                    TargetAngle += MathHelper.TwoPi;

                while (GamePlaneAngle > Math.PI)
                    GamePlaneAngle -= MathHelper.TwoPi;
                while (GamePlaneAngle < -Math.PI)
                    GamePlaneAngle += MathHelper.TwoPi;
                if (!LatchedOn)
                {
                    var lastAngle = GamePlaneAngle;
                    bool isreverse = false;
                    // isreverse is true when the plain gap to the target is smaller than the gap
                    // measured through pi; it flips which way the comparisons below turn.
                    if (Math.Abs(TargetAngle - GamePlaneAngle) < Math.Abs((Math.PI - GamePlaneAngle + TargetAngle))) isreverse = true;

                    // Each turn step is 0.1308997 rad times Speed times 5 here, or 3 elsewhere:
                    // Speed 0.19 with factor 5 gives about 0.124 rad, and Speed 0.13 with factor 3
                    // about 0.051 rad.
                    if (Position.Y < Captain.Get().Position.Y + 3 && State != SpermState.Dying)
                    {
                        if ((GamePlaneAngle > TargetAngle && isreverse != false) || (GamePlaneAngle < TargetAngle && !isreverse))
                        {
                            GamePlaneAngle -= (0.1308997f) * (Speed*5);
                        }
                        else if ((GamePlaneAngle < TargetAngle && isreverse != false) || (GamePlaneAngle > TargetAngle && !isreverse))
                        {
                            GamePlaneAngle += (0.1308997f) * (Speed * 5);
                        }
                    }
                    else if (State == SpermState.Dying)
                    {
                        // For the through-pi gap the Dying branch remaps the target: negative
                        // targets become their absolute value, others gain pi.
                        var targ = TargetAngle;
                        if (targ < 0)
                            targ = Math.Abs(targ);
                        else targ += MathHelper.Pi;
                        if (Math.Abs(TargetAngle - GamePlaneAngle) < Math.Abs((Math.PI - GamePlaneAngle + targ))) isreverse = true;
                        else isreverse = false;

                        if ((GamePlaneAngle > TargetAngle && isreverse != false) || (GamePlaneAngle < TargetAngle && !isreverse))
                        {
                            GamePlaneAngle -= (0.1308997f) * (Speed*3);
                        }
                        else if ((GamePlaneAngle < TargetAngle && isreverse != false) || (GamePlaneAngle > TargetAngle && !isreverse))
                        {
                            GamePlaneAngle += (0.1308997f) * (Speed * 3);
                        }
                    }
                    else if ((GamePlaneAngle > TargetAngle && isreverse != false) || (GamePlaneAngle < TargetAngle && !isreverse))
                    {
                        GamePlaneAngle -= (0.1308997f) * (Speed * 3);
                    }
                    else if ((GamePlaneAngle < TargetAngle && isreverse != false) || (GamePlaneAngle > TargetAngle && !isreverse))
                    {
                        GamePlaneAngle += (0.1308997f) * (Speed * 3);
                    }

                    //if trued it fliped, remember that
                    if (lastAngle < TargetAngle && GamePlaneAngle > TargetAngle) GamePlaneAngle = TargetAngle;
                }
                // Moves Speed along the heading; at angle 0.927 and Speed 0.13 the step is about
                // (0.078, 0.104).
                Position.X += (float)Math.Cos(GamePlaneAngle) * Speed;
                Position.Y += (float)Math.Sin(GamePlaneAngle) * Speed;

            }
        }

        /// <summary>
        /// Spans 1.3 times Scale.X either side on X; the single-argument Vector2 puts 1.3 times
        /// Scale.Y on both axes, so Y runs from Position.Y to that much above it. Z is fixed to -5
        /// through 5.
        /// </summary>
        public override void MakeBoundingBox()
        {
            Bounds = new AABB(new Vector3(Position,0f),new Vector3(Position, 0f));
            Bounds.Include(new Vector3(Position - new Vector2(1.3f * Instance.Scale.X,0f), 0f));
            Bounds.Include(new Vector3(Position + new Vector2(1.3f * Instance.Scale.X,0f), 0f));
            Bounds.Include(new Vector3(Position + new Vector2(1.3f * Instance.Scale.Y), 0f));

            Bounds.Lo.Z = -5;
            Bounds.Hi.Z = 5;
        }
        /// <summary>
        /// Copies this entity's size, heading and position, with Depth as Z, into the instance that
        /// SetWorldMatrix reads, then records LastDrawPos and rebuilds Bounds, which Draw hands to
        /// the instance.
        /// </summary>
        public override void PreDraw()
        {
            (Instance as SpermAnimatedInstance).Size = Size;
            (Instance as SpermAnimatedInstance).GamePlaneAngle = GamePlaneAngle;

              (Instance as SpermAnimatedInstance).Position.X = 
                Position.X;
              (Instance as SpermAnimatedInstance).Position.Y = 
                Position.Y;
              (Instance as SpermAnimatedInstance).Position.Z = Depth;


            LastDrawPos = Position;


            MakeBoundingBox();

        }
        public override void Draw(GameTime gameTime)
        {
            PreDraw();
            
            Instance.Bounds = Bounds;
            base.Draw(gameTime);
        }

        /// <summary>
        /// Each axis gets rand.Next(Max * 1000) / 1000 minus Max / 2, an offset from -Max/2 to just
        /// under Max/2; with Max 0.2 that is -0.1 to 0.099.
        /// </summary>
        public Vector3 AddRandom(Vector3 Position, float Max)
        {
            Position.X += rand.Next((int)(Max * 1000)) / 1000.0f - (Max / 2f);
            Position.Y += rand.Next((int)(Max * 1000)) / 1000.0f - (Max / 2f);
            Position.Z += rand.Next((int)(Max * 1000)) / 1000.0f - (Max / 2f);
            return Position;
        }

        /// <summary>
        /// Returns false only inside the invincibility window; other ammo types return true without
        /// damage.
        /// </summary>
        public override bool Shot(Vector3 pos, AmmoType Type)
        {
            if (InvincibleTimer.Running && !InvincibleTimer.Expired)
                return false;

            if (Type != AmmoType.Bullet)
                return true;

            // Hit sounds play on about one bullet in five.
            if (rand.Next(5) == 0)
            {
                AudioManager.Instance.PlaySound("spermhit");
                AudioManager.Instance.PlaySound("sperm_damage");
            }
            // Death needs Life below zero, so a Life of 1 takes two bullets: 1 to 0, then 0 to -1.
            Life--;
            if (Life < 0)
            {
                InvincibleTimer.MillisecondsUntilExpire = 100 + rand.Next(100);
                InvincibleTimer.Start();

                InGameScore.Instance.ScoreFloatyList.Add(new InGameScore.ScoreFloaty(100,new Vector3((Vector2)Position,Depth) ,Color.LightBlue));


                if (State != SpermState.Dying)
                    State = SpermState.Dying;
                InGameScore.Instance.AddScore(100);
                // After 100 points are awarded, the entity is removed from the map manager, marked
                // Killed and, further down, made unshootable.
                IxvaZa.Map.Manager.Instance.Remove(this);
                Killed = true;
                AudioManager.Instance.PlaySound("spermDie");
                AudioManager.Instance.PlaySound("spermsplat");


                // Ten passes of six particles each place 60 explosion particles within 0.1 of the
                // position.
                for (var i = 0; i < 10; i++)
                {
                    var part = AddRandom(new Vector3(Position, 0f), 0.2f);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(part, new Vector3(0));
                    part = AddRandom(new Vector3(Position, 0f), 0.2f);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(part, new Vector3(0));
                    part = AddRandom(new Vector3(Position, 0f), 0.2f);
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(part, new Vector3(0));
                    part = AddRandom(new Vector3(Position, 0f), 0.2f);

                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(part, new Vector3(0));
                    part = AddRandom(new Vector3(Position, 0f), 0.2f);

                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(part, new Vector3(0));
                    part = AddRandom(new Vector3(Position, 0f), 0.2f);

                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Explosion].AddParticle(part, new Vector3(0));
                }
                // DyingPos is the death position with Y reduced by 10.
                DyingPos = Position;
                DyingPos.Y -= 10;

                TestPrivateBoast(Type);
                IsShootable = false;
            }

            return true;
        }
        public override bool CanBeAIDirected()
        {
            return false;
        }
        /// <summary>
        /// Needs CreateTemplates first. Size is 0.3 plus 0 to 0.39, so 0.30 to 0.69; Life comes
        /// from SpermHealth, and bullets are set as its weak ammo type.
        /// </summary>
        public static Sperm Create()
        {

            Sperm sperm = new Sperm(InstanceTemplates[0]);
            sperm.CollisionEnabled = false;
            sperm.Instance.PlayAnim("Swim");
            sperm.Size = 0.3f + rand.Next(40)/100.0f;
            sperm.AmmoWeakType = (int)AmmoType.Bullet;
            sperm.bDoAccurateCollision = false;
            sperm.Life = PrivatesHelper.Tweakables.SpermHealth;
            return sperm;

        }
    }
}
