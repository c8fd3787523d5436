/*
 * Models a convex outline as a vertex list plus a matching list of edge vectors that BuildEdges
 * derives from it, so callers can project points and take edge normals. An instance comes either
 * from a box, as a four-point trapezoid, or from a ground segment, as a triangle. Offset moves
 * only the points, which is enough because edges are differences between points and do not change
 * under translation.
 */
using System;
using System.Collections.Generic;
using KiloWatt.Base.Physics;
using Microsoft.Xna.Framework;
using IxvaZa.Maths;

namespace IxvaZa.Collision
{
    public class Polygon
    {
        /// <summary>
        /// Vertices in order; edges[i] runs from points[i] to the next vertex, and the last edge
        /// wraps back to points[0].
        /// </summary>
        List<Vector2> points = new List<Vector2>();
        List<Vector2> edges = new List<Vector2>();

        /// <summary>
        /// Builds a trapezoid from the box, with the Lo.Y side narrowed to the middle third;
        /// with Center.X 10 and Lo.X 4, f is 2 and that side spans 8 to 12.
        /// </summary>
        public Polygon(AABB aabb)
        {
            float f = aabb.Center.X - aabb.Lo.X;
            f /= 3.0f;
            points.Add(new Vector2(aabb.Center.X - f, aabb.Lo.Y));
            points.Add(new Vector2(aabb.Lo.X, aabb.Hi.Y));
            points.Add(new Vector2(aabb.Hi.X, aabb.Hi.Y));
            points.Add(new Vector2(aabb.Center.X + f, aabb.Lo.Y));
            BuildEdges();
        }

        /// <summary>
        /// Reads exactly Points[0], Points[1] and Points[2] of the segment, so it needs at least
        /// three points there; any further points are ignored.
        /// </summary>
        public Polygon(GroundSegment seg)
        {
            points.Add(new Vector2(seg.Points[0].X, seg.Points[0].Y));
            points.Add(new Vector2(seg.Points[1].X, seg.Points[1].Y));
            points.Add(new Vector2(seg.Points[2].X, seg.Points[2].Y));
            BuildEdges();
        }

        public void BuildEdges()
        {
            Vector2 p1;
            Vector2 p2;
            edges.Clear();
            for (int i = 0; i < points.Count; ++i)
            {
                p1 = points[i];
                if (i + 1 >= points.Count)
                {
                    p2 = points[0];
                }
                else
                {
                    p2 = points[i + 1];
                }
                // With points (0,0), (4,0), (4,3) the edges are (4,0), (0,3) and (-4,-3), which
                // sum to zero because the loop closes.
                edges.Add(p2 - p1);
            }
        }

        public List<Vector2> Edges
        {
            get { return edges; }
        }

        public List<Vector2> Points
        {
            get { return points; }
        }

        public Vector2 Center
        {
            get
            {

                float totalX = 0;
                float totalY = 0;
                for (int i = 0; i < points.Count; ++i)
                {
                    totalX += points[i].X;
                    totalY += points[i].Y;
                }
                // Plain vertex average, not the area centroid; with no points this divides zero by
                // zero and yields NaN.
                return new Vector2(totalX / points.Count, totalY / points.Count);
            }
        }

        public void Offset(Vector2 v)
        {
            Offset(v.X, v.Y);
        }

        public void Offset(float x, float y)
        {
            for (int i = 0; i < points.Count; ++i)
            {
                Vector2 p = points[i];
                points[i] = new Vector2(p.X + x, p.Y + y);
            }
        }

        public override string ToString()
        {
            string Str = "";
            for (int i = 0; i < points.Count; ++i)
            {
                if (Str != "")
                    Str += " ";
                Str += "{" + points[i].ToString() + "}";
            }
            return Str;
        }

    }
}
