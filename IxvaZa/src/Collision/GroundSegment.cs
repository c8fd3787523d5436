/*
 * A ground segment holds two end points plus a third point one unit to the side, and a bounding
 * box around all three. Each instance takes the next ID from a static counter and registers itself
 * in a static map under that ID. The two constructors differ only in setting Attached.
 */
using System.Collections.Generic;
using KiloWatt.Base.Physics;
using Microsoft.Xna.Framework;

namespace IxvaZa.Collision
{
    public class GroundSegment
    {
        /// <summary>
        /// The counter and map are shared by all segments, and nothing in this class resets the
        /// counter or removes map entries.
        /// </summary>
        public static int IDCount = 0;
        public static Dictionary<int, GroundSegment> SegmentMap = new Dictionary<int, GroundSegment>();

        public int ID;
        public Vector3[] Points = new Vector3[3];
        public AABB Bounds;
        public Ground Ground;
        public IGroundConnectedObject Attached;

        public GroundSegment(float x2, float y2, float z2, float x, float y, float z, Ground ground)
        {
            // Post-increment: the first segment gets ID 0 and leaves IDCount at 1.
            this.ID = GroundSegment.IDCount++;
            GroundSegment.SegmentMap[this.ID] = this;

            this.Ground = ground;

            // The last three arguments become Points[0] and the first three become Points[1].
            this.Points[0].X = x;
            this.Points[0].Y = y;
            this.Points[0].Z = z;
            this.Points[1].X = x2;
            this.Points[1].Y = y2;
            this.Points[1].Z = z2;

            // Takes the unit direction from Points[1] to Points[0] and rotates it +90° about Z.
            // For example, Points[0]=(1,0,0) and Points[1]=(0,0,0) give direction (1,0,0), which
            // rotates to (0,1,0), so Points[2]=(1,1,0).
            Vector3 normal = this.Points[0] - this.Points[1];
            normal.Normalize();
            normal = Vector3.Transform(normal, Matrix.CreateRotationZ(MathHelper.ToRadians(90)));
            this.Points[2] = this.Points[0];
            this.Points[2] += normal;
            

            this.Bounds = new AABB(Points[0], Points[1]);
            // The Z extent is forced to -10..10, replacing the end points' Z. The Include call
            // afterward can only widen the box, if Points[2] lies outside it.
            this.Bounds.Lo.Z = -10;
            this.Bounds.Hi.Z = 10;
            this.Bounds.Include(this.Points[2]);
        }

        /// <summary>
        /// Same construction as above, except that it also records the attached object.
        /// </summary>
        public GroundSegment(float x2, float y2, float z2, float x, float y, float z, Ground ground, IGroundConnectedObject attached)
        {
            this.ID = GroundSegment.IDCount++;
            GroundSegment.SegmentMap[this.ID] = this;

            this.Ground = ground;

            this.Points[0].X = x;
            this.Points[0].Y = y;
            this.Points[0].Z = z;
            this.Points[1].X = x2;
            this.Points[1].Y = y2;
            this.Points[1].Z = z2;

            Vector3 normal = this.Points[0] - this.Points[1];
            normal.Normalize();
            normal = Vector3.Transform(normal, Matrix.CreateRotationZ(MathHelper.ToRadians(90)));
            this.Points[2] = this.Points[0];
            this.Points[2] += normal;
            this.Attached = attached;

            this.Bounds = new AABB(Points[0], Points[1]);
            this.Bounds.Lo.Z = -10;
            this.Bounds.Hi.Z = 10;
            this.Bounds.Include(this.Points[2]);
        }
    }
}
