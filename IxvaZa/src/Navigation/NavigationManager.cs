/*
 * Holds one navigation instance: its A* graph, its nodes by list and by ID, and the jump waypoints
 * copied into new jump connections. All instances live in a static list reached through Instance
 * and Create. Load reads a binary path file into nodes and ID-only connections, then resolves the
 * connections, sorts each ground's nodes by X, chains neighbouring nodes with Run connections,
 * prunes connections and nodes, and purges graph arcs. Save writes the same record layout, so the
 * two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvaZa.Navigation
{
    using System.IO;
    using Microsoft.Xna.Framework.Graphics;
    using IxvaZa.Collision;
    using IxvaZa.Debug;
    using IxvaZa.Entities;
    using IxvaZa.Graphics;
    using IxvaZa.Map;
    using Manager = IxvaZa.Map.Manager;
    using Microsoft.Xna.Framework;

    public class NavigationManager
    {

        /// <summary>
        /// Each constructor takes the next value as its ID, so IDs follow construction order across
        /// all instances.
        /// </summary>
        public static int StaticID = 0;
        private static readonly List<NavigationManager> _instance = new List<NavigationManager>();

        public int ID;
        public BaseEntity Dropper;
        public string filename;
        public NavNode LastDrop;
        /// <summary>
        /// Next ID a new NavNode takes. Load sets it one past the highest loaded ID, and Clear
        /// resets it to 0.
        /// </summary>
        public int NavNodeIDCount;
        public Graph Graph = new Graph();

        public List<NavNode> NodeList = new List<NavNode>();
        /// <summary>
        /// Filled by Load and keyed by node ID; pending connections resolve their IDs through it.
        /// </summary>
        public Dictionary<int, NavNode> NodeMap = new Dictionary<int, NavNode>();
        /// <summary>
        /// Every Jump connection built from live nodes copies all entries present at that moment.
        /// </summary>
        public List<NavJump> JumpList = new List<NavJump>();

        public NavigationManager()
        {
            ID = StaticID++;
        }
        private static int SortByX(NavNode a, NavNode b)
        {
            if (a.Position.X < b.Position.X)
                return 1;
            if (a.Position.X > b.Position.X)
                return -1;
            return 0;
        }

        /// <summary>
        /// Scratch state that each ConnectRunNodes call resets.
        /// </summary>
        List<Ground> DoneGrounds = new List<Ground>();
        List<NavNode> ConnectyNodes = new List<NavNode>();

        /// <summary>
        /// Builds Run connections between neighbouring nodes of this instance. Each non-wall ground
        /// is traced left to the first ground of its run of adjacent non-wall grounds, and
        /// DoneGrounds makes each run be walked only once, from left to right. prev and node carry
        /// over between grounds in a run, so the last node of one ground links to the first node of
        /// the next. For example, nodes at X 10 and 40 on one ground and X 5 on the ground to its
        /// right give 10→40 and 40→5.
        /// </summary>
        public void ConnectRunNodes()
        {
            DoneGrounds.Clear();
            for (int i = 0; i < Manager.Instance.GroundList.Count; i++)
            {
                NavNode prev = null;
                NavNode node = null;
                Ground ground = Manager.Instance.GroundList[i];
                if (ground.isWall)
                {
                    continue;
                }
                while (ground.Left != null && !ground.Left.isWall)
                {
                    ground = ground.Left;
                }
                if (!DoneGrounds.Contains(ground))
                {
                    DoneGrounds.Add(ground);
                    while (ground != null && !ground.isWall)
                    {
                        if (ground.NavNodes.Count > 0)
                        {
                            // Each ground's nodes are sorted with SortNavNodesByX, which puts lower X
                            // first.
                            ground.NavNodes.Sort((a, b) => SortNavNodesByX(a, b));
                            foreach (var currnode in ground.NavNodes)
                            {
                                // Nodes whose InstanceID differs are passed over without breaking
                                // the chain. Existing pairs are skipped through ConnectedTo, and
                                // Create would return a stored one anyway.
                                if (currnode.InstanceID == this.ID)
                                {
                                    prev = node;
                                    node = currnode;
                                    if (prev != null)
                                    {
                                        if (!prev.ConnectedTo(node))
                                        {
                                            NavConnection.Create(this.ID, NavConnectionType.Run, prev, node);
                                        }
                                    }
                                }
                            }
                        }
                        ground = ground.Right; ;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the node count, then for each node its ID, X, Y, ground segment ID, Delta and
        /// connection count. Each connection follows as type, in ID and out ID, and Jump
        /// connections add a jump count and each jump's position, velocity, animation string and
        /// facing.
        /// </summary>
        public void Save()
        {
            // Without a set filename, the path is the map manager's Name with every "zcl" replaced
            // by "pth".
            if (String.IsNullOrEmpty(filename))
            {
                filename = filename = Manager.Instance.Name;
                filename = filename.Replace("zcl", "pth");
            }
            FileStream file = File.Create(this.filename);
            using (BinaryWriter sw = new BinaryWriter(file))
            {
                sw.Write(NodeList.Count);
                foreach (var node in NodeList)
                {
                    // Connections with a null end are removed first, so the count written below
                    // matches the records that follow. i steps back after each removal so the next
                    // entry is not skipped.
                    for (int i = 0; i < node.Connections.Count; i++)
                    {
                        if (node.Connections[i].In == null || node.Connections[i].Out == null)
                        {
                            node.Connections.RemoveAt(i); i--;
                        }
                    }
                    sw.Write(node.ID);
                    sw.Write(node.Position.X);
                    sw.Write(node.Position.Y);
                    sw.Write(node.GroundSeg.ID);
                    sw.Write(node.Delta);
                    sw.Write(node.Connections.Count);
                    foreach (var connection in node.Connections)
                    {
                        sw.Write((int)connection.Type);
                        sw.Write(connection.In.ID);
                        sw.Write(connection.Out.ID);
                        if (connection.Type == NavConnectionType.Jump)
                        {
                            sw.Write(connection.Jumps.Count);
                            foreach (var jump in connection.Jumps)
                            {
                                sw.Write(jump.Pos.X);
                                sw.Write(jump.Pos.Y);
                                sw.Write(jump.Vel.X);
                                sw.Write(jump.Vel.Y);
                                sw.Write(jump.Anim);
                                sw.Write((int)jump.Facing);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties the node list and ID map, restarts IDs at 0 and clears every ground's NavNodes,
        /// including nodes of other instances. The graph, the connection map and NavNode's position
        /// map are left as they are.
        /// </summary>
        public void Clear()
        {
            this.NodeMap.Clear();
            this.NodeList.Clear();
            this.NavNodeIDCount = 0;
            foreach (var ground in Manager.Instance.GroundList)
            {
                ground.NavNodes.Clear();
            }
        }

        /// <summary>
        /// Sorts ascending by X: it returns 1 when a lies to the right, -1 when a lies to the left
        /// and 0 on equal X.
        /// </summary>
        public int SortNavNodesByX(NavNode a, NavNode b)
        {
            if (a.Position.X > b.Position.X)
            {
                return 1;
            }
            else if (a.Position.X < b.Position.X)
            {
                return -1;
            }
            return 0;
        }


        public void Load()
        {
            this.filename = Manager.Instance.Name;
            this.filename = filename.Replace("zcl", "pth");
            this.Load(this.filename);
        }

        /// <summary>
        /// Does nothing when the file is missing. Any exception is caught and ignored, so nodes
        /// read before a failure stay in NodeList and NodeMap and the remaining steps are skipped.
        /// </summary>
        public void Load(string filename)
        {
            this.filename = filename;
            try
            {

                
                if (File.Exists(filename))
                {
                    FileStream file = File.Open(filename, FileMode.Open);
                    using (BinaryReader sr = new BinaryReader(file))
                    {
                        int maxID = 0;
                        int numNodes = sr.ReadInt32();
                        for (int i = 0; i < numNodes; i++)
                        {
                            // The parameterless constructor keeps the stored ID, so these nodes
                            // are not entered in NavNode's position map and do not advance the ID
                            // counter.
                            NavNode node = new NavNode();
                            node.ID = sr.ReadInt32();
                            node.Position.X = sr.ReadSingle();
                            node.Position.Y = sr.ReadSingle();
                            int segID = sr.ReadInt32();
                            // When the segment ID is unknown, the rest of this node's record is
                            // read and discarded, so the reads that follow stay in place.
                            if (GroundSegment.SegmentMap.ContainsKey(segID))
                            {
                                node.GroundSeg = GroundSegment.SegmentMap[segID];
                                node.GroundSeg.Ground.NavNodes.Add(node);
                                node.Delta = sr.ReadSingle();
                                node.AStarNode = Graph.AddNode(node.Position.X, node.Position.Y, 0);
                                node.AStarNode.NavNode = node;
                                node.FindGroundSegIndex();
                                int numConnections = sr.ReadInt32();
                                for (int j = 0; j < numConnections; j++)
                                {
                                    // C# evaluates arguments left to right, so type, in ID and out
                                    // ID are read in the order Save wrote them. The result is an
                                    // ID-only connection, or the stored one for that pair.
                                    NavConnection connection = NavConnection.Create((NavConnectionType)sr.ReadInt32(), sr.ReadInt32(), sr.ReadInt32());

                                    if (connection.Type == NavConnectionType.Jump)
                                    {
                                        int numJumps = sr.ReadInt32();
                                        for (int k = 0; k < numJumps; k++)
                                        {
                                            // Also read left to right: position X and Y, velocity
                                            // X and Y, animation, then facing, matching Save.
                                            NavJump jump = new NavJump(new Vector2(sr.ReadSingle(), sr.ReadSingle()), new Vector2(sr.ReadSingle(), sr.ReadSingle()), sr.ReadString(), (Facing)sr.ReadInt32());
                                            connection.Jumps.Add(jump);
                                        }
                                    }
                                    node.Connections.Add(connection);
                                }
                                NavigationManager.Instance(this.ID).NodeList.Add(node);
                                NavigationManager.Instance(this.ID).NodeMap[node.ID] = node;
                                if (node.ID > maxID)
                                {
                                    maxID = node.ID;
                                }
                            }
                            else
                            {
                                sr.ReadSingle();
                                int skipConnections = sr.ReadInt32();
                                for (int j = 0; j < skipConnections; j++)
                                {
                                    NavConnectionType skipType = (NavConnectionType)sr.ReadInt32();
                                    sr.ReadInt32();
                                    sr.ReadInt32();
                                    if (skipType == NavConnectionType.Jump)
                                    {
                                        int skipJumps = sr.ReadInt32();
                                        for (int k = 0; k < skipJumps; k++)
                                        {
                                            sr.ReadSingle(); sr.ReadSingle(); sr.ReadSingle(); sr.ReadSingle();
                                            sr.ReadString();
                                            sr.ReadInt32();
                                        }
                                    }
                                }
                            }
                        }
                        // One past the highest loaded ID. When no node was loaded, or only ID 0,
                        // this gives 1 because maxID starts at 0.
                        NavNodeIDCount = maxID + 1;
                    }
                    // Runs only after every node has been read, because a connection can name a
                    // node that appears later in the file.
                    foreach (var node in NodeList)
                    {
                        foreach (var connection in node.Connections)
                        {
                            connection.FindStoreNodes();
                        }
                    }
                    // Loaded nodes were appended to the ground lists in file order; this puts each
                    // list in ascending X.
                    foreach (var ground in Manager.Instance.GroundList)
                    {
                        ground.NavNodes.Sort((a, b) => SortNavNodesByX(a, b));
                    }
                    // These steps run only when at least one node was loaded.
                    if (NodeList.Count > 0)
                    {
                        ConnectRunNodes();
                        OptimizeNodes();
                        this.Graph.PurgeSillyArcs();
                    }
                }
            }
            catch (Exception)
            {
                // no connection menu file. That's ok
            }
        }

        List<NavNode> RemoveList = new List<NavNode>();

        /// <summary>
        /// Collects nodes with no connections in either direction. It also drops Run connections
        /// whose other end cannot reach this node's ground along adjacent non-wall grounds.
        /// Isolation is tested before pruning in the same pass, so a node that loses all its
        /// connections here stays. Only list entries change: removed nodes leave NodeList but not
        /// NodeMap, the ground lists or the graph, and pruned connections keep their arcs. Removal
        /// waits for the loop to end because changing NodeList inside foreach throws
        /// InvalidOperationException.
        /// </summary>
        private void OptimizeNodes()
        {
            foreach (var node in NodeList)
            {
                if (node.Connections.Count() == 0 && node.InConnections.Count() == 0)
                {
                    RemoveList.Add(node);
                }
                for (int i = 0; i < node.Connections.Count; i++)
                {
                    if (node.Connections[i].Type == NavConnectionType.Run && !node.Connections[i].Out.ConnectedToByGround(node))
                    {
                        //removing silly connections that jump.
                        node.Connections.RemoveAt(i);
                        i--;
                    }
                }
                for (int i = 0; i < node.InConnections.Count; i++)
                {
                    if (node.InConnections[i].Type == NavConnectionType.Run && !node.InConnections[i].In.ConnectedToByGround(node))
                    {
                        //removing silly connections that jump.
                        node.InConnections.RemoveAt(i);
                        i--;
                    }
                }
            }
            foreach (var node in RemoveList)
            {
                NodeList.Remove(node);
            }
            RemoveList.Clear();
        }

        /// <summary>
        /// Draws only Jump connections, once each from their in-node, as a red polyline from the
        /// node through every jump waypoint to the out-node. Other connection types draw nothing.
        /// </summary>
        public void DebugUpdateDraw()
        {
            foreach (var node in NodeList)
            {

                foreach (var connection in node.Connections)
                {
                    if (node == connection.In)
                    {
                        Color color = Color.White;
                        switch (connection.Type)
                        {
                            case NavConnectionType.Jump:

                                Vector2 current = node.Position;
                                color = Color.Red;
                                foreach (var jump in connection.Jumps)
                                {
                                    DebugDrawer.Instance.AddLine(new Microsoft.Xna.Framework.Vector3(current, 0), new Microsoft.Xna.Framework.Vector3(jump.Pos, 0), color);
                                    current = jump.Pos;
                                }
                                DebugDrawer.Instance.AddLine(new Microsoft.Xna.Framework.Vector3(current, 0), new Microsoft.Xna.Framework.Vector3(connection.Out.Position, 0), color);

                                break;
                        }
                    }

                }
            }
        }


        /// <summary>
        /// When no instance exists yet, any index returns a newly made first instance. Otherwise
        /// the index goes straight to the list indexer, which throws ArgumentOutOfRangeException
        /// when it is out of range.
        /// </summary>
        public static NavigationManager Instance(int index)
        {
            if (_instance.Count == 0)
            {
                NavigationManager instance = new NavigationManager();
                _instance.Add(instance);
                return instance;
            }
            return _instance[index];
        }

        /// <summary>
        /// Appends an instance and returns its index, which also seeds its ID counter. With an
        /// empty list the first call returns 0. If Instance has already made instance 0, it returns
        /// 1, and that instance's node IDs start at 1.
        /// </summary>
        public static int Create()
        {
            _instance.Add(new NavigationManager());
            _instance[_instance.Count - 1].NavNodeIDCount = _instance.Count - 1;
            return _instance.Count - 1;
        }


    }
}
