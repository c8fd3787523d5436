namespace IxvaZa.States
{
    /// <summary>
    /// The stage a State is in. StateMachine sets only Enter, During and Exit; the other names are
    /// the same three stages as the states' Draw code calls them.
    /// </summary>
    public enum Stage
    {
        Enter,
        Entering = Enter,
        PreDraw = Enter,
        During,
        In = During,
        Present = During,
        Exit,
        Leaving = Exit,
        Exiting = Exit,
        RenderingTargets = Exit
    }
}
