
/*
 * Internal contract that only reports, through IsEmpty, whether the builder holds nothing yet.
 */
namespace Dorleria.NetExam.DB.Migrations
{
    internal interface IWhereStatementBuilder
    {
        bool IsEmpty { get; }
    }
}
