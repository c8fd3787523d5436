/*
 * Runs per-level setup, update and drawing. SetupInit maps a map file name to the static Level
 * index, and Setup then builds that level's water, enemies, egg and floor. SetupInit must run
 * first, because SetupWater1 branches on Level. Each frame, Update averages the frame rate, drives
 * level-specific background, texture and water effects, blocks navigation nodes under rising water
 * and updates each Herpes, while Draw, DrawOutlined, DoParallax and FinalSceneDraw render the
 * matching visuals. Nearly all state is static; the one instance held in levels acts as trigger
 * listener, save-stream serializer and owner of the explosion stage timer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using IxvaZa.Map;
using IxvaZa.Graphics;
using IxvaZa.Particles;
using IxvaZa.Audio;
using System.IO;
using Privates;
using AGX;
using IxvaZa.Navigation;
using IxvaZa.Entities;

namespace Privates
{
    /// <summary>
    /// Holds shared level state as statics plus a per-instance explosion timer and flags; static
    /// methods reach instance state through the levels field.
    /// </summary>
    public class SetUpLevels : ISerializable, ITriggerListener
    {
        public static Keys[] KeyBindings = new Keys[8];

        public static WaterI water;
        /// <summary>
        /// The single shared instance: Setup registers it as a trigger listener, and Update and
        /// FinalSceneDraw read its frame-rate buffer and ExplosionTimer.
        /// </summary>
        public static SetUpLevels levels = new SetUpLevels();
        public static bool bComplete = false;
        /// <summary>
        /// Stays -1 until SetupInit matches a map name; 0 to 4 select the per-level branches
        /// throughout this class.
        /// </summary>
        public static int Level = -1;
        public static CellFloor floor = new CellFloor();
        /// <summary>
        /// Every Herpes in this list is updated, drawn, tested against bullets and written to the
        /// save stream.
        /// </summary>
        public static List<Herpes> HerpesList = new List<Herpes>();

        public bool DoHerpesHitDetection = true;
        public ExplosionTimerArray ExplosionTimer = new ExplosionTimerArray();

        public static bool ForcePause = false;
        public static bool ForceUnpause = false;

        public static HPV HPV = null;
        public static HIV HIV = null;
        public static Gonno Gonno = null;
        public static BigEgg Egg;

        public bool DoSpermHitDetection = true;

        /// <summary>
        /// Background blend runs between these two Y values (-612 to -666), so Update's blend
        /// fraction rises as the captain's Y falls.
        /// </summary>
        public static float StartBkgBlendY = -612;
        public static float EndBkgBlendY = -666;
        public static float StartBkgBlendAlpha = 0;
        public static float EndBkgBlendAlpha = -1;
        public static float StartBkgBlendLight = 0;
        public static float EndBkgBlendLight = 0.7f;

        /// <summary>
        /// Five entries each, one per level, matching the five bool/int pairs in the level data
        /// file.
        /// </summary>
        public static bool[] LevelUnlocked = new bool[5];
        public static int[] HighScore = new int[5];

        static Random rand = new Random();

        /// <summary>
        /// Index 0 is the captain and index i+1 is private i; ReadStream fills it from the save
        /// stream.
        /// </summary>
        private bool[] HasHat = new bool[4];

        /// <summary>
        /// Fills all 50 frame-rate samples with 60 so the 50-sample average in Update starts at 60
        /// instead of being pulled toward zero.
        /// </summary>
        public SetUpLevels()
        {
            for (int i = 0; i < FrameRates.GetUpperBound(0) + 1; i++)
            {
                FrameRates[i] = 60;
            }
        }
        /// <summary>
        /// StartRise records whether the level-3 water has been placed by a first rise call; Setup
        /// clears it for each map.
        /// </summary>
        private static bool StartRise = false;
        private static float lastSpeed = 0;
        /// <summary>
        /// Creating the HPV also creates the floor, which Update and Draw use only when Level is 0.
        /// </summary>
        public static void SetupHPV()
        {
            HPV = HPV.Create();
            SetUpLevels.floor.Create();
            IxvaZa.Map.Manager.Instance.AddObject(HPV);
        }
        public static void SetupHIV()
        {
            HIV = HIV.Create(new Vector2(-562,109));
            IxvaZa.Map.Manager.Instance.AddObject(HIV);
        }
        public static void SetupGon()
        {
            Gonno = Gonno.Create();
            IxvaZa.Map.Manager.Instance.AddObject(Gonno);
        }
        /// <summary>
        /// With no data file, only level 0 is unlocked and all high scores keep their default of 0.
        /// </summary>
        public static void LoadLevelData()
        {
            if (!File.Exists("Content/leveldata.dat"))
            {

                LevelUnlocked[0] = true;

                return;
            }

            // The file holds five records, each a BinaryWriter bool (one byte) followed by an
            // Int32, in level order; the loop must read exactly that layout.
            FileStream stream = new FileStream("Content/leveldata.dat", FileMode.Open);

            using (BinaryReader reader = new BinaryReader(stream))
            {
                for (int i = 0; i < 5; i++)
                {
                    LevelUnlocked[i] = reader.ReadBoolean();
                    HighScore[i] = reader.ReadInt32();
                }
            }
        }
        /// <summary>
        /// FileMode.Create replaces any earlier file, so every save rewrites all five records in
        /// the order LoadLevelData reads them.
        /// </summary>
        public static void SaveLevelData()
        {
            FileStream stream = new FileStream("Content/leveldata.dat", FileMode.Create);

            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                for (int i = 0; i < 5; i++)
                {
                    writer.Write(LevelUnlocked[i]);
                    writer.Write(HighScore[i]);
                }
            }
        }

        /// <summary>
        /// Places the egg at the first point of "Egg_spline"; OnTrigger later uses the same spline
        /// as its attack path.
        /// </summary>
        public static void SetupEgg()
        {
            Egg = BigEgg.Create();
            IxvaZa.Maths.PositionalSpline spline = IxvaZa.Map.Manager.Instance.Splines["Egg_spline"];
            Egg.Position = new IxvaZa.Maths.ZcVector2(spline.GetPoint(0).X, spline.GetPoint(0).Y);
            IxvaZa.Map.Manager.Instance.AddObject(Egg);
        }

        /// <summary>
        /// The first call after Setup places the level-3 water relative to the captain and plays
        /// the rumble sounds; later calls play them again only when the rise changes direction or
        /// starts from rest.
        /// </summary>
        public static void StartWaterRise(float speed)
        {
            if (!StartRise)
            {
                Vector3 p;
                switch (Level)                    
                {
                    case 3:
                        p = Captain.Get().Instance.Position;
                        p.Y -= 20;
                        p.Z = -100;
                        // Moves the water 256 units to the left of the captain; SetupWater1 first
                        // put it 512 to the right while it was inactive.
                        p.X -= 256;
                        water.myPosition = new Vector3(p.X, p.Y, p.Z);
                        AudioManager.Instance.PlaySound("deeprumble");
                        AudioManager.Instance.PlaySound("bubbley");
                        break;
                }

                StartRise = true;

            }
            else if((lastSpeed >= 0 && speed < 0) ||
                    (lastSpeed <= 0 && speed > 0) ||
                    (lastSpeed == 0 && speed != 0))
            {
                switch (Level)
                {
                    case 3:
                        AudioManager.Instance.PlaySound("deeprumble");
                        AudioManager.Instance.PlaySound("bubbley");
                        break;
                }
            }

            water.RiseSpeed = speed;

            // Kept so the next call can detect a change of direction.
            lastSpeed = water.RiseSpeed;
        }

        /// <summary>
        /// Builds a different WaterI for each level from Level, so SetupInit must have set Level
        /// first; level 3 also needs the captain to exist.
        /// </summary>
        static void SetupWater1()
        {
            if (Level == 0)
            {
                water = new WaterI(IxvaZa.Graphics.Manager.Instance.Game, "cubeMap3", 256, 256);
                water.ShallowWaterColor = new Color(255, 255, 220);
                water.DeepWaterColor = new Color(255, 255, 220);
                water.WaterAmount = 1.3f;
            }
            if (Level == 2)
            {
                water = new WaterI(IxvaZa.Graphics.Manager.Instance.Game, "cubeMap3", 256,256);
                water.myPosition = new Vector3(98, -702,-128);
                water.ShallowWaterColor = new Color(32, 61, 30);
                water.DeepWaterColor = Color.Black;
                
                // After Normalize this light direction is about (0.707, -0.707, 0).
                Vector3 d = new Vector3(1, -1, 0);
                d.Normalize();
                water.ExtraLights = new List<FrameLight>();
                water.ExtraLights.Add(new FrameLight(Vector3.Zero, d,
                    new Vector3(0.4f, 1f, 0.2f), 2, 1000f));                
            }
            if (Level == 3)
            {
                Vector3 p = Captain.Get().Instance.Position;
                p.Y -= 20;
                p.Z = -20;
                p.X += 512;
                
                float width = 128;
                float height = 512;
                // This constructor takes a position and a 128 by 512 size, unlike the other
                // levels, which give only texture sizes.
                water = new WaterI(p,width,height,IxvaZa.Graphics.Manager.Instance.Game, "cubeMap3", "Billboards/WaterPoo");
                water.TextureScale = new Vector2(0.25f, 0.25f);
                water.FresnelBias = 1f;
                water.FresnelPower = 1f;
                water.ShallowWaterColor = new Color(61, 46, 30);
                water.DeepWaterColor = Color.Black;
                water.ReflectionAmount = 0.1f;
                water.BumpSpeed = new Vector2(0.002f, -0.002f);
                water.BumpHeight = 2;
                water.ReflectionColor = new Color(0, 00,0);
                water.WaveFrequency = 0.4f;
                water.WaveAmplitude = 0.3f;
                water.WaterAmount = 1;
                water.AmbientBonus = 0f;                
                if (IxvaZa.Graphics.Manager.Instance.Shader2)
                {
                    water.ShallowWaterColor = new Color(80, 25, 20);
                    water.TextureScale = new Vector2(0.35f, 0.35f);
                }
                
                // Level-3 water starts inactive; Update makes it active once a nonzero RiseSpeed
                // is set through StartWaterRise.
                water.Active = false;                
            }
            if (Level == 4)
            {
                water.Active = true;
            }

            if (Level == 0)
                water.Active = false;

            // Visible is cleared right after adding the component; the static Draw calls
            // water.Draw itself each frame.
            IxvaZa.Graphics.Manager.Instance.Game.Components.Add(water);
            water.Visible = false;
        }

        /// <summary>
        /// Tests one particle's position against each Herpes bounding volume; anything not
        /// Disjoint, whether inside or touching, counts as a hit, and the hit offset passed on is
        /// relative to that Herpes' bounds center.
        /// </summary>
        public static void DoBulletCollision(ParticleSystem sys, int index, IHasPosition position, AmmoType type)
        {
            // test against all herpes
            foreach (Herpes h in HerpesList)
            {
                if (h.Bounds.Contains(position.Pos) != ContainmentType.Disjoint)
                {
                    h.Collide(sys, index, position.Pos - h.Bounds.Center, type);
                }

            }

        }

        /// <summary>
        /// On level 0 the water is pinned to a fixed spot each frame before the floor is drawn;
        /// water is drawn on any level where it exists.
        /// </summary>
        public static void Draw(GameTime gameTime)
        {
            switch (Level)
            {
                case 0:
                    water.myPosition = new Vector3(960.4f, -324.9f, -20);
                    SetUpLevels.floor.Draw();
                    break;
            }
            if (water != null)
                water.Draw(gameTime);


        }

        /// <summary>
        /// Draws only the Herpes in HerpesList; the caller chooses the outlined render pass.
        /// </summary>
        public static void DrawOutlined(GameTime gameTime)
        {
            foreach (Herpes h in HerpesList)
            {
                h.Draw(gameTime);
            }
        }

        #region ISerializable Members

        /// <summary>
        /// Must read fields in exactly the order Serialize writes them: private count, captain
        /// flag, each private's flag, water Y and speed, Herpes count and records, then floor.
        /// </summary>
        public void ReadStream(BinaryReader stream)
        {
            // Loading starts the score from zero rather than restoring it.
            InGameScore.Instance.Score = 0;
            InGameScore.Instance.CurrentScore = 0;
            Captain.Get().NumPrivatesAfterLoad = stream.ReadInt32();
            // The stored flag is Unprotected; HasHat keeps its inverse, and the next line inverts
            // it back, so Unprotected ends up equal to the stored value.
            HasHat[0] = !stream.ReadBoolean();

            Captain.Get().Unprotected = !HasHat[0];
            if (Captain.Get().Unprotected)
            {
                Captain.Get().LoseHatQuick();
            }
            // Loops over the stored private count, not the live list size, and indexes Privates
            // with it.
            for (int i = 0; i < Captain.Get().NumPrivatesAfterLoad; i++)
            {
                HasHat[i+1] = !stream.ReadBoolean();
                Captain.Get().Privates[i].Unprotected = !HasHat[i+1];
                if (Captain.Get().Privates[i].Unprotected)
                {
                    Captain.Get().Privates[i].LoseHatQuick();
                }
            }

            // Water data is read only if water exists now, so the level must have created water in
            // the same way as when it was saved, or every later read is shifted.
            if (water != null)
            {
                water.myPosition.Y = stream.ReadSingle();
                water.RiseSpeed = stream.ReadSingle();
            }

            int numherpes = stream.ReadInt32();

            // Clears the current Herpes first so loading replaces them rather than adding to them.
            HerpesList.Clear();

            for(int i=0;i<numherpes;i++)
            {
                Herpes h = new Herpes();
                h.ReadStream(stream);
                HerpesList.Add(h);
            }

            if(floor != null)
            {
                floor.ReadStream(stream);
            }
            
        }

        /// <summary>
        /// Writes the layout ReadStream reads; a change to either method must be made in both.
        /// </summary>
        public void Serialize(BinaryWriter stream)
        {
            stream.Write(Captain.Get().Privates.Count);
            stream.Write(Captain.Get().Unprotected);
            for (int i = 0; i < Captain.Get().Privates.Count; i++)
            {
                stream.Write(Captain.Get().Privates[i].Unprotected);
            }

            if (water != null)
            {
                stream.Write(water.myPosition.Y);
                stream.Write(water.RiseSpeed);
            }

            stream.Write(HerpesList.Count);

            foreach (Herpes h in HerpesList)
            {
                h.Serialize(stream);
            }

            if (floor != null)
            {
                floor.Serialize(stream);
            }
        }

        #endregion

        public static bool EnableBlankBackground = true;
        
        /// <summary>
        /// On level 2, once the captain is below Y -592 (StartBkgBlendY + 20), it covers the whole
        /// screen with black.
        /// </summary>
        public static void DoParallax(SpriteBatch batch)
        {
            if (Level == 2 && Captain.Get().Position.Y < StartBkgBlendY+20)
            {
                batch.Draw(IxvaZa.Assets.Manager.Instance.GetBlank(), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), Color.Black);
            }
        }


        public static bool DoneCredits = false;
        public static bool StartCredits = false;
        /// <summary>
        /// Starts true, but SetupInit resets it to false for the first map, and the MeetCelestia
        /// and LoseCelestia actions set it.
        /// </summary>
        public static bool MetCelestia = true;
        static IxvaZa.Utility.Timer FadeOutTimer = new IxvaZa.Utility.Timer();
        static bool bFadeOut = false;

        public int FrameRateCounter = 0;
        public static bool bAllowChatter = true;
        public static int AverageFrameRate = 0;
        public static int FrameRate = 0;
        /// <summary>
        /// A ring buffer of 50 samples that Update writes at FrameRateCounter.
        /// </summary>
        public int[] FrameRates = new int[50];

        public static bool ZeroAmbient = false;
        /// <summary>
        /// Runs every frame: averages the frame rate, drives the level-2 texture and background
        /// blends, manages water and navigation, then updates level-specific items and each Herpes.
        /// </summary>
        public static void Update(GameTime time)
        {
            // A nonpositive FrameRate is not stored, but the average below still counts all 50
            // slots.
            if (FrameRate > 0)
            {
                levels.FrameRates[levels.FrameRateCounter++] = FrameRate;
            }

            if (levels.FrameRateCounter >= 50)
            {
                levels.FrameRateCounter = 0;
            }

            float AverageFrame = 0;
            for (int i = 0; i < 50; i++)
            {
                AverageFrame += levels.FrameRates[i];
            }

            // Example: 49 samples of 60 and one of 30 give (2940 + 30) / 50 = 59.4, stored as 59.
            AverageFrame /= 50;

            AverageFrameRate = (int)AverageFrame;

            if (Level == 2)
            {
                StaticInstance.TexAltOverride = true;

                float delta;

                delta = 0;
                {
                    // Example: a captain Y of -95 gives (95 - 45) / 100 = 0.5; the result is
                    // clamped to 0 to 1 and forced to 0 for any positive Y.
                    delta = Math.Abs(Captain.Get().Position.Y) - 45;
                    delta /= 100;
                    if (delta > 1)
                    {
                        delta = 1;
                    }
                    if (delta < 0)
                    {
                        delta = 0;
                    }


                    if (Captain.Get().Position.Y > 0)
                    {
                        delta = 0;
                    }
                }

                StaticInstance.TexAltOverrideVal = MathHelper.Lerp(0f, 1f, delta);
            }

            if (water != null && water.Active)
            {
                // This keeps the camera at least 3 units above the water surface.
                Camera.Instance.MinY = water.myPosition.Y + 3;

                // On level 3, a rising flood that passes Y 76.5 is stopped by setting its speed to
                // 0; no sounds play because the speed is not going negative.
                if (Level == 3 && water.RiseSpeed > 0 && water.myPosition.Y > 76.5f)
                {
                    StartWaterRise(0);
                }
            }

            // Reset each frame, so the blank background is off only in frames where the level-2
            // blend has fully finished.
            SetUpLevels.EnableBlankBackground = true;
            // Fraction of the way from StartBkgBlendY to EndBkgBlendY: Y -612 gives 0, Y -639
            // gives 0.5 and Y -666 gives 1; it is negative above -612.
            float theDelta = (Captain.Get().Position.Y - StartBkgBlendY) / (EndBkgBlendY - StartBkgBlendY);
            if (Level == 2)
            {
                if (theDelta >= 0)
                {
                    theDelta = Math.Min(theDelta, 1);
                    // With the default ends, a fraction of 0.5 sets BackgroundAlphaAlter to -0.5,
                    // and it reaches -1 at the bottom of the range.
                    IxvaZa.Map.Manager.Instance.BackgroundAlphaAlter = MathHelper.Lerp(StartBkgBlendAlpha, EndBkgBlendAlpha, theDelta);


                    if (theDelta >= 1)
                    {
                        SetUpLevels.EnableBlankBackground = false;
                    }
                }
                else
                {
                    if (theDelta >= 1)
                    {
                        SetUpLevels.EnableBlankBackground = false;
                    }
                }
            }


            // Any nonzero RiseSpeed activates the water and recomputes passability each frame,
            // marking nodes with Y below the surface as impassable for navigation manager 0.
            if (water != null && water.RiseSpeed != 0)
            {
                water.Active = true;

                foreach (NavNode n in NavigationManager.Instance(0).NodeList)
                {
                    if (n.Position.Y < water.myPosition.Y)
                    {
                        n.AStarNode.Passable = false;
                    }
                    else
                    {
                        n.AStarNode.Passable = true;
                    }
                }
            }

            switch (Level)
            {
                case 0:
                    SetUpLevels.floor.Update();
                    break;
                case 3:
                    UpdatePooWaterLight();
                    break;
            }

            foreach (Herpes h in HerpesList)
            {
                h.Update(time);
            }
        }

        /// <summary>
        /// Rebuilds the water's extra lights each frame as one light that follows the captain's X,
        /// 50 above the surface, so earlier lights in the list are dropped.
        /// </summary>
        static void UpdatePooWaterLight()
        {
            if (water != null)
            {
                if (water.ExtraLights != null)
                {
                    water.ExtraLights.Clear();
                }
                else
                {
                    water.ExtraLights = new List<FrameLight>();
                }
                // The color (0.2, 0.15, 0.05) scaled by 1.1 becomes (0.22, 0.165, 0.055).
                water.ExtraLights.Add(new FrameLight(new Vector3(Captain.Get().Instance.Position.X, water.myPosition.Y + 50, 50), Vector3.Zero,
                    new Vector3(0.2f, 0.15f, 0.05f) * 1.1f, 0, 200f));
                if (Level == 3)
                {
                    water.specMulti = .5f;
                }
            }
        }

        /// <summary>
        /// Stage timer for the final explosion: its callbacks spawn fire and smoke particles,
        /// launch and land the captain and play the blast sound, and FinalSceneDraw reads its stage
        /// to draw the white flash.
        /// </summary>
        public class ExplosionTimerArray : IxvaZa.Utility.TimerArray
        {
            public IxvaZa.Utility.Timer CaptainFlyTimer = new IxvaZa.Utility.Timer();
            public IxvaZa.Utility.Timer CaptainLandTimer = new IxvaZa.Utility.Timer();
            /// <summary>
            /// Stages are registered in this order, and the callbacks and FinalSceneDraw match
            /// these exact names, so renaming one means changing every matching string.
            /// </summary>
            public ExplosionTimerArray() : base(IxvaZa.Utility.DeltaStyle.None)
            {
                AddStage("ParticlesStart", 2600);
                AddStage("WhiteFlash", 10);
                AddStage("CaptainFly", 0);
                AddStage("WhiteFlashFade", 1500);
                AddStage("WaitTillLand", 3500);
            }

            public override void OnStageStart(string stage)
            {
                switch (stage)
                {
                    case "ParticlesStart":
                        break;
                    case "CaptainFly":
                        Captain.Get().DoExplosionTakeoff();
                        CaptainFlyTimer.MillisecondsUntilExpire = 2700;
                        CaptainFlyTimer.Start();
                        break;
                }
            }

            public override void OnStageEnd(string stage)
            {
                switch (stage)
                {
                    case "CaptainFly":
                        AudioManager.Instance.PlaySound("explosion");
                        break;
                    case "WaitTillLand":
                        BaseEntity.VelocityMultiplier = 1;
                        break;
                }
            }

            /// <summary>
            /// Adds a random offset of -1 to 0.99 per axis, in steps of 0.01, scaled by Max; with a
            /// Max of 4 each axis moves by -4 to 3.96.
            /// </summary>
            public Vector3 AddRandom(Vector3 Position, float Max)
            {
                Vector3 VelocityAdd = new Vector3(rand.Next(200) / 100f, rand.Next(200) / 100f, rand.Next(200) / 100f);
                VelocityAdd.X -= 1f;
                VelocityAdd.Y -= 1f;
                VelocityAdd.Z -= 1f;

                VelocityAdd *= Max;

                Position += VelocityAdd;

                return Position;
            }

            /// <summary>
            /// The fly and land timers are checked on every stage update, not just in CaptainFly,
            /// so landing still happens after later stages begin.
            /// </summary>
            public override void OnStageUpdate(string stage, GameTime time)
            {
                // When the 2.7 second flight ends, this unlocks and lands the captain and then
                // resets the fly timer so the landing runs only once.
                if (CaptainFlyTimer.Expired)
                {
                    Captain.Get().Instance.Locked = false;
                    Captain.Get().DoExplosionLand();
                    CaptainFlyTimer.Reset();
                    CaptainLandTimer.MillisecondsUntilExpire = 2000;
                    CaptainLandTimer.Start();
                }
                // While the 2 second land timer runs, an anchored captain's ground anchor moves by
                // -0.1 each update.
                if (CaptainLandTimer.Running)
                {
                    if (Captain.Get().GroundAnchor.Anchored)
                        Captain.Get().GroundAnchor.Move(-0.1f);
                }
                switch (stage)
                {
                    case "ParticlesStart":

                        // Velocity X is -1000 / 1000 * 1.3 = -1.3, and Y is 300 to 699 scaled the
                        // same way, giving 0.39 to about 0.909.
                        Vector3 vel3 = new Vector3(-1000, 0, 0);
                        vel3.Y = rand.Next(300, 700);
                        vel3 /= 1000;
                        vel3 *= 1.3f;
                        // Three fire particles are spawned per update near fixed points, each
                        // jittered by up to about 4 units per axis.
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionFire].AddParticle(AddRandom(new Vector3(-606f, -274, 0), 4f), vel3);
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionFire].AddParticle(AddRandom(new Vector3(-600f, -278, 0), 4f), vel3);
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionFire].AddParticle(AddRandom(new Vector3(-599f, -282, 0), 4f), vel3);

                        break;
                    case "WhiteFlashFade":
                        // A faster burst: X velocity -5.3, and Y 300 to 499 scaled by 5.3 / 1000,
                        // giving 1.59 to about 2.64; four fire and four smoke particles share one
                        // fixed origin with no jitter.
                        Vector3 vel2 = new Vector3(-1000, 0, 0);
                        vel2.Y = rand.Next(300, 500);
                        vel2 /= 1000;
                        vel2 *= 5.3f;
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionFire].AddParticle(new Vector3(-606f, -274, 0), vel2);
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionFire].AddParticle(new Vector3(-606f, -274, 0), vel2);
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionFire].AddParticle(new Vector3(-606f, -274, 0), vel2);
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionFire].AddParticle(new Vector3(-606f, -274, 0), vel2);
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionSmoke].AddParticle(new Vector3(-606f, -274, 0), vel2);
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionSmoke].AddParticle(new Vector3(-606f, -274, 0), vel2);
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionSmoke].AddParticle(new Vector3(-606f, -274, 0), vel2);
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.EndExplosionSmoke].AddParticle(new Vector3(-606f, -274, 0), vel2);
                        break;
                }

            }
        }

        /// <summary>
        /// Tells the trigger system whether an action has finished: ExplosionStart waits for the
        /// explosion timer to expire, Credits waits for DoneCredits, the other listed actions
        /// finish at once, and any other action reports false.
        /// </summary>
        public bool SomeActionComplete(AGXNodes.SomeAction action)
        {
            switch (action)
            {
                case AGXNodes.SomeAction.ExplosionStart:
                    if (ExplosionTimer.Expired)
                        return true;
                    break;
                case AGXNodes.SomeAction.AllowHerpesHitDetection:
                    return true;
                case AGXNodes.SomeAction.AllowSpermHitDetection:
                    return true;
                case AGXNodes.SomeAction.TriggerHIV:
                    return true;
                case AGXNodes.SomeAction.LoseCelestia:
                    return true;
                case AGXNodes.SomeAction.TeleportOut:
                    return true;
                case AGXNodes.SomeAction.MeetCelestia:
                    return true;
                case AGXNodes.SomeAction.LightsOut:
                    return true;
                case AGXNodes.SomeAction.SwitchTextures:
                    return true;
                case AGXNodes.SomeAction.Credits:
                    return SetUpLevels.DoneCredits;
                default:
                    return false;
            }


            return false;
        }

        /// <summary>
        /// Starts an action: Credits resets its completion flag and blocks skipping, SwitchTextures
        /// changes textures on the map, and the switch sets the flags or HIV state that each action
        /// controls.
        /// </summary>
        public void SomeActionInit(AGXNodes.SomeAction action)
        {
            if (action == AGXNodes.SomeAction.Credits)
            {
                DoneCredits = false;
                StartCredits = true;
                AGXManager.Instance.BlockSkip = true;
            }

            if (action == AGXNodes.SomeAction.SwitchTextures)
            {
                Texture2D tex = IxvaZa.Assets.Manager.Instance.GetTexture("Background/WillyInterior");

                foreach (StaticInstance instance in IxvaZa.Map.Manager.Instance.AllStaticMapObjects)
                {

                    // Replaces diffuseMap0 on the first effect of every static map object with the
                    // same texture.
                    instance.effects[0].Parameters["diffuseMap0"].SetValue(tex);
                }
            }
            switch (action)
            {
                case AGXNodes.SomeAction.ExplosionStart:
                    ExplosionTimer.Start();
                    break;
                case AGXNodes.SomeAction.AllowHerpesHitDetection:
                    DoHerpesHitDetection = true;
                    break;
                case AGXNodes.SomeAction.AllowSpermHitDetection:
                    DoSpermHitDetection = true;
                    break;
                case AGXNodes.SomeAction.LightsOut:
                    ZeroAmbient = true;
                    break;
                case AGXNodes.SomeAction.MeetCelestia:
                    MetCelestia = true;
                    break;
                case AGXNodes.SomeAction.LoseCelestia:
                    MetCelestia = false;
                    break;
                case AGXNodes.SomeAction.TriggerHIV:
                    // The TriggerHIV and TeleportOut cases use the static HIV, which only SetupHIV
                    // creates for "Untitled Map 4.zcl".
                    HIV.IsShootable = true;
                    HIV.HIVState = HIVState.Chasing;
                    HIV.NeedRoute = true;
                    break;
                case AGXNodes.SomeAction.TeleportOut:
                    HIV.DoAttack = false;
                    break;
            }
            return;
        }

        public void SomeActionUpdate(AGXNodes.SomeAction action)
        {
            return;
        }

        /// <summary>
        /// Builds level content by matching substrings of the map name; SetupInit must have set
        /// Level already, because SetupWater1 and StartWaterRise branch on it.
        /// </summary>
        public static void Setup(string Map)
        {
            // Adds the shared instance to the trigger listeners on every call.
            AGXManager.Instance.TriggerListeners.Add(levels);

            bComplete = false;
            // Clearing StartRise makes the next StartWaterRise call place the water again for this
            // map.
            StartRise = false;

            // "Untitled Map.zcl" does not occur inside names such as "Untitled Map 3.zcl", so each
            // check matches only its own map.
            if (Map.Contains("Untitled Map.zcl"))
            {
                // The first map starts with both hit-detection flags off; the
                // AllowHerpesHitDetection and AllowSpermHitDetection actions switch them back on.
                levels.DoHerpesHitDetection = false;
                levels.DoSpermHitDetection = false;

                SetupHPV();
                SetupWater1();

                SetupHerpes();
            }

            if (Map.Contains("Untitled Map 3.zcl"))
            {
                SetupGon();
                SetupWater1();
            }

            if (Map.Contains("Untitled Map 4.zcl"))
            {
                SetupWater1();
                SetupHIV();
            }

            if (Map.Contains("Untitled Map 5.zcl"))
            {
                SetupEgg();
            }
        }

        /// <summary>
        /// Adds one Herpes at a fixed spot; Setup calls this only for the first map.
        /// </summary>
        static void SetupHerpes()
        {
            Herpes h = Herpes.Create(new Vector3(233.5f, -50f, -3f));
            HerpesList.Add(h);
        }

        /// <summary>
        /// Sets Level from the map name and copies it into the map manager; if no name matches,
        /// Level keeps its earlier value.
        /// </summary>
        public static void SetupInit(string map)
        {
            if (map.Contains("Untitled Map.zcl"))
            {
                Level = 0;
                MetCelestia = false;
            }

            if (map.Contains("Untitled Map 2.zcl"))
            {
                Level = 1;
            }

            if (map.Contains("Untitled Map 3.zcl"))
            {
                Level = 2;
            }

            if (map.Contains("Untitled Map 4.zcl"))
            {
                Level = 3;
            }

            if (map.Contains("Untitled Map 5.zcl"))
            {
                Level = 4;
            }
            IxvaZa.Map.Manager.Instance.Level = Level;
        }

        /// <summary>
        /// On "Fallopian_trigger" the egg starts attacking along "Egg_spline" with a random speed
        /// and a depth offset; other trigger names are ignored.
        /// </summary>
        public void OnTrigger(string TriggerName)
        {
            switch (TriggerName)
            {
                case "Fallopian_trigger":
                    IxvaZa.Maths.PositionalSpline spline = IxvaZa.Map.Manager.Instance.Splines["Egg_spline"];
                    Egg.AttackPath = spline;
                    Egg.Attacking = true;
                    Egg.AllowCutsceneAttack = true;
                    Egg.IgnorePathDepth = true;
                    AIDirector.Instance.AddSpline(Egg);
                    float speed = Egg.PathSpeed;

                    speed += rand.Next(100) / 1000f;
                    // Example: a PathSpeed of 1 plus a random 0.05, over a spline TrueLength of
                    // 500, halved, gives 1.05 / 500 * 0.5 = 0.00105.
                    speed *= (1f / spline.TrueLength);
                    speed *= .5f;

                    Egg.AttackSpeedDelta = speed;
                    // The cast applies to Deviation before the multiply; with a Deviation of 3
                    // this draws Next(600) / 100 - 3, which is -3 to 2.99.
                    Egg.SplineDeviation = (rand.Next((int)spline.Deviation * 200) / 100f) - spline.Deviation;
                    Egg.Depth += Egg.SplineDeviation * 1;


                    break;
            }
        }

        /// <summary>
        /// Draws the full-screen overlays: a white flash driven by the explosion stages, then a
        /// black fade driven by FadeOutTimer.
        /// </summary>
        public static void FinalSceneDraw(SpriteBatch spriteBatch)
        {

            if (levels.ExplosionTimer.Running)
            {
                float Alpha = 0;
                // The Contains check matches both "WhiteFlash" and "WhiteFlashFade"; the first
                // uses the stage Delta as alpha and the second uses its inverse.
                if (levels.ExplosionTimer.Stage.Contains("WhiteFlash"))
                {
                    if (levels.ExplosionTimer.Stage == "WhiteFlash")
                    {
                        Alpha = levels.ExplosionTimer.Delta;
                    }
                    if (levels.ExplosionTimer.Stage == "WhiteFlashFade")
                    {
                        Alpha = 1f - levels.ExplosionTimer.Delta;
                    }
                }
                // The screen stays fully white through CaptainFly.
                if (levels.ExplosionTimer.Stage == "CaptainFly")
                {
                    Alpha = 1;
                }

                if (Alpha > 0)
                {
                    spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetBlank(), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(1f, 1f, 1f, Alpha));
                }
            }

            // The overlay is drawn while the timer runs and after it expires, so a finished
            // fade-out leaves the screen black until another fade starts.
            if (SetUpLevels.FadeOutTimer.Running || SetUpLevels.FadeOutTimer.Expired)
            {
                float Delta = FadeOutTimer.Delta;

                // For a fade-in the alpha is inverted, so the black fades away as Delta grows.
                if (!bFadeOut)
                    Delta = 1 - Delta;

                if (Delta > 0)
                {
                    spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetBlank(), new Rectangle(0, 0, IxvaZa.Graphics.Manager.ScreenWidth, IxvaZa.Graphics.Manager.ScreenHeight), new Color(0f, 0f, 0f, Delta));
                }
            }
        }

        /// <summary>
        /// FadeOut and FadeIn share one timer; whichever is called last decides the direction
        /// FinalSceneDraw uses.
        /// </summary>
        internal static void FadeOut(float Milli)
        {
            FadeOutTimer.MillisecondsUntilExpire = Milli;
            FadeOutTimer.Start();
            bFadeOut = true;
        }

        internal static void FadeIn(float Milli)
        {
            FadeOutTimer.MillisecondsUntilExpire = Milli;
            FadeOutTimer.Start();
            bFadeOut = false;
        }
    }
}
