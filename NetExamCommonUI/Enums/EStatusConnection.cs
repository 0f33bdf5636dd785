/*
 * Outcome of a connection attempt: succeeded or failed.
 */
namespace NetExamCommonUI.Enums
{
    public enum EStatusConnection
    {
        OK,
        FAILED
    }
}
