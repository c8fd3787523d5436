namespace IxvaZa.Navigation
{
    /// <summary>
    /// How an entity gets from one nav node to the next: running along the ground, jumping along
    /// the recorded path, or dropping off an edge. Saved as an int in the .pth files.
    /// </summary>
    public enum NavConnectionType
    {
        Run,
        Jump,
        Drop
    }
}
