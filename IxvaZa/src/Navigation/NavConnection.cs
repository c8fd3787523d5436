/*
 * Links two navigation nodes as a directed edge and mirrors that edge as arcs in the manager's A*
 * graph. A static map keyed by the pair of node IDs deduplicates connections, so each Create call
 * returns either the stored connection or a new one. Built from live nodes, a connection registers
 * itself on both nodes and adds its arcs at once. Built from IDs while loading, it only keeps the
 * IDs until FindStoreNodes resolves them through the manager's NodeMap and adds the arcs.
 */
namespace IxvaZa.Navigation
{
    using System.Collections.Generic;

    public class NavConnection
    {
        /// <summary>
        /// Nodes at the same position get no arcs and stay off both nodes' lists, but the Jump
        /// branch below still runs for them.
        /// </summary>
        private NavConnection(int instance, NavConnectionType Type, NavNode inNode, NavNode outNode)
        {

            this.InstanceID = instance;
            this.In = inNode;
            this.Out = outNode;
            this.Type = Type;
            if (this.In.Position != this.Out.Position)
            {
                inNode.Connections.Add(this);
                outNode.InConnections.Add(this);
                // The forward arc costs 1, and its Connection field points back here so code
                // holding the arc can reach this connection.
                this.AStarArcForward = NavigationManager.Instance(instance).Graph.AddArc(this.In.AStarNode, this.Out.AStarNode, 1);
                if (this.AStarArcForward != null)
                {
                    this.AStarArcForward.Connection = this;
                }
                // Without a forward arc, the out-node does not keep this in InConnections.
                if (this.AStarArcForward == null)
                {
                    outNode.InConnections.Remove(this);
                }
                if (this.Type == NavConnectionType.Run)
                {
                    // Only Run connections get an arc from Out back to In, also at cost 1. It is
                    // made even when the forward arc failed, although the connection is then
                    // dropped from the in-node's list.
                    this.AStarArcBackward = NavigationManager.Instance(instance).Graph.AddArc(this.Out.AStarNode, this.In.AStarNode, 1);
                    if (this.AStarArcBackward != null)
                    {
                        this.AStarArcBackward.Connection = this;
                    }
                }
                // A connection without a forward arc is removed from its in-node again.
                if (this.AStarArcForward == null)
                {
                    inNode.Connections.Remove(this);
                }
            }

            if (this.Type == NavConnectionType.Jump)
            {
                // Jumps receives a copy of every NavJump in the JumpList at this moment. NavJump
                // is a struct, so later edits to JumpList entries do not reach these copies.
                if (NavigationManager.Instance(instance).JumpList.Count > 0)
                {
                    foreach (var jump in NavigationManager.Instance(instance).JumpList)
                    {
                        this.Jumps.Add(jump);
                    }
                }
            }

        }

        /// <summary>
        /// Loading constructor that keeps only the node IDs. In and Out stay null and InstanceID
        /// stays 0 until FindStoreNodes runs, so the IDs are looked up in instance 0's NodeMap.
        /// </summary>
        private NavConnection(NavConnectionType Type, int inNode, int outNode)
        {
            this.InPend = inNode;
            this.OutPend = outNode;
            this.Type = Type;
        }

        public List<NavJump> Jumps = new List<NavJump>();
        public Arc AStarArcForward;
        public Arc AStarArcBackward;
        /// <summary>
        /// The key holds only the in-node and out-node IDs, not the instance, so one map is shared
        /// by every navigation instance.
        /// </summary>
        public static Dictionary<KeyValuePair<int, int>, NavConnection> ConnectionMap = new Dictionary<KeyValuePair<int, int>, NavConnection>();
        private int InPend;
        private int OutPend;
        public NavConnectionType Type;
        public NavNode In;
        public NavNode Out;

        public int InstanceID;

        /// <summary>
        /// A second call with the same ID pair returns the stored connection unchanged, whatever
        /// Type or instance it passes. For example, Create(0, Jump, a, b) after Create(0, Run, a,
        /// b) returns the Run connection.
        /// </summary>
        public static NavConnection Create(int instance, NavConnectionType Type, NavNode inNode, NavNode outNode)
        {
            if (ConnectionMap.ContainsKey(new KeyValuePair<int, int>(inNode.ID, outNode.ID)))
            {
                return ConnectionMap[new KeyValuePair<int, int>(inNode.ID, outNode.ID)];
            }

            NavConnection connection = new NavConnection(instance, Type, inNode, outNode);
            ConnectionMap[new KeyValuePair<int, int>(inNode.ID, outNode.ID)] = connection;
            return connection;
        }

        public static NavConnection Create(NavConnectionType Type, int inNode, int outNode)
        {
            if (ConnectionMap.ContainsKey(new KeyValuePair<int, int>(inNode, outNode)))
            {
                return ConnectionMap[new KeyValuePair<int, int>(inNode, outNode)];
            }

            NavConnection connection = new NavConnection(Type, inNode, outNode);
            ConnectionMap[new KeyValuePair<int, int>(inNode, outNode)] = connection;
            return connection;
        }

        /// <summary>
        /// If either stored ID is missing from the NodeMap, nothing changes and In and Out stay
        /// null. Otherwise it adds the arcs and the out-node's InConnections entry, but not the
        /// in-node's Connections entry, which the loader adds itself.
        /// </summary>
        public void FindStoreNodes()
        {
            if (NavigationManager.Instance(this.InstanceID).NodeMap.ContainsKey(this.InPend) && NavigationManager.Instance(this.InstanceID).NodeMap.ContainsKey(this.OutPend))
            {

                this.In = NavigationManager.Instance(this.InstanceID).NodeMap[this.InPend];
                this.Out = NavigationManager.Instance(this.InstanceID).NodeMap[this.OutPend];

                if (this.In.Position != this.Out.Position)
                {
                    if (this.Type == NavConnectionType.Run)
                    {
                        this.AStarArcBackward = NavigationManager.Instance(this.InstanceID).Graph.AddArc(this.Out.AStarNode, this.In.AStarNode, 1);
                        if (this.AStarArcBackward != null)
                        {
                            this.AStarArcBackward.Connection = this;
                        }
                    }
                    this.AStarArcForward = NavigationManager.Instance(this.InstanceID).Graph.AddArc(this.In.AStarNode, this.Out.AStarNode, 1);
                    if (this.AStarArcForward != null)
                    {
                        this.AStarArcForward.Connection = this;
                    }
                    if (this.AStarArcForward != null)
                    {
                        this.Out.InConnections.Add(this);
                    }
                }
            }
        }


    }
}
