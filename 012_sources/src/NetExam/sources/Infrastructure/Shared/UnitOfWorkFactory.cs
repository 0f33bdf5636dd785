/*
 * Hands out unit-of-work instances built from two connection strings fixed at construction: one
 * for the user database and one for official tickets. Each Create call returns a new UnitOfWork
 * over the same pair of strings. The connection factory passed in is kept and exposed unchanged
 * through a read-only property.
 */
using System.Data.Common;
using System.Diagnostics;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Shared
{
    /// <summary>
    /// The attribute makes the debugger step over these members instead of into them.
    /// </summary>
    [DebuggerStepThrough]
    public class UnitOfWorkFactory<TConnection> : IUnitOfWorkFactory where TConnection : DbConnection
    {
        private readonly string _userDatabaseConnectionString;
        private readonly string _officialTicketsConnectionString;

        public UnitOfWorkFactory(
            string userDatabaseConnectionString,
            string officialTicketsConnectionOfficialString,
            IUnitOfWorkConnectionFactory<TConnection> sqlConnectionFactory)
        {
            _userDatabaseConnectionString = userDatabaseConnectionString;
            _officialTicketsConnectionString = officialTicketsConnectionOfficialString;
            SqlConnectionFactory = sqlConnectionFactory;
        }

        public IUnitOfWork Create()
        {
            return new UnitOfWork(_userDatabaseConnectionString, _officialTicketsConnectionString);
        }

        public IUnitOfWorkConnectionFactory<TConnection> SqlConnectionFactory { get; }
    }
}
