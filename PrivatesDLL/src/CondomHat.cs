/*
 * Entity that moves along a PositionalSpline attack path. GenerateAttackPath turns the path length
 * into a per-call step, and FollowPath advances a 0 to 1 progress value by that step, setting
 * position and depth from the spline and GamePlaneAngle from the direction of travel until the end
 * clears the path. Create builds an unshootable instance, and several virtual hooks have empty
 * bodies.
 */
using IxvaZa.Entities;
using IxvaZa.Graphics;
using IxvaZa.Collision;
using IxvaZa.Map;
using IxvaZa.Maths;

using System;
using Microsoft.Xna.Framework;

namespace Privates
{
    public class CondomHat : BaseGameEntity
    {
        
        public float GamePlaneAngle = 0;

        public bool Killed;

        public bool Attacking = false;

        public IxvaZa.Maths.PositionalSpline AttackPath = new IxvaZa.Maths.PositionalSpline();
        public float AttackSpeedDelta = 0.08f;

        public BaseSoldier Target;

        private Vector3 Movement = new Vector3(0, 0, 0);

        public bool UsingAIDirectorForMovement = false;

        public CondomHat(AnimatedInstance Instance) : base(Instance)
        {
            this.StreamEnabled = false;
        }

        public virtual bool CanBeAIDirected()
        {
            return true;
        }

        public virtual void PickTarget()
        {
        }

        public virtual void FaceLeft()
        {
            
        }

        public virtual void FaceRight()
        {
            
        }
        public float CurrentAttackDelta = 0;

        /// <summary>
        /// Result type of CastRayAhead, which returns a default value with Hit false.
        /// </summary>
        public struct RayHit
        {
            public bool Hit;
            public bool IsGround;
            public BaseEntity Entity;
            public Ground Ground;
            public float Distance;
        }

        public RayHit CastRayAhead(float MaxDist, bool EntitiesOnly)
        {
            RayHit rh = new RayHit();

            foreach (BaseEntity entity in IxvaZa.Map.Manager.Instance.ObjectList)
            {
                
            }

            return rh;
        }

        public override void GenerateAttackPath()
        {
            float len = this.AttackPath.Length;
            if (len == 0)
            {
                this.Attacking = false;
                return;
            }
            // Step is 0.2 over the length: a path of length 100 gives 0.002 per call, about 500
            // calls to reach the end.
            this.AttackSpeedDelta = 1.0f / len * 0.2f;
            this.CurrentAttackDelta = 0;
            this.Attacking = true;
        }

        public override void FollowPath()
        {
            this.CurrentAttackDelta += AttackSpeedDelta;

            // Progress past 1 ends the attack and clears the path; exactly 1 is still interpolated
            // as the final point.
            if (this.CurrentAttackDelta > 1)
            {
                this.CurrentAttackDelta = 1;
                this.Attacking = false;
                this.AttackPath.Clear();
                return;
            }

		    Vector3 pos = this.AttackPath.Interpolate(this.CurrentAttackDelta);
		    // A point one step ahead is sampled only to get the direction of travel.
		    Vector3 next = this.AttackPath.Interpolate(this.CurrentAttackDelta + AttackSpeedDelta);

		    this.Position.X = pos.X;
		    this.Position.Y = pos.Y;
		    this.Depth = pos.Z;

			Vector3 d = pos - next;
			Vector2 dist = new Vector2(d.X, d.Y);

			if (dist != Vector2.Zero)
			{
				dist.Normalize();

				// Atan2(x, -y) plus a quarter turn gives the heading in the game plane; for
				// movement straight along +X it is 0.
				this.GamePlaneAngle = (float)Math.Atan2(dist.X, -dist.Y) + (float)Math.PI / 2.0f;
			}

            this.Movement = pos;
        }

        public static CondomHat Create()
        {
            AnimatedInstance anim = new AnimatedInstance();
            anim.CreateUnique("Characters/CondomHat");
            anim.AlwaysDraw = true;

            CondomHat hat = new CondomHat(anim);
            hat.StreamEnabled = false;

            hat.IsShootable = false;
            hat.AmmoWeakType = -1;

            return hat;
        }
    }
}
