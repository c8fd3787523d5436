namespace IxvaZa.Utility
{
    /// <summary>
    /// How a TimerArray turns its stage's progress into Delta (see TimerArray.Delta): Down counts
    /// 1 to 0, PingPong rises on even stages and falls on odd ones, the others count 0 to 1.
    /// </summary>
    public enum DeltaStyle
    {
        Linear,
        LINEAR = Linear,
        Ease,
        None,
        Down,
        PingPong,
        Time
    }
}
