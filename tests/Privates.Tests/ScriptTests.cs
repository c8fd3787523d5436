/*
 * Checks how AGX scripts move through their node lists. A stub node returns results fixed in
 * advance, and its call count shows which nodes ran. Tests drive scripts one frame at a time with
 * Update, and one test advances the timer manager by hand so that a Continue wait can end. Other
 * tests cover composite nodes, starting named scripts through the manager singleton with trigger
 * listeners, and counters kept in the logic map.
 */
using System.Collections.Generic;
using AGX;
using AGX.Nodes;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// The rules AGX scripts run by: node results move, hold or end a script.
    /// </summary>
    public class ScriptTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for every test, so Fresh.Engine is called
        /// before each one.
        /// </summary>
        public ScriptTests()
        {
            Fresh.Engine();
        }

        /// <summary>
        /// Returns the given results in turn, then the last one for ever.
        /// </summary>
        class StepNode : BaseNode
        {
            readonly Queue<NodeAction> results;
            NodeAction last;
            public int Calls;

            /// <summary>
            /// At least one result is required, because with none, results.Length - 1 is -1 and the
            /// indexing throws.
            /// </summary>
            public StepNode(params NodeAction[] results)
            {
                this.results = new Queue<NodeAction>(results);
                last = results[results.Length - 1];
            }

            public override NodeActionData Process()
            {
                Calls++;
                // After the queue empties, last keeps the final dequeued result. For example,
                // (Stay, Continue) yields Stay, then Continue on every later call.
                if (results.Count > 0)
                {
                    last = results.Dequeue();
                }
                return new NodeActionData(last);
            }
        }

        /// <summary>
        /// Nodes are added in the given order, and the script starts at index 0.
        /// </summary>
        static Script MakeScript(params BaseNode[] nodes)
        {
            Script script = new Script();
            script.NodeList.AddRange(nodes);
            return script;
        }

        [Fact]
        public void NodeResultsMoveWaitAndStopAScript()
        {
            // Trace: the first two updates get Stay from waiting, so the index stays 0. The third
            // gets ContinueNow, which moves on and runs proceed in the same update. Proceed's
            // Continue sets the index to 2 but does not run failing yet.
            StepNode waiting = new StepNode(NodeAction.Stay, NodeAction.Stay, NodeAction.ContinueNow);
            StepNode proceed = new StepNode(NodeAction.Continue);
            StepNode failing = new StepNode(NodeAction.Stop);
            StepNode never = new StepNode(NodeAction.Continue);
            Script script = MakeScript(waiting, proceed, failing, never);

            script.Update();
            script.Update();
            Assert.Equal(0, script.NodeIndex);
            Assert.Equal(2, waiting.Calls);

            script.Update();
            Assert.Equal(2, script.NodeIndex);
            Assert.Equal(1, proceed.Calls);

            // Continue waits for the script's timer, which the timer manager advances each frame.
            script.Update();
            Assert.Equal(0, failing.Calls);
            // Sixteen elapsed milliseconds let the script's timer finish, so the next Update runs
            // failing. Its Stop ends the script before never is reached.
            IxvaZa.Utility.TimerManager.Instance.Update(new Microsoft.Xna.Framework.GameTime(
                System.TimeSpan.Zero, System.TimeSpan.Zero, System.TimeSpan.Zero, System.TimeSpan.FromMilliseconds(16)));
            script.Update();
            Assert.Equal(ScriptState.Stopped, script.ScriptState);
            Assert.Equal(1, failing.Calls);
            Assert.Equal(0, never.Calls);
        }

        [Fact]
        public void ScriptEndsAfterItsLastNode()
        {
            // Both ContinueNow nodes run within a single Update, and moving past the last node
            // stops the script.
            Script script = MakeScript(new StepNode(NodeAction.ContinueNow), new StepNode(NodeAction.ContinueNow));
            script.Update();
            Assert.Equal(ScriptState.Stopped, script.ScriptState);
        }

        [Fact]
        public void CompositeWaitsForAllOrAny()
        {
            StepNode quick = new StepNode(NodeAction.Continue);
            StepNode slow = new StepNode(NodeAction.Stay, NodeAction.Stay, NodeAction.Continue);
            // WaitForAll: quick continues on the first call, but slow answers Stay twice. The
            // composite therefore reports Stay until the third call and then ContinueNow.
            CompositeNode all = new CompositeNode(CompositeNodeType.WaitForAll, new List<BaseNode> { quick, slow });
            Assert.Equal(NodeAction.Stay, all.Process().NodeAction);
            Assert.Equal(NodeAction.Stay, all.Process().NodeAction);
            Assert.Equal(NodeAction.ContinueNow, all.Process().NodeAction);

            StepNode slow2 = new StepNode(NodeAction.Stay);
            // WaitForAny reports ContinueNow as soon as one child continues, even while slow2
            // stays. With only a staying child, it stays.
            CompositeNode any = new CompositeNode(CompositeNodeType.WaitForAny, new List<BaseNode> { slow2, new StepNode(NodeAction.Continue) });
            Assert.Equal(NodeAction.ContinueNow, any.Process().NodeAction);
            CompositeNode none = new CompositeNode(CompositeNodeType.WaitForAny, new List<BaseNode> { new StepNode(NodeAction.Stay) });
            Assert.Equal(NodeAction.Stay, none.Process().NodeAction);
        }

        internal class Listener : ITriggerListener
        {
            public List<string> Heard = new List<string>();

            public void OnTrigger(string script)
            {
                Heard.Add(script);
            }
        }

        [Fact]
        public void RunScriptStartsOnlyRegisteredScripts()
        {
            AGXManager manager = AGXManager.Instance;
            Listener listener = new Listener();
            // The manager is shared by every test, so the listener is removed in finally even if
            // an assertion fails.
            manager.TriggerListeners.Add(listener);
            try
            {
                StepNode second = new StepNode(NodeAction.Stay);
                manager.AddScript("second", MakeScript(second));
                manager.AddScript("first", MakeScript(new RunScriptNode("second"), new StepNode(NodeAction.Stay)));

                // An unregistered name starts nothing: the listener never hears "missing", and
                // only first is running after the update.
                manager.RunScript("missing");
                manager.RunScript("first");
                manager.Update();
                Assert.Single(manager.RunningScripts);
                Assert.Equal(0, second.Calls);

                // By the second update, the RunScriptNode in first has started second, which has
                // been processed once. Listeners hear names in start order.
                manager.Update();
                Assert.Equal(2, manager.RunningScripts.Count);
                Assert.Equal(1, second.Calls);
                Assert.Equal(new[] { "first", "second" }, listener.Heard);
            }
            finally
            {
                manager.TriggerListeners.Remove(listener);
            }
        }

        [Fact]
        public void LogicMapCountsFromMissingKeys()
        {
            LogicMapManager map = LogicMapManager.Instance;
            // Missing keys count from zero, so two Inc calls give 2 and one Dec gives -1. After
            // Set stores "x", Inc cannot parse it and throws FormatException.
            map.Inc("kills");
            map.Inc("kills");
            map.Dec("lives");
            Assert.Equal(2, map.GetInt("kills"));
            Assert.Equal(-1, map.GetInt("lives"));
            map.Set("kills", "x");
            Assert.Throws<System.FormatException>(() => map.Inc("kills"));
        }
    }
}
