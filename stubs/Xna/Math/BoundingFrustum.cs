// Stand-in for XNA Framework 3.1: BoundingFrustum.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The volume a view * projection matrix maps into clip space (-w..w in x and y, 0..w in z).
    /// Its six planes face outwards.
    /// </summary>
    [Serializable]
    public class BoundingFrustum : IEquatable<BoundingFrustum>
    {
        public const int CornerCount = 8;

        // Corner indices of each face: near, far, left, right, top, bottom.
        private static readonly int[][] Faces =
        {
            new[] { 0, 1, 2, 3 },
            new[] { 4, 5, 6, 7 },
            new[] { 0, 3, 7, 4 },
            new[] { 1, 5, 6, 2 },
            new[] { 0, 4, 5, 1 },
            new[] { 3, 2, 6, 7 }
        };

        private Matrix matrix;
        private readonly Plane[] planes = new Plane[6];
        private readonly Vector3[] corners = new Vector3[CornerCount];

        public BoundingFrustum(Matrix value)
        {
            Matrix = value;
        }

        public Matrix Matrix
        {
            get { return matrix; }
            set
            {
                matrix = value;
                Matrix m = value;
                planes[0] = new Plane(-m.M13, -m.M23, -m.M33, -m.M43);
                planes[1] = new Plane(m.M13 - m.M14, m.M23 - m.M24, m.M33 - m.M34, m.M43 - m.M44);
                planes[2] = new Plane(-m.M14 - m.M11, -m.M24 - m.M21, -m.M34 - m.M31, -m.M44 - m.M41);
                planes[3] = new Plane(m.M11 - m.M14, m.M21 - m.M24, m.M31 - m.M34, m.M41 - m.M44);
                planes[4] = new Plane(m.M12 - m.M14, m.M22 - m.M24, m.M32 - m.M34, m.M42 - m.M44);
                planes[5] = new Plane(-m.M14 - m.M12, -m.M24 - m.M22, -m.M34 - m.M32, -m.M44 - m.M42);
                for (int i = 0; i < planes.Length; i++)
                {
                    planes[i].Normalize();
                }
                corners[0] = Intersection(planes[0], planes[2], planes[4]);
                corners[1] = Intersection(planes[0], planes[3], planes[4]);
                corners[2] = Intersection(planes[0], planes[3], planes[5]);
                corners[3] = Intersection(planes[0], planes[2], planes[5]);
                corners[4] = Intersection(planes[1], planes[2], planes[4]);
                corners[5] = Intersection(planes[1], planes[3], planes[4]);
                corners[6] = Intersection(planes[1], planes[3], planes[5]);
                corners[7] = Intersection(planes[1], planes[2], planes[5]);
            }
        }

        public Plane Near
        {
            get { return planes[0]; }
        }

        public Plane Far
        {
            get { return planes[1]; }
        }

        public Plane Left
        {
            get { return planes[2]; }
        }

        public Plane Right
        {
            get { return planes[3]; }
        }

        public Plane Top
        {
            get { return planes[4]; }
        }

        public Plane Bottom
        {
            get { return planes[5]; }
        }

        /// <summary>
        /// Near face first, then the far face, each going top-left, top-right, bottom-right,
        /// bottom-left.
        /// </summary>
        public Vector3[] GetCorners()
        {
            return (Vector3[])corners.Clone();
        }

        /// <summary>
        /// Plane test, as XNA does it: Disjoint when the box lies wholly in front of one plane,
        /// Contains when it lies behind all six, Intersects otherwise.
        /// </summary>
        public ContainmentType Contains(BoundingBox box)
        {
            bool crossing = false;
            foreach (Plane plane in planes)
            {
                PlaneIntersectionType side = plane.Intersects(box);
                if (side == PlaneIntersectionType.Front)
                {
                    return ContainmentType.Disjoint;
                }
                if (side == PlaneIntersectionType.Intersecting)
                {
                    crossing = true;
                }
            }
            return crossing ? ContainmentType.Intersects : ContainmentType.Contains;
        }

        public ContainmentType Contains(Vector3 point)
        {
            bool onSurface = false;
            foreach (Plane plane in planes)
            {
                float distance = plane.DotCoordinate(point);
                if (distance > 0f)
                {
                    return ContainmentType.Disjoint;
                }
                if (distance == 0f)
                {
                    onSurface = true;
                }
            }
            return onSurface ? ContainmentType.Intersects : ContainmentType.Contains;
        }

        /// <summary>
        /// Exact overlap test (separating axes: the face normals of both and the cross products
        /// of their edges).
        /// </summary>
        public bool Intersects(BoundingBox box)
        {
            Vector3[] boxCorners = box.GetCorners();
            Vector3[] boxAxes = { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ };
            foreach (Vector3 axis in boxAxes)
            {
                if (Separates(axis, boxCorners))
                {
                    return false;
                }
            }
            foreach (Plane plane in planes)
            {
                if (Separates(plane.Normal, boxCorners))
                {
                    return false;
                }
            }
            Vector3[] edges =
            {
                corners[1] - corners[0],
                corners[2] - corners[1],
                corners[4] - corners[0],
                corners[5] - corners[1],
                corners[6] - corners[2],
                corners[7] - corners[3]
            };
            foreach (Vector3 boxAxis in boxAxes)
            {
                foreach (Vector3 edge in edges)
                {
                    Vector3 axis = Vector3.Cross(boxAxis, edge);
                    if (axis.LengthSquared() > 1E-12f && Separates(axis, boxCorners))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Exact test: the sphere overlaps when its centre is inside or the nearest point of the
        /// frustum's surface lies within its radius.
        /// </summary>
        public bool Intersects(BoundingSphere sphere)
        {
            if (Contains(sphere.Center) != ContainmentType.Disjoint)
            {
                return true;
            }
            float radiusSquared = sphere.Radius * sphere.Radius;
            foreach (int[] face in Faces)
            {
                if (DistanceSquaredToFace(sphere.Center, face) <= radiusSquared)
                {
                    return true;
                }
            }
            return false;
        }

        private bool Separates(Vector3 axis, Vector3[] points)
        {
            float minA;
            float maxA;
            float minB;
            float maxB;
            Project(axis, corners, out minA, out maxA);
            Project(axis, points, out minB, out maxB);
            return maxA < minB || maxB < minA;
        }

        private static void Project(Vector3 axis, Vector3[] points, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector3 point in points)
            {
                float d = Vector3.Dot(axis, point);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
        }

        private float DistanceSquaredToFace(Vector3 point, int[] face)
        {
            Vector3 a = corners[face[0]];
            Vector3 normal = Vector3.Cross(corners[face[1]] - a, corners[face[3]] - a);
            if (normal.LengthSquared() > 0f)
            {
                normal.Normalize();
                Vector3 projected = point - normal * Vector3.Dot(point - a, normal);
                bool inside = true;
                float sign = 0f;
                for (int i = 0; i < face.Length && inside; i++)
                {
                    Vector3 p0 = corners[face[i]];
                    Vector3 p1 = corners[face[(i + 1) % face.Length]];
                    float s = Vector3.Dot(Vector3.Cross(p1 - p0, projected - p0), normal);
                    if (s != 0f)
                    {
                        if (sign != 0f && Math.Sign(s) != Math.Sign(sign))
                        {
                            inside = false;
                        }
                        sign = s;
                    }
                }
                if (inside)
                {
                    return Vector3.DistanceSquared(point, projected);
                }
            }
            float best = float.MaxValue;
            for (int i = 0; i < face.Length; i++)
            {
                Vector3 p0 = corners[face[i]];
                Vector3 p1 = corners[face[(i + 1) % face.Length]];
                Vector3 edge = p1 - p0;
                float lengthSquared = edge.LengthSquared();
                float t = lengthSquared > 0f ? MathHelper.Clamp(Vector3.Dot(point - p0, edge) / lengthSquared, 0f, 1f) : 0f;
                best = Math.Min(best, Vector3.DistanceSquared(point, p0 + edge * t));
            }
            return best;
        }

        private static Vector3 Intersection(Plane a, Plane b, Plane c)
        {
            Vector3 bc = Vector3.Cross(b.Normal, c.Normal);
            Vector3 ca = Vector3.Cross(c.Normal, a.Normal);
            Vector3 ab = Vector3.Cross(a.Normal, b.Normal);
            float denominator = Vector3.Dot(a.Normal, bc);
            return -(bc * a.D + ca * b.D + ab * c.D) / denominator;
        }

        public bool Equals(BoundingFrustum other)
        {
            return !ReferenceEquals(other, null) && matrix == other.matrix;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BoundingFrustum);
        }

        public override int GetHashCode()
        {
            return matrix.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Near:{0} Far:{1} Left:{2} Right:{3} Top:{4} Bottom:{5}}}",
                Near, Far, Left, Right, Top, Bottom);
        }

        public static bool operator ==(BoundingFrustum a, BoundingFrustum b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(BoundingFrustum a, BoundingFrustum b)
        {
            return !(a == b);
        }
    }
}
