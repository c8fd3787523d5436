/*
 * Reads an optional first command-line argument to choose a quick-start mode or a map to open
 * directly, then creates the game and loads saved attainments and key bindings when their files
 * exist, or fills in default keys otherwise. The eight binding slots are then copied onto control
 * system 0's buttons, and the game loop runs. The bindings must be in SetUpLevels.KeyBindings
 * before the SetSystem calls, because those calls read the slots.
 */
#region Using Statements
using IxvaZa.Control;

#endregion

namespace Privates
{
    static class Program
    {
        static void Main(string[] args)
        {
            // GetUpperBound(0) is the last index, so this is true when at least one argument is
            // given; only the first argument is read.
            if (args.GetUpperBound(0) >= 0)
            {
                if (args[0] == "levelselect")
                    PrivatesGame.QuickStart = QuickStart.StartLevelSelect;
                else if (args[0] == "skipstartup")
                    PrivatesGame.QuickStart = QuickStart.StartMainMenu;
                else
                {
                    // Any argument other than the two keywords is taken as a map path, and the
                    // game starts straight into play on it.
                    PrivatesGame.Map = args[0];
                    PrivatesGame.QuickStart = QuickStart.StartInGame;
                }
            }

            using (PrivatesGame game = new PrivatesGame())
            {
                if (System.IO.File.Exists("attainments.dat"))
                    AttainmentManager.Instance.LoadAttainments();

                if (System.IO.File.Exists("keys.dat"))
                    Privates.States.KeyState.LoadKeys();
                else
                {
                    // Defaults used when keys.dat is missing: slot 0 A, slot 1 D, slot 2 W, slot 3
                    // Space, slots 4 to 7 the number keys 1 to 4.
                    SetUpLevels.KeyBindings[2] = Microsoft.Xna.Framework.Input.Keys.W;
                    SetUpLevels.KeyBindings[0] = Microsoft.Xna.Framework.Input.Keys.A;
                    SetUpLevels.KeyBindings[1] = Microsoft.Xna.Framework.Input.Keys.D;
                    SetUpLevels.KeyBindings[3] = Microsoft.Xna.Framework.Input.Keys.Space;
                    SetUpLevels.KeyBindings[4] = Microsoft.Xna.Framework.Input.Keys.D1;
                    SetUpLevels.KeyBindings[5] = Microsoft.Xna.Framework.Input.Keys.D2;
                    SetUpLevels.KeyBindings[6] = Microsoft.Xna.Framework.Input.Keys.D3;
                    SetUpLevels.KeyBindings[7] = Microsoft.Xna.Framework.Input.Keys.D4;

                }
                // The slots do not map onto buttons in order: slot 2 goes to RightStick, 0 to
                // J1Left, 1 to J1Right, 3 to B1, and 4, 5, 6, 7 to B4, B5, B3, B2.
                IxvaZa.Control.Manager.Get().SetSystem(0, ControlSystemButtons.RightStick, SetUpLevels.KeyBindings[2]);
                IxvaZa.Control.Manager.Get().SetSystem(0, ControlSystemButtons.J1Left, SetUpLevels.KeyBindings[0]);
                IxvaZa.Control.Manager.Get().SetSystem(0, ControlSystemButtons.J1Right, SetUpLevels.KeyBindings[1]);
                IxvaZa.Control.Manager.Get().SetSystem(0, ControlSystemButtons.B1, SetUpLevels.KeyBindings[3]);
                IxvaZa.Control.Manager.Get().SetSystem(0, ControlSystemButtons.B4, SetUpLevels.KeyBindings[4]);
                IxvaZa.Control.Manager.Get().SetSystem(0, ControlSystemButtons.B5, SetUpLevels.KeyBindings[5]);
                IxvaZa.Control.Manager.Get().SetSystem(0, ControlSystemButtons.B3, SetUpLevels.KeyBindings[6]);
                IxvaZa.Control.Manager.Get().SetSystem(0, ControlSystemButtons.B2, SetUpLevels.KeyBindings[7]);
                game.Run();
            }
        }
    }
}
