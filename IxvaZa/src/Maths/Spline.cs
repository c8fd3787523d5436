using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxvaZa.Maths
{
    /// <summary>
    /// A curve through control points with one tangent per point; subclasses build the lists and
    /// interpolate.
    /// </summary>
    public abstract class Spline<T>
    {
        protected List<T> pointList;
        protected List<T> tangentList;

        /// <summary>
        /// False makes Clear do nothing, so a map spline shared by entities is never emptied.
        /// </summary>
        public bool Clearable = true;

        /// <summary>
        /// Hermite basis: (t³, t², t, 1) times this gives the weights of start point, end point,
        /// start tangent and end tangent, e.g. t 0 gives (1, 0, 0, 0).
        /// </summary>
        protected static Matrix hermitePoly = new Matrix(
            2f, -2f, 1f, 1f,
            -3f, 3f, -2f, -1f,
            0f, 0f, 1f, 0f,
            1f, 0f, 0f, 0f);

        public int PointCount
        {
            get { return pointList.Count; }
        }

        public T GetPoint(int index)
        {
            return pointList[index];
        }

        /// <summary>
        /// Appends a point; the tangents are rebuilt by RecalculateTangents.
        /// </summary>
        public void AddPoint(T point)
        {
            pointList.Add(point);
        }

        public void Clear()
        {
            if (!Clearable)
                return;
            pointList.Clear();
            tangentList.Clear();
        }

        public abstract Vector3 Interpolate(float t);

        public abstract Vector3 Interpolate(int index, float t);

        public abstract void RecalculateTangents();
    }
}
