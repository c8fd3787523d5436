/*
 * Runs the level-select screen: five level tiles plus a Back item, a splatted high score for the
 * highlighted level, and a grid of attainment icons, all drawn over the title background. Enter
 * reloads level data and rebuilds the menu each time the state is entered, and starts the slide
 * and blur timers. During refreshes the high-score splat when the highlight moves, and reads the
 * selection. Exit waits on the fade timer, then restores bloom and the camera projection.
 * OverrideGetNext turns the chosen menu index into either the main menu or an in-game state. Menu
 * items 2 and 3 load the fourth and third map files.
 */
using System;
using IxvaZa.Control;
using IxvaZa.Graphics;
using IxvaZa.States;
using IxvaZa.UI;
using IxvaZa.Assets;
using IxvaZa.Utility;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Privates.Frontend;

namespace Privates.States
{
    public class LevelSelectState : State
    {
        /// <summary>
        /// Rebuilt on every Enter: item indices 0 to 4 are levels and index 5 is Back.
        /// </summary>
        private SuperMenu MainMenu = new SuperMenu();
        public Random rand = new Random(111);
        /// <summary>
        /// 200 ms timer that drives the horizontal slide of the menu and background, and the black
        /// fade drawn while exiting.
        /// </summary>
        public Timer FadeoutTimer = new Timer();
        /// <summary>
        /// 400 ms timer that ramps the blur amount and the dark overlay up after entry.
        /// </summary>
        public Timer BlurTimer = new Timer();
        public string ChosenMap;
        public bool SplattedScores = false;
        /// <summary>
        /// Menu index whose high score is currently splatted; -1 makes the first During call always
        /// refresh the splat.
        /// </summary>
        int SplattedIndex = -1;

        public override StateAction Enter(GameTime gameTime)
        {
            // Clears splat text left by the previous state before this screen adds its own.
            SplatRenderer.Instance.SplatTextList.Clear();
            // Reloads unlock flags and high scores so the tiles and scores built below reflect
            // current progress.
            SetUpLevels.LoadLevelData();

            // When the game was launched straight into level select, the main menu was skipped, so
            // its two music loops are started here. QuickStart is then reset so that entering this
            // state again does not restart them.
            if (PrivatesGame.QuickStart == QuickStart.StartLevelSelect)
            {
                PrivatesGame.QuickStart = QuickStart.StartMainMenu;
                if (MainMenuState.menu1 != null)
                    MainMenuState.menu1.Stop(AudioStopOptions.AsAuthored);
                if (MainMenuState.menu3 != null)
                    MainMenuState.menu3.Stop(AudioStopOptions.AsAuthored);
                MainMenuState.menu1 = IxvaZa.Audio.AudioManager.Instance.PlayMusic("menu1(loop)");
                MainMenuState.menu3 = IxvaZa.Audio.AudioManager.Instance.PlayMusic("menu3(loop)");
            }

            // Draw overwrites this every frame; setting it here covers the first frame.
            PrivatesGame.blurAmount = 1f + BlurTimer.Delta * 32.0f;
            PrivatesGame.SetBlurEffectParameters(1.0f / IxvaZa.Graphics.Manager.ScreenWidth, 1.0f / IxvaZa.Graphics.Manager.ScreenHeight);

            PrivatesGame.Bloom.Visible = false;
            // Create a new perspective projection matrix. It will be used from within the Draw method.
            Camera.Instance.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(50.0f), // 50 degree angle
                (float)IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferWidth /
                (float)IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferHeight,
                1, 10000);

            FadeoutTimer.MillisecondsUntilExpire = 200f;
            FadeoutTimer.Start();

            BlurTimer.MillisecondsUntilExpire = 400f;
            BlurTimer.Start();






            // Set the size and font of the menu items for this state
            Vector2 Size = new Vector2(250, 80);
            // Item size scales with screen height. At 600 pixels high: X = 250 * 600 / 450 * 0.9 =
            // 300 and Y = 80 * 600 / 600 * 0.9 = 72. The Back size is then 315 by 93.6, truncated
            // to 93.
            Size.X *= (float)IxvaZa.Graphics.Manager.ScreenHeight / 450f * 0.9f;
            Size.Y *= (float)IxvaZa.Graphics.Manager.ScreenHeight / 600f * 0.9f;
            Vector2 BackSize = Size;
            BackSize.Y *= 1.3f;
            BackSize.X *= 1.05f;


            BackSize.X = (int)BackSize.X;
            BackSize.Y = (int)BackSize.Y;

            Size.X = (int)Size.X;
            Size.Y = (int)Size.Y;

            // Clearing the items stops repeated entries from stacking duplicates, and the
            // highlight starts on the first level.
            MainMenu.Items.Clear();
            MainMenu.SelectedIndex = 0;
            MainMenu.DefaultFont = IxvaZa.Assets.Manager.Instance.GetFont("MainMenuFont5");

