/*
 * Drives a walking entity along an A* path of nav arcs, and also through scripted jumps.
 * FollowNavPath walks AStar.PathByArcs starting at ArcIndex. Run connections are consumed at once
 * by MoveToNextNode. Jump connections are handled by DoJumpToNode, which first runs to the arc's
 * start node and then replays one recorded jump frame (position, velocity, facing) per call.
 * Whenever the path ends or cannot be used, NeedRoute is raised. For scripted jumps, Jump or
 * OnEndGround launches through DoJump, and each Update then steers horizontal velocity toward
 * ScriptedXPosition. The ground-connectivity checks walk Left/Right ground neighbours until they
 * reach a wall or null.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxvaZa.Graphics;
using IxvaZa.Collision;
using IxvaZa.Navigation;
using System.IO;
using IxvaZa.Maths;
using IxvaZa.Utility;

using KiloWatt.Base;
using ZcVector2 = IxvaZa.Maths.ZcVector2;
#endregion

namespace Privates
{
    public class WalkingGameEntity : BaseGameEntity
    {

        /// <summary>
        /// Horizontal goal of a scripted jump; Update measures progress toward it from JumpFromX.
        /// </summary>
        public float ScriptedXPosition;

        public bool ScriptedWalk;
        public bool ScriptedJump;
        public int JumpFrameIndex;

        /// <summary>
        /// Any and None share the value of This, so comparing against either one matches This.
        /// </summary>
        public enum ConnectedStyle
        {
            This,
            Left,
            Right,
            Not,
            Any = This,
            None = This,
        }

        public float ScriptedWalkSpeed = 0.1f;

        public Facing Facing = Facing.Right;

        public int JumpIndex = 0;
        public bool DoPathFindingBehaviour = true;

        public Timer RerouteTimer = new Timer();
        public Timer StopTimer = new Timer();

        private bool _needRoute = false;

        /// <summary>
        /// Index of the current arc in AStar.PathByArcs. Once it passes GetUpperBound(0), the path
        /// is finished.
        /// </summary>
        public int ArcIndex = 0;

        public NavNode LastNavNode = null;
        public NavConnection CurrentConnection = null;
        /// <summary>
        /// Which recorded jump frame of the current jump connection to replay next. It is reset to
        /// 0 while walking to the start node and whenever a new arc begins.
        /// </summary>
        public int NavJumpIndex = 0;

        /// <summary>
        /// X at which the last DoJump began; it is the zero point for Amount in Update.
        /// </summary>
        public float JumpFromX = 0.0f;

        /// <summary>
        /// Signed horizontal steering factor for scripted jumps, clamped to [-1, 1].
        /// </summary>
        public float Amount = 0.0f;

        /// <summary>
        /// SetRun multiplies this by 0.17, so running gives fRunDelta = ±0.221.
        /// </summary>
        protected float runDelta = 1.3f;

        public bool Jumping = false;


        public AStar AStar = null;

        protected float JumpVelX = 0f;

        public int NavPathIndex = 0;


        public float TargetX = 0;

        /// <summary>
        /// Position seen on the previous DoJumpToNode call, used to detect that the start node's X
        /// was crossed between calls.
        /// </summary>
        public Vector2 LastRunPos = Vector2.Zero;
        public Vector2 PathOverride = Vector2.Zero;

        protected Ground LastCapGround = null;
        protected float RunSpeedScale;

        /// <summary>
        /// Distance within which NeedToPath reports that no path is needed.
        /// </summary>
        protected float IdealRange = 12.0f;

        public float fRunDelta;

        /// <summary>
        /// When true and no node override is active, NeedToPath reports no path needed.
        /// </summary>
        protected bool connectedToCapByGround;
        public bool NodeOverride = false;

        /// <summary>
        /// Builds the path search over the nav graph for navindex. The other constructor leaves
        /// AStar null, so CreateNavigationMap must run before FollowNavPath dereferences it.
        /// </summary>
        public WalkingGameEntity(AnimatedInstance Instance, int navindex)
            : base(Instance)
        {
            NavPathIndex = navindex;
            AStar = new AStar(NavigationManager.Instance(NavPathIndex).Graph);
        }

        public WalkingGameEntity(AnimatedInstance Instance)
            : base(Instance)
        {
            
        }

        /// <summary>
        /// Rebuilds the search for the current NavPathIndex and raises NeedRoute so a fresh route
        /// is requested.
        /// </summary>
        public void CreateNavigationMap()
        {
            AStar = new AStar(NavigationManager.Instance(NavPathIndex).Graph);
            NeedRoute = true;
        }

        /// <summary>
        /// The base version keeps the current X; the ConnectedStyle checks store the result in
        /// TargetX, which GetTargetPos returns.
        /// </summary>
        public virtual float FindIdealXSpot()
        {
            return Position.X;
        }

        public Vector2 CurrentTargetPos;

        /// <summary>
        /// Works in two phases per arc. First the start node counts as reached if it is within 2
        /// units vertically and either within 0.5 horizontally or strictly between LastRunPos.X and
        /// Position.X. For example, last X 10, current X 12, node X 11 means the node was crossed.
        /// Until then the entity runs toward it. After that, each call replays one recorded jump
        /// frame. Once the frames are used up, it snaps to the end node and advances ArcIndex.
        /// </summary>
        protected void DoJumpToNode(Arc connection)
        {
            bool ConsiderNode = false;

            if (Math.Abs(AStar.PathByArcs[ArcIndex].StartNode.Position.Y - Position.Y) < 2)
            {
                if(AStar.PathByArcs[ArcIndex].StartNode.Position.X < Position.X && AStar.PathByArcs[ArcIndex].StartNode.Position.X > LastRunPos.X)
                {
                    ConsiderNode = true;
                }
                if(AStar.PathByArcs[ArcIndex].StartNode.Position.X > Position.X && AStar.PathByArcs[ArcIndex].StartNode.Position.X < LastRunPos.X)
                {
                    ConsiderNode = true;
                }
                if(Math.Abs(AStar.PathByArcs[ArcIndex].StartNode.Position.X - Position.X) < 0.5)
                {
                    ConsiderNode = true;
                }

            }
            // Updated on every call so that the crossing test always compares against the previous
            // call's position.
            LastRunPos = Position;


            // The run-to-start phase applies only while anchored. Once the first frame unanchors
            // the entity, later calls go straight to frame replay.
            if (ConsiderNode == false && GroundAnchor.Anchored)
            {
                NavJumpIndex = 0;

                if (AStar.PathByArcs[ArcIndex].StartNode.Position.X > Position.X)
                {
                    SetRun(runDelta);
                }
                if (AStar.PathByArcs[ArcIndex].StartNode.Position.X < Position.X)
                {
                    SetRun(-runDelta);
                }

                CurrentTargetPos = new Vector2((float)AStar.PathByArcs[ArcIndex].StartNode.Position.X, (float)AStar.PathByArcs[ArcIndex].StartNode.Position.Y);
                return;
            }
            

            if (NavJumpIndex < connection.Connection.Jumps.Count)
            {
                // Wall collision is off while frames are replayed. Ground collision is re-enabled
                // on the final frame so the entity can land.
                bDoWallCollision = false;
                GroundAnchor.Anchored = false;
                Position = connection.Connection.Jumps[NavJumpIndex].Pos;
                Velocity = connection.Connection.Jumps[NavJumpIndex].Vel;
                Facing = connection.Connection.Jumps[NavJumpIndex].Facing;
                if (NavJumpIndex + 1 >= connection.Connection.Jumps.Count)
                {
                    bDoGroundCollision = true;
                }
                NavJumpIndex++;
            }
            else
            {
                // All frames are replayed: the entity is placed exactly on the end node's ground
                // segment so it resumes anchored there.
                bDoGroundCollision = true;
                LastNavNode = connection.EndNode.NavNode;

                if (LastNavNode != null)
                {
                    Position = LastNavNode.Position;
                    GroundAnchor.Anchored = true;
                    GroundAnchor.ConnectedGround = LastNavNode.GroundSeg.Ground;
                    GroundAnchor.GroundSegment = LastNavNode.GroundSegIndex;
                    GroundAnchor.GroundSegmentDelta = LastNavNode.Delta;
                }

                ArcIndex++;
                // GetUpperBound(0) is the last valid index; stepping past it ends the path and
                // requests a new route.
                if (ArcIndex <= AStar.PathByArcs.GetUpperBound(0))
                {
                    CurrentConnection = AStar.PathByArcs[ArcIndex].Connection;
                }
                else
                {
                    NeedRoute = true;
                    return;
                }
                NavJumpIndex = 0;

            }
        }

        public override void Serialize(BinaryWriter stream)
        {
            base.Serialize(stream);
        }

        public override void ReadStream(BinaryReader stream)
        {
            base.ReadStream(stream);
        }

        /// <summary>
        /// The base version reports no distance to move.
        /// </summary>
        protected virtual float GetMoveDistance()
        {
            return 0;
        }

        /// <summary>
        /// While anchored, consecutive Run connections are skipped through MoveToNextNode without
        /// changing Position. It stops at the first non-Run connection or when the path ends and
        /// CurrentConnection becomes null.
        /// </summary>
        protected void DoRunToNode(Arc connection)
        {

            if (GroundAnchor.Anchored)
            {
                while (CurrentConnection != null && CurrentConnection.Type == NavConnectionType.Run)
                {
                    MoveToNextNode();
                }
            }
        }


        public bool NeedRoute
        {
            get { return _needRoute; }
            set { _needRoute = value; }
        }

        /// <summary>
        /// Starts from this entity's ground and steps one neighbour left and one right per
        /// iteration. A side stops at null or at a wall. The result is the side that reaches the
        /// target first, with Left checked before Right on the same step. Example: own ground's
        /// Right is A, and A.Right is the target, so the answer is Right after two iterations. With
        /// no own ground, neither side moves and the result is Not. Found is never set, so the loop
        /// ends only by return or when both sides are exhausted. Also stores FindIdealXSpot into
        /// TargetX.
        /// </summary>
        public ConnectedStyle ConnectedStyleToGroundByGround(Ground pathOverridePath)
        {
            TargetX = FindIdealXSpot();

            Ground GndCap = pathOverridePath;
            Ground GndThis = GroundAnchor.ConnectedGround;

            if (GndCap == null)
                return ConnectedStyle.Not;

            if (GndThis == GndCap)
                return ConnectedStyle.This;

            Ground YesLeft = GndThis;
            Ground YesRight = GndThis;
            bool Found = false;


            while (!Found && (YesRight != null || YesLeft != null))
            {
                if (YesRight != null)
                    YesRight = YesRight.Right;

                if (YesLeft != null)
                    YesLeft = YesLeft.Left;

                if (YesRight != null && YesRight.isWall)
                    YesRight = null;
                if (YesLeft != null && YesLeft.isWall)
                    YesLeft = null;

                if (YesLeft == GndCap)
                    return ConnectedStyle.Left;
                else if (YesRight == GndCap)
                    return ConnectedStyle.Right;

            }

            return ConnectedStyle.Not;
        }

        /// <summary>
        /// Same outward walk, with the captain's current ground as the target.
        /// </summary>
        public ConnectedStyle ConnectedStyleToCapByGround()
        {
            TargetX = FindIdealXSpot();

            Ground GndCap = Captain.Get().GroundAnchor.ConnectedGround;
            Ground GndThis = GroundAnchor.ConnectedGround;

            if (GndCap == null)
                return ConnectedStyle.Not;

            if (GndThis == GndCap)
                return ConnectedStyle.This;

            Ground YesLeft = GndThis;
            Ground YesRight = GndThis;
            bool Found = false;


            while (!Found && (YesRight != null || YesLeft != null))
            {
                if (YesRight != null)
                    YesRight = YesRight.Right;

                if (YesLeft != null)
                    YesLeft = YesLeft.Left;

                if (YesRight != null && YesRight.isWall)
                    YesRight = null;
                if (YesLeft != null && YesLeft.isWall)
                    YesLeft = null;

                if (YesLeft == GndCap)
                    return ConnectedStyle.Left;
                else if (YesRight == GndCap)
                    return ConnectedStyle.Right;

            }

            return ConnectedStyle.Not;
        }

        /// <summary>
        /// Boolean form of the same walk: true for the same ground or for either side reaching the
        /// captain's ground.
        /// </summary>
        public bool ConnectedToCapByGround()
        {
            TargetX = FindIdealXSpot();

            Ground GndCap = Captain.Get().GroundAnchor.ConnectedGround;
            Ground GndThis = GroundAnchor.ConnectedGround;

            if (GndCap == null)
                return false;

            if (GndThis == GndCap)
                return true;

            Ground YesLeft = GndThis;
            Ground YesRight = GndThis;
            bool Found = false;


            while (!Found && (YesRight != null || YesLeft != null))
            {
                if (YesRight != null)
                    YesRight = YesRight.Right;

                if (YesLeft != null)
                    YesLeft = YesLeft.Left;

                if (YesRight != null && YesRight.isWall)
                    YesRight = null;
                if (YesLeft != null && YesLeft.isWall)
                    YesLeft = null;

                if (YesLeft == GndCap)
                    return true;
                else if (YesRight == GndCap)
                    return true;

            }

            return false;
        }

        /// <summary>
        /// Checks run in order. Without an override, being within IdealRange of the captain needs
        /// no path: at 10 units with range 12, it returns false regardless of ground. Being mid-air
        /// on a Jump connection always needs a path, so the frame replay is not abandoned. Next,
        /// being connected to the captain by ground needs no path. Anything else needs one.
        /// </summary>
        protected virtual bool NeedToPath()
        {
            if(NodeOverride == false)
            {
                Vector2 distv = Position - Captain.Get().Position;
                if(distv.Length() < IdealRange && NodeOverride == false)
                    return false;
            }

            if(NodeOverride)
            {
                if ((this.Position - PathOverride).Length() < IdealRange && NodeOverride == false)
                    return false;
            }

            if(GroundAnchor.Anchored == false && CurrentConnection != null && CurrentConnection.Type == NavConnectionType.Jump)
                return true;

            if (connectedToCapByGround && !NodeOverride)
                return false;

            return true;
        }

        public virtual void SetPreferredFacingAngle()
        {
            
        }

        /// <summary>
        /// When the captain is dropping nodes and standing on ground, a nav node is recorded at its
        /// exact ground segment spot. It is added only if the list does not already contain it, and
        /// it becomes LastDrop.
        /// </summary>
        public void DoJump(float delta)
        {
            if (this is Captain && ((Captain)this).NodeDropping && GroundAnchor.Anchored)
            {
                NavNode Drop = NavNode.Create(
                    NavPathIndex,
                    Position,
                    GroundAnchor.ConnectedGround.Segments[GroundAnchor.GroundSegment].ID,
                    GroundAnchor.GroundSegmentDelta);

                if (!NavigationManager.Instance(NavPathIndex).NodeList.Contains(Drop))
                {
                    NavigationManager.Instance(NavPathIndex).NodeList.Add(Drop);
                }

                NavigationManager.Instance(NavPathIndex).LastDrop = Drop;
            }

            Jumping = true;
            // Negative Y is upward here. A delta of 1 gives -4.5 and OnEndGround's 0.5 gives
            // -2.25.
            this.Velocity.Y = -4.50f * delta;
            // Opens a 150 ms window during which ContinueJump keeps adding lift.
            JumpTimer.MillisecondsUntilExpire = 150;
            JumpTimer.Start();
            GroundAnchor.Anchored = false;
            GroundAnchor.ConnectedGround = null;
            JumpFromX = Position.X;
            
            return;
        }

        /// <summary>
        /// Horizontal speed is JumpVelX scaled by the captain's RunDelta, with extra gain below
        /// 0.5. Example: JumpVelX 0.8 with RunDelta 0.4 gives 0.8 × 0.48 = 0.384; with RunDelta 0.6
        /// it gives 0.48.
        /// </summary>
        protected void UpdateJumpXVelocity()
        {
            Velocity.X = JumpVelX;
            if(PrivatesHelper.Captain.RunDelta < 0.5f)
            {
                Velocity.X *= (PrivatesHelper.Captain.RunDelta * 1.2f);
            }
            else
            {
                Velocity.X *= (PrivatesHelper.Captain.RunDelta);
            }
            
        }

        protected void ContinueJump()
        {
            // Each update inside the timer window subtracts 0.005 more from Y velocity, so holding
            // KeepJumping gives a higher jump.
            if (JumpTimer.Expired == false && JumpTimer.Running && KeepJumping)
                Velocity.Y -= 0.005f;

            // Facing follows the sign of X velocity and is left unchanged at zero.
            if (Velocity.X < 0)
            {
                Instance.Facing = Facing.Left;
            }
            else if (Velocity.X > 0)
            {
                Instance.Facing = Facing.Right;
            }
        }

        protected virtual bool KeepJumping
        {
            get { return ScriptedJump; }
        }
        /// <summary>
        /// ScriptedJump is set even when airborne so that Update steers the jump, but a launch
        /// happens only from the ground.
        /// </summary>
        public void Jump()
        {
            ScriptedJump = true;

            if (GroundAnchor.Anchored)
            {
                DoJump(1f);
            }
        }

        public override void Update(GameTime time)
        {
            // An airborne entity must not keep a stale ground reference through the base update.
            if(!GroundAnchor.Anchored)
            {
                GroundAnchor.ConnectedGround = null;
            }

            SetPreferredFacingAngle();

            base.Update(time);


            if (this.ScriptedJump)
            {
                // Amount is the remaining fraction of the distance to the target, signed by
                // direction. Example: from 0 toward 10, at X 4 it is 1 - 0.4 = 0.6. From 10 toward
                // 0, at X 6 it is -0.6.
                if (ScriptedXPosition > Position.X)
                    Amount = 1.0f - (((Position.X - JumpFromX) / (ScriptedXPosition - JumpFromX)));
                else if (Position.X == ScriptedXPosition)
                    Amount = 0.0f;
                else
                    Amount = -(1.0f - (((JumpFromX - Position.X) / (JumpFromX - ScriptedXPosition))));


                // A gain of 1.4 followed by clamping keeps full speed until about 29% of the
                // distance is covered, since 1.4 × (1 - f) ≥ 1 when f ≤ 0.2857. Example: 0.6
                // becomes 0.84.
                Amount *= 1.4f;

                if (Amount > 1.0f)
                    Amount = 1.0f;
                if (Amount < -1.0f)
                    Amount = -1.0f;

                JumpVelX = Amount;

                UpdateJumpXVelocity();

                ContinueJump();
            }
        }

        /// <summary>
        /// Landing ends both the path jump state and the scripted jump before the base handling
        /// runs.
        /// </summary>
        public override void OnLand()
        {
            Jumping = false;
            ScriptedJump = false;
            base.OnLand();
        }

        /// <summary>
        /// A jump is due while the captain's queue holds jumps beyond JumpIndex, but never during a
        /// scripted jump.
        /// </summary>
        protected virtual bool NeedsToJump()
        {
            bool Result = false;

            if (Captain.PrivateJumpQueue.Count > JumpIndex)
                Result = true;

            if (ScriptedJump)
                Result = false;

            return Result;
        }

        public void SetRun(float delta)
        {
            fRunDelta = delta * 0.17f;
        }

        /// <summary>
        /// A non-Private entity, or any entity on a scripted walk, hops off the edge at half
        /// strength. A Private on its own path stops running, drops off the ground and requests a
        /// route instead.
        /// </summary>
        public override void OnEndGround()
        {
            if (this is Private == false || ScriptedWalk == true)
            {
                DoJump(0.5f);
                return;
            }

            SetRun(0);
            GroundAnchor.Anchored = false;
            NeedRoute = true;
            RerouteTimer.Stop();


        }

        /// <summary>
        /// The target is TargetX at the entity's current height.
        /// </summary>
        public virtual Vector2 GetTargetPos()
        {
            return new Vector2(TargetX, Position.Y);
        }

        /// <summary>
        /// Does nothing until the search has finished. Several arcs can be handled in one call: Run
        /// arcs are consumed, and a Jump arc advances one frame. The loop stops when the connection
        /// runs out or the entity is airborne mid-jump. A missing path or connection, or an index
        /// past the end, requests a route.
        /// </summary>
        protected void FollowNavPath()
        {
            if (AStar.SearchEnded == false)
                return;

            bool KeepGoing = false;

            if (AStar.PathByArcs != null && CurrentConnection != null && ArcIndex <= AStar.PathByArcs.GetUpperBound(0))
            {
                do
                {
                    KeepGoing = false;

                    switch (CurrentConnection.Type)
                    {
                        case NavConnectionType.Run:
                            DoRunToNode(AStar.PathByArcs[ArcIndex]);
                            KeepGoing = true;
                            break;
                        case NavConnectionType.Jump:
                            if (ArcIndex <= AStar.PathByArcs.GetUpperBound(0))
                            {
                                DoJumpToNode(AStar.PathByArcs[ArcIndex]);
                                // When the current connection's Out ground is the ground now stood
                                // on, that connection is also passed through MoveToNextNode and
                                // the loop continues.
                                if (CurrentConnection.Out.GroundSeg.Ground == GroundAnchor.ConnectedGround)
                                {
                                    KeepGoing = true;
                                    MoveToNextNode();
                                }
                            }
                            else
                            {
                                CurrentConnection = null;
                                NeedRoute = true;
                            }
                            break;
                    }
                    if (CurrentConnection == null || GroundAnchor.Anchored == false)
                        KeepGoing = false;

                } while (KeepGoing);
            }
            else
            {
                NeedRoute = true;
            }
        }

        /// <summary>
        /// Marks the arc's end node as reached and anchors the entity. For Run connections the
        /// existing ground attachment is kept; other connection types re-attach to the node's
        /// ground segment. Then it advances, clearing the connection and requesting a route once
        /// the path is exhausted.
        /// </summary>
        private void MoveToNextNode()
        {
            if (AStar.PathByArcs != null && CurrentConnection != null && ArcIndex <= AStar.PathByArcs.GetUpperBound(0))
            {
                LastNavNode = AStar.PathByArcs[ArcIndex].EndNode.NavNode;
                GroundAnchor.Anchored = true;
                if (CurrentConnection.Type != NavConnectionType.Run)
                {
                    GroundAnchor.ConnectedGround = LastNavNode.GroundSeg.Ground;
                    GroundAnchor.GroundSegment = LastNavNode.GroundSegIndex;
                    GroundAnchor.GroundSegmentDelta = LastNavNode.Delta;
                }


                ArcIndex++;
                LastRunPos = Position;

                if (ArcIndex <= AStar.PathByArcs.GetUpperBound(0))
                {
                    CurrentConnection = AStar.PathByArcs[ArcIndex].Connection;
                }
                else
                {

                    CurrentConnection = null;
                    NeedRoute = true;
                    return;
                }

                NavJumpIndex = 0;
            }
        }

        /// <summary>
        /// The base version never follows the captain.
        /// </summary>
        protected virtual bool NeedToFollowCaptain()
        {
            return false;
        }

        /// <summary>
        /// Needs LastNavNode to be set. It runs toward that node; when the X values are equal,
        /// fRunDelta is left unchanged.
        /// </summary>
        protected void RunToNextNode()
        {
            CurrentTargetPos = LastNavNode.Position;
            if (LastNavNode.Position.X > this.Position.X)
            {
                SetRun(runDelta);
            }
            if (LastNavNode.Position.X < this.Position.X)
            {
                SetRun(-runDelta);
            }

        }



    }

}
