/*
 * Drives one soldier in a captain's squad. Each frame, Update uses ground connectivity and the
 * captain's state to decide whether the soldier stands, runs to its formation slot, walks an A*
 * route across the navigation graph, or stops to shoot. Movement passes through GetMoveDistance,
 * which scales the run input by the captain's walk delta and by the distance to CurrentTargetPos,
 * and then moves the ground anchor; the distance moved chooses the run or walk animation.
 * ShootEnemies takes the first usable entry from the captain's distance list, switches ammo after
 * a timed delay and fires once the reaction timer expires. Create is the only way to build a
 * Private: it takes the rank from a shared static counter, registers the soldier as a life
 * listener and adds it to the captain's list.
 */
using System;
using Microsoft.Xna.Framework;
using IxvaZa.Entities;
using IxvaZa.Graphics;
using IxvaZa.Map;
using IxvaZa.Navigation;
using IxvaZa.Utility;

namespace Privates
{
    public class Private : BaseSoldier, IObjectLifeListener
    {
        /// <summary>
        /// One generator shared by every Private. It drives reaction time, aim error, aim drift,
        /// ammo-switch jitter, skin choice and the occasional flip of JockeyDelta.
        /// </summary>
        static readonly Random rand = new Random();

        /// <summary>
        /// Captain and Rank are still unset while this constructor runs, because Create assigns
        /// them afterwards, so nothing here may depend on either of them.
        /// </summary>
        private Private(AnimatedInstance Instance)
            : base(Instance)
        {
            this.AStar = new AStar(NavigationManager.Instance(0).Graph);
            QuickTeleportTimer.MillisecondsUntilExpire = 10000f;
            this.IdleTimer.MillisecondsUntilExpire = 30f;
            // Next(200) returns 0 to 199, so ReactionTime falls between 100 and 299 ms.
            // ReactionTimer then gates how soon ShootEnemies may fire.
            this.ReactionTime = (float)rand.Next(200) + 100f;
            this.ReactionTimer.MillisecondsUntilExpire = this.ReactionTime;
            this.ShootReactionTimer.MillisecondsUntilExpire = 800f;
            this.IsShootable = false;
            // This gives a value from 0 to 0.999 in steps of 0.001.
            this.AngleError = (float)rand.Next(1000) / 1000f;
            this.Health = PrivatesHelper.Tweakables.PrivateHealth;
            this.LoseHatHealth = PrivatesHelper.Tweakables.PrivateHatHealth;
        }

        /// <summary>
        /// Reached through the map manager's LifeListeners list that Create registers with.
        /// Clearing the reference stops ShootEnemies from aiming at an entity that has been
        /// removed.
        /// </summary>
        public void OnObjectDestroyed(BaseEntity Entity)
        {
            if (this.FireTarget == Entity)
            {
                this.FireTarget = null;
            }
        }

        public void OnObjectCreated(BaseEntity Entity)
        {
        }

        /// <summary>
        /// While the soldier is engaging an enemy, the base jump test is skipped so that it holds
        /// its firing position.
        /// </summary>
        protected override bool NeedsToJump()
        {
            if (this.PrivateState == Privates.PrivateState.EngageEnemy)
            {
                return false;
            }
            return base.NeedsToJump();
        }

        /// <summary>
        /// Searches outward along the ground chain, up to 10 segments on each side at once, for the
        /// captain's ground. If it finds it, JumpIndex moves to the end of the captain's
        /// PrivateJumpQueue, so the queued jumps are skipped. Only neighbours are tested: the first
        /// pass checks the segments directly left and right.
        /// </summary>
        public void TestDestroyJumps()
        {
            if (!this.GroundAnchor.Anchored)
            {
                return;
            }
            int num = 10;
            IxvaZa.Collision.Ground connectedGround = this.GroundAnchor.ConnectedGround;
            if (connectedGround == null)
            {
                return;
            }
            if (this.Jumping)
            {
                return;
            }
            if (Privates.Captain.Get().GroundAnchor.ConnectedGround == null)
            {
                return;
            }
            IxvaZa.Collision.Ground left = connectedGround.Left;
            IxvaZa.Collision.Ground right = connectedGround.Right;
            bool flag = false;
            // The left and right cursors advance on their own. Once a side reaches null it stays
            // null, and it can never match because the captain's ground was checked to be non-null
            // above.
            for (int i = 0; i < num; i++)
            {
                if (left == Privates.Captain.Get().GroundAnchor.ConnectedGround)
                {
                    flag = true;
                    break;
                }
                if (right == Privates.Captain.Get().GroundAnchor.ConnectedGround)
                {
                    flag = true;
                    break;
                }
                if (left != null)
                {
                    left = left.Left;
                }
                if (right != null)
                {
                    right = right.Right;
                }
            }
            // JumpIndex only ever moves forward here, never back.
            if (flag && this.JumpIndex < Privates.Captain.PrivateJumpQueue.Count)
            {
                this.JumpIndex = Privates.Captain.PrivateJumpQueue.Count;
            }
        }

        /// <summary>
        /// At the end of a ground segment, a jockeyed soldier reverses JockeyDelta and paces back.
        /// Otherwise the base handles the edge and CapJump is set, which OnLand needs before it
        /// will advance JumpIndex.
        /// </summary>
        public override void OnEndGround()
        {
            if (this.IsJockeyed)
            {
                this.JockeyDelta = -this.JockeyDelta;
            }
            else
            {
                base.OnEndGround();
                this.CapJump = true;
            }
        }

