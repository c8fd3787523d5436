/*
 * Holds plain data for three kinds of map rectangle: trigger areas, light levels and spawn points.
 * Only TriggerBox persists anything, and it saves just its Activated and Enabled flags, so
 * ReadStream and Serialize must keep the same order.
 */
using Microsoft.Xna.Framework;
using IxvaZa.Entities;
using System.IO;

namespace ObdaDex.Map
{
    public class TriggerBox
    {
        public float X, Y, Width, Height;
        public TriggerType TriggerType;
        public TriggerCount TriggerCount;
        public TriggerCommand TriggerCommand;
        public string ScriptName;

        public void Activate()
        {
            Activated = true;
        }

        public bool Activated;
        public bool Enabled = true;

        /// <summary>
        /// Reads the two flags in the order Serialize writes them; position, size and trigger
        /// settings are not part of this stream.
        /// </summary>
        public void ReadStream(BinaryReader stream)
        {
            Activated = stream.ReadBoolean();
            Enabled = stream.ReadBoolean();
        }
        public void Serialize(BinaryWriter stream)
        {
            stream.Write(Activated);
            stream.Write(Enabled);
        }
    }

    public class LightLevelBox
    {
        public float X, Y, Width, Height;
        public float Left = 1f;
        public float Right = 1f;
    }

    public class SpawnBox
    {
        public float X, Y, Width, Height;
        public string Name;
    }
}
