namespace IxvaZa.UI
{
    /// <summary>
    /// Which point of the text the draw position names. Center is the same value as Centre.
    /// </summary>
    public enum TextAlignment
    {
        Left,
        Centre,
        Right,
        Center = Centre,
    }
}
