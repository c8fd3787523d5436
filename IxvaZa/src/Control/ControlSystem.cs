/*
 * Keeps one player's input state: Update polls the keyboard each frame and turns the 13 mapped
 * keys into held, just-pressed and just-released flags, while stick values are pushed in from
 * outside through SetLeftX and SetLeftY. A system whose nID is 4 stores nothing itself and instead
 * answers each query by combining the systems in Manager.Get().Systems. Setting Enabled to false
 * makes every plain query return zero or false, whereas the Ex variants skip that check on this
 * object.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace IxvaZa.Control
{
    public class ControlSystem
    {
        /// <summary>
        /// Indexes of Manager.Systems by kind: the keyboard system is player 1's, system 0.
        /// </summary>
        public enum Type
        {
            KeyControlSystem = 0
        }

        /// <summary>
        /// The system that steers the game, which cutscenes disable.
        /// </summary>
        public const Type GameControl = Type.KeyControlSystem;

        /// <summary>
        /// True while the slot's key was down on the previous Update; comparing it with the current
        /// key state is what tells a new press or release apart from a held key. All four flag
        /// arrays are indexed by (int)ControlSystemButtons, so those values must stay below 13.
        /// </summary>
        readonly bool[] KeyDebounced = new bool[13];
        readonly bool[] KeyHeld = new bool[13];
        readonly bool[] KeyPressed = new bool[13];
        readonly bool[] KeyReleased = new bool[13];
        public bool Enabled = true;

        /// <summary>
        /// Slot i of the flag arrays is driven by the key stored at KeyButtons[i].
        /// </summary>
        public Keys[] KeyButtons = new Keys[13];
        public GamePadButtons[] PadButtons = new GamePadButtons[13];
        float LastLeftX;
        float LastLeftY;
        float LeftX;
        float LeftY;
        /// <summary>
        /// Values of 3 or less poll their own keys in Update; 4 makes this system an aggregate over
        /// the others.
        /// </summary>
        public int nID;
        float RightX;
        float RightY;
        public bool ReverseX;

        /// <summary>
        /// For the aggregate, systems 0, 1 and 2 are checked in order and the first nonzero reading
        /// wins, so an earlier system takes priority when several sticks are moved.
        /// </summary>
        public float LeftThumbX()
        {
            if (Enabled == false)
            { return 0.0f; }
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].LeftThumbX() != 0.0f)
                    { return Manager.Get().Systems[i].LeftThumbX(); }
                }
                return 0.0f;
            }
            return LeftX;
        }
        /// <summary>
        /// Same as LeftThumbX but ignores this system's Enabled flag; the systems it reads from
        /// still apply their own.
        /// </summary>
        public float LeftThumbXEx()
        {
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].LeftThumbX() != 0.0f)
                    { return Manager.Get().Systems[i].LeftThumbX(); }
                }
                return 0.0f;
            }
            return LeftX;
        }
        public float LeftThumbY()
        {
            if (Enabled == false)
            { return 0.0f; }
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].LeftThumbY() != 0.0f)
                    { return Manager.Get().Systems[i].LeftThumbY(); }
                }
                return 0.0f;
            }
            return LeftY;
        }
        public float LeftThumbYEx()
        {
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].LeftThumbY() != 0.0f)
                    { return Manager.Get().Systems[i].LeftThumbY(); }
                }
                return 0.0f;
            }
            return LeftY;
        }
        public float RightThumbXEx()
        {
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].RightThumbX() != 0.0f)
                    { return Manager.Get().Systems[i].RightThumbX(); }
                }
                return 0.0f;
            }
            return RightX;
        }
        public float RightThumbX()
        {
            if (Enabled == false)
            { return 0.0f; }
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].RightThumbX() != 0.0f)
                    { return Manager.Get().Systems[i].RightThumbX(); }
                }
                return 0.0f;
            }
            return RightX;
        }
        public float RightThumbY()
        {
            if (Enabled == false)
            { return 0.0f; }
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].RightThumbY() != 0.0f)
                    { return Manager.Get().Systems[i].RightThumbY(); }
                }
                return 0.0f;
            }
            return RightY;
        }
        public float RightThumbYEx()
        {
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].RightThumbY() != 0.0f)
                    { return Manager.Get().Systems[i].RightThumbY(); }
                }
                return 0.0f;
            }
            return RightY;
        }

        /// <summary>
        /// Counts as a new left press when the mapped Left button was just pressed or the stick
        /// just crossed the -0.3 threshold; the aggregate returns true as soon as any of systems 0
        /// to 2 reports either.
        /// </summary>
        public bool PressedLeftThumbLeft()
        {
            if (Enabled == false)
            { return false; }
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].Pressed(ControlSystemButtons.Left))
                    { return true; }
                    if (Manager.Get().Systems[i].PressedLeftThumbLeft())
                    { return true; }
                }
                return false;
            }

            if (Pressed(ControlSystemButtons.Left))
            { return true; }

            // Edge test: with LastLeftX at -0.1 and LeftX at -0.5 this is true, but on the next
            // frame, once LastLeftX is also -0.5, it is false until the stick goes back above -0.3
            // and crosses again.
            return (LeftX <= -0.3f && LastLeftX > -0.3f);
        }

        public bool PressedLeftThumbRight()
        {
            if (Enabled == false)
            { return false; }
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].Pressed(ControlSystemButtons.Right))
                    { return true; }
                    if (Manager.Get().Systems[i].PressedLeftThumbRight())
                    { return true; }
                }
                return false;
            }
            if (Pressed(ControlSystemButtons.Right))
            { return true; }

            return (LeftX >= 0.3f && LastLeftX < 0.3f);
        }

        public bool PressedLeftThumbDown()
        {
            if (Enabled == false)
            { return false; }
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (Manager.Get().Systems[i].Pressed(ControlSystemButtons.Down))
                    { return true; }
                    if (Manager.Get().Systems[i].PressedLeftThumbDown())
                    { return true; }
                }
                return false;
            }
            if (Pressed(ControlSystemButtons.Down))
            { return true; }

            return (LeftY <= -0.3f && LastLeftY > -0.3f);
        }

        public bool PressedLeftThumbUp()
        {
            if (Enabled == false)
            { return false; }
            if (nID == 4)
            {
                for (int i = 0; i < 3; ++i)
                {

                    if (Manager.Get().Systems[i].Pressed(ControlSystemButtons.Up))
                    { return true; }
                    if (Manager.Get().Systems[i].PressedLeftThumbUp())
                    { return true; }
                }
                return false;
            }
            if (Pressed(ControlSystemButtons.Up))
            { return true; }
            return (LeftY >= 0.3f && LastLeftY < 0.3f);
        }

        public bool Pressed(ControlSystemButtons button)
        {
            if (Enabled == false)
            { return false; }
            return PressedEx(button);
        }

        /// <summary>
        /// The aggregate ORs Pressed on systems 0 to 3, so each of those systems' own Enabled flag
        /// still filters its answer.
        /// </summary>
        public bool PressedEx(ControlSystemButtons button)
        {
            if (nID == 4)
            {
                return (Manager.Get().Systems[0].Pressed(button)
                        || Manager.Get().Systems[1].Pressed(button)
                        || Manager.Get().Systems[2].Pressed(button)
                        || Manager.Get().Systems[3].Pressed(button));
            }
            return KeyPressed[(int)button];
        }

        /// <summary>
        /// Aggregates over systems 0 to 3 like PressedEx, but checks this system's Enabled first.
        /// </summary>
        public bool Held(ControlSystemButtons button)
        {
            if (Enabled == false)
            { return false; }
            if (nID == 4)
            {
                return (Manager.Get().Systems[0].Held(button)
                        || Manager.Get().Systems[1].Held(button)
                        || Manager.Get().Systems[2].Held(button)
                        || Manager.Get().Systems[3].Held(button));
            }
            return KeyHeld[(int)button];
        }

        public bool Released(ControlSystemButtons button)
        {
            if (Enabled == false)
            { return false; }
            if (nID == 4)
            {
                return (Manager.Get().Systems[0].Released(button)
                        || Manager.Get().Systems[1].Released(button)
                        || Manager.Get().Systems[2].Released(button)
                        || Manager.Get().Systems[3].Released(button));
            }
            return KeyReleased[(int)button];
        }

        /// <summary>
        /// For a polled system (nID 3 or less) Update rewrites every slot each frame, so a value
        /// set here holds only until the next Update.
        /// </summary>
        public void SetPressed(ControlSystemButtons button, bool Pressed)
        {
            KeyPressed[(int)button] = Pressed;
        }

        public void SetHeld(ControlSystemButtons button, bool Pressed)
        {
            KeyHeld[(int)button] = Pressed;
        }

        /// <summary>
        /// Update copies LeftX into LastLeftX before anything else, so for the threshold tests to
        /// see one-frame crossings, Update should run before the new frame's value is stored here.
        /// </summary>
        public void SetLeftX(float X)
        {
            LeftX = X;
        }

        public void SetLeftY(float Y)
        {
            LeftY = Y;
        }

        public void Update()
        {
            KeyboardState state = Keyboard.GetState();

            // Only polled systems update; the aggregate keeps no key or stick history of its own.
            if (nID <= 3)
            {
                LastLeftX = LeftX;
                LastLeftY = LeftY;

                for (int i = 0; i < 13; ++i)
                {
                    bool bPressed = false;
                    if (state.IsKeyDown(KeyButtons[i]))
                    { bPressed = true; }

                    if (bPressed)
                    {
                        KeyReleased[i] = false;
                        // First frame down: Pressed becomes true once; on later frames with the
                        // key still down Debounced is already set, so Pressed drops back to false
                        // while Held stays true.
                        if (KeyDebounced[i] == false)
                        { KeyPressed[i] = true;
                            KeyDebounced[i] = true;
                        }
                        else
                        { KeyPressed[i] = false; }
                        KeyHeld[i] = true;
                        KeyDebounced[i] = true;
                    }
                    else
                    {
                        KeyHeld[i] = false;
                        // First frame up after being down reports Released; the next frame clears
                        // it. Trace: down, down, up, up gives Pressed T,F,F,F, Held T,T,F,F and
                        // Released F,F,T,F.
                        if (KeyDebounced[i])
                        { KeyReleased[i] = true; }
                        else
                        { KeyReleased[i] = false; }
                        KeyPressed[i] = false;
                        KeyDebounced[i] = false;
                    }
                }
            }


        }
    }
}
