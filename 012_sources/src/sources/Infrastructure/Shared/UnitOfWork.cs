/*
 * Pairs a writable user database with a read-only official database and ties writes to an optional
 * ambient TransactionScope. Commit saves the user context and then completes the scope. Rollback
 * rebuilds the user context and disposes the scope without completing it, which aborts the
 * transaction. The read-only database is only disconnected and disposed here; it is never saved or
 * rolled back.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;
using System.Transactions;

namespace Dorleria.NetExam.Infrastructure.Shared
{
    internal class UnitOfWork : IUnitOfWork
    {
        private TransactionScope _transaction;
        private readonly Database _userDatabase;
        private readonly ReadOnlyDatabase _officialTicketsDatabase;
        private bool _disposed;

        public UnitOfWork(
            string connectionString,
            string officialTicketsConnectionString)
        {
            _userDatabase = new Database(connectionString);
            _officialTicketsDatabase = new ReadOnlyDatabase(officialTicketsConnectionString);
        }

        ~UnitOfWork()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
                if (disposing)
                {
                    _transaction?.Dispose();
                    _transaction = null;
                    _userDatabase.Dispose();
                    _officialTicketsDatabase.Dispose();
                }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        public void StartTransaction()
        {
            // The scope becomes ambient on the calling thread, so commit or rollback must run on
            // that same thread.
            _transaction = new TransactionScope();
        }

        public void CommitTransaction()
        {
            // The save runs before Complete so its writes enlist in the open scope, and it also
            // runs when no transaction was started.
            _userDatabase.SaveChanges();

            if (_transaction == null) return;
            using (_transaction)
            {
                _transaction.Complete();
                _transaction = null;
            }
        }

        public void RollbackTransaction()
        {
            // Rebuilding the context drops unsaved changes whether or not a scope exists.
            _userDatabase.RollbackChanges();

            if (_transaction == null)
                return;
            using (_transaction)
            {
                _transaction.Dispose();
                _transaction = null;
            }
        }

        public IDatabase UserDatabase => _userDatabase;
        public IDatabase OfficialDatabase => _officialTicketsDatabase;

        public void Disconnect()
        {
            UserDatabase.Disconnect();
            OfficialDatabase.Disconnect();
        }

        public void DetachEntity(IEnumerable<object> entityList)
        {
            UserDatabase.DetachEntity(entityList);
        }
    }
}
