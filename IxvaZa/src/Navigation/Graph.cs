using System.Collections.Generic;

namespace IxvaZa.Navigation
{
    /// <summary>
    /// The nodes and arcs A* searches.
    /// </summary>
    public class Graph
    {
        public List<Node> Nodes = new List<Node>();
        public List<Arc> Arcs = new List<Arc>();

        public Node AddNode(float x, float y, float z)
        {
            Node node = new Node(x, y, z);
            Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Adds a one-way arc from start to end; null when either end is missing.
        /// </summary>
        public Arc AddArc(Node start, Node end, float weight)
        {
            if (start == null || end == null)
                return null;
            Arc arc = new Arc(start, end, weight);
            start.OutgoingArcs.Add(arc);
            end.IncomingArcs.Add(arc);
            Arcs.Add(arc);
            return arc;
        }

        /// <summary>
        /// Drops the arcs no path should use: those from a node to itself, and those whose
        /// NavConnection has been pruned from both of its nodes' lists (NavigationManager drops
        /// Run connections whose ends are not joined by ground).
        /// </summary>
        public void PurgeSillyArcs()
        {
            foreach (Arc arc in Arcs.ToArray())
            {
                NavConnection connection = arc.Connection;
                bool pruned = connection != null && !connection.In.Connections.Contains(connection)
                    && !connection.Out.InConnections.Contains(connection);
                if (arc.StartNode == arc.EndNode || pruned)
                {
                    arc.StartNode.OutgoingArcs.Remove(arc);
                    arc.EndNode.IncomingArcs.Remove(arc);
                    Arcs.Remove(arc);
                }
            }
        }
    }
}
