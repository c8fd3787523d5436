namespace IxvaZa.Graphics
{
    /// <summary>
    /// What the camera does each update; saved as an int with the camera state. The script nodes
    /// call following the game "Game", a pan to a camera point "Preferred", and a pan of the
    /// offset while following "GameCamPanOnly".
    /// </summary>
    public enum CameraMode
    {
        Terminator,
        Browser,
        FreeCam,
        Overview,
        DeathView,
        FollowTarget,
        MoveToPoint,
        MoveToPointAndFollow,
        Intro,
        Game = FollowTarget,
        Preferred = MoveToPoint,
        GameCamPanOnly = MoveToPointAndFollow,
    }
}
