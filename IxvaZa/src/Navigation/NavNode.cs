/*
 * Represents a navigation point on a ground segment, with its outgoing and incoming connections
 * and a matching node in its instance's A* graph. Create shares one node per instance and position
 * through a static map. The private constructor takes an ID from the manager's counter, registers
 * the node on its ground and adds the graph node. ConnectedTo inspects outgoing connections, while
 * ConnectedToByGround walks left and right from this node's ground through adjacent grounds,
 * stopping at walls, to decide whether another ground is reachable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvaZa.Navigation
{
    using Microsoft.Xna.Framework;
    using IxvaZa.Collision;

    public class NavNode
    {
        public Node AStarNode;

        public int ID;
        public Vector2 Position;
        public List<NavConnection> Connections = new List<NavConnection>();
        public List<NavConnection> InConnections = new List<NavConnection>();
        public GroundSegment GroundSeg;
        public int GroundSegIndex;
        public float Delta;

        public int InstanceID;


        /// <summary>
        /// Used by the loader, which fills the fields directly, so such nodes bypass the position
        /// map and the ID counter.
        /// </summary>
        public NavNode()
        {
        }

        /// <summary>
        /// Static and keyed by instance and position, so nodes at the same spot are shared only
        /// within one navigation instance.
        /// </summary>
        static Dictionary<Tuple<int, Vector2>, NavNode> NodeMap = new Dictionary<Tuple<int, Vector2>, NavNode>();

        /// <summary>
        /// Returns the instance's existing node for a position it already uses; its Delta
        /// is not updated.
        /// </summary>
        public static NavNode Create(int instanceID, Vector2 pos, int ground, float Delta)
        {
            var key = Tuple.Create(instanceID, pos);
            if (NodeMap.ContainsKey(key))
            {
                return NodeMap[key];
            }

            NodeMap[key] = new NavNode(instanceID, pos, ground, Delta);
            return NodeMap[key];
        }

        /// <summary>
        /// GroundSeg must be set before FindGroundSegIndex runs. The ID uses a post-increment, so a
        /// counter at 5 gives this node 5 and leaves the counter at 6.
        /// </summary>
        private NavNode(int instanceID, Vector2 pos, int ground, float Delta)
        {
            this.InstanceID = instanceID;
            this.ID = NavigationManager.Instance(instanceID).NavNodeIDCount++;
            this.Position = pos;
            this.GroundSeg = GroundSegment.SegmentMap[ground];
            this.FindGroundSegIndex();
            this.GroundSeg.Ground.NavNodes.Add(this);
            this.Delta = Delta;
            // Z is always 0, and the graph node points back to this node.
            this.AStarNode = NavigationManager.Instance(this.InstanceID).Graph.AddNode(pos.X, pos.Y, 0);
            this.AStarNode.NavNode = this;
        }

        /// <summary>
        /// Finds GroundSeg in its ground's Segments list by reference. If it is absent,
        /// GroundSegIndex keeps its previous value.
        /// </summary>
        public void FindGroundSegIndex()
        {
            for (int i = 0; i < this.GroundSeg.Ground.Segments.Count; i++)
            {
                if (this.GroundSeg.Ground.Segments[i] == this.GroundSeg)
                {
                    this.GroundSegIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Checks outgoing connections only; a connection that merely arrives from node does not
        /// count.
        /// </summary>
        public bool ConnectedTo(NavNode node)
        {
            foreach (var connection in this.Connections)
            {
                if (connection.Out == node)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when any outgoing connection of the given type ends at a node listed in that
        /// ground's NavNodes.
        /// </summary>
        public bool ConnectedTo(IxvaZa.Collision.Ground ground, NavConnectionType type)
        {
            foreach (var connection in this.Connections)
            {
                if (ground.NavNodes.Contains(connection.Out) && type == connection.Type)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// True at once for the same ground and false when the target ground is null. Otherwise
        /// each pass steps one ground left and one ground right. A direction is dropped when it
        /// runs off the end or hits a wall, and the method returns true as soon as either side
        /// reaches the target. Example: grounds A, B, C, D sit in a row, C is a wall and this node
        /// is on B. A target on D gives false, because the right walk stops at C and the left walk
        /// ends after A.
        /// </summary>
        public bool ConnectedToByGround(NavNode node)
        {
            Ground connectedGround = node.GroundSeg.Ground;
            Ground myGround = this.GroundSeg.Ground;
            if (connectedGround == null)
            {
                return false;
            }
            if (myGround == connectedGround)
            {
                return true;
            }
            Ground left = myGround;
            Ground right = myGround;
            bool bEnd = false;
            while (bEnd == false && (right != null || left != null))
            {
                if (right != null)
                {
                    right = right.Right;
                }
                if (left != null)
                {
                    left = left.Left;
                }
                if (right != null && right.isWall)
                {
                    right = null;
                }
                if (left != null && left.isWall)
                {
                    left = null;
                }
                if (left == connectedGround)
                {
                    return true;
                }
                if (right == connectedGround)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same walk as the node overload, but the target ground is given directly.
        /// </summary>
        public bool ConnectedToByGround(Ground connectedGround)
        {
            Ground myGround = this.GroundSeg.Ground;
            if (connectedGround == null)
            {
                return false;
            }
            if (myGround == connectedGround)
            {
                return true;
            }
            Ground left = myGround;
            Ground right = myGround;
            bool bEnd = false;
            while (bEnd == false && (right != null || left != null))
            {
                if (right != null)
                {
                    right = right.Right;
                }
                if (left != null)
                {
                    left = left.Left;
                }
                if (right != null && right.isWall)
                {
                    right = null;
                }
                if (left != null && left.isWall)
                {
                    left = null;
                }
                if (left == connectedGround)
                {
                    return true;
                }
                if (right == connectedGround)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
