namespace IxvaZa.Control
{
    /// <summary>
    /// The slots of ControlSystem.KeyButtons. The code names each slot after the keyboard key, the
    /// pad button and the game action bound to it, so those names share a value. Manager's
    /// defaults for system 0: Up W, Down S, Left A, Right D, Minus 4, Comma 3, N 1, Period 2, Z Z,
    /// Bar Space, L LeftShift.
    /// </summary>
    public enum ControlSystemButtons
    {
        // Jump.
        Up,
        Jump = Up,
        StartJump = Up,
        RightStick = Up,
        Down,
        Left,
        J1Left = Left,
        Right,
        J1Right = Right,
        // Anti-fungal.
        Minus,
        B2 = Minus,
        Ammo1 = Minus,
        BumperLeft = Minus,
        // Anti-viral.
        Comma,
        B3 = Comma,
        Ammo2 = Comma,
        B = Comma,
        // Blaster; also the pad's A that confirms menus and skips splash screens.
        N,
        B4 = N,
        Ammo3 = N,
        A = N,
        ControlSystemButtonA = N,
        // Anti-bacterial.
        Period,
        B5 = Period,
        Ammo4 = Period,
        BumperRight = Period,
        RB = Period,
        Z,
        // Scanner.
        Bar,
        B1 = Bar,
        Y = Bar,
        Pause = Bar,
        L,
        LeftButton
    }
}
