using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using AGX;
using AGX.Nodes;
using Privates;
using Privates.AGXNodes;

namespace PrivatesScripts
{
    /// <summary>
    /// Sets up each level's tuning and AGX scripts for the map being loaded. The map's trigger
    /// boxes run the scripts by name, and so does the game code: CaptainDead and PrivatesDead on
    /// every level, Ending_trigger when the HPV or Gonno dies, plant_bomb, plant_bomb_retry and
    /// BombPrivateDead around the big egg, and Ending_scene when the last lice egg dies.
    /// </summary>
    public static class PrivatesScripts
    {
        /// <summary>
        /// The end-of-level tally's stages take 16 seconds; the level ends after them.
        /// </summary>
        const int ScoreTallyMilliseconds = 17000;

        /// <summary>
        /// Where the private plants the charge: the end of the map's Egg_spline, where the big
        /// egg stops.
        /// </summary>
        static readonly Vector2 BombSite = new Vector2(-597, -280);

        /// <summary>
        /// Runs before the map loads: every level starts from the default tuning, with its own
        /// boss health and enemy damage.
        /// </summary>
        public static void SetTweakablesForLevel(string mapPath)
        {
            Tweakables tweakables = new Tweakables();
            switch (Path.GetFileName(mapPath))
            {
                case "Untitled Map.zcl":
                    tweakables.SpermDamage = 1;
                    tweakables.ClammyDamage = 4;
                    tweakables.HPVHealth = 3000;
                    break;
                case "Untitled Map 3.zcl":
                    tweakables.GonzoHealth = 400;
                    break;
                case "Untitled Map 4.zcl":
                    tweakables.AIDSInitialHealth = 40;
                    break;
                case "Untitled Map 5.zcl":
                    tweakables.SpermDamage = 3;
                    tweakables.ClammyDamage = 8;
                    break;
            }
            PrivatesHelper.Tweakables = tweakables;
        }

        /// <summary>
        /// Runs once the map, the squad and the bosses exist (the nodes look up the map's camera
        /// points and spawn boxes as they are built), and starts the level's Intro.
        /// </summary>
        public static void CreateScriptsForLevel(string mapPath)
        {
            Add("CaptainDead", Failed("YOU ARE DEAD"));
            Add("PrivatesDead", Failed("YOUR SQUAD IS DEAD"));

            switch (Path.GetFileName(mapPath))
            {
                case "Untitled Map.zcl":
                    CreateLevel0();
                    break;
                case "Untitled Map 2.zcl":
                    CreateLevel1();
                    break;
                case "Untitled Map 3.zcl":
                    CreateLevel2();
                    break;
                case "Untitled Map 4.zcl":
                    CreateLevel3();
                    break;
                case "Untitled Map 5.zcl":
                    CreateLevel4();
                    break;
            }

            AGXManager.Instance.RunScript("Intro");
        }

        /// <summary>
        /// The HPV's cell floor: herpes on the ledge, a long slope, the boss in the arena.
        /// </summary>
        static void CreateLevel0()
        {
            Add("Intro", Opening(165, 1168, Musics.Normal,
                new SayNode(Speaking.Captain, "Listen up, privates. Something nasty is growing down there."),
                new SayNode(Speaking.FirstAlivePrivate, "Hats on, sir!")));
            Add("Herpes_trigger",
                new SomeActionNode(SomeAction.AllowHerpesHitDetection),
                new SomeActionNode(SomeAction.AllowSpermHitDetection),
                new SayNode(Speaking.FirstAlivePrivate, "Herpes, sir! Pop those blisters!"));
            Add("Slope_trigger",
                new CheckpointNode(),
                new SetInvisiBarrier(165, 1168),
                new SayNode(Speaking.SecondAlivePrivate, "Downhill all the way, sir."));
            // The checkpoint comes first: after a restart the camera must be pointed at the HPV
            // that the restart recreated, or it never leaves its seat.
            Add("HPV_trigger",
                new CheckpointNode(),
                new BlockingNode(true),
                new SetInvisiBarrier(1078, 1168),
                new CameraTargetNode(Character.Captain, Character.HPV),
                new SayNode(Speaking.Captain, "HPV! Anti-viral, everyone!"),
                new SayNode(Speaking.ThirdAlivePrivate, "It's waking up, sir!"),
                new BlockingNode(false),
                new MusicNode(Musics.Action, 2));
            Add("Ending_trigger", Scores(
                new BlockingNode(true),
                new WaitNode(2000),
                new SayNode(Speaking.Captain, "Scratch one wart.")));
        }

