/*
 * Read-only view of the database over one context opened from a connection string. It hands out
 * set wrappers for querying and rejects every write, save, rollback, detach or raw-connection
 * request with NotSupportedException. Wrappers are tracked weakly so that a replacement context
 * can be pushed into all live ones. Dispose releases the context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.Infrastructure.Shared
{
    internal sealed class ReadOnlyDatabase : IDatabase
    {
        private readonly string _connectionString;
        private Context _context;
        private bool _isDisposed;
        /// <summary>
        /// Weak references let callers drop wrappers without this list keeping them alive.
        /// </summary>
        private readonly List<Dorleria.Toolkit.WeakReference<IDbSetWrapper>> _wrappers = new List<Dorleria.Toolkit.WeakReference<IDbSetWrapper>>();

        public ReadOnlyDatabase(string connectionString)
        {
            _connectionString = connectionString;
            InitializeContext();
        }

        private void InitializeContext()
        {
            // Do runs the dispose only when a context already exists. On the first call from the
            // constructor the field is still null.
            _context.Do(x => x.Dispose());
            _context = new Context(_connectionString);
            // Dead references are pruned first, then each remaining wrapper is repointed at the
            // new context's sets.
            _wrappers.RemoveAll(x => !x.IsAlive);
            _wrappers.ForEach(x => x.Target.UpdateEntireSet(_context));
        }

        public IDbSet<TEntity, TKey> GetDbSet<TEntity, TKey>() where TEntity : class, IEntity<TKey>
        {
            // A new wrapper is created on every call, even for the same entity type, and each one
            // is registered for context updates.
            var wrapper = new DbSetWrapper<TEntity, TKey> (_context.Set<TEntity>());
            _wrappers.Add(wrapper);
            return wrapper;
        }

        public void MarkAsModified<TEntity, TKey>(TEntity entity)
            where TEntity : class, IEntity<TKey>
        {
            // The database is read-only, so all change-related operations throw instead of acting.
            throw new NotSupportedException();
        }

        public void SaveChanges()
        {
            throw new NotSupportedException();
        }

        public void SaveChangesAsync()
        {
            throw new NotSupportedException();
        }

        public void RollbackChanges()
        {
            throw new NotSupportedException();
        }

        public IDbConnection GetConnection()
        {
            throw new NotSupportedException();
        }

        public void Disconnect()
        {
            // Only the underlying connection is closed; the context stays usable and EF can reopen
            // the connection for later queries.
            _context.Database.Connection.Close();
        }

        ~ReadOnlyDatabase()
        {
            Dispose(false);
        }

        /// <summary>
        /// The context is disposed only on an explicit Dispose call. From the finalizer it is left
        /// alone, and the flag is set in both cases so repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
                if (disposing)
                {
                    _context.Dispose();
                }
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // The context is already released, so the finalizer has no work left and is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        public void DetachEntity(IEnumerable<object> entityList)
        {
            throw new NotSupportedException();
        }
    }
}
