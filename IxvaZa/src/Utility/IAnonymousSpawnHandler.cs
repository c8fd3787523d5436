using System.Collections.Generic;
using Microsoft.Xna.Framework;
using IxvaZa.Entities;

namespace IxvaZa.Utility
{
    /// <summary>
    /// Builds the entities the map and saved games ask for by name.
    /// </summary>
    public interface IAnonymousSpawnHandler
    {
        /// <summary>
        /// Spawns one queued request; false leaves it queued.
        /// </summary>
        bool HandleSpawn(string Type, Vector2 Pos, string Params, string data);

        /// <summary>
        /// Creates an entity of the given type name for a saved game to fill in.
        /// </summary>
        BaseEntity HandleSpawn(string Type);

        /// <summary>
        /// Spawns an object made of the given points (a herpes or yeast blob).
        /// </summary>
        void HandleSpawn(List<Vector2> points, string name);
    }
}
