namespace IxvaZa.Map
{
    /// <summary>
    /// A map area drawn solid black.
    /// </summary>
    public class BlackoutBox
    {
        public float X, Y, Width, Height;
    }
}
