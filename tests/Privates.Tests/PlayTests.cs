using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using AGX;
using IxvaZa.Entities;
using IxvaZa.Graphics;
using IxvaZa.Maths;
using Privates.AGXNodes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// Play on the second map (the fifth where a lice egg, a lice or its spline is needed), once
    /// the intro cutscene and its script are over: the captain's moves and weapons, the squad's
    /// fire, waves spawned along a spline, the scanner, and the pause menu.
    /// </summary>
    public class PlayTests : Play
    {
        private const string Space = " ";

        private static PrivatesGame StartPlay(string map = "Untitled Map 2.zcl")
        {
            PrivatesGame game = StartOn(map);
            Assert.True(RunUntil(game, () => ConsoleScreen.LastLine.StartsWith(":score") && AGXManager.Instance.RunningScripts.Count == 0, 20));
            return game;
        }

        [Fact]
        public void DRunsWJumpsAClickFiresAndTheNumberKeysSwitchWeapons()
        {
            PrivatesGame game = StartPlay();
            Captain captain = Captain.Get();
            // The enemies leave: a captain reeling from a hit takes no keys.
            foreach (BaseBaddieEntity enemy in IxvaZa.Map.Manager.Instance.ObjectList.OfType<BaseBaddieEntity>())
                IxvaZa.Map.Manager.Instance.Remove(enemy);
            float x = captain.Position.X;
            Type(game, "ddddd");
            Assert.True(captain.Position.X > x + 3);

            float y = captain.Position.Y;
            ConsoleInput.Feed("w");
            Assert.True(RunUntil(game, () => captain.Position.Y > y + 3 && !captain.GroundAnchor.Anchored, 1));
            Assert.True(RunUntil(game, () => captain.GroundAnchor.Anchored, 2));

            // A click to the right of the captain, held, then let go.
            ConsoleInput.Feed("\u001b[<0;70;10M");
            Assert.True(RunUntil(game, () => captain.bStartFiring, 1));
            ConsoleInput.Feed("\u001b[<0;70;10m");
            Assert.True(RunUntil(game, () => !captain.bStartFiring, 1));

            foreach (var key in new[] { ("2", AmmoType.AntiBac), ("3", AmmoType.AntiViral), ("4", AmmoType.AntiFungal), ("1", AmmoType.Blaster) })
            {
                Type(game, key.Item1);
                Assert.Equal(key.Item2, captain.AmmoType);
            }
        }

        [Fact]
        public void TheMouseAimsTheGunAndItsShotsHurtTheEnemyItPointsAt()
        {
            PrivatesGame game = StartPlay("Untitled Map 5.zcl");
            Captain captain = Captain.Get();
            // A lice egg behind the captain; the blaster hurts it.
            Egg egg = IxvaZa.Map.Manager.Instance.ObjectList.OfType<Egg>().First();
            egg.Position = new ZcVector2(captain.Position.X - 8, captain.Position.Y);
            int life = egg.Life;

            // A click on the terminal cell where it is drawn, held.
            Vector3 at = IxvaZa.Assets.Manager.Instance.GraphicsDevice.Viewport.Project(new Vector3(egg.Position.X, egg.Position.Y + 2, 0),
                Camera.Instance.Projection, Camera.Instance.View, Matrix.Identity);
            int column = (int)(at.X * 80 / IxvaZa.Graphics.Manager.BackbufferWidth) + 1;
            int row = (int)(at.Y * 24 / IxvaZa.Graphics.Manager.BackbufferHeight) + 1;
            ConsoleInput.Feed("\u001b[<0;" + column + ";" + row + "M");
            Assert.True(RunUntil(game, () => egg.Life < life, 3), "gun " + captain.GunDir);
            // The squad joins his fire, so the gun itself must point back at the egg.
            Assert.True(captain.GunDir.X < 0, "gun " + captain.GunDir);
        }

        [Fact]
        public void APrivatesBlasterHurtsTheEnemyWhileTheCaptainFiresElsewhere()
        {
            PrivatesGame game = StartPlay("Untitled Map 5.zcl");
            Captain captain = Captain.Get();
            // One lice egg, behind the captain, is left for the privates to shoot.
            Egg egg = IxvaZa.Map.Manager.Instance.ObjectList.OfType<Egg>().First();
            foreach (BaseBaddieEntity enemy in IxvaZa.Map.Manager.Instance.ObjectList.OfType<BaseBaddieEntity>().Where(e => e != egg).ToList())
                IxvaZa.Map.Manager.Instance.Remove(enemy);
            egg.Position = new ZcVector2(captain.Position.X - 8, captain.Position.Y);
            int life = egg.Life;

            // The captain fires up and to the right, away from it, and the privates join in.
            ConsoleInput.Feed("\u001b[<0;70;10M");
            Assert.True(RunUntil(game, () => egg.Life < life, 5), "life " + egg.Life);
            Assert.True(captain.bStartFiring && captain.GunDir.X > 0);
        }

        [Fact]
        public void ALiceOffTheGroundForSixSecondsDiesAndFadesAway()
        {
            PrivatesGame game = StartPlay("Untitled Map 5.zcl");
            // A lice below the captain's floor, where it falls and never lands, out of the
            // squad's reach.
            Lice lice = Lice.Create();
            lice.State = LiceState.Hunting;
            lice.Position = new ZcVector2(Captain.Get().Position.X, Captain.Get().Position.Y - 100);
            lice.OnSpawnGroup(null);
            IxvaZa.Map.Manager.Instance.AddObject(lice);

            Assert.True(RunUntil(game, () => lice.Killed, 10), "state " + lice.State + " in the air " + lice.GroundAnchor.TimeSinceAnchored);
            Assert.Equal(LiceState.Dying, lice.State);
            Assert.True(RunUntil(game, () => !IxvaZa.Map.Manager.Instance.ObjectList.Contains(lice), 15));
        }

        /// <summary>
        /// A spline spawn node of two waves, run as a level's script: once the second wave is
        /// shot down, its kill script runs once and the node ends, with no third wave.
        /// </summary>
        [Fact]
        public void ASplineSpawnNodesLastWaveKilledRunsItsKillScriptOnceAndEnds()
        {
            PrivatesGame game = StartPlay("Untitled Map 5.zcl");
            SplineSpawnNode waves = new SplineSpawnNode(SpawnType.Sperm, 1, "Egg_spline", 2, 0.5f, "Waves_killed");
            Script script = new Script();
            script.NodeList.Add(waves);
            AGXManager.Instance.AddScript("Waves", script);
            Script killed = new Script();
            killed.NodeList.Add(new AGX.Nodes.WaitNode(100));
            AGXManager.Instance.AddScript("Waves_killed", killed);
            ScriptTests.Listener listener = new ScriptTests.Listener();
            AGXManager.Instance.TriggerListeners.Add(listener);
            AGXManager.Instance.RunScript("Waves");

            HashSet<BaseEntity> spawned = new HashSet<BaseEntity>();
            for (int frame = 0; frame < 4 * 60; frame++)
            {
                game.Tick();
                foreach (BaseGameEntity sperm in waves.Spawned)
                {
                    spawned.Add(sperm);
                    while (!sperm.Killed)
                        sperm.Shot(new Vector3(sperm.Position.X, sperm.Position.Y, 0), AmmoType.Bullet);
                }
            }
            Assert.Equal(2, spawned.Count);
            Assert.Equal(1, listener.Heard.Count(name => name == "Waves_killed"));
            Assert.DoesNotContain(waves, AGXManager.Instance.PostProcessList);
        }

        [Fact]
        public void SpaceScansTheEnemiesOnScreenAndEachOneBrowsedIsUnlocked()
        {
            PrivatesGame game = StartPlay();
            // A sperm in the middle of the screen, added as the map's spawn points add them, and
            // the map's syphilis, further on, beside it. The squad's blasters may have shot the
            // sperm that swims at the start, and would shoot this one unless it lasts.
            Vector3 middle = Camera.Instance.Position;
            Sperm sperm = Sperm.Create();
            sperm.Position = new ZcVector2(middle.X, middle.Y);
            sperm.Life = 1000;
            IxvaZa.Map.Manager.Instance.AddObject(sperm);
            Run(game, 1);
            IxvaZa.Map.Manager.Instance.ObjectList.OfType<Syphillis>().First().Position = new ZcVector2(middle.X + 15, middle.Y);

            ConsoleInput.Feed(Space);
            Assert.True(RunUntil(game, () => ConsoleScreen.LastLine.Contains("Name: |"), 2));
            Assert.Contains("Name: | SPERM", ConsoleScreen.LastLine);
            float clock = InGameScore.Instance.GameClock;
            Assert.True(AttainmentManager.AttainmentList[(int)Attainments.Sperm].Unlocked);

            // Its text shown, the scanner takes Left and Right.
            Run(game, 1);
            Type(game, Right);
            Assert.True(RunUntil(game, () => ConsoleScreen.LastLine.Contains("Name: | SYPHILIS"), 2));
            Assert.Equal(clock, InGameScore.Instance.GameClock);
            byte[] unlocked = new byte[(int)Attainments.Max];
            unlocked[(int)Attainments.Sperm] = 1;
            unlocked[(int)Attainments.Syphilis] = 1;
            Assert.Equal(unlocked, File.ReadAllBytes("attainments.dat"));
        }

        [Fact]
        public void EscapePausesContinueResumesAndExitGoesBackToLevelSelect()
        {
            PrivatesGame game = StartPlay();
            Type(game, Escape);
            Assert.EndsWith("| Continue | Exit", ConsoleScreen.LastLine);
            float clock = InGameScore.Instance.GameClock;
            Run(game, 1);
            Assert.Equal(clock, InGameScore.Instance.GameClock);

            Type(game, Confirm);
            Assert.DoesNotContain("Continue", ConsoleScreen.LastLine);
            Assert.True(InGameScore.Instance.GameClock > clock);

            // Exit starts the program again with "levelselect"; there is no Privates.exe here.
            Type(game, Escape + Down);
            Assert.IsType<Win32Exception>(Record.Exception(() => Type(game, Confirm)));
        }
    }
}
