// Stand-in for XNA Framework 3.1: Ray.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Ray : IEquatable<Ray>
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        /// <summary>
        /// Distance along the ray, in units of Direction, to where it enters the box; 0 when it
        /// starts inside; null when it misses.
        /// </summary>
        public float? Intersects(BoundingBox box)
        {
            return box.Intersects(this);
        }

        public bool Equals(Ray other)
        {
            return Position == other.Position && Direction == other.Direction;
        }

        public override bool Equals(object obj)
        {
            return obj is Ray && Equals((Ray)obj);
        }

        public override int GetHashCode()
        {
            return Position.GetHashCode() + Direction.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Position:{0} Direction:{1}}}", Position, Direction);
        }

        public static bool operator ==(Ray a, Ray b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Ray a, Ray b)
        {
            return !a.Equals(b);
        }
    }
}
