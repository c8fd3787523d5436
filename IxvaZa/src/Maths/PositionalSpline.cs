/*
 * Holds Vector3 control points and their tangents, and evaluates a cubic Hermite curve through
 * them using the base class's hermitePoly matrix. RecalculateTangents derives each tangent from
 * neighbouring points and then calls GenerateSubPoints. That method measures each segment into
 * Distances and, unless Quick is set, resamples the whole curve into SubPoints. InterpolateFast
 * and InterpolateFastNext read SubPoints and fall back to exact evaluation when it is empty, so
 * point edits need RecalculateTangents before the fast lookups reflect them.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using ObdaDex.Utility;
using IxvaZa.Utility;

namespace IxvaZa.Maths
{
	/// <summary>
    /// A spline of Vector3
	/// </summary>
	public sealed class PositionalSpline : Spline<Vector3>
	{
		public string Name;
        public float Deviation;
        /// <summary>
        /// One sampled length per control point, written by GenerateSubPoints. The last entry is
        /// always 0, because the indexed Interpolate returns the final point itself for every
        /// sample.
        /// </summary>
        public List<float> Distances = new List<float>();
        public float Accuracy = 100000f;
        public bool MapGenerated;
        /// <summary>
        /// When set, the fast lookups wrap t into the range 0 to 1 instead of clamping it;
        /// RecalculateTangents neither reads nor sets it.
        /// </summary>
        public bool Looped;
        /// <summary>
        /// When set, GenerateSubPoints stops after measuring Distances and leaves SubPoints empty.
        /// </summary>
        public bool Quick;
        #region Constructors
        /// <summary>
        /// Instantiate a new PositionalSpline
        /// </summary>
        public PositionalSpline()
        {

            pointList = new List<Vector3>();
            tangentList = new List<Vector3>();

        }


        #endregion
        /// <summary>
        /// Sum of straight-line distances between consecutive control points, not along the curve;
        /// 0 for fewer than two points.
        /// </summary>
        public float Length
        {
            get
            {
                float Ret = 0;
                bool First = true;
                Vector3 lastPoint = Vector3.Zero;
                foreach (Vector3 point in pointList)
                {
                    if (!First)
                    {
                        Ret += (lastPoint - point).Length();
                    }
                    First = false;
                    lastPoint = point;
                }
                return Ret;
            }
        }
        /// <summary>
        /// Curve samples in increasing t, built by GenerateSubPoints for index lookups.
        /// </summary>
        public List<Vector3> SubPoints = new List<Vector3>();

        /// <summary>
        /// Sum of Distances, the sampled curve length; 0 until GenerateSubPoints has run.
        /// </summary>
        public float TrueLength
        {
            get
            {
                float Ret = 0f;
                foreach (float d in Distances)
                {
                    float Dist = d;
                    Ret += Dist;
                }
                return Ret;
            }
        }

        #region Interface
        /// <summary>
        /// Clamps t to the range 0 to 1 and maps it to a segment. With 5 points, t = 0.6 gives tt =
        /// 2.4, segment 2 and local t 0.4. t = 1 gives index 4, the last point, which the indexed
        /// overload returns unchanged.
        /// </summary>
        public override Vector3 Interpolate(float t)
        {
            if (t > 1f)
                t = 1f;
            if (t < 0f)
                t = 0f;

            float tt = t * (pointList.Count - 1);
            int index= (int)tt;

            t = tt - index;
            return Interpolate(index, t);
        }

        /// <summary>
        /// Returns the Distances entry for the segment containing t, stepping back one index when t
        /// lands on the final zero entry. With 5 points, t = 1 maps to index 4, which becomes 3; an
        /// index past the list returns the last entry.
        /// </summary>
        public float LengthOfSegment(float t)
        {
            float tt = t * (pointList.Count - 1);
            int index = (int)tt;

            if (index == Distances.Count - 1)
                index--;

            if (index >= Distances.Count)
                return Distances[Distances.Count - 1];
            return Distances[index];
        }
        public Vector3 InterpolateFast(float t)
        {

          // Without samples, the exact curve is evaluated instead.
          if (SubPoints.Count == 0)
              return Interpolate(t);
          // A looped spline reduces t into the range 0 to 1, so 1.25 becomes 0.25; an open spline
          // clamps to the first or last sample.
          while (t >= 1f)
          {
              if (!Looped)
                  break;
          t -= 1f;
          }
          while (t < 0f && Looped)
          {
              t += 1f;
          }
          if (t <= 0 && !Looped)
          {
              return SubPoints[0];
          }
  
          if (t >= 1f && !Looped)
          {
              return SubPoints[SubPoints.Count - 1];
          }
          // Picks the sample at or just below t; with 200 samples, t = 0.5 gives index 100.
          int index = (int)(t * (float)SubPoints.Count);
          Vector3 Point = SubPoints[index];

            return new Vector3(Point.X, Point.Y, Point.Z);
        }

        /// <summary>
        /// Returns the sample after the one InterpolateFast picks for the same t, wrapping to the
        /// first sample on a looped spline and staying on the last otherwise.
        /// </summary>
        public Vector3 InterpolateFastNext(float t)
        {

            if(SubPoints.Count==0)
                return Interpolate(t);



            
                while (t > 1f)
                {
                    if (!Looped)
                        break;
                    t -= 1f;
                }
            while (t < 0f && Looped)
            {
                t += 1f;
            }
            if (t <= 0 && !Looped)
            {
                return SubPoints[0];
            }

            if (t >= 1f && !Looped)
            {
                return SubPoints[SubPoints.Count - 1];
            }
            int index = (int)(t * (float)SubPoints.Count);

            if (index < SubPoints.Count-1)
                index+=1;
            else if (Looped)
                index = 0;
            Vector3 Point = SubPoints[index];
            return new Vector3(Point.X, Point.Y, Point.Z);
        }






        #endregion
        /// <summary>
        /// Evaluates segment index at local t in Hermite form: the row (t³, t², t, 1) times
        /// hermitePoly gives four weights, which combine the start point, end point and both
        /// tangents stored as matrix rows. Only XYZ of the result is kept. The last index has no
        /// following point and returns itself, and a t of exactly 0 or 1 returns an endpoint
        /// directly.
        /// </summary>
        public override Vector3 Interpolate(int index, float t)
        {

            Contract.Requires(index >= 0, "index", "Spline point index underrun.");
            Contract.Requires(index < pointList.Count, "index", "Spline point index overrun.");

            if (index + 1 == pointList.Count)
            {
                return pointList[index];
            }
            if (t == 0)
                return pointList[index];
            if (t == 1)
                return pointList[index + 1];
            float tt = t * t;
            float ttt = tt * t;

            Vector4 h = new Vector4(ttt, tt, t, 1);

            Vector3 a = pointList[index];
            Vector3 b = pointList[index + 1];
            Vector3 c = tangentList[index];
            Vector3 d = tangentList[index + 1];

            Matrix mat = new Matrix();
            mat.M11 = a.X;
            mat.M12 = a.Y;
            mat.M13 = a.Z;
            mat.M14 = 1f;

            mat.M21 = b.X;
            mat.M22 = b.Y;
            mat.M23 = b.Z;
            mat.M24 = 1f;

            mat.M31 = c.X;
            mat.M32 = c.Y;
            mat.M33 = c.Z;
            mat.M34 = 1f;

            mat.M41 = d.X;
            mat.M42 = d.Y;
            mat.M43 = d.Z;
            mat.M44 = 1f;
            Vector4 r = h.NewMultiply(Spline<Vector3>.hermitePoly);
            r = r.NewMultiply(mat);
            return new Vector3(r.X, r.Y, r.Z);
        }




        /// <summary>
        /// Measures each segment by summing the chord lengths between eight samples at local t 0,
        /// 0.125, up to 0.875, storing each sum in Distances and adding it to Total. Unless Quick
        /// is set, the whole curve is then resampled by advancing t by 1 / (segment length ×
        /// Total); with a Total of 100 and a segment of 20, that step is 0.0005.
        /// </summary>
        public void GenerateSubPoints()
        {

            SubPoints.Clear();
            Distances.Clear();
            float step = 0.125f;
            float current = 0;
            int index = 0;
            float Total = 0;
            foreach (var point in pointList)
            {
                current = 0;
                float ret = 0;
                Vector3 P0 = Interpolate(index, current);

                current += step;
                Vector3 P1 = Interpolate(index, current);
                current += step;
                Vector3 P2 = Interpolate(index, current);
                current += step;
                Vector3 P3 = Interpolate(index, current);
                current += step;
                Vector3 P4 = Interpolate(index, current);
                current += step;
                Vector3 P5 = Interpolate(index, current);
                current += step;
                Vector3 P6 = Interpolate(index, current);
                current += step;
                Vector3 P7 = Interpolate(index, current);
                current += step;
                SubPoints.Add(P0);
                SubPoints.Add(P1);
                SubPoints.Add(P2);
                SubPoints.Add(P3);
                SubPoints.Add(P5);
                SubPoints.Add(P6);
                SubPoints.Add(P7);
                ret += (P0 - P1).Length();
                ret += (P1 - P2).Length();
                ret += (P2 - P3).Length();
                ret += (P3 - P4).Length();
                ret += (P4 - P5).Length();
                ret += (P5 - P6).Length();
                ret += (P6 - P7).Length();
                Total += ret;

                Distances.Add(ret);
                index++;
            }
            // The per-segment samples serve only the length pass; SubPoints is rebuilt below, or
            // left empty when Quick is set.
            SubPoints.Clear();
            if (Quick)
                return;

      


            float t = 0;
            while (t <= 1)
            {

                SubPoints.Add(Interpolate(t));
                t += 1f / LengthOfSegment(t) / Total;


            }
            // Makes the curve's end point the final sample.
            if(t!=1f)
                SubPoints.Add(Interpolate(1));
        }
        /// <summary>
        /// Rebuilds tangents as half the difference of each point's neighbours, then regenerates
        /// the samples. Points (0,0,0), (2,0,0) and (4,2,0) give a middle tangent of (2,1,0). With
        /// fewer than two points, tangents stay empty and no samples are made.
        /// </summary>
        public override void RecalculateTangents()
        {


            tangentList.Clear();

            int i;
            int count = pointList.Count;

            if (count < 2)
            {
                return;
            }
            bool looped;
            // Equal first and last points mark a closed curve: the first tangent uses the point
            // before the repeated end, and the last tangent copies the first so the join is
            // smooth.
            if (pointList[0] == pointList[count - 1])
                looped = true;
            else
                looped = false;
            for (i = 0; i < count; i++)
            {
                if (i == 0)
                {
                    if (looped)
                    {
                        tangentList.Add(0.5f * (pointList[1] - pointList[count - 2]));
                    }
                    else
                    {

                        tangentList.Add(0.5f * (pointList[1] - pointList[0]));
                    }

                }
                else if (i == count - 1)
                {

                    if (looped)
                    {
                        tangentList.Add(tangentList[0]);
                    }
                    else
                    {

                        tangentList.Add(0.5f * (pointList[i] - pointList[i - 1]));
                    }

                }
                else
                {
                    
                        tangentList.Add(0.5f * (pointList[i + 1] - pointList[i - 1]));

                }



            }
            GenerateSubPoints();
        }

        /// <summary>
        /// Replaces the last point without recomputing tangents or samples; RecalculateTangents
        /// rebuilds them.
        /// </summary>
        public void EditLastPoint(Vector3 vector3)
        {
            pointList.RemoveAt(pointList.Count - 1);
            pointList.Add(vector3);
        }
        /// <summary>
        /// Rounds X and Y of the first and last points to whole numbers by their fractional part,
        /// leaving Z unchanged: 3.5 becomes 4 and 3.49 becomes 3.
        /// </summary>
        public void SnapStartEnd()
        {
            Vector3 rep = pointList[pointList.Count - 1];
            if (rep.X - (int)rep.X >= .5f)
                rep.X = (int)rep.X+1;
            else
                rep.X = (int)rep.X;
            if (rep.Y - (int)rep.Y >= .5f)
                rep.Y = (int)rep.Y+1;
            else
                rep.Y = (int)rep.Y;
            pointList.RemoveAt(pointList.Count - 1);

            pointList.Add(rep);

             rep = pointList[0];
            if (rep.X - (int)rep.X >= .5f)
                rep.X = (int)rep.X+1;
            else
                rep.X = (int)rep.X;
            if (rep.Y - (int)rep.Y >= .5f)
                rep.Y = (int)rep.Y+1;
            else
                rep.Y = (int)rep.Y;
            pointList.RemoveAt(0);
            pointList.Insert(0,rep);
        }
	}
}
