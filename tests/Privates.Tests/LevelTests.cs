using System;
using System.IO;
using System.Linq;
using AGX;
using IxvaZa.Map;
using IxvaZa.Maths;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ObdaDex.Map;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// The five shipped levels as the program plays them from `Privates.exe "Content/levels/..."`:
    /// each loads from its map, its scripts take it to its end (LevelEndNode sets bComplete, and
    /// the next level is unlocked), and a death goes back to the last checkpoint. Also the map
    /// reader on a small map file. The level writes temp.blah and Content/leveldata.dat in the
    /// working folder Play gives each test.
    /// </summary>
    public class LevelTests : Play
    {
        PrivatesGame game;

        /// <summary>
        /// Starts play on the map and enters the level.
        /// </summary>
        void Enter(string map)
        {
            game = StartOn(map);
        }

        void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                game.Tick();
        }

        bool RunUntil(Func<bool> done, int maxFrames)
        {
            return RunUntil(game, done, maxFrames / 60.0);
        }

        /// <summary>
        /// Whether the script runs or has been started this frame.
        /// </summary>
        static bool Running(string script)
        {
            return AGXManager.Instance.RunningScripts.Exists(s => s.Name == script)
                || AGXManager.Instance.ToAddRunningScripts.Exists(s => s.Name == script);
        }

        /// <summary>
        /// Every trigger box of the map runs a script the level has.
        /// </summary>
        static void AssertTriggersHaveScripts()
        {
            Assert.NotEmpty(Manager.Instance.TriggerBoxes);
            foreach (TriggerBox box in Manager.Instance.TriggerBoxes)
                Assert.True(AGXManager.ScriptMap.ContainsKey(box.ScriptName), box.ScriptName);
        }

        /// <summary>
        /// Lifts the captain off the ground and drops him at x from just above y, into whatever
        /// trigger box is there.
        /// </summary>
        static void DropCaptainAt(float x, float y)
        {
            Captain captain = Captain.Get();
            captain.GroundAnchor.Anchored = false;
            captain.GroundAnchor.ConnectedGround = null;
            captain.Position = new ZcVector2(x, y);
        }

        /// <summary>
        /// After the intro, drops the captain into the HPV's arena and waits until the HPV can be
        /// shot: it leaves its seat once the arena's script has the camera on it.
        /// </summary>
        HPV EnterTheHpvArena()
        {
            Assert.True(RunUntil(() => !Running("Intro"), 1500));

            DropCaptainAt(1068, -312);
            HPV hpv = SetUpLevels.HPV;
            Assert.True(RunUntil(() => hpv.IsShootable, 1500));
            return hpv;
        }

        [Fact]
        public void TheFirstLevelEndsWhenItsHpvDies()
        {
            Enter("Untitled Map.zcl");
            Assert.Equal(0, SetUpLevels.Level);
            AssertTriggersHaveScripts();
            HPV hpv = EnterTheHpvArena();
            // The arena's script blends the action music in over two seconds; then it leads.
            Assert.True(RunUntil(() => AIDirector.Instance.From.Name == "Action", 900));
            while (!hpv.Killed)
                hpv.Shot(new Vector3(hpv.Position.X, hpv.Position.Y, 0), AmmoType.AntiViral);

            Assert.True(RunUntil(() => SetUpLevels.bComplete, 2400));
            Assert.True(SetUpLevels.LevelUnlocked[1], "unlock");
            Assert.True(SetUpLevels.HighScore[0] >= 50000, "score " + SetUpLevels.HighScore[0] + " clock " + InGameScore.Instance.GameClock);
            Assert.Equal(25, new FileInfo("Content/leveldata.dat").Length);
        }

        /// <summary>
        /// The HPV's infecting beam fires rightwards from x 1140 and can only aim at the bottom
        /// cells of the last two columns. With those already infected it finds no cell and gives
        /// the shot up, which still ends the danger its shot raised, so the privates copy the
        /// captain's jumps again.
        /// </summary>
        [Fact]
        public void TheHpvEndsTheDangerOfAShotItGivesUpForWantOfACell()
        {
            Enter("Untitled Map.zcl");
            HPV hpv = EnterTheHpvArena();
            SetUpLevels.floor.CellArray[11, 0].Cancerize();
            SetUpLevels.floor.CellArray[12, 0].Cancerize();
            // An infecting shot, then a sweep.
            for (int shot = 0; shot < 2; shot++)
            {
                Assert.True(RunUntil(() => hpv.HPVState == HPVState.Firing, 1200));
                Assert.True(RunUntil(() => hpv.HPVState == HPVState.Moving, 600));
                Assert.Equal(0, Captain.Get().DangerCount);
            }
        }

        [Fact]
        public void TheHpvKillsACaptainPennedAtItsArenasEndAndEnterRetriesFromItsCheckpoint()
        {
            Enter("Untitled Map.zcl");
            HPV hpv = EnterTheHpvArena();
            // Right to the arena's barrier, onto the last cell: the HPV's infecting shots can
            // only reach the last two, so its second one infects this cell at the latest, and a
            // cell it has infected hurts the captain standing on it.
            ConsoleInput.Feed(new string('d', 150));
            Captain before = Captain.Get();
            Assert.True(RunUntil(() => before.Dead, 6000), "captain at " + before.Position.X + " with " + before.Health);
            // Before the death message stops the world, anti-viral fire breaks the infected cell.
            Cell cell = SetUpLevels.floor.CellArray.Cast<Cell>().First(c => c.Cancerous);
            for (int shot = 0; shot < 60 && !cell.Destroyed; shot++)
            {
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Fire].AddParticle(new Vector3(cell.Centre.X, cell.Pos.Y + 1, 0), -Vector3.UnitY);
                Run(1);
            }
            Assert.True(cell.Destroyed);
            Assert.True(RunUntil(() => before.DoneDeadMessage, 600));
            Assert.True(before.Position.X > 1160);

            ConsoleInput.Reset();
            ConsoleInput.Feed("\n");
            Assert.True(RunUntil(() => Captain.Get() != before, 30));
            Run(10);
            Assert.False(Captain.Get().Dead);
            // The cell stands again as it was saved: seen, and walked on.
            Assert.False(cell.Destroyed);
            Assert.Equal(1, cell.Model.Alpha);
            Assert.Contains(SetUpLevels.floor.GroundList, ground => ground.Owner == cell);
            Assert.InRange(Captain.Get().Position.X, 1066, 1070);
            Assert.NotSame(hpv, SetUpLevels.HPV);
            Assert.True(RunUntil(() => SetUpLevels.HPV.IsShootable, 1500));
        }

        [Fact]
        public void WalkingToTheExitEndsTheSecondLevelAndKeepsTheSavedProgress()
        {
            // The first level finished with 12345 and the second open.
            WriteLevelData(2, 12345, 0, 0, 0, 0);
            Enter("Untitled Map 2.zcl");
            Assert.Equal(1, SetUpLevels.Level);
            AssertTriggersHaveScripts();

            ConsoleInput.Feed(new string('d', 700));
            Assert.True(RunUntil(() => SetUpLevels.bComplete, 6000));
            Assert.True(Captain.Get().Position.X > 390);
            SetUpLevels.LoadLevelData();
            Assert.Equal(new[] { true, true, true, false, false }, SetUpLevels.LevelUnlocked);
            Assert.Equal(12345, SetUpLevels.HighScore[0]);
            Assert.True(SetUpLevels.HighScore[1] > 0);
        }

        [Fact]
        public void TheThirdLevelEndsWhenGonnoDies()
        {
            Enter("Untitled Map 3.zcl");
            Assert.Equal(2, SetUpLevels.Level);
            AssertTriggersHaveScripts();
            Assert.True(RunUntil(() => !Running("Intro"), 1500));

            DropCaptainAt(290, -690);
            Gonno gonno = SetUpLevels.Gonno;
            // Gonno rises and swallows the squad.
            Assert.True(RunUntil(() => gonno.AmbientCue != null, 1500));
            Assert.Empty(PrivatesHelper.Privates);
            while (!gonno.Killed)
            {
                gonno.Shot(new Vector3(gonno.Position.X, gonno.Position.Y, 0), AmmoType.AntiBac);
                Run(7);
            }

            Assert.True(RunUntil(() => SetUpLevels.bComplete, 2400));
            Assert.Equal(3, PrivatesHelper.Privates.Count);
            Assert.True(SetUpLevels.LevelUnlocked[4]);
        }

        [Fact]
        public void OutrunningTheHivAndTheWaterEndsTheFourthLevel()
        {
            Enter("Untitled Map 4.zcl");
            Assert.Equal(3, SetUpLevels.Level);
            AssertTriggersHaveScripts();

            ConsoleInput.Feed(new string('d', 1000));
            Assert.True(RunUntil(() => SetUpLevels.HIV.HIVState != HIVState.Waiting, 2000));
            Assert.True(RunUntil(() => SetUpLevels.water.RiseSpeed > 0, 3000));
            Assert.True(RunUntil(() => SetUpLevels.bComplete, 6000));
            Assert.False(SetUpLevels.HIV.DoAttack);
            Assert.Equal(0, SetUpLevels.water.RiseSpeed);
            Assert.True(SetUpLevels.LevelUnlocked[3]);
        }

        [Fact]
        public void TheLastLevelBlowsTheEggThenRunsTheCreditsAndEnds()
        {
            Enter("Untitled Map 5.zcl");
            Assert.Equal(4, SetUpLevels.Level);
            AssertTriggersHaveScripts();
            // The map's enemies come in one a frame.
            Run(10);
            Assert.Equal(3, Egg.EggCount);

            // Up to the bomb site, where the opening's barrier stops the captain.
            ConsoleInput.Feed(new string('d', 300));
            Assert.True(RunUntil(() => Running("plant_bomb"), 3000), "captain at " + Captain.Get().Position.X + ", egg at " + SetUpLevels.Egg.Position.X);
            Assert.True(RunUntil(() => SetUpLevels.Egg.CurrentAttackDelta >= 1, 600));
            Assert.True(RunUntil(() => !Running("plant_bomb"), 2000));

            ConsoleInput.Reset();
            // The blaster breaks the lice eggs; the last one runs Ending_scene.
            foreach (Egg egg in Manager.Instance.ObjectList.OfType<Egg>().ToList())
            {
                while (!egg.Killed)
                {
                    egg.Shot(new Vector3(egg.Position.X, egg.Position.Y, 0), AmmoType.Blaster);
                    Run(3);
                }
            }
            Assert.Equal(0, Egg.EggCount);
            Assert.True(RunUntil(() => Running("Ending_scene") && !SetUpLevels.DoneCredits, 600));
            Run(60);
            ConsoleInput.Feed("\u001b");
            Assert.True(RunUntil(() => SetUpLevels.DoneCredits, 600));
            Assert.True(RunUntil(() => SetUpLevels.bComplete, 2400));
        }

        static byte[] SmallMap()
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(0.5f);                 // light level
                writer.Write(0f);                   // background alpha
                writer.Write(5);                    // records
                writer.Write("StartPoint");
                writer.Write(0);
                writer.Write(10f);
                writer.Write(-4f);
                writer.Write("TriggerBox");
                writer.Write(20f);
                writer.Write(30f);
                writer.Write((int)TriggerType.Entry);
                writer.Write((int)TriggerCount.Repeat);
                writer.Write((int)TriggerCommand.Run);
                writer.Write("LevelEnd");
                writer.Write(true);
                writer.Write(1);
                writer.Write(100f);
                writer.Write(-40f);
                writer.Write("SpawnBox");
                writer.Write(8f);
                writer.Write(6f);
                writer.Write("Ambush_box");
                writer.Write(2);
                writer.Write(50f);
                writer.Write(-5f);
                writer.Write("CameraPoint");
                writer.Write(3);
                writer.Write(1f);
                writer.Write(-2f);
                writer.Write(3f);
                writer.Write(0f);
                writer.Write(0f);
                writer.Write(-1f);
                writer.Write("Cam");
                writer.Write("Spline");
                writer.Write("Egg_spline");
                writer.Write(0f);
                writer.Write(false);
                writer.Write(2);
                writer.Write(0f);
                writer.Write(-1f);
                writer.Write(20f);
                writer.Write(-1f);
                writer.Write(4);
                writer.Write(0f);
                writer.Write(-1f);
            }
            return stream.ToArray();
        }

        static string WriteMap(byte[] bytes)
        {
            string path = Path.Combine(Path.GetTempPath(), "privates-map-" + Guid.NewGuid().ToString("N") + ".zcl");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void TheMapReaderTurnsRecordsIntoTheLevelsNamedThings()
        {
            // Level 3 has no generated background, which would need the game's content.
            Manager.Instance.Level = 3;
            Manager.Instance.LoadMap(WriteMap(SmallMap()));

            Assert.Equal(0.5f, Manager.Instance.LightLevel);
            Assert.Equal(new Vector2(10, 4), Manager.Instance.StartPos);
            TriggerBox box = Assert.Single(Manager.Instance.TriggerBoxes);
            Assert.Equal(new Vector4(100, 40, 20, 30), new Vector4(box.X, box.Y, box.Width, box.Height));
            Assert.Equal(TriggerCount.Repeat, box.TriggerCount);
            Assert.Equal("LevelEnd", box.ScriptName);
            Assert.True(box.Enabled);
            Assert.Equal(new Vector2(50, 5), new Vector2(Manager.Instance.SpawnBoxes["Ambush_box"].X, Manager.Instance.SpawnBoxes["Ambush_box"].Y));
            Assert.Equal(new Vector3(1, 2, 3), IxvaZa.Graphics.Camera.Instance.CameraTargetMap["Cam"].Position);
            Assert.Equal(new Vector3(20, 1, 0), Manager.Instance.Splines["Egg_spline"].GetPoint(1));
        }

        [Fact]
        public void ACutShortMapIsRefused()
        {
            byte[] bytes = SmallMap();
            byte[] cut = new byte[bytes.Length - 6];
            Array.Copy(bytes, cut, cut.Length);

            Manager.Instance.Level = 3;
            Assert.Throws<EndOfStreamException>(() => Manager.Instance.LoadMap(WriteMap(cut)));
        }
    }
}
