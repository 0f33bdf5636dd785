// Stand-in for bbv.Common.StateMachine (not served): a state as extensions see it.
namespace bbv.Common.StateMachine.Internals
{
    public interface IState<TState, TEvent>
    {
        TState Id { get; }
    }
}
