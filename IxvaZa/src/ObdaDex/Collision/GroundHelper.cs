/*
 * Measures how much ground lies to the right or left of an anchored entity by walking segments
 * from its anchor point and then following the Right or Left links between ground pieces.
 * Unanchored entities get a fixed 10000.
 */
#region

using KiloWatt.Base;
using Microsoft.Xna.Framework;
using IxvaZa.Collision;
using IxvaZa.Control;
using IxvaZa.Maths;
using IxvaZa.Utility;

#endregion

namespace ObdaDex.Collision
{
    public class GroundHelper
    {
        public static float FindSpaceToRightOf(IxvaZa.Entities.BaseEntity Entity, float Max)
        {
            float space = 0;
            if (Entity.GroundAnchor.Anchored == false) { return 10000.0f; }
            Ground cur = Entity.GroundAnchor.ConnectedGround;
            float delta = Entity.GroundAnchor.GroundSegmentDelta;
            int index = Entity.GroundAnchor.GroundSegment;

            GroundSegment seg = cur.Segments[index];
            // Only the part of the current segment past the anchor counts: a segment 10 long with
            // delta 0.25 adds 7.5 here, and the left-hand search adds 2.5.
            space += (seg.Points[1] - seg.Points[0]).Length() * (1.0f - delta);
            ++index;
            while(true)
            {
                for(; index < cur.Segments.Count; ++index)
                {
                    seg = cur.Segments[index];
                    space += (seg.Points[1] - seg.Points[0]).Length();
                }
                if(cur.Right == null)
                { break; }
                cur = cur.Right;
                index = 0;

                // Max is checked only after a whole ground piece has been summed, so the result
                // can exceed Max; the walk also ends when no neighbour is linked.
                if (space >= Max)
                { break; }
            }
            return space;
        }

        public static float FindSpaceToLeftOf(IxvaZa.Entities.BaseEntity Entity, float Max)
        {
            float space = 0;
            if (Entity.GroundAnchor.Anchored == false) { return 10000.0f; }
            Ground cur = Entity.GroundAnchor.ConnectedGround;
            float delta = Entity.GroundAnchor.GroundSegmentDelta;
            int index = Entity.GroundAnchor.GroundSegment;

            GroundSegment seg = cur.Segments[index];
            space += (seg.Points[1] - seg.Points[0]).Length() * delta;
            --index;
            while (true)
            {
                for (; index >= 0; --index)
                {
                    seg = cur.Segments[index];
                    space += (seg.Points[1] - seg.Points[0]).Length();
                }
                if (cur.Left == null)
                { break; }
                cur = cur.Left;
                // Resumes from the last segment of the left neighbour so segments are still
                // visited nearest first.
                index = cur.Segments.Count-1;
                if (space >= Max)
                { break; }
            }
            return space;
        } 
    }
}
