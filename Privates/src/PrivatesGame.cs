using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Audio;
using IxvaZa.Graphics;
using IxvaZa.States;
using IxvaZa.Utility;
using Privates.AGXNodes;
using Privates.States;

namespace Privates
{
    /// <summary>
    /// Where the program starts: Normal plays the intro, the others are set from the command line.
    /// </summary>
    public enum QuickStart
    {
        Normal,
        StartMainMenu,
        StartLevelSelect,
        StartInGame
    }

    /// <summary>
    /// The game: it sets up the engine's singletons, loads and applies the options, and runs the
    /// states (intro, menus, play) through a state machine, with the end credits laid over the
    /// level that asks for them.
    /// </summary>
    public class PrivatesGame : Game
    {
        public static QuickStart QuickStart = QuickStart.Normal;

        /// <summary>
        /// The map path StartInGame plays.
        /// </summary>
        public static string Map;

        /// <summary>
        /// The running game.
        /// </summary>
        public static PrivatesGame Game;

        public static GameOptions GameOptions;
        public static BloomComponent Bloom;

        /// <summary>
        /// Gaussian spread SetBlurEffectParameters gives effectPostBlur.
        /// </summary>
        public static float blurAmount;
        public static Effect effectPostBlur;

        /// <summary>
        /// Back-buffer sized target and depth buffer the main menu draws its 3-D logo into.
        /// </summary>
        public static RenderTarget2D renderTargetStatic;
        public static DepthStencilBuffer bufferStatic;

        /// <summary>
        /// Blur at full strength (scanner fully open, level end).
        /// </summary>
        public float maxBlurAmount = 32;

        public int OffscreenWidth;
        public int OffscreenHeight;

        /// <summary>
        /// The level's passes: renderTarget takes the outline depth, renderTarget2 the world,
        /// renderTarget3 the outlined picture; buffer1 is their depth buffer and buffer2 the back
        /// buffer's own.
        /// </summary>
        public RenderTarget2D renderTarget;
        public RenderTarget2D renderTarget2;
        public RenderTarget2D renderTarget3;
        public DepthStencilBuffer buffer1;
        public DepthStencilBuffer buffer2;
        public Texture2D SceneTexture;
        public Texture2D SceneTexture2;
        public Texture2D SceneTexture3;
        public Effect effectPostOutline;
        public Effect effectDistort;

        const string OptionsFile = "gameoptions.txt";
        const string TestOptionsFile = "testoptions.txt";

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        StateMachine States = new StateMachine();

        /// <summary>
        /// Runs the end credits over the level while they play; null otherwise.
        /// </summary>
        StateMachine CreditsOverlay;

        public PrivatesGame()
        {
            Game = this;
            Content.RootDirectory = "Content";
            LoadOptions();

            graphics = new GraphicsDeviceManager(this);
            string[] size = GameOptions.Resolution.Split('x');
            graphics.PreferredBackBufferWidth = Convert.ToInt32(size[0]);
            graphics.PreferredBackBufferHeight = Convert.ToInt32(size[1]);
            graphics.IsFullScreen = GameOptions.Fullscreen;
            graphics.SynchronizeWithVerticalRetrace = GameOptions.VSync;
            graphics.PreferMultiSampling = GameOptions.AntiAliasing > 0;
        }

        /// <summary>
        /// A testoptions.txt is a set saved by the options screen and not yet confirmed; it is tried
        /// first. The main menu's Present pass turns it into gameoptions.txt once the game has run
        /// with it; with neither file the defaults stand.
        /// </summary>
        static void LoadOptions()
        {
            GameOptions = new GameOptions();
            string path = File.Exists(TestOptionsFile) ? TestOptionsFile : OptionsFile;
            if (!File.Exists(path))
                return;

            string[] lines = File.ReadAllLines(path);
            GameOptions.Resolution = lines[0];
            GameOptions.AntiAliasing = Convert.ToInt32(lines[1]);
            GameOptions.Fullscreen = Convert.ToBoolean(lines[2]);
            GameOptions.Shader3 = Convert.ToBoolean(lines[3]);
            GameOptions.VSync = Convert.ToBoolean(lines[4]);
            GameOptions.Outlines = Convert.ToBoolean(lines[5]);
            GameOptions.Subtitles = Convert.ToBoolean(lines[6]);
            GameOptions.MusicVolume = Convert.ToInt32(lines[7]);
        }

        /// <summary>
        /// Writes the options to testoptions.txt, which the next start loads.
        /// </summary>
        public static void SaveOptions()
        {
            File.WriteAllLines(TestOptionsFile, new string[]
            {
                GameOptions.Resolution,
                GameOptions.AntiAliasing.ToString(),
                GameOptions.Fullscreen.ToString(),
                GameOptions.Shader3.ToString(),
                GameOptions.VSync.ToString(),
                GameOptions.Outlines.ToString(),
                GameOptions.Subtitles.ToString(),
                GameOptions.MusicVolume.ToString()
            });
        }

        /// <summary>
        /// Fills effectPostBlur's Gaussian weights and offsets for texel steps (dx, dy), with the
        /// spread blurAmount.
        /// </summary>
        public static void SetBlurEffectParameters(float dx, float dy)
        {
            BloomComponent.SetGaussianBlurParameters(effectPostBlur, dx, dy, blurAmount);
        }

