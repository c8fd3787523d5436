/*
 * Five private behaviour states, from following the captain to waiting.
 */
namespace Privates
{
    public enum PrivateState
    {
        FollowCaptain,
        RunningToPath,
        Pathing,
        EngageEnemy,
        Wait
    }
}
