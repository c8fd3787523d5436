using System.IO;

namespace IxvaZa.Map
{
    /// <summary>
    /// Something saved with the checkpoint (Map.Manager.Serialize) and read back in the same
    /// order (Map.Manager.ReadStream).
    /// </summary>
    public interface ISerializable
    {
        void Serialize(BinaryWriter stream);
        void ReadStream(BinaryReader stream);
    }
}
