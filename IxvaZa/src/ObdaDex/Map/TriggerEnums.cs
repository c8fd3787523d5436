namespace ObdaDex.Map
{
    /// <summary>
    /// When a trigger box fires; stored as an int in the map file.
    /// </summary>
    public enum TriggerType
    {
        Entry = 0
    }

    /// <summary>
    /// Whether a trigger box fires once or every time it is entered; stored as an int in the map
    /// file.
    /// </summary>
    public enum TriggerCount
    {
        Once = 0,
        Repeat = 1
    }

    /// <summary>
    /// What a trigger box does when it fires (Run: run the script named ScriptName); stored as an
    /// int in the map file.
    /// </summary>
    public enum TriggerCommand
    {
        Run = 0
    }
}
