namespace IxvaZa.UI
{
    /// <summary>
    /// What a UI animation node does; each value has the node class of the same name.
    /// </summary>
    public enum UIActions
    {
        ColorTo,
        SetColor,
        CreateItem,
        DeleteItem,
        HoldUntil,
        MoveTo,
        SetPosition,
        SetSize,
        SizeTo,
        SetValue,
        HoldFor,
        Goto,
        GotoAnim,
    }
}
