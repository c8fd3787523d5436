namespace IxvaZa.UI
{
    /// <summary>
    /// The way SuperMenu stacks its items.
    /// </summary>
    public enum SuperMenuFlowDirection
    {
        Down,
    }
}
