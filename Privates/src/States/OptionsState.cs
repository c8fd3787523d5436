/*
 * Runs the options screen as a game state. Enter builds a menu from the saved game options and the
 * adapter's display modes, turns bloom off and sets a 50-degree projection. During updates the
 * menu each frame and applies the music volume at once; on Save it writes every option row back
 * into the game options, and it flags the state for removal on Save, Cancel or Keys.
 * OverrideGetNext then picks what follows: the main menu, a key state, or a save, relaunch and
 * game exit. Exit waits for the fade timer before it restores bloom and a 60-degree projection.
 */
using System;
using System.Linq;
using PrivatesScripts;
using Microsoft.Xna.Framework;
using IxvaZa.States;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Graphics;
using Microsoft.Xna.Framework.Input;
using IxvaZa.Assets;
using IxvaZa.UI;
using IxvaZa.Utility;
using IxvaZa.Audio;

namespace Privates.States
{
    public class OptionsState : State
    {
        /// <summary>
        /// Rows are read by position everywhere: indices 0 to 7 are the option rows in the order
        /// Enter adds them, and 8 to 10 are the text items, so reordering the Add calls breaks
        /// During and Save.
        /// </summary>
        SuperMenu MainMenu = new SuperMenu();
        public Random rand = new Random( 111 );
        public string ChosenMap;

        /// <summary>
        /// Set to 200 ms in Enter; its Delta drives the sideways slide of the panel and the final
        /// black fade, and Exit waits until it expires.
        /// </summary>
        public Timer FadeoutTimer = new Timer();
        /// <summary>
        /// Set to 400 ms in Enter; its Delta scales the blur amount and the alpha of the dimming
        /// overlay.
        /// </summary>
        public Timer BlurTimer = new Timer();