        /// <summary>
        /// A run with a step up, an ambush and the exit.
        /// </summary>
        static void CreateLevel1()
        {
            Add("Intro", Opening(-15, 415, Musics.Normal,
                new SayNode(Speaking.Captain, "Move out, privates. Watch for anything that swims."),
                new SayNode(Speaking.FirstAlivePrivate, "Right behind you, sir!")));
            // The hepatitis B comes hunting (SpawnNode sets its state), and after the checkpoint:
            // a checkpoint does not keep that state, so a retry from here drops a new one instead
            // of bringing back one that would stand where it was saved.
            Add("Midway_trigger",
                new CheckpointNode(),
                new SetInvisiBarrier(-15, 415),
                new SayNode(Speaking.SecondAlivePrivate, "Halfway there, sir."),
                new SpawnNode(SpawnType.HepB, 1, "HepB_box"));
            Add("Ambush_trigger",
                new SayNode(Speaking.ThirdAlivePrivate, "Incoming, dead ahead!"),
                new MusicNode(Musics.Action, 1),
                new SpawnNode(SpawnType.Sperm, 3, "Ambush_box", 2, 2));
            Add("LevelEnd", Scores(
                new BlockingNode(true),
                new SayNode(Speaking.Captain, "Good work. On to the next one.")));
        }

        /// <summary>
        /// Down the slope to Gonno's pit.
        /// </summary>
        static void CreateLevel2()
        {
            Add("Intro", Opening(222, 575, Musics.Suspense,
                new SayNode(Speaking.Captain, "Something is festering down this tube."),
                new SayNode(Speaking.SecondAlivePrivate, "It smells awful, sir.")));
            Add("Slime_trigger",
                new CheckpointNode(),
                new SetInvisiBarrier(222, 575),
                new SayNode(Speaking.FirstAlivePrivate, "Careful, the floor's getting slimy."));
            Add("Gonno_trigger",
                new CheckpointNode(),
                new BlockingNode(true),
                new SetInvisiBarrier(222, 298),
                new SayNode(Speaking.Captain, "The slime is moving... Anti-bacterial, now!"),
                new BlockingNode(false),
                new MusicNode(Musics.Action, 2),
                new SpawnNode(SpawnType.Gonnorea, 1, "Gonno_box"));
            // Gonno spits the swallowed squad out as it bursts, three seconds after dying.
            Add("Ending_trigger", Scores(
                new BlockingNode(true),
                new WaitNode(3500),
                new SayNode(Speaking.Captain, "Gonorrhoea, cured."),
                new SayNode(Speaking.FirstAlivePrivate, "It spat us out, sir!")));
        }

        /// <summary>
        /// The HIV wakes up behind the squad; the water rises in the sump; the exit is above it.
        /// </summary>
        static void CreateLevel3()
        {
            Add("Intro", Opening(-635, 115, Musics.Suspense,
                new SayNode(Speaking.Captain, "Stay sharp. Something big lives in this sewer.")));
            // The HIV plays its taunts while the camera looks at it through AIDS_cam_01 and 03.
            Add("HIV_trigger",
                new BlockingNode(true),
                new CameraNode("AIDS_cam_01", 1500),
                new SayNode(Speaking.HIV, "Here it comes!"),
                new CameraNode("AIDS_cam_03", 800),
                new SayNode(Speaking.HIV, "Woo! AIDS!"),
                new CameraNode(1000),
                new SayNode(Speaking.Captain, "It's the HIV! Run!"),
                new BlockingNode(false),
                new SomeActionNode(SomeAction.TriggerHIV),
                new MusicNode(Musics.Horror, 1));
            // The checkpoint follows the rise, so a restart keeps the water where it was.
            Add("Water_trigger",
                new WaterRiseNode(0.015f),
                new CheckpointNode(),
                new SetInvisiBarrier(-635, 115),
                new SayNode(Speaking.FirstAlivePrivate, "The water's rising! Get to high ground!"));
            Add("LevelEnd", Scores(
                new BlockingNode(true),
                new SomeActionNode(SomeAction.TeleportOut),
                new WaterRiseNode(0),
                new SayNode(Speaking.Captain, "We made it. Let's never do that again.")));
        }

