// Content/TileDefs.zcd, read by LevelSchemes.LoadFromTileDefs: the ground and walls of each tile
// model. .NET BinaryReader, little-endian: int and float 4 bytes, string = 7-bit-encoded length
// then UTF-8 bytes.
//
//   int tileCount, then per tile:
//     string path          the tile's path exactly as the map's Tile records write it
//                          (e.g. "Tiles\Block"); the key of TileDefMap
//     int groundCount, then groundCount x GROUND     what entities stand on
//     int wallCount,   then wallCount   x GROUND     what stops entities
//   GROUND:
//     string tag           "" for none; bullets pass tagged grounds and walls, and a tagged wall
//                          stops only entities that carry the tag
//     int segmentCount, then per segment: float x0, y0, z0, x1, y1, z1
//                          the segment from its first to its second end, in world units
//                          relative to the tile's position, Y up (the map file's Y is already
//                          turned up when the tile is placed). Entities land on a segment from
//                          its left, seen from the first end: run ground segments from left to
//                          right, one after another. A segment's solid side is its right: a
//                          wall run from bottom to top stops entities coming from the left.
//
// A tile whose path is not listed has no collision. A file cut short throws
// EndOfStreamException.
using System.Collections.Generic;
using System.IO;
using IxvaZa.Collision;

namespace IxvaZa.Map
{
    /// <summary>
    /// The tile definitions of the level schemes: the ground and walls each tile model brings to
    /// the map, looked up by the tile's path when the map places the tile.
    /// </summary>
    public class LevelSchemes
    {
        private static readonly LevelSchemes _instance = new LevelSchemes();

        public static LevelSchemes Instance
        {
            get { return _instance; }
        }

        public Dictionary<string, TileDef> TileDefMap = new Dictionary<string, TileDef>();

        /// <summary>
        /// Replaces the definitions with those of the file (format at the top of this file).
        /// </summary>
        public void LoadFromTileDefs(string path)
        {
            TileDefMap.Clear();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                int tileCount = reader.ReadInt32();
                for (int i = 0; i < tileCount; i++)
                {
                    TileDef def = new TileDef();
                    def.Path = reader.ReadString();
                    def.Name = def.Path;
                    ReadGrounds(reader, def.GroundList, false);
                    ReadGrounds(reader, def.WallList, true);
                    TileDefMap[def.Path] = def;
                }
            }
        }

        private static void ReadGrounds(BinaryReader reader, List<Ground> grounds, bool walls)
        {
            int groundCount = reader.ReadInt32();
            for (int i = 0; i < groundCount; i++)
            {
                Ground ground = new Ground();
                ground.isWall = walls;
                ground.Tag = reader.ReadString();
                int segmentCount = reader.ReadInt32();
                for (int j = 0; j < segmentCount; j++)
                {
                    float x0 = reader.ReadSingle();
                    float y0 = reader.ReadSingle();
                    float z0 = reader.ReadSingle();
                    float x1 = reader.ReadSingle();
                    float y1 = reader.ReadSingle();
                    float z1 = reader.ReadSingle();
                    ground.AddSegment(new GroundSegment(x1, y1, z1, x0, y0, z0, ground));
                }
                grounds.Add(ground);
            }
        }
    }
}