        /// <summary>
        /// Refreshes bCanMove through the captain's slot calculation. The slot X that the captain
        /// returns is discarded, and the base result is returned instead.
        /// </summary>
        public override float FindIdealXSpot()
        {
            this.bCanMove = false;
            this.Captain.FindIdealXSpot(this.Rank, ref this.bCanMove);
            return base.FindIdealXSpot();
        }

        /// <summary>
        /// The steps run in a fixed order: timeouts, state choice, route search, run input, the
        /// actual ground move with its animation, and finally base.Update. Later steps read fields
        /// such as PrivateState, fRunDelta and TargetX that earlier steps set in the same frame.
        /// </summary>
        public override void Update(GameTime time)
        {
            this.SetIsDoingReactionAnim();
            // Dead soldiers, and soldiers mid-teleport, skip all AI and get only the base update.
            if (this.Dead || this.SuperDead || this.TeleportTimer.Running)
            {
                base.Update(time);
                return;
            }
            // Acts as a stuck-soldier limit. It triggers after more than 15 s without a path, or
            // more than 20 s unanchored while no node override is set. Health is set below zero
            // before Hit so that the hit is fatal.
            if ((double)this.NoPathTime > 15000.0 || ((double)this.GroundAnchor.TimeSinceAnchored > 20000.0 && !this.TeleportTimer.Running && !this.NodeOverride))
            {
                this.Health = -1f;
                this.Hit(true);
            }
            if (this.TeleportTimer.Running)
            {
                this.NoPathTime = 0.0f;
                this.GroundAnchor.TimeSinceAnchored = 0.0f;
            }
            if (this.GroundAnchor.Anchored)
            {
                this.bDoWallCollision = true;
            }
            // The soldier's run speed scale tracks the captain's RunDelta every frame.
            this.RunSpeedScale = this.Captain.RunDelta;
            this.connectedToCapByGround = this.ConnectedToCapByGround();
            bool flag1 = false;
            if (!this.BlockAI)
            {
                // When no path is needed, the soldier stops and follows, unless it is already
                // engaging. If it has no ground connection to the captain while HIV.Active is
                // false, it engages instead.
                if (!this.NeedToPath())
                {
                    this.SetRun(0.0f);
                    if (this.PrivateState != Privates.PrivateState.EngageEnemy)
                    {
                        this.PrivateState = Privates.PrivateState.FollowCaptain;
                    }
                    if (this.ConnectedStyleToCapByGround() == WalkingGameEntity.ConnectedStyle.Not && !HIV.Active)
                    {
                        this.PrivateState = Privates.PrivateState.EngageEnemy;
                    }
                }
                else
                {
                    // When a path is needed, the soldier switches to Pathing. The exception is a
                    // soldier that is engaging and still within IdealRange of GetTargetPos; it
                    // keeps shooting.
                    if (this.PrivateState != Privates.PrivateState.EngageEnemy || (double)(this.Position - this.GetTargetPos()).Length() > (double)this.IdealRange)
                    {
                        this.PrivateState = Privates.PrivateState.Pathing;
                    }
                }
                // When the captain is firing and is within this soldier's IdealRange, the soldier
                // is forced to stop and engage. Node override and HIV.Active both block this.
                if (this.Captain.bStartFiring && (this.Captain.Position - (Vector2)this.Position).Length() <= (float)this.IdealRange && !this.NodeOverride && !HIV.Active)
                {
                    this.SetRun(0.0f);
                    this.PrivateState = Privates.PrivateState.EngageEnemy;
                }
                // With HIV.Active, a soldier within 4 units in X of its target position, and not
                // pathing, stops and engages.
                if (HIV.Active&&Math.Abs(GetTargetPos().X - this.Position.X) < 4.0f&&PrivateState != Privates.PrivateState.Pathing)
                {
                    this.SetRun(0.0f);
                    this.PrivateState = Privates.PrivateState.EngageEnemy;
                }

                // This finds whether an override path has been connected to this one, then positions appropriately
                if (this.PathOverridePath != null && this.GroundAnchor.Anchored)
                {
                    // flag1 becomes true once this soldier's current ground has any ground
                    // connection to the override ground. In that case it can walk straight to
                    // PathOverride and needs no A* route.
                    WalkingGameEntity.ConnectedStyle connectedStyle = this.ConnectedStyleToGroundByGround(this.PathOverridePath);
                    if (connectedStyle != WalkingGameEntity.ConnectedStyle.Not)
                    {
                        flag1 = true;
                    }
                }

                // Walks at half run toward PathOverride.X until within 3 units. MaxOverrideSpeed
                // of 0.1 later replaces the distance moved per frame. Example: with PathOverride.X
                // at 20 and Position.X at 10, SetRun(0.5) is called and each move is 0.1.
                if (this.NodeOverride && flag1  && this.GroundAnchor.Anchored)
                {
                    if(Math.Abs(this.PathOverride.X - this.Position.X)>3.0f)
                    {
						if (this.PathOverride.X > this.Position.X)
						{
                            this.SetRun(0.5f);
                            this.MaxOverrideSpeed=0.1f;
						}
						else if (this.PathOverride.X < this.Position.X)
						{
                            this.SetRun(-0.5f);
                            this.MaxOverrideSpeed = 0.1f;
						}
						else
						{
							this.SetRun(0.0f);
						}
                    }
                    else
                    {
                        this.SetRun(0.0f);
                    }
                }
                else
                {
                    // A route is searched only while NeedRoute is set, a path is needed, and the
                    // captain is not blocking privates.
                    if (this.NeedRoute && this.NeedToPath() && !this.Captain.BlockPrivates)
                    {
                        // Requires the soldier's own ground. It also requires either a grounded
                        // captain or a node override, and either no ground connection to the
                        // captain or a node override.
                        if ((this.Captain.GroundAnchor.ConnectedGround != null || this.NodeOverride) && this.GroundAnchor.ConnectedGround != null && (this.ConnectedStyleToCapByGround() == WalkingGameEntity.ConnectedStyle.Not||this.NodeOverride))
                        {
                            IxvaZa.Navigation.NavNode goalNode = null;
                            // This is the captains nearest node to where they are
                            if (!this.NodeOverride)
                            {
                                // Without an override, the goal is the node nearest the captain on
                                // the captain's ground. With an override, it is the node nearest
                                // PathOverride anywhere in graph 0.
                                goalNode = this.Captain.GroundAnchor.ConnectedGround.FindNearestNode(this.Captain);
                            }
                            else
                            {
                                goalNode = this.FindNearestNode(this.PathOverride);
                            }
                            if (goalNode != null && this.NodeOverride)
                            {
                                // Stores the goal node's ground as the override ground, so the
                                // flag1 test can detect next frame when that ground becomes
                                // reachable.
                                this.PathOverridePath = goalNode.GroundSeg.Ground;
                            }
                            IxvaZa.Navigation.NavNode ownNode = this.GroundAnchor.ConnectedGround.FindNearestNode(this);
                            // A search runs only when the two nodes differ, both exist, and
                            // RerouteTimer is idle. That limits how often A* is called.
                            if (goalNode != ownNode && goalNode != null && ownNode != null && !this.RerouteTimer.Running)
                            {
                                    // A* runs from the private's own node (ownNode) to the goal
                                    // node (goalNode).
                                    if (this.AStar.SearchPath(ownNode.AStarNode, goalNode.AStarNode))
                                    {
                                        // On success the soldier starts at arc 0 and records its
                                        // start node. NeedRoute is cleared so that the Pathing
                                        // branch below calls FollowNavPath.
                                        this.ArcIndex = 0;
                                        this.LastNavNode = ownNode;
                                        this.NoPathTime = 0.0f;
                                        NeedRoute = false;
                                        this.CurrentConnection = this.AStar.PathByArcs[this.ArcIndex].Connection;
                                        this.PrivateState = PrivateState.Pathing;
                                        this.bDoWallCollision = true;
                                    }
                                    else
                                    {
                                        // On failure, NoPathTime grows toward the 15 s limit while
                                        // the soldier runs straight toward the captain's X.
                                        this.NoPathTime += (float)time.ElapsedGameTime.Milliseconds;
                                        if (this.Captain.Position.X > this.Position.X)
                                        {
                                            this.SetRun(1f);
                                        }
                                        else if (this.Captain.Position.X < this.Position.X)
                                        {
                                            this.SetRun(-1f);
                                        }
                                    }
                                    // Starts after every attempt, whether it succeeded or failed.
                                    // The delay is staggered by rank: rank 0 waits 3400 ms and
                                    // rank 3 waits 3550 ms.
                                    if (!this.RerouteTimer.Running)
                                    {
                                        this.RerouteTimer.MillisecondsUntilExpire = (float)(3400 + this.Rank * 50);
                                        this.RerouteTimer.Start();
                                    }
                            }
                            else
                            {
                                // The same fallback applies when the nodes match or the reroute
                                // timer is still running. Waiting out the timer therefore also
                                // counts toward NoPathTime.
                                this.NoPathTime += (float)time.ElapsedGameTime.Milliseconds;
                                if (this.Captain.Position.X > this.Position.X)
                                {
                                    this.SetRun(1f);
                                }
                                else if (this.Captain.Position.X < this.Position.X)
                                {
                                    this.SetRun(-1f);
                                }
                            }
                        }
                    }
                    else if (!this.NeedToPath())
                    {
                        // Being back on connected ground clears the stuck counter.
                        this.NoPathTime = 0.0f;
                        this.SetRun(0.0f);
                    }
                    // While the captain is airborne, and no node override is set, the route is
                    // marked stale. Stopping the timer lets the next grounded frame search at
                    // once.
                    if (!this.Captain.GroundAnchor.Anchored && !this.NodeOverride)
                    {
                        this.NeedRoute = true;
                        this.RerouteTimer.Stop();
                    }
                }
            }
            this.LastCapGround = this.Captain.GroundAnchor.ConnectedGround;
            // A scripted walk overrides the AI. fRunDelta is set to plus or minus
            // ScriptedWalkSpeed, with a 0.2 dead zone. GetMoveDistance returns that value unscaled
            // in this case.
            if (this.ScriptedWalk)
            {
                if ((double)this.ScriptedXPosition - (double)this.Position.X > 0.200000002980232)
                {
                    this.fRunDelta = 1f;
                    this.fRunDelta *= this.ScriptedWalkSpeed;
                }
                else if ((double)this.ScriptedXPosition - (double)this.Position.X < -0.200000002980232)
                {
                    this.fRunDelta = -1f;
                    this.fRunDelta *= this.ScriptedWalkSpeed;
                }
                else
                {
                    this.SetRun(0.0f);
                }
                this.TargetX = this.ScriptedXPosition;
            }
            else if (!this.BlockAI)
            {
                // Skipped while the override ground is reachable, because the override walk above
                // already controls running.
                if (!this.NodeOverride||(this.ConnectedStyleToGroundByGround(this.PathOverridePath)==WalkingGameEntity.ConnectedStyle.Not))
                {
                    if (!this.NeedToPath() && !this.Captain.BlockPrivates)
                    {
                        // runDelta depends on the distance to TargetX: under 6 gives 0.85, under
                        // 12 gives 0.98, and anything else gives 1.05. FollowCaptain passes it to
                        // SetRun.
                        if ((double)Math.Abs(this.TargetX - this.Position.X) < 6.0)
                        {
                            this.runDelta = 0.85f;
                        }
                        else if ((double)Math.Abs(this.TargetX - this.Position.X) < 12.0)
                        {
                            this.runDelta = 0.98f;
                        }
                        else
                        {
                            this.runDelta = 1.05f;
                        }
                        // Following clears any firing flags, so the soldier does not keep shooting
                        // while it moves to its slot.
                        if (this.NeedToFollowCaptain())
                        {
                            this.NoPathTime = 0.0f;
                            this.bStartFiring = false;
                            this.bFiring = false;
                            this.PrivateState = Privates.PrivateState.FollowCaptain;
                            this.FollowCaptain();
                        }
                        else if (!IxvaZa.Graphics.Manager.Instance.Letterbox)
                        {
                            if (this.PrivateState == Privates.PrivateState.EngageEnemy)
                            {
                                this.NoPathTime = 0.0f;
                                this.ShootEnemies();
                            }
                            // Pins TargetX to the current X, so the distance tests in
                            // GetMoveDistance and the next frame's runDelta read zero.
                            this.TargetX = this.Position.X;
                        }
                    }
                    else if (!this.Captain.BlockPrivates)
                    {
                        // A pathing soldier runs faster than a following one. The RunningToPath
                        // state is promoted to Pathing here.
                        this.runDelta = 1.2f;
                        if (this.PrivateState == Privates.PrivateState.RunningToPath)
                        {
                            this.PrivateState = Privates.PrivateState.Pathing;
                        }
                        // FollowNavPath is called only once a route exists (NeedRoute is false)
                        // and the captain is alive.
                        if (this.PrivateState == Privates.PrivateState.Pathing && !this.NeedRoute && (double)this.Captain.Health > 0.0)
                        {
                            this.FollowNavPath();
                        }
                    }
                }
            }
            else
            {
                this.SetRun(0.0f);
            }
            // The ground move happens only when there is run input or the soldier is jockeyed, the
            // soldier is anchored, and no hit reaction is playing.
            if (((double)this.fRunDelta != 0.0 || this.IsJockeyed) && this.GroundAnchor.Anchored && !this.bDoingHitReaction)
            {
                    // A soldier that is teleporting, or fully transparent, plays Idle instead of
                    // moving.
                    if (!this.TeleportTimer.Running&&this.Instance.Alpha!=0.0f)
                    {

                        Vector2 groundVelocity = Captain.GroundVelocity;
                        // In Wait, run input is scaled by the horizontal part of the captain's
                        // movement direction. Example: a captain velocity of (3,4) normalises to
                        // (0.6,0.8), so fRunDelta is multiplied by 0.6.
                        if (this.Captain.GroundVelocity != Vector2.Zero && this.PrivateState == Privates.PrivateState.Wait)
                        {
                            groundVelocity.Normalize();
                            this.fRunDelta *= 1f * Math.Abs(groundVelocity.X);
                        }
                        // Restarted on every moving frame, so ShootEnemies cannot fire until a
                        // full ReactionTime has passed after the soldier stops.
                        this.ReactionTimer.Reset();
                        this.ReactionTimer.Start();
                        if (this.IsJockeyed)
                        {
                            this.fRunDelta = this.JockeyDelta;
                        }
                        float moveDistance = this.GetMoveDistance();
                        // Under a node override, only the sign of the move is kept, and its size
                        // becomes MaxOverrideSpeed.
                        if (this.NodeOverride)
                        {
                            if (moveDistance < 0.0f)
                            {
                                moveDistance = -this.MaxOverrideSpeed;
                            }
                            else
                            {
                                moveDistance = this.MaxOverrideSpeed;
                            }
                        }
                        // GroundVelocity is the real displacement after the ground move.
                        // GroundSpeed is the requested speed.
                        Vector2 posBefore = new Vector2(this.Position.X, this.Position.Y);
                        this.GroundAnchor.Move(moveDistance);
                        Vector2 posAfter = new Vector2(this.Position.X, this.Position.Y);
                        this.GroundVelocity = posAfter - posBefore;
                        this.GroundSpeed = this.fRunDelta * this.MaxFloorSpeed * this.RunSpeedScale;
                        this.Ducking = false;
                        // Facing comes from the sign of fRunDelta, so a value of zero faces right.
                        if ((double)this.fRunDelta < 0.0)
                        {
                            this.Facing = Facing.Left;
                        }
                        else
                        {
                            this.Facing = Facing.Right;
                        }
                        this.Instance.Facing = this.Facing;
                        // Moves larger than 0.1 play Run, and smaller ones play Walk_B. When the
                        // current animation is neither run nor walk, Anim is first set to
                        // "LastBlend" and unlocked before the new animation is played.
                        if ((double)Math.Abs(moveDistance) > 0.100000001490116)
                        {
                            this.Instance.Locked = false;
                            if (!this.Instance.Anim.Contains("Run") && !this.Instance.Anim.Contains("Walk"))
                            {
                                this.Instance.Anim = "LastBlend";
                                this.Instance.Locked = false;
                            }
                            this.Instance.PlayAnim("Run", 0.1f);
                        }
                        else
                        {
                            this.Instance.Locked = false;
                            if (!this.Instance.Anim.Contains("Run") && !this.Instance.Anim.Contains("Walk"))
                            {
                                this.Instance.Anim = "LastBlend";
                                this.Instance.Locked = false;
                            }
                            this.Instance.PlayAnim("Walk_B", 0.1f);
                        }
                    }
                    else
                    {
                        this.Instance.PlayAnim("Idle", 0.1f);
                    }
            }
            else if (!this.ScriptedAiming)
            {
                // Idle plays when the soldier is not engaging, or is engaging with no target and
                // no running MinimumShootTimer. It plays only when nothing is queued and the
                // current animation is not a Bomb one.
                if ((!this.MinimumShootTimer.Running && this.FireTarget == null) || this.PrivateState != Privates.PrivateState.EngageEnemy)
                {
                    if (this.Instance.NextAnim == "" && !this.Instance.Anim.Contains("Bomb"))
                    {
                        this.Instance.PlayAnim("Idle", 0.1f);
                    }
                    
                }
            }
            // Keeps the model's Z in step with the entity's depth every frame.
            this.Instance.Position.Z = this.Depth;
            // About once per 200 frames, JockeyDelta flips, which reverses the pacing direction.
            if (rand.Next(200) == 0)
            {
                this.JockeyDelta = -this.JockeyDelta;
            }
            // The base update runs last, after the run input and animation for this frame are set.
            base.Update(time);
        }
        /// <summary>
        /// A linear scan over every node in graph 0. The starting distance is 10E6 (1e7). The
        /// result is null when the node list is empty or every node is farther than that.
        /// </summary>
        private IxvaZa.Navigation.NavNode FindNearestNode(Vector2 pathOverride)
        {
            IxvaZa.Navigation.NavNode returnNode = null;
            float smallestDistance =(float)10E6;
            foreach (IxvaZa.Navigation.NavNode thisNode in IxvaZa.Navigation.NavigationManager.Instance(0).NodeList)
            {
                float distance = (thisNode.Position - pathOverride).Length();
                if (distance < smallestDistance)
                {
                    smallestDistance = distance;
                    returnNode = thisNode;
                }
            }
            return returnNode;
        }
        /// <summary>
        /// A scripted walk returns fRunDelta as is. Otherwise the value passes through several
        /// adjustments described below.
        /// </summary>
        protected override float GetMoveDistance()
        {
            if (ScriptedWalk)
            {
                return fRunDelta;
            }
            float num = this.fRunDelta * this.MaxFloorSpeed * this.RunSpeedScale;
            // When the soldier would move faster than the captain's nonzero TotalWalkDelta, the
            // step keeps its own sign but takes the captain's size. Example: num = -0.5 and
            // TotalWalkDelta = 0.3 give -0.3.
            if (Math.Abs(num) > Math.Abs(Captain.TotalWalkDelta)
                && Captain.TotalWalkDelta != 0.0f)
            {
                if (num < 0.0f && Captain.TotalWalkDelta > 0.0f)
                {
                    num = -Captain.TotalWalkDelta;
                }
                else if (num > 0.0f && Captain.TotalWalkDelta < 0.0f)
                {
                    num = -Captain.TotalWalkDelta;
                }
                else
                {
                    num = Captain.TotalWalkDelta;
                }
            }
            // Moves are cut to 60% while the captain is in the air.
            if (!Privates.Captain.Get().GroundAnchor.Anchored)
            {
                num *= 0.6f;
            }
            // Applies the same 0.85, 0.98 or 1.05 bands that Update uses for runDelta, based on
            // the distance to TargetX.
            if ((double)Math.Abs(this.TargetX - this.Position.X) < 6.0)
            {
                num *= 0.85f;
            }
            else if ((double)Math.Abs(this.TargetX - this.Position.X) < 12.0)
            {
                num *= 0.98f;
            }
            else
            {
                num *= 1.05f;
            }
            // The catch-up factor is 1 + distance/10 from CurrentTargetPos. Example: 5 units away
            // gives a factor of 1.5; at the target, the factor is skipped.
            float num2 = (CurrentTargetPos - (Vector2)Position).Length();
            if (num2 > 0.0f)
            {
                num2 = 1f + num2 / 10f;
                num *= num2;
            }
            return num;
        }
        /// <summary>
        /// While an override ground is set, the target is the override point. Otherwise it is
        /// TargetX at the captain's height.
        /// </summary>
        public override Vector2 GetTargetPos()
        {
            if (this.PathOverridePath != null)
            {
                return this.PathOverride;
            }
            return new Vector2(this.TargetX, this.Captain.Position.Y);
        }



