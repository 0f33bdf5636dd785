// Stand-in for bbv.Common.StateMachine (not served): the fluent definition syntax (In(...).On(...).If(...).Goto(...), entry and exit actions).
using System;
using System.Collections.Generic;

namespace bbv.Common.StateMachine
{
    /// <summary>
    /// Unlike bbv.Common's syntax, transitions here take no Execute actions, so only entry and exit
    /// actions run.
    /// </summary>
    public class StateSyntax<TState, TEvent>
    {
        private readonly StateDefinition<TState, TEvent> _state;
        private TEvent _event;
        private Func<bool> _guard;

        internal StateSyntax(StateDefinition<TState, TEvent> state) { _state = state; }

        public StateSyntax<TState, TEvent> ExecuteOnEntry(Action action) { _state.EntryActions.Add(action); return this; }

        public StateSyntax<TState, TEvent> ExecuteOnExit(Action action) { _state.ExitActions.Add(action); return this; }

        public StateSyntax<TState, TEvent> On(TEvent eventId)
        {
            _event = eventId;
            _guard = null;
            return this;
        }

        public StateSyntax<TState, TEvent> If(Func<bool> guard) { _guard = guard; return this; }

        public StateSyntax<TState, TEvent> Goto(TState target)
        {
            if (!_state.Transitions.TryGetValue(_event, out var list))
                _state.Transitions[_event] = list = new List<(Func<bool>, TState)>();
            list.Add((_guard, target));
            _guard = null;
            return this;
        }
    }
}
