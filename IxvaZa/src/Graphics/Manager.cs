/*
 * Holds the game's shared rendering state as one instance: shader capability flags, camera values
 * sent to the skinned-model shader, a per-frame list of instances drawn last, letterbox timing and
 * the table of particle systems. Init builds that table once, adding each system at the position
 * its ParticleTypes value names. It then gives every system its id and the backbuffer height
 * before initializing it. Each frame, StartFrame uploads eye and view data to one shader, but only
 * when the camera values changed or on the first call, and Draw renders and then empties
 * DrawLastList. Translate800600 maps coordinates from an 800 by 600 layout to the current screen
 * size.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Utility;
using IxvaZa.Particles.ParticleSystems;
using IxvaZa.Particles;

namespace IxvaZa.Graphics
{
    public class Manager
    {
        public bool Shader3Support = false;
        
        public bool Shader2 = false;

        public bool DrawDepth = false;

        /// <summary>
        /// Refilled each frame: Draw renders these instances with depth testing and culling off and
        /// then clears the list, so an instance appears only in frames where it was added before
        /// Draw.
        /// </summary>
        public List<StaticInstance> DrawLastList = new List<StaticInstance>();

        public bool bOutlines = true;

        bool letterbox = false;
        /// <summary>
        /// Every set, even to the current value, restarts TimeSinceLetterbox with LetterboxMaxTime
        /// as its expiry, so the timer always measures from the latest assignment.
        /// </summary>
        public bool Letterbox
        {
            get { return letterbox; }
            set
            {
                TimeSinceLetterbox.MillisecondsUntilExpire = LetterboxMaxTime;
                TimeSinceLetterbox.Start();
                letterbox = value;
            }
        }

        public Timer TimeSinceLetterbox = new Timer();
        /// <summary>
        /// Filled by Init. A system's position in this list is the value of its ParticleTypes name,
        /// so the list must be built in enum order.
        /// </summary>
        public List<ParticleSystem> ParticleSystems = new List<ParticleSystem>();

        /// <summary>
        /// Index of each system in ParticleSystems, in the order Init adds them. Where callers
        /// name one system two ways, both names have the same value: the antiviral rounds are
        /// also the Fire that burns cancerous cells, the HPV's barrel fire is the Flames, and the
        /// floating cells are the Lifeforce a burnt cell gives off.
        /// </summary>
        public enum ParticleTypes
        {
            ProjectileTrail = 0,
            Explosion = 1,
            BlasterHit = 2,
            BlasterMuzzle = 3,
            Fire = 4,
            AntiFungal = 5,
            AntiBacterial = 6,
            AntiViral_Hit = 7,
            BacterialHit = 8,
            FungalHit = 9,
            ClammyBlood = 10,
            Lifeforce = 11,
            ImpactStar = 12,
            HPVEyes = 13,
            _2DSpark = 14,
            CellCloud = 15,
            Cough = 16,
            HerpesPop = 17,
            BacterialFalloff = 18,
            Flames = 19,
            /// <summary>
            /// Shares the value 19 with Flames, so both names select the FireParticleSystem that
            /// Init adds at that position; Fire (4) is a separate slot holding the
            /// AntiViralParticleSystem.
            /// </summary>
            AntiViral_Fire = Flames,
            VirusCloud = 20,
            Flames2 = 21,
            BacterialEnd = 22,
            Gas = 23,
            GonnoPuke = 24,
            Smoke = 25,
            SmokeTeleport = 26,
            CoughSmoke = 27,
            Teleporter = 28,
            EndExplosionFire = 29,
            EndExplosionSmoke = 30,
            PukeSplat = 31,
            AntiFungalSpray = 32,
            HerpesSplat = 33,
            GonnoPuke2 = 34,
            GasSmoke = 35,
        }
        /// <summary>
        /// True until the first StartFrame ends, which forces that call to upload the eye and view
        /// values even if they equal the cached ones.
        /// </summary>
        public bool first = true;
        /// <summary>
        /// Last eye position and view matrix sent to the shader; StartFrame compares against these
        /// to skip uploads on frames where the camera values are unchanged.
        /// </summary>
        Vector3 lastEye = Vector3.One;
        Matrix lastView = Matrix.Identity;

        public PrimitiveBatch3D Batch3d;
        /// <summary>
        /// Target size for Translate800600; while either is 0, that axis maps every point to 0.
        /// </summary>
        public static int ScreenWidth;
        public static int ScreenHeight;
        public bool UseLighting = true;

        public float MentalScalar;

        /// <summary>
        /// Expiry in milliseconds that the Letterbox setter gives TimeSinceLetterbox.
        /// </summary>
        public float LetterboxMaxTime = 800;

        public Game Game;

        /// <summary>
        /// Only one shader receives the values: SkinnedModelEffect when Shader2 is set,
        /// SkinnedModelEffect3 otherwise. The eye position and the view matrices are checked as two
        /// separate groups, and each group is uploaded only when it differs from its cached copy or
        /// on the first call.
        /// </summary>
        public void StartFrame(GameTime time)
        {
            Effect shader = null;
            if (Shader2)
                shader = Assets.Manager.Instance.GetShader("SkinnedModelEffect", false);
            else
                shader = Assets.Manager.Instance.GetShader("SkinnedModelEffect3", false);
            if (lastEye != Camera.Instance.RealPosition || first)
            {
                lastEye = Camera.Instance.RealPosition;
                shader.Parameters["EyePosition"].SetValue(Camera.Instance.RealPosition);
            }
            if (lastView != Camera.Instance.View || first)
            {
                lastView = Camera.Instance.View;
                shader.Parameters["matV"].SetValue(Camera.Instance.View);
                // matVI is the inverse of the view matrix, and matVP multiplies view by projection
                // in XNA's row-vector order, so a position times matVP passes through view space
                // first and then projection.
                shader.Parameters["matVI"].SetValue(Matrix.Invert(Camera.Instance.View));
                shader.Parameters["matVP"].SetValue(Camera.Instance.View * Camera.Instance.Projection);
            }
            // Cleared only after both checks, so the first call uploads both groups.
            first = false;
        }
    
        /// <summary>
        /// Draws the deferred instances in list order with no depth test and no face culling, so
        /// later entries paint over earlier ones and over everything already drawn. It then
        /// restores depth testing and counterclockwise culling for whatever is drawn next.
        /// </summary>
        public void Draw(GameTime time)
        {
            Assets.Manager.Instance.GraphicsDevice.RenderState.CullMode = CullMode.None;
            Assets.Manager.Instance.GraphicsDevice.RenderState.DepthBufferEnable = false;

            foreach (StaticInstance instance in DrawLastList)
            {
                instance.Draw(time);
            }
            Assets.Manager.Instance.GraphicsDevice.RenderState.DepthBufferEnable = true;
            Assets.Manager.Instance.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            // Because the list is emptied here, callers must add their instances again every
            // frame; an instance added after Draw waits for the next call.
            DrawLastList.Clear();
        }

        #region Singleton
        /// <summary>
        /// Created when the type is first used; the private constructor makes Instance the only way
        /// to reach a Manager, so all callers share one set of lists and flags.
        /// </summary>
        private static readonly Manager _instance = new Manager();
        private Manager() { }
        public static Manager Instance
        { get { return _instance; } }
        #endregion

        /// <summary>
        /// Reference backbuffer size; Init copies BackbufferHeight into each particle system's
        /// Height.
        /// </summary>
        public static float BackbufferHeight = 600.0f;
        public static float BackbufferWidth = 800.0f;

        /// <summary>
        /// Must run once. Each Add appends, and the indexing right after it assumes the list held
        /// exactly as many systems as that enum value before the call. A second call would append
        /// 36 more systems, and ParticleTypes indices would still point at the first set.
        /// </summary>
        public void Init(Game game)
        {
            new KiloWatt.Base.Graphics.DebugLines(game.GraphicsDevice);
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.ProjectileTrailParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.ProjectileTrail].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.ExplosionParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.Explosion].Visible = false;
            // BlasterHitParticleSystem is reused at indices 2, 7, 8 and 14 with different
            // billboard textures, and ExplosionParticleSystem at 1, 10 and 12, so each texture is
            // a separate system with its own settings.
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.BlasterHitParticleSystem(game, game.Content, "Billboards/BlasterSplat"));
            ParticleSystems[(int)ParticleTypes.BlasterHit].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.BlasterMuzzleParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.BlasterMuzzle].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.AntiViralParticleSystem(game, game.Content));
            // Index 4 is the Fire value; the AntiViralParticleSystem is added here.
            ParticleSystems[4].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.AntiFungalParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.AntiFungal].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.AntiBacterialParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.AntiBacterial].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.BlasterHitParticleSystem(game, game.Content, "Billboards/ViralSplat"));
            ParticleSystems[(int)ParticleTypes.AntiViral_Hit].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.BlasterHitParticleSystem(game, game.Content, "Billboards/BacterialSplat"));
            ParticleSystems[(int)ParticleTypes.BacterialHit].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.FungalHitParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.FungalHit].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.ExplosionParticleSystem(game, game.Content, "Billboards/ClammySplat"));
            ParticleSystems[(int)ParticleTypes.ClammyBlood].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.FloatingParticleSystem(game, game.Content, "Billboards/Cell"));
            // Index 11 is Lifeforce; this floating-cell system is flagged to draw behind the wall
            // background.
            ParticleSystems[11].bBehindWallBackground = true;
            ParticleSystems[11].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.ExplosionParticleSystem(game, game.Content, "Billboards/ImpactStar2"));
            // These assignments give ImpactStar a spread of -17 to 17 on both velocity axes, a
            // start size of at most 5, and white color with alpha between 0 and 105.
            ParticleSystems[(int)ParticleTypes.ImpactStar].settings.MinHorizontalVelocity = -17f;
            ParticleSystems[(int)ParticleTypes.ImpactStar].settings.MaxHorizontalVelocity = 17;
            ParticleSystems[(int)ParticleTypes.ImpactStar].settings.MinHorizontalVelocity = -17f;
            ParticleSystems[(int)ParticleTypes.ImpactStar].settings.MaxHorizontalVelocity = 17;
            ParticleSystems[(int)ParticleTypes.ImpactStar].settings.MinVerticalVelocity = -17f;
            ParticleSystems[(int)ParticleTypes.ImpactStar].settings.MaxVerticalVelocity = 17;
            ParticleSystems[(int)ParticleTypes.ImpactStar].settings.MaxStartSize = 5f;
            ParticleSystems[(int)ParticleTypes.ImpactStar].settings.MinColor = new Color(255, 255, 255, 0);
            ParticleSystems[(int)ParticleTypes.ImpactStar].settings.MaxColor = new Color(255, 255, 255, 105);
            ParticleSystems[(int)ParticleTypes.ImpactStar].settings.DurationRandomness = 1.5f;
            ParticleSystems[(int)ParticleTypes.ImpactStar].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.HPVEyesParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.HPVEyes].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.BlasterHitParticleSystem(game, game.Content, "Billboards/Impact"));
            // Index 14 is _2DSpark: a spread of -27 to 27 on both axes, start size 11 to 14, a
            // pinkish color with alpha between 255 and 0, and DurationRandomness 9.5.
            ParticleSystems[14].Visible = false;
            ParticleSystems[14].settings.MinHorizontalVelocity = -27f;
            ParticleSystems[14].settings.MaxHorizontalVelocity = 27;
            ParticleSystems[14].settings.MinVerticalVelocity = -27f;
            ParticleSystems[14].settings.MaxVerticalVelocity = 27;
            ParticleSystems[14].settings.MaxStartSize = 14f;
            ParticleSystems[14].settings.MinStartSize = 11f;
            ParticleSystems[14].settings.MinColor = new Color(255, 128, 128, 255);
            ParticleSystems[14].settings.MaxColor = new Color(255, 128, 128, 0);
            ParticleSystems[14].settings.DurationRandomness = 9.5f;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.CloudParticleSystem(game, game.Content, "Billboards/Cell"));
            ParticleSystems[(int)ParticleTypes.CellCloud].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.CoughParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.Cough].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.HerpesPopParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.HerpesPop].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.BacterialFalloffParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.BacterialFalloff].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.FireParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.Flames].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.HPVEyeGlowParticleSystem(game, game.Content));
            // Index 20 is the VirusCloud value; it holds the HPVEyeGlowParticleSystem.
            ParticleSystems[20].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.Fire2ParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.Flames2].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.BacterialEndParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.BacterialEnd].Visible = false;
            // Gas reuses the floating system with a gas texture: fixed size 100 from start to end,
            // a 64 second lifetime, grey with alpha from 0 to 32, and rotate speed bounds of .1
            // and -.1.
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.FloatingParticleSystem(game, game.Content, "Billboards/Gas"));
            ParticleSystems[(int)ParticleTypes.Gas].settings.MinColor = new Color(128, 128, 128, 0);
            ParticleSystems[(int)ParticleTypes.Gas].settings.MaxColor = new Color(128, 128, 128, 32);
            ParticleSystems[(int)ParticleTypes.Gas].settings.Duration = TimeSpan.FromSeconds(64);
            ParticleSystems[(int)ParticleTypes.Gas].settings.MaxStartSize = 100;
            ParticleSystems[(int)ParticleTypes.Gas].settings.MaxEndSize = 100;
            ParticleSystems[(int)ParticleTypes.Gas].settings.MinStartSize = 100;
            ParticleSystems[(int)ParticleTypes.Gas].settings.MinEndSize = 100;
            ParticleSystems[(int)ParticleTypes.Gas].settings.MinRotateSpeed = .1f;
            ParticleSystems[(int)ParticleTypes.Gas].settings.MaxRotateSpeed = -.1f;
            ParticleSystems[(int)ParticleTypes.Gas].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.GonnoPukeParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.GonnoPuke].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.SyphSmokeParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.Smoke].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.SyphSmokeTeleportParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.SmokeTeleport].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.CoughParticleSmokeSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.CoughSmoke].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.TeleporterParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.Teleporter].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.EndExplosionFireEffectSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.EndExplosionFire].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.EndExplosionSmokeEffectSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.EndExplosionSmoke].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.PukeSplatParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.PukeSplat].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.AntiFungalParticleSpraySystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.AntiFungalSpray].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.HerpesSplatParticleSystem(game, game.Content));
            ParticleSystems[(int)ParticleTypes.HerpesSplat].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.GonnoPukeParticle2System(game, game.Content));
            ParticleSystems[(int)ParticleTypes.GonnoPuke2].Visible = false;
            ParticleSystems.Add(new IxvaZa.Particles.ParticleSystems.HPVExplosionParticleSystem(game, game.Content));
            // Index 35 is the GasSmoke value; it holds the HPVExplosionParticleSystem.
            ParticleSystems[35].Visible = false;
            // Runs after every Add, so each Initialize sees the finished list. The byte id fits
            // because there are 36 systems, far under 256.
            for (int i = 0; i < ParticleSystems.Count; ++i)
            {
                ParticleSystems[i].id = (byte)i;
                ParticleSystems[i].Height = Manager.BackbufferHeight;
                ParticleSystems[i].Initialize();
            }
        }

        public void InitBackground(GraphicsDevice GraphicsDevice)
        {
            // Batch3d stays null until this runs.
            Batch3d = new PrimitiveBatch3D(GraphicsDevice);
        }

        /// <summary>
        /// Scales each axis on its own from an 800 by 600 layout. With ScreenWidth 1280 and
        /// ScreenHeight 720, (400, 300) becomes (640, 360). The division is done in float, so
        /// fractions are kept.
        /// </summary>
        public static Vector2 Translate800600(Vector2 pos)
        {
            Vector2 result = pos;
            result.X = pos.X / 800 * ScreenWidth;
            result.Y = pos.Y / 600 * ScreenHeight;
            return result;
        }
    }
}
