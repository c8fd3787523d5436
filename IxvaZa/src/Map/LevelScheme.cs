/*
 * Describes level scheme tiles and builds positioned copies of a tile's collision grounds. TileDef
 * keeps template grounds and walls, and CloneGrounds and CloneWalls copy each one and shift every
 * segment by a given position. Both methods return one static list shared by all TileDef
 * instances.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using IxvaZa.Collision;

namespace IxvaZa.Map
{
    public class LevelSchemeTileInfo
    {
        public string ModelFilename;
        public string CollisionFilename;
        public int LeftHeight;
        public int RightHeight;
        public int Width = 1;
        public int Height = 1;
        public ConnectType ConnectType;
    }

    public class LevelSchemeTileTypes
    {
        public string Name;
        public List<LevelSchemeTileInfo> Data;
    }

    public class TileDef //Definition of a level scheme tiletype
    {
        public string Name;
        public string Path;

        public List<Ground> GroundList = new List<Ground>();
        public List<Ground> WallList = new List<Ground>();

        /// <summary>
        /// Cleared at the start of both clone methods, so the list returned by one call is emptied
        /// and refilled by the next; callers must use or copy the result before cloning again.
        /// </summary>
        static List<Ground> cloneGrounds = new List<Ground>();

        public List<Ground> CloneGrounds(Vector2 pos)
        {
            cloneGrounds.Clear();
            Ground newGround;
            foreach(Ground ground in GroundList)
            {
                newGround = new Ground();
                foreach(GroundSegment segment in ground.Segments)
                    newGround.AddSegment(new GroundSegment(segment.Points[1].X + pos.X, segment.Points[1].Y + pos.Y, segment.Points[1].Z, segment.Points[0].X + pos.X, segment.Points[0].Y + pos.Y, segment.Points[0].Z, newGround));
                newGround.isWall = ground.isWall;
                if (!string.IsNullOrEmpty(ground.Tag))
                    newGround.Tag = ground.Tag;
                cloneGrounds.Add(newGround);
            }
            return cloneGrounds;        
        }

        public List<Ground> CloneWalls(Vector2 pos)
        {
            cloneGrounds.Clear();
            Ground newGround;
            foreach (Ground ground in WallList)
            {
                newGround = new Ground();
                foreach (GroundSegment segment in ground.Segments)
                    newGround.AddSegment(new GroundSegment(segment.Points[1].X + pos.X, segment.Points[1].Y + pos.Y, segment.Points[1].Z, segment.Points[0].X + pos.X, segment.Points[0].Y + pos.Y, segment.Points[0].Z, newGround));
                newGround.isWall = ground.isWall;
                // Unlike CloneGrounds, the tag is copied even when it is null or empty.
                newGround.Tag = ground.Tag;
                cloneGrounds.Add(newGround);
            }
            return cloneGrounds;
        }
    }

}
