/*
 * Runs the player-led leader character each frame: it reads input, moves the character along the
 * ground or through the air, aims and fires toward the mouse, and adds a torch light at the gun
 * bone. Each Update also scans the map's object list to count nearby enemy types for voiced
 * warnings, runs the death and game-over scripts after a delay, fires light-level and trigger
 * boxes, and records jump paths into the static PrivateJumpQueue. One instance is held in a static
 * field that Create sets and Get returns. While NodeDropping is on, airborne frames and landings
 * write jump samples, drop nodes and drop connections into the navigation manager for the current
 * path index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IxvaZa.Maths;
using IxvaZa.Entities;
using IxvaZa.Collision;
using IxvaZa.Utility;
using IxvaZa.Graphics;
using KiloWatt.Base.Physics;
using IxvaZa.Navigation;
using IxvaZa.Audio;
using Graphics = IxvaZa.Graphics;
using Map = IxvaZa.Map;
using Control = IxvaZa.Control;
using Audio = IxvaZa.Audio;

namespace Privates
{
    /// <summary>
    /// The leader character. Its Privates list supplies the ranks and positions used for the
    /// formation checks, the spacing step and the spot queries below.
    /// </summary>
    public class Captain : BaseSoldier
    {
        /// <summary>
        /// Only compared with zero in this class. While it is nonzero, pressing jump does not start
        /// a new Jump record and an airborne jump is not added to PrivateJumpQueue.
        /// </summary>
        public int DangerCount = 0;
        /// <summary>
        /// When true, jump strength is 1.2 instead of 1, air speed is doubled, ground speed is
        /// multiplied by 1.5, and Create enlarges the model and selects navigation path 1.
        /// </summary>
        public bool RecordingBoss = false;
        /// <summary>
        /// Cleared in Update once every private is standing still within 0.2 units of its ideal X
        /// spot. This class never sets it to true.
        /// </summary>
        public bool FormUp;
        /// <summary>
        /// The single live instance. Create overwrites it and Get returns it, so a second Create
        /// replaces the first captain for every caller of Get, including GetOffscreenX.
        /// </summary>
        static Captain _captain;
        /// <summary>
        /// Position samples of the jump in progress, one per airborne frame. A fresh Jump replaces
        /// it on a jump press (with DangerCount zero and no grab) and on each landing that is not
        /// scripted.
        /// </summary>
        public Jump CurrentJump;

        /// <summary>
        /// Shared jump records. A jump is added while airborne once it has gone more than one unit
        /// below its first sample, or on landing when the new ground is not among ten neighbours of
        /// the old one. Contains checks keep duplicates out, and Create clears the queue.
        /// </summary>
        public static List<Jump> PrivateJumpQueue = new List<Jump>();
        public StaticInstance TorchBeam;

        public override string Name
        {
            get
            {
                return "Captain";
            }
        }
        /// <summary>
        /// Paces the damage of the smoke-induced state. Each time it expires while InsanityTimer
        /// runs, the captain takes Hit(true), loses one health, and the timer restarts.
        /// </summary>
        public IxvaZa.Utility.Timer InsanityHurtTimer = new Timer();
        /// <summary>
        /// Rebuilt every Update from shootable, visible entities inside their warning range. Some
        /// types have their distance scaled down, and the list is then sorted nearest first by that
        /// weighted distance.
        /// </summary>
        public List<Dist> DistanceList = new List<Dist>();
        /// <summary>
        /// Entities in the outer band, farther than twice but nearer than three times their
        /// MaxBaddieDist. These drive the second set of voiced warnings.
        /// </summary>
        public List<Dist> CelestiaDistanceList = new List<Dist>();
        /// <summary>
        /// Rises over 50 ms and falls over 3000 ms after an unprotected hit. Hit restores its
        /// previous Delta so repeated hits keep building from the current level.
        /// </summary>
        public IxvaZa.Utility.UpDownTimer DamageIntensityTimer = new UpDownTimer();
        /// <summary>
        /// Multiplier on ground input. It also scales the movement threshold 0.15 * 0.4 * RunDelta,
        /// so the proportion between input and threshold stays fixed.
        /// </summary>
        public float RunDelta = 1f;
        public List<Private> Privates = new List<Private>();
        public IxvaZa.Utility.Timer AimingTimer = new Timer();
        /// <summary>
        /// Gun bone position pushed 2 units along the bone's Up axis. It is the origin of the
        /// per-frame torch light.
        /// </summary>
        public Vector3 LightPos = Vector3.Zero;
        /// <summary>
        /// Static. Create starts it for 1000 ms, and CaptainAiming does nothing until it expires,
        /// so freshly created captains ignore aiming for one second.
        /// </summary>
        public static Timer mouseControlBlockTimer = new Timer();
        public Ground LastGround;
        /// <summary>
        /// Screen mouse position, read each frame only while mouse controls are on and there is no
        /// letterbox.
        /// </summary>
        public Vector2 MousePos;
        /// <summary>
        /// Compared with MousePos to detect mouse movement. Only the grounded branch of Update and
        /// ResetMousePos update it.
        /// </summary>
        public Vector2 LastMousePos;
        /// <summary>
        /// Used as the base airborne X input while ForceDeltaTimer runs. A held Left or Right still
        /// overrides it.
        /// </summary>
        float ForceDelta;
        Timer ForceDeltaTimer = new Timer();
        /// <summary>
        /// When true, hits discard the pending drop node, airborne movement appends NavJump
        /// samples, landings add or remove drop nodes, and the no-privates game over is suppressed.
        /// </summary>
        public bool NodeDropping = false;
        /// <summary>
        /// The last grounded move amount: direction times RunDelta, or times ScriptedWalkSpeed when
        /// walking by script.
        /// </summary>
        public float TotalWalkDelta = 0f;
        /// <summary>
        /// Update resets its duration to 2000 ms every frame. Mouse movement or a left click
        /// restarts it. While it runs with mouse controls on, Aiming stays true; once it stops,
        /// aiming ends and the mouse is recentred.
        /// </summary>
        public Timer NotShootOrAimTimer = new Timer();
        /// <summary>
        /// Up/down timer whose Delta becomes MentallyIll and the graphics MentalScalar each frame.
        /// </summary>
        public IxvaZa.Utility.UpDownTimer InsanityTimer = new UpDownTimer();
        /// <summary>
        /// The 2-second delay before a death script runs. Captain death, bomb private death and
        /// loss of all privates share it, so the first condition to start it sets the timing for
        /// all three.
        /// </summary>
        public Timer DeadTimer = new Timer();
        /// <summary>
        /// True when the previous frame was blocked by a velvet rope, so "cantGetPast" plays only
        /// on the first blocked frame of a run.
        /// </summary>
        private bool bVelvetDebounce;

        /// <summary>
        /// Private, so instances come only from Create. Both since-last-seen arrays start at
        /// 4000000 ms, so the first sighting of any type passes the 10000 and 200000 ms quiet-time
        /// checks at once.
        /// </summary>
        private Captain(AnimatedInstance Instance) : base(Instance)
        {
            Health = PrivatesHelper.Tweakables.CaptainHealth;

            for (int x = 0; x < (int)ScannerEnemyType.NUM; x++)
            {
                timeSinceLastBaddie[x] = 4000000;
                ctimeSinceLastBaddie[x] = 4000000;
            }
            celestiaWarnDelay.MillisecondsUntilExpire = 8000;

            LoseHatHealth = PrivatesHelper.Tweakables.CaptainHatHealth;
            IsShootable = false;
        }
        ~Captain()
        {

        }
        /// <summary>
        /// Overwritten with Privates.Count at the start of every Update.
        /// </summary>
        public int NumPrivatesAfterLoad = 3;

        /// <summary>
        /// Draws the model with opaque blending (One, Zero), then leaves the device in standard
        /// alpha blending with the depth buffer on for the draws that follow.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            var device = IxvaZa.Assets.Manager.Instance.GraphicsDevice;

            device.RenderState.SourceBlend = Microsoft.Xna.Framework.Graphics.Blend.One;
            device.RenderState.DestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.Zero;

            base.Draw(gameTime);
            device.RenderState.DepthBufferEnable = false;

            float r = 1 - IxvaZa.Map.Manager.Instance.LightLevel;
            r *= 1.5f;
            if (r < 0.5f)
                r = 0;

            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Microsoft.Xna.Framework.Graphics.Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.InverseSourceAlpha;
            device.RenderState.DepthBufferEnable = true;
        }
        /// <summary>
        /// Starts the damage flash when no invincibility is active and the captain is unprotected,
        /// then returns whatever base.Hit returns.
        /// </summary>
        public override bool Hit(bool bIgnoreInvis)
        {
            // Getting hit while recording navigation drops the pending drop node, so the next
            // landing skips node creation because OnLand requires a non-null LastDrop.
            if (NodeDropping == true)
                NavigationManager.Instance(this.NavPathIndex).LastDrop = null;

            if (InvincibleTimer.Expired || !InvincibleTimer.Running)
            {
                //UpDownTimer
                if (Unprotected)
                {
                    // Example: a hit arriving while Delta is 0.6 restarts the timer and sets Delta
                    // back to 0.6, so the flash rises from 0.6 instead of from 0.
                    float oldIntensity = 0;
                    if (DamageIntensityTimer.Started)
                        oldIntensity = DamageIntensityTimer.Delta;

                    DamageIntensityTimer.MillisecondsUntilUp = 50;
                    DamageIntensityTimer.MillisecondsUntilDown = 3000;
                    DamageIntensityTimer.Start();
                    DamageIntensityTimer.SetDelta(oldIntensity);
                }
            }
            return base.Hit(bIgnoreInvis);

        }
        /// <summary>
        /// While the animation name contains "LastBlend" and no script angle is set, turns the body
        /// 90 degrees toward the facing side. When the aim points downward it swings the angle
        /// further. Example: facing right with AimAngle.Y -0.5 gives 90 + 35 = 125; facing left
        /// with the same aim gives -90 + 45 = -45.
        /// </summary>
        public override void SetPreferredFacingAngle()
        {
            base.SetPreferredFacingAngle();
            // A script-controlled angle wins; the base angle is kept untouched.
            if (UseScriptAngle == true)
                return;
            if (this.Instance.Facing == IxvaZa.Graphics.Facing.Left)
            {
                if (this.Instance.Anim.Contains("LastBlend"))
                {
                    Instance.IgnoreGroundAngle = true;
                    TargetFacingAngle = -90f;
                    if (AimAngle.Y < 0f) {
                        TargetFacingAngle -= AimAngle.Y * 90;
                    }
                }
            }
            else
                if (this.Instance.Anim.Contains("LastBlend"))
                {
                    Instance.IgnoreGroundAngle = true;
                    TargetFacingAngle = 90f;
                    if (AimAngle.Y < 0f)
                    {
                        TargetFacingAngle -= AimAngle.Y * 70;
                    }
                }
        }

        public override void SetAmmo(AmmoType Type)
        {
            var newType = Type;
            var oldType = AmmoType;
            base.SetAmmo(Type);
        }
        /// <summary>
        /// Sets the AmmoType field directly before calling the base setter, unlike the override
        /// above, which passes through the base only.
        /// </summary>
        public void SetAmmoJust(AmmoType Type)
        {
            AmmoType = Type;
            base.SetAmmo(Type);
        }
        /// <summary>
        /// The parameters are taken as (b, a), so the order is ascending. For example, b at 3 and a
        /// at 7 returns -1 and puts b first, so Sort yields the nearest entity first.
        /// </summary>
        public static int DistSort(Dist b, Dist a)
        {
            if (a.Distance > b.Distance)
                return -1;
            if (a.Distance < b.Distance)
                return 1;
            return 0;
        }
        /// <summary>
        /// Returns the world X of the left or right screen edge at the captain's depth. It casts
        /// rays through the top and bottom of that edge, moves along each by the captain's Z gap
        /// from the bottom near point, and averages the two hit X values. It uses Get, not this,
        /// for the captain's position.
        /// </summary>
        public float GetOffscreenX(bool Left)
        {

            // An identity world matrix makes Unproject return plain world coordinates.
            Matrix identity = Matrix.CreateTranslation(new Vector3(0, 0, 0));
            float x = 0;
            if (!Left)
                x = IxvaZa.Graphics.Manager.BackbufferWidth;

            // Screen Z 0 and 1 give points on the near and far planes; their difference is the ray
            // direction through that screen pixel.
            Vector3 nearsource = IxvaZa.Assets.Manager.Instance.GraphicsDevice.Viewport.Unproject(new Vector3(x, 0,
                    0), IxvaZa.Graphics.Camera.Instance.Projection,
                    IxvaZa.Graphics.Camera.Instance.View, identity);

            Vector3 farsource = IxvaZa.Assets.Manager.Instance.GraphicsDevice.Viewport.Unproject(new Vector3(x, 0,
                    1), IxvaZa.Graphics.Camera.Instance.Projection,
                    IxvaZa.Graphics.Camera.Instance.View, identity);

            Vector3 nearsource2 = IxvaZa.Assets.Manager.Instance.GraphicsDevice.Viewport.Unproject(new Vector3(x, IxvaZa.Graphics.Manager.BackbufferHeight,
                    0), IxvaZa.Graphics.Camera.Instance.Projection,
                    IxvaZa.Graphics.Camera.Instance.View, identity);

            Vector3 farsource2 = IxvaZa.Assets.Manager.Instance.GraphicsDevice.Viewport.Unproject(new Vector3(x, IxvaZa.Graphics.Manager.BackbufferHeight,
                    1), IxvaZa.Graphics.Camera.Instance.Projection,
                    IxvaZa.Graphics.Camera.Instance.View, identity);

            Vector3 direction = farsource - nearsource;
            direction.Normalize();
            Vector3 dist = Captain.Get().Instance.Position - nearsource2;
            Vector3 temp = nearsource + direction * Math.Abs(dist.Z);

            direction = farsource2 - nearsource2;
            direction.Normalize();
            dist = Captain.Get().Instance.Position - nearsource2;
            Vector3 temp2 = nearsource2 + direction * Math.Abs(dist.Z);

            // The midpoint of the top and bottom edge points gives one X for the vertical centre
            // of that screen edge.
            return Vector3.Lerp(temp, temp2, 0.5f).X;
        }
        public void TeleportPrivatesOffscreenLeft()
        {
        }
        /// <summary>
        /// Per-frame flow: death checks and teleporting can return early; then the enemy scan and
        /// voiced warnings, ranking, the hit-reaction early return, input and box triggers,
        /// base.Update, jumps, gun and mouse aiming, air or ground movement, the torch light,
        /// ambience, and finally smoke exposure.
        /// </summary>
        public override void Update(GameTime time)
        {
            SetIsDoingReactionAnim();
            // Ranks are reassigned further down from list order, so the count here reflects this
            // frame's list.
            NumPrivatesAfterLoad = Privates.Count;

            TeleportPrivatesOffscreenLeft();

            // On the frame letterboxing switches on, aiming is dropped at once rather than waiting
            // for NotShootOrAimTimer.
            if (!LastLetterbox && Graphics.Manager.Instance.Letterbox)
                Aiming = false;

            LastLetterbox = Graphics.Manager.Instance.Letterbox;
            // Dead: the guard starts DeadTimer once, the CaptainDead script runs once after 2 s,
            // and only the animation updates. Returning here skips base.Update, movement and
            // input.
            if (this.Dead || SuperDead)
            {
                if (!DeadTimer.Expired && !DeadTimer.Running)
                {
                    DeadTimer.MillisecondsUntilExpire = 2000;
                    DeadTimer.Start();
                }
                if (DeadTimer.Expired)
                {
                    if (!DoneDeadMessage)
                    {
                        // The fire cue on HPV is paused, if one exists, before the script runs.
                        if (HPV.fireCue != null)
                            HPV.fireCue.Pause();
                        AGX.AGXManager.Instance.RunScript("CaptainDead");
                    }
                    DoneDeadMessage = true;
                }

                Instance.Update(time);
                return;
            }

            // Unlike captain death, this branch does not return, so the captain keeps moving while
            // the BombPrivateDead delay runs.
            if (BombGuyDead)
            {
                if (!DeadTimer.Expired && !DeadTimer.Running)
                {
                    DeadTimer.MillisecondsUntilExpire = 2000;
                    DeadTimer.Start();
                }
                if (DeadTimer.Expired)
                {
                    if (!DoneDeadMessage)
                        AGX.AGXManager.Instance.RunScript("BombPrivateDead");
                    DoneDeadMessage = true;
                }
            }

            // Losing every private ends the game after the same 2 s delay, unless navigation
            // recording is on or AllowNoPrivates is set. DoneDeadMessage is shared, so only the
            // first of the death scripts runs.
            if (Privates.Count == 0 && NodeDropping == false &&
                AllowNoPrivates == false)
            {
                if (!DeadTimer.Expired && !DeadTimer.Running)
                {
                    DeadTimer.MillisecondsUntilExpire = 2000;
                    DeadTimer.Start();
                }
                if (DeadTimer.Expired)
                {
                    if (!DoneDeadMessage)
                    {
                        if (HPV.fireCue != null)
                            HPV.fireCue.Pause();
                        AGX.AGXManager.Instance.RunScript("PrivatesDead");
                    }
                    DoneDeadMessage = true;
                }
            }
            // Resetting the duration every frame keeps it at 2000 ms for each later restart.
            NotShootOrAimTimer.MillisecondsUntilExpire = 2000;

            SeperatePrivates();
            // While teleporting, only the animation and base update run. The scan, input, aiming
            // and movement are all skipped for that frame.
            if (this.TeleportTimer.Running)
            {
                this.Instance.Update(time);
                base.Update(time);
                return;
            }

            DistanceList.Clear();
            CelestiaDistanceList.Clear();


            foreach (BaseEntity j in Map.Manager.Instance.ObjectList)
            {
                // The distance is taken before the filters; it is the same unweighted distance
                // used by both range tests.
                Vector2 oldVector = this.Position - j.Position;
                float toolDistance = oldVector.Length();

                if (j == this)
                    continue;
                if (j is Private)
                    continue;
                if (j is VelvetRopes)
                    continue;
                if (j is CondomHat)
                    continue;
                // The captain's own IsShootable is false, but it is already excluded by the j ==
                // this test above.
                if (j is Privates.BaseGameEntity)
                    if ((j as Privates.BaseGameEntity).IsShootable == false)
                        continue;

                // Celestia Stimtulate Dialogue
                if (Private.MaxBaddieDist(j, (AmmoType)j.AmmoWeakType) < toolDistance / 2)
                {
                    // Band test. Example: MaxBaddieDist 10 at distance 25 gives 12.5 > 10 and 8.3
                    // < 10, so it is added to the outer list. At 35, 11.7 > 10, so it is ignored.
                    // At 15, 7.5 < 10, so it falls through to the near list.
                    if (Private.MaxBaddieDist(j, (AmmoType)j.AmmoWeakType) > toolDistance / 3)
                        CelestiaDistanceList.Add(new Dist(j, toolDistance));
                    continue;
                }

                // Do not draw baddies with low alphas
                if (j.Instance.Alpha < 0.2f)
                    continue;


                // These weights only change sort order, pushing these types to the front. A Clammy
                // at 50 units sorts as 0.5, ahead of another enemy at 3. The counts below are
                // unaffected.
                if (j is Clammy)
                    toolDistance *= 0.01f;
                if (j is Sperm)
                    toolDistance *= 0.03f;
                if (j is HIV)
                    toolDistance *= 0.01f;
                if (j is HPV)
                    toolDistance *= 0.01f;

                DistanceList.Add(new Dist(j, toolDistance));
            }

            // The previous frame's counts are saved before zeroing, so the warnings can detect a
            // change from zero to present.
            for (int i = 0; i < (int)ScannerEnemyType.NUM; i++)
            {
                lastBaddieCount[i] = this.baddieCount[i];
                baddieCount[i] = 0;

                clastBaddieCount[i] = cbaddieCount[i];
                cbaddieCount[i] = 0;
            }
            // Counts per scanner type from the near list. Types outside these six checks, such as
            // HPV, add no count.
            foreach (var i in DistanceList)
            {
                if (i.Entity is Sperm)
                    baddieCount[(int)ScannerEnemyType.Sperm]++;
                if (i.Entity is Clammy)
                    baddieCount[(int)ScannerEnemyType.Clammy]++;
                if (i.Entity is HepB)
                    baddieCount[(int)ScannerEnemyType.HepB]++;
                if (i.Entity is Syphillis)
                    baddieCount[(int)ScannerEnemyType.Syphillis]++;
                if (i.Entity is Lice)
                    baddieCount[(int)ScannerEnemyType.Lice]++;
                if (i.Entity is HIV)
                    baddieCount[(int)ScannerEnemyType.HIV]++;
            }
            foreach (var i in CelestiaDistanceList)
            {
                if (i.Entity is Sperm)
                    cbaddieCount[(int)ScannerEnemyType.Sperm]++;
                if (i.Entity is Clammy)
                    cbaddieCount[(int)ScannerEnemyType.Clammy]++;
                if (i.Entity is HepB)
                    cbaddieCount[(int)ScannerEnemyType.HepB]++;
                if (i.Entity is Syphillis)
                    cbaddieCount[(int)ScannerEnemyType.Syphillis]++;
                if (i.Entity is Lice)
                    cbaddieCount[(int)ScannerEnemyType.Lice]++;
                if (i.Entity is HIV)
                    baddieCount[(int)ScannerEnemyType.HIV]++;
            }

            #region Vocal Warning for Encountering Enemies
            // Chatter is voiced only when a type goes from none to some in range. The type must
            // also have been absent long enough, the screen not letterboxed, and its attainment
            // unlocked. The since-last-seen clocks below only advance while chatter is allowed.
            if (SetUpLevels.bAllowChatter)
            {
                for (int i = 0; i < (int)ScannerEnemyType.NUM; i++)
                {
                    if (baddieCount[i] > 0 && lastBaddieCount[i] == 0)
                    {

                        // && binds tighter than ||. HIV needs 200000 ms of absence and other types
                        // 10000 ms. Example: Sperm absent 12 s, then seen, plays the line; absent
                        // 5 s, it stays silent.
                        bool playSound =
                            timeSinceLastBaddie[i] > 10000 && i != (int)ScannerEnemyType.HIV ||
                            timeSinceLastBaddie[i] > 200000 && i == (int)ScannerEnemyType.HIV;

                        if (playSound)
                        {
                            if (!Graphics.Manager.Instance.Letterbox)
                            {

                                switch ((ScannerEnemyType)i)
                                {
                                    case ScannerEnemyType.Clammy:
                                        if (AttainmentManager.AttainmentList[(int)Attainments.Clammy].Unlocked)
                                            Audio.AudioManager.Instance.PlaySound("p_spotChlamydia");
                                        break;
                                    case ScannerEnemyType.Lice:
                                        if (AttainmentManager.AttainmentList[(int)Attainments.Lice].Unlocked)
                                            Audio.AudioManager.Instance.PlaySound("p_SpotLice");
                                        break;
                                    case ScannerEnemyType.Sperm:
                                        if (AttainmentManager.AttainmentList[(int)Attainments.Sperm].Unlocked)
                                            Audio.AudioManager.Instance.PlaySound("p_spotSpunk");
                                        break;
                                    case ScannerEnemyType.Syphillis:
                                        if (AttainmentManager.AttainmentList[(int)Attainments.Syphilis].Unlocked)
                                            Audio.AudioManager.Instance.PlaySound("p_spotSyphilis");
                                        break;
                                    case ScannerEnemyType.HepB:
                                        if (AttainmentManager.AttainmentList[(int)Attainments.HepB].Unlocked)
                                            Audio.AudioManager.Instance.PlaySound("p_spotHepB");
                                        break;
                                    case ScannerEnemyType.HIV:
                                        if (AttainmentManager.AttainmentList[(int)Attainments.HIV].Unlocked)
                                            Audio.AudioManager.Instance.PlaySound("p_spotHIV");
                                        break;
                                }
                            }
                        }
                    }

                    // Outer-band warnings also require MetCelestia and no running
                    // celestiaWarnDelay, which is 8 s from the constructor. The delay starts
                    // before the switch, so a type with no line here or a locked attainment still
                    // holds off the next warning.
                    if (cbaddieCount[i] > 0 && clastBaddieCount[i] == 0 && SetUpLevels.MetCelestia)
                    {
                        if (!celestiaWarnDelay.Running)
                        {
                            // Do the timer
                            if (ctimeSinceLastBaddie[i] > 10000)
                            {
                                if (!Graphics.Manager.Instance.Letterbox)
                                {

                                    celestiaWarnDelay.Start();

                                    switch ((ScannerEnemyType)i)
                                    {
                                        case ScannerEnemyType.Clammy:
                                            if (AttainmentManager.AttainmentList[(int)Attainments.Clammy].Unlocked)
                                                Audio.AudioManager.Instance.PlaySound("x_spotClammy");
                                            break;
                                        case ScannerEnemyType.Lice:
                                            if (AttainmentManager.AttainmentList[(int)Attainments.Lice].Unlocked)
                                                Audio.AudioManager.Instance.PlaySound("x_spotLice");
                                            break;
                                        case ScannerEnemyType.Sperm:
                                            if (AttainmentManager.AttainmentList[(int)Attainments.Sperm].Unlocked)
                                                Audio.AudioManager.Instance.PlaySound("x_spotSperm");
                                            break;
                                        case ScannerEnemyType.Syphillis:
                                            if (AttainmentManager.AttainmentList[(int)Attainments.Syphilis].Unlocked)
                                                Audio.AudioManager.Instance.PlaySound("x_spotSyph");
                                            break;
                                        case ScannerEnemyType.HepB:
                                            if (AttainmentManager.AttainmentList[(int)Attainments.HepB].Unlocked)
                                                Audio.AudioManager.Instance.PlaySound("x_spotHep");
                                            break;
                                    }
                                }
                            }
                        }
                    }


                    // ElapsedGameTime.Milliseconds is added while a type is absent, and the clock
                    // resets to 0 on any frame the type is counted.
                    if (baddieCount[i] == 0)
                        timeSinceLastBaddie[i] += time.ElapsedGameTime.Milliseconds;
                    else
                        timeSinceLastBaddie[i] = 0;

                    if (cbaddieCount[i] == 0)
                        ctimeSinceLastBaddie[i] += time.ElapsedGameTime.Milliseconds;
                    else
                        ctimeSinceLastBaddie[i] = 0;
                }
            }
            #endregion

            // Sorted nearest first by weighted distance.
            DistanceList.Sort(DistSort);

            // Rank is the list index. FindIdealXSpot and both IsPrivateStandingInSpot overloads
            // rely on it.
            for (int i = 0; i < Privates.Count; i++)
            {
                Privates[i].Rank = i;
            }

            // During death or hit-reaction animations, the captain idles once no blended animation
            // is still a HitReaction. It updates physics and keeps the torch at the gun bone, then
            // returns before input and movement.
            if (Instance.Anim.Contains("Death") || (Instance.Anim.Contains("HitReaction")))
            {
                var getUp = false;
                // If we're recovering, don't idle immediately
                foreach (KiloWatt.Base.Animation.BlendedAnimation i in this.Instance.Blender.blendedAnimations_)
                {
                    if (i.Instance.Name.Contains("HitReaction"))
                        getUp = true;
                }

                if (!getUp)
                    Instance.Anim = "Idle";

                base.Update(time);

                // The gun transform is read after base.Update so the light follows this frame's
                // pose.
                GunPos = CalculateTransform((int)CaptainBones.GunBone).Translation;

                GunDir = CalculateTransform((int)CaptainBones.GunBone).Up;
                GunPos += GunDir * 2;

                LightPos = GunPos;

                // Same colour rule as the main torch below: off once LightLevel exceeds two
                // thirds.
                Vector3 deadColor = Vector3.One - Vector3.One * Map.Manager.Instance.LightLevel;
                deadColor *= 1.5f;

                if (deadColor.X < 0.5f)
                    deadColor = Vector3.Zero;

                Vector3 deadDir = GunDir;
                deadDir.Normalize();

                Map.Manager.Instance.LightsForFrame.Add(new Map.FrameLight(LightPos, deadDir, deadColor, 1, 30));


                return;
            }

            Vector3 WalkDir = Vector3.Zero;
            Vector3 faceDir = Vector3.UnitX;


    
            if (this.Facing == Graphics.Facing.Left)
                faceDir = -faceDir;

            WalkDir = faceDir;

            // Enabled player control cancels any script-set facing angle.
            if (Control.Manager.GetSystem(0).Enabled)
                UseScriptAngle = false;

            // Each ammo button selects one ammo type; when several are pressed in one frame, the
            // last test wins, so Ammo4 overrides the others.
            if (Control.Manager.GetSystem(0).Pressed(IxvaZa.Control.ControlSystemButtons.Ammo1))
                SetAmmo(AmmoType.AntiFungal);
            if (Control.Manager.GetSystem(0).Pressed(IxvaZa.Control.ControlSystemButtons.Ammo2))
                SetAmmo(AmmoType.AntiViral);
            if (Control.Manager.GetSystem(0).Pressed(IxvaZa.Control.ControlSystemButtons.Ammo3))
                SetAmmo(AmmoType.Blaster);
            if (Control.Manager.GetSystem(0).Pressed(IxvaZa.Control.ControlSystemButtons.Ammo4))
                SetAmmo(AmmoType.AntiBac);
            // Formation counts as reached only when every private has no horizontal ground
            // velocity and sits within 0.2 of its ideal X for its rank. The ref flag from
            // FindIdealXSpot is ignored.
            bool AllInPosition = true;
            foreach (Private j in Privates)
            {
                bool unused = false;
                if (j.GroundVelocity.X != 0 || Math.Abs(FindIdealXSpot(j.Rank, ref unused) - j.Position.X) > 0.2f)
                    AllInPosition = false;
            }
            if (AllInPosition)
                FormUp = false;

            // Boxes span X from X to X+Width and Y downward from Y by Height. Light lerps from
            // Left to Right across the width. Example: a quarter of the way in, with Left 0.2 and
            // Right 1.0, gives 0.4. With overlapping boxes, the later one in the list wins.
            foreach (ObdaDex.Map.LightLevelBox j in Map.Manager.Instance.LightLevelBoxes)
            {
                if (this.Position.X > j.X && this.Position.X < j.X + j.Width &&
                    this.Position.Y < j.Y && this.Position.Y > j.Y - j.Height)
                {
                    Map.Manager.Instance.LightLevel =
                        MathHelper.Lerp(j.Left, j.Right, (Position.X - j.X) / j.Width);
                }
            }
            // A trigger fires only on the frame the captain enters the box, judged against
            // LastPosition, which still holds last frame's position here. It must be enabled,
            // either repeating or not yet activated, and of Entry type. Only the Run command
            // starts a script.
            foreach (ObdaDex.Map.TriggerBox j in Map.Manager.Instance.TriggerBoxes)
            {
                if (this.Position.X > j.X && this.Position.X < j.X + j.Width &&
                    this.Position.Y < j.Y && this.Position.Y > j.Y - j.Height)
                {
                    bool NewEntry = true;
                    if (LastPosition.X > j.X && LastPosition.X < j.X + j.Width &&
                        LastPosition.Y < j.Y && LastPosition.Y > j.Y - j.Height)
                        NewEntry = false;
                    if (NewEntry && j.Enabled)
                    {
                        if ((j.TriggerCount == ObdaDex.Map.TriggerCount.Repeat || !j.Activated))
                        {
                            if (j.TriggerType == ObdaDex.Map.TriggerType.Entry)
                            {
                                j.Activate();
                                if (j.TriggerCommand == ObdaDex.Map.TriggerCommand.Run)
                                    AGX.AGXManager.Instance.RunScript(j.ScriptName);
                            }
                        }
                    }
                }
            }
            // While recording navigation, each airborne frame with movement adds a position,
            // velocity, animation and facing sample. OnLand clears the list.
            if (NodeDropping && GroundAnchor.ConnectedGround == null &&
                LastPosition != Position)
            {
                NavigationManager.Instance(NavPathIndex).JumpList.Add(new NavJump(Position, Velocity,
                    Instance.Anim, Facing));
            }
            LastPosition = Position;
            base.Update(time);

            // The box spans 2.8 units each side of the position in X and 6 units in +Y from it.
            Bounds = new AABB(new Vector3(Position, 0), new Vector3(Position, 0));
            Bounds.Include(new Vector3(Position - new Vector2(2.8f, 0), 0));
            Bounds.Include(new Vector3(Position + new Vector2(2.8f, 0), 0));
            Bounds.Include(new Vector3(Position + new Vector2(0, 6),0));


            CameraMode mode = Camera.Instance.Mode;

            this.bStartFiring = false;
            // The last ground stood on. OnLand compares it with the landing ground to decide
            // whether a jump crossed a gap.
            if (GroundAnchor.Anchored)
                LastGround = GroundAnchor.ConnectedGround;

            if (GroundAnchor.Anchored)
                bGrabbing = false;

            // B or StartJump starts a jump when grounded or grabbing. While grabbing, DoJump is
            // skipped and no new Jump record is made. Nothing happens during a teleport or while
            // the model is fully transparent.
            if ((Control.Manager.GetSystem(0).Pressed(Control.ControlSystemButtons.B) ||
                Control.Manager.GetSystem(0).Pressed(Control.ControlSystemButtons.StartJump)) &&
                (GroundAnchor.Anchored || bGrabbing))
            {
                if (!TeleportTimer.Running && Instance.Alpha != 0)
                {
                    if (!bGrabbing)
                    {
                        if (RecordingBoss)
                            DoJump(1.2f);
                        else
                            DoJump(1);
                    }
                    if (DangerCount == 0 && !bGrabbing)
                        CurrentJump = new Jump();
                }
            }


            if (!GroundAnchor.Anchored && !ScriptedJump)
            {
                if (CurrentJump != null)
                {
                    CurrentJump.JumpPositions.Add(Position);
                    // Jumps that never get more than one unit below their take-off Y are not
                    // queued here, though OnLand may still queue them after a gap crossing.
                    if (Position.Y - CurrentJump.JumpPositions[0].Y < -1 &&
                        !PrivateJumpQueue.Contains(CurrentJump) &&
                        DangerCount == 0)
                        PrivateJumpQueue.Add(CurrentJump);
                }

            }

            if (!ScriptedJump) ContinueJump();

            // The instance is synced before the bone transform is read, so the gun position
            // belongs to this frame's world matrix.
            this.Instance.Position.X = this.Position.X;
            this.Instance.Position.Y = this.Position.Y;
            this.Instance.SetWorldMatrix(this);
            GunPos = CalculateTransform((int)CaptainBones.GunBone).Translation;
            GunDir = CalculateTransform((int)CaptainBones.GunBone).Up;
            GunPos += GunDir * 2;
            LightPos = GunPos;

            if (Graphics.Manager.Instance.Letterbox)
                NotShootOrAimTimer.Stop();


            // With mouse control active, aiming lasts as long as NotShootOrAimTimer runs. When it
            // lapses, the mouse is recentred once, on the frame Aiming turns off.
            MouseState state = Mouse.GetState();
            if (IxvaZa.Control.Manager.MouseControlsEnabled && !
                Graphics.Manager.Instance.Letterbox)
            {
                int newX = state.X;
                int newY = state.Y;
                MousePos = new Vector2(newX, newY);

                if (NotShootOrAimTimer.Running)
                    Aiming = true;
                else
                {
                    if (Aiming)
                        ResetMousePos();
                    Aiming = false;
                }

            }

            // Any mouse movement restarts the 2 s window, so moving the mouse alone turns aiming
            // on.
            if (!Graphics.Manager.Instance.Letterbox)
                if (MousePos != LastMousePos)
                {
                    NotShootOrAimTimer.Reset();
                    NotShootOrAimTimer.Start();
                }



            // Find vertical position, calculate horizontal movment amount
            if (!GroundAnchor.Anchored)
            {



                // A scripted walk in the air steers JumpVelX to -1, 0 or 1 toward
                // ScriptedXPosition, with a 0.1-unit dead zone.
                if (ScriptedWalk)
                {
                    if (Math.Abs(ScriptedXPosition - Position.X) < 0.1f)
                        JumpVelX = 0;
                    else
                        if (ScriptedXPosition < Position.X)
                            JumpVelX = -1;
                        else
                            if (ScriptedXPosition > Position.X)
                                JumpVelX = 1;
                    UpdateJumpXVelocity();
                }




                // Player air control. Right is tested after Left, so holding both moves right.
                // Example: Right held gives 1 * 1.7 = 1.7, or 3.4 when RecordingBoss is set.
                if (!Graphics.Manager.Instance.Letterbox)
                {

                    JumpVelX = 0;
                    if (ForceDeltaTimer.Running)
                        JumpVelX = ForceDelta;
                    CaptainAiming();


                    if (Control.Manager.GetSystem(0).Held(IxvaZa.Control.ControlSystemButtons.Left))
                        JumpVelX = -1;

                    if (Control.Manager.GetSystem(0).Held(IxvaZa.Control.ControlSystemButtons.Right))
                        JumpVelX = 1;

                    if (Graphics.Manager.Instance.Letterbox)
                        JumpVelX = 0;
                    JumpVelX *= 1.7f;
                    if (RecordingBoss)
                        JumpVelX *= 2;

                    // Right-side ropes limit motion. With a rope at X 100, the camera stops at 91
                    // and moving right is refused beyond X 96. With no active rope, the limit is
                    // the 1e9 sentinel.
                    float lowest = this.GetLowestXActiveVelvet(false);
                    Camera.Instance.MaxX = (lowest) - 9;
                    bool velvetBlocked = false;
                    if (Position.X > lowest - 4 && JumpVelX > 0)
                    {
                        if (!bVelvetDebounce)
                            if (SetUpLevels.bAllowChatter)
                                Audio.AudioManager.Instance.PlaySound("cantGetPast");
                        JumpVelX = 0;
                        velvetBlocked = true;
                    }
                    // Left ropes mirror this: the camera's MinX is 9 past the rope, and motion
                    // toward it is refused within 4 units.
                    lowest = this.GetLowestXActiveVelvet(true);
                    Camera.Instance.MinX = (lowest) + 9;
                    if (Position.X < lowest + 4 && JumpVelX < 0)
                    {
                        if (!bVelvetDebounce)
                            if (SetUpLevels.bAllowChatter)
                                Audio.AudioManager.Instance.PlaySound("cantGetPast");
                        JumpVelX = 0;
                        velvetBlocked = true;
                    }
                    bVelvetDebounce = velvetBlocked;

                    // X velocity is updated only when moving toward the open side of the MinX/MaxX
                    // limits; otherwise it is zeroed.
                    if (JumpVelX > 0 && MaxX > Position.X ||
                       JumpVelX < 0 && MinX < Position.X)
                    {

                        UpdateJumpXVelocity();
                    }
                    else
                        Velocity.X = 0;
                }
            }
            else
            {
                // Find movement direction and anim
                float running = 0;

                float dir = running;
                if (dir == 0)
                {
                    if (Control.Manager.GetSystem(0).Held(IxvaZa.Control.ControlSystemButtons.Left))
                        dir = -0.15f;
                    if (Control.Manager.GetSystem(0).Held(IxvaZa.Control.ControlSystemButtons.Right))
                        dir = 0.15f;
                }
                SetRun(running);
                // dir now holds fRunDelta after SetRun(0). Below, it is replaced only when Left or
                // Right is held, so with neither held this value carries into the movement step.
                dir = fRunDelta;
                if (dir == 0)
                {
                    Ducking = false;
                }
                else
                {
                    Ducking = false;
                }
                if (AimAngle != Vector2.Zero)
                {
                    Vector2 normaim = AimAngle;
                    normaim.Normalize();

                    WalkDir = GunDir;
                    WalkDir.Normalize();
                }

                // Horizontal ground movement
                {
                    // On the ground, player control is switched back on whenever it is off and the
                    // screen is not letterboxed.
                    if (!Control.Manager.GetSystem(0).Enabled && !
                        Graphics.Manager.Instance.Letterbox)
                        Control.Manager.GetSystem(0).Enabled = true;
                    {
                        {
                            // The camera offset is cleared first, so it stays zero unless
                            // CaptainAiming sets it this frame.
                            Camera.Instance.PrefPosAdd = Vector2.Zero;
                            // Left is tested first here, so holding both moves left.
                            if (Control.Manager.GetSystem(0).Held(IxvaZa.Control.ControlSystemButtons.Left) && Control.Manager.GetSystem(0).Enabled)
                                dir = -0.15f;
                            else if (Control.Manager.GetSystem(0).Held(IxvaZa.Control.ControlSystemButtons.Right) && Control.Manager.GetSystem(0).Enabled)
                                dir = 0.15f;
                            CaptainAiming();
                            LastMousePos = MousePos;

                            // Example: Right held with RunDelta 1 gives 0.15, or 0.225 when
                            // RecordingBoss is set.
                            dir *= RunDelta;
                            if (RecordingBoss)
                                dir *= 1.5f;

                            if (!Control.Manager.GetSystem(0).Enabled)
                                dir = 0;

                            // The same rope limits as in the airborne branch, applied to the
                            // ground direction.
                            float lowest = this.GetLowestXActiveVelvet(false);
                            Camera.Instance.MaxX = (lowest) - 9;
                            bool velvetBlocked = false;
                            if (Position.X > lowest - 4 && dir > 0)
                            {
                                if (!bVelvetDebounce)
                                    Audio.AudioManager.Instance.PlaySound("cantGetPast");
                                dir = 0;
                                velvetBlocked = true;
                            }
                            lowest = this.GetLowestXActiveVelvet(true);
                            Camera.Instance.MinX = (lowest) + 9;
                            if (Position.X < lowest + 4 && dir < 0)
                            {
                                if (!bVelvetDebounce)
                                    Audio.AudioManager.Instance.PlaySound("cantGetPast");
                                dir = 0;
                                velvetBlocked = true;
                            }
                            bVelvetDebounce = velvetBlocked;

                        }
                    }
                }
                // A scripted walk replaces dir with -1, 0 or 1, later scaled by ScriptedWalkSpeed
                // instead of MaxFloorSpeed.
                if (ScriptedWalk)
                {
                    if (Math.Abs(ScriptedXPosition - Position.X) < 0.1f)
                        dir = 0;
                    else
                        if (ScriptedXPosition < Position.X)
                            dir = -1;
                        else if (ScriptedXPosition > Position.X)
                            dir = 1;
                }

                // Moves only when |dir| exceeds 0.06 * RunDelta. The standard held input of 0.15 *
                // RunDelta always passes.
                if (Math.Abs(dir) > 0.15f * 0.4f * RunDelta)
                {
                    // Facing does not change while grabbing.
                    if (dir < 0 &&
                            !bGrabbing)
                    {
                        Instance.Facing = IxvaZa.Graphics.Facing.Left;
                        this.Facing = Instance.Facing;
                    }
                    else
                        if (!bGrabbing)
                        {
                            Instance.Facing = IxvaZa.Graphics.Facing.Right;
                            this.Facing = Instance.Facing;
                        }

                    // GroundVelocity comes from the actual displacement, so a blocked or partial
                    // move records less than requested.
                    Vector2 posBefore = new Vector2(Position.X, Position.Y);

                    if (!ScriptedWalk)
                    {
                        if (!TeleportTimer.Running && Instance.Alpha != 0)
                        {

                            // The MinX/MaxX limits also gate ground moves; a move toward a limit
                            // already passed is dropped.
                            if (dir > 0 && MaxX > Position.X ||
                            dir < 0 && MinX < Position.X)
                            {
                                GroundAnchor.Move(dir * MaxFloorSpeed);


                                Vector2 posAfter = new Vector2(Position.X, Position.Y);
                                GroundVelocity = posAfter - posBefore;
                                GroundSpeed = dir * MaxFloorSpeed;

                                // why do we do this again?
                                Ducking = false;
                            }
                        }
                        else
                        {
                            // During a teleport or at zero alpha, the captain idles instead of
                            // moving.
                            Instance.PlayAnim("Idle", 0.1f);
                        }
                    }
                    else
                    {
                        dir *= ScriptedWalkSpeed;
                        GroundAnchor.Move(dir);
                        Vector2 posAfter = new Vector2(Position.X, Position.Y);
                        GroundVelocity = posAfter - posBefore;
                        GroundSpeed = dir;

                    }
                    TotalWalkDelta = dir;
                    // Above 0.1 it runs, otherwise it walks with Walk_B. Held input of 0.15 runs;
                    // a smaller carried-over dir between 0.06 and 0.1 walks.
                    if (Math.Abs(dir) > 0.1f)
                    {
                        Instance.Locked = false;
                        if (!Aiming)
                        {
                            // Coming from a non-locomotion animation, the name is first set to
                            // "LastBlend", the name SetPreferredFacingAngle looks for, before the
                            // run or walk starts.
                            if (!Instance.Anim.Contains("Run") && !Instance.Anim.Contains("Walk"))
                            {
                                Instance.Anim = "LastBlend";
                                Instance.Locked = false;
                            }
                            Instance.PlayAnim("Run", 0.1f);
                        }
                        bRunning = true;
                        bWalking = false;
                    }
                    else
                    {
                        Instance.Locked = false;
                        if (!Aiming)
                        {
                            if (!Instance.Anim.Contains("Run") && !Instance.Anim.Contains("Walk"))
                            {
                                Instance.Anim = "LastBlend";
                                Instance.Locked = false;
                            }
                            Instance.PlayAnim("Walk_B");
                        }
                        bRunning = false;
                        bWalking = true;
                    }
                    // Facing is set from the sign of dir again; this step does not check
                    // bGrabbing.
                    if (dir > 0)
                    {
                        Facing = Graphics.Facing.Right;
                        Instance.Facing = Graphics.Facing.Right;
                    }
                    else if (dir < 0)
                    {
                        Facing = Graphics.Facing.Left;
                        Instance.Facing = Graphics.Facing.Left;
                    }
                }
                else
                {
                    // Standing still: a Fall animation gives way to Idle with a 0.1 blend.
                    // Otherwise, a pending NextIdleBlendTime is used once and then cleared to -1.
                    bWalking = false;
                    bRunning = false;
                    if (!Aiming && !ScriptedAiming)
                    {
                        if (Instance.Anim == "Fall")
                        {
                            Instance.PlayAnim("Idle", 0.1f);
                        }
                        else
                        {
                            if (Instance.NextIdleBlendTime != -1)
                                Instance.PlayAnim("Idle", Instance.NextIdleBlendTime);
                            else
                                Instance.PlayAnim("Idle", .1f);

                            Instance.NextIdleBlendTime = -1;
                        }
                    }
                }


            }


            // Torch brightness is (1 - LightLevel) * 1.5 per channel and is switched off below
            // 0.5. Example: LightLevel 0.4 gives 0.9; LightLevel 0.8 gives 0.3, so the torch is
            // off. The cutoff is LightLevel above two thirds.
            Vector3 color = Vector3.One - Vector3.One * Map.Manager.Instance.LightLevel;
            color *= 1.5f;
            if (color.X < 0.5f)
                color = Vector3.Zero;

            Vector3 eDir = GunDir;
            eDir.Normalize();

            Map.Manager.Instance.LightsForFrame.Add(new Map.FrameLight(LightPos, eDir, color, 1, 32));

            // Depth sets the model's Z while X and Y come from Position.
            Instance.Position.Z = Depth;

            if (GroundAnchor.Anchored)
                LastGround = GroundAnchor.ConnectedGround;

            // Both distances start far out, so with no Clammy or Sperm present they stay at
            // 100000.
            float distanceToLight = 100000;
            float distanceToSound = 100000;
            int AmountSpermAround = 0;

            foreach (var i in Map.Manager.Instance.ObjectList)
            {
                if (i is Clammy)
                {
                    var to = i.Position - Position;
                    if (to.Length() < distanceToLight)
                    {
                        var tempx = i.Position - Position;
                        distanceToLight = tempx.Length();
                    }
                }
                if (i is Sperm)
                {
                    var to = i.Position - Position;
                    if (to.Length() < distanceToSound)
                    {
                        distanceToSound = (i.Position - Position).Length();

                        AmountSpermAround++;
                    }
                }
            }

            // The Clammy ambience is only updated within 60 units, at level 1 - d/120, between 0.5
            // and 1. Example: d 30 gives 0.75.
            if (distanceToLight < 60)
            {
                float master = 1f - distanceToLight / 120f;
                if (master > 1)
                    master = 1;
                AIDirector.Instance.SetClammyAmbient(master);
            }

            // Example: the nearest Sperm at 12 units gives 0.6. Beyond 30 units the value falls
            // below zero and is passed on as is.
            float masterSfx = 1f - distanceToSound / 30f;
            if (masterSfx > 1)
                masterSfx = 1;

            AIDirector.Instance.SetSpermAmbient(masterSfx, AmountSpermAround);


            // Each active smoke particle within 2 units of a fully visible, non-teleporting
            // captain disables itself, so it hits once. It restarts the insanity timer for
            // SyphilisMadnessDurationSeconds, starts the hurt timer, switches to trippy music, and
            // deals a hit plus SyphSmokeDamage.
            for (int i = 0; i < IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Smoke].settings.MaxParticles; i++)
            {
                var particle = IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Smoke].Get(i);

                if (particle.Active && !TeleportTimer.Running && Instance.Alpha >= 1)
                {
                    if ((Instance.Position - particle.Pos).Length() < 2)
                    {
                        if (InsanityTimer.Started && !InsanityTimer.Expired)
                        {
                            InsanityTimer.MillisecondsUntilUp = 0;
                        }
                        else
                        {
                            InsanityTimer.MillisecondsUntilUp = 0;

                        }
                        InsanityTimer.MillisecondsUntilDown = PrivatesHelper.Tweakables.SyphilisMadnessDurationSeconds * 1000 - InsanityTimer.MillisecondsUntilUp;
                        InsanityTimer.Start();

                        InsanityHurtTimer.SecondsUntilExpire = PrivatesHelper.Tweakables.SyphInsanityDamageDelaySeconds;
                        InsanityHurtTimer.Start();

                        // The previous track is saved only when not already trippy, so a second
                        // exposure does not overwrite the track to restore.
                        if (AIDirector.Instance.CurrentMusic != "Trippy")
                        {
                            beforeMental = AIDirector.Instance.CurrentMusic;
                            beforeMentalMusic = AIDirector.Instance.CurrentMusics;
                        }
                        AIDirector.Instance.SetMusic(AGXNodes.Musics.Trippy, "Trippy", 1);
                        IxvaZa.Graphics.Manager.Instance.ParticleSystems[(int)IxvaZa.Graphics.Manager.ParticleTypes.Smoke].Disable(i);
                        Hit(false);
                        Health -= PrivatesHelper.Tweakables.SyphSmokeDamage;
                    }
                }
            }
            MentallyIll = InsanityTimer.Delta;

            // When insanity ends, the saved music returns and the periodic damage stops.
            // Otherwise, each expiry of the hurt timer during insanity costs one health.
            if (InsanityTimer.Expired)
            {
                InsanityTimer.Reset();

                AIDirector.Instance.SetMusic(beforeMentalMusic, beforeMental, 1);
                InsanityHurtTimer.Stop();
            }
            else if (InsanityTimer.Started && InsanityHurtTimer.Expired)
            {
                Hit(true);
                Health--;
                InsanityHurtTimer.Start();

            }

            Graphics.Manager.Instance.MentalScalar = MentallyIll;

            PrimitiveBatch3D.primitiveBatch.PilferLights = Instance;
        }
        /// <summary>
        /// Does nothing during the startup block or while not aiming. It builds an aim vector from
        /// the gun bone to the mouse ray at the gun's depth, keeps the last acceptable direction,
        /// fires on right trigger or left click, and shifts the camera toward the aim.
        /// </summary>
        private void CaptainAiming()
        {
            if (!mouseControlBlockTimer.Expired)
                return;

            if (Aiming)
            {
                Vector2 aimAngle = new Vector2(
                    IxvaZa.Control.Manager.GetSystem(0).RightThumbX(),
                    IxvaZa.Control.Manager.GetSystem(0).RightThumbY());

                // The thumbstick aim is discarded; only the mouse aims.
                aimAngle = Vector2.Zero;

                Vector3 aimTarget = Vector3.Zero;
                if (!Graphics.Manager.Instance.Letterbox)
                {
                    // The mouse ray is followed by the Z gap between the gun and the near point;
                    // the XY difference from the gun to that point is the aim vector.
                    Vector3 p = CalculateTransform((int)CaptainBones.GunBone).Translation;

                    Matrix identity = Matrix.CreateTranslation(0, 0, 0);
                    Vector3 nearsource = IxvaZa.Assets.Manager.Instance.GraphicsDevice.Viewport.Unproject(new Vector3(MousePos.X, MousePos.Y,
                            0), IxvaZa.Graphics.Camera.Instance.Projection,
                            IxvaZa.Graphics.Camera.Instance.View, identity);

                    Vector3 farsource = IxvaZa.Assets.Manager.Instance.GraphicsDevice.Viewport.Unproject(new Vector3(MousePos.X, MousePos.Y,
                            1), IxvaZa.Graphics.Camera.Instance.Projection,
                            IxvaZa.Graphics.Camera.Instance.View, identity);

                    Vector3 direction = farsource - nearsource;
                    direction.Normalize();
                    Vector3 dist = p - nearsource;
                    aimTarget = nearsource + direction * Math.Abs(dist.Z);


                    aimAngle = new Vector2(aimTarget.X - p.X, aimTarget.Y - p.Y);
                }


                // breaks when you aim straight up or straight down
                if (aimAngle.Length() > 1.5f)
                {
                    // Aim updates need the target more than 1.5 units from the gun and the
                    // normalized direction under 0.98 in |Y|. Example: (0.1, 5) normalizes to Y of
                    // about 0.9998, so lastAim is kept unchanged.
                    aimAngle.Normalize();
                    if (Math.Abs(aimAngle.Y) < 0.98f)
                    {
                        lastAim = aimAngle;
                        lastAim.Normalize();
                    }
                }

                // lastAim stays zero until the first accepted aim, so no firing or camera shift
                // happens before then.
                if (lastAim.Length() != 0)
                {
                    if (GamePad.GetState(PlayerIndex.One).Triggers.Right > 0.5f &&
                        Control.Manager.GetSystem(0).Enabled)
                        this.bStartFiring = true;
                    // A click also restarts NotShootOrAimTimer, keeping aiming on while firing.
                    if (Mouse.GetState().LeftButton == ButtonState.Pressed &&
                        Control.Manager.GetSystem(0).Enabled)
                    {
                        this.bStartFiring = true;
                        NotShootOrAimTimer.Reset();
                        NotShootOrAimTimer.Start();
                    }
                    // The camera leads the aim by 6 units in X and 2 in Y, halved while moving.
                    // Example: aiming right while walking gives an offset of 3.
                    Camera.Instance.PrefPosAdd.X = lastAim.X * 6;
                    Camera.Instance.PrefPosAdd.Y = lastAim.Y * 2;
                    if (bRunning || bWalking)
                    {
                        Camera.Instance.PrefPosAdd.X /= 2;
                        Camera.Instance.PrefPosAdd.Y /= 2;
                    }
                    DoFiring(lastAim);
                }
            }
        }
        /// <summary>
        /// Both positions are resynced after recentring, so the jump to the centre does not count
        /// as movement and restart aiming.
        /// </summary>
        private void ResetMousePos()
        {
            Mouse.SetPosition(Graphics.Manager.ScreenWidth / 2, Graphics.Manager.ScreenHeight / 2);
            MousePos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
            LastMousePos = MousePos;
        }
        /// <summary>
        /// Each ordered pair of privates closer than 2 units, with under 1 unit of X gap, nudges
        /// the first 0.01 away from the second. Both members of a pair are visited, so they part.
        /// Example: X 5 and 5.4 move to 4.99 and 5.41. At equal X both move +0.01. It runs only
        /// while the captain is grounded.
        /// </summary>
        private void SeperatePrivates()
        {
            foreach (Private pri1 in Privates)
            {
                foreach (Private pri2 in Privates)
                {
                    if (pri1 != pri2)
                    {
                        Vector2 dist = pri1.Position - pri2.Position;
                        if (GroundAnchor.Anchored &&
                            dist.Length() < 2 &&
                            Math.Abs(dist.X) < 1)
                        {
                            if (dist.X < 0)
                                pri1.GroundAnchor.Move(-0.01f);
                            else
                                pri1.GroundAnchor.Move(0.01f);

                        }
                    }
                }
            }
        }
        /// <summary>
        /// With left false, returns the smallest X among active ropes whose Name lacks "left". With
        /// left true, returns the largest X among those whose Name contains "left". The ±1e9
        /// sentinels come back when none match, and the case-sensitive Contains does not match
        /// "Left".
        /// </summary>
        private float GetLowestXActiveVelvet(bool left)
        {
            float x = 1000000000;
            if (left)
                x = -1000000000;
            foreach (VelvetRopes j in VelvetRopes.VelvetRopeList)
            {
                if (j.Active)
                {
                    if (left && j.Name.Contains("left") || (!left && !j.Name.Contains("left")))
                    {
                        if (j.Position.X < x && !left)
                            x = j.Position.X;
                        if (j.Position.X > x)
                            if (left)
                                x = j.Position.X;
                    }
                }
            }

            return x;
        }
        public override void OnEndGround()
        {
            base.OnEndGround();
        }
        /// <summary>
        /// True while StartJump is held or a scripted jump runs. B can start a jump but does not
        /// keep it going.
        /// </summary>
        protected override bool KeepJumping
        {
            get
            {
                return Control.Manager.GetSystem(0).Held(IxvaZa.Control.ControlSystemButtons.StartJump) || this.ScriptedJump;
            }
        }
        /// <summary>
        /// While recording navigation with a pending drop, landing on ground not reachable on foot
        /// from that drop creates a node on the current segment, links it by a Drop connection and
        /// makes it the new drop. Landing on reachable ground removes the pending drop node and all
        /// its links instead.
        /// </summary>
        public override void OnLand()
        {
            if (NodeDropping && NavigationManager.Instance(this.NavPathIndex).LastDrop != null)
            {
                if (!NavigationManager.Instance(this.NavPathIndex).LastDrop.
                    ConnectedToByGround(GroundAnchor.ConnectedGround))
                {
                    var node = NavNode.Create(this.NavPathIndex, Position,
                        GroundAnchor.ConnectedGround.Segments[GroundAnchor.GroundSegment].ID,
                        GroundAnchor.GroundSegmentDelta);

                    // adding to navigation manager of this navigation path
                    if (!NavigationManager.Instance(this.NavPathIndex).NodeList.Contains(node))
                        NavigationManager.Instance(this.NavPathIndex).NodeList.Add(node);

                    if (NavigationManager.Instance(this.NavPathIndex).LastDrop != null)
                    {
                        NavConnection.
                            Create(this.NavPathIndex, NavConnectionType.Drop, NavigationManager.Instance(this.NavPathIndex).
                            LastDrop, node);
                        NavigationManager.Instance(this.NavPathIndex).LastDrop = node;
                    }
                    NavigationManager.Instance(this.NavPathIndex).JumpList.Clear();
                }
                else
                {
                    // Each connection is detached from the node at its other end before the drop
                    // node is removed from the node list and from its ground's list.
                    foreach (IxvaZa.Navigation.NavConnection j in
                        NavigationManager.Instance(this.NavPathIndex).LastDrop.InConnections)
                    {
                        j.In.Connections.Remove(j);
                    }
                    foreach (IxvaZa.Navigation.NavConnection j in NavigationManager.Instance(this.NavPathIndex).
                        LastDrop.Connections)
                    {
                        j.Out.InConnections.Remove(j);
                    }
                    NavigationManager.Instance(this.NavPathIndex).JumpList.Clear();
                    NavigationManager.Instance(this.NavPathIndex).NodeList.
                        Remove(NavigationManager.Instance(this.NavPathIndex).LastDrop);
                    NavigationManager.Instance(this.NavPathIndex).LastDrop.GroundSeg.Ground.NavNodes.
                        Remove(NavigationManager.Instance(this.NavPathIndex).LastDrop);
                    NavigationManager.Instance(this.NavPathIndex).LastDrop = null;
                }
            }
            // With no recorded ground, this returns before base.OnLand and before any jump
            // queuing.
            if (LastGround == null)
                return;
            // Walks up to ten neighbours right, then left, from the previous ground. Landing on
            // one of them is treated as the same walkway. Otherwise the finished jump is queued as
            // a gap crossing, unless scripted.
            if (LastGround != GroundAnchor.ConnectedGround)
            {
                Ground finder = LastGround;
                bool exit = false;
                for (int i = 0; i < 10; i++)
                {
                    finder = finder.Right;
                    if (finder == GroundAnchor.ConnectedGround)
                    {
                        exit = true;
                        break;
                    }
                    if (finder == null)
                        break;
                }
                if (!exit)
                {
                    finder = LastGround;
                    for (int i = 0; i < 10; i++)
                    {
                        finder = finder.Left;
                        if (finder == GroundAnchor.ConnectedGround)
                        {
                            exit = true;
                            break;
                        }
                        if (finder == null)
                            break;
                    }
                }
                if (!exit && !ScriptedJump)
                {
                    if (CurrentJump != null && !PrivateJumpQueue.Contains(CurrentJump))
                        PrivateJumpQueue.Add(CurrentJump);
                    CurrentJump = new Jump();
                }
                else if (!ScriptedJump)
                    CurrentJump = new Jump();
            }
            else
                if (!ScriptedJump)
                    CurrentJump = new Jump();
            base.OnLand();
        }

        /// <summary>
        /// The most recently created captain, or null before any Create.
        /// </summary>
        public static Captain Get()
        {
            return _captain;
        }

        /// <summary>
        /// Builds the one captain. It loads its model and idles it, blocks mouse aiming for 1000
        /// ms, makes model effect 8 visible, starts MousePos at (400, 300), clears
        /// PrivateJumpQueue, registers the instance for Get, and equips the Blaster.
        /// </summary>
        public static Captain Create()
        {
            AnimatedInstance instance = new AnimatedInstance();
            instance.CreateUnique("Characters/CHR_Captain");
            instance.AutoIdle = true;
            instance.PlayAnim("Idle");

            mouseControlBlockTimer.MillisecondsUntilExpire = 1000;
            mouseControlBlockTimer.Start();

            Captain loC = new Captain(instance);
            loC.MousePos = loC.LastMousePos;
            var f = (loC.Instance.Model.Meshes[0].Effects[8] as IxvaZa.Graphics.SkinnedModelBasicEffect);
            f.Visible = true;
            if (loC.RecordingBoss)
                loC.Instance.Scale *= 3;

            loC.MousePos = new Vector2(400, 300);
            Captain.PrivateJumpQueue.Clear();
            _captain = loC;

            loC.SetAmmo(AmmoType.Blaster);
            if (loC.RecordingBoss)
                loC.NavPathIndex = 1;
            return loC;
        }

        /// <summary>
        /// Returns -1 when the captain stands within 0.2 of the spot on both axes. Otherwise it
        /// returns the rank of the last private in list order within 0.3, or 1000 when none is
        /// there.
        /// </summary>
        public int IsPrivateStandingInSpot(float x, float y)
        {
            int rank = 1000;
            if (Math.Abs(Position.X - x) < 0.2f && Math.Abs(Position.Y - y) < 0.2f)
                return -1;
            foreach (Private j in Privates)
            {
                if (Math.Abs(j.Position.X - x) < 0.3f && Math.Abs(j.Position.Y - y) < 0.3f)
                    rank = j.Rank;
            }
            return rank;
        }
        /// <summary>
        /// Returns -1 when the captain is within 1.1 in X. Otherwise it returns the lowest rank
        /// among grounded, motionless privates within 1 unit, or 1000 if none. Example: ranks 2 and
        /// 0 both there gives 0.
        /// </summary>
        public int IsPrivateStandingInSpot(float x)
        {
            int rank = 1000;
            if (Math.Abs(Position.X - x) < 1.1)
                return -1;
            foreach (Private j in Privates)
            {
                if (Math.Abs(j.Position.X - x) < 1 && j.GroundAnchor.Anchored &&
                    j.GroundVelocity.Length() == 0 && rank > j.Rank)
                    rank = j.Rank;
            }
            return rank;
        }
        /// <summary>
        /// Launches the captain off the ground with velocity (-4, -4) and a looping fly animation
        /// locked in place. It sets ExplosionLanding and sets the VelocityMultiplier on the
        /// BaseEntity type to 0.3.
        /// </summary>
        internal void DoExplosionTakeoff()
        {
            GroundAnchor.Anchored = false;
            BaseEntity.VelocityMultiplier = .3f;
            var oldVel = Velocity;
            oldVel.Y = -4;
            oldVel.X = -4;
            ExplosionLanding = true;
            Instance.PlayAnimEx("Explosion_FlyLoop", 0.1f);
            Instance.Locked = true;
            Velocity.X = oldVel.X;
            Velocity.Y = oldVel.Y;
        }

        /// <summary>
        /// The music name playing before insanity began; restored when InsanityTimer expires.
        /// </summary>
        public string beforeMental = "";
        /// <summary>
        /// Hard X limits; moves toward a side already beyond its limit are dropped in both air and
        /// ground movement.
        /// </summary>
        public float MinX = -10000000;
        public float MaxX = 10000000;
        private Privates.AGXNodes.Musics beforeMentalMusic;

        /// <summary>
        /// Unlocks so the landing animation can replace the fly loop, plays it once into Idle, then
        /// locks again.
        /// </summary>
        internal void DoExplosionLand()
        {
            Instance.Locked = false;

            Instance.PlayAnimUnlooped("Explosion_Land", "Idle");
            Instance.Locked = true;
        }

        /// <summary>
        /// An 8 s gap between outer-band warnings, set in the constructor.
        /// </summary>
        private Timer celestiaWarnDelay = new Timer();
        /// <summary>
        /// Set once any death script has run, so no death script runs twice.
        /// </summary>
        public bool DoneDeadMessage;
        /// <summary>
        /// Last frame's letterbox state, used to detect the frame letterboxing switches on.
        /// </summary>
        public bool LastLetterbox;
        /// <summary>
        /// When true, losing every private does not start the PrivatesDead script.
        /// </summary>
        public bool AllowNoPrivates = false;

        /// <summary>
        /// The last accepted normalized aim; zero until the first valid mouse aim.
        /// </summary>
        Vector2 lastAim = new Vector2();
        /// <summary>
        /// Per-type counts indexed by ScannerEnemyType. The c-prefixed arrays hold the outer band,
        /// and the last arrays hold the previous frame.
        /// </summary>
        private int[] baddieCount = new int[(int)ScannerEnemyType.NUM];
        private int[] lastBaddieCount = new int[(int)ScannerEnemyType.NUM];
        private int[] cbaddieCount = new int[(int)ScannerEnemyType.NUM];
        private int[] clastBaddieCount = new int[(int)ScannerEnemyType.NUM];
        /// <summary>
        /// Milliseconds since each type was last counted; starts at 4000000 from the constructor.
        /// </summary>
        private float[] ctimeSinceLastBaddie = new float[(int)ScannerEnemyType.NUM];
        private float[] timeSinceLastBaddie = new float[(int)ScannerEnemyType.NUM];
        /// <summary>
        /// When set, runs BombPrivateDead after the shared 2 s DeadTimer without stopping the
        /// update.
        /// </summary>
        public bool BombGuyDead = false;
        public bool BlockPrivates = false;
    }
}
