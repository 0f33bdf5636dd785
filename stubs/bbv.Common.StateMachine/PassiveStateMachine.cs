// Stand-in for bbv.Common.StateMachine (not served): a passive hierarchical state machine. Events are queued and run on
// the thread that fires them; an event a state does not handle goes to its super-state, and is declined when none does.
using System;
using System.Collections.Generic;
using System.Linq;
using bbv.Common.StateMachine.Extensions;
using bbv.Common.StateMachine.Internals;

namespace bbv.Common.StateMachine
{
    public class PassiveStateMachine<TState, TEvent> : IStateMachineInformation<TState, TEvent>
    {
        private readonly Dictionary<TState, StateDefinition<TState, TEvent>> _states = new Dictionary<TState, StateDefinition<TState, TEvent>>();
        private readonly List<ExtensionBase<TState, TEvent>> _extensions = new List<ExtensionBase<TState, TEvent>>();
        private readonly LinkedList<TEvent> _queue = new LinkedList<TEvent>();
        private readonly object _sync = new object();
        private StateDefinition<TState, TEvent> _current;
        private TState _initial;
        private bool _started, _executing;

        public TState CurrentStateId => _current == null ? default(TState) : _current.Id;

        public StateSyntax<TState, TEvent> In(TState state) => new StateSyntax<TState, TEvent>(Get(state));

        /// <summary>
        /// historyType is ignored here, so entering the super-state again always goes down through
        /// initialSubState, whereas bbv.Common returns to the last active sub-state for shallow or
        /// deep history.
        /// </summary>
        public void DefineHierarchyOn(TState superState, TState initialSubState, HistoryType historyType, params TState[] subStates)
        {
            var super = Get(superState);
            super.InitialSubState = Get(initialSubState);
            foreach (var sub in subStates)
                Get(sub).Super = super;
        }

        public void AddExtension(ExtensionBase<TState, TEvent> extension) => _extensions.Add(extension);

        public void Initialize(TState initialState) => _initial = initialState;

        public void Start()
        {
            lock (_sync)
            {
                if (_started)
                    return;
                _started = true;
            }
            Run(() => Enter(Get(_initial), null));
        }

        public void Fire(TEvent eventId) => Enqueue(eventId, false);

        public void FirePriority(TEvent eventId) => Enqueue(eventId, true);

        private void Enqueue(TEvent eventId, bool first)
        {
            lock (_sync)
            {
                if (first) _queue.AddFirst(eventId); else _queue.AddLast(eventId);
            }
            if (_started)
                Run(null);
        }

        // Runs the action and then the queued events, unless the machine is already running them (a nested fire waits in the queue).
        private void Run(Action first)
        {
            lock (_sync)
            {
                if (_executing)
                {
                    if (first != null) throw new InvalidOperationException("State machine is busy.");
                    return;
                }
                _executing = true;
            }
            try
            {
                first?.Invoke();
                while (true)
                {
                    TEvent next;
                    lock (_sync)
                    {
                        if (_queue.Count == 0)
                        {
                            _executing = false;
                            return;
                        }
                        next = _queue.First.Value;
                        _queue.RemoveFirst();
                    }
                    Execute(next);
                }
            }
            catch
            {
                // An exception from an entry or exit action leaves the stub here and reaches the
                // caller of Fire or Start, whereas bbv.Common catches it and reports it through
                // its TransitionExceptionThrown event.
                lock (_sync) { _executing = false; }
                throw;
            }
        }

        private void Execute(TEvent eventId)
        {
            object[] args = new object[0];
            foreach (var extension in _extensions)
                extension.FiringEvent(this, ref eventId, ref args);

            // An event that no state in the chain handles just ends after this loop, with no
            // TransitionDeclined notice as bbv.Common gives.
            for (var state = _current; state != null; state = state.Super)
            {
                if (!state.Transitions.TryGetValue(eventId, out var transitions))
                    continue;
                var transition = transitions.FirstOrDefault(t => t.Guard == null || t.Guard());
                if (transitions.All(t => t.Guard != null && !t.Guard()))
                    continue;
                var target = Get(transition.Target);
                var old = _current;
                ExitTo(target);
                Enter(target, old);
                return;
            }
        }

        // Leaves the current state and its super-states up to the one shared with the target (a target above the current state is left and entered again).
        private void ExitTo(StateDefinition<TState, TEvent> target)
        {
            var targetChain = Chain(target);
            while (_current != null && (!targetChain.Contains(_current) || _current == target))
            {
                _current.ExitActions.ForEach(a => a());
                _current = _current.Super;
            }
        }

        private void Enter(StateDefinition<TState, TEvent> target, StateDefinition<TState, TEvent> old)
        {
            var chain = Chain(target);
            chain.Reverse();
            foreach (var state in chain.SkipWhile(s => _current != null && Chain(_current).Contains(s)))
            {
                _current = state;
                state.EntryActions.ForEach(a => a());
            }
            while (_current.InitialSubState != null)
            {
                _current = _current.InitialSubState;
                _current.EntryActions.ForEach(a => a());
            }
            foreach (var extension in _extensions)
                extension.SwitchedState(this, old, _current);
        }

        private static List<StateDefinition<TState, TEvent>> Chain(StateDefinition<TState, TEvent> state)
        {
            var list = new List<StateDefinition<TState, TEvent>>();
            for (; state != null; state = state.Super)
                list.Add(state);
            return list;
        }

        private StateDefinition<TState, TEvent> Get(TState id)
        {
            if (!_states.TryGetValue(id, out var state))
                _states[id] = state = new StateDefinition<TState, TEvent>(id);
            return state;
        }
    }
}
