namespace IxvaZa.UI
{
    /// <summary>
    /// Which point of an element or menu its position names. TopLeft, the default, moves
    /// nothing. Centre is CenterCenter; Left, Middle and Left_Vertical_Center are LeftCenter, the
    /// left-hand menu column centred on the height it is drawn at.
    /// </summary>
    public enum AlignedTo
    {
        TopLeft,
        TopCenter,
        TopRight,
        RightCenter,
        BottomRight,
        BottomCenter,
        BottomLeft,
        LeftCenter,
        CenterCenter,
        Centre = CenterCenter,
        Left = LeftCenter,
        Middle = LeftCenter,
        Left_Vertical_Center = LeftCenter,
    }
}
