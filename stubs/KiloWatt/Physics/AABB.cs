// Stand-in for the KiloWatt library: AABB, the axis-aligned box of the collision code.
using System;
using Microsoft.Xna.Framework;

namespace KiloWatt.Base.Physics
{
    /// <summary>
    /// An axis-aligned box between the corners Lo and Hi. Lo and Hi are fields, so a caller may
    /// set one coordinate of them (Bounds.Lo.Z = -4).
    /// </summary>
    public struct AABB
    {
        public Vector3 Lo;
        public Vector3 Hi;

        /// <summary>
        /// The two corners may come in any order: each axis takes the smaller value as Lo and the
        /// larger as Hi, so (5, 0) and (1, 2) give Lo (1, 0) and Hi (5, 2).
        /// </summary>
        public AABB(Vector3 a, Vector3 b)
        {
            Lo = Min(a, b);
            Hi = Max(a, b);
        }

        public AABB(BoundingBox box)
        {
            Lo = box.Min;
            Hi = box.Max;
        }

        public Vector3 Center
        {
            get
            {
                return (Lo + Hi) * 0.5f;
            }
        }

        /// <summary>
        /// Grows the box just enough to hold the point.
        /// </summary>
        public void Include(Vector3 point)
        {
            Lo = Min(Lo, point);
            Hi = Max(Hi, point);
        }

        /// <summary>
        /// True when the boxes share at least one point on every axis; boxes that only touch count.
        /// </summary>
        public bool Overlaps(AABB other)
        {
            return Lo.X <= other.Hi.X && other.Lo.X <= Hi.X
                && Lo.Y <= other.Hi.Y && other.Lo.Y <= Hi.Y
                && Lo.Z <= other.Hi.Z && other.Lo.Z <= Hi.Z;
        }

        /// <summary>
        /// True when the point lies inside the box or on its surface.
        /// </summary>
        public bool Contains(Vector3 point)
        {
            return point.X >= Lo.X && point.X <= Hi.X
                && point.Y >= Lo.Y && point.Y <= Hi.Y
                && point.Z >= Lo.Z && point.Z <= Hi.Z;
        }

        public void Translate(Vector3 delta)
        {
            Lo += delta;
            Hi += delta;
        }

        private static Vector3 Min(Vector3 a, Vector3 b)
        {
            return new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        }

        private static Vector3 Max(Vector3 a, Vector3 b)
        {
            return new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        }
    }
}