        protected override void Initialize()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            IxvaZa.Graphics.Manager.Instance.Game = this;
            IxvaZa.Graphics.Manager.ScreenWidth = pp.BackBufferWidth;
            IxvaZa.Graphics.Manager.ScreenHeight = pp.BackBufferHeight;
            IxvaZa.Graphics.Manager.BackbufferWidth = pp.BackBufferWidth;
            IxvaZa.Graphics.Manager.BackbufferHeight = pp.BackBufferHeight;
            IxvaZa.Graphics.Manager.Instance.Shader3Support = GameOptions.Shader3;
            IxvaZa.Graphics.Manager.Instance.Shader2 = !GameOptions.Shader3;

            // Until a level places it, the camera stands at the origin looking along +Z, where the
            // menus' 3-D logo stands.
            Camera camera = Camera.Instance;
            camera.View = Matrix.CreateLookAt(Vector3.Zero, Vector3.UnitZ, Vector3.UnitY);
            camera.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60), (float)pp.BackBufferWidth / pp.BackBufferHeight, 1, 10000);
            camera.BoundingFrustum = new BoundingFrustum(camera.View * camera.Projection);

            spriteBatch = new SpriteBatch(GraphicsDevice);
            IxvaZa.Assets.Manager.Instance.Initialise(Content, GraphicsDevice, spriteBatch);

            new AudioManager("Content/Audio/Privates.xgs", "Content/Audio/Privates.xsb", "Content/Audio/Privates.xwb");
            AudioManager.Instance.GetCategory("Music").SetVolume(GameOptions.MusicVolume / 10f);
            AIDirector.Instance.MusicVolume = GameOptions.MusicVolume / 10f;
            SayNode.DoSubtitles = GameOptions.Subtitles;

            IxvaZa.Graphics.Manager.Instance.Init(this);
            // The 3-D primitive batch: the captain hands it his lights from his first update on.
            IxvaZa.Graphics.Manager.Instance.InitBackground(GraphicsDevice);

            // The bloom goes first, so the splats and the pause menu are drawn over it.
            Bloom = new BloomComponent(this);
            Components.Add(Bloom);
            Components.Add(new SplatRenderer(this));
            Components.Add(new FrameRateCounter(this));

            base.Initialize();

            if (QuickStart == QuickStart.StartInGame)
            {
                // The level's end saves the progress over the file, so it is read first.
                SetUpLevels.LoadLevelData();
                States.AddState(new IngameState(this, Map));
            }
            else if (QuickStart == QuickStart.StartMainMenu || QuickStart == QuickStart.StartLevelSelect)
            {
                // The menus draw over the title screen's last, looping stage.
                TitleBackground.Instance.Init(true);
                if (QuickStart == QuickStart.StartMainMenu)
                    States.AddState(new MainMenuState());
                else
                    States.AddState(new LevelSelectState());
            }
            else
            {
                States.AddState(new IntroState());
            }
        }

        protected override void LoadContent()
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            OffscreenWidth = pp.BackBufferWidth;
            OffscreenHeight = pp.BackBufferHeight;

            renderTarget = new RenderTarget2D(GraphicsDevice, OffscreenWidth, OffscreenHeight, 1, SurfaceFormat.Color, pp.MultiSampleType, pp.MultiSampleQuality);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, OffscreenWidth, OffscreenHeight, 1, SurfaceFormat.Color, pp.MultiSampleType, pp.MultiSampleQuality);
            renderTarget3 = new RenderTarget2D(GraphicsDevice, OffscreenWidth, OffscreenHeight, 1, SurfaceFormat.Color, pp.MultiSampleType, pp.MultiSampleQuality);
            buffer1 = new DepthStencilBuffer(GraphicsDevice, OffscreenWidth, OffscreenHeight, DepthFormat.Depth16, pp.MultiSampleType, pp.MultiSampleQuality);
            buffer2 = GraphicsDevice.DepthStencilBuffer;

            renderTargetStatic = new RenderTarget2D(GraphicsDevice, OffscreenWidth, OffscreenHeight, 1, SurfaceFormat.Color, pp.MultiSampleType, pp.MultiSampleQuality);
            bufferStatic = new DepthStencilBuffer(GraphicsDevice, OffscreenWidth, OffscreenHeight, DepthFormat.Depth16, pp.MultiSampleType, pp.MultiSampleQuality);

            effectPostBlur = Content.Load<Effect>("Effects/PostBlur");
            effectPostOutline = Content.Load<Effect>("Effects/PostOutline");
            effectDistort = Content.Load<Effect>("Effects/Distort");
        }

        protected override void Update(GameTime gameTime)
        {
            IxvaZa.Control.Manager.Get().Update();
            TimerManager.Instance.Update(gameTime);
            AudioManager.Instance.Update(gameTime);

            // The level's credits script sets StartCredits and waits for DoneCredits, which the
            // credits set as they end; the level stays where it is meanwhile.
            if (SetUpLevels.StartCredits)
            {
                SetUpLevels.StartCredits = false;
                CreditsOverlay = new StateMachine();
                CreditsOverlay.AddState(new CreditsState(true));
            }

            if (CreditsOverlay != null && CreditsOverlay.Running())
                CreditsOverlay.Update(gameTime);
            else
            {
                CreditsOverlay = null;
                States.Update(gameTime);
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            IxvaZa.Graphics.Manager.Instance.StartFrame(gameTime);

            States.Draw(spriteBatch, gameTime);
            if (CreditsOverlay != null)
                CreditsOverlay.Draw(spriteBatch, gameTime);

            base.Draw(gameTime);
        }
    }
}
