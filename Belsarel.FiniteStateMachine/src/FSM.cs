/*
 * A table-driven state machine keyed by enum values: callers register transitions with addEntry,
 * choose a start with setInitialState, then drive it with fire. Each FSMState maps inputs to
 * FSMTransition records. fire asks the current state to Transit, which runs the optional action
 * and returns the end state's key, then looks that key up in the shared states dictionary. Inputs
 * with no transition leave the state unchanged.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.FiniteStateMachine
{
    class FSMTransition
    {
        public readonly Enum Input;
        public readonly Enum EndState;
        public readonly FSM.actionFcn Action;

        public FSMTransition(Enum k, FSM.actionFcn a, Enum s)
        {
            Input = k;
            Action = a;
            EndState = s;
        }
    }

    class FSMState
    {
        public readonly Enum Id;
        private Dictionary<Enum, FSMTransition> transitions = new Dictionary<Enum, FSMTransition>();

        public FSMState(Enum s)
        {
            Id = s;
        }

        public void AddTransition(Enum key, FSM.actionFcn a, Enum s)
        {
            // Assigning by index means registering the same input twice replaces the earlier
            // transition instead of throwing.
            transitions[key] = new FSMTransition(key, a, s);
        }

        public Enum Transit(Enum key)
        {
            FSMTransition transition;
            if (!transitions.TryGetValue(key, out transition))
            {
                // An input with no transition keeps the machine in this state and runs no action.
                return Id;
            }
            else
            {
                if (transition.Action != null)
                {
                    // The action runs before fire switches currentState, so during it the machine
                    // still reports the old state.
                    transition.Action(key);
                }
                return transition.EndState;
            }
        }
    }

    public class FSM
    {
        public delegate void actionFcn(Enum input);

        private FSMState currentState;
        private FSMState prevState;       // in case we need to go back to the old state
        private bool verbose = false;
        private Dictionary<Enum, FSMState> states = new Dictionary<Enum, FSMState>();

        public FSM(bool verboseFlag)
        {
            verbose = verboseFlag;
        }

        /// <summary>
        /// Sets the Entry and Exit States the entire FSM. This MUST be called only after all states and transitions were added
        /// to the FSM, because the initial state is used to initialize the currentState and prevState class properties.
        /// </summary>
        public void setInitialState(Enum initialState)
        {
            if (!states.TryGetValue(initialState, out currentState))
            {
                throw new System.Exception("Initial state not found.");
            }
            prevState = currentState;
        }

        public int getState()
        {
            // Needs a current state, set by setInitialState or by a first entry that loops to
            // itself.
            return Convert.ToInt32(currentState.Id);
        }

        public void addEntry(Enum startState, Enum input, actionFcn action, Enum endState)
        {
            FSMState outState = null;

            // The end state is registered first so every transition target is in states, letting
            // fire index the dictionary directly.
            if (!states.TryGetValue(endState, out outState))
            {
                outState = new FSMState(endState);
                states.Add(endState, outState);
            }

            if (!states.TryGetValue(startState, out outState))
            {
                outState = new FSMState(startState);
                states.Add(startState, outState);
            }

            outState.AddTransition(input, action, endState);

            // This is only true after a first entry whose start and end match; addEntry(A, x,
            // null, B) adds two states, so setInitialState must be called before fire.
            if (states.Count == 1)
            {
                currentState = outState;
                prevState = outState;
            }
        }

        public void fire(Enum input)
        {
            // prevState is overwritten on every fire, even when the input causes no change.
            prevState = currentState;
            currentState = states[currentState.Transit(input)];
        }
    }
}
