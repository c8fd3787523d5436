/*
 * Builds a four-node diamond graph where the two routes from a to d pass through b or through c.
 * AStar is run on it to check the route it picks, the detour around a blocked node, and failure on
 * an unreachable target.
 */
using IxvaZa.Navigation;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// A* finds the cheapest path over the graph's arcs, avoids impassable nodes, and finds none
    /// between parts the arcs do not join.
    /// </summary>
    public class NavigationTests
    {
        Graph graph = new Graph();
        Node a, b, c, d;

        /// <summary>
        /// xUnit builds a new instance for each test, so the graph and a blocked node do not carry
        /// over between tests.
        /// </summary>
        public NavigationTests()
        {
            a = graph.AddNode(0, 0, 0);
            b = graph.AddNode(10, 0, 0);
            c = graph.AddNode(10, 10, 0);
            d = graph.AddNode(20, 0, 0);
            graph.AddArc(a, c, 1);
            graph.AddArc(c, d, 1);
            graph.AddArc(a, b, 1);
            graph.AddArc(b, d, 1);
        }

        [Fact]
        public void FindsTheShortestPath()
        {
            AStar search = new AStar(graph);
            Assert.True(search.SearchPath(a, d));
            Assert.True(search.PathFound);
            // Both routes take two arcs of weight 1, but the route through b is 20 units long
            // against about 28.3 through c. The test expects b even though c's arcs were added
            // first.
            Assert.Equal(2, search.PathByArcs.Length);
            Assert.Same(a, search.PathByArcs[0].StartNode);
            Assert.Same(b, search.PathByArcs[0].EndNode);
            Assert.Same(d, search.PathByArcs[1].EndNode);
        }

        [Fact]
        public void GoesAroundAnImpassableNode()
        {
            b.Passable = false;
            AStar search = new AStar(graph);
            Assert.True(search.SearchPath(a, d));
            Assert.Same(c, search.PathByArcs[0].EndNode);
        }

        [Fact]
        public void FindsNoPathWhenDisconnected()
        {
            Node alone = graph.AddNode(50, 50, 0);
            AStar search = new AStar(graph);
            Assert.False(search.SearchPath(a, alone));
            Assert.False(search.PathFound);
            Assert.True(search.SearchEnded);
            Assert.Null(search.PathByArcs);
        }
    }
}
