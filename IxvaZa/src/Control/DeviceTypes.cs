namespace IxvaZa.Control
{
    /// <summary>
    /// Indexes of Manager.Systems by device. The mouse belongs to no one player, so it reads the
    /// combined system 4.
    /// </summary>
    public enum DeviceTypes
    {
        Mouse = 4
    }
}
