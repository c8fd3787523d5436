namespace IxvaZa.States
{
    /// <summary>
    /// What a state's stage returns. StateMachine moves on to the next stage only on Continue, so
    /// every "move on" name equals Continue and every "stay" name equals None.
    /// </summary>
    public enum StateAction
    {
        Continue,
        Next = Continue,
        Exit = Continue,
        Exiting = Continue,
        FlagForRemoval = Continue,
        None,
        Remain = None,
        Stay = None,
        Nothing = None
    }
}