        /// <summary>
        /// The big egg rolls down to the squad, a private blows it open, the lice eggs behind it
        /// are the last targets, and the credits close the game.
        /// </summary>
        static void CreateLevel4()
        {
            Add("Intro", Opening(-795, -606, Musics.Suspense,
                new SayNode(Speaking.Captain, "There she is, lads. We plant the charge on the egg and get out."),
                new SayNode(Speaking.ThirdAlivePrivate, "Ready when you are, sir.")));
            // The trigger also starts the egg down Egg_spline (SetUpLevels.OnTrigger).
            Add("Fallopian_trigger",
                new SayNode(Speaking.FirstAlivePrivate, "It's rolling right at us!"),
                new MusicNode(Musics.Horror, 1));
            // Run by the egg once it has stopped next to the captain; a hit on the private
            // planting the charge runs the retry instead.
            Add("plant_bomb", PlantBomb("Now! Plant the charge on it!"));
            Add("plant_bomb_retry", PlantBomb("They hit him! Get that charge on the egg!"));
            Add("BombPrivateDead", Failed("THE CHARGE IS LOST"));
            Add("Ending_scene", Scores(
                new BlockingNode(true),
                new SayNode(Speaking.Captain, "That's the last of them. Mission accomplished."),
                new SomeActionNode(SomeAction.Credits)));
        }

        /// <summary>
        /// A private runs the charge to the egg, rigs it, and the explosion throws the squad back;
        /// then the way to the lice eggs opens.
        /// </summary>
        static BaseNode[] PlantBomb(string order)
        {
            return new BaseNode[]
            {
                new SayNode(Speaking.Captain, order),
                new PrivatesBlockNode(true, Character.FirstAlivePrivate),
                new PrivateRunToNode(BombSite, 1, Character.FirstAlivePrivate),
                new WaitNode(2000),
                new PlayAnimNode(Character.FirstAlivePrivate, "BombRig", "Idle", 3000, true),
                new PrivateRunToNode(Character.FirstAlivePrivate),
                new PrivatesBlockNode(false, Character.FirstAlivePrivate),
                new SayNode(Speaking.FirstAlivePrivate, "Charge set! Fire in the hole!"),
                new SomeActionNode(SomeAction.ExplosionStart),
                new SetInvisiBarrier(-795, -405),
                new SayNode(Speaking.SecondAlivePrivate, "Lice eggs! Blast them before they hatch!")
            };
        }

        /// <summary>
        /// A level's opening: its lines in letterbox, then a checkpoint (after a short wait, so
        /// the map's enemies, which spawn one a frame, are in it), the player's bounds and music.
        /// </summary>
        static BaseNode[] Opening(float minX, float maxX, Musics music, params BaseNode[] lines)
        {
            List<BaseNode> nodes = new List<BaseNode>();
            nodes.Add(new BlockingNode(true));
            nodes.AddRange(lines);
            nodes.Add(new BlockingNode(false));
            nodes.Add(new WaitNode(200));
            nodes.Add(new CheckpointNode());
            nodes.Add(new SetInvisiBarrier(minX, maxX));
            nodes.Add(new MusicNode(music, 2));
            return nodes.ToArray();
        }

        /// <summary>
        /// The given nodes, then the score tally and the end of the level.
        /// </summary>
        static BaseNode[] Scores(params BaseNode[] before)
        {
            List<BaseNode> nodes = new List<BaseNode>(before);
            nodes.Add(new DoScoresNode());
            nodes.Add(new WaitNode(ScoreTallyMilliseconds));
            nodes.Add(new LevelEndNode());
            return nodes.ToArray();
        }

        /// <summary>
        /// The failure caption; the level restarts from the checkpoint when the player presses
        /// Enter, Space or the mouse button.
        /// </summary>
        static BaseNode[] Failed(string reason)
        {
            return new BaseNode[]
            {
                new TextNode(reason, new Vector2(400, 260), 0, FontType.Large, 0, 0),
                new TextNode("Press Enter to retry", new Vector2(400, 340), 0, FontType.Small, 0.5f, 0)
            };
        }

        static void Add(string name, params BaseNode[] nodes)
        {
            Script script = new Script();
            script.NodeList.AddRange(nodes);
            AGXManager.Instance.AddScript(name, script);
        }
    }
}