        /// <summary>
        /// Runs each frame while the soldier is engaging. It first drops invalid targets and
        /// handles ammo switching, then picks a new target if none is set, and finally fires when
        /// ReactionTimer allows.
        /// </summary>
        private void ShootEnemies()
        {
            if (this.GroundAnchor.Anchored)
            {
                this.SetRun(0.0f);
                // A target that can no longer be shot, or has been killed, is dropped.
                if (this.FireTarget != null)
                {
                    if (!this.FireTarget.IsShootable)
                    {
                        this.FireTarget = null;
                    }
                    else if (this.FireTarget.Killed)
                    {
                        this.FireTarget = null;
                    }
                }
                // With no target but MinimumShootTimer still running, a 1-in-100 roll picks a new
                // drift. X falls in about -0.03 to 0.03 and Y in 0 to 0.03, and the drift nudges
                // FireDirection each shot.
                if (this.MinimumShootTimer.Running && this.FireTarget == null && rand.Next(100) == 0)
                {
                    this.DirectionChange = new Vector2(rand.Next(200) / 100f - 1f, rand.Next(200) / 100f);
                    this.DirectionChange *= 0.03f;
                    if (DirectionChange.Y < 0.0f)
                    {
                        this.DirectionChange.Y = 0.0f;
                    }
                }
                // A switch delay that has expired applies the ammo type the target was weak to,
                // then resets the timer.
                if (this.AmmoSwitchTimer.Expired)
                {
                    this.SetAmmo((Privates.AmmoType)this.LastAmmoWeakType);
                    this.AmmoSwitchTimer.Reset();
                }
                if (this.FireTarget != null)
                {

                    // A mismatched ammo type schedules a switch. The delay is 3000 × UnlockDelta
                    // if the captain already uses the needed ammo, and 6000 × UnlockDelta
                    // otherwise, plus 0–199 ms. With UnlockDelta of 1 that is 3000–3199 ms.
                    if (this.FireTarget.AmmoWeakType != (int)this.AmmoType && !this.AmmoSwitchTimer.Running)
                    {
                        if ((int)this.Captain.AmmoType == this.FireTarget.AmmoWeakType)
                        {
                            this.AmmoSwitchTimer.MillisecondsUntilExpire = 3000f * AttainmentManager.Instance.UnlockDelta+(float)rand.Next(200);
                        }
                        else
                        {
                            this.AmmoSwitchTimer.MillisecondsUntilExpire = 6000f * AttainmentManager.Instance.UnlockDelta + (float)rand.Next(200);
                        }
                        this.AmmoSwitchTimer.Start();
                        this.LastAmmoWeakType = this.FireTarget.AmmoWeakType;
                    }
                    // The target is dropped when it is farther than the range of the current ammo.
                    if ((this.FireTarget.Position - (Vector2)this.Position).Length() > MaxBaddieDist(this.FireTarget, this.AmmoType))
                    {
                        this.FireTarget = null;
                    }
                }
                if (this.FireTarget == null && !this.MinimumShootTimer.Running)
                {
                    this.bStartFiring = false;
                }
                if (this.FireTarget == null && !this.MinimumShootTimer.Running)
                {
                    this.Instance.PlayAnim("Idle");
                }
                if (this.FireTarget != null && !this.FireTarget.IsShootable)
                {
                    this.bFiring = false;
                    this.FireTarget = null;
                }
                // Takes the first non-killed entry in the captain's DistanceList, in list order.
                // Syphillis and Clammy entries with alpha below 0.2 are passed over. Choosing a
                // target starts MinimumShootTimer and sets bStartFiring.
                if (this.FireTarget == null)
                {
                    if (!this.MinimumShootTimer.Running)
                    {
                        this.bStartFiring = false;
                    }
                    if (this.Captain.DistanceList.Count > 0)
                    {
                        foreach (Dist dist in this.Captain.DistanceList)
                        {
                            if (!dist.Entity.Killed)
                            {
                                if (dist.Entity is Syphillis)
                                {
                                    if (((Syphillis)dist.Entity).Instance.Alpha < 0.2f)
                                    {
                                        continue;
                                    }
									this.FireTarget = dist.Entity as BaseGameEntity;
                                    SetupMinimumShootAndDirectionChange();
									this.bStartFiring = true;
                                    break;
                                }
                                if (dist.Entity is Clammy)
                                {
                                    if (((Clammy)dist.Entity).Alpha < 0.2f)
                                    {
                                        continue;
                                    }
									this.FireTarget = dist.Entity as BaseGameEntity;
                                    SetupMinimumShootAndDirectionChange();
									this.bStartFiring = true;
                                    break;
                                }
                                this.FireTarget = dist.Entity as BaseGameEntity;
                                SetupMinimumShootAndDirectionChange();
                                this.bStartFiring = true;
                                break;
                            }
                        }
                    }
                }
                if (!this.ScriptedAiming)
                {
                    // Firing continues while the minimum shoot time runs, even with no target.
                    if (this.MinimumShootTimer.Running || this.FireTarget != null)
                    {
                        if (!this.IsJockeyed)
                        {
                            // With a target, the soldier aims from GunPos to the target. Without
                            // one, it drifts the last direction by DirectionChange. The shot goes
                            // halfway between the last and new directions. Example: (1,0) and
                            // (0,1) give (0.707,0.707).
                            if (this.ReactionTimer.Expired)
                            {
                                this.ShootDelayMax = 120f;
                                this.bStartFiring = true;
                                this.bFiring = true;
                                if (this.FireTarget != null)
                                {
                                    this.FireDirection = new Vector2(this.FireTarget.Position.X, this.FireTarget.Position.Y) - new Vector2(this.GunPos.X, this.GunPos.Y);
                                }
                                else
                                {
                                    FireDirection += DirectionChange;
                                }
                                FireDirection.Normalize();
                                Vector2 point2_ = Vector2.Lerp(this.LastFireDirection, this.FireDirection, 0.5f);
                                point2_.Normalize();
                                this.AimAngle = Vector2.Zero;
                                this.DoFiring(point2_);
                                if (!this.bStartFiring)
                                {
                                    this.FireTarget = null;
                                }
                                this.LastFireDirection = this.FireDirection;
                                return;
                            }
                            // A soldier that is not yet allowed to fire starts the reaction
                            // countdown.
                            if (!this.ReactionTimer.Running)
                            {
                                this.ReactionTimer.Start();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shooting lasts 2000–2999 ms after a target is chosen, so the soldier keeps firing
        /// briefly even if the target is lost. It also seeds a fresh aim drift.
        /// </summary>
        private void SetupMinimumShootAndDirectionChange()
        {
			this.MinimumShootTimer.MillisecondsUntilExpire = (float)(2000 + rand.Next(1000));
			this.MinimumShootTimer.Start();
			this.DirectionChange = new Vector2(rand.Next(200) / 100f - 1f, rand.Next(200) / 100f);
			this.DirectionChange *= 0.03f;
			if (DirectionChange.Y < 0.0f)
			{
				this.DirectionChange.Y = 0.0f;
			}
        }

        /// <summary>
        /// FormUp always forces following, and having no ground connection to the captain blocks
        /// it. An engaging soldier within 10 units stays put unless HIV.Active. Beyond 10 units it
        /// follows unless waiting. A waiting soldier follows once its slot is more than 0.2 away,
        /// and with HIV.Active it follows when more than 5 away in X.
        /// </summary>
        protected override bool NeedToFollowCaptain()
        {
            if (this.Captain.FormUp)
            {
                return true;
            }
            if(this.ConnectedStyleToCapByGround()==WalkingGameEntity.ConnectedStyle.Not)
            {
                return false;
            }
            bool moveAllowed = false;
            float num1 = this.Captain.FindIdealXSpot(this.Rank, ref moveAllowed);
            if (this.PrivateState == Privates.PrivateState.EngageEnemy)
            {
                Vector2 vector2 = this.Captain.Position - (Vector2)this.Position;
                if ((double)vector2.Length() < 10.0&&!HIV.Active)
                {
                    return false;
                }
            }
            Vector2 vector2_1 = this.Captain.Position - (Vector2)this.Position;
            if ((double)vector2_1.Length() > 10.0 && this.PrivateState != Privates.PrivateState.Wait)
            {
                return true;
            }
            if ((double)(new Vector2(num1, this.Captain.Position.Y) - (Vector2)this.Position).Length() > 0.200000002980232 && this.PrivateState == Privates.PrivateState.Wait)
            {
                return true;
            }
            if (HIV.Active &&Math.Abs(this.Position.X-num1)>5.0f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets CurrentTargetPos to the captain's slot for this rank, which GetMoveDistance uses
        /// for catch-up. It runs at runDelta toward that slot and stays still within 0.2. When the
        /// captain reports bCanMove false, run input is left unchanged.
        /// </summary>
        private void FollowCaptain()
        {
            float num1 = this.Captain.FindIdealXSpot(this.Rank, ref this.bCanMove);
            if (!this.bCanMove)
            {
                return;
            }
            this.CurrentTargetPos = new Vector2(num1, this.Captain.Position.Y);
            if ((double)num1 > (double)this.Position.X && (double)num1 - (double)this.Position.X > 0.200000002980232)
            {
                this.SetRun(this.runDelta);
            }
            else
            {
                if ((double)num1 >= (double)this.Position.X || (double)num1 - (double)this.Position.X >= -0.200000002980232)
                    return;
                this.SetRun(-this.runDelta);
            }
        }

        /// <summary>
        /// Range depends on the ammo type: AntiBac 10, Blaster 19, AntiViral 19 (or 100 against
        /// HPV), and 30 for any other type.
        /// </summary>
        public static float MaxBaddieDist(BaseEntity entity, AmmoType ammoType)
        {
            switch (ammoType)
            {
                case Privates.AmmoType.AntiBac:
                    return 10.0f;
                case Privates.AmmoType.Blaster:
                    return 19.0f;
                case Privates.AmmoType.AntiViral:
                    if (entity is HPV)
                    {
                        return 100.0f;
                    }
                    return 19.0f;
                default:
                    return 30.0f;
            }
        }

        /// <summary>
        /// An empty jump list counts as clear. Otherwise the result is false when the captain's
        /// IsPrivateStandingInSpot, checked at the first jump position, returns a value below this
        /// soldier's rank.
        /// </summary>
        private bool JumpPathClear(Jump queue)
        {
            if (queue.JumpPositions.Count == 0)
            {
                return true;
            }
            Vector2 position = queue.JumpPositions[0];
            if (this.Captain.IsPrivateStandingInSpot(position.X, position.Y) < this.Rank)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks one of three skin textures at random and assigns it to the diffuse map of effect 1
        /// on the model's first mesh.
        /// </summary>
        public void ReplaceSkinTexture()
        {
            var texture = default(Microsoft.Xna.Framework.Graphics.Texture2D);
            switch (rand.Next(3))
            {
                default:
                    texture = IxvaZa.Assets.Manager.Instance.GetTexture("Characters/Privates_Skin_03");
                    break;
                case 0:
                    texture = IxvaZa.Assets.Manager.Instance.GetTexture("Characters/Privates_Skin_02");
                    break;
                case 1:
                    texture = IxvaZa.Assets.Manager.Instance.GetTexture("Characters/Privates_Skin_04");
                    break;
                case 2:
                    texture = IxvaZa.Assets.Manager.Instance.GetTexture("Characters/Privates_Skin_03");
                    break;

            }
            ((SkinnedModelBasicEffect)Instance.
                    Model.Meshes[0].Effects[1]).DiffuseMap
                    = texture;
        }

        /// <summary>
        /// JumpIndex advances only when the jump began after OnEndGround set CapJump. Collision and
        /// velocity are switched back on after every landing.
        /// </summary>
        public override void OnLand()
        {
            if (this.Jumping && this.CapJump)
            {
                this.JumpIndex++;
                this.JumpFrameIndex = 0;
            }
            this.Jumping = false;
            this.DoCollision = true;
            this.DoVelocity = true;
            base.OnLand();
        }


        /// <summary>
        /// The model name uses RankCount before the increment, so it matches the rank this soldier
        /// receives. IdealRange grows with rank: rank 2 gives 12. Registering with LifeListeners is
        /// what lets OnObjectDestroyed clear FireTarget.
        /// </summary>
        public static Private Create(Captain Captain)
        {
            var instance = new AnimatedInstance();
            instance.CreateUnique("Characters/CHR_Private" + Private.RankCount.ToString());
            instance.AutoIdle = true;
            var newPrivate = new Private(instance);
            ((SkinnedModelBasicEffect)newPrivate.
                    Instance.Model.Meshes[0].Effects[5]).Visible = true;
            newPrivate.NodeOverride = false;
            newPrivate.SetAmmo(AmmoType.Blaster);
            IxvaZa.Map.Manager.Instance.LifeListeners.Add(newPrivate);
            Captain.Privates.Add(newPrivate);
            newPrivate.Captain = Captain;
            newPrivate.Rank = Private.RankCount++;
            newPrivate.IdealRange = 8 + newPrivate.Rank * 2;
            newPrivate.ReplaceSkinTexture();
            return newPrivate;
        }
		/// <summary>
		/// Shared across all Privates. It supplies each new rank and is never reset in this class.
		/// </summary>
		public static int RankCount;

        public float AngleError;
        public Captain Captain;
        public Vector2 FireDirection;
        /// <summary>
        /// Set and cleared by ShootEnemies, and cleared by OnObjectDestroyed when the entity is
        /// destroyed.
        /// </summary>
        public BaseGameEntity FireTarget;
        public Vector2 LastFireDirection;
        public PrivateState PrivateState;
        public int Rank;
        public float jockeyTime;

        private Vector2 LastPrivPos;

        private bool CapJump;

        public bool bConnected = true;

        public bool bCanMove;

        public Timer IdleTimer = new Timer();

        public Timer MaxShootTime = new Timer();

        public float ReactionTime = 30f;

        public Timer ReactionTimer = new Timer();

        public Timer ReturnToIdleFromFiring = new Timer();

        public Timer ShootReactionTimer = new Timer();

        public Timer QuickTeleportTimer = new Timer();

        public Vector2 TargetPos = Vector2.Zero;

        /// <summary>
        /// The per-move step used while the soldier is jockeyed. OnEndGround reverses it, and so
        /// does a random 1-in-200 roll in Update.
        /// </summary>
        public float JockeyDelta = -0.1f;

        /// <summary>
        /// Ranks are zero-based, so rank 0 is named Private1.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Private" + (Rank + 1);
            }
        }

        /// <summary>
        /// Milliseconds spent without a route. Past 15000, Update kills the soldier.
        /// </summary>
        public float NoPathTime;

        public Timer AmmoSwitchTimer = new Timer();

        public Timer MinimumShootTimer = new Timer();

        /// <summary>
        /// The ground holding the override node. While it is set, GetTargetPos returns
        /// PathOverride.
        /// </summary>
        public IxvaZa.Collision.Ground PathOverridePath;

        private Vector2 DirectionChange = new Vector2(0f, 0f);

        private int PathResetCounter;

        private int LastAmmoWeakType;

        /// <summary>
        /// The fixed per-frame move size used under a node override. Update sets it to 0.1 while
        /// approaching the override point.
        /// </summary>
        public float MaxOverrideSpeed = 1.0f;
    }
}
