using System.Data.SqlServerCe;
using Dorleria.NetExam.Models.TestJournal;

namespace Dorleria.NetExam.DB.Migrations
{
    internal interface IWhereStatementBuilder
    {
        bool IsEmpty { get; }
    }
}
