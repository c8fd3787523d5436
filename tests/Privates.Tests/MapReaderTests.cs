/*
 * Builds a tile-definitions file in memory, writes it to a temporary file and loads it through the
 * LevelSchemes singleton. It then checks the ground and wall geometry stored under the tile's
 * path, and a copy of the ground moved by an offset.
 */
using System.IO;
using IxvaZa.Collision;
using IxvaZa.Map;
using Microsoft.Xna.Framework;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// LevelSchemes reads the tiles' ground and walls from a TileDefs file.
    /// </summary>
    public class MapReaderTests
    {
        static byte[] TileDefs()
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(1);                    // tiles
                writer.Write("Tiles\\Block");
                writer.Write(1);                    // grounds
                writer.Write("");
                writer.Write(2);                    // segments
                // Twelve floats make two segments of two points each: (-60,0,0) to (0,2,0), then
                // (0,2,0) to (60,0,0).
                foreach (float f in new float[] { -60, 0, 0, 0, 2, 0, 0, 2, 0, 60, 0, 0 })
                    writer.Write(f);
                writer.Write(1);                    // walls
                writer.Write("Slime");
                writer.Write(1);
                // One wall segment from (60,0,0) up to (60,20,0); the 1 written before it matches
                // this single segment of six floats.
                foreach (float f in new float[] { 60, 0, 0, 60, 20, 0 })
                    writer.Write(f);
            }
            // ToArray still works after the writer's disposal has closed the stream.
            return stream.ToArray();
        }

        static string Write(byte[] bytes)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void ReadsGroundsAndWallsByTilePath()
        {
            LevelSchemes.Instance.LoadFromTileDefs(Write(TileDefs()));

            TileDef def = LevelSchemes.Instance.TileDefMap["Tiles\\Block"];
            Assert.Single(def.GroundList);
            Assert.Equal(2, def.GroundList[0].Segments.Count);
            Assert.Equal(new Vector3(-60, 0, 0), def.GroundList[0].Segments[0].Points[0]);
            Assert.Equal(new Vector3(0, 2, 0), def.GroundList[0].Segments[0].Points[1]);
            Assert.Single(def.WallList);
            Assert.True(def.WallList[0].isWall);
            Assert.Equal("Slime", def.WallList[0].Tag);

            // Moving by (100,-10) shifts X and Y, so the second segment's end (60,0,0) becomes
            // (160,-10,0).
            Ground placed = def.CloneGrounds(new Vector2(100, -10))[0];
            Assert.Equal(new Vector3(160, -10, 0), placed.Segments[1].Points[1]);
        }
    }
}
