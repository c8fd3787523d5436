namespace IxvaZa.Map
{
    /// <summary>
    /// What fills a cell of MapRepresentation.TileArray; 0 is an empty cell.
    /// </summary>
    public enum TileType
    {
        Empty
    }
}