        #region State Function Overriding
        public override StateAction Enter( Microsoft.Xna.Framework.GameTime gameTime )
        {
            // This is read before BlurTimer is restarted below, so it uses whatever Delta the
            // timer holds at that moment.
            PrivatesGame.blurAmount = 1f + BlurTimer.Delta * 32;
            // The parameters are the size of one pixel in texture space, for example 1/1280 for a
            // screen 1280 pixels wide.
            PrivatesGame.SetBlurEffectParameters( 1.0f / IxvaZa.Graphics.Manager.ScreenWidth, 1.0f / IxvaZa.Graphics.Manager.ScreenHeight );
            PrivatesGame.Bloom.Visible = false;

            // The aspect ratio is taken from the back buffer with float casts, so 1280 by 720
            // gives about 1.78; Exit later sets a 60-degree view.
            IxvaZa.Graphics.Camera.Instance.Projection = Microsoft.Xna.Framework.Matrix.CreatePerspectiveFieldOfView( Microsoft.Xna.Framework.MathHelper.ToRadians( 50f ), (float)IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferWidth /
              (float)IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferHeight, 1.0f, 10000.0f );

            FadeoutTimer.MillisecondsUntilExpire = 200;
            FadeoutTimer.Start();

            BlurTimer.MillisecondsUntilExpire = 400;
            BlurTimer.Start();

            MainMenu.DefaultFont = IxvaZa.Assets.Manager.Instance.GetFont( "MainMenuFont7" );
            MainMenu.Add( new SuperMenuOptionItem( MainMenu, "Resolution", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            // Row 0 gets its choices from the adapter's display modes, not from a fixed list.
            AddResolutions( MainMenu.Items[0] as SuperMenuOptionItem );
            // The stored AntiAliasing value is used directly as the list index, so None, Low,
            // Medium and High must stay in this order to match the saved numbers 0 to 3.
            MainMenu.Add( new SuperMenuOptionItem( MainMenu, "Anti Aliasing", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            ( MainMenu.Items[1] as SuperMenuOptionItem ).Options.Add( "None" );
            ( MainMenu.Items[1] as SuperMenuOptionItem ).Options.Add( "Low" );
            ( MainMenu.Items[1] as SuperMenuOptionItem ).Options.Add( "Medium" );
            ( MainMenu.Items[1] as SuperMenuOptionItem ).Options.Add( "High" );
            ( MainMenu.Items[1] as SuperMenuOptionItem ).SelectedOption = PrivatesGame.GameOptions.AntiAliasing;
            // For each Yes/No row, Yes is index 0, so a true option maps to 0; Save turns the row
            // back into a bool by comparing the text with "Yes".
            MainMenu.Add( new SuperMenuOptionItem( MainMenu, "Fullscreen", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            ( MainMenu.Items[2] as SuperMenuOptionItem ).Options.Add( "Yes" );
            ( MainMenu.Items[2] as SuperMenuOptionItem ).Options.Add( "No" );
            ( MainMenu.Items[2] as SuperMenuOptionItem ).SelectedOption = ( PrivatesGame.GameOptions.Fullscreen ) ? 0 : 1;
            // Shader3 true selects "High" at index 0, and Save compares the text with "High".
            MainMenu.Add( new SuperMenuOptionItem( MainMenu, "Shader", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            ( MainMenu.Items[3] as SuperMenuOptionItem ).Options.Add( "High" );
            ( MainMenu.Items[3] as SuperMenuOptionItem ).Options.Add( "Normal" );
            ( MainMenu.Items[3] as SuperMenuOptionItem ).SelectedOption = ( ( PrivatesGame.GameOptions.Shader3 ) ? 0 : 1 );
            MainMenu.Add( new SuperMenuOptionItem( MainMenu, "VSync", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            ( MainMenu.Items[4] as SuperMenuOptionItem ).Options.Add( "Yes" );
            ( MainMenu.Items[4] as SuperMenuOptionItem ).Options.Add( "No" );
            ( MainMenu.Items[4] as SuperMenuOptionItem ).SelectedOption = ( ( PrivatesGame.GameOptions.VSync ) ? 0 : 1 );
            MainMenu.Add( new SuperMenuOptionItem( MainMenu, "Outlines", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            ( MainMenu.Items[5] as SuperMenuOptionItem ).Options.Add( "Yes" );
            ( MainMenu.Items[5] as SuperMenuOptionItem ).Options.Add( "No" );
            ( MainMenu.Items[5] as SuperMenuOptionItem ).SelectedOption = ( ( PrivatesGame.GameOptions.Outlines ) ? 0 : 1 );
            MainMenu.Add( new SuperMenuOptionItem( MainMenu, "Subtitles", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            ( MainMenu.Items[6] as SuperMenuOptionItem ).Options.Add( "Yes" );
            ( MainMenu.Items[6] as SuperMenuOptionItem ).Options.Add( "No" );
            ( MainMenu.Items[6] as SuperMenuOptionItem ).SelectedOption = ( ( PrivatesGame.GameOptions.Subtitles ) ? 0 : 1 );
            // The entries "0" to "10" sit at the index equal to their value, so the stored
            // MusicVolume can serve as SelectedOption directly.
            MainMenu.Add( new SuperMenuOptionItem( MainMenu, "Music Volume", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "0" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "1" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "2" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "3" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "4" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "5" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "6" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "7" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "8" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "9" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).Options.Add( "10" );
            ( MainMenu.Items[7] as SuperMenuOptionItem ).SelectedOption = PrivatesGame.GameOptions.MusicVolume;

            // These Text strings are compared literally in During and OverrideGetNext, so renaming
            // one would stop it from working.
            MainMenu.Add( new SuperMenuTextItem( "Keys", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            MainMenu.Add( new SuperMenuTextItem( "Save", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            MainMenu.Add( new SuperMenuTextItem( "Cancel", new Microsoft.Xna.Framework.Graphics.Color( 148, 17, 77 ), Color.White, Color.Black ) );
            MainMenu.PixelPaddingBetweenItems = 2;

            return base.Enter( gameTime );
        }

        /// <summary>
        /// Expects the form "W x H" and fails if " x" is absent; for "1280 x 720", IndexOf(" x") is
        /// 4 and the substring is "1280".
        /// </summary>
        private static int GetWidth( string str )
        {
            string num = str.Substring( 0, str.IndexOf( " x" ) );
            return System.Convert.ToInt32( num );
        }

        /// <summary>
        /// Takes everything after the first "x"; "1280 x 720" yields " 720", which Convert.ToInt32
        /// accepts despite the leading space.
        /// </summary>
        private static int GetHeight( string str )
        {
            string num = str.Substring( str.IndexOf( "x" ) + 1 );
            return System.Convert.ToInt32( num );
        }

        /// <summary>
        /// Sorts in ascending order by width, then by height: "1024 x 768" before "1280 x 720"
        /// returns -1, and "1280 x 720" against "1280 x 1024" falls through to the heights and also
        /// returns -1.
        /// </summary>
        private static int SortRes( string a, string b )
        {
            int aX = GetWidth( a );
            int bX = GetWidth( b );
            if( ( aX > bX ) )
                return 1;
            if( ( bX > aX ) )
                return -1;
            int aY = GetHeight( a );
            int bY = GetHeight( b );
            if( ( aY > bY ) )
                return 1;
            if( ( bY > aY ) )
                return -1;
            return 0;
        }

        /// <summary>
        /// Fills the resolution row from the adapter's supported modes, sorts it, and selects the
        /// entry that matches the current screen size.
        /// </summary>
        private void AddResolutions( SuperMenuOptionItem superMenuOptionItem )
        {
            GraphicsDeviceCreationParameters parameters = IxvaZa.Graphics.Manager.Instance.Game.GraphicsDevice.CreationParameters;
            DisplayModeCollection dcol = parameters.Adapter.SupportedDisplayModes;
            foreach( DisplayMode dm in dcol )
            {
                string str = ( ( dm.Width ).ToString() + " x " + dm.Height.ToString() );
                // Modes that differ only in refresh rate or format produce the same string, so
                // Contains keeps each size once; widths under 800 are left out.
                if( ( !superMenuOptionItem.Options.Contains( str ) && ( GetWidth( str ) >= 800 ) ) )
                {
                    superMenuOptionItem.Options.Add( str );
                }
            }
            superMenuOptionItem.Options.Sort( SortRes );
            int index = 0;
            foreach( string str in superMenuOptionItem.Options )
            {
                // If no entry matches the current screen size, SelectedOption keeps its previous
                // value.
                if( ( ( GetWidth( str ) == IxvaZa.Graphics.Manager.ScreenWidth ) && ( GetHeight( str ) == IxvaZa.Graphics.Manager.ScreenHeight ) ) )
                {
                    superMenuOptionItem.SelectedOption = index;
                }
                index++;
            }
        }


        public override StateAction During( Microsoft.Xna.Framework.GameTime gameTime )
        {
            // The menu is updated before the volume is read, so a change of music volume is heard
            // in the same frame, before anything is saved.
            MainMenu.Update( gameTime );
            // The option text is turned into a 0 to 1 volume: a selection of "4" gives 0.4.
            AudioManager.Instance.GetCategory( "Music" ).SetVolume( System.Convert.ToInt32( ( MainMenu.Items[7] as SuperMenuOptionItem ).Options[( MainMenu.Items[7] as SuperMenuOptionItem ).SelectedOption] ) / 10f );
            // Only text items end the screen; selecting an option row cycles its values instead.
            if( ( MainMenu.HasSelected == true ) && ( MainMenu.Selected is SuperMenuTextItem ) )
            {
                string selected = ( MainMenu.Selected as SuperMenuTextItem ).Text;

                if( selected == "Save" )
                {
                    // The resolution is stored as its display string, for example "1280 x 720",
                    // not as separate numbers.
                    PrivatesGame.GameOptions.Resolution = ( MainMenu.Items[0] as SuperMenuOptionItem ).Options[( MainMenu.Items[0] as SuperMenuOptionItem ).SelectedOption];
                    PrivatesGame.GameOptions.AntiAliasing = ( MainMenu.Items[1] as SuperMenuOptionItem ).SelectedOption;
                    PrivatesGame.GameOptions.Fullscreen = ( ( MainMenu.Items[2] as SuperMenuOptionItem ).Options[( MainMenu.Items[2] as SuperMenuOptionItem ).SelectedOption] == "Yes" );
                    PrivatesGame.GameOptions.Shader3 = ( ( MainMenu.Items[3] as SuperMenuOptionItem ).Options[( MainMenu.Items[3] as SuperMenuOptionItem ).SelectedOption] == "High" );
                    PrivatesGame.GameOptions.VSync = ( ( MainMenu.Items[4] as SuperMenuOptionItem ).Options[( MainMenu.Items[4] as SuperMenuOptionItem ).SelectedOption] == "Yes" );
                    PrivatesGame.GameOptions.Outlines = ( ( MainMenu.Items[5] as SuperMenuOptionItem ).Options[( MainMenu.Items[5] as SuperMenuOptionItem ).SelectedOption] == "Yes" );
                    PrivatesGame.GameOptions.Subtitles = ( ( MainMenu.Items[6] as SuperMenuOptionItem ).Options[( MainMenu.Items[6] as SuperMenuOptionItem ).SelectedOption] == "Yes" );
                    PrivatesGame.GameOptions.MusicVolume = System.Convert.ToInt32( ( MainMenu.Items[7] as SuperMenuOptionItem ).Options[( MainMenu.Items[7] as SuperMenuOptionItem ).SelectedOption] );
                    // The next state is chosen later by OverrideGetNext, which reads the same
                    // Selected item.
                    return StateAction.FlagForRemoval;
                }
                else if( selected == "Cancel" )
                {
                    return StateAction.FlagForRemoval;
                }
                else if( selected == "Keys" )
                {
                    // Keys leaves this screen the same way; OverrideGetNext turns it into a
                    // KeyState.
                    return StateAction.FlagForRemoval;
                }
            }
            return StateAction.Stay;
        }


        public override StateAction Exit( Microsoft.Xna.Framework.GameTime gameTime )
        {
            // Exit keeps returning Stay until the fade timer expires, so the slide-out and black
            // fade can play first.
            if( !FadeoutTimer.Expired )
            {
                return StateAction.Stay;
            }
            PrivatesGame.Bloom.Visible = true;

            // Puts back the 60-degree projection in place of the 50-degree one set in Enter.
            IxvaZa.Graphics.Camera.Instance.Projection = Microsoft.Xna.Framework.Matrix.CreatePerspectiveFieldOfView(
                    Microsoft.Xna.Framework.MathHelper.ToRadians( 60f ),
                    IxvaZa.Graphics.Manager.BackbufferWidth / IxvaZa.Graphics.Manager.BackbufferHeight,
                    1.0f, 10000.0f );

            return base.Exit( gameTime );
        }


        public override void Draw( Microsoft.Xna.Framework.Graphics.SpriteBatch batch, Microsoft.Xna.Framework.GameTime gameTime, Stage stage )
        {
            // Recomputed every frame with a base of 0.1, unlike the base of 1 used in Enter, so
            // the blur follows BlurTimer as it runs.
            PrivatesGame.blurAmount = 0.1f + BlurTimer.Delta * 32;
            PrivatesGame.SetBlurEffectParameters( 1.0f / IxvaZa.Graphics.Manager.ScreenWidth, 1.0f / IxvaZa.Graphics.Manager.ScreenHeight );

            Vector2 screenHalfSize = new Vector2( IxvaZa.Graphics.Manager.ScreenWidth / 2f, IxvaZa.Graphics.Manager.ScreenHeight / 2f );

            // The title background is drawn before the batch begins, beneath the dimming overlay
            // and the panel.
            TitleBackground.Instance.Draw( batch, false );

            batch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState );

            // The slide offset moves the panel left from its resting place: on a screen 1280
            // pixels wide, half is 640, so a Delta of 0.25 gives 480 pixels while entering and 160
            // pixels otherwise.
            int transitionAmount = 0;
            if( stage == Stage.In || stage == Stage.Enter )
                transitionAmount = (int)( screenHalfSize.X * ( 1.0f - FadeoutTimer.Delta ) );
            else
                transitionAmount = (int)( screenHalfSize.X * FadeoutTimer.Delta );

            // The dimming overlay grows to an alpha of 0.5 as BlurTimer.Delta rises.
            batch.Draw( IxvaZa.Assets.Manager.Instance.GetTexture( "Blank" ), new Rectangle( 0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight ), new Color( 0, 0, 0, 0.5f * BlurTimer.Delta ) );

            // The 700 by 600 panel sits 100 pixels left of the menu and 290 pixels above the
            // screen center, and uses the same offset so panel and menu slide together; at width
            // 1280 the menu's x is 640 - 384 = 256.
            batch.Draw( IxvaZa.Assets.Manager.Instance.GetTexture( "OptionsBkg" ), new Rectangle( (int)( screenHalfSize.X - screenHalfSize.X * 0.6f ) - transitionAmount - 100, (int)screenHalfSize.Y - 280 - 10, 700, 600 ), Color.White );
            MainMenu.Draw( batch, new Point( (int)( screenHalfSize.X - screenHalfSize.X * 0.6f ) - transitionAmount, (int)screenHalfSize.Y ), AlignedTo.Left );

            batch.End();

            // Only while exiting, a black overlay whose alpha follows FadeoutTimer.Delta covers
            // the whole screen.
            if( stage == Stage.Exit )
            {
                batch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState );
                batch.Draw( IxvaZa.Assets.Manager.Instance.GetTexture( "Blank" ), new Rectangle( 0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight ), new Color( 0, 0, 0, FadeoutTimer.Delta ) );
                batch.End();
            }
        }


        /// <summary>
        /// Returns null unless the selected item is a text item, and also after the Save branch.
        /// </summary>
        public override State OverrideGetNext()
        {
            if( MainMenu.Selected is SuperMenuTextItem )
            {
                string selected = ( MainMenu.Selected as SuperMenuTextItem ).Text;
                if( selected == "Cancel" )
                {
                    // DoMusic is false, so the main menu is created with its music flag turned
                    // off.
                    return new MainMenuState { DoMusic = false };
                }
                else if( selected == "Save" )
                {
                    // The volume is applied and the options are saved before the program starts a
                    // new Privates.exe with the "skipstartup" argument and exits the current game.
                    AIDirector.Instance.MusicVolume = PrivatesGame.GameOptions.MusicVolume / 10f;
                    PrivatesGame.SaveOptions();
                    
                    System.Diagnostics.Process.Start( "Privates.exe", "skipstartup" );
                    PrivatesGame.Game.Exit();
                }
                else
                {
                    // Any other text item, which here can only be Keys, leads to the key state.
                    return new KeyState();
                }
            }
            return null;
        }

        #endregion
    }
}
