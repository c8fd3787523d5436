using IxvaZa.Control;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// A key reads as pressed on the first frame it is down and as held while it stays down; the
    /// names the code gives one slot read the same key.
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
            Assert.True(player.Pressed(ControlSystemButtons.StartJump));
            Assert.True(player.Held(ControlSystemButtons.Jump));

            NextFrame();
            Assert.False(player.Pressed(ControlSystemButtons.Up));
            Assert.True(player.Held(ControlSystemButtons.Up));

            for (int i = 0; i < ConsoleInput.HoldFrames; i++)
                NextFrame();
            Assert.False(player.Held(ControlSystemButtons.Up));
        }

        [Fact]
        public void MenusReadEveryPlayersKeys()
        {
            ConsoleInput.Reset();
            Manager.Get().SetupDefaults();
            Manager.Get().SetSystem(0, ControlSystemButtons.B4, Keys.D1);
            ConsoleInput.Feed("1");

            NextFrame();
            Assert.True(Manager.GetSystem(ControlSystems.Menus).Pressed(ControlSystemButtons.A));
            Assert.True(Manager.GetSystem(ControlSystem.GameControl).Pressed(ControlSystemButtons.Ammo3));
            Assert.False(Manager.GetSystem(0).Pressed(ControlSystemButtons.Ammo1));
        }
    }
}
