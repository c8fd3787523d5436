using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxvaZa.Navigation
{
    /// <summary>
    /// A node of the A* graph, standing for a NavNode.
    /// </summary>
    public class Node
    {
        public Vector3 Position;

        /// <summary>
        /// A node that is not passable is never part of a path.
        /// </summary>
        public bool Passable = true;

        public NavNode NavNode;
        public List<Arc> OutgoingArcs = new List<Arc>();
        public List<Arc> IncomingArcs = new List<Arc>();

        public Node(float x, float y, float z)
        {
            Position = new Vector3(x, y, z);
        }
    }
}
