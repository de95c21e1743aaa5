/*
 * Checks the finite state machine. Entries link a state and an input to an action and a next
 * state, and fire runs that action and moves. An input with no link leaves the state as it was,
 * and an initial state that appears in no entry is refused.
 */
using System;
using Belsarel.FiniteStateMachine;
using Xunit;

namespace Belsarel.Tests
{
    public class FsmTests
    {
        enum S { a, b, c }
        enum I { go, stay }

        [Fact]
        public void FiredInputWithLinkMovesAndRunsAction()
        {
            var fired = new System.Collections.Generic.List<Enum>();
            var fsm = new FSM(false);
            // The action receives the fired input, and getState reports the state as its int
            // value.
            fsm.addEntry(S.a, I.go, x => fired.Add(x), S.b);
            fsm.setInitialState(S.a);
            fsm.fire(I.go);
            Assert.Equal((int)S.b, fsm.getState());
            Assert.Equal(new Enum[] { I.go }, fired);
        }

        [Fact]
        public void InputWithoutLinkLeavesState()
        {
            var fsm = new FSM(false);
            fsm.addEntry(S.a, I.go, null, S.b);
            fsm.setInitialState(S.a);
            fsm.fire(I.stay);
            Assert.Equal((int)S.a, fsm.getState());
        }

        [Fact]
        public void UnknownInitialStateThrows()
        {
            var fsm = new FSM(false);
            fsm.addEntry(S.a, I.go, null, S.b);
            Assert.Throws<Exception>(() => fsm.setInitialState(S.c));
        }
    }
}
