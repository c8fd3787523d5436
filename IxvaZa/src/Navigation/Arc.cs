namespace IxvaZa.Navigation
{
    /// <summary>
    /// A one-way link of the A* graph, standing for a NavConnection. Its cost is its length times
    /// Weight.
    /// </summary>
    public class Arc
    {
        public Node StartNode;
        public Node EndNode;
        public float Weight;
        public NavConnection Connection;

        public Arc(Node start, Node end, float weight)
        {
            StartNode = start;
            EndNode = end;
            Weight = weight;
        }

        public float Cost
        {
            get { return (EndNode.Position - StartNode.Position).Length() * Weight; }
        }
    }
}
