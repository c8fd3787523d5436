/*
 * Runs one level of play. Enter builds the level, During advances it once per frame, Draw renders
 * it through several off-screen render targets, and OverrideGetNext leaves it. Enter clears script
 * and AI state left from earlier play, loads the map, and spawns the captain and three privates at
 * the map's start position. During splits each frame into a death-and-restart branch, a paused
 * scanner branch and a live branch, where scripts, AI, map, camera and weapon collisions are
 * updated. Pause state lives in the static fields bPaused and bPauseMenu, so it outlives any
 * single instance, and ScannerLevel carries the scanner fade from During into Draw. Draw renders a
 * depth pass for outlines, draws the world into renderTarget2, composites it into renderTarget3
 * with outlines and overlays, optionally blurs and distorts it, and then draws the HUD layers to
 * the back buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using KiloWatt.Base.Physics;
using AGX;
using Privates.AGXNodes;
using PrivatesDLL;
using PrivatesScripts;
using IxvaZa.States;
using IxvaZa.UI;
using IxvaZa.Utility;
using IxvaZa.Particles;
using IxvaZa.Collision;
using IxvaZa.Debug;
using IxvaZa.Audio;
using IxvaZa.Map;
using IxvaZa.Graphics;
using IxvaZa.Control;
using IxvaZa.Entities;

namespace Privates.States
{
    class IngameState : State
    {
        /// <summary>
        /// Set to true in Enter and cleared by the first During call that gets past the
        /// death-screen branch.
        /// </summary>
        private bool bFirstUpdate = true;
        /// <summary>
        /// One generator shared by lice wave spawning, ambient particle spawns, blaster sampling,
        /// particle jitter in AddRandom and the choice of noise frame in Draw.
        /// </summary>
        private readonly Random rand = new Random();
        /// <summary>
        /// Static, so it keeps its value across IngameState instances. It is true while the scanner
        /// overlay is up and also whenever the pause menu is open, because During forces it on
        /// while bPauseMenu is set. While it is true, During skips scripts, AI, map and camera
        /// updates and the weapon collision passes.
        /// </summary>
        public static bool bPaused = false;
        /// <summary>
        /// Marks that the scanner pause is being dismissed. During clears bPaused only once
        /// ScannerBlendTimer expires, and while this is set ScannerLevel counts down as 1 - Delta
        /// instead of up.
        /// </summary>
        public bool bUnpausing;
        /// <summary>
        /// Enter sets it to 1000 ms until start and 2000 ms until expire and starts it. Draw covers
        /// the whole screen with black at alpha 1 - Delta, so the level fades in from black as the
        /// timer advances.
        /// </summary>
        public StopwatchTimer FadeoutTimer = new StopwatchTimer();
        /// <summary>
        /// Vertical position of the scanner's moving bar, as a fraction of screen height. It
        /// advances 0.0006 on each paused frame and wraps from above 1 to -0.2, so the bar, which
        /// is 0.2 screens tall, enters again from just above the top edge.
        /// </summary>
        public float ScanlineY;
        /// <summary>
        /// Static flag that During sets to true on every live frame and drops to false when the
        /// camera is not in intro mode and the map holds 80 or more objects.
        /// </summary>
        public static bool CreatingSpermTest;
        /// <summary>
        /// Copied from the map manager on each live frame. It drives the frame lights, bloom
        /// saturation, ambient light, background alpha and which background layers are drawn.
        /// </summary>
        public float LightLevel = 1;
        /// <summary>
        /// Blend of the scanner overlay, from 0 to 1. It is 0 on every live frame. While the
        /// scanner pause is active it follows ScannerBlendTimer.Delta, rising as the pause opens
        /// and falling as it closes. Draw treats any value above 0 as "scanner visible".
        /// </summary>
        public float ScannerLevel;
        /// <summary>
        /// Manual timer restarted with 500 ms on every pause toggle. Its Delta feeds ScannerLevel,
        /// and its expiry ends the unpause fade.
        /// </summary>
        public Timer ScannerBlendTimer = new Timer();
        /// <summary>
        /// Mouse button state from the previous death-screen frame. A click restarts only when the
        /// button was up on the frame before. It starts as true, so a button already held when the
        /// death screen appears must be released and pressed again.
        /// </summary>
        bool ClickedLast = true;
        /// <summary>
        /// Gates blaster hit checks. It is started with 36 ms while idle and restarted after every
        /// blaster sample pass.
        /// </summary>
        public Timer BlasterBulletTimer = new Timer();
        /// <summary>
        /// Snapshot of BlasterBulletTimer.Expired, taken once per frame before any soldier is
        /// checked. A hit restarts the timer part way through the loop, and the snapshot lets the
        /// captain and every private in that frame all see the same value.
        /// </summary>
        private bool bBlasterExpired;
        /// <summary>
        /// Index from 0 to 7 of the noise texture that Draw overlays. It is rerolled once every
        /// five frames.
        /// </summary>
        int use;
        /// <summary>
        /// Frame counter that cycles 1, 2, 3, 4, 0 in Draw. The noise texture is rerolled when it
        /// reaches 4.
        /// </summary>
        int x;
        /// <summary>
        /// Map name passed to level setup, tweakables, map loading and script creation.
        /// </summary>
        public string Map;
        /// <summary>
        /// True while the Escape pause menu is open. While it is set, During forces bPaused on and
        /// skips the scanner update, and Draw skips the scanner passes.
        /// </summary>
        private static bool bPauseMenu = false;
        private PrivatesGame Game;
        /// <summary>
        /// Up and down phases of 200 ms each, restarted in During whenever the timer has expired.
        /// Draw maps its Delta through SmoothStep(-4, 4), so the crosshair grows and shrinks by up
        /// to 4 pixels on each side.
        /// </summary>
        public UpDownTimer CrosshairTimer = new UpDownTimer();

        /// <summary>
        /// Taken from the asset manager's sprite batch in Enter. Draw and the scanner helpers use
        /// it, so Enter must run before the first Draw.
        /// </summary>
        public GraphicsDevice GraphicsDevice;
        /// <summary>
        /// Pause-time scanner overlay. During collects enemies into it when the pause opens and
        /// updates it while paused. Draw uses it for the spinny render, the boxes and the
        /// pre-scanlines.
        /// </summary>
        private Scanner Scanner = new Scanner();
        /// <summary>
        /// Refreshed from the game options at the start of every Draw. During reads the value left
        /// by the last Draw to decide whether to boost saturation.
        /// </summary>
        private bool bDoOutlines = true;

        /// <summary>
        /// Depth offset added to both tiled backgrounds. During sets it to -20 on level 3 and to 0
        /// on every other level.
        /// </summary>
        float altZ;
        /// <summary>
        /// Horizontal parallax offset recomputed by DoParallax from the captain's X position.
        /// </summary>
        public float Para;
        /// <summary>
        /// Horizontal distortion wobble. Draw recomputes it each frame that the captain's
        /// MentallyIll value is above zero.
        /// </summary>
        private float xsin;
        private float ysin;

        /// <summary>
        /// Only stores the game and the map name. All loading waits until Enter.
        /// </summary>
        public IngameState(PrivatesGame game, string map)
        {
            Game = game;
            this.Map = map;
        }

        /// <summary>
        /// Builds the level from scratch. The captain must exist before AddPrivatesToLevel, because
        /// every private is created with the captain. The map is loaded before the captain is
        /// added, and SetUpLevels.Setup runs after that. Positions are applied after Setup, and the
        /// map is updated once before the level's scripts are created.
        /// </summary>
        public override StateAction Enter(GameTime gameTime)
        {
            // Deletes a leftover temp.blah file. Any exception from the check or the delete is
            // swallowed, so entering the level never fails because of it.
            try
            {
                if (File.Exists("temp.blah"))
                {
                    File.Delete("temp.blah");
                }
            }
            catch (Exception)
            {
            }

            // Adds the shared level object to the map manager's Serializables list on every entry.
            IxvaZa.Map.Manager.Instance.Serializables.Add(
    SetUpLevels.levels
    );

            // Only menu1 is checked. menu3 is assumed to be set whenever menu1 is, and both are
            // paused so the menu music stops during play.
            if (MainMenuState.menu1 != null)
            {
                MainMenuState.menu1.Pause();
                MainMenuState.menu3.Pause();
            }

            // Clears AI, script and post-process state from any earlier run, so no script or
            // off-screen entity carries over into this level.
            AIDirector.Instance.OffscreenEntities.Clear();

            AGXManager.Instance.StopAllScripts(null);
            AGXManager.Instance.RunningScripts.Clear();
            AGXManager.Instance.ToAddRunningScripts.Clear();
            AGXManager.Instance.PostProcessList.Clear();
            AGXManager.ScriptMap.Clear();

            // Rebuilds the pause menu. Item order matters, because During treats SelectedIndex 0
            // as Continue and any other index as Exit.
            SplatRenderer.Instance.PauseMenu.Items.Clear();
            SplatRenderer.Instance.PauseMenu.DefaultFont = IxvaZa.Assets.Manager.Instance.GetFont("MainMenuFont4");
            SplatRenderer.Instance.PauseMenu.Add(new SuperMenuTextItem(
                "Continue",
                Color.Black, new Color(165, 33, 95),
                Color.Black,
                4
                ));
            SplatRenderer.Instance.PauseMenu.Add(new SuperMenuTextItem(
                "Exit",
                Color.Black, new Color(165, 33, 95),
                Color.Black,
                4
                ));

            // Level initialisation and tweakables are set from the map name before the tile
            // definitions and the map itself load.
            SetUpLevels.SetupInit(Map);

            PrivatesScripts.PrivatesScripts.SetTweakablesForLevel(Map);

            // The timer is configured here but not started until the end of Enter, after all
            // loading, so the fade begins from the finished scene.
            FadeoutTimer.MillisecondsUntilStart = 1000;
            FadeoutTimer.MillisecondsUntilExpire = 2000;

            bFirstUpdate = true;
            // Cached for Draw. Every render-target switch in this class goes through this device.
            GraphicsDevice = IxvaZa.Assets.Manager.Instance.SpriteBatch.GraphicsDevice;

            PrivatesGame.Bloom.Enabled = true;
            PrivatesGame.Bloom.Visible = true;

            // The tile definitions are loaded before LoadMap.
            LevelSchemes.Instance.LoadFromTileDefs("Content/TileDefs.zcd");

            IxvaZa.Map.Manager.Instance.LoadMap(this.Map);

            GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            //Create and add the player
            PrivatesHelper.Captain = Captain.Create();
            IxvaZa.Map.Manager.Instance.AddObject(PrivatesHelper.Captain);
            IxvaZa.Graphics.Camera.Instance.Reset();
            IxvaZa.Graphics.Camera.Instance.Follow = Captain.Get();

            SetUpLevels.Setup(this.Map);

            // The rank counter is reset before the three privates are created.
            Private.RankCount = 0;
            PrivatesHelper.Privates.Clear();
            AddPrivatesToLevel();
            Sperm.CreateTemplates();

            //Place the player at the start of the level
            PrivatesHelper.Captain.Position.X = IxvaZa.Map.Manager.Instance.StartPos.X;
            PrivatesHelper.Captain.Position.Y = IxvaZa.Map.Manager.Instance.StartPos.Y;
            // Each private starts on the same start position as the captain and is added to the
            // map here, because AddPrivatesToLevel only builds the list.
            foreach (var item in PrivatesHelper.Privates)
            {
                item.Position.X = IxvaZa.Map.Manager.Instance.StartPos.X;
                item.Position.Y = IxvaZa.Map.Manager.Instance.StartPos.Y;

                IxvaZa.Map.Manager.Instance.AddObject(item);
            }

            // The camera is snapped to the start position so the first frame does not pan in from
            // elsewhere.
            Camera.Instance.Position.X = IxvaZa.Map.Manager.Instance.StartPos.X;
            Camera.Instance.Position.Y = IxvaZa.Map.Manager.Instance.StartPos.Y;
            // Pending additions are applied, then the camera follows object 0 of the map list and
            // the map is updated once before the level scripts are created.
            IxvaZa.Map.Manager.Instance.AddRemoveUpdate();
            IxvaZa.Graphics.Camera.Instance.Follow = IxvaZa.Map.Manager.Instance.GetObject(0);
            IxvaZa.Map.Manager.Instance.Update(gameTime);
            PrivatesScripts.PrivatesScripts.CreateScriptsForLevel(this.Map);

            // Background, lice, egg and weather setup all come after the map and its objects
            // exist.
            IxvaZa.Graphics.Manager.Instance.InitBackground(GraphicsDevice);

            Lice.CreateInstances();

            Egg.CreateInstances();

            AIDirector.Instance.SetupWeather();

            FadeoutTimer.Start();

            // All six listed music categories start at zero volume.
            AudioManager.Instance.GetCategory("Action2").SetVolume(0);
            AudioManager.Instance.GetCategory("Horror").SetVolume(0);
            AudioManager.Instance.GetCategory("Standard").SetVolume(0);
            AudioManager.Instance.GetCategory("Action").SetVolume(0);
            AudioManager.Instance.GetCategory("Suspense").SetVolume(0);
            AudioManager.Instance.GetCategory("Trippy").SetVolume(0);

            // The subtitle setting is copied from the game options on every level entry.
            SayNode.DoSubtitles = PrivatesGame.GameOptions.Subtitles;
            return base.Enter(gameTime);
        }

        /// <summary>
        /// Appends three new privates, each created with the current captain, to
        /// PrivatesHelper.Privates. Callers clear the list first and add the privates to the map
        /// themselves.
        /// </summary>
        private void AddPrivatesToLevel()
        {
            PrivatesHelper.Privates.Add(Private.Create(PrivatesHelper.Captain));
            PrivatesHelper.Privates.Add(Private.Create(PrivatesHelper.Captain));
            PrivatesHelper.Privates.Add(Private.Create(PrivatesHelper.Captain));
        }

        /// <summary>
        /// Spawns nSize lice on one randomly chosen side of the captain, 30 units left or right,
        /// with X and Y jitter of -6 to 5 and a further +18 on Y. Each one is set to chase, plays
        /// its walk animation, is snapped to the nearest floor and added to the map. Example:
        /// captain at (100, 50), left side, jitter (+2, -3) gives (72, 65) before the floor snap.
        /// An nSize of 0 or less spawns nothing.
        /// </summary>
        private void CreateSpermWave(int nSize)
        {
            bool Left = rand.Next(2) == 0;
            for (int i = 0; i < nSize; i++)
            {
                Lice lice = Lice.Create();
                lice.Position.Y = Captain.Get().Position.Y;
                lice.Position.X = Captain.Get().Position.X;
                if (Left == true)
                {
                    lice.Position.X -= 30;
                }
                else
                {
                    lice.Position.X += 30;
                }
                lice.Position.X += rand.Next(12) - 6;
                lice.Position.Y += rand.Next(12) - 6;
                lice.Position.Y += 18;
                lice.State = LiceState.Chase;
                lice.Instance.PlayAnim("Walk");
                lice.PlaceOnClosestYFloor(lice.Position.X);
                IxvaZa.Map.Manager.Instance.AddObject(lice);

            }
        }

        /// <summary>
        /// Advances one frame. It returns Exit when the pause menu chooses Exit or the level
        /// completes, and Stay otherwise. The order is: pause menu, chatter flag, paused audio,
        /// particles, then the death screen (which returns early). After that come the pause
        /// toggles, then either the live update or the scanner fade, then Escape handling, then the
        /// level and score updates, and finally the completion check.
        /// </summary>
        public override StateAction During(GameTime gameTime)
        {
            // PausedUpdate also runs when the window is inactive or the death message is showing.
            // An inactive window alone does not set bPaused, so the live branch below still runs
            // in that case.
            if (bPaused || !Game.IsActive || Captain.Get().DoneDeadMessage == true)
            {
                IxvaZa.Map.Manager.Instance.PausedUpdate(gameTime);
            }
            if (!bPaused)
            {
                PrivatesGame.Bloom.Enabled = true;
                PrivatesGame.Bloom.Visible = true;
            }

            // The renderer's copy of the menu flag is refreshed on every frame, whether or not the
            // menu is open.
            SplatRenderer.Instance.bPauseMenu = bPauseMenu;

            if (bPauseMenu)
            {
                SplatRenderer.Instance.PauseMenu.Update(gameTime);
                SplatRenderer.Instance.PauseMenu.timer.Update(gameTime);

                // HasSelected is cleared at once, so one selection acts only once. Index 0 closes
                // the menu and clears both pause flags without a scanner fade, and any other index
                // leaves the state.
                if (SplatRenderer.Instance.PauseMenu.HasSelected)
                {
                    SplatRenderer.Instance.PauseMenu.HasSelected = false;
                    if (SplatRenderer.Instance.PauseMenu.SelectedIndex == 0)
                    {
                        bPauseMenu = false;
                        bPaused = false;
                        PrivatesGame.Bloom.Visible = true;
                    }
                    else
                        return StateAction.Exit;
                }
            }


            // Chatter is allowed only when no running script holds a SayNode. The check looks at
            // every node in each script's list, not only at nodes currently in progress.
            SetUpLevels.bAllowChatter = true;
            foreach (Script s in AGXManager.Instance.RunningScripts)
            {
                foreach (BaseNode n in s.NodeList)
                {
                    if (n is SayNode)
                    {
                        SetUpLevels.bAllowChatter = false;
                    }
                }
            }


            // The water is paused under either flag, so it freezes both in the scanner and in the
            // pause menu.
            if (SetUpLevels.water != null)
            {
                SetUpLevels.water.bPaused = bPaused || bPauseMenu;
            }


            if (bPauseMenu)
            {
                SplatRenderer.Instance.PauseMenuSlideTimer.Update(gameTime);
            }




            // Scanner pause only, not the pause menu: the scanner timers advance, the enemy sound
            // categories are muted, and the blaster cues of the captain and of each of the
            // captain's privates are paused.
            if (bPaused && !bPauseMenu)
            {
                this.ScannerBlendTimer.Update(gameTime);
                this.Scanner.Timer.Update(gameTime);
                this.Scanner.pulseAlpha.ManualUpdate(gameTime);
                AIDirector.Instance.spermCategory.SetVolume(0);
                AIDirector.Instance.clammyCategory.SetVolume(0);
                if (Captain.Get().blasterCue != null)
                {
                    Captain.Get().blasterCue.Pause();

                }
                foreach (var p in Captain.Get().Privates)
                {
                    if (p.blasterCue != null)
                    {
                        p.blasterCue.Pause();
                    }
                }
            }

            // End-of-level score and every particle system are updated on all frames, paused or
            // not.
            EndLevelScore.Instance.Update(gameTime);

            foreach (ParticleSystem item in IxvaZa.Graphics.Manager.Instance.ParticleSystems)
            {
                item.Update(gameTime);
            }

            // Death screen. Scripts keep running and every frame returns Stay, so the rest of
            // During is skipped until the player restarts with Enter, Space or a fresh left click.
            if (Captain.Get().DoneDeadMessage == true)
            {
                AGXManager.Instance.Update();
                KeyboardState state = Keyboard.GetState();
                // ClickedLast must be false, so a mouse restart needs a press that begins while
                // the death screen is up.
                if (state.IsKeyDown(Keys.Enter) || state.IsKeyDown(Keys.Space) || (ClickedLast == false && Mouse.GetState().LeftButton == ButtonState.Pressed))
                {
                    // Restart in place: default-category audio stops, the egg count is reset, and
                    // the object list is rebuilt with a new captain first and the privates after
                    // it, before ReadStream runs.
                    AudioManager.Instance.GetCategory("Default").Stop(AudioStopOptions.Immediate);
                    Egg.EggCount = 0;
                    IxvaZa.Map.Manager.Instance.ObjectList.Clear();
                    PrivatesHelper.Privates.Clear();
                    PrivatesHelper.Captain = Captain.Create();
                    IxvaZa.Map.Manager.Instance.ObjectList.Add(PrivatesHelper.Captain);
                    Private.RankCount = 0;

                    // When the scanner pause was open at death, the usual unpause fade is started.
                    // bPaused is then cleared outright further down.
                    if (bPaused == true && !bPauseMenu)
                    {
                        bUnpausing = true;
                        AIDirector.Instance.EndDipMusic(-1, .0f, 2000);
                        ScannerBlendTimer.MillisecondsUntilExpire = 500;
                        ScannerBlendTimer.StartManual();
                        ScannerLevel = 0;
                    }

                    // The list is cleared a second time, then three new privates are created for
                    // the new captain.
                    PrivatesHelper.Privates.Clear();
                    AddPrivatesToLevel();
                    AGXManager.Instance.RunningScripts.Clear();
                    AGXManager.Instance.ToAddRunningScripts.Clear();
                    AGXManager.Instance.ToRemoveRunningScripts.Clear();
                    AGXManager.Instance.PostProcessList.Clear();
                    SplatRenderer.Instance.SplatTextList.Clear();
                    InGameScore.Instance.bFirstUpdate = true;
                    foreach (var item in PrivatesHelper.Privates)
                    {
                        IxvaZa.Map.Manager.Instance.ObjectList.Add(item);
                    }


                    // ReadStream runs only after the new captain and privates are in the object
                    // list.
                    IxvaZa.Map.Manager.Instance.ReadStream();
                    bPaused = false;
                    IxvaZa.Graphics.Camera.Instance.Reset();
                    IxvaZa.Graphics.Camera.Instance.Follow = Captain.Get();
                    // The camera is placed at the start position at Z 12.5 and follows the new
                    // captain.
                    IxvaZa.Graphics.Camera.Instance.Position = new Vector3(IxvaZa.Map.Manager.Instance.StartPos, 12.5f);
                    PrivatesHelper.Captain.Position.X = IxvaZa.Map.Manager.Instance.StartPos.X;
                    PrivatesHelper.Captain.Position.Y = IxvaZa.Map.Manager.Instance.StartPos.Y;
                    // Each character is unlocked and its blended animations are cleared. Anim is
                    // set to "LastBlend" before Idle is played with a 0.1 blend.
                    PrivatesHelper.Captain.Instance.Locked = false;
                    PrivatesHelper.Captain.Instance.Blender.blendedAnimations_.Clear();
                    PrivatesHelper.Captain.Instance.Anim = "LastBlend";
                    PrivatesHelper.Captain.Instance.PlayAnim("Idle", .1f);

                    foreach (var item in PrivatesHelper.Privates)
                    {
                        item.Position.X = PrivatesHelper.Captain.Position.X;
                        item.Position.Y = PrivatesHelper.Captain.Position.Y;
                    }

                    // The positions are set again in this loop, together with the same animation
                    // reset that the captain received.
                    foreach (var item in PrivatesHelper.Privates)
                    {
                        item.Position.X = PrivatesHelper.Captain.Position.X;
                        item.Position.Y = PrivatesHelper.Captain.Position.Y;

                        item.Instance.Locked = false;
                        item.Instance.Anim = "LastBlend";
                        item.Instance.Blender.blendedAnimations_.Clear();
                        item.Instance.PlayAnim("Idle", .1f);
                    }

                    // Removes privates from the end until NumPrivatesAfterLoad remain, shrinking
                    // the helper list, the map's object list and the captain's own Privates list
                    // together. Example: 3 privates and NumPrivatesAfterLoad 1 means two removals.
                    // A value of 3 or more removes nothing.
                    while (PrivatesHelper.Privates.Count > Captain.Get().NumPrivatesAfterLoad)
                    {
                        IxvaZa.Map.Manager.Instance.ObjectList.Remove(PrivatesHelper.Privates[PrivatesHelper.Privates.Count - 1]);
                        PrivatesHelper.Privates.RemoveAt(PrivatesHelper.Privates.Count - 1);
                        Captain.Get().Privates.RemoveAt(Captain.Get().Privates.Count - 1);
                    }

                    // Within this one frame, the captain and each private are updated 120 times
                    // with the same gameTime, and Idle is forced again after every step. Their
                    // first drawn frame therefore comes after those steps.
                    for (int i = 0; i < 120; i++)
                    {
                        Captain.Get().Update(gameTime);
                        PrivatesHelper.Captain.Instance.Anim = "LastBlend";
                        PrivatesHelper.Captain.Instance.PlayAnim("Idle", .1f);
                        foreach (var item in PrivatesHelper.Privates)
                        {
                            item.Update(gameTime);
                            item.Instance.Anim = "LastBlend";
                            item.Instance.PlayAnim("Idle", .1f);
                        }
                    }

                    return StateAction.Stay;
                }
                // Records the button state so the next death-screen frame can tell a new press
                // from a held one.
                if (Mouse.GetState().LeftButton == ButtonState.Pressed)
                    ClickedLast = true;
                else ClickedLast = false;
                return StateAction.Stay;
            }

            if (SetUpLevels.Level == 3)
            {
                altZ = -20;
            }
            else
            {
                altZ = 0;
            }

            // The crosshair pulse restarts whenever it expires, or if it was never started.
            if ((CrosshairTimer.Expired || !CrosshairTimer.Started))
            {
                CrosshairTimer.MillisecondsUntilUp = 200;
                CrosshairTimer.MillisecondsUntilDown = 200;
                CrosshairTimer.Start();
            }

            // Splats are drawn only while the scanner overlay is fully off.
            if (ScannerLevel == 0)
                SplatRenderer.Instance.DoDraw = true;
            else
                SplatRenderer.Instance.DoDraw = false;

            if (!bPaused)
            {
                Lice.UpdateInstances(gameTime);
            }

            // Advanced on every frame that gets past the death screen, so the 500 ms fade runs in
            // both directions.
            ScannerBlendTimer.Update(gameTime);


            if (bFirstUpdate)
            {
                bFirstUpdate = false;
            }

            // Level code can request an unpause. The flag is consumed here and starts the same 500
            // ms fade-out as the pause button.
            if (SetUpLevels.ForceUnpause)
            {
                SetUpLevels.ForceUnpause = false;

                bUnpausing = true;
                AIDirector.Instance.EndDipMusic(-1, .0f, 2000);
                ScannerBlendTimer.MillisecondsUntilExpire = 500;
                ScannerBlendTimer.StartManual();
                ScannerLevel = 0;
            }

            // The pause button or SetUpLevels.ForcePause toggles the scanner. If the game is not
            // paused, it pauses, scans in, collects enemies and dips the music to 0.3 over 2000
            // ms. If it is paused without the menu, it begins unpausing. In every case the blend
            // timer restarts at 500 ms and ScannerLevel drops to 0.
            if (IxvaZa.Control.Manager.Get().Systems[0].Pressed(ControlSystemButtons.Pause) || SetUpLevels.ForcePause)
            {
                bUnpausing = false;
                if (bPaused == false)
                {
                    bPaused = true;
                    Scanner.ScannerStage = ScannerStage.ScanIn;
                    Scanner.CollectEnemies();
                    AIDirector.Instance.DipMusic(-1, .3f, 2000);
                }
                else if (bPauseMenu == false)
                {
                    bUnpausing = true;
                    AIDirector.Instance.EndDipMusic(-1, .0f, 2000);
                }

                ScannerBlendTimer.MillisecondsUntilExpire = 500;
                ScannerBlendTimer.StartManual();
                ScannerLevel = 0;
            }

            // bPaused clears only after the 500 ms blend expires, so gameplay resumes once the
            // scanner has faded out.
            if (bUnpausing)
            {
                if (ScannerBlendTimer.Expired)
                {
                    bPaused = false;
                }
            }

            // An open pause menu always implies bPaused.
            if (bPauseMenu && !bPaused)
            {
                bPaused = true;
            }


            // Scanner, music dip and ambient sound updates happen only in the scanner pause, not
            // in the pause menu.
            if ((bPaused && !bPauseMenu))
            {
                UpdateScanner(gameTime, bUnpausing);

                AIDirector.Instance.MusicDipTimer.Update(gameTime);

                AIDirector.Instance.UpdateAmbient(gameTime);
            }

            if ((!bPaused))
            {
                // Scripts are held back while the camera is in intro mode.
                if (IxvaZa.Graphics.Camera.Instance.Mode != CameraMode.Intro)
                {
                    AGXManager.Instance.Update();
                }


                LightLevel = IxvaZa.Map.Manager.Instance.LightLevel;

                Sperm.UpdateTemplates(gameTime);

                AIDirector.Instance.Update(gameTime);

                // Level 0: on about 1 frame in 8, one particle is added to particle system 11. Its
                // X is the captain's X plus rand.Next(6000) - 3000 divided by 100, giving -30 to
                // 29.99. Its Y is 22 to 27 below the captain, its Z is -18, and its upward speed
                // is 2 to 5.
                if (rand.Next(8) == 0 && SetUpLevels.Level == 0)
                {
                    Vector3 pos = new Vector3(Captain.Get().Position, -18);
                    pos.X += (rand.Next(6000) - (3000)) / 100f;
                    pos.Y -= (22 + rand.Next(6));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[11].AddParticle(pos, new Vector3(0, rand.Next(4) + 2, 0));
                }

                // Level 3: on about half of all frames a Gas particle spawns. Its X is pushed out
                // by five times the camera-to-captain gap, then jittered by ±30. Example:
                // PrefPosition.X 104 and captain X 100 give dis 20, so the source X is 120. Its Y
                // is 12 to 17 below the captain and its upward speed is 1 or 2.
                if (rand.Next(2) == 0 && SetUpLevels.Level == 3)
                {
                    float dis = IxvaZa.Graphics.Camera.Instance.PrefPosition.X - Captain.Get().Position.X;
                    dis *= 5;
                    float pos = dis + Captain.Get().Position.X;
                    Vector2 src = new Vector2(pos, Captain.Get().Position.Y);
                    Vector3 pos3 = new Vector3(src, -18);
                    pos3.X += (rand.Next(6000) - (3000)) / 100f;
                    pos3.Y -= (12 + rand.Next(6));
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Gas].AddParticle(pos3, new Vector3(0, rand.Next(2) + 1, 0));
                }


                // The flag ends the frame true unless the camera is outside intro mode and the map
                // already holds 80 or more objects.
                CreatingSpermTest = true;
                if (IxvaZa.Graphics.Camera.Instance.Mode != CameraMode.Intro)
                {
                    if (CreatingSpermTest == false || IxvaZa.Map.Manager.Instance.GetObjectCount() >= 80)
                    {
                        CreatingSpermTest = false;
                    }
                }
                // Frame lights are rebuilt from empty on every live frame.
                IxvaZa.Map.Manager.Instance.LightsForFrame.Clear();


                AIDirector.Instance.SetSoundAmbient(LightLevel);


                // Above half light, two directional lights are added. Their colour is
                // (L-0.5)*(2.2, 2, 2)*0.18. Example: L 1 gives (0.198, 0.18, 0.18). The first
                // light gets double that, (0.396, 0.36, 0.36). The second gets Z +0.35, (0.198,
                // 0.18, 0.53). Particle system 11 is hidden and Gas is shown.
                if (LightLevel > .5f)
                {
                    Vector3 Dir1 = new Vector3(-.5f, .8f, .6f);
                    Vector3 Dir2 = new Vector3(-.1f, .3f, -.6f);

                    Dir1.Normalize();
                    Dir2.Normalize();
                    Vector3 color = new Vector3((LightLevel - .5f) * 2.2f, (LightLevel - .5f) * 2f, (LightLevel - .5f) * 2f);
                    color *= .18f;
                    IxvaZa.Map.Manager.Instance.LightsForFrame.Add(new FrameLight(Vector3.Zero, Dir1, color * 2, 2, 30));
                    color.Z += .35f;
                    IxvaZa.Map.Manager.Instance.LightsForFrame.Add(new FrameLight(Vector3.Zero, Dir2, color, 2, 30));

                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[11].Alpha = 0;
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Gas].Alpha = 1;
                }
                else
                {
                    // At half light or below, particle system 11 fades in as 1 - 2L. Example: L
                    // 0.2 gives alpha 0.6, and L 0.5 gives 0.
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Gas].Alpha = 1;
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[11].Alpha = 1 - (LightLevel * 2);
                }

                // The map and camera update before collisions, so the hit tests use this frame's
                // positions. DoCollision is called here only for Herpes and Yeast.
                IxvaZa.Map.Manager.Instance.Update(gameTime);
                IxvaZa.Graphics.Camera.Instance.Update(gameTime);

                DoBeamCollision(gameTime);

                DoBlasterCollision(gameTime);

                DoCollision(gameTime, AmmoType.Herpes);
                DoCollision(gameTime, AmmoType.Yeast);

                // Every live Cough particle emits four CoughSmoke particles each frame.
                // Their X velocity is -0.5 to 0.9 and Y velocity 0.5 to 1.45.
                for (int i = 0; i < IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Cough].settings.MaxParticles; i++)
                {
                    // Every slot up to MaxParticles is visited, not only the live count. Inactive
                    // slots are skipped by the Active check.
                    IHasPosition particle = IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Cough].Get(i);
                    if (particle.Active)
                    {
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.CoughSmoke].AddParticle(particle.Pos, new Vector3((float)rand.Next(-10, 20) / 20f, (float)rand.Next(10, 30) / 20f, 0));
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.CoughSmoke].AddParticle(particle.Pos, new Vector3((float)rand.Next(-10, 20) / 20f, (float)rand.Next(10, 30) / 20f, 0));
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.CoughSmoke].AddParticle(particle.Pos, new Vector3((float)rand.Next(-10, 20) / 20f, (float)rand.Next(10, 30) / 20f, 0));
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.CoughSmoke].AddParticle(particle.Pos, new Vector3((float)rand.Next(-10, 20) / 20f, (float)rand.Next(10, 30) / 20f, 0));
                    }
                }


                // ScannerLevel is held at 0 on live frames, which keeps splats, crosshair and
                // distortion enabled.
                ScannerLevel = 0;

                // Darker scenes get more saturation. L 1 gives base 0.9 and bloom 1.0. L 0 gives
                // 1.3 and 1.4. With outlines off, both are multiplied by 1.5.
                PrivatesGame.Bloom.Settings.BaseSaturation = (1 - LightLevel) * .4f + .9f;
                PrivatesGame.Bloom.Settings.BloomSaturation = (1 - LightLevel) * .4f + 1f;

                if (bDoOutlines == false)
                {
                    PrivatesGame.Bloom.Settings.BaseSaturation *= 1.5f;
                    PrivatesGame.Bloom.Settings.BloomSaturation *= 1.5f;
                }


            }
            else
            {
                ScanlineY += .0006f;
                if (ScanlineY > 1)
                {
                    ScanlineY = -.2f;
                }


                // While the scanner opens, ScannerLevel rises with the blend timer, and while it
                // closes it falls as 1 - Delta. With the pause menu open it keeps its last value.
                if (bPaused == true && bUnpausing == false && bPauseMenu == false)
                    ScannerLevel = ScannerBlendTimer.Delta;
                else if (bPaused == true && bUnpausing == true && bPauseMenu == false)
                    ScannerLevel = 1 - (ScannerBlendTimer.Delta);

            }

            // Escape does nothing while scripts set BlockSkip. In the scanner pause it starts the
            // unpause fade. The second check cannot also fire on the same frame, because bPaused
            // is still true after the first.
            if (Keyboard.GetState().IsKeyDown(Keys.Escape) && AGXManager.Instance.BlockSkip == false)
            {
                if (bPauseMenu == false && bPaused == true)
                {
                    AIDirector.Instance.EndDipMusic(-1, .0f, 2000);
                    ScannerBlendTimer.MillisecondsUntilExpire = 500;
                    ScannerBlendTimer.StartManual();
                    ScannerLevel = 0;
                    bUnpausing = true;
                }
                // Opening the pause menu hides bloom, sets both flags and starts a 200 ms slide.
                // SkipDebounce holds it back so an Escape used to skip a script does not also open
                // the menu.
                if (bPauseMenu == false && bPaused == false && AGXManager.Instance.SkipDebounce == false)
                {
                    PrivatesGame.Bloom.Visible = false;
                    bPaused = true;
                    bPauseMenu = true;
                    SplatRenderer.Instance.PauseMenuSlideTimer.MillisecondsUntilExpire = 200;
                    SplatRenderer.Instance.PauseMenuSlideTimer.Start();
                }
            }


            // Level logic and the in-game score advance only when not paused.
            if (!bPaused)
            {
                SetUpLevels.Update(gameTime);
                InGameScore.Instance.Update(gameTime);
            }

            // On completion a level unlocks another by index: 0 unlocks 1, 1 unlocks 2, 2 unlocks
            // 4 and 3 unlocks 3. The high score is replaced only when strictly beaten, the level
            // data is saved, and the state exits.
            if (SetUpLevels.bComplete)
            {
                if (SetUpLevels.Level == 0)
                {
                    SetUpLevels.LevelUnlocked[1] = true;
                }
                if (SetUpLevels.Level == 1)
                {
                    SetUpLevels.LevelUnlocked[2] = true;
                }
                if (SetUpLevels.Level == 2)
                {
                    SetUpLevels.LevelUnlocked[4] = true;
                }
                if (SetUpLevels.Level == 3)
                {
                    SetUpLevels.LevelUnlocked[3] = true;
                }

                if (EndLevelScore.Instance.Score[(int)EndLevelScoreType.Main] > SetUpLevels.HighScore[SetUpLevels.Level])
                {
                    SetUpLevels.HighScore[SetUpLevels.Level] = EndLevelScore.Instance.Score[(int)EndLevelScoreType.Main];
                }

                SetUpLevels.SaveLevelData();

                return StateAction.Exit;
            }

            // Not reached on death-screen frames or on frames that return Exit earlier.
            AttainmentManager.Instance.Update(gameTime);

            return StateAction.Stay;
        }

        /// <summary>
        /// Returns the box spanned by a point and the point plus its velocity, with Z widened to
        /// ±1000 so only X and Y matter. Example: Pos (5, 2) and Velocity (-3, 4) give Min (2, 2,
        /// -1000) and Max (5, 6, 1000).
        /// </summary>
        BoundingBox VelocityToBounds(Vector2 Pos, Vector2 Velocity)
        {
            BoundingBox box = new BoundingBox();
            Vector2 a = Pos;
            Vector2 b = Pos + Velocity;
            if (a.X < b.X)
            {
                box.Min.X = a.X;
                box.Max.X = b.X;
            }
            else
            {
                box.Min.X = b.X;
                box.Max.X = a.X;
            }
            if (a.Y < b.Y)
            {
                box.Min.Y = a.Y;
                box.Max.Y = b.Y;
            }
            else
            {
                box.Min.Y = b.Y;
                box.Max.Y = a.Y;
            }
            box.Min.Z = -1000;
            box.Max.Z = 1000;
            return box;
        }

        /// <summary>
        /// The anti-bacterial beam's shots are a set of points, not particles. Every shootable entity whose X/Y
        /// bounds contain a point is hit, so one point can hit several overlapping entities.
        /// </summary>
        public void DoBeamCollision(GameTime time, BaseSoldier soldier)
        {
            // Only a soldier that is firing the AntiBac ammo type is checked.
            if (soldier.bStartFiring == false)
                return;
            if (soldier.AmmoType != AmmoType.AntiBac)
                return;

            // The cost is the number of beam points times the number of map objects, and every
            // point is tested against every object.
            foreach (Vector3 vDir in soldier.BeamPoints)
            {
                for (int i = 0; i < IxvaZa.Map.Manager.Instance.GetObjectCount(); i++)
                {
                    // The "as" result is used without a null check, so every map object is assumed
                    // to be a BaseGameEntity.
                    BaseGameEntity p = IxvaZa.Map.Manager.Instance.GetObject(i) as BaseGameEntity;
                    if (p.IsShootable == false)
                        continue;
                    AABB b = p.Bounds;
                    // The Z range is widened so containment depends on X and Y alone.
                    b.Lo.Z = -10000;
                    b.Hi.Z = 10000;

                    if (b.Contains(vDir))
                    {
                        p.Shot(vDir, soldier.AmmoType);
                    }
                }
            }


        }

        /// <summary>
        /// Checks the captain's beam first, then the beam of each private in the captain's Privates
        /// list.
        /// </summary>
        public void DoBeamCollision(GameTime time)
        {
            DoBeamCollision(time, Captain.Get());
            foreach (Private p in Captain.Get().Privates)
            {
                DoBeamCollision(time, p);
            }

        }
        public void DoBlasterCollision(GameTime time)
        {
            // Read once, before any soldier, because a hit restarts the timer part way through the
            // loop.
            bBlasterExpired = BlasterBulletTimer.Expired;
            DoBlasterCollision(time, Captain.Get());
            foreach (Private p in Captain.Get().Privates)
            {
                DoBlasterCollision(time, p);
            }
        }

        /// <summary>
        /// While the snapshot says expired, a firing blaster soldier walks a sample point from
        /// GunPos towards GunPos + GunDir*20 and shoots the first shootable entity whose X/Y bounds
        /// contain it. After that hit or a miss, the timer restarts. While not expired, it only
        /// starts an idle timer with 36 ms.
        /// </summary>
        private void DoBlasterCollision(GameTime time, BaseSoldier soldier)
        {
            if (bBlasterExpired)
            {
                if (soldier.AmmoType != AmmoType.TelvetroBlaster)
                    return;
                if (soldier.bStartFiring == false)
                    return;
                {
                    // Hit bursts go to particle system 2.
                    int iEmitter = 2;

                    float fBulletSpeed = 20;
                    Vector2 GunDir = new Vector2(soldier.GunDir.X, soldier.GunDir.Y);
                    Vector2 GunPos = new Vector2(soldier.GunPos.X, soldier.GunPos.Y);
                    Vector2 End = GunPos + (GunDir * fBulletSpeed);
                    Vector2 CurrentTarget = GunPos;
                    float dxz;
                    float sx = .01f;
                    dxz = 0;


                    {
                        float miny = 1f;
                        float maxy = 1f;

                        if (maxy < miny && maxy >= 0)
                            miny = maxy;
                        if (miny < 0)
                            miny = 1;


                        // The starting fraction is offset randomly by 0.005, about 0.00333, about
                        // 0.00667 or nothing, so consecutive shots sample slightly different
                        // points.
                        switch (rand.Next(4))
                        {
                            case 0:
                                dxz += sx / 2f;
                                break;
                            case 1:
                                dxz += sx / 3f;
                                break;
                            case 2:
                                dxz += sx - (sx / 3);
                                break;
                        }

                        // Steps the fraction by 0.01 up to 1, giving about 100 samples. With a
                        // unit GunDir they are 0.2 units apart. The sample point is moved after
                        // each object test, so within a pass the first object is checked at the
                        // previous step's point and the rest at the current one.
                        while (dxz <= miny)
                        {
                            for (int i = 0; i < IxvaZa.Map.Manager.Instance.GetObjectCount(); i++)
                            {
                                BaseGameEntity p = IxvaZa.Map.Manager.Instance.GetObject(i) as BaseGameEntity;
                                if (p.IsShootable)
                                {
                                    AABB b = p.Bounds;
                                    b.Lo.Z = -10000;
                                    b.Hi.Z = 10000;

                                    if (b.Contains(new Vector3(CurrentTarget, 0)))
                                    {
                                        // The first hit ends the whole check for this soldier
                                        // through the return below, so one blaster pass shoots at
                                        // most one entity.
                                        p.Shot(new Vector3(CurrentTarget, 0), soldier.AmmoType);

                                        {
                                            BlasterBulletTimer.Start();

                                            Vector2 i2 = CurrentTarget;
                                            float z = 0;
                                            // 40 iterations of 6 calls add 240 particles, each
                                            // jittered by -0.2 to about +0.2 on every axis.
                                            for (int i22 = 0; i22 < 40; i22++)
                                            {
                                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                            }
                                            return;
                                        }
                                    }
                                }
                                CurrentTarget = Vector2.Lerp(GunPos, End, dxz);
                            }

                            dxz += sx;
                        }
                        if (miny < 1)
                        {
                            Vector2 i2 = Vector2.Lerp(GunPos, End, miny);
                            float z = 0;
                            for (int i22 = 0; i22 < 40; i22++)
                            {
                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                                IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].AddParticle(AddRandom(new Vector3(i2, z), .4f), new Vector3(0));
                            }
                        }
                    }
                    // A miss also restarts the timer, so the next pass waits for it to expire
                    // again.
                    BlasterBulletTimer.Start();
                }
            }
            else
            {
                // Only a timer that is not running is reconfigured, so a running delay is not
                // restarted on every frame.
                if (BlasterBulletTimer.Running == false)
                {
                    BlasterBulletTimer.MillisecondsUntilExpire = 36;
                    BlasterBulletTimer.Start();
                }
            }
        }
        /// <summary>
        /// Each listed ammo type maps to its own particle system index. The beam and the blaster
        /// return here because they are resolved by point checks elsewhere, not as flying
        /// particles.
        /// </summary>
        public void DoCollision(GameTime time, AmmoType AmmoType)
        {
            // Any ammo type not listed below, such as AntiViral, reads particle system 0.
            int iEmitter = 0;

            if (AmmoType == AmmoType.AntiBac)
                return;

            if (AmmoType == AmmoType.TelvetroBlaster)
                return;

            if (AmmoType == AmmoType.Yeast)
            {
                iEmitter = 5;
            }
            else if (AmmoType == AmmoType.Herpes)
            {
                iEmitter = 4;
            }
            else if (AmmoType == AmmoType.Caulk)
            {
                iEmitter = 13;
            }
            else if (AmmoType == AmmoType.Acid)
            {
                iEmitter = 16;
            }


            // The slot count is read once, before the loop.
            int count = IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].Count;
            for (int i = 0; i < count; i++)
            {
                IHasPosition particle = IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].Get(i);
                if (particle.Active == false)
                    continue;
                // smallestDelta starts at 10000, and the nearest terrain hit wins.
                Ground hit = null;
                float smallestDelta = 10000;
                Vector2 HitLoc = Vector2.Zero;

                // The swept box covers the particle's motion this step and is passed to every
                // ground test.
                BoundingBox box = VelocityToBounds(new Vector2(particle.Pos.X, particle.Pos.Y), new Vector2(particle.Vel.X, particle.Vel.Y));

                // Only untagged ground and walls count. The walls of an entry are tested only
                // while nothing has been hit yet, so after the first hit later walls are skipped
                // but later ground lists are still tested.
                foreach (IExtraGround e in IxvaZa.Map.Manager.Instance.ExtraGround)
                {
                    foreach (Ground g in e.GroundList)
                    {
                        if (String.IsNullOrEmpty(g.Tag))
                        {
                            hit = DoesParticleHitGround(particle, box, hit, ref smallestDelta, g, ref HitLoc);
                        }
                    }

                    if (hit == null)
                    {
                        foreach (Ground g in e.WallList)
                        {
                            if (String.IsNullOrEmpty(g.Tag))
                            {
                                hit = DoesParticleHitGround(particle, box, hit, ref smallestDelta, g, ref HitLoc);
                            }
                        }
                    }
                }

                // Static map objects are tested only when the extra ground found nothing.
                if (hit == null)
                {
                    foreach (StaticInstance item in IxvaZa.Map.Manager.Instance.AllStaticMapObjects)
                    {
                        hit = TestCollide(particle, box, item, ref smallestDelta, hit, ref HitLoc);
                    }
                }

                // A terrain hit removes the particle and bursts at the hit location. The entity
                // and bubble tests below are skipped.
                if (hit != null)
                {
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].Remove(i);
                    BulletHitParticle(particle, HitLoc, AmmoType);
                }
                else
                {
                    // Only the level-specific call is governed by this if. The block that follows
                    // runs for every particle that missed terrain.
                    if (particle.Active)
                        SetUpLevels.DoBulletCollision(IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter], i, particle, AmmoType);
                    {
                        Vector2 vecParticle = new Vector2(particle.Pos.X, particle.Pos.Y);

                        // Herpes rounds are tested against non-yeast herpes groups. Each bubble
                        // whose centre lies within 1.4 units in X/Y loses one life, and the
                        // particle is disabled. The bubble loop continues afterwards, so one
                        // particle can pop several bubbles on the same frame. A bubble at 0 lives
                        // or fewer scores 5.
                        if (AmmoType == AmmoType.Herpes && SetUpLevels.levels.DoHerpesHitDetection)
                        {
                            foreach (Herpes h in SetUpLevels.HerpesList)
                            {
                                if (h.bYeast == true)
                                    continue;
                                if (h.Bounds.Contains(particle.Pos) != ContainmentType.Disjoint)
                                {
                                    foreach (Herpes.HerpesBubble bubble in h.Bubbles)
                                    {
                                        Vector3 pos = h.worldMatrix.Translation + bubble.LocalPosition;
                                        Vector2 vecBubble = new Vector2(pos.X, pos.Y);
                                        float dis = (vecParticle - vecBubble).Length();

                                        if (dis < 1.4f)
                                        {
                                            BulletHitParticle(particle, new Vector2(particle.Pos.X, particle.Pos.Y), AmmoType.Herpes);
                                            bubble.Pop(1);
                                            IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].Disable(i);
                                            if (bubble.Lives <= 0)
                                            {
                                                InGameScore.Instance.AddScore(5);
                                                InGameScore.Instance.ScoreFloatyList.Add(new InGameScore.ScoreFloaty(5, bubble.LocalPosition + h.worldMatrix.Translation, Color.Red));

                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Yeast rounds are tested against yeast groups with a 1.0 radius. A bubble
                        // scores 20 only once Lives drops below zero, whereas herpes bubbles score
                        // at zero.
                        if (AmmoType == AmmoType.Yeast && SetUpLevels.levels.DoHerpesHitDetection)
                        {
                            foreach (Herpes h in SetUpLevels.HerpesList)
                            {
                                if (h.bYeast == false)
                                    continue;
                                if (h.Bounds.Contains(particle.Pos) != ContainmentType.Disjoint)
                                {
                                    foreach (Herpes.HerpesBubble bubble in h.Bubbles)
                                    {
                                        Vector3 pos = h.worldMatrix.Translation + bubble.LocalPosition;
                                        Vector2 vecBubble = new Vector2(pos.X, pos.Y);
                                        float dis = (vecParticle - vecBubble).Length();

                                        if (dis < 1f)
                                        {
                                            bubble.Pop(1);
                                            IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].Disable(i);
                                            BulletHitParticle(particle, new Vector2(particle.Pos.X, particle.Pos.Y), AmmoType.Yeast);

                                            if (bubble.Lives < 0)
                                            {
                                                InGameScore.Instance.AddScore(20);
                                                InGameScore.Instance.ScoreFloatyList.Add(new InGameScore.ScoreFloaty(20, bubble.LocalPosition + h.worldMatrix.Translation, Color.Green));

                                            }
                                        }
                                    }
                                }
                            }
                        }




                        // Every shootable entity whose X/Y bounds contain the particle gets a
                        // burst. The particle is removed only when Shot returns true, so a shot
                        // the entity rejects leaves the particle flying.
                        for (int g = 0; g < IxvaZa.Map.Manager.Instance.GetObjectCount(); g++)
                        {
                            BaseGameEntity p = IxvaZa.Map.Manager.Instance.GetObject(g) as BaseGameEntity;
                            if (p.IsShootable == false)
                                continue;
                            Vector3 p2 = particle.Pos;
                            p2.Z = 0;
                            AABB b = p.Bounds;
                            b.Lo.Z = -10000;
                            b.Hi.Z = 10000;

                            if (b.Contains(p2))
                            {
                                BulletHitParticle(particle, vecParticle, AmmoType);
                                if(p.Shot(p2, AmmoType))
                                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[iEmitter].Remove(i);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the incoming hit unchanged when the particle's ray misses the object's bounding
        /// box. Otherwise it tests the object's untagged ground and then its untagged walls,
        /// keeping the nearest hit.
        /// </summary>
        private Ground TestCollide(IHasPosition particle, BoundingBox box, StaticInstance item, ref float smallestDelta, Ground hit, ref Vector2 HitLoc)
        {
            Ray ray = new Ray(particle.Pos, particle.Vel);

            if (item.BoundingBox.Intersects(ray).HasValue == false)
                return hit;

            foreach (Ground g in item.Ground)
            {
                if (String.IsNullOrEmpty(g.Tag))
                {
                    hit = DoesParticleHitGround(particle, box, hit, ref smallestDelta, g, ref HitLoc);
                }
            }

            foreach (Ground g in item.Walls)
            {
                if (String.IsNullOrEmpty(g.Tag))
                {
                    hit = DoesParticleHitGround(particle, box, hit, ref smallestDelta, g, ref HitLoc);
                }
            }

            return hit;
        }
        /// <summary>
        /// Replaces the best hit only when this ground reports a strictly smaller delta, so ties
        /// keep the earlier hit. Example: with smallestDelta 3, a hit at 2.5 replaces HitLoc and
        /// the result, while a hit at 3 does not.
        /// </summary>
        private Ground DoesParticleHitGround(IHasPosition particle, BoundingBox box, Ground hit, ref float smallestDelta, Ground g, ref Vector2 HitLoc)
        {
            float delta = 10000;
            Vector2 tempLoc = Vector2.Zero;
            AABB bx = new AABB(box);
            bool b = g.TestCollide(particle, bx, ref tempLoc, ref delta);
            if (b)
            {
                if (delta < smallestDelta)
                {
                    HitLoc = tempLoc;
                    smallestDelta = delta;
                    hit = g;
                }
            }
            return hit;
        }

        /// <summary>
        /// Offsets each axis by a value in [-Max/2, Max/2). Example: Max 0.4 gives
        /// rand.Next(400)/1000, from 0 to 0.399, minus 0.2, so -0.2 to 0.199. A Max below 0.001
        /// gives Next(0), which returns 0 and so adds no jitter, and a negative Max throws.
        /// </summary>
        public Vector3 AddRandom(Vector3 Position, float Max)
        {
            Position.X += (rand.Next((int)(Max * 1000)) / 1000f) - Max / 2f;
            Position.Y += (rand.Next((int)(Max * 1000)) / 1000f) - Max / 2f;
            Position.Z += (rand.Next((int)(Max * 1000)) / 1000f) - Max / 2f;
            return Position;
        }

        private void BulletHitParticle(IHasPosition particle, Vector2 HitLoc, AmmoType AmmoType)
        {
            // System 2 is the default and is kept for TelvetroBlaster. AntiViral and Caulk use 7,
            // Herpes 8 and Yeast 9, and AntiViral also plays its impact sound.
            int particleNum = 2;
            if (AmmoType == AmmoType.TelvetroBlaster)
            {
            }
            else if (AmmoType == AmmoType.AntiViral)
            {
                particleNum = 7;
                AudioManager.Instance.PlaySound("GUN_av_impact_flesh");
            }
            else if (AmmoType == AmmoType.Yeast)
            {
                particleNum = 9;
            }
            else if (AmmoType == AmmoType.Herpes)
            {
                particleNum = 8;
            }
            else if (AmmoType == AmmoType.Caulk)
            {
                particleNum = 7;
            }

            float z = particle.Pos.Z;
            // 240 particles burst at the hit location, at the particle's own depth.
            for (int i = 0; i < 40; i++)
            {
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[particleNum].AddParticle(AddRandom(new Vector3(HitLoc, z), .4f), new Vector3(0));
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[particleNum].AddParticle(AddRandom(new Vector3(HitLoc, z), .4f), new Vector3(0));
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[particleNum].AddParticle(AddRandom(new Vector3(HitLoc, z), .4f), new Vector3(0));
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[particleNum].AddParticle(AddRandom(new Vector3(HitLoc, z), .4f), new Vector3(0));
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[particleNum].AddParticle(AddRandom(new Vector3(HitLoc, z), .4f), new Vector3(0));
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[particleNum].AddParticle(AddRandom(new Vector3(HitLoc, z), .4f), new Vector3(0));
            }

        }

        public void CreateBlackoutBackground()
        {
        }

        /// <summary>
        /// Alpha is 1 - 2L, clamped at 0, and the method returns at half light or brighter. Off
        /// level 2, any positive alpha becomes 1. With Shader2 the map's alpha adjustment is added
        /// and the result is doubled on level 2, with no upper clamp. Otherwise it is clamped to 1
        /// and drawn with a normal map.
        /// </summary>
        public void CreateCellBackground(float ZOff)
        {
            float fAlpha = LightLevel * 2;
            fAlpha = 1 - fAlpha;
            if (fAlpha < 0)
                fAlpha = 0;
            if (fAlpha == 0)
                return;

            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AmbientLightColor = new Vector3(.3f, .2f, .2f);

            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.basicEffect.LightEnabled = true;


            int pixelWidth = 40;
            int numTiles = 26;
            float tileScaleX = 1;
            float tileScaleY = 1;


            Texture2D backDif2 = IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_CellDiffuse");
            Texture2D backDif = IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_CellDif2");
            Texture2D backNor = IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_CellNorm");

            // Level 2 swaps in its own textures and sets StaticInstance.TexAltOverride, which this
            // method never resets.
            if (SetUpLevels.Level == 2)
            {
                backNor = IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_IntestineBump");
                backDif2 = IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_IntestineDiffuse");
                backDif = IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_IntestineDiffuse");
            }

            if (SetUpLevels.Level == 2)
            {
                StaticInstance.TexAltOverride = true;
            }

            if (fAlpha > 0 && SetUpLevels.Level != 2)
            {
                fAlpha = 1;
            }

            if (IxvaZa.Graphics.Manager.Instance.Shader2)
            {
                fAlpha += IxvaZa.Map.Manager.Instance.BackgroundAlphaAlter;
                if (SetUpLevels.Level == 2)
                {
                    fAlpha *= 2;
                    IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AmbientLightColor = new Vector3(.1f, .1f, .1f);
                }
                IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.Begin(PrimitiveType.TriangleList, backDif, null, null, fAlpha, true);
            }
            else
            {
                fAlpha += IxvaZa.Map.Manager.Instance.BackgroundAlphaAlter;
                if (fAlpha > 1)
                    fAlpha = 1;

                IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.Begin(PrimitiveType.TriangleList, backDif2, null, backNor, fAlpha, true);
            }

            // The grid starts 350 units left of and below the captain, snapped to a multiple of
            // 20. Example: captain (437, 112) gives (87, -238), which snaps to (80, -220), because
            // C# remainder keeps the sign and negative values snap towards zero.
            Vector2 Start = new Vector2((Captain.Get().Position - new Vector2(350, 350)).X, (Captain.Get().Position - new Vector2(350, 350)).Y);
            Start.X = (int)Start.X;
            Start.Y = (int)Start.Y;
            Start.X = Start.X - (Start.X % (pixelWidth / 2));
            Start.Y = Start.Y - (Start.Y % (pixelWidth / 2));

            float xx = Start.X;
            float yy = Start.Y;

            Vector2 TexCoord = Vector2.Zero;
            Vector2 TexGrow = new Vector2(tileScaleX, tileScaleY);

            // Draws 26 by 26 quads, each 20 units wide, at Z -13 + altZ + ZOff. Texture
            // coordinates grow by one per tile, from 0 to 26, so the texture repeats per quad only
            // if the sampler wraps.
            for (int x = 0; x < numTiles; x++)
            {
                for (int y = 0; y < numTiles; y++)
                {
                    DoQuad(new Vector2(xx, yy), -13 + altZ + ZOff, new Vector2(pixelWidth / 2, pixelWidth / 2), TexCoord, TexCoord + TexGrow);

                    TexCoord.Y += tileScaleY;
                    yy += pixelWidth / 2;
                }

                TexCoord.X += tileScaleX;
                TexCoord.Y = 0;
                xx += pixelWidth / 2;
                yy = Start.Y;
            }

            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.End();
        }

        /// <summary>
        /// Emits two triangles with the same winding, p4-p2-p1 and p3-p4-p1. p1 is the top-left
        /// corner, and Size.Y extends towards negative Y. This overload uses Pos unchanged and
        /// fixed 0-1 UVs.
        /// </summary>
        public void DoQuad(Vector3 Pos, Vector2 Size)
        {
            Vector3 p1 = Pos;
            Vector3 p2 = p1 + new Vector3(Size.X, 0, 0);
            Vector3 p3 = p1 + new Vector3(0, -Size.Y, 0);
            Vector3 p4 = p1 + new Vector3(Size.X, -Size.Y, 0);
            Vector3 normal = new Vector3(0, 0, 1);
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p4, Color.White, normal, new Vector2(1, 1));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p2, Color.White, normal, new Vector2(1, 0));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p1, Color.White, normal, new Vector2(0, 0));

            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p3, Color.White, normal, new Vector2(0, 1));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p4, Color.White, normal, new Vector2(1, 1));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p1, Color.White, normal, new Vector2(0, 0));
        }

        /// <summary>
        /// Same quad, but Pos is raised by 5 on Y and Z is fixed at -7.
        /// </summary>
        public void DoQuad(Vector2 Pos, Vector2 Size)
        {
            Pos.Y += 5;
            Vector3 p1 = new Vector3(Pos, -7);
            Vector3 p2 = p1 + new Vector3(Size.X, 0, 0);
            Vector3 p3 = p1 + new Vector3(0, -Size.Y, 0);
            Vector3 p4 = p1 + new Vector3(Size.X, -Size.Y, 0);
            Vector3 normal = new Vector3(0, 0, 1);
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p4, Color.White, normal, new Vector2(1, 1));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p2, Color.White, normal, new Vector2(1, 0));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p1, Color.White, normal, new Vector2(0, 0));

            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p3, Color.White, normal, new Vector2(0, 1));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p4, Color.White, normal, new Vector2(1, 1));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p1, Color.White, normal, new Vector2(0, 0));
        }

        /// <summary>
        /// Same quad at depth Z, raised by 5 on Y, with UVStart at p1 and UVEnd at p4. Both
        /// background grids use this overload.
        /// </summary>
        public void DoQuad(Vector2 Pos, float Z, Vector2 Size, Vector2 UVStart, Vector2 UVEnd)
        {
            Pos.Y += 5;
            Vector3 p1 = new Vector3(Pos, Z);
            Vector3 p2 = p1 + new Vector3(Size.X, 0, 0);
            Vector3 p3 = p1 + new Vector3(0, -Size.Y, 0);
            Vector3 p4 = p1 + new Vector3(Size.X, -Size.Y, 0);
            Vector3 normal = new Vector3(0, 0, 1);
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p4, Color.White, normal, new Vector2(UVEnd.X, UVEnd.Y));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p2, Color.White, normal, new Vector2(UVEnd.X, UVStart.Y));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p1, Color.White, normal, new Vector2(UVStart.X, UVStart.Y));

            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p3, Color.White, normal, new Vector2(UVStart.X, UVEnd.Y));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p4, Color.White, normal, new Vector2(UVEnd.X, UVEnd.Y));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p1, Color.White, normal, new Vector2(UVStart.X, UVStart.Y));
        }
        /// <summary>
        /// Three-dimensional position with the same 5-unit Y raise and caller-supplied UVs.
        /// </summary>
        public void DoQuad(Vector3 Pos, Vector2 Size, Vector2 UVStart, Vector2 UVEnd)
        {
            Pos.Y += 5;
            Vector3 p1 = Pos;
            Vector3 p2 = p1 + new Vector3(Size.X, 0, 0);
            Vector3 p3 = p1 + new Vector3(0, -Size.Y, 0);
            Vector3 p4 = p1 + new Vector3(Size.X, -Size.Y, 0);
            Vector3 normal = new Vector3(0, 0, 1);
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p4, Color.White, normal, new Vector2(UVEnd.X, UVEnd.Y));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p2, Color.White, normal, new Vector2(UVEnd.X, UVStart.Y));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p1, Color.White, normal, new Vector2(UVStart.X, UVStart.Y));

            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p3, Color.White, normal, new Vector2(UVStart.X, UVEnd.Y));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p4, Color.White, normal, new Vector2(UVEnd.X, UVEnd.Y));
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.AddVertex(p1, Color.White, normal, new Vector2(UVStart.X, UVStart.Y));
        }
        public void CreateBlankBackground(float ZOff)
        {
            // Alpha is 1 - max(L - 0.2, 0), clamped at 0. Example: L 1 gives 0.2, and L 0.1 gives
            // 1.
            float fAlpha = LightLevel - .2f;

            if (fAlpha < 0)
                fAlpha = 0;
            fAlpha = 1 - fAlpha;
            if (fAlpha < 0)
                fAlpha = 0;
            // The flag check comes after the alpha maths, so a disabled blank background returns
            // without touching DoBackground.
            if (SetUpLevels.EnableBlankBackground == false)
                return;
            if (fAlpha == 0)
                return;
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.basicEffect.LightEnabled = false;


            const int pixelWidth = 320;
            const int numTiles = 8;
            const float tileScaleX = 1;
            const float tileScaleY = 1;

            // With Shader2, any light below 0.8 makes the layer fully opaque. Otherwise the map's
            // alpha adjustment is added and the result is clamped to 1.
            if (IxvaZa.Graphics.Manager.Instance.Shader2)
            {
                if (LightLevel < .8f)
                    fAlpha = 1;
                IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.Begin(PrimitiveType.TriangleList, IxvaZa.Assets.Manager.Instance.GetTexture("Purp"), null, null, fAlpha, true);
            }
            else
            {
                fAlpha += IxvaZa.Map.Manager.Instance.BackgroundAlphaAlter;
                if (fAlpha > 1)
                    fAlpha = 1;
                IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.Begin(PrimitiveType.TriangleList, IxvaZa.Assets.Manager.Instance.GetTexture("Purp"), null, null, fAlpha, true);
            }


            // Once the layer is fully opaque, the map is told to stop drawing its own background.
            if (fAlpha == 1)
            {
                IxvaZa.Map.Manager.Instance.DoBackground = false;
            }
            else
            {
                IxvaZa.Map.Manager.Instance.DoBackground = true;
            }

            // Same snapping as the cell grid but to multiples of 160. It draws 8 by 8 quads at Z
            // -40 + altZ + ZOff.
            Vector2 Start = new Vector2((Captain.Get().Position - new Vector2(350, 350)).X, (Captain.Get().Position - new Vector2(350, 350)).Y);
            Start.X = (int)Start.X;
            Start.Y = (int)Start.Y;
            Start.X = Start.X - (Start.X % (pixelWidth / 2));
            Start.Y = Start.Y - (Start.Y % (pixelWidth / 2));

            float xx = Start.X;
            float yy = Start.Y;

            Vector2 TexCoord = Vector2.Zero;
            Vector2 TexGrow = new Vector2(tileScaleX, tileScaleY);

            for (int x = 0; x < numTiles; x++)
            {
                for (int y = 0; y < numTiles; y++)
                {
                    DoQuad(new Vector2(xx, yy), -40 + altZ + ZOff, new Vector2(pixelWidth / 2, pixelWidth / 2), TexCoord, TexCoord + TexGrow);

                    TexCoord.Y += tileScaleY;
                    yy += pixelWidth / 2;
                }

                TexCoord.X += tileScaleX;
                TexCoord.Y = 0;
                xx += pixelWidth / 2;
                yy = Start.Y;
            }

            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.End();
        }

        /// <summary>
        /// Each stage renders off-screen first. The outline depth pass goes to renderTarget and the
        /// world to renderTarget2. They are combined into renderTarget3, which may be blurred back
        /// through renderTarget2. The result is drawn to the back buffer with the HUD on top.
        /// PreDraw only clears the screen to opaque black and returns.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime, Stage stage)
        {
            bDoOutlines = PrivatesGame.GameOptions.Outlines;

            if (stage == Stage.PreDraw)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(0, 0, spriteBatch.GraphicsDevice.PresentationParameters.BackBufferWidth, spriteBatch.GraphicsDevice.PresentationParameters.BackBufferHeight), new Color(0, 0, 0, 1f));
                spriteBatch.End();

                return;
            }

            // The scanner spinny is rendered before any scene target is bound.
            if (ScannerLevel > 0)
            {
                Scanner.DrawSpinnyToRenderTarget(gameTime);

            }

            GraphicsDevice.SetRenderTarget(0, Game.renderTarget);



            // Ambient light moves from (0.2, 0.2, 0.21) towards (0.2, 0.2, 0.34) as light rises,
            // then is scaled by 0.7, or by 0.49 with Shader2. Example: L 1 without Shader2 gives
            // (0.14, 0.14, 0.238). ZeroAmbient zeroes it and sets a character ambient bonus
            // instead.
            IxvaZa.Map.Manager.Instance.AmbientLight = Vector3.Lerp(new Vector3(.2f,.2f,.21f), new Vector3(.2f, .2f, .34f), LightLevel);
            if (IxvaZa.Graphics.Manager.Instance.Shader2)
            {
                IxvaZa.Map.Manager.Instance.AmbientLight *= .7f;
            }
            if (SetUpLevels.ZeroAmbient)
            {
                IxvaZa.Map.Manager.Instance.AmbientLight = Vector3.Zero;
                IxvaZa.Map.Manager.Instance.CharacterAmbientBonus = new Vector3(.2f, .18f, .18f);
            }
            IxvaZa.Map.Manager.Instance.AmbientLight *= .7f;

            GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            // Opaque blending for the depth pass.
            GraphicsDevice.RenderState.SourceBlend = Blend.One;
            GraphicsDevice.RenderState.DestinationBlend = Blend.Zero;
            GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;


            #region Draw Depth map for outline effect
            // Renders the map objects without map geometry and without lighting into renderTarget,
            // then keeps the result as SceneTexture. The outline shader later reads it as its
            // "Tex" input.
            if (bDoOutlines)
            {
                IxvaZa.Graphics.Manager.Instance.UseLighting = false;
                IxvaZa.Graphics.Manager.Instance.DrawDepth = false;

                // Draw the scene to a render target
                GraphicsDevice.SetRenderTarget(0, Game.renderTarget);
                GraphicsDevice.DepthStencilBuffer = Game.buffer1;
                GraphicsDevice.Clear(Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
                IxvaZa.Map.Manager.Instance.DrawMap = false;
                IxvaZa.Map.Manager.Instance.Draw(gameTime);
                SetUpLevels.DrawOutlined(gameTime);

                GraphicsDevice.SetRenderTarget(0, null);
                Game.SceneTexture = Game.renderTarget.GetTexture();
            }
            else
            {
                GraphicsDevice.DepthStencilBuffer = Game.buffer1;
            }

            #endregion

            #region Draw Game World To Render Target

            // The world pass clears to black, then draws a full-screen background chosen by
            // SetUpLevels.Level. Example: level 0 gives "Background/Background_01". When the map
            // manager reports level 3, Background_01 is used instead.
            GraphicsDevice.SetRenderTarget(0, Game.renderTarget2);
            GraphicsDevice.Clear(new Color((byte)0, (byte)0, (byte)0));


            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            if (IxvaZa.Map.Manager.Instance.Level != 3)
            {
                spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/Background_0" + (SetUpLevels.Level + 1).ToString()), new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), Color.White);
            }
            else
            {
                spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/Background_01"), new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), Color.White);
            }

            // The parallax layers share the background's sprite batch, so they are drawn over it
            // and behind the world.
            if ((IxvaZa.Map.Manager.Instance.Level == 3) || (IxvaZa.Map.Manager.Instance.Level == 2))
            {
                DoParallax(spriteBatch);
            }
            spriteBatch.End();

            // Alpha blending for everything drawn in the world pass.
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            IxvaZa.Graphics.Manager.Instance.UseLighting = true;
            IxvaZa.Graphics.Manager.Instance.DrawDepth = false;
            IxvaZa.Map.Manager.Instance.DrawMap = true;

            CreateBlackoutBackground();

            // The map's own background is drawn only in bright scenes, at light 0.8 or above, or
            // on level 1.
            if ((LightLevel >= .8f)
                || (SetUpLevels.Level == 1)
                )
            {
                IxvaZa.Map.Manager.Instance.DrawBackground(gameTime);
            }




            // This faint light at the captain is in the list only for the background and
            // behind-wall particle draws, until the Clear below.
            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.ExtraLights.Add(new FrameLight(Captain.Get().Instance.Position, Vector3.Zero, new Vector3(.1f, .1f, .1f) * .2f, 0, 256));

            // On every level other than 1 and 3, the blank layer goes down first, then particles
            // flagged behind the wall background, then the cell layer in front of them.
            if (SetUpLevels.Level != 1 &&
                SetUpLevels.Level != 3)
            {
                CreateBlankBackground(0);
            }

            foreach (ParticleSystem item in IxvaZa.Graphics.Manager.Instance.ParticleSystems)
            {
                if (item.bBehindWallBackground)
                    item.Draw(gameTime);

            }

            if (SetUpLevels.Level != 1 &&
    SetUpLevels.Level != 3)
            {
                CreateCellBackground(0);
            }






            IxvaZa.Graphics.PrimitiveBatch3D.primitiveBatch.ExtraLights.Clear();


            // Map, level, graphics manager, debug and outlined draws all go into renderTarget2 in
            // this order, before the front particles and DrawLast.
            IxvaZa.Graphics.Manager.Instance.bOutlines = bDoOutlines;
            IxvaZa.Map.Manager.Instance.Draw(gameTime);


            SetUpLevels.Draw(gameTime);

            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            IxvaZa.Graphics.Manager.Instance.Draw(gameTime);

            DebugDrawer.Instance.Draw(gameTime);


            SetUpLevels.DrawOutlined(gameTime);

            foreach (ParticleSystem item in IxvaZa.Graphics.Manager.Instance.ParticleSystems)
            {
                // Systems flagged bBehindGamePlane are not drawn here.
                if ((item.bBehindGamePlane == false) && (item.bBehindWallBackground == false))
                    item.Draw(gameTime);
            }

            IxvaZa.Map.Manager.Instance.DrawLast(gameTime);




            // The scanner pass reads renderTarget2 and draws it back blurred into the same target,
            // so it must come after all world drawing.
            if (bPaused == true && !bPauseMenu)
            {
                DrawScanner(spriteBatch, gameTime);
            }



            #endregion

            #region Draw Game World From Render Target To Back Buffer
            // Draw the scene from the render target, to the backbuffer
            GraphicsDevice.SetRenderTarget(0, null);

            // The world pass result is taken as SceneTexture2 for the composite.
            Game.SceneTexture2 = Game.renderTarget2.GetTexture();

            {
                // Composites into renderTarget3. With outlines on, the outline shader combines
                // SceneTexture2 with the depth pass. Its colour is (0.5, 0.6, 0.8) times
                // ScannerLevel, so it is zero on live frames and turns bluish as the scanner
                // opens.
                if (bDoOutlines)
                {
                    GraphicsDevice.SetRenderTarget(0, Game.renderTarget3);
                    spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                    Game.effectPostOutline.CurrentTechnique = Game.effectPostOutline.Techniques["PostOutline"];
                    Game.effectPostOutline.Begin();
                    Game.effectPostOutline.CurrentTechnique.Passes[0].Begin();

                    Vector3 outlineColor = new Vector3(.5f, .6f, .8f);
                    outlineColor *= ScannerLevel;

                    Game.effectPostOutline.Parameters["OutlineColor"].SetValue(outlineColor);
                    Game.effectPostOutline.Parameters["Thickness"].SetValue(.5f);
                    Game.effectPostOutline.Parameters["Threshold"].SetValue(1.5f);

                    Game.effectPostOutline.Parameters["Width"].SetValue(Game.OffscreenWidth);
                    Game.effectPostOutline.Parameters["Height"].SetValue(Game.OffscreenHeight);

                    Game.effectPostOutline.Parameters["Cutoff"].SetValue(.3f);
                    Game.effectPostOutline.Parameters["fade"].SetValue(true);

                    Game.effectPostOutline.Parameters["Tex"].SetValue(Game.SceneTexture);
                    Game.effectPostOutline.Parameters["Alpha"].SetValue(1f);
                    spriteBatch.Draw(Game.SceneTexture2, new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), Color.White);

                    Game.effectPostOutline.CurrentTechnique.Passes[0].End();
                    Game.effectPostOutline.End();
                    spriteBatch.End();
                }
                else
                {
                    GraphicsDevice.SetRenderTarget(0, Game.renderTarget3);
                    spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                    spriteBatch.Draw(Game.SceneTexture2, new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), Color.White);
                    spriteBatch.End();
                }
            // Scanner boxes are drawn after the outline composite so they are not outlined
            // themselves.
            if (bPaused == true && !bPauseMenu)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                Scanner.DrawBoxesAfterOutline(spriteBatch, gameTime);
                spriteBatch.End();
            }


            // The damage overlay appears below LoseHatHealth with alpha 1 - Health/LoseHatHealth.
            // Example: Health 25 and LoseHatHealth 100 give 0.75.
            if (Captain.Get().Health < Captain.Get().LoseHatHealth)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Billboards/ScreenDamage"), new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), new Color(1, 1, 1, 1f - (Captain.Get().Health / Captain.Get().LoseHatHealth)));
                spriteBatch.End();
            }







            // Scanner borders appear at 70% of the scanner level.
            if (ScannerLevel > 0)
            {
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/04_Borders"), new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), new Color(1f, 1f, 1f, (float)ScannerLevel * .7f));
                spriteBatch.End();
            }


            GraphicsDevice.SetRenderTarget(0, null);
            GraphicsDevice.DepthStencilBuffer = Game.buffer2;








            #endregion

            // The composite result is kept as SceneTexture3. The blur below may replace it.
            Game.SceneTexture3 = Game.renderTarget3.GetTexture();

            {

                // Blur is at maximum while the end score shows. When MentallyIll is above 0 it is
                // scaled by MentallyIll times 0.1 instead. Example: MentallyIll 5 gives half of
                // maxBlurAmount.
                if (EndLevelScore.Instance.Enable || Captain.Get().MentallyIll > 0)
                {
                    PrivatesGame.blurAmount = 1 * Game.maxBlurAmount;
                    if (Captain.Get().MentallyIll > 0)
                    {
                        PrivatesGame.blurAmount = 1 * Game.maxBlurAmount * Captain.Get().MentallyIll *.1f ;
                    }
                    //Blur background using shaders
                    PrivatesGame.SetBlurEffectParameters(1.0f / (float)Game.OffscreenWidth, 1.0f / (float)Game.OffscreenHeight);

                }
                #region Draw Screen

                GraphicsDevice.DepthStencilBuffer = Game.buffer1;


                // The blur reuses renderTarget2 as scratch, then takes it as the new
                // SceneTexture3.
                if (EndLevelScore.Instance.Enable || Captain.Get().MentallyIll > 0)
                {
                    GraphicsDevice.SetRenderTarget(0, Game.renderTarget2);
                    GraphicsDevice.RenderState.AlphaBlendEnable = true;
                    GraphicsDevice.RenderState.DepthBufferEnable = true;

                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                    PrivatesGame.effectPostBlur.Begin();
                    PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].Begin();

                    spriteBatch.Draw(Game.SceneTexture3, new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), Color.White);

                    PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].End();
                    PrivatesGame.effectPostBlur.End();
                    spriteBatch.End();
                    GraphicsDevice.SetRenderTarget(0, null);
                    Game.SceneTexture3 = Game.renderTarget2.GetTexture();

                }

                #endregion

                GraphicsDevice.DepthStencilBuffer = Game.buffer2;
                spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);


                {
                    Rectangle rec;
                    MouseState curr = Mouse.GetState();
                    // With MentallyIll above 0 and the scanner off, the scene rectangle grows by
                    // MentallyIll*100 pixels per side plus a wobble of up to about
                    // ±30.8*MentallyIll pixels from sin and -cos over 13, times 400. Negative
                    // wobble shrinks it.
                    if (Captain.Get().MentallyIll > 0 && ScannerLevel == 0)
                    {
                        Game.effectDistort.CurrentTechnique = Game.effectDistort.Techniques["Distort"];

                        xsin = (float)(System.Math.Sin(gameTime.TotalGameTime.TotalMilliseconds * .005f)) / 13;
                        ysin = (float)(-System.Math.Cos(gameTime.TotalGameTime.TotalMilliseconds * .005f)) / 13;
                        xsin *= Captain.Get().MentallyIll;
                        ysin *= Captain.Get().MentallyIll;
                        rec = new Rectangle(0, 0, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight);
                        rec.Inflate((int)(Captain.Get().MentallyIll * 100), (int)(Captain.Get().MentallyIll * 100));
                        rec.Inflate((int)(xsin * 400), (int)(ysin * 400));


                        spriteBatch.Draw(Game.SceneTexture3, rec, Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(Game.SceneTexture3, new Rectangle(0, 0, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight), Color.White);
                    }

                    Texture2D noise = null;
                    // x runs 1, 2, 3, 4, 0, and use is rerolled when x is 4. use always stays
                    // within 0 to 7, so noise is set before the additive draw below.
                    x++;
                    if (x > 4)
                    {
                        x = 0;
                    }

                    if (x == 4)
                    {
                        use = rand.Next(8);
                    }
                    switch (use)
                    {
                        case 0:
                            noise = IxvaZa.Assets.Manager.Instance.GetTexture("ScreenEffects/Noise1");
                            break;
                        case 1:
                            noise = IxvaZa.Assets.Manager.Instance.GetTexture("ScreenEffects/Noise2");
                            break;
                        case 2:

                            noise = IxvaZa.Assets.Manager.Instance.GetTexture("ScreenEffects/Noise3");
                            break;
                        case 3:
                            noise = IxvaZa.Assets.Manager.Instance.GetTexture("ScreenEffects/Noise4");
                            break;
                        case 4:
                            noise = IxvaZa.Assets.Manager.Instance.GetTexture("ScreenEffects/Noise5");
                            break;
                        case 5:
                            noise = IxvaZa.Assets.Manager.Instance.GetTexture("ScreenEffects/Noise6");
                            break;
                        case 6:
                            noise = IxvaZa.Assets.Manager.Instance.GetTexture("ScreenEffects/Noise7");
                            break;
                        case 7:
                            noise = IxvaZa.Assets.Manager.Instance.GetTexture("ScreenEffects/Noise8");
                            break;
                        default:
                            break;
                    }

                    spriteBatch.End();
                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

                    SetUpLevels.FinalSceneDraw(spriteBatch);

                    spriteBatch.End();

                    // The in-game score is hidden whenever paused.
                    if (bPaused == false)
                    {
                        spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                        InGameScore.Instance.Draw(spriteBatch);
                        spriteBatch.End();
                    }

                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

                    // The crosshair is tinted by the captain's ammo type and is drawn only with
                    // the scanner off and no letterbox. Its rectangle uses the texture width for
                    // both sides, centred on the mouse, and grows by -4 to 4 pixels per side.
                    // Example: Delta 0.5 gives 0.
                    if (Captain.Get().Aiming)
                    {
                        Color CrosshairColor = Color.White;
                        if (Captain.Get().AmmoType == AmmoType.AntiViral)
                            CrosshairColor = new Color(244, 229, 20, 255);
                        else if (Captain.Get().AmmoType == AmmoType.TelvetroBlaster)
                            CrosshairColor = new Color(8, 219, 245, 255);
                        else if (Captain.Get().AmmoType == AmmoType.Yeast)
                            CrosshairColor = new Color(170, 249, 8, 255);
                        else if (Captain.Get().AmmoType == AmmoType.Herpes)
                            CrosshairColor = new Color(242, 91, 6, 255);
                        if (ScannerLevel == 0 && IxvaZa.Graphics.Manager.Instance.Letterbox == false)
                        {
                            Texture2D cross = IxvaZa.Assets.Manager.Instance.GetTexture("UI/Crosshair");
                            Rectangle rCross = new Rectangle((int)(curr.X - cross.Width / 2f), (int)(curr.Y - cross.Height / 2f), cross.Width, cross.Width);
                            float dis = MathHelper.SmoothStep(-4, 4, CrosshairTimer.Delta);
                            rCross.Inflate((int)Math.Round(dis), (int)Math.Round(dis));
                            spriteBatch.Draw(cross, rCross, CrosshairColor);
                        }
                    }



                    // The fade-in veil covers everything drawn so far, but not the letterbox,
                    // scripts, noise or attainments below.
                    spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(0, 0, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight), new Color(0, 0, 0, 1 - FadeoutTimer.Delta));
                    spriteBatch.End();


                    {
                        if (!bPaused && !bPauseMenu)
                        {


                            // Bars slide from 0 to 15% of the screen height while the letterbox is
                            // on, and back towards 0 after it turns off, while its timer still
                            // runs. Example: a 720-pixel screen gives 108. The bottom bar is
                            // always 108 tall but starts lower, so its excess falls off-screen.
                            if (IxvaZa.Graphics.Manager.Instance.Letterbox || IxvaZa.Graphics.Manager.Instance.TimeSinceLetterbox.Running)
                            {
                                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                                float dis = GraphicsDevice.PresentationParameters.BackBufferHeight * .15f;
                                float black = 0;
                                if (IxvaZa.Graphics.Manager.Instance.Letterbox)
                                    black = IxvaZa.Graphics.Manager.Instance.TimeSinceLetterbox.FloatSmoothStep(0, dis);
                                else
                                    black = IxvaZa.Graphics.Manager.Instance.TimeSinceLetterbox.FloatSmoothStep(dis, 0);
                                spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("blank"), new Rectangle(0, 0,
                                    GraphicsDevice.PresentationParameters.BackBufferWidth,
                                    (int)black), Color.Black);
                                spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("blank"), new Rectangle(0,
                                    GraphicsDevice.PresentationParameters.BackBufferHeight - (int)black,
                                    GraphicsDevice.PresentationParameters.BackBufferWidth, (int)dis), Color.Black);
                                spriteBatch.End();
                            }
                        }

                        // Script draws, the grey additive noise at 64 of 255 and attainments are
                        // the top layers, ahead of the base state's draw.
                        AGXManager.Instance.Draw();
                        spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                        spriteBatch.Draw(noise, new Rectangle(0, 0, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight), new Color((byte)64, (byte)64, (byte)64));
                        spriteBatch.End();

                        spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                        AttainmentManager.Instance.Draw(spriteBatch);
                        spriteBatch.End();



                        spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                        spriteBatch.End();



                        base.Draw(spriteBatch, gameTime, stage);

                    }
                }

            }
            }
        }


        /// <summary>
        /// Para is -3 times the captain's X, and Pos moves 2.5 times faster. Both wrap by the
        /// offscreen width, and each layer is drawn at its offset and one width to the left.
        /// Example: captain X 100 and width 1280 give Para -300 and Pos -750.
        /// </summary>
        private void DoParallax(SpriteBatch batch)
        {
            Para = -Captain.Get().Position.X;
            Para *= 3;

            float Pos = Para * 2.5f;
            Pos %= Game.OffscreenWidth;


            Para %= Game.OffscreenWidth;

            float endOpacity = 0;

            // On level 3, cave layers and the Gas particles appear only left of X -109.
            if (IxvaZa.Map.Manager.Instance.Level == 3)
            {
                float cutoff = -109;

                // On level 3 this overrides the Gas alpha that During assigns. The cave layers and
                // Gas appear only past the cutoff, at full opacity.
                IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Gas].Alpha = 0;

                if (Captain.Get().Position.X < cutoff)
                {
                    batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/Background_0" + (SetUpLevels.Level + 1).ToString()), new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), Color.White);
                    endOpacity = 1;
                    IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Gas].Alpha = endOpacity;

                    // The slower top layer covers the upper half of the screen. The faster layer
                    // covers the upper third and is drawn over it.
                    float topLevel = 1.0f / 2f;
                    topLevel *= Game.OffscreenHeight;

                    float bottomLevel = 1.0f / 3f;
                    bottomLevel *= Game.OffscreenHeight;

                    batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_CaveTop02"), new Rectangle((int)(Para - Game.OffscreenWidth), 0, Game.OffscreenWidth, (int)topLevel), new Color(1, 1, 1, endOpacity));

                    batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_CaveTop02"), new Rectangle((int)(Para), 0, Game.OffscreenWidth, (int)topLevel), new Color(1, 1, 1, endOpacity));

                    batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_CaveTop01"), new Rectangle((int)(Pos - Game.OffscreenWidth), 0, Game.OffscreenWidth, (int)bottomLevel), new Color(1, 1, 1, endOpacity));

                    batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_CaveTop01"), new Rectangle((int)Pos, 0, Game.OffscreenWidth, (int)bottomLevel), new Color(1, 1, 1, endOpacity));
                }

            }

            if (IxvaZa.Map.Manager.Instance.Level == 2)
            {
                // On level 2 the teeth layer covers the bottom two thirds at the slower parallax
                // offset.
                float bottomLevel = 2.0f / 3f;
                bottomLevel *= Game.OffscreenHeight;

                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_Teeth"), new Rectangle((int)Para, (int)(Game.OffscreenHeight - bottomLevel), Game.OffscreenWidth, (int)bottomLevel), Color.White);
                batch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/BkgTile_Teeth"), new Rectangle((int)(Para - Game.OffscreenWidth), (int)(Game.OffscreenHeight - bottomLevel), Game.OffscreenWidth, (int)bottomLevel), Color.White);



            }


            // The level's own parallax is drawn after the layers above, within the same sprite
            // batch.
            SetUpLevels.DoParallax(batch);
            return;



        }

        /// <summary>
        /// Forwards the frame to the scanner together with the bUnpausing field.
        /// </summary>
        public void UpdateScanner(GameTime time, bool unpausing)
        {
            Scanner.Update(time, bUnpausing);
        }

        /// <summary>
        /// The blur strength follows ScannerLevel. renderTarget2 is unbound so it can be read as a
        /// texture, then it is drawn back into the same target with the scanner effects.
        /// </summary>
        private void DrawScanner(SpriteBatch spriteBatch, GameTime gameTime)
        {
            PrivatesGame.blurAmount = ScannerLevel * Game.maxBlurAmount;
            //Blur background using shaders
            PrivatesGame.SetBlurEffectParameters(1.0f / (float)Game.OffscreenWidth, 1.0f / (float)Game.OffscreenHeight);


            GraphicsDevice.SetRenderTarget(0, null);

            Game.SceneTexture2 = Game.renderTarget2.GetTexture();

            DoScannerEffects(Game.renderTarget2, Game.SceneTexture2, spriteBatch, gameTime);
        }

        /// <summary>
        /// Draws the scene blurred, then two stacked blue tints, each with alpha 255*L*0.3.
        /// Example: L 1 gives 76 each. Then come the pre-scanlines, the moving bar at ScanlineY,
        /// interlace at 0.6L, lighting at 0.2L and finally the scanner boxes in their own batch.
        /// </summary>
        private void DoScannerEffects(RenderTarget2D renderTarget2, Texture2D ScreenTexture, SpriteBatch spriteBatch, GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(0, renderTarget2);
            GraphicsDevice.RenderState.AlphaBlendEnable = true;

            GraphicsDevice.RenderState.DepthBufferEnable = true;


            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            PrivatesGame.effectPostBlur.Begin();
            PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].Begin();

            spriteBatch.Draw(ScreenTexture, new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), Color.White);
            PrivatesGame.effectPostBlur.CurrentTechnique.Passes[0].End();
            PrivatesGame.effectPostBlur.End();

            spriteBatch.End();
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            float light = ScannerLevel;

            spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), new Color((byte)28, (byte)72, (byte)121, (byte)(255 * light * .3f)));
            spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Blank"), new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), new Color((byte)28, (byte)72, (byte)121, (byte)(255 * light * .3f)));

            this.Scanner.DrawPreScanlines(spriteBatch, gameTime);


            spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/01_VericalBar"), new Rectangle(0, (int)(ScanlineY * Game.OffscreenHeight), Game.OffscreenWidth, (int)(Game.OffscreenHeight * .2f)), new Color(1, 1, 1, Math.Min(light * .2f, 1)));
            spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/02_InterlacePattern"), new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), new Color(1, 1, 1, light * .6f));
            spriteBatch.Draw(IxvaZa.Assets.Manager.Instance.GetTexture("Background/03_Lighting"), new Rectangle(0, 0, Game.OffscreenWidth, Game.OffscreenHeight), new Color(1, 1, 1, light * .2f));

            spriteBatch.End();

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            this.Scanner.DrawBoxes(spriteBatch);
            spriteBatch.End();
        }

        /// <summary>
        /// Starts a new process of the named executable with the "levelselect" argument, asks the
        /// game to exit and returns null. Leaving the level therefore restarts the program instead
        /// of switching to another state in place.
        /// </summary>
        public override State OverrideGetNext()
        {
            Process.Start("Privates.exe", "levelselect");
            Game.Exit();
            return null;

        }
    }
}
