/*
 * Runs the title menu. Enter stops any credits cue, starts a jingle and a music timer, builds the
 * animated logo, camera projection and particles, and adds three menu items. During starts the
 * looping music and enables input once that timer expires, varies the logo at random and, on a
 * selection, starts a 200 ms fadeout. Exit keeps returning None until the fadeout ends, then
 * restores bloom and a 60-degree projection. Draw renders the logo into an off-screen target and
 * composes it with the background, splats and menu, all sliding away as the fadeout advances.
 */
using System;
using IxvaZa.States;
using Microsoft.Xna.Framework;
using IxvaZa.UI;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Graphics;
using IxvaZa.Assets;
using Privates.Frontend;
using IxvaZa.Particles;
using IxvaZa.Audio;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using IxvaZa.Utility;

namespace Privates.States
{
    public class MainMenuState : State
    {
        SuperMenu MainMenu = new SuperMenu();
        /// <summary>
        /// The fixed seed gives the same sequence of random logo variations on every run.
        /// </summary>
        public Random rand = new Random(111);

        TitlesParticle Particle = new TitlesParticle();
        SplatsParticle SplatParticle = new SplatsParticle();

        Vector2 TunnelPos = new Vector2(400.0f, 300.0f);

        public Vector2 Direction = new Vector2(1.0f, 1.0f);

        public Timer DirectionTimer = new Timer();
        public Timer FadeoutTimer = new Timer();

        /// <summary>
        /// Static, so every MainMenuState instance shares the one music-start countdown.
        /// </summary>
        public static Timer MusicStartTimer = new Timer();

        AnimatedInstance Logo = new AnimatedInstance();
        public bool DoMusic = true;

        public static Cue menu1 = null;
        public static Cue menu3 = null;

        private bool bAcceptInput;

        public override StateAction Enter(GameTime gameTime)
        {
            if (CreditsState.music != null && CreditsState.music.IsPlaying)
            {
                CreditsState.music.Stop(AudioStopOptions.Immediate);
            }

            // With music the menu waits 4000 ms after the "menu2" jingle before looping music and
            // input start; without music input is enabled after only 10 ms.
            if (DoMusic)
            {
                AudioManager.Instance.PlaySound("menu2");

                MusicStartTimer.MillisecondsUntilExpire = 4000.0f;
                MusicStartTimer.Start();
            }
            else
            {
                MusicStartTimer.MillisecondsUntilExpire = 10.0f;
                MusicStartTimer.Start();

            }

            if (PrivatesGame.Bloom != null)
            {
                PrivatesGame.Bloom.Visible = false;
            }

            Logo.CreateUnique("Frontend/FR_Logo");
            Logo.PlayAnim("Loop");
            Logo.explicitWorld = true;
            Logo.Lighting = false;

            // Zero yaw, pitch and roll give the identity, so the logo's world matrix is just a
            // move of 9.3 units along z.
            Logo.worldMatrix = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(0)) * Matrix.CreateTranslation(new Vector3(0.0f, 0.0f, 9.3f));
            Logo.Lighting = false;

            // The aspect ratio comes from the back buffer as floats, e.g. 1280 by 720 gives about
            // 1.778, paired with a 50-degree field of view.
            Camera.Instance.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(50), (float)(IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferWidth) /
                (float)(IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice.PresentationParameters.BackBufferHeight)
                , 1.0f, 10000.0f);

            Logo.AmbientBonus = new Vector3(1.0f, 1.0f, 1.0f);

            Particle.SetupEffect();

            SplatParticle.SetupEffect();

            // (1, 1) normalises to about (0.707, 0.707), and scaling by 0.55 gives about (0.389,
            // 0.389).
            Direction.Normalize();
            Direction *= 0.55f;
            DirectionTimer.MillisecondsUntilExpire = 3000.0f;
            DirectionTimer.Start();

            // Every field of this GameTime is 16 ms, so the 1000 updates below run about 16
            // seconds of particle motion before the menu first draws.
            GameTime gameTimeMenu = new GameTime(new TimeSpan(0, 0, 0, 0, 16), new TimeSpan(0, 0, 0, 0, 16), new TimeSpan(0, 0, 0, 0, 16), new TimeSpan(0, 0, 0, 0, 16));
            for (int i = 0; i < 1000; i++)
            {
                Particle.Update(gameTimeMenu);
            }

