/*
 * Draws an axis-aligned box as wireframe debug lines, passing each edge to
 * DebugDrawer.Instance.AddLine in one color. There are two overloads: one for the XNA BoundingBox
 * (Min/Max corners) and one for the physics library's AABB (Lo/Hi corners). The AABB overload
 * queues all twelve edges, while the BoundingBox overload queues eight, the edges running along X
 * and along Y.
 */
using KiloWatt.Base.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Debug;

namespace IxvaZa.Collision
{
    public static class BoundingBoxExtensions
    {
        public static void DrawDebug(this BoundingBox box, Color color)
        {
            DebugDrawer.Instance.AddLine(new Vector3(box.Min.X, box.Min.Y, box.Min.Z), new Vector3(box.Max.X, box.Min.Y, box.Min.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Min.X, box.Max.Y, box.Min.Z), new Vector3(box.Max.X, box.Max.Y, box.Min.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Min.X, box.Min.Y, box.Max.Z), new Vector3(box.Max.X, box.Min.Y, box.Max.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Min.X, box.Max.Y, box.Max.Z), new Vector3(box.Max.X, box.Max.Y, box.Max.Z), color);

            // These four run along Y and go round the box at the corners (MinX,MinZ), (MaxX,MinZ),
            // (MaxX,MaxZ) and (MinX,MaxZ), so consecutive lines share an X or Z value.
            DebugDrawer.Instance.AddLine(new Vector3(box.Min.X, box.Min.Y, box.Min.Z), new Vector3(box.Min.X, box.Max.Y, box.Min.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Max.X, box.Min.Y, box.Min.Z), new Vector3(box.Max.X, box.Max.Y, box.Min.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Max.X, box.Min.Y, box.Max.Z), new Vector3(box.Max.X, box.Max.Y, box.Max.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Min.X, box.Min.Y, box.Max.Z), new Vector3(box.Min.X, box.Max.Y, box.Max.Z), color);
        }

        /// <summary>
        /// Queues twelve lines: four along each of X, Y and Z.
        /// </summary>
        public static void DrawDebug(this AABB box, Color color)
        {
            // X and Z edges are interleaved here; the first line and the last three run along X,
            // the four between them run along Z.
            DebugDrawer.Instance.AddLine(new Vector3(box.Lo.X, box.Lo.Y, box.Lo.Z), new Vector3(box.Hi.X, box.Lo.Y, box.Lo.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Lo.X, box.Lo.Y, box.Lo.Z), new Vector3(box.Lo.X, box.Lo.Y, box.Hi.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Lo.X, box.Hi.Y, box.Lo.Z), new Vector3(box.Lo.X, box.Hi.Y, box.Hi.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Hi.X, box.Hi.Y, box.Lo.Z), new Vector3(box.Hi.X, box.Hi.Y, box.Hi.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Hi.X, box.Lo.Y, box.Lo.Z), new Vector3(box.Hi.X, box.Lo.Y, box.Hi.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Lo.X, box.Hi.Y, box.Lo.Z), new Vector3(box.Hi.X, box.Hi.Y, box.Lo.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Lo.X, box.Lo.Y, box.Hi.Z), new Vector3(box.Hi.X, box.Lo.Y, box.Hi.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Lo.X, box.Hi.Y, box.Hi.Z), new Vector3(box.Hi.X, box.Hi.Y, box.Hi.Z), color);

            // The Y-direction edges, one at each of the four X/Z corner pairs.
            DebugDrawer.Instance.AddLine(new Vector3(box.Lo.X, box.Lo.Y, box.Lo.Z), new Vector3(box.Lo.X, box.Hi.Y, box.Lo.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Hi.X, box.Lo.Y, box.Lo.Z), new Vector3(box.Hi.X, box.Hi.Y, box.Lo.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Hi.X, box.Lo.Y, box.Hi.Z), new Vector3(box.Hi.X, box.Hi.Y, box.Hi.Z), color);
            DebugDrawer.Instance.AddLine(new Vector3(box.Lo.X, box.Lo.Y, box.Hi.Z), new Vector3(box.Lo.X, box.Hi.Y, box.Hi.Z), color);
        }
    }
}
