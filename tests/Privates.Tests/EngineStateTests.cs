using System.Collections.Generic;
using IxvaZa.States;
using Microsoft.Xna.Framework;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// The state machine moves a state Enter, During, Exit and on to the next state only when the
    /// stage returns Continue, and stays otherwise.
    /// </summary>
    public class EngineStateTests
    {
        /// <summary>
        /// Records each stage it runs and answers from a queue of results.
        /// </summary>
        class ScriptedState : State
        {
            readonly string name;
            readonly List<string> log;
            readonly Queue<StateAction> results;

            public ScriptedState(string name, List<string> log, params StateAction[] results)
            {
                this.name = name;
                this.log = log;
                this.results = new Queue<StateAction>(results);
            }

            StateAction Next(string stage)
            {
                log.Add(name + "." + stage);
                return results.Count > 0 ? results.Dequeue() : StateAction.Stay;
            }

            public override StateAction Enter(GameTime gameTime) { return Next("Enter"); }
            public override StateAction During(GameTime gameTime) { return Next("During"); }
            public override StateAction Exit(GameTime gameTime) { return Next("Exit"); }
        }

        [Fact]
        public void StagesAdvanceOnlyOnContinue()
        {
            List<string> log = new List<string>();
            StateMachine machine = new StateMachine(false);
            machine.AddState(new ScriptedState("A", log,
                StateAction.Stay, StateAction.Continue,
                StateAction.Stay, StateAction.Continue,
                StateAction.Stay, StateAction.Continue));
            machine.AddState(new ScriptedState("B", log));

            for (int i = 0; i < 7; i++)
                machine.Update(new GameTime());

            Assert.Equal(new[]
            {
                "A.Enter", "A.Enter",
                "A.During", "A.During",
                "A.Exit", "A.Exit",
                "B.Enter"
            }, log);
        }
    }
}
