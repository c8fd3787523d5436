/*
 * Keeps a list of keyboard control systems, one per index, and serves them through a single static
 * instance. Building a Manager fills the list with six default bindings and sets each system's nID
 * to its index. SetSystem overwrites single slots, and Update polls every system in list order.
 * Callers reach a system by raw index or through the ControlSystems, DeviceTypes and
 * ControlSystem.Type enums, which are all cast to the same index, so Menus and Mouse both land on
 * index 4. Calling SetupDefaults again throws away every rebinding and every earlier ControlSystem
 * object.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace IxvaZa.Control
{
    /// <summary>
    /// Process-wide input manager reached through Get; it builds six keyboard systems at creation.
    /// </summary>
    public class Manager
    {
        public List<ControlSystem> Systems = new List<ControlSystem>();
        /// <summary>
        /// Static, so it is one setting for every Manager and every system at once.
        /// </summary>
        public static bool MouseControlsEnabled = true;


        /// <summary>
        /// The constructor is public, so another Manager can be made; it fills its own list, which
        /// Get and the static GetSystem overloads never read.
        /// </summary>
        public Manager()
        {
            SetupDefaults();
        }

        /// <summary>
        /// Rebinds one button of one system; index must already exist in Systems.
        /// </summary>
        public void SetSystem(int index, ControlSystemButtons button, Keys key)
        {
            // The enum gives several names one value, so rebinding Jump also rebinds Up, StartJump
            // and RightStick, which are the same slot. An index or button outside the list or the
            // array throws.
            Systems[index].KeyButtons[(int)button] = key;
        }

        /// <summary>
        /// Rebuilds the list so a system's nID equals its index; slot 4 is thereby the combined
        /// slot for any query routed through it.
        /// </summary>
        public void SetupDefaults()
        {
            // Clearing replaces the ControlSystem objects, so a reference taken from GetSystem
            // before this call keeps the old bindings and is no longer polled by Update.
            Systems.Clear();
            int index = 0;

            // Buttons left unbound keep the default Keys value of the array.
            ControlSystem sys = new ControlSystem();
            //Player1
            sys.KeyButtons[(int)ControlSystemButtons.Up] = Keys.W;
            sys.KeyButtons[(int)ControlSystemButtons.Down] = Keys.S;
            sys.KeyButtons[(int)ControlSystemButtons.Left] = Keys.A;
            sys.KeyButtons[(int)ControlSystemButtons.Right] = Keys.D;
            sys.KeyButtons[(int)ControlSystemButtons.Minus] = Keys.D4;
            sys.KeyButtons[(int)ControlSystemButtons.Comma] = Keys.D3;
            sys.KeyButtons[(int)ControlSystemButtons.N] = Keys.D1;
            sys.KeyButtons[(int)ControlSystemButtons.Period] = Keys.D2;            
            sys.KeyButtons[(int)ControlSystemButtons.Z] = Keys.Z;
            sys.KeyButtons[(int)ControlSystemButtons.Bar] = Keys.Space;
            sys.KeyButtons[(int)ControlSystemButtons.L] = Keys.LeftShift;
            // index is raised only after each Add, so nID always equals the system's position in
            // Systems; keep that order if a block is moved or added.
            sys.nID = index;
            Systems.Add(sys);
            ++index;
            
            //Player2
            sys = new ControlSystem();
            sys.KeyButtons[(int)ControlSystemButtons.Up] = Keys.Up;
            sys.KeyButtons[(int)ControlSystemButtons.Down] = Keys.Down;
            sys.KeyButtons[(int)ControlSystemButtons.Left] = Keys.Left;
            sys.KeyButtons[(int)ControlSystemButtons.Right] = Keys.Right;
            sys.KeyButtons[(int)ControlSystemButtons.Minus] = Keys.LeftControl;
            // Keys are not unique across systems: Space is bound here as Comma and in system 0 as
            // Bar.
            sys.KeyButtons[(int)ControlSystemButtons.Comma] = Keys.Space;
            sys.KeyButtons[(int)ControlSystemButtons.N] = Keys.LeftAlt;
            sys.KeyButtons[(int)ControlSystemButtons.Period] = Keys.Enter;            
            sys.nID = index;
            Systems.Add(sys);
            ++index;

            //Player3
            sys = new ControlSystem();
            sys.KeyButtons[(int)ControlSystemButtons.Up] = Keys.Up;
            sys.KeyButtons[(int)ControlSystemButtons.Down] = Keys.Down;
            sys.KeyButtons[(int)ControlSystemButtons.Left] = Keys.Left;
            sys.KeyButtons[(int)ControlSystemButtons.Right] = Keys.Right;
            // Within one system a key can fill two slots as well; here Enter is both Minus and
            // Period.
            sys.KeyButtons[(int)ControlSystemButtons.Minus] = Keys.Enter;
            sys.KeyButtons[(int)ControlSystemButtons.Comma] = Keys.Space;
            sys.KeyButtons[(int)ControlSystemButtons.N] = Keys.LeftAlt;
            sys.KeyButtons[(int)ControlSystemButtons.Period] = Keys.Enter;            
            sys.nID = index;
            Systems.Add(sys);
            ++index;
            
            //Player4
            sys = new ControlSystem();
            sys.KeyButtons[(int)ControlSystemButtons.Up] = Keys.Up;
            sys.KeyButtons[(int)ControlSystemButtons.Down] = Keys.Down;
            sys.KeyButtons[(int)ControlSystemButtons.Left] = Keys.Left;
            sys.KeyButtons[(int)ControlSystemButtons.Right] = Keys.Right;
            sys.KeyButtons[(int)ControlSystemButtons.Minus] = Keys.Space;
            sys.KeyButtons[(int)ControlSystemButtons.Comma] = Keys.Space;
            sys.KeyButtons[(int)ControlSystemButtons.N] = Keys.LeftAlt;
            sys.KeyButtons[(int)ControlSystemButtons.Period] = Keys.Enter;            
            sys.nID = index;
            Systems.Add(sys);
            ++index;
            
            //Player5
            sys = new ControlSystem();
            sys.KeyButtons[(int)ControlSystemButtons.Up] = Keys.Up;
            sys.KeyButtons[(int)ControlSystemButtons.Down] = Keys.Down;
            sys.KeyButtons[(int)ControlSystemButtons.Left] = Keys.Left;
            sys.KeyButtons[(int)ControlSystemButtons.Right] = Keys.Right;
            sys.KeyButtons[(int)ControlSystemButtons.Minus] = Keys.Enter;
            sys.KeyButtons[(int)ControlSystemButtons.Comma] = Keys.Space;
            sys.KeyButtons[(int)ControlSystemButtons.N] = Keys.LeftAlt;
            sys.KeyButtons[(int)ControlSystemButtons.Period] = Keys.Enter;            
            sys.nID = index;
            Systems.Add(sys);
            ++index;
            
            //Player6
            sys = new ControlSystem();
            sys.KeyButtons[(int)ControlSystemButtons.Up] = Keys.Up;
            sys.KeyButtons[(int)ControlSystemButtons.Down] = Keys.Down;
            sys.KeyButtons[(int)ControlSystemButtons.Left] = Keys.Left;
            sys.KeyButtons[(int)ControlSystemButtons.Right] = Keys.Right;
            sys.KeyButtons[(int)ControlSystemButtons.Minus] = Keys.LeftControl;
            sys.KeyButtons[(int)ControlSystemButtons.Comma] = Keys.Space;
            sys.KeyButtons[(int)ControlSystemButtons.N] = Keys.LeftAlt;
            sys.KeyButtons[(int)ControlSystemButtons.Period] = Keys.Enter;            
            sys.nID = index;
            Systems.Add(sys);
            ++index;

            // System 4 is all-systems
        }
        public void Update()
        {
            // Systems are updated in list order, so system 0 is polled before the others within
            // one call.
            foreach (ControlSystem System in Systems)
            {
                System.Update();
            }
        }
        /// <summary>
        /// Created at type load, so the defaults exist before any caller uses Get.
        /// </summary>
        private static readonly Manager _system = new Manager();
        private static ControlSystem AISystem = new ControlSystem();
        public static ControlSystem GetSystem(int nIndex)
        {
            // Always reads the static instance and throws for an index at or above Systems.Count,
            // which is six after the defaults.
            return Manager.Get().Systems[nIndex];
        }
        public static ControlSystem GetSystem(ControlSystems system)
        {
            return GetSystem((int)system);
        }
        public static ControlSystem GetSystem(ControlSystem.Type type)
        {
            // ControlSystem.Type values are used directly as list indexes, so with the default
            // list they must fall between 0 and 5.
            return GetSystem((int)type);
        }
        public static Manager Get()
        {
            return _system;
        }
    }
}
