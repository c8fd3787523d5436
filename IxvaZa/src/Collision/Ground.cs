using System.Collections.Generic;
using KiloWatt.Base.Physics;
using Microsoft.Xna.Framework;
using IxvaZa.Entities;
using IxvaZa.Maths;
using IxvaZa.Navigation;
using IxvaZa.Particles;

namespace IxvaZa.Collision
{
    /// <summary>
    /// A chain of segments that entities stand on (or, with isWall, are stopped by). Each segment
    /// runs from Points[0] on the left to Points[1] on the right, and Left and Right link the
    /// chains that continue it. A segment's open side, the side entities land from, lies to the
    /// left of its direction (above a left-to-right segment), away from its Points[2].
    /// </summary>
    public class Ground
    {
        public static int IDCount = 0;

        /// <summary>
        /// Only a start this far above a segment lands on it, so an entity that steps off the end
        /// of a ground falls instead of landing again where it stands.
        /// </summary>
        private const float LandingMargin = 0.001f;

        public int ID = IDCount++;
        public List<GroundSegment> Segments = new List<GroundSegment>();
        public List<NavNode> NavNodes = new List<NavNode>();
        public Ground Left;
        public Ground Right;
        public IGroundConnectedObject Owner;
        public string Tag;
        public bool isWall;
        public bool Invalidated;

        /// <summary>
        /// The box around every segment added so far.
        /// </summary>
        public AABB Bounds;

        public void AddSegment(GroundSegment segment)
        {
            if (Segments.Count == 0)
            {
                Bounds = segment.Bounds;
            }
            else
            {
                Bounds.Include(segment.Bounds.Lo);
                Bounds.Include(segment.Bounds.Hi);
            }
            Segments.Add(segment);
        }

        /// <summary>
        /// Lands a falling anchor: when the move from (anchor.X, anchor.Y) by velocity crosses a
        /// segment from its open side, the anchor is fixed at that point of the first segment it
        /// crosses, the entity is put there, the segment's owner is told and the entity's OnLand
        /// runs. An anchor that is already anchored is left alone, so the first ground hit wins.
        /// </summary>
        public void TestCollide(GroundAnchor anchor, Vector2 velocity)
        {
            if (anchor.Anchored || (!anchor.IgnoreBounds && !anchor.Bounds.Overlaps(Bounds)))
                return;
            float t, u;
            int index = FirstHit(new Vector2(anchor.X, anchor.Y), velocity, true, out t, out u);
            if (index < 0)
                return;

            GroundSegment segment = Segments[index];
            Vector3 point = Vector3.Lerp(segment.Points[0], segment.Points[1], u);
            anchor.Anchored = true;
            anchor.ConnectedGround = this;
            anchor.GroundSegment = index;
            anchor.GroundSegmentDelta = u;
            anchor.X = point.X;
            anchor.Y = point.Y;
            anchor.Depth = -point.Z;
            anchor.ConnectedEntity.Position = new ZcVector2(point.X, point.Y);
            anchor.ConnectedEntity.Depth = -point.Z;
            if (segment.Attached != null)
                segment.Attached.HandleCollision(this, index, anchor);
            anchor.ConnectedEntity.OnLand();
        }

        /// <summary>
        /// The fraction of the way from start to end at which the line first meets a segment, from
        /// either side; 1 when it meets none.
        /// </summary>
        public float TestCollide(Vector2 start, Vector2 end)
        {
            float t, u;
            if (FirstHit(start, end - start, false, out t, out u) < 0)
                return 1f;
            return t;
        }

        /// <summary>
        /// Tests the line in X and Y; on a hit, hit is the first point where it meets a segment.
        /// </summary>
        public bool TestCollide(Vector3 start, Vector3 end, ref Vector3 hit)
        {
            float t, u;
            if (FirstHit(new Vector2(start.X, start.Y), new Vector2(end.X - start.X, end.Y - start.Y), false, out t, out u) < 0)
                return false;
            hit = Vector3.Lerp(start, end, t);
            return true;
        }

        /// <summary>
        /// Tests a particle's move from Pos by Vel, box being the box around that move. On a hit,
        /// hitLoc is where it meets the first segment, delta the fraction of the move up to there,
        /// and the segment's owner is told.
        /// </summary>
        public bool TestCollide(IHasPosition particle, AABB box, ref Vector2 hitLoc, ref float delta)
        {
            if (!box.Overlaps(Bounds))
                return false;
            Vector2 start = new Vector2(particle.Pos.X, particle.Pos.Y);
            Vector2 move = new Vector2(particle.Vel.X, particle.Vel.Y);
            float t, u;
            int index = FirstHit(start, move, false, out t, out u);
            if (index < 0)
                return false;
            delta = t;
            hitLoc = start + move * t;
            if (Segments[index].Attached != null)
                Segments[index].Attached.HandleCollision(this, index, particle);
            return true;
        }

        /// <summary>
        /// Pushes the entity out of this ground as a wall (see System.EntityWallCollision); the
        /// push already allows for this frame's move, so velocity is left as it is.
        /// </summary>
        public void TestCollide(BaseEntity entity, ref Vector2 velocity)
        {
            System.EntityWallCollision(entity, this, velocity);
        }

        /// <summary>
        /// The node on this ground closest to the entity, or null when the ground has none.
        /// </summary>
        public NavNode FindNearestNode(BaseEntity entity)
        {
            NavNode nearest = null;
            float nearestDistance = float.MaxValue;
            foreach (NavNode node in NavNodes)
            {
                float distance = Vector2.DistanceSquared(node.Position, entity.Position);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = node;
                }
            }
            return nearest;
        }

        /// <summary>
        /// The index of the segment the move from start meets first, or -1: t is the fraction of
        /// the move and u the fraction along the segment. With fromOpenSide only segments the
        /// start lies above (by LandingMargin) count.
        /// </summary>
        private int FirstHit(Vector2 start, Vector2 move, bool fromOpenSide, out float t, out float u)
        {
            int index = -1;
            t = 1f;
            u = 0f;
            for (int i = 0; i < Segments.Count; i++)
            {
                Vector2 a = new Vector2(Segments[i].Points[0].X, Segments[i].Points[0].Y);
                Vector2 d = new Vector2(Segments[i].Points[1].X, Segments[i].Points[1].Y) - a;
                float denominator = Cross(move, d);
                if (denominator == 0f || d == Vector2.Zero)
                    continue;
                if (fromOpenSide && Cross(d, start - a) / d.Length() <= LandingMargin)
                    continue;
                // start + segmentT * move = a + segmentU * d, solved with cross products.
                float segmentT = Cross(a - start, d) / denominator;
                float segmentU = Cross(a - start, move) / denominator;
                if (segmentT < 0f || segmentT > 1f || segmentU < 0f || segmentU > 1f)
                    continue;
                if (index < 0 || segmentT < t)
                {
                    index = i;
                    t = segmentT;
                    u = segmentU;
                }
            }
            return index;
        }

        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }
    }
}
