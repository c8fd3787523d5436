/*
 * Runs a list of State objects one after another, taking each through its Enter, During and Exit
 * stages. Update sends the current stage to the state and moves to the next stage when it answers
 * Continue. After Exit the machine takes the state's override, else the next list entry, else
 * stops with ActiveState -1 and no current state. A stopped machine restarts from the first entry
 * when looping is on, or once under the AutoStart condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.States
{
    public class StateMachine
    {
        public StateMachine()
        {            
        }

        public StateMachine(bool AutoStart)
        {
            this.AutoStart = AutoStart;
        }

        public void ClearStates()
        {
            StateList.Clear();
        }


        public void Start()
        {
            if (StateList.Count > 0)
            {
                ActiveState = 0;
                CurrentState = StateList[ActiveState];
                CurrentStage = Stage.Enter;
                bRunning = true;
                bFinished = false;
            }
        }

        public bool Running()
        {
            if (bRunning && CurrentState != null && !bFinished)
                return true;
            return false;
        }

        /// <summary>
        /// Keeps ActiveState on the same state when an earlier one is removed, and sets it to -1
        /// when it falls past the end; CurrentState is left unchanged. For example, with [A, B, C]
        /// and C active at 2, removing A gives 1, still C, and removing C gives -1.
        /// </summary>
        public void RemoveState(State state)
        {
            int index = StateList.IndexOf(state);
            StateList.Remove(state);
            if (index >= 0 && index < ActiveState)
                ActiveState--;
            else if (ActiveState >= StateList.Count)
                ActiveState = -1;
        }

        public void SetLooped(bool bLooped)
        {
            bCycleStates = bLooped;
        }

        /// <summary>
        /// Adding the first state makes it current at its Enter stage and marks the machine
        /// running, with no call to Start.
        /// </summary>
        public void AddState(State state)
        {
            StateList.Add(state);
            if (StateList.Count == 1)
            {
                ActiveState = 0;
                CurrentState = StateList[ActiveState];
                CurrentStage = Stage.Enter;
                bRunning = true;
            }
        }

        public void Draw(SpriteBatch batch, GameTime gameTime)
        {
            if (StateList.Count == 0)
            {
                return;
            }
                if (CurrentState != null)
                {
                    CurrentState.Draw(batch, gameTime, CurrentStage);
                }
        }

        /// <summary>
        /// Advances at most one stage per call, so each state sees at least three Updates: Enter,
        /// During and Exit.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            if (StateList.Count == 0)
            {
                return;
            }
            // With no list position and no current state, bFinished is set, then cleared again if
            // the machine restarts from the first entry.
            if (ActiveState == -1 && CurrentState == null)
            {
                bFinished = true;
                if ((bCycleStates || (!bRunning && !bRan && AutoStart)))
                {

                    ActiveState = 0;
                    CurrentState = StateList[ActiveState];
                    CurrentStage = Stage.Enter;
                    bRunning = true;
                    bFinished = false;
                    bRan = true;
                }
            }
            if (bFinished || CurrentState == null)
            {
                return;
            }
            StateAction action = CurrentState.Update(gameTime, CurrentStage);
            // Only StateAction.Continue moves the stage on; any other answer leaves the stage as
            // it is, so the state sees it again on the next Update.
            switch (action)
            {
                case StateAction.Continue:
                    switch (CurrentStage)
                    {
                        case Stage.Enter:
                            CurrentStage = Stage.During;
                            break;
                        case Stage.During:
                            CurrentStage = Stage.Exit;
                            break;
                        case Stage.Exit:
                            // The index advances only when the finishing state is the list entry
                            // at ActiveState, so a state reached through OverrideGetNext does not
                            // skip the next entry. For example, with [A, B], A's Exit moves
                            // ActiveState to 1. If A returns X, X runs next; after X's Exit
                            // ActiveState stays 1 and B follows, unless X returns an override too.
                            if (ActiveState != -1 && CurrentState == StateList[ActiveState])
                            {
                                ActiveState++;
                                if (ActiveState >= StateList.Count)
                                    ActiveState = -1;
                            }
                            CurrentStage = Stage.Enter;
                            State newState = CurrentState.OverrideGetNext();

                            if (newState != null)
                            {
                                CurrentState = newState;
                            }
                            else if (ActiveState == -1)
                            {
                                CurrentState = null;
                            }
                            else
                            {
                                CurrentState = StateList[ActiveState];
                            }
                            break;
                    }
                    break;
            }
        }

        public bool bRan;
        public bool bFinished;

        protected List<State> StateList = new List<State>();

        /// <summary>
        /// -1 means no position in StateList.
        /// </summary>
        private int ActiveState = -1;

        private bool AutoStart = true;

        private bool bCycleStates;
        private bool bRunning;

        protected State CurrentState = null;
        private Stage CurrentStage;
    }
}
