// Stand-in for XNA Framework 3.1: Quaternion.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// XNA's Quaternion also offers multiplication, Normalize, Conjugate, Inverse, Slerp and
    /// CreateFromAxisAngle; this stub has none of them, so only construction, Identity, the two
    /// factory methods and equality are available.
    /// </summary>
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Quaternion Identity
        {
            get { return new Quaternion(0f, 0f, 0f, 1f); }
        }

        /// <summary>
        /// Roll about Z, then pitch about X, then yaw about Y.
        /// </summary>
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            float sr = (float)Math.Sin(roll * 0.5f);
            float cr = (float)Math.Cos(roll * 0.5f);
            float sp = (float)Math.Sin(pitch * 0.5f);
            float cp = (float)Math.Cos(pitch * 0.5f);
            float sy = (float)Math.Sin(yaw * 0.5f);
            float cy = (float)Math.Cos(yaw * 0.5f);
            return new Quaternion(
                cy * sp * cr + sy * cp * sr,
                sy * cp * cr - cy * sp * sr,
                cy * cp * sr - sy * sp * cr,
                cy * cp * cr + sy * sp * sr);
        }

        /// <summary>
        /// The rotation of a pure rotation matrix (the upper 3x3 part is read).
        /// </summary>
        public static Quaternion CreateFromRotationMatrix(Matrix matrix)
        {
            Quaternion result;
            float trace = matrix.M11 + matrix.M22 + matrix.M33;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f);
                result.W = s * 0.5f;
                s = 0.5f / s;
                result.X = (matrix.M23 - matrix.M32) * s;
                result.Y = (matrix.M31 - matrix.M13) * s;
                result.Z = (matrix.M12 - matrix.M21) * s;
            }
            else if (matrix.M11 >= matrix.M22 && matrix.M11 >= matrix.M33)
            {
                float s = (float)Math.Sqrt(1f + matrix.M11 - matrix.M22 - matrix.M33);
                float inv = 0.5f / s;
                result.X = 0.5f * s;
                result.Y = (matrix.M12 + matrix.M21) * inv;
                result.Z = (matrix.M13 + matrix.M31) * inv;
                result.W = (matrix.M23 - matrix.M32) * inv;
            }
            else if (matrix.M22 > matrix.M33)
            {
                float s = (float)Math.Sqrt(1f + matrix.M22 - matrix.M11 - matrix.M33);
                float inv = 0.5f / s;
                result.X = (matrix.M21 + matrix.M12) * inv;
                result.Y = 0.5f * s;
                result.Z = (matrix.M32 + matrix.M23) * inv;
                result.W = (matrix.M31 - matrix.M13) * inv;
            }
            else
            {
                float s = (float)Math.Sqrt(1f + matrix.M33 - matrix.M11 - matrix.M22);
                float inv = 0.5f / s;
                result.X = (matrix.M31 + matrix.M13) * inv;
                result.Y = (matrix.M32 + matrix.M23) * inv;
                result.Z = 0.5f * s;
                result.W = (matrix.M12 - matrix.M21) * inv;
            }
            return result;
        }

        public bool Equals(Quaternion other)
        {
            return X == other.X && Y == other.Y && Z == other.Z && W == other.W;
        }

        public override bool Equals(object obj)
        {
            return obj is Quaternion && Equals((Quaternion)obj);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X, Y, Z, W);
        }

        public static bool operator ==(Quaternion a, Quaternion b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Quaternion a, Quaternion b)
        {
            return !a.Equals(b);
        }
    }
}