            // Create the main menu items
            MainMenu.Add(new SuperPrivatesLevelItem("UI/lvl1_select_big", BackSize, Size, "UI/lvl1"));
            // Locked levels still get a tile, using the "_big2" texture, so the item count and
            // indices stay fixed whatever is unlocked.
            if (SetUpLevels.LevelUnlocked[1])
                MainMenu.Add(new SuperPrivatesLevelItem("UI/lvl2_select_big", BackSize, Size, "UI/lvl2"));
            else
                MainMenu.Add(new SuperPrivatesLevelItem("UI/lvl2_select_big2", BackSize, Size, "UI/lvl2"));

            if (SetUpLevels.LevelUnlocked[2])
                MainMenu.Add(new SuperPrivatesLevelItem("UI/lvl4_select_big", BackSize, Size, "UI/lvl3"));
            else
                MainMenu.Add(new SuperPrivatesLevelItem("UI/lvl4_select_big2", BackSize, Size, "UI/lvl3"));

            if (SetUpLevels.LevelUnlocked[3])
                MainMenu.Add(new SuperPrivatesLevelItem("UI/lvl3_select_big", BackSize, Size, "UI/lvl4"));
            else
                MainMenu.Add(new SuperPrivatesLevelItem("UI/lvl3_select_big2", BackSize, Size, "UI/lvl4"));

            if (SetUpLevels.LevelUnlocked[4])
                MainMenu.Add(new SuperPrivatesLevelItem("UI/lvl5_select_big", BackSize, Size, "UI/lvl5"));
            else
                MainMenu.Add(new SuperPrivatesLevelItem("UI/lvl5_select_big2", BackSize, Size, "UI/lvl5"));

            // Back is the last item and uses a forced position; Draw computes that position every
            // frame.
            SuperMenuTextItem backItem = new SuperMenuTextItem("Back", new Color(148, 17, 77), Color.White, Color.Black, 0);
            backItem.ForcePosition = true;
            MainMenu.Add(backItem);
            MainMenu.PixelPaddingBetweenItems = 4;

            return base.Enter(gameTime);
        }

        /// <summary>
        /// Inserts thousands separators for strings of up to nine characters. For "1234567": the
        /// first insert at length - 3 gives "1234,567", and the second insert at 8 - 7 = 1 gives
        /// "1,234,567". For "123456" only one comma is added, giving "123,456".
        /// </summary>
        public string AddScoreCommas(string scoreString)
        {
            // Insert comas.
            if (scoreString.Length > 6)
            {
                scoreString = scoreString.Insert(scoreString.Length - 3, ",");
                scoreString = scoreString.Insert(scoreString.Length - 7, ",");
            }
            else if (scoreString.Length > 3)
                scoreString = scoreString.Insert(scoreString.Length - 3, ",");

            return scoreString;
        }

