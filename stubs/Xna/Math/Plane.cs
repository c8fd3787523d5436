// Stand-in for XNA Framework 3.1: Plane (used by BoundingFrustum).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The plane Dot(Normal, p) + D = 0; points with a positive value are in front of it.
    /// </summary>
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        public Vector3 Normal;
        public float D;

        public Plane(float a, float b, float c, float d)
        {
            Normal = new Vector3(a, b, c);
            D = d;
        }

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }

        public void Normalize()
        {
            // XNA skips the rescale when the normal's squared length is already within float
            // epsilon of 1, while this stub always divides by the length, so a unit normal can
            // come out slightly different.
            float inv = 1f / Normal.Length();
            Normal *= inv;
            D *= inv;
        }

        public float DotCoordinate(Vector3 value)
        {
            return Vector3.Dot(Normal, value) + D;
        }

        public PlaneIntersectionType Intersects(BoundingBox box)
        {
            Vector3 nearest;
            Vector3 farthest;
            nearest.X = Normal.X >= 0f ? box.Min.X : box.Max.X;
            nearest.Y = Normal.Y >= 0f ? box.Min.Y : box.Max.Y;
            nearest.Z = Normal.Z >= 0f ? box.Min.Z : box.Max.Z;
            farthest.X = Normal.X >= 0f ? box.Max.X : box.Min.X;
            farthest.Y = Normal.Y >= 0f ? box.Max.Y : box.Min.Y;
            farthest.Z = Normal.Z >= 0f ? box.Max.Z : box.Min.Z;
            if (DotCoordinate(nearest) > 0f)
            {
                return PlaneIntersectionType.Front;
            }
            if (DotCoordinate(farthest) < 0f)
            {
                return PlaneIntersectionType.Back;
            }
            return PlaneIntersectionType.Intersecting;
        }

        public bool Equals(Plane other)
        {
            return Normal == other.Normal && D == other.D;
        }

        public override bool Equals(object obj)
        {
            return obj is Plane && Equals((Plane)obj);
        }

        public override int GetHashCode()
        {
            return Normal.GetHashCode() + D.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Normal:{0} D:{1}}}", Normal, D);
        }

        public static bool operator ==(Plane a, Plane b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Plane a, Plane b)
        {
            return !a.Equals(b);
        }
    }
}
