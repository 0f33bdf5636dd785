// Stand-in for bbv.Common.StateMachine (not served): how a super-state is re-entered.
namespace bbv.Common.StateMachine
{
    public enum HistoryType { None, Shallow, Deep }
}
