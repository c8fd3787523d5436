/*
 * A flying head entity that follows a three-point spline attack path instead of using gravity or
 * collision. GenerateAttackPath builds the spline toward a point beside the camera, registers the
 * attack with AIDirector and frees the ground anchor. FollowPath then advances CurrentAttackDelta
 * on each call, places the head on the spline and turns GamePlaneAngle toward its travel. Once the
 * delta passes 1, it hides the head and clears the path.
 */
using System;
using IxvaZa.Entities;
using Microsoft.Xna.Framework;
using IxvaZa.Maths;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Graphics;

namespace Privates
{
    public class HPVHead : BaseGameEntity
    {
        public float GamePlaneAngle = 0f;
        public bool Killed;
        public BaseSoldier Target;
        public bool UsingAIDirectorForMovement;
        public float CurrentAttackDelta;
        Vector3 Movement;

        public PositionalSpline AttackPath = new PositionalSpline();
        public float AttackSpeedDelta = 0.08f;

        public HPVHead(AnimatedInstance Instance)
            : base(Instance)
        {
            StreamEnabled = false;
        }
        public virtual bool CanBeAIDirected()
        {
            return true;
        }

        public virtual void PickTarget() { }

        public virtual void FaceLeft() { }
        public virtual void FaceRight() { }

        public struct RayHit
        {
            public bool Hit;
            public bool IsGround;
            public IxvaZa.Entities.BaseEntity Entity;
            public IxvaZa.Collision.Ground Ground;
            public float Distance;
        }

        public RayHit CastRayAhead(float MaxDist, bool EntitiesOnly)
        {

            RayHit rayhit = new RayHit();

            foreach (IxvaZa.Entities.BaseEntity Entity in IxvaZa.Map.Manager.Instance.ObjectList)
            {
            }

            return rayhit;
        }

        public override void GenerateAttackPath()
        {
            AttackPath = new PositionalSpline();

            Vector3 centerpos = Instance.Position;

            // The end point sits one unit left of the camera's X and 20 units further in Z. Its Y
            // is lowered by 20 only after p1 is taken, so the midpoint uses the unlowered height.
            Vector3 oppositepoint = centerpos;
            oppositepoint.X = IxvaZa.Graphics.Camera.Instance.SuperRealPosition.X - 1f;
            oppositepoint.Z += 20f;

            Vector3 p0 = oppositepoint;

            Vector3 p1 = Instance.Position;
            // p1 is the midpoint of start and end. For example, start X 0 and end X 10 give p1 X
            // 5, and p1 is raised 5 in Y when added.
            p1 = p1 + Vector3.Divide(p0 - Instance.Position, 2f);
            oppositepoint.Y -= 20;

            AttackPath.AddPoint(Instance.Position);
            AttackPath.AddPoint((p1 + new Vector3(0f, 5f, 0f)));
            AttackPath.AddPoint(oppositepoint);
            AttackPath.RecalculateTangents();

            this.Attacking = true;

            AIDirector.Instance.AddAttack(this);

            // Unanchored so the path, not the ground, sets the head's position.
            this.GroundAnchor.Anchored = false;
        }

        public override void FollowPath()
        {
            // With the default AttackSpeedDelta, each call adds 0.08 × 0.12 = 0.0096, so starting
            // from 0 the delta passes 1 on the 105th call.
            CurrentAttackDelta += AttackSpeedDelta * .12f;

            // Passing 1 ends the attack: the head turns invisible, is no longer forced to draw,
            // and the spline is emptied.
            if (CurrentAttackDelta > 1f)
            {
                Instance.Alpha = 0f;
                Instance.AlwaysDraw = false;
                CurrentAttackDelta = 1f;
                this.Attacking = false;
                AttackPath.Clear();
                return;
            }

            Vector3 p1 = AttackPath.Interpolate(CurrentAttackDelta);
            // Samples one AttackSpeedDelta further along to get the direction of travel.
            Vector3 p2 = AttackPath.Interpolate(CurrentAttackDelta + AttackSpeedDelta);

            // X and Y go into Position while the spline's Z becomes Depth.
            this.Position.X = p1.X; this.Position.Y = p1.Y;
            this.Depth = p1.Z;
            Instance.Position = p1;

            Vector3 pos = p1 - p2;
            Vector2 pos2 = new Vector2(pos.X, pos.Y);
            if (pos2 != Vector2.Zero)
            {
                pos2.Normalize();
                // Moving toward +X gives pos2 (-1, 0), and Atan2(-1, 0) = -π/2, so adding π/2
                // makes the angle 0.
                GamePlaneAngle = (float)Math.Atan2(pos2.X, -pos2.Y) + (float)(Math.PI / 2);
            }


            Movement = p1;
        }

        public override void Draw(GameTime gameTime)
        {
            Instance.Position.X = Position.X;
            Instance.Position.Y = Position.Y;
            // Both ground angles shift by 0.01 on every draw, so the head keeps spinning while
            // drawn.
            Instance.GroundAngle += 0.01f;
            Instance.groundAngleX -= 0.01f;
            Instance.IgnoreGroundAngle = false;
            Instance.Draw(gameTime);
        }

        public static HPVHead Create()
        {
            AnimatedInstance instance = new AnimatedInstance();

            instance.CreateUnique("Characters/WitchHead");
            // The model is drawn at 70% size and always drawn. The head takes no gravity or
            // collision and cannot be shot.
            instance.Scale *= 0.7f;
            instance.AlwaysDraw = true;

            HPVHead hpv_head = new HPVHead(instance);
            hpv_head.DoGravity = false;
            hpv_head.DoCollision = false;
            hpv_head.StreamEnabled = false;
            hpv_head.AllowCutsceneAttack = true;
            hpv_head.IsShootable = false;
            hpv_head.AmmoWeakType = -1;
            return hpv_head;
        }
    }
}
