// Stand-in for XNA Framework 3.1: how a cue or category stops.
namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored = 0,
        Immediate = 1,
    }
}
