using IxvaZa.Control;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// A key reads as pressed on the first frame it is down and as held while it stays down.
    /// </summary>
    public class ControlTests
    {
        static void NextFrame()
        {
            ConsoleInput.NextFrame(null);
            Manager.Get().Update();
        }

        [Fact]
        public void PressedOnTheFirstFrameHeldWhileDown()
        {
            ConsoleInput.Reset();
            Manager.Get().SetupDefaults();
            ConsoleInput.Feed("w");

            NextFrame();
            ControlSystem player = Manager.GetSystem(0);
            Assert.True(player.Pressed(ControlSystemButtons.Up));
            Assert.True(player.Held(ControlSystemButtons.Up));

            NextFrame();
            Assert.False(player.Pressed(ControlSystemButtons.Up));
            Assert.True(player.Held(ControlSystemButtons.Up));

            for (int i = 0; i < ConsoleInput.HoldFrames; i++)
                NextFrame();
            Assert.False(player.Held(ControlSystemButtons.Up));
        }

        /// <summary>
        /// Player three's Left is the left arrow, so Enter is not Left on the combined system 4.
        /// </summary>
        [Fact]
        public void EnterIsNotLeftTheLeftArrowIsForPlayerThree()
        {
            ConsoleInput.Reset();
            Manager.Get().SetupDefaults();
            ConsoleInput.Feed("\n");

            NextFrame();
            Assert.False(Manager.GetSystem(4).Pressed(ControlSystemButtons.Left));

            ConsoleInput.Reset();
            ConsoleInput.Feed("\u001b[D");
            NextFrame();
            Assert.True(Manager.GetSystem(2).Pressed(ControlSystemButtons.Left));
        }
    }
}
