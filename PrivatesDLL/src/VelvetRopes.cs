/*
 * Rope prop that stands upright until Tip is called, then rotates to lie flat over 200 ms. Update
 * replaces the base update entirely, so no gravity or teleport handling runs. It only computes the
 * fall angle, rebuilds the bounding box, and marks the instance on screen when that box meets the
 * camera frustum. Create builds a rope with collision off.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using IxvaZa.Audio;
using IxvaZa.Debug;
using IxvaZa.Graphics;
using IxvaZa.Utility;

namespace Privates
{
    public class VelvetRopes : BaseBaddieEntity
    {
        public bool Active = true;
        Matrix mat = Matrix.Identity;

        public Timer FallTimer = new Timer();

        public float targAngle = 0;

        private float groundAngleX;

        public VelvetRopes(AnimatedInstance Instance)
            : base(Instance)
        {

        }

        public override void Update(GameTime time)
        {
            // Before Tip, targAngle is 0, so the angle stays 0. After Tip, it moves from 0 to
            // -pi/2 as FallTimer's Delta rises.
            float Ang = MathHelper.Lerp(0, targAngle, FallTimer.Delta);

            groundAngleX = Ang;
            mat = Matrix.CreateRotationZ(Ang);
            MakeBoundingBox();
            Instance.Update(time);
            // Visibility is recomputed each update from the freshly rebuilt bounds, so a tipped
            // rope's new extent is taken into account.
            Instance.bOnScreen = (Camera.Instance.BoundingFrustum.Contains(new BoundingBox(Bounds.Lo, Bounds.Hi)) != ContainmentType.Disjoint);
        }

        public override bool CanBeAIDirected()
        {
            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            Instance.Position.X = Position.X;
            Instance.Position.Y = Position.Y;
            // Z is fixed at -1 on every draw, whatever depth the entity carries.
            Instance.Position.Z =- 1f;
            Instance.groundAngleX = groundAngleX;
            Instance.Scale = new Vector3(1.0f, 1.0f, 0.8f);
            base.Draw(gameTime);
        }

        /// <summary>
        /// Used in the occuld course where we have two ropes linked to the velvet ropes
        /// </summary>
        public static List<VelvetRopes> VelvetRopeList = new List<VelvetRopes>();

        public static VelvetRopes Create()
        {
            AnimatedInstance Instance = new AnimatedInstance();
            Instance.Create("Characters/VelvetRope");
            VelvetRopes rope = new VelvetRopes(Instance);
            rope.AmmoWeakType = -1;
            rope.CollisionEnabled = false;
            return rope;
        }

        public void Tip()
        {
            Active = false;
            targAngle = MathHelper.ToRadians(-90);
            FallTimer.MillisecondsUntilExpire = 200;
            FallTimer.Start();
            AudioManager.Instance.PlaySound("velvetfall");
        }

       
    }
}
