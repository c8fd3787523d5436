namespace IxvaZa.Graphics
{
    /// <summary>
    /// What the camera does each update; saved as an int with the camera state.
    /// </summary>
    public enum CameraMode
    {
        Game,
        Preferred,
        GameCamPanOnly,
        Terminator,
        Browser,
        FreeCam,
        Overview,
        DeathView,
        FollowTarget,
        MoveToPoint,
        MoveToPointAndFollow,
        Intro,
    }
}
