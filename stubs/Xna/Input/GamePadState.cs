// Stand-in for XNA Framework 3.1: the state of a game pad; the default is a pad with nothing pressed.
namespace Microsoft.Xna.Framework.Input
{
    public struct GamePadState
    {
        private GamePadButtons buttons;
        private GamePadTriggers triggers;

        public GamePadButtons Buttons
        {
            get { return buttons; }
        }

        public GamePadTriggers Triggers
        {
            get { return triggers; }
        }
    }
}
