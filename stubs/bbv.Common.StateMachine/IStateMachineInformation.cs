// Stand-in for bbv.Common.StateMachine (not served): what extensions read of the machine.
namespace bbv.Common.StateMachine.Internals
{
    public interface IStateMachineInformation<TState, TEvent>
    {
        TState CurrentStateId { get; }
    }
}
