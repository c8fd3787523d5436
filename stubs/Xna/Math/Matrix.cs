// Stand-in for XNA Framework 3.1: Matrix (right-handed, row vectors: v * M; translation in M41..M43).
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11;
        public float M12;
        public float M13;
        public float M14;
        public float M21;
        public float M22;
        public float M23;
        public float M24;
        public float M31;
        public float M32;
        public float M33;
        public float M34;
        public float M41;
        public float M42;
        public float M43;
        public float M44;

        public Matrix(
            float m11, float m12, float m13, float m14,
            float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34,
            float m41, float m42, float m43, float m44)
        {
            M11 = m11;
            M12 = m12;
            M13 = m13;
            M14 = m14;
            M21 = m21;
            M22 = m22;
            M23 = m23;
            M24 = m24;
            M31 = m31;
            M32 = m32;
            M33 = m33;
            M34 = m34;
            M41 = m41;
            M42 = m42;
            M43 = m43;
            M44 = m44;
        }

        public static Matrix Identity
        {
            get
            {
                return new Matrix(
                    1f, 0f, 0f, 0f,
                    0f, 1f, 0f, 0f,
                    0f, 0f, 1f, 0f,
                    0f, 0f, 0f, 1f);
            }
        }

        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set
            {
                M41 = value.X;
                M42 = value.Y;
                M43 = value.Z;
            }
        }

        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
            set
            {
                M21 = value.X;
                M22 = value.Y;
                M23 = value.Z;
            }
        }

        public Vector3 Right
        {
            get { return new Vector3(M11, M12, M13); }
            set
            {
                M11 = value.X;
                M12 = value.Y;
                M13 = value.Z;
            }
        }

        public Vector3 Forward
        {
            get { return new Vector3(-M31, -M32, -M33); }
            set
            {
                M31 = -value.X;
                M32 = -value.Y;
                M33 = -value.Z;
            }
        }

        public Vector3 Backward
        {
            get { return new Vector3(M31, M32, M33); }
            set
            {
                M31 = value.X;
                M32 = value.Y;
                M33 = value.Z;
            }
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return CreateTranslation(position.X, position.Y, position.Z);
        }

        public static Matrix CreateTranslation(float xPosition, float yPosition, float zPosition)
        {
            Matrix result = Identity;
            result.M41 = xPosition;
            result.M42 = yPosition;
            result.M43 = zPosition;
            return result;
        }

        public static Matrix CreateScale(float scale)
        {
            return CreateScale(scale, scale, scale);
        }

        public static Matrix CreateScale(Vector3 scales)
        {
            return CreateScale(scales.X, scales.Y, scales.Z);
        }

        public static Matrix CreateScale(float xScale, float yScale, float zScale)
        {
            Matrix result = Identity;
            result.M11 = xScale;
            result.M22 = yScale;
            result.M33 = zScale;
            return result;
        }

        public static Matrix CreateRotationX(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix result = Identity;
            result.M22 = c;
            result.M23 = s;
            result.M32 = -s;
            result.M33 = c;
            return result;
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix result = Identity;
            result.M11 = c;
            result.M13 = -s;
            result.M31 = s;
            result.M33 = c;
            return result;
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix result = Identity;
            result.M11 = c;
            result.M12 = s;
            result.M21 = -s;
            result.M22 = c;
            return result;
        }

        public static Matrix CreateFromQuaternion(Quaternion quaternion)
        {
            float xx = quaternion.X * quaternion.X;
            float yy = quaternion.Y * quaternion.Y;
            float zz = quaternion.Z * quaternion.Z;
            float xy = quaternion.X * quaternion.Y;
            float zw = quaternion.Z * quaternion.W;
            float zx = quaternion.Z * quaternion.X;
            float yw = quaternion.Y * quaternion.W;
            float yz = quaternion.Y * quaternion.Z;
            float xw = quaternion.X * quaternion.W;
            Matrix result = Identity;
            result.M11 = 1f - 2f * (yy + zz);
            result.M12 = 2f * (xy + zw);
            result.M13 = 2f * (zx - yw);
            result.M21 = 2f * (xy - zw);
            result.M22 = 1f - 2f * (zz + xx);
            result.M23 = 2f * (yz + xw);
            result.M31 = 2f * (zx + yw);
            result.M32 = 2f * (yz - xw);
            result.M33 = 1f - 2f * (yy + xx);
            return result;
        }

        /// <summary>
        /// Roll about Z, then pitch about X, then yaw about Y.
        /// </summary>
        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return CreateFromQuaternion(Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 zAxis = Vector3.Normalize(cameraPosition - cameraTarget);
            Vector3 xAxis = Vector3.Normalize(Vector3.Cross(cameraUpVector, zAxis));
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            return new Matrix(
                xAxis.X, yAxis.X, zAxis.X, 0f,
                xAxis.Y, yAxis.Y, zAxis.Y, 0f,
                xAxis.Z, yAxis.Z, zAxis.Z, 0f,
                -Vector3.Dot(xAxis, cameraPosition), -Vector3.Dot(yAxis, cameraPosition), -Vector3.Dot(zAxis, cameraPosition), 1f);
        }

        /// <summary>
        /// Right-handed perspective projection to clip space with depth 0 at the near plane and
        /// 1 at the far plane.
        /// </summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            if (fieldOfView <= 0f || fieldOfView >= MathHelper.Pi)
            {
                throw new ArgumentOutOfRangeException("fieldOfView");
            }
            if (nearPlaneDistance <= 0f)
            {
                throw new ArgumentOutOfRangeException("nearPlaneDistance");
            }
            if (farPlaneDistance <= 0f)
            {
                throw new ArgumentOutOfRangeException("farPlaneDistance");
            }
            if (nearPlaneDistance >= farPlaneDistance)
            {
                throw new ArgumentOutOfRangeException("nearPlaneDistance");
            }
            float yScale = 1f / (float)Math.Tan(fieldOfView * 0.5f);
            float xScale = yScale / aspectRatio;
            Matrix result = new Matrix();
            result.M11 = xScale;
            result.M22 = yScale;
            result.M33 = farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            result.M34 = -1f;
            result.M43 = nearPlaneDistance * farPlaneDistance / (nearPlaneDistance - farPlaneDistance);
            return result;
        }

        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            Matrix result = Identity;
            result.M11 = 2f / (right - left);
            result.M22 = 2f / (top - bottom);
            result.M33 = 1f / (zNearPlane - zFarPlane);
            result.M41 = (left + right) / (left - right);
            result.M42 = (top + bottom) / (bottom - top);
            result.M43 = zNearPlane / (zNearPlane - zFarPlane);
            return result;
        }

        public static Matrix Invert(Matrix matrix)
        {
            float s0 = matrix.M11 * matrix.M22 - matrix.M21 * matrix.M12;
            float s1 = matrix.M11 * matrix.M23 - matrix.M21 * matrix.M13;
            float s2 = matrix.M11 * matrix.M24 - matrix.M21 * matrix.M14;
            float s3 = matrix.M12 * matrix.M23 - matrix.M22 * matrix.M13;
            float s4 = matrix.M12 * matrix.M24 - matrix.M22 * matrix.M14;
            float s5 = matrix.M13 * matrix.M24 - matrix.M23 * matrix.M14;
            float c5 = matrix.M33 * matrix.M44 - matrix.M43 * matrix.M34;
            float c4 = matrix.M32 * matrix.M44 - matrix.M42 * matrix.M34;
            float c3 = matrix.M32 * matrix.M43 - matrix.M42 * matrix.M33;
            float c2 = matrix.M31 * matrix.M44 - matrix.M41 * matrix.M34;
            float c1 = matrix.M31 * matrix.M43 - matrix.M41 * matrix.M33;
            float c0 = matrix.M31 * matrix.M42 - matrix.M41 * matrix.M32;
            float inv = 1f / (s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0);

            Matrix result;
            result.M11 = (matrix.M22 * c5 - matrix.M23 * c4 + matrix.M24 * c3) * inv;
            result.M12 = (-matrix.M12 * c5 + matrix.M13 * c4 - matrix.M14 * c3) * inv;
            result.M13 = (matrix.M42 * s5 - matrix.M43 * s4 + matrix.M44 * s3) * inv;
            result.M14 = (-matrix.M32 * s5 + matrix.M33 * s4 - matrix.M34 * s3) * inv;
            result.M21 = (-matrix.M21 * c5 + matrix.M23 * c2 - matrix.M24 * c1) * inv;
            result.M22 = (matrix.M11 * c5 - matrix.M13 * c2 + matrix.M14 * c1) * inv;
            result.M23 = (-matrix.M41 * s5 + matrix.M43 * s2 - matrix.M44 * s1) * inv;
            result.M24 = (matrix.M31 * s5 - matrix.M33 * s2 + matrix.M34 * s1) * inv;
            result.M31 = (matrix.M21 * c4 - matrix.M22 * c2 + matrix.M24 * c0) * inv;
            result.M32 = (-matrix.M11 * c4 + matrix.M12 * c2 - matrix.M14 * c0) * inv;
            result.M33 = (matrix.M41 * s4 - matrix.M42 * s2 + matrix.M44 * s0) * inv;
            result.M34 = (-matrix.M31 * s4 + matrix.M32 * s2 - matrix.M34 * s0) * inv;
            result.M41 = (-matrix.M21 * c3 + matrix.M22 * c1 - matrix.M23 * c0) * inv;
            result.M42 = (matrix.M11 * c3 - matrix.M12 * c1 + matrix.M13 * c0) * inv;
            result.M43 = (-matrix.M41 * s3 + matrix.M42 * s1 - matrix.M43 * s0) * inv;
            result.M44 = (matrix.M31 * s3 - matrix.M32 * s1 + matrix.M33 * s0) * inv;
            return result;
        }

        /// <summary>
        /// Splits a scale * rotation * translation matrix into its parts. Returns false (with an
        /// identity rotation) when a scale is zero.
        /// </summary>
        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            translation = new Vector3(M41, M42, M43);
            Vector3 right = new Vector3(M11, M12, M13);
            Vector3 up = new Vector3(M21, M22, M23);
            Vector3 back = new Vector3(M31, M32, M33);
            scale = new Vector3(right.Length(), up.Length(), back.Length());
            if (Vector3.Dot(Vector3.Cross(right, up), back) < 0f)
            {
                scale.X = -scale.X;
            }
            if (scale.X == 0f || scale.Y == 0f || scale.Z == 0f)
            {
                rotation = Quaternion.Identity;
                return false;
            }
            right /= scale.X;
            up /= scale.Y;
            back /= scale.Z;
            Matrix r = Identity;
            r.Right = right;
            r.Up = up;
            r.Backward = back;
            rotation = Quaternion.CreateFromRotationMatrix(r);
            return true;
        }

        public static Matrix Multiply(Matrix matrix1, Matrix matrix2)
        {
            Matrix result;
            result.M11 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21 + matrix1.M13 * matrix2.M31 + matrix1.M14 * matrix2.M41;
            result.M12 = matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M32 + matrix1.M14 * matrix2.M42;
            result.M13 = matrix1.M11 * matrix2.M13 + matrix1.M12 * matrix2.M23 + matrix1.M13 * matrix2.M33 + matrix1.M14 * matrix2.M43;
            result.M14 = matrix1.M11 * matrix2.M14 + matrix1.M12 * matrix2.M24 + matrix1.M13 * matrix2.M34 + matrix1.M14 * matrix2.M44;
            result.M21 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21 + matrix1.M23 * matrix2.M31 + matrix1.M24 * matrix2.M41;
            result.M22 = matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M32 + matrix1.M24 * matrix2.M42;
            result.M23 = matrix1.M21 * matrix2.M13 + matrix1.M22 * matrix2.M23 + matrix1.M23 * matrix2.M33 + matrix1.M24 * matrix2.M43;
            result.M24 = matrix1.M21 * matrix2.M14 + matrix1.M22 * matrix2.M24 + matrix1.M23 * matrix2.M34 + matrix1.M24 * matrix2.M44;
            result.M31 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M21 + matrix1.M33 * matrix2.M31 + matrix1.M34 * matrix2.M41;
            result.M32 = matrix1.M31 * matrix2.M12 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M32 + matrix1.M34 * matrix2.M42;
            result.M33 = matrix1.M31 * matrix2.M13 + matrix1.M32 * matrix2.M23 + matrix1.M33 * matrix2.M33 + matrix1.M34 * matrix2.M43;
            result.M34 = matrix1.M31 * matrix2.M14 + matrix1.M32 * matrix2.M24 + matrix1.M33 * matrix2.M34 + matrix1.M34 * matrix2.M44;
            result.M41 = matrix1.M41 * matrix2.M11 + matrix1.M42 * matrix2.M21 + matrix1.M43 * matrix2.M31 + matrix1.M44 * matrix2.M41;
            result.M42 = matrix1.M41 * matrix2.M12 + matrix1.M42 * matrix2.M22 + matrix1.M43 * matrix2.M32 + matrix1.M44 * matrix2.M42;
            result.M43 = matrix1.M41 * matrix2.M13 + matrix1.M42 * matrix2.M23 + matrix1.M43 * matrix2.M33 + matrix1.M44 * matrix2.M43;
            result.M44 = matrix1.M41 * matrix2.M14 + matrix1.M42 * matrix2.M24 + matrix1.M43 * matrix2.M34 + matrix1.M44 * matrix2.M44;
            return result;
        }

        public bool Equals(Matrix other)
        {
            return M11 == other.M11 && M12 == other.M12 && M13 == other.M13 && M14 == other.M14
                && M21 == other.M21 && M22 == other.M22 && M23 == other.M23 && M24 == other.M24
                && M31 == other.M31 && M32 == other.M32 && M33 == other.M33 && M34 == other.M34
                && M41 == other.M41 && M42 == other.M42 && M43 == other.M43 && M44 == other.M44;
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix && Equals((Matrix)obj);
        }

        public override int GetHashCode()
        {
            return M11.GetHashCode() + M12.GetHashCode() + M13.GetHashCode() + M14.GetHashCode()
                + M21.GetHashCode() + M22.GetHashCode() + M23.GetHashCode() + M24.GetHashCode()
                + M31.GetHashCode() + M32.GetHashCode() + M33.GetHashCode() + M34.GetHashCode()
                + M41.GetHashCode() + M42.GetHashCode() + M43.GetHashCode() + M44.GetHashCode();
        }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return "{ "
                + string.Format(c, "{{M11:{0} M12:{1} M13:{2} M14:{3}}} ", M11, M12, M13, M14)
                + string.Format(c, "{{M21:{0} M22:{1} M23:{2} M24:{3}}} ", M21, M22, M23, M24)
                + string.Format(c, "{{M31:{0} M32:{1} M33:{2} M34:{3}}} ", M31, M32, M33, M34)
                + string.Format(c, "{{M41:{0} M42:{1} M43:{2} M44:{3}}} ", M41, M42, M43, M44)
                + "}";
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            return Multiply(matrix1, matrix2);
        }

        public static bool operator ==(Matrix matrix1, Matrix matrix2)
        {
            return matrix1.Equals(matrix2);
        }

        public static bool operator !=(Matrix matrix1, Matrix matrix2)
        {
            return !matrix1.Equals(matrix2);
        }
    }
}
