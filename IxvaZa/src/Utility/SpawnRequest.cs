using Microsoft.Xna.Framework;

namespace IxvaZa.Utility
{
    /// <summary>
    /// A queued spawn from the map: the enemy type, where, and its extra data.
    /// </summary>
    public class SpawnRequest
    {
        public string Type;
        public Vector2 Pos;
        public string Params;
        public string BaddieData;
    }
}
