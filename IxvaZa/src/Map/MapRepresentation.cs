/*
 * Holds a map as two grids of the same Width by Height size, one of tile types and one of ground
 * entries, plus a scheme number the constructor leaves at zero.
 */
using IxvaZa.Collision;

namespace IxvaZa.Map
{
    public class MapRepresentation
    {
        public int Height;
        public int Scheme;
        public Ground[,] GroundArray;
        public TileType[,] TileArray;
        public int Width;

        public MapRepresentation(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
            this.TileArray = new TileType[Width, Height];
            this.GroundArray = new Ground[Width, Height];
        }
    }
}