            MainMenu.DefaultFont = IxvaZa.Assets.Manager.Instance.GetFont("MainMenuFont5");
            MainMenu.Add(new SuperMenuTextItem("Play", new Color(148, 17, 77), Color.White, Color.Black, 0));
            MainMenu.Add(new SuperMenuTextItem("Options", new Color(148, 17, 77), Color.White, Color.Black, 0));
            MainMenu.Add(new SuperMenuTextItem("Exit", new Color(148, 17, 77), Color.White, Color.Black, 0));

            return base.Enter(gameTime);
        }

        public override StateAction During(GameTime gameTime)
        {
            IxvaZa.Graphics.Manager.Instance.UseLighting = false;

            // Any earlier menu cues are stopped before new ones start, so repeated expiries do not
            // stack copies of the loops.
            if (DoMusic && MusicStartTimer.Expired)
            {
                if (menu1 != null)
                {
                    menu1.Stop(AudioStopOptions.Immediate);
                }
                if (menu3 != null)
                {
                    menu3.Stop(AudioStopOptions.Immediate);
                }

                menu1 = AudioManager.Instance.PlayMusic("menu1(loop)");
                menu3 = AudioManager.Instance.PlayMusic("menu3(loop)");
            }

            // Reset is called as soon as expiry is seen, and input is enabled from that point on.
            if (MusicStartTimer.Expired)
            {
                MusicStartTimer.Reset();
                bAcceptInput = true;
            }

            SplatParticle.Update(gameTime);

            // Each check has a 1-in-500 chance per update and only fires while the logo is on its
            // base "Loop" animation, which it returns to afterwards.
            if (rand.Next(500) == 0 &&(Logo.Anim == "Loop"))
            {
                Logo.PlayAnimUnlooped("LoopR1", "Loop");
            }

            if (rand.Next(500) == 0 && (Logo.Anim == "Loop"))
            {
                Logo.PlayAnimUnlooped("LoopR2", "Loop");
            }
            Logo.AlwaysDraw = true;
            Logo.Update(gameTime);

            if(bAcceptInput)
            {
                MainMenu.Update(gameTime);
            }

            // Each of the three items starts the 200 ms fadeout and returns Next; OverrideGetNext
            // then picks the destination from the same SelectedIndex.
            if (MainMenu.HasSelected)
            {
                if (MainMenu.SelectedIndex == 0)
                {
                    FadeoutTimer.MillisecondsUntilExpire = 200;
                    FadeoutTimer.Start();
                    return StateAction.Next;
                }
                else if (MainMenu.SelectedIndex == 1)
                {
                    FadeoutTimer.MillisecondsUntilExpire = 200;
                    FadeoutTimer.Start();
                    return StateAction.Next;
                }

                else if (MainMenu.SelectedIndex == 2)
                {
                    FadeoutTimer.MillisecondsUntilExpire = 200;
                    FadeoutTimer.Start();
                    return StateAction.Next;
                }

                else if (MainMenu.SelectedIndex == 3)
                {
                    PrivatesGame.Game.Exit();
                }
            }

            return StateAction.None;
        }

        public override State OverrideGetNext()
        {
            // Index 1 leads to OptionsState; every other index, including 0 (Play), yields
            // LevelSelectState.
            if (MainMenu.SelectedIndex == 1)
            {
                return new OptionsState();
            }
            else if (MainMenu.SelectedIndex == 2)
            {
                // Index 2 requests the game to exit before the method returns.
                PrivatesGame.Game.Exit();
            }
            return new LevelSelectState();
        }

        public override StateAction Exit(GameTime gameTime)
        {
            // Returning None holds the state open until the 200 ms fadeout started in During has
            // expired.
            if (!FadeoutTimer.Expired)
            {
                return StateAction.None;
            }

            PrivatesGame.Bloom.Visible = true;

            // Switches the camera from the menu's 50-degree field of view to 60 degrees.
            Camera.Instance.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60), IxvaZa.Graphics.Manager.BackbufferWidth /
                IxvaZa.Graphics.Manager.BackbufferHeight, 1.0f, 10000.0f);

            return base.Exit(gameTime);
        }

        public override void Draw(SpriteBatch batch, GameTime gameTime, Stage stage)
        {
            // On an 800 by 600 screen pos2d is (400, 300), and rect starts as (400, 300, 360,
            // 270); centring gives X 220 and Y 165, and the two shifts below subtract 150 and 75,
            // leaving Y at -60.
            Vector2 pos2d = new Vector2(IxvaZa.Graphics.Manager.ScreenWidth / 2.0f, IxvaZa.Graphics.Manager.ScreenHeight / 2.0f);

            Rectangle rect = new Rectangle((int)pos2d.X, (int)pos2d.Y, (int)(pos2d.X * 0.9f), (int)(pos2d.Y * 0.9f));
            rect.X -= rect.Width / 2;
            rect.Y -= rect.Height / 2;

            rect.Y -= (int)pos2d.Y / 2;
            rect.Y -= (int)(pos2d.Y / 4.0f);


            Texture2D levelBuffer = null;

            // The logo is rendered only in these two stages; otherwise levelBuffer stays null and
            // the compositing block below is skipped as well.
            if (stage == Stage.RenderingTargets || stage == Stage.Present)
            {

                batch.GraphicsDevice.SetRenderTarget(0, PrivatesGame.renderTargetStatic);
                batch.GraphicsDevice.DepthStencilBuffer = PrivatesGame.bufferStatic;
                // Clearing to transparent white leaves the pixels around the logo see-through when
                // the texture is drawn over the background.
                batch.GraphicsDevice.Clear(Color.TransparentWhite);

                Logo.Draw(gameTime);

                batch.GraphicsDevice.SetRenderTarget(0, null);
                levelBuffer = PrivatesGame.renderTargetStatic.GetTexture();
            }

            batch.GraphicsDevice.Clear(Color.Black);

            TitleBackground.Instance.Draw(batch, false);

            if (stage == Stage.RenderingTargets || stage == Stage.Present)
            {
                // Anisotropic minification keeps the scaled-down logo texture and splats smooth.
                batch.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Anisotropic;

                batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                batch.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Anisotropic;

                // The shadow pass draws first so the splats land on top; both shift up by pos2d.Y
                // times FadeoutTimer.Delta as the fadeout runs.
                SplatParticle.DrawReplace(batch, "Billboards/FE_SpunkSplat256_shadow", new Vector2(0.0f, -(int)(pos2d.Y * FadeoutTimer.Delta)));

                SplatParticle.Draw(batch, new Vector2(0, -(int)(pos2d.Y * FadeoutTimer.Delta)));
                // The logo rectangle moves up by the same offset as the splats, so they leave the
                // screen together.
                rect.Y -= (int)(pos2d.Y * FadeoutTimer.Delta);

                batch.Draw(levelBuffer, rect, Color.White);

                if (bAcceptInput)
                {
                    // For 800 by 600 the menu anchors its bottom-left at (40, 510), and its X
                    // moves left by pos2d.X times FadeoutTimer.Delta during the fadeout.
                    MainMenu.Draw(batch, new Point((int)(pos2d.X - pos2d.X * 0.9f) - (int)(pos2d.X * FadeoutTimer.Delta), (int)(pos2d.Y + (pos2d.Y * 0.7f)))
                    , AlignedTo.BottomLeft);
                }

                batch.End();

                // Leaves the device with clockwise-face culling after the sprite pass.
                batch.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
            }

            if (stage == Stage.Present)
            {
                // In the Present stage, each frame deletes options.txt and moves any
                // testoptions.txt over gameoptions.txt.
                if (File.Exists("options.txt"))
                {
                    File.Delete("options.txt");
                }

                if (File.Exists("testoptions.txt"))
                {
                    // The old gameoptions.txt is deleted first because File.Copy without the
                    // overwrite flag throws when the target exists.
                    if (File.Exists("gameoptions.txt"))
                    {
                        File.Delete("gameoptions.txt");
                    }
                    File.Copy("testoptions.txt", "gameoptions.txt");
                    File.Delete("testoptions.txt");

                }
            }
        }
    }
}
