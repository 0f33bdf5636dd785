// Stand-in for bbv.Common.StateMachine (not served): one state with its transitions, entry and exit actions and its place in the hierarchy.
using System;
using System.Collections.Generic;
using bbv.Common.StateMachine.Internals;

namespace bbv.Common.StateMachine
{
    public class StateDefinition<TState, TEvent> : IState<TState, TEvent>
    {
        internal StateDefinition(TState id) { Id = id; }

        public TState Id { get; }
        internal StateDefinition<TState, TEvent> Super { get; set; }
        internal StateDefinition<TState, TEvent> InitialSubState { get; set; }
        internal List<Action> EntryActions { get; } = new List<Action>();
        internal List<Action> ExitActions { get; } = new List<Action>();
        internal Dictionary<TEvent, List<(Func<bool> Guard, TState Target)>> Transitions { get; } = new Dictionary<TEvent, List<(Func<bool>, TState)>>();

        public override string ToString() => Id.ToString();
    }
}
