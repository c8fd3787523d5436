// Stand-in for XNA Framework 3.1: whether a mouse or game pad button is down.
namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState
    {
        Released = 0,
        Pressed = 1,
    }
}
