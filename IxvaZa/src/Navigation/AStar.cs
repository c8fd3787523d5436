using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxvaZa.Navigation
{
    /// <summary>
    /// A* search over a Graph: arc cost is Arc.Cost, the estimate to go is the straight-line
    /// distance to the target. Impassable nodes are skipped.
    /// </summary>
    public class AStar
    {
        private readonly Graph graph;

        public AStar(Graph graph)
        {
            this.graph = graph;
        }

        public bool SearchEnded { get; private set; }

        public bool PathFound { get; private set; }

        /// <summary>
        /// The arcs of the last path found, start to target; null when the last search found none.
        /// </summary>
        public Arc[] PathByArcs { get; private set; }

        /// <summary>
        /// Searches for the cheapest path from start to end and returns whether one was found.
        /// </summary>
        public bool SearchPath(Node start, Node end)
        {
            PathByArcs = null;
            PathFound = false;
            SearchEnded = false;

            Dictionary<Node, float> cost = new Dictionary<Node, float>();
            Dictionary<Node, Arc> cameBy = new Dictionary<Node, Arc>();
            List<Node> open = new List<Node>();
            HashSet<Node> closed = new HashSet<Node>();
            if (start != null && end != null && start.Passable && end.Passable)
            {
                cost[start] = 0f;
                open.Add(start);
            }

            while (open.Count > 0)
            {
                Node current = open[0];
                foreach (Node node in open)
                {
                    if (cost[node] + Estimate(node, end) < cost[current] + Estimate(current, end))
                        current = node;
                }
                if (current == end)
                {
                    List<Arc> path = new List<Arc>();
                    for (Node node = end; node != start; node = cameBy[node].StartNode)
                        path.Insert(0, cameBy[node]);
                    PathByArcs = path.ToArray();
                    PathFound = true;
                    break;
                }
                open.Remove(current);
                closed.Add(current);
                foreach (Arc arc in current.OutgoingArcs)
                {
                    Node next = arc.EndNode;
                    if (!next.Passable || closed.Contains(next))
                        continue;
                    float nextCost = cost[current] + arc.Cost;
                    float known;
                    if (cost.TryGetValue(next, out known) && known <= nextCost)
                        continue;
                    cost[next] = nextCost;
                    cameBy[next] = arc;
                    if (!open.Contains(next))
                        open.Add(next);
                }
            }

            SearchEnded = true;
            return PathFound;
        }

        private static float Estimate(Node node, Node end)
        {
            return Vector3.Distance(node.Position, end.Position);
        }
    }
}
