// Stand-in for XNA Framework 3.1: BoundingSphere.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        public ContainmentType Contains(Vector3 point)
        {
            float distanceSquared = Vector3.DistanceSquared(point, Center);
            float radiusSquared = Radius * Radius;
            if (distanceSquared > radiusSquared)
            {
                return ContainmentType.Disjoint;
            }
            if (distanceSquared < radiusSquared)
            {
                return ContainmentType.Contains;
            }
            return ContainmentType.Intersects;
        }

        public ContainmentType Contains(BoundingFrustum frustum)
        {
            if (!frustum.Intersects(this))
            {
                return ContainmentType.Disjoint;
            }
            float radiusSquared = Radius * Radius;
            foreach (Vector3 corner in frustum.GetCorners())
            {
                if (Vector3.DistanceSquared(corner, Center) > radiusSquared)
                {
                    return ContainmentType.Intersects;
                }
            }
            return ContainmentType.Contains;
        }

        /// <summary>
        /// The smallest sphere that holds both spheres.
        /// </summary>
        public static BoundingSphere CreateMerged(BoundingSphere original, BoundingSphere additional)
        {
            Vector3 offset = additional.Center - original.Center;
            float distance = offset.Length();
            if (distance + additional.Radius <= original.Radius)
            {
                return original;
            }
            if (distance + original.Radius <= additional.Radius)
            {
                return additional;
            }
            float radius = (distance + original.Radius + additional.Radius) * 0.5f;
            Vector3 center = original.Center + offset * ((radius - original.Radius) / distance);
            return new BoundingSphere(center, radius);
        }

        public bool Equals(BoundingSphere other)
        {
            return Center == other.Center && Radius == other.Radius;
        }

        public override bool Equals(object obj)
        {
            return obj is BoundingSphere && Equals((BoundingSphere)obj);
        }

        public override int GetHashCode()
        {
            return Center.GetHashCode() + Radius.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Center:{0} Radius:{1}}}", Center, Radius);
        }

        public static bool operator ==(BoundingSphere a, BoundingSphere b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(BoundingSphere a, BoundingSphere b)
        {
            return !a.Equals(b);
        }
    }
}
