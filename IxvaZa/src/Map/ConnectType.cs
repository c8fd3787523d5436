namespace IxvaZa.Map
{
    /// <summary>
    /// How a tile of a level scheme joins its neighbours (LevelSchemeTileInfo).
    /// </summary>
    public enum ConnectType
    {
        None
    }
}
