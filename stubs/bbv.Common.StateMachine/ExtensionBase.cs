// Stand-in for bbv.Common.StateMachine (not served): the extension base with the hooks TestViewModel overrides.
using bbv.Common.StateMachine.Internals;

namespace bbv.Common.StateMachine.Extensions
{
    public abstract class ExtensionBase<TState, TEvent>
    {
        public virtual void SwitchedState(IStateMachineInformation<TState, TEvent> stateMachine, IState<TState, TEvent> oldState, IState<TState, TEvent> newState) { }

        public virtual void FiringEvent(IStateMachineInformation<TState, TEvent> stateMachine, ref TEvent eventId, ref object[] eventArguments) { }
    }
}
