namespace IxvaZa.Graphics
{
    /// <summary>
    /// The way a character looks along the side-scrolling axis. FaceLeft and FaceRight are the
    /// same values as Left and Right. Saved as an int in the navigation data.
    /// </summary>
    public enum Facing
    {
        Left = 0,
        Right = 1,
        FaceLeft = Left,
        FaceRight = Right,
    }
}
