namespace IxvaZa.Control
{
    /// <summary>
    /// Indexes of Manager.Systems by role. Menus take input from any player, so they use the
    /// combined system 4.
    /// </summary>
    public enum ControlSystems
    {
        Menus = 4
    }
}
