/*
 * Drives a walking boss that chases the captain, stomps soldiers on the side it faces and loses
 * Life only from AntiViral hits in Shot, plus a BigEgg entity that plays its Idle animation and
 * can trigger the "plant_bomb" script once. Each HIV.Update first plays intro animations keyed on
 * the camera target's name. It then steps the recovery chain FallOver → GettingUp → Showboating →
 * Chasing on one shared FallOverTimer and applies Attack to the captain and every private. Next it
 * runs the current state's behaviour and the shared ground movement, and calls base.Update last.
 * When Life reaches zero, DoFallOver raises Stage, and Stage then picks the showboat taunt and the
 * size of the next Life pool.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using IxvaZa.Graphics;
using IxvaZa.Utility;
using IxvaZa.Maths;
using KiloWatt.Base.Physics;
using IxvaZa.Navigation;
using IxvaZa.Entities;
using IxvaZa.Audio;
using IxvaZa;
using KiloWatt.Base;
using IxvaZa.Allocation;

namespace Privates
{
    public class HIV : WalkingGameEntity
    {
        /// <summary>
        /// Static, so every HIV shares it: it is set true each frame in RunningToPath, Chasing or
        /// StompPunch, and false by Create and by each AntiViral hit.
        /// </summary>
        public static bool Active = false;

        public HIVState HIVState;
        public IxvaZa.Navigation.NavigationManager navManager = null;
        /// <summary>
        /// Paces the stompwalk footstep sound while running: it is armed at 150 ms on the first
        /// moving frame, then restarted after each sound.
        /// </summary>
        IxvaZa.Utility.StopwatchTimer StompSoundTimer = new IxvaZa.Utility.StopwatchTimer();
        public  bool bDoneIntro = false;
        public bool bDoneIntro2 = false;
        IxvaZa.Utility.Timer timer = new IxvaZa.Utility.Timer();
        /// <summary>
        /// Sets the length of a stomp lunge (2800 ms). Attack starts a stomp only while this timer
        /// is neither running nor expired, so it must be Reset before the next stomp.
        /// </summary>
        public IxvaZa.Utility.Timer StompTimer = new IxvaZa.Utility.Timer();
        /// <summary>
        /// Started for 100 ms on each AntiViral hit; while it runs, Update cuts the run distance to
        /// 60%.
        /// </summary>
        public IxvaZa.Utility.Timer SinceShotTimer = new IxvaZa.Utility.Timer();
        /// <summary>
        /// Hits left before the next knockdown; Create replaces this default with the
        /// initial-health tweakable.
        /// </summary>
        public int Life = 50;
        public float[] WaterHeightStages = { 62f, 30f, 17f, -21f, -53f, -98f, -150f };

        /// <summary>
        /// One timer serves the whole recovery chain: 3000 or 5000 ms down, 500 ms getting up, then
        /// 1400 ms showboating.
        /// </summary>
        public IxvaZa.Utility.Timer FallOverTimer = new IxvaZa.Utility.Timer();
        /// <summary>
        /// Stays -1 until the first knockdown; DoFallOver raises it before it is used to pick the
        /// taunt and the next Life pool.
        /// </summary>
        public int Stage = -1;


        public Microsoft.Xna.Framework.Audio.Cue saying = null;


        /// <summary>
        /// Counts milliseconds spent without a ground anchor and drops back to zero on any anchored
        /// frame.
        /// </summary>
        float TimeSinceGroundAnchored = 0;


        System.Random rand = new System.Random();

        /// <summary>
        /// When false, Attack returns at once, so nothing is stomped or knocked back.
        /// </summary>
        public bool DoAttack = true;

        public HIV(AnimatedInstance Instance)
            : base(Instance)
        {
            this.StompTimer.MillisecondsUntilExpire = 2800;
            this.timer.MillisecondsUntilExpire = 20000;
        }




        /// <summary>
        /// The recovery chain is advanced before attacks are checked, so a state that ends this
        /// frame already allows or blocks attacks. The movement block then reads whatever state the
        /// switch left, and base.Update runs last.
        /// </summary>
        public override void Update(GameTime time)
        {
            this.IdealRange = 0.0f;
            this.connectedToCapByGround = this.ConnectedToCapByGround();

            if (IxvaZa.Graphics.Camera.Instance.Target != null)
            {
                // Each intro plays once, when the camera target's name matches, at 0.7 speed with
                // the instance locked; the bDoneIntro flags stop it from replaying.
                if (IxvaZa.Graphics.Camera.Instance.Target.Name == "AIDS_cam_01" && !bDoneIntro)
                {
                    Instance.PlayAnimUnlooped("HereItComes", "Idle");
                    this.Instance.Locked = true;
                    Instance.instances_["HereItComes"].Speed = 0.7f;
                    this.bDoneIntro = true;
                }

                if (IxvaZa.Graphics.Camera.Instance.Target.Name == "AIDS_cam_03" && !bDoneIntro2)
                {
                    Instance.PlayAnimUnlooped("Aids", "Idle");
                    this.Instance.Locked = true;
                    Instance.instances_["Aids"].Speed = 0.7f;
                    this.bDoneIntro2 = true;
                }
            }

            // The three checks run in sequence within one frame. Each one re-arms FallOverTimer
            // for the next step until Chasing restores normal behaviour.
            if (HIVState == HIVState.FallOver && FallOverTimer.Expired)
            {
                Instance.PlayAnimUnlooped("GetUp", "Idle");

                FallOverTimer.Reset();
                FallOverTimer.MillisecondsUntilExpire = 500;

                FallOverTimer.Start();
                HIVState = HIVState.GettingUp;
            }

            if (HIVState == HIVState.GettingUp && FallOverTimer.Expired)
            {
                FallOverTimer.Reset();
                FallOverTimer.MillisecondsUntilExpire = 1400;
                FallOverTimer.Start();

                HIVState = HIVState.Showboating;

                // Stage has just been raised by DoFallOver, so the first getup uses case 0. Stage
                // 5 gives 5 % 4 = 1 (WooAids02) and Stage 6 gives case 2. A Stage of -1 with
                // FallOver restored by ReadStream gives -1 % 4 = -1 in C#, which only the default
                // case matches, so no taunt plays.
                switch (Stage % 4)
                {
                    case 0:
                        Instance.PlayAnimUnlooped("WooAids", "Idle");
                        AudioManager.Instance.PlaySound("HIV_woo_AIDS");
                        break;

                    case 1:
                        Instance.PlayAnimUnlooped("WooAids02", "Idle");
                        AudioManager.Instance.PlaySound("HIV_woo2");
                        break;

                    case 2:
                        Instance.PlayAnimUnlooped("HereItComes", "Idle");
                        AudioManager.Instance.PlaySound("HIV_hereItComes");
                        break;

                    case 3:
                        Instance.PlayAnimUnlooped("Aids", "Idle");
                        AudioManager.Instance.PlaySound("HIV_youCantShootMe");
                        break;

                    default:
                        break;
                }
            }

            if (this.HIVState == HIVState.Showboating && FallOverTimer.Expired)
            {
                FallOverTimer.Reset();

                // The end of Showboating lifts the invulnerability that DoFallOver set.
                this.IsShootable = true;

                this.HIVState = HIVState.Chasing;
            }

            if (SetUpLevels.water != null && Stage >= 0)
            {
                float waterRiseSpeed = (float)SetUpLevels.water.RiseSpeed;
            }

            // Attack also returns early in these three states, so the privates loop below behaves
            // the same way.
            if (this.HIVState != HIVState.FallOver && this.HIVState != HIVState.GettingUp && this.HIVState != HIVState.Showboating)
            {
                this.Attack(Captain.Get());
            }

            // Iterates an array copy, so a hit that changes Privates cannot disturb the loop.
            foreach (Private priv in Captain.Get().Privates.ToArray())
            {
                this.Attack(priv);
            }

            // States without a case here, such as Waiting and the recovery states, do no per-state
            // work.
            switch (HIVState)
            {
                case HIVState.RunningToPath:
                    Active = true;
                    this.IsShootable = true;
                    // Within 2 units of the path's start node in X, the boss switches to Chasing
                    // with zero run input, and FollowNavPath takes over next frame; otherwise it
                    // keeps running to the node.
                    if (Math.Abs(Position.X - LastNavNode.Position.X) < 2)
                    {
                        this.HIVState = HIVState.Chasing;
                        this.SetRun(0);
                    }

                    else
                    {
                        this.RunToNextNode();
                    }
                    break;

                case HIVState.Chasing:
                    this.IsShootable = true;

                    this.DoChasing(time);
                    Active = true;
                    break;

                case HIVState.StompPunch:
                    this.IsShootable = true;
                    this.DoStompPunch(time);
                    Active = true;
                    break;
            }

            // Skipped in StompPunch, where DoStompPunch moves the boss itself, and in the recovery
            // states.
            if (this.HIVState != HIVState.StompPunch && this.HIVState != HIVState.FallOver && this.HIVState != HIVState.GettingUp && this.HIVState != HIVState.Showboating)
            {
                if (this.fRunDelta != 0.0f && this.GroundAnchor.Anchored)
                {
                    float dist = this.GetMoveDistance();
                    // For example, fRunDelta 1 and MaxFloorSpeed 0.5 give 0.4 per frame from
                    // GetMoveDistance, cut to 0.24 for 100 ms after a hit.
                    if (this.SinceShotTimer.Running)
                        dist *= 0.6f;

                    // GroundVelocity is the displacement the anchor actually produced, which can
                    // differ from dist.
                    Vector2 pos = new Vector2(this.Position.X, this.Position.Y);
                    this.GroundAnchor.Move(dist);
                    Vector2 pos2 = new Vector2(this.Position.X, this.Position.Y);
                    this.GroundVelocity = pos2 - pos;

                    this.GroundSpeed = this.fRunDelta * this.MaxFloorSpeed * this.RunSpeedScale;

                    if (this.fRunDelta < 0)
                        this.Facing = Facing.Left;

                    else
                        this.Facing = Facing.Right;

                    Instance.Facing = Facing;
                    Instance.Locked = false;

                    if (Instance.Anim.Contains("Run") == false && Instance.Anim.Contains("Walk") == false)
                        Instance.Anim = "LastBlend";

                    Instance.PlayAnimEx("Run", 0.1f);

                    // A timer that is neither running nor expired is fresh. This arms it once, and
                    // later frames restart it after each expiry.
                    if (!this.StompSoundTimer.Running && !this.StompSoundTimer.Expired)
                    {
                        this.StompSoundTimer.MillisecondsUntilExpire = 150;
                        this.StompSoundTimer.MillisecondsUntilStart = 150;
                        StompSoundTimer.Start();
                    }

                    if (this.StompSoundTimer.Expired)
                    {
                        AudioManager.Instance.PlaySound("stompwalk");
                        StompSoundTimer.Start();
                    }
                }

                else if (this.GroundAnchor.Anchored)
                    Instance.PlayAnim("Idle", 0.1f);
            }

            // Milliseconds is only the millisecond part of the elapsed TimeSpan, so a frame of one
            // second or more adds less than its full length.
            TimeSinceGroundAnchored += time.ElapsedGameTime.Milliseconds;

            if (this.GroundAnchor.Anchored)
                this.TimeSinceGroundAnchored = 0;

            // After 5 s off the ground, the boss is dropped onto the closest floor at the
            // captain's X plus 20.
            if (this.TimeSinceGroundAnchored > 5000)
            {
                this.TimeSinceGroundAnchored = 0;
                PlaceOnClosestYFloor(Captain.Get().Position.X + 20);
            }

            base.Update(time);
        }

        /// <summary>
        /// Lunges in the facing direction until StompTimer's 2800 ms run out. Each frame moves
        /// ±0.17 × 0.8 × 0.2 = ±0.0272 × MaxFloorSpeed, e.g. 0.0136 with MaxFloorSpeed 0.5.
        /// </summary>
        void DoStompPunch(GameTime time)
        {
            if (this.StompTimer.Expired)
            {
                // Reset returns the timer to fresh, which Attack needs before it can start another
                // stomp.
                this.StompTimer.Reset();
                this.HIVState = HIVState.Chasing;
                return;
            }

            float dist = 0;

            if (this.Facing == Facing.Left)
                dist = -0.17f * MaxFloorSpeed * 0.8f;

            else
                dist = 0.17f * MaxFloorSpeed * 0.8f;

            dist *= 0.2f;

            Vector2 pos = new Vector2(this.Position.X, this.Position.Y);
            this.GroundAnchor.Move(dist);
            Vector2 pos2 = new Vector2(this.Position.X, this.Position.Y);
            this.GroundVelocity = pos2 - pos;

            // GroundSpeed and Facing are taken from fRunDelta, not from the lunge, so the next
            // frame's lunge follows the current run input.
            this.GroundSpeed = this.fRunDelta * this.MaxFloorSpeed * this.RunSpeedScale;

            if (this.fRunDelta < 0)
                this.Facing = Facing.Left;

            else
                this.Facing = Facing.Right;

            Instance.Facing = Facing;
            Instance.PlayAnim("Stomp01", 0.1f);
        }

        /// <summary>
        /// The boss aims for the captain's own X, with no offset.
        /// </summary>
        public override float FindIdealXSpot()
        {
            return Captain.Get().Position.X;
        }

        /// <summary>
        /// Stomps a soldier within 7 units in X and Y, no more than 0.2 beyond the soldier in Y,
        /// and on the side the boss faces. Example: boss at (10, 5) facing right, soldier at (15,
        /// 5): dx 5 &lt; 7, 5 &lt;= 5.2, dy 0 &lt; 7 and 15 - 10 &gt; 0, so the soldier is hit.
        /// </summary>
        public void Attack(BaseSoldier soldier)
        {
            if (DoAttack == false)
                return;

            // Unless the boss is down, rising or showboating, any soldier mid-teleport puts it into
            // Waiting, which no case in the Update switch handles, so chasing stops until something
            // else sets the state.
            if (soldier.TeleportTimer.Running && this.HIVState != HIVState.FallOver && this.HIVState != HIVState.GettingUp && this.HIVState != HIVState.Showboating)
                this.HIVState = HIVState.Waiting;

            if (this.HIVState == HIVState.FallOver || this.HIVState == HIVState.GettingUp || this.HIVState == HIVState.Showboating)
                return;

            // Soldiers whose TeleportTimer has expired or is running, or who are fully
            // transparent, are left alone.
            if (soldier.TeleportTimer.Expired)
                return;

            if (soldier.TeleportTimer.Running || soldier.Instance.Alpha == 0)
                return;

            if (Math.Abs(Position.X - soldier.Position.X) < 7f && Position.Y <= soldier.Position.Y + 0.2f && Math.Abs(Position.Y - soldier.Position.Y) < 7)
            {
                if (Facing == Facing.Right && soldier.Position.X - Position.X > 0)
                {
                    // Damage applies only when Hit returns true, but the knockback below is
                    // applied either way.
                    if (soldier.Hit(false))
                        soldier.Health -= PrivatesHelper.Tweakables.AIDSStompDamage;

                    soldier.GroundAnchor.Anchored = false;
                    soldier.Velocity = new ZcVector2(2, -1);

                    // While a stomp is underway, further hits still damage and knock back but do
                    // not restart StompTimer.
                    if (!StompTimer.Running && !StompTimer.Expired)
                    {
                        this.HIVState = HIVState.StompPunch;
                        StompTimer.Start();

                        AudioManager.Instance.PlaySound("HIV_AIDS_stomp");
                    }
                }

                // A soldier at exactly the boss's X matches neither side and is not hit.
                if (Facing == Facing.Left && soldier.Position.X - Position.X < 0)
                {
                    if (soldier.Hit(false))
                        soldier.Health -= PrivatesHelper.Tweakables.AIDSStompDamage;

                    soldier.GroundAnchor.Anchored = false;
                    soldier.Velocity = new ZcVector2(-2, -1);

                    if (!StompTimer.Running && !StompTimer.Expired)
                    {
                        this.HIVState = HIVState.StompPunch;

                        StompTimer.Start();

                        AudioManager.Instance.PlaySound("HIV_AIDS_stomp");
                    }
                }
            }
        }

        /// <summary>
        /// Taunts with a chance of 1 in 800 per call. Of the five cases, comingToGetYou and
        /// woo_AIDS take two each, so each plays 2/5 of the time and hereItComes 1/5.
        /// </summary>
        void DoChasing(GameTime time)
        {
            if (rand.Next(800) == 0)
            {
                int t = rand.Next(5);
                switch (t)
                {
                    case 0:
                        AudioManager.Instance.PlaySound("HIV_comingToGetYou");
                        break;

                    case 1:
                        AudioManager.Instance.PlaySound("HIV_comingToGetYou");
                        break;

                    case 2:
                        AudioManager.Instance.PlaySound("HIV_woo_AIDS");
                        break;

                    case 3:
                        AudioManager.Instance.PlaySound("HIV_woo_AIDS");
                        break;

                    case 4:
                        AudioManager.Instance.PlaySound("HIV_hereItComes");
                        break;
                }
            }


            // A new route is needed whenever the captain is airborne or the last A* search found
            // no path.
            if (!Captain.Get().GroundAnchor.Anchored)
                this.NeedRoute = true;

            if (AStar.PathFound == false)
                this.NeedRoute = true;

            if (this.NeedRoute == true)
            {
                // Paths are searched only when both bodies stand on ground and NeedToPath agrees;
                // otherwise the else branch steers by X alone.
                if (Captain.Get().GroundAnchor.ConnectedGround != null && this.GroundAnchor.ConnectedGround != null && this.NeedToPath())
                {
                    //Search for a path between AI and Captain's current location.
                    NavNode endNode;

                    endNode = (NavNode)Captain.Get().GroundAnchor.ConnectedGround.FindNearestNode(Captain.Get());

                    NavNode startNode = (NavNode)this.GroundAnchor.ConnectedGround.FindNearestNode(this);

                    // When both share the same nearest node, no search runs and the run input is
                    // left as it was.
                    if (endNode != startNode && endNode != null && startNode != null)
                    {
                        // RerouteTimer is started for 300 ms below whenever it is not running, so
                        // a search is tried at most once per 300 ms window.
                        if (!RerouteTimer.Running && AStar.SearchPath(startNode.AStarNode, endNode.AStarNode))
                        {
                            //If a path has been found, store it and start walking
                            ArcIndex = 0;

                            LastNavNode = startNode;
                            NeedRoute = false;

                            CurrentConnection = AStar.PathByArcs[ArcIndex].Connection;

                            // If the boss is 2 or more units from the start node in X, it first
                            // runs there in RunningToPath.
                            if (Math.Abs(Position.X - LastNavNode.Position.X) >= 2)
                                HIVState = HIVState.RunningToPath;

                            bDoWallCollision = true;

                        }

                        if (!this.RerouteTimer.Running)
                        {
                            this.RerouteTimer.MillisecondsUntilExpire = 300;
                            this.RerouteTimer.Start();
                        }
                    }
                }
                else
                {
                    // Steers toward the captain while more than 0.4 units away in X. Closer than
                    // that, it stops only when NeedToPath reports no path is needed.
                    if (Math.Abs(Captain.Get().Position.X - Position.X) > 0.4f)
                    {
                        if (Captain.Get().Position.X > Position.X)
                            this.SetRun(1);

                        else if (Captain.Get().Position.X < this.Position.X)
                            this.SetRun(-1);

                        else if (NeedToPath() == false)
                            this.SetRun(0);
                    }

                    else
                    {
                        if (NeedToPath() == false)
                            this.SetRun(0);
                    }
                }
            }

            // The path is followed only while Chasing with a stored route, so RunningToPath
            // finishes first.
            if (HIVState == HIVState.Chasing && !NeedRoute)
                this.FollowNavPath();

        }

        /// <summary>
        /// Base handling runs only when the boss's Y exceeds the captain's and a route was already
        /// needed; NeedRoute is set in every case.
        /// </summary>
        public override void OnEndGround()
        {
            if (this.Position.Y > Captain.Get().Position.Y && NeedRoute)
            {
                base.OnEndGround();
            }

            NeedRoute = true;
        }

        /// <summary>
        /// Run distance per frame is 80% of fRunDelta × MaxFloorSpeed, without RunSpeedScale.
        /// </summary>
        protected override float GetMoveDistance()
        {
            return this.fRunDelta * this.MaxFloorSpeed * 0.8f;
        }

        /// <summary>
        /// The first check is signed: ideal 5 and X 20 give -15 &lt; 10. So a captain at lower X,
        /// or less than 10 units higher, returns false.
        /// </summary>
        protected override bool NeedToFollowCaptain()
        {
            float ideal = this.FindIdealXSpot();

            if (ideal - Position.X < 10)
                return false;


            // Beyond that, a target more than 10 units away in a straight line forces following;
            // otherwise the base rule decides.
            if ((this.GetTargetPos() - new Vector2(this.Position.X, this.Position.Y)).Length() > 10)
                return true;

            return base.NeedToFollowCaptain();
        }

        /// <summary>
        /// Facing left always uses -30. Facing right starts at 109 and later matches win, so an
        /// anim name containing both Run and HereItComes gets 140.
        /// </summary>
        public override void SetPreferredFacingAngle()
        {
            if (Instance.Facing == Facing.Left)
                this.TargetFacingAngle = -30;

            else
            {
                this.TargetFacingAngle = 109;
                if (Instance.Anim.Contains("Run"))
                    this.TargetFacingAngle = 180;

                if (Instance.Anim.Contains("Stomp01"))
                    this.TargetFacingAngle = 180;

                if (Instance.Anim.Contains("HereItComes"))
                    this.TargetFacingAngle = 140;

                if (Instance.Anim.Contains("AIDS"))
                    this.TargetFacingAngle = 140;
            }
        }

        /// <summary>
        /// Copies position, depth, facing and angle onto the instance before drawing it, and clears
        /// the hit tint once ColourAddClear runs out.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Instance.Position.X = Position.X;
            Instance.Position.Y = Position.Y;
            Instance.Position.Z = this.Depth;

            Instance.FacingAngle = FacingAngle;

            if (ColourAddClear.Expired)
                Instance.ColourAdd = Vector4.Zero;

            Instance.Facing = Facing;

            Instance.Draw(gameTime);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Every shot sparks action music and returns true. Only AntiViral ammo scores 10, spawns a
        /// red floaty and costs Life.
        /// </summary>
        public override bool Shot(Vector3 poshit, AmmoType Type)
        {
            Vector2 Noise = new Vector2();

            AIDirector.Instance.SparkActionMusic();

            if (Type != AmmoType.AntiViral)
                return true;

            else
            {
                InGameScore.Instance.AddScore(10);

                // Noise on each axis lies between -0.5 and 0.49: rand.Next(100) gives 0 to 99,
                // which is divided by 100 and reduced by 0.5.
                Noise.X = rand.Next(100) / 100.0f;
                Noise.X = Noise.X - 0.5f;

                Noise.Y = rand.Next(100) / 100.0f;
                Noise.Y = Noise.Y - 0.5f;

                Life--;

                InGameScore.Instance.ScoreFloatyList.Add(new InGameScore.ScoreFloaty(10,
                    poshit + new Vector3(Noise, this.Depth),
                    Color.Red));

                if (Life == 0)
                {
                    AudioManager.Instance.PlaySound("HIV_takeDamage");
                    DoFallOver();

                    // Stage has already been raised by DoFallOver. With, say, base 40 and stage
                    // multiplier 10, Stage 2 gives 60, which grows to 90 with one private and 120
                    // with two; other counts keep 60.
                    Life = PrivatesHelper.Tweakables.AIDSBaseHealthPerKnockdown + Stage * PrivatesHelper.Tweakables.AIDSStageMultiplierHealthPerKnockdown;

                    switch (Captain.Get().Privates.Count)
                    {
                        case 1:
                            {
                                Life = (int)(Life * 1.5f);
                                break;
                            }
                        case 2:
                            {
                                Life = (int)(Life * 2.0f);
                                break;
                            }
                    }
                }
                else
                    if (rand.Next(7) == 0)
                        AudioManager.Instance.PlaySound("HIV_takeDamage");

                // The 100 ms slow and the 50 ms tint are re-armed on every AntiViral hit,
                // including the knockdown hit.
                SinceShotTimer.MillisecondsUntilExpire = 100;
                SinceShotTimer.Start();

                Instance.ColourAdd = new Vector4(1.0f, 0.6f, 0.5f, 1);

                this.ColourAddClear.MillisecondsUntilExpire = 50;
                this.ColourAddClear.Start();

                Active = false;
                return true;
            }
        }

        void DoFallOver()
        {
            // Stage stops at 6; the sixth knockdown (Stage 5) keeps the boss down for 5 s, and all
            // other knockdowns for 3 s.
            if (Stage <= 5)
                Stage++;

            // Stays unshootable until Showboating ends, so knockdowns cannot chain.
            this.IsShootable = false;

            HIVState = HIVState.FallOver;


            // Returns a pending stomp timer to fresh, so a stomp can start after the boss
            // recovers.
            StompTimer.Reset();

            Instance.PlayAnimUnlooped("KnockDown", "KnockDownIdle");

            if (Stage == 5)
                FallOverTimer.MillisecondsUntilExpire = 5000;
            else
                FallOverTimer.MillisecondsUntilExpire = 3000;

            FallOverTimer.Start();
        }

        /// <summary>
        /// Only HIVState is written here, ahead of the base data, and ReadStream must read it in
        /// the same order; Life, Stage and the timers are not written here.
        /// </summary>
        public override void Serialize(BinaryWriter stream)
        {
            stream.Write((int)HIVState);

            base.Serialize(stream);
        }

        public override void ReadStream(BinaryReader stream)
        {
            HIVState = (HIVState)stream.ReadInt32();

            base.ReadStream(stream);
        }

        /// <summary>
        /// Builds and registers the boss. It loads the model at 4x scale, builds the navigation
        /// map, and stores the boss in SetUpLevels.HIV with the initial-health tweakable as Life.
        /// The boss starts unshootable and facing right.
        /// </summary>
        public static HIV Create(Vector2 pos)
        {
            Active = false;
            AnimatedInstance AInstance = new AnimatedInstance();
            AInstance.Create("Characters/HIV");

            AInstance.AutoIdle = false;

            AInstance.PlayAnim("Idle");
            AInstance.Scale = new Vector3(4, 4, 4);

            // Each part's effect is cast to SkinnedModelBasicEffect to set a 0.7 ambient light; a
            // part with another effect type throws InvalidCastException.
            foreach (ModelMesh mesh in AInstance.Model.Meshes)
            {
                foreach (ModelMeshPart meshpart in mesh.MeshParts)
                {
                    ((SkinnedModelBasicEffect)meshpart.Effect).AmbientLightColor = new Vector3(0.7f, 0.7f, 0.7f);
                }
            }

            HIV created = new HIV(AInstance);
            AInstance.bInterpolateFrames = true;
            created.CreateNavigationMap();
            created.DoPathFindingBehaviour = true;
            created.IsShootable = false;

            AInstance.name = "HIV";
            created.AmmoWeakType = (int)AmmoType.AntiViral;

            created.Facing = Facing.Right;

            created.Position = new ZcVector2(pos.X, pos.Y);

            SetUpLevels.HIV = created;

            created.Life = PrivatesHelper.Tweakables.AIDSInitialHealth;
            return created;
        }


    }

    /// <summary>
    /// Egg entity that ignores shots, is left out of AI direction, and triggers the plant_bomb
    /// script once when the captain comes near.
    /// </summary>
    public class BigEgg : BaseBaddieEntity
    {
        private float size = 0.3f;
        public float Speed = 0.15f;

        public Vector2 DyingPos = new Vector2();

        public int Life = 1;
        public float ThinkDelay = 1300;
        public IxvaZa.Utility.Timer ThinkTimer = new IxvaZa.Utility.Timer();

        public bool LatchedOn = false;

        public SpermState State;

        public float TargetAngle = 0;

        bool bRiggedBomb = false;

        public BigEgg(AnimatedInstance Instance)
            : base(Instance)
        {

        }

        #region Sperm Search Code

        /// <summary>
        /// Aims at the captain with the X distance tripled and Y raised by 8. Example: captain 2
        /// units further in X at the same Y gives (6, 8); Atan(0.75) ≈ 0.6435, and the X &gt; 0, Y
        /// &gt; 0 branch gives 2π - 0.6435 + π/2 ≈ 7.21.
        /// </summary>
        public void Explore()
        {
            Microsoft.Xna.Framework.Vector2 Vec;

            Vec.X = (Captain.Get().Position.X - this.Position.X) * 3;
            Vec.Y = ((Captain.Get().Position.Y - this.Position.Y ) +8);

            GetTargetAngle(Vec);
        }

        public void Dying()
        {

        }

        /// <summary>
        /// Turns Atan(X / Y) into an angle by quadrant; for example (6, -8) gives Atan(-0.75) ≈
        /// -0.6435, then 2π + 0.6435 - π ≈ 3.785. A zero component matches no branch, so the raw
        /// Atan stays: (3, 0) makes X / Y infinite and gives π/2, while (0, 0) gives NaN.
        /// </summary>
        private void GetTargetAngle(Vector2 vec)
        {
            TargetAngle = (float)Math.Atan((vec.X / vec.Y));

            if (vec.X > 0 && vec.Y > 0)
            {
                TargetAngle = MathHelper.TwoPi - TargetAngle;
                TargetAngle += MathHelper.PiOver2;
            }

            if (vec.X > 0 && vec.Y < 0)
            {
                TargetAngle = MathHelper.TwoPi - TargetAngle;
                TargetAngle -= MathHelper.PiOver2;
                TargetAngle -= MathHelper.PiOver2;
            }

            if (vec.X < 0 && vec.Y < 0)
            {
                TargetAngle = MathHelper.TwoPi - TargetAngle;
                TargetAngle -= MathHelper.PiOver2;
            }

            if (vec.X < 0 && vec.Y > 0)
            {
                TargetAngle = MathHelper.TwoPi - TargetAngle;
                TargetAngle += MathHelper.PiOver2;
            }
        }

        #endregion


        #region Generate Attack Paths

        public override void GenerateAttackPath()
        {
        }

        #endregion

        /// <summary>
        /// FaceLeft and FaceRight set the fixed angles π/2 and -π/2.
        /// </summary>
        public override void FaceLeft()
        {
            TargetAngle = MathHelper.PiOver2;
        }

        public override void FaceRight()
        {
            TargetAngle = -MathHelper.PiOver2;
        }

        /// <summary>
        /// Affects any soldier within 1.5 units, but only when Hit returns true. That soldier takes
        /// 2 damage and is thrown left when the egg's X velocity is negative, and right otherwise,
        /// including at zero.
        /// </summary>
        public void DoCollide(BaseSoldier soldier)
        {
            if ((soldier.Position - new Vector2(Position.X, Position.Y)).Length() < 1.5f)
            {
                if (soldier.Hit(false))
                {
                    soldier.Health -= 2;
                    soldier.GroundAnchor.Anchored = false;


                    if (Velocity.X < 0)
                        soldier.Velocity = new ZcVector2(-1.5f, -2.0f);

                    else
                        soldier.Velocity = new ZcVector2(1.5f, -2.0f);
                }
            }
        }

        #region Update
        override public void Update(GameTime time)
        {
            Instance.Update(time);

            // Once CurrentAttackDelta reaches 1 and the captain's instance is within 10 units in
            // 3D, plant_bomb runs; bRiggedBomb limits this to one run per egg.
            if (CurrentAttackDelta >= 1.0f)
            {
                if (!bRiggedBomb)
                {
                    if ((Captain.Get().Instance.Position - Instance.Position).Length() < 10)
                    {
                        AGX.AGXManager.Instance.RunScript("plant_bomb");
                        bRiggedBomb = true;
                    }
                }
            }

            MakeBoundingBox();
        }
        #endregion

        #region PreDraw
        /// <summary>
        /// Reapplied before every draw: offset 1 unit up, depth -2, ground-aligned Z angle and 4x
        /// scale.
        /// </summary>
        public override void PreDraw()
        {
            this.PositionOffset = new Vector3(0, 1, 0);
            this.Instance.Position.Z = -2;
            this.Instance.UseGroundZAngle = true;

            this.Instance.Scale = new Microsoft.Xna.Framework.Vector3(4f, 4f, 4f);

        }
        #endregion

        #region Draw
        public override void Draw(GameTime gameTime)
        {
            PreDraw();

            base.Draw(gameTime);
        }
        #endregion

        /// <summary>
        /// One generator shared by every BigEgg.
        /// </summary>
        static readonly Random rand = new Random();

        /// <summary>
        /// Offsets each axis by rand.Next(Max × 1000) / 1000 - Max / 2; Max 2 gives 0 to 1.999
        /// minus 1, so -1 to 0.999. Vector3 is a struct, so the caller sees the change only through
        /// the return value. Max below 0.001 truncates to Next(0), which returns 0 and leaves an
        /// offset of -Max/2, while a negative Max makes Next throw.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 AddRandom(Microsoft.Xna.Framework.Vector3 Position, float Max)
        {
            Position.X += ((int)(rand.Next((int)(Max * 1000)))) / 1000.0f - Max / 2;
            Position.Y += ((int)(rand.Next((int)(Max * 1000)))) / 1000.0f - Max / 2;
            Position.Z += ((int)(rand.Next((int)(Max * 1000)))) / 1000.0f - Max / 2;

            return Position;
        }

        #region Shot
        /// <summary>
        /// Ignores every ammo type and returns false.
        /// </summary>
        public override bool Shot(Vector3 pos, AmmoType Type)
        {
            return false;
        }
        #endregion

        public override bool CanBeAIDirected()
        {
            return false;
        }

        /// <summary>
        /// Sets specular power 64, specular colour (0.8, 0.8, 0.6) and the specularEnabled and
        /// specularMulti parameters on every mesh part. It returns an egg with collision off, no
        /// weak ammo type, the slow path system on, and not shootable.
        /// </summary>
        public static BigEgg Create()
        {
            AnimatedInstance AInstance = new AnimatedInstance();

            AInstance.Create("Characters/BigEgg");
            foreach (ModelMesh mesh in AInstance.Model.Meshes)
            {
                foreach (ModelMeshPart meshpart in mesh.MeshParts)
                {
                    ((SkinnedModelBasicEffect)meshpart.Effect).Material.SpecularPower = 64.0f;
                    ((SkinnedModelBasicEffect)meshpart.Effect).Material.SpecularColor = new Vector3(0.8f, 0.8f, 0.6f);

                    ((SkinnedModelBasicEffect)meshpart.Effect).Parameters["specularEnabled"].SetValue(true);
                    ((SkinnedModelBasicEffect)meshpart.Effect).Parameters["specularMulti"].SetValue(1);
                }
            }

            BigEgg created = new BigEgg(AInstance);
            created.CollisionEnabled = false;

            created.Instance.PlayAnim("Idle");
            created.AmmoWeakType = (int)AmmoType.None;
            created.UseSlowPathSystem = true;
            created.IsShootable = false;


            return created;
        }
    }
}