        public override StateAction During(GameTime gameTime)
        {
            // Rebuilds the splat only when a level tile is highlighted and the highlight has moved
            // since the last splat, so text is not re-added every frame.
            if (MainMenu.SelectedIndex < 5 && SplattedIndex != MainMenu.SelectedIndex)
            {
                string largeFontName = "MainMenuFont4";
                string smallFontName = "MainMenuFont3";
                // Screens 768 pixels high or less use a smaller pair of fonts.
                if (IxvaZa.Graphics.Manager.ScreenHeight <= 768)
                {
                    largeFontName = "MainMenuFont";
                    smallFontName = "MainMenuFont5";
                }

                int SelectedIndex = MainMenu.SelectedIndex;
                // Converts the menu index to the level-data index used for the high score. Menu
                // items 2 and 3 load map files 4 and 3, so their scores come from slots 3 and 2.
                switch (SelectedIndex)
                {
                    case 0: SelectedIndex = 0; break;
                    case 1: SelectedIndex = 1; break;
                    case 2: SelectedIndex = 3; break;
                    case 3: SelectedIndex = 2; break;
                    case 4: SelectedIndex = 4; break;
                }


                // A score is shown only for an unlocked level with a positive high score;
                // otherwise the splat is cleared. In both cases SplattedIndex is updated so the
                // check above settles.
                if (SetUpLevels.LevelUnlocked[SelectedIndex] && SetUpLevels.HighScore[SelectedIndex] > 0)
                {
                    SplatRenderer.Instance.SplatTextList.Clear();
                    SplatRenderer.Instance.SplatTextList.Add(new SplatText(IxvaZa.Assets.Manager.Instance.GetFont(smallFontName), "hiscore:", new Vector2(500f, 90f), 5f, 0f, false));
                    SplatRenderer.Instance.SplatTextList.Add(new SplatText(IxvaZa.Assets.Manager.Instance.GetFont(largeFontName), AddScoreCommas(SetUpLevels.HighScore[SelectedIndex].ToString()), new Vector2(540f, 138f), -5f, 0f, false));
                    SplattedIndex = MainMenu.SelectedIndex;
                }
                else
                {
                    SplatRenderer.Instance.SplatTextList.Clear();
                    SplattedIndex = MainMenu.SelectedIndex;
                }
            }


            // The menu must update before HasSelected is read, because the update is what sets it.
            MainMenu.Update(gameTime);
            if (MainMenu.HasSelected) // Selected an item
            {
                // Menu index 2 loads "Untitled Map 4" and index 3 loads "Untitled Map 3", matching
                // the tile labels set in Enter.
                switch (MainMenu.SelectedIndex)
                {
                    case 0:
                        ChosenMap = "Content/levels/Untitled Map.zcl";
                        break;
                    case 1:
                        ChosenMap = "Content/levels/Untitled Map 2.zcl";
                        break;
                    case 2:
                        ChosenMap = "Content/levels/Untitled Map 4.zcl";
                        break;
                    case 3:
                        ChosenMap = "Content/levels/Untitled Map 3.zcl";
                        break;
                    case 4:
                        ChosenMap = "Content/levels/Untitled Map 5.zcl";
                        break;
                }

                // Resetting the flag consumes the selection, so one press is handled only once.
                MainMenu.HasSelected = false;
                // Back at index 5 always moves on. A level moves on only if LevelUnlocked at its
                // menu index is set; choosing a locked tile keeps the screen open.
                if (MainMenu.SelectedIndex <= 5)
                {
                    if (MainMenu.SelectedIndex < 5)
                    {
                        if (SetUpLevels.LevelUnlocked[MainMenu.SelectedIndex])
                            return StateAction.Next; // Next

                        return StateAction.Remain;
                    }
                    else
                        return StateAction.Next; // Next

                }
            }

            return StateAction.Remain;

        }
        public override StateAction Exit(GameTime gameTime)
        {
            // FadeoutTimer was started in Enter, so Exit holds only until 200 ms after entry have
            // passed.
            if (false == FadeoutTimer.Expired)
                return StateAction.Remain;

            // Restores bloom and the 60 degree projection that were changed in Enter, and clears
            // this screen's score splat.
            PrivatesGame.Bloom.Visible = true;
            SplatRenderer.Instance.SplatTextList.Clear();
            Camera.Instance.Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(60.0f), // 60 degree angle
                IxvaZa.Graphics.Manager.BackbufferWidth /
                IxvaZa.Graphics.Manager.BackbufferHeight,
                1, 10000);
            return base.Exit(gameTime);
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime, Stage stage)
        {
            // Blur is 0.1 plus 32 times BlurTimer.Delta, so it grows as the blur timer runs.
            PrivatesGame.blurAmount = 0.1f + BlurTimer.Delta * 32.0f;
            GraphicsDevice GD = IxvaZa.Assets.Manager.Instance.GraphicsDevice;
            PrivatesGame.SetBlurEffectParameters(1.0f / IxvaZa.Graphics.Manager.ScreenWidth, 1.0f / IxvaZa.Graphics.Manager.ScreenHeight);

            Vector2 halfScreen = new Vector2((float)IxvaZa.Graphics.Manager.ScreenWidth / 2, (float)IxvaZa.Graphics.Manager.ScreenHeight / 2);
            Microsoft.Xna.Framework.Rectangle splashRectangle = new Microsoft.Xna.Framework.Rectangle((int)halfScreen.X, (int)halfScreen.Y, (int)(halfScreen.X * 0.9f), (int)(halfScreen.Y * 0.9f));
            splashRectangle.X = splashRectangle.X - splashRectangle.Width / 2;
            splashRectangle.Y = splashRectangle.Y - splashRectangle.Height / 2;
            splashRectangle.Y = splashRectangle.Y - (int)halfScreen.Y / 2;
            splashRectangle.Y = splashRectangle.Y - (int)(halfScreen.Y / 4f);


            TitleBackground.Instance.Draw(batch, false);

            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            // While in the During stage the offset shrinks as FadeoutTimer.Delta grows, sliding
            // the menu and background in from the left. In other stages it grows with the delta,
            // sliding them back out.
            int splashLeftOffset = 0;
            if (stage == Stage.During)
                splashLeftOffset = (int)(halfScreen.X * (1f - FadeoutTimer.Delta));
            else
                splashLeftOffset = (int)(halfScreen.X * (float)(FadeoutTimer.Delta));

            // A black overlay whose alpha is 0.3 times the blur timer's delta, dimming the title
            // background.
            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(0, 0,  IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(0, 0, 0, 0.3f * (float)(BlurTimer.Delta)));
            float aspectRatio = ((float)IxvaZa.Graphics.Manager.ScreenWidth / (float)IxvaZa.Graphics.Manager.ScreenHeight);
            // The width is ScreenWidth / aspectRatio, which equals ScreenHeight, so the backdrop
            // is a square the height of the screen, shifted left by the slide offset.
            batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("UI/LevelSelectBkg"), new Microsoft.Xna.Framework.Rectangle(-splashLeftOffset, 0, (int)((float)IxvaZa.Graphics.Manager.ScreenWidth/aspectRatio),  IxvaZa.Graphics.Manager.ScreenHeight), Color.White);
            int x = (int)(halfScreen.X * 0.5f);
            // Left edge of the menu. At 800 by 600: 800 * 0.31 = 248, divided by (1.333 - 0.33)
            // gives about 247.
            x = (int)(((float)IxvaZa.Graphics.Manager.ScreenWidth*0.31f)/(aspectRatio-0.33f));
            // Create Back size and text for options menu
            Vector2 Size = new Vector2(250, 80);
            Size.X *= (float)IxvaZa.Graphics.Manager.ScreenHeight / 450f * 0.9f;
            Size.Y *= (float)IxvaZa.Graphics.Manager.ScreenHeight / 600f * 0.9f;
            Vector2 BackSize = Size;
            BackSize.Y *= 1.3f;
            BackSize.X *= 1.05f;

            BackSize.X = (int)BackSize.X;
            BackSize.Y = (int)BackSize.Y;

            Size.X = (int)Size.X;
            Size.Y = (int)Size.Y;

            // The last item is the Back text item added in Enter. It is centred on x by
            // subtracting half its text width, and placed below the screen centre by half of four
            // item heights plus one Back height.
            if (MainMenu.Items.Count > 0)
            {
                SuperMenuTextItem Item = MainMenu.Items[MainMenu.Items.Count - 1] as SuperMenuTextItem;
                Item.ForcedPosition = new Vector2(x - MainMenu.DefaultFont.MeasureString("Back").X * 0.50f - splashLeftOffset, IxvaZa.Graphics.Manager.ScreenHeight * 0.5f + (Size.Y * 4 + BackSize.Y) * 0.5f);
            }

            MainMenu.Draw(batch, new Point((int)(x - splashLeftOffset), (int)(halfScreen.Y)), AlignedTo.Left_Vertical_Center);


            // Achievements
            int attainmentX = 1;
            int attainmentY = 1;

            // Attainment icons scale with screen width relative to 800 pixels. The grid origin is
            // 384 scaled pixels in from the right, at mid-height.
            float tileWidth = IxvaZa.Graphics.Manager.ScreenWidth / 800.0f;
            float attainmentX2 = IxvaZa.Graphics.Manager.ScreenWidth - 384 * tileWidth;
            float attainmentY2 = halfScreen.Y;

            // The sprite batch is ended so SplatRenderer can draw the score text between the two
            // batches.
            batch.End();
            SplatRenderer.Instance.Draw(gameTime);

            batch.Begin(SpriteBlendMode.AlphaBlend);
            foreach (Attainment attainment in AttainmentManager.AttainmentList)
            {
                string fileName = attainment.SmallFilename;
                float tileWidth2 = tileWidth;
                // Columns and rows start at 1, so the first icon sits one 52-unit step from the
                // origin. At 800 wide the first icon is at 468, 352, and the fifth in the row is
                // at 676.
                float x2 = attainmentX2 + (attainmentX) * 52 * tileWidth2 ;
                float y2 = attainmentY2 + (attainmentY) * 52 * tileWidth2;

                // Locked attainments use the same texture name with "_Locked" appended.
                if (!attainment.Unlocked)
                    fileName += "_Locked";
                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture(fileName), new Rectangle((int)x2, (int)y2, (int)(48*tileWidth2), (int)(48*tileWidth2)), Color.White);
                attainmentX++;
                // Five icons per row; the sixth wraps to the start of the next row.
                if (attainmentX > 5)
                {
                    attainmentX = 1;
                    attainmentY++;
                }
            }
            batch.End();

            // During exit, a full-screen black layer fades in with FadeoutTimer.Delta over the
            // slide-out.
            if (stage == Stage.Exiting)
            {
                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(0, 0,  IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(0, 0, 0, (float)(FadeoutTimer.Delta)));
                batch.End();
            }
        }


        /// <summary>
        /// Returns the main menu when Back was chosen, otherwise the in-game state for the chosen map.
        /// </summary>
        public override State OverrideGetNext()
        {
            // ChosenMap is set only for indices 0 to 4, so any other result relies on During
            // having returned Next for one of those levels.
            if (MainMenu.SelectedIndex == 5)
            {
                MainMenuState s = new MainMenuState();
                s.DoMusic = false;
                return s;
            }
            return new IngameState(PrivatesGame.Game, ChosenMap);
        }




    }
}
