/*
 * Lets the player rebind eight game actions to keyboard keys. Enter copies the live bindings in
 * SetUpLevels.KeyBindings into a static snapshot and builds a menu of eight key items plus Save
 * and Cancel. During then edits SetUpLevels.KeyBindings directly as keys are captured, and it
 * refuses a key already bound to another action. Choosing Save or Cancel makes During return
 * Exiting. OverrideGetNext then either writes the bindings to keys.dat and pushes them to the
 * control manager, or copies the snapshot back, before handing over to OptionsState. Two timers
 * drive a sliding panel, a darkening overlay and a fade to black on leaving.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxvaZa.States;
using IxvaZa.UI;
using IxvaZa.Audio;
using IxvaZa.Utility;
using IxvaZa.Control;

namespace Privates.States
{
    public class KeyState : State
    {
        /// <summary>
        /// Holds the eight key items in the order Enter adds them, followed by Save and Cancel.
        /// During uses an item's index as the index into SetUpLevels.KeyBindings, so the item order
        /// must line up with the KeyBindingAction values.
        /// </summary>
        SuperMenu MainMenu = new SuperMenu();
        /// <summary>
        /// A fixed seed makes this generator yield the same sequence on every run.
        /// </summary>
        public Random rand = new Random(111);
        /// <summary>
        /// Runs for 200 ms from Enter. Its Delta slides the panel in and out in Draw, and its
        /// expiry gates Exit.
        /// </summary>
        public Timer FadeoutTimer = new Timer();
        /// <summary>
        /// Runs for 400 ms from Enter. Its Delta scales the blur amount and the dark overlay's
        /// alpha.
        /// </summary>
        public Timer BlurTimer = new Timer();
        public string ChosenMap = null;
        /// <summary>
        /// True while waiting for the player to press a key for the chosen item; menu input stays
        /// off meanwhile.
        /// </summary>
        public bool SelectingKey = false;
        public int SelectingKeyIndex = 0;
        /// <summary>
        /// Becomes true only once the mouse left button is up, so key capture doesn't start while
        /// the click that chose the item is still held.
        /// </summary>
        public bool Debounced = false;
        /// <summary>
        /// Snapshot of the bindings taken in Enter, which Cancel restores. Being static, one copy
        /// is shared by every KeyState.
        /// </summary>
        public static Keys[] KeyBindings = new Keys[8];

        public override StateAction Enter(GameTime gameTime)
        {
            // Copy each live binding before any editing, because During writes captured keys
            // straight into SetUpLevels.KeyBindings.
            KeyBindings[(int)KeyBindingAction.Left] = SetUpLevels.KeyBindings[(int)KeyBindingAction.Left];
            KeyBindings[(int)KeyBindingAction.Right] = SetUpLevels.KeyBindings[(int)KeyBindingAction.Right];
            KeyBindings[(int)KeyBindingAction.Jump] = SetUpLevels.KeyBindings[(int)KeyBindingAction.Jump];
            KeyBindings[(int)KeyBindingAction.Scanner] = SetUpLevels.KeyBindings[(int)KeyBindingAction.Scanner];
            KeyBindings[(int)KeyBindingAction.Blaster] = SetUpLevels.KeyBindings[(int)KeyBindingAction.Blaster];
            KeyBindings[(int)KeyBindingAction.Bacterial] = SetUpLevels.KeyBindings[(int)KeyBindingAction.Bacterial];
            KeyBindings[(int)KeyBindingAction.Viral] = SetUpLevels.KeyBindings[(int)KeyBindingAction.Viral];
            KeyBindings[(int)KeyBindingAction.Fungal] = SetUpLevels.KeyBindings[(int)KeyBindingAction.Fungal];

            // Draw overwrites this every frame with a 0.1 base instead of 1.
            PrivatesGame.blurAmount = 1 + BlurTimer.Delta * 32.0f;
            PrivatesGame.SetBlurEffectParameters(1.0f / IxvaZa.Graphics.Manager.ScreenWidth,
                1.0f / IxvaZa.Graphics.Manager.ScreenHeight);

            AudioManager.Instance.GetCategory("Scatting").SetVolume(1.0f);

            PrivatesGame.Bloom.Visible = false;

            // Narrows the field of view to 50 degrees using the back buffer's aspect ratio; Exit
            // restores 60 degrees.
            IxvaZa.Graphics.Camera.Instance.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(50), 
                (float)IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferWidth / 
                IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferHeight, 1, 10000.0f);

            FadeoutTimer.MillisecondsUntilExpire = 200.0f;
            FadeoutTimer.Start();

            BlurTimer.MillisecondsUntilExpire = 400.0f;
            BlurTimer.Start();

            //drawing offset
            Vector2 off = new Vector2((int)(250.0f), 80);
            off.X *= IxvaZa.Graphics.Manager.ScreenWidth / 800.0f;
            off.Y *= IxvaZa.Graphics.Manager.ScreenHeight / 600.0f;

            Vector2 AnimeDimensions = off;
            AnimeDimensions.Y *= 1.3f;
            AnimeDimensions.X *= 1.05f;
            AnimeDimensions.X = (int)AnimeDimensions.X;
            AnimeDimensions.Y = (int)AnimeDimensions.Y;

            off.X = (int)off.X;
            off.Y = (int)off.Y;

            MainMenu.DefaultFont = IxvaZa.Assets.Manager.Instance.GetFont("MainMenuFont6");

            // Each key item starts out showing its action's current key; the colours and the final
            // 0 are the same for every item.
            MainMenu.Add(new SuperMenuKeyOptionItem(MainMenu, "Run Left", SetUpLevels.KeyBindings[(int)KeyBindingAction.Left], new Microsoft.Xna.Framework.Graphics.Color(148, 17, 77),
                            Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Black, 0));

            MainMenu.Add(new SuperMenuKeyOptionItem(MainMenu, "Run Right", SetUpLevels.KeyBindings[(int)KeyBindingAction.Right], new Microsoft.Xna.Framework.Graphics.Color(148, 17, 77),
                            Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Black, 0));

            MainMenu.Add(new SuperMenuKeyOptionItem(MainMenu, "Jump", SetUpLevels.KeyBindings[(int)KeyBindingAction.Jump], new Microsoft.Xna.Framework.Graphics.Color(148, 17, 77),
                            Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Black, 0));

            MainMenu.Add(new SuperMenuKeyOptionItem(MainMenu, "Scanner", SetUpLevels.KeyBindings[(int)KeyBindingAction.Scanner], new Microsoft.Xna.Framework.Graphics.Color(148, 17, 77),
                            Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Black, 0));
            
            MainMenu.Add(new SuperMenuKeyOptionItem(MainMenu, "Blaster", SetUpLevels.KeyBindings[(int)KeyBindingAction.Blaster], new Microsoft.Xna.Framework.Graphics.Color(148, 17, 77),
                            Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Black, 0));

            MainMenu.Add(new SuperMenuKeyOptionItem(MainMenu, "Anti-Bacterial", SetUpLevels.KeyBindings[(int)KeyBindingAction.Bacterial], new Microsoft.Xna.Framework.Graphics.Color(148, 17, 77),
                            Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Black, 0));

            MainMenu.Add(new SuperMenuKeyOptionItem(MainMenu, "Anti-Viral", SetUpLevels.KeyBindings[(int)KeyBindingAction.Viral], new Microsoft.Xna.Framework.Graphics.Color(148, 17, 77),
                            Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Black, 0));

            MainMenu.Add(new SuperMenuKeyOptionItem(MainMenu, "Anti-Fungal", SetUpLevels.KeyBindings[(int)KeyBindingAction.Fungal], new Microsoft.Xna.Framework.Graphics.Color(148, 17, 77),
                            Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Black, 0));
            

            // Save and Cancel are plain text items. During tells them apart from key items by
            // type, and from each other by their Text.
            MainMenu.Add(new SuperMenuTextItem("Save", new Microsoft.Xna.Framework.Graphics.Color(148, 17, 77),
                Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Black, 0));

            MainMenu.Add(new SuperMenuTextItem("Cancel", new Microsoft.Xna.Framework.Graphics.Color(148, 17, 77),
                Microsoft.Xna.Framework.Graphics.Color.White, Microsoft.Xna.Framework.Graphics.Color.Black, 0));

            MainMenu.PixelPaddingBetweenItems = 0;

            return base.Enter(gameTime);
        }

        /// <summary>
        /// Writes the eight bindings to keys.dat as 32-bit integers in index order, replacing any
        /// existing file. This is the layout LoadKeys reads back.
        /// </summary>
        private static void SaveKeys()
        {
            using (System.IO.FileStream fs = new System.IO.FileStream("keys.dat", System.IO.FileMode.Create))
            using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs))
            {
                for (int i = 0; i < 8; ++i)
                {
                    bw.Write((int)SetUpLevels.KeyBindings[i]);
                }
            }

            // Pushes each binding to control system 0 under a button, so the new keys take effect
            // at once. Scanner goes to Y, Viral to B, Fungal to the left bumper, Blaster to A and
            // Bacterial to the right bumper.
            IxvaZa.Control.Manager.Get().SetSystem(0, IxvaZa.Control.ControlSystemButtons.Jump, SetUpLevels.KeyBindings[(int)KeyBindingAction.Jump]);
            IxvaZa.Control.Manager.Get().SetSystem(0, IxvaZa.Control.ControlSystemButtons.Left, SetUpLevels.KeyBindings[(int)KeyBindingAction.Left]);
            IxvaZa.Control.Manager.Get().SetSystem(0, IxvaZa.Control.ControlSystemButtons.Right, SetUpLevels.KeyBindings[(int)KeyBindingAction.Right]);
            IxvaZa.Control.Manager.Get().SetSystem(0, IxvaZa.Control.ControlSystemButtons.Y, SetUpLevels.KeyBindings[(int)KeyBindingAction.Scanner]);
            IxvaZa.Control.Manager.Get().SetSystem(0, IxvaZa.Control.ControlSystemButtons.B, SetUpLevels.KeyBindings[(int)KeyBindingAction.Viral]);
            IxvaZa.Control.Manager.Get().SetSystem(0, IxvaZa.Control.ControlSystemButtons.BumperLeft, SetUpLevels.KeyBindings[(int)KeyBindingAction.Fungal]);
            IxvaZa.Control.Manager.Get().SetSystem(0, IxvaZa.Control.ControlSystemButtons.A, SetUpLevels.KeyBindings[(int)KeyBindingAction.Blaster]);
            IxvaZa.Control.Manager.Get().SetSystem(0, IxvaZa.Control.ControlSystemButtons.BumperRight, SetUpLevels.KeyBindings[(int)KeyBindingAction.Bacterial]);
        }

        /// <summary>
        /// Reads the eight integers SaveKeys wrote, in the same order, straight into
        /// SetUpLevels.KeyBindings. Opening throws if keys.dat doesn't exist. A file shorter than
        /// 32 bytes makes ReadInt32 throw partway, after the earlier bindings are already replaced.
        /// </summary>
        public static void LoadKeys()
        {
            using (System.IO.FileStream fs = new System.IO.FileStream("keys.dat", System.IO.FileMode.Open))
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(fs))
            {
                for (int i = 0; i < 8; ++i)
                {
                    SetUpLevels.KeyBindings[i] = (Keys)br.ReadInt32();
                }
            }
        }

        /// <summary>
        /// Parses the number before " x" in a "width x height" string. For "800 x 600" the index is
        /// 3 and the result is 800. Without " x", IndexOf returns -1 and Substring throws.
        /// </summary>
        static int GetWidth(string str)
        {
            String Num = str.Substring(0, str.IndexOf(" x"));

            return System.Convert.ToInt32(Num);
        }

        /// <summary>
        /// Parses what follows the first "x". For "800 x 600" that is " 600", and Convert.ToInt32
        /// accepts the leading space, giving 600.
        /// </summary>
        static int GetHeight(string str)
        {
            String Num = str.Substring(str.IndexOf("x") + 1);

            return System.Convert.ToInt32(Num);
        }

        public override StateAction During(GameTime gameTime)
        {
            // Update runs first so that HasSelected and Selected reflect this frame's input.
            MainMenu.Update(gameTime);

            if (MainMenu.HasSelected)
            {
                if (MainMenu.Selected is SuperMenuTextItem)
                {
                    string str = (MainMenu.Selected as SuperMenuTextItem).Text;

                    // Both choices only start leaving. OverrideGetNext reads the same selection
                    // afterwards to decide whether to save or revert.
                    if (str == "Save")
                    {
                        return StateAction.Exiting;
                    }
                    else if (str == "Cancel")
                    {
                        return StateAction.Exiting;
                    }
                }
                else
                {
                    // Enters capture mode for the chosen key item and blocks the menu, so presses
                    // go to the key being bound rather than moving the selection.
                    SelectingKey = true;
                    SelectingKeyIndex = MainMenu.SelectedIndex;
                    (MainMenu.Items[MainMenu.SelectedIndex] as SuperMenuKeyOptionItem).bSelectingKey = true;
                    Debounced = false;

                    // Clearing HasSelected stops the same selection from entering this branch
                    // again next frame.
                    MainMenu.HasSelected = false;
                    MainMenu.AllowInput = false;
                }
            }

            // Both the control system's view and the raw mouse state must show the left button up
            // before capture may begin.
            ControlSystem CS = Manager.Get().Systems[(int)DeviceTypes.Mouse];

            if (!CS.Held(ControlSystemButtons.LeftButton))
            {
                if (Microsoft.Xna.Framework.Input.Mouse.GetState().LeftButton != Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                {
                    Debounced = true;
                }
            }

            if (SelectingKey && Debounced)
            {
                KeyboardState state = Microsoft.Xna.Framework.Input.Keyboard.GetState();

                // GetUpperBound(0) is -1 for an empty array, so this holds only when at least one
                // key is down.
                if (state.GetPressedKeys().GetUpperBound(0) >= 0)
                {
                    bool check = true;

                    // Only the first pressed key is checked against the other seven bindings. The
                    // edited index is skipped, so re-choosing its current key is allowed. A clash
                    // leaves capture mode on, so the player must press another key.
                    for (int i = 0; i < 8; i++)
                    {
                        KeyboardState keyboardState = Microsoft.Xna.Framework.Input.Keyboard.GetState();
                        if (keyboardState.GetPressedKeys()[0] == SetUpLevels.KeyBindings[i] && i != MainMenu.SelectedIndex)
                        {
                            check = false;
                            break;
                        }
                    }

                    // Stores the key both in the menu item, for display, and in the live bindings,
                    // then hands input back to the menu.
                    if (check == true)
                    {
                        SelectingKey = false;
                        (MainMenu.Items[MainMenu.SelectedIndex] as SuperMenuKeyOptionItem).bSelectingKey = false;
                        (MainMenu.Items[MainMenu.SelectedIndex] as SuperMenuKeyOptionItem).Key = Microsoft.Xna.Framework.Input.Keyboard.GetState().GetPressedKeys()[0];
                        SetUpLevels.KeyBindings[MainMenu.SelectedIndex] = Microsoft.Xna.Framework.Input.Keyboard.GetState().GetPressedKeys()[0];


                        MainMenu.AllowInput = true;
                    }

                    
                }
            }


            return StateAction.Nothing;
        }

        public override StateAction Exit(GameTime gameTime)
        {
            // Keeps returning Nothing until FadeoutTimer has expired. After that it turns bloom
            // back on and restores the 60-degree projection before the base exit runs.
            if (!FadeoutTimer.Expired)
            {
                return StateAction.Nothing;
            }

            PrivatesGame.Bloom.Visible = true;

            IxvaZa.Graphics.Camera.Instance.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60), IxvaZa.Graphics.Manager.BackbufferWidth / IxvaZa.Graphics.Manager.BackbufferHeight, 1, 10000);

            return base.Exit(gameTime);
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime, Stage stage)
        {
            // Recomputed every frame so the blur follows BlurTimer while it runs.
            PrivatesGame.blurAmount = 0.1f + BlurTimer.Delta * 32.0f;
            PrivatesGame.SetBlurEffectParameters(1.0f / IxvaZa.Graphics.Manager.ScreenWidth,
                1.0f / IxvaZa.Graphics.Manager.ScreenHeight);

            GraphicsDevice device = IxvaZa.Assets.Manager.Instance.GraphicsDevice;

            // Half the screen size, which is the screen centre; the layout below is measured from
            // it.
            Vector2 Dimensions = new Vector2(IxvaZa.Graphics.Manager.ScreenWidth / 2.0f, IxvaZa.Graphics.Manager.ScreenHeight / 2.0f);

            //dest r
            Rectangle DestRect = new Rectangle((int)Dimensions.X, (int)Dimensions.Y, (int)(Dimensions.X * 0.9f), (int)(Dimensions.Y * 0.9f));
            DestRect.X -= DestRect.Width / 2;
            DestRect.Y -= DestRect.Height / 2;

            DestRect.Y -= ((int)Dimensions.Y / 2);
            DestRect.Y -= ((int)(Dimensions.Y / 4));
            
            // Drawn before this state's batch opens, so the overlay and panel are layered on top
            // of it.
            TitleBackground.Instance.Draw(batch, false);

            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            int FadeoutOffset = 0;

            // While entering or active, the offset shrinks from the half-width toward 0 as Delta
            // rises toward 1, sliding the panel in from the left. When leaving, it grows instead,
            // sliding the panel out. With an 800-pixel screen and Delta 0.25 on entry, the offset
            // is 400 × 0.75 = 300.
            if (stage == Stage.Entering || stage == Stage.During)
            {
                FadeoutOffset = (int)(Dimensions.X * (1 - FadeoutTimer.Delta));
            }
            else
            {
                FadeoutOffset = (int)(Dimensions.X * FadeoutTimer.Delta);
            }

            // Dark full-screen overlay whose alpha is 0.3 times BlurTimer.Delta.
            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(0, 0, 0, 0.3f * BlurTimer.Delta));

            // Panel and menu share an x of 40 percent of the half-width minus the slide offset.
            // The 650 by 600 background starts 95 pixels further left and is centred vertically.
            // At 800 wide with offset 0, that x is 400 − 240 = 160, so the background starts at
            // 65.
            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("OptionsKeysBkg"), new Rectangle((int)(Dimensions.X - (Dimensions.X * 0.6f)) - FadeoutOffset - 95, (int)Dimensions.Y - 300, 650, 600), Color.White);
            MainMenu.Draw(batch, new Point((int)(Dimensions.X - (Dimensions.X * 0.6f)) - FadeoutOffset, (int)Dimensions.Y), IxvaZa.UI.AlignedTo.Middle);

            float width = Dimensions.X / 2;
            float height = Dimensions.Y / 2;

            batch.End();


            // Drawn in its own batch after the panel so the black fade covers everything; its
            // alpha follows FadeoutTimer.Delta.
            if (stage == Stage.Leaving)
            {
                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"),
                    new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight),
                    new Color(0, 0, 0, FadeoutTimer.Delta));

                batch.End();
            }
        }

        /// <summary>
        /// Only a Save or Cancel selection gives a next state. Save writes and applies the
        /// bindings. Anything else restores the snapshot, because During has already changed the
        /// live bindings. Either way the options screen follows; with no text item selected, null
        /// is returned.
        /// </summary>
        public override IxvaZa.States.State OverrideGetNext()
        {
            if (MainMenu.Selected is SuperMenuTextItem)
            {
                string str = (MainMenu.Selected as SuperMenuTextItem).Text;

                if (str == "Save")
                {
                    SaveKeys();
                }
                else
                {
                    SetKeysToPrevious();

                }

                OptionsState next = new OptionsState();

                return next;
            }

            return null;
        }

        /// <summary>
        /// Copies the snapshot from Enter back into SetUpLevels.KeyBindings, undoing every key
        /// captured since.
        /// </summary>
        private void SetKeysToPrevious()
        {
            SetUpLevels.KeyBindings[(int)KeyBindingAction.Jump] = KeyBindings[(int)KeyBindingAction.Jump];
            SetUpLevels.KeyBindings[(int)KeyBindingAction.Left] = KeyBindings[(int)KeyBindingAction.Left];
            SetUpLevels.KeyBindings[(int)KeyBindingAction.Right] = KeyBindings[(int)KeyBindingAction.Right];
            SetUpLevels.KeyBindings[(int)KeyBindingAction.Scanner] = KeyBindings[(int)KeyBindingAction.Scanner];
            SetUpLevels.KeyBindings[(int)KeyBindingAction.Blaster] = KeyBindings[(int)KeyBindingAction.Blaster];
            SetUpLevels.KeyBindings[(int)KeyBindingAction.Bacterial] = KeyBindings[(int)KeyBindingAction.Bacterial];
            SetUpLevels.KeyBindings[(int)KeyBindingAction.Viral] = KeyBindings[(int)KeyBindingAction.Viral];
            SetUpLevels.KeyBindings[(int)KeyBindingAction.Fungal] = KeyBindings[(int)KeyBindingAction.Fungal];
        }
    }
}
