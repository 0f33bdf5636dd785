/*
 * Wraps an Entity Framework context built from a connection string and hands out entity-set
 * wrappers bound to it. Each wrapper is tracked through a weak reference, so that rebuilding the
 * context moves every live wrapper onto the new one. Saves can run on the calling thread or in the
 * background. Every save and every context disposal locks on the context object, so they cannot
 * overlap. The background-save state is static and is therefore shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.Infrastructure.Shared
{
    internal sealed class Database : IDatabase
    {
        private readonly string _connectionString;
        private Context _context;
        private bool _isDisposed;
        private readonly List<Dorleria.Toolkit.WeakReference<IDbSetWrapper>> _wrappers = new List<Dorleria.Toolkit.WeakReference<IDbSetWrapper>>();
        /// <summary>
        /// Static, so one pending background save is tracked across every Database instance, not
        /// per instance.
        /// </summary>
        private static IAsyncResult _saveChangesAsyncResult;
        private static bool _saveChangesQueue;
        private delegate void SaveChangesAsyncDelegate(Context context);
        /// <summary>
        /// Runs via BeginInvoke, so the save happens on a thread-pool thread.
        /// </summary>
        private readonly SaveChangesAsyncDelegate _saveChangesAsync = SaveChangesThread;

        public Database(string connectionString)
        {
            _connectionString = connectionString;
            InitializeContext();
        }

        private void InitializeContext()
        {
            // Disposing under the context's lock waits for any save still running on that context.
            _context.Do(x => { lock (x) { x.Dispose(); } });
            _context = new Context(_connectionString);
            // Pruning collected wrappers first means Target is only read on live ones.
            _wrappers.RemoveAll(x => !x.IsAlive);
            _wrappers.ForEach(x => x.Target.UpdateEntireSet(_context));
        }

        public IDbSet<TEntity, TKey> GetDbSet<TEntity, TKey>() where TEntity : class, IEntity<TKey>
        {
            // Registering the wrapper lets InitializeContext rebind it after a rollback.
            var wrapper = new DbSetWrapper<TEntity, TKey> (_context.Set<TEntity>());
            _wrappers.Add(wrapper);
            return wrapper;
        }

        public void MarkAsModified<TEntity, TKey>(TEntity entity)
            where TEntity : class, IEntity<TKey>
        {
            _context.Entry(entity).State = EntityState.Modified;
        }

        public void SaveChanges()
        {
            lock (_context)
            {
                try
                {
                    _context.SaveChanges();
                }
                catch (Exception ex)
                {
                    // The error is logged and rethrown, unlike a background save, which only logs
                    // it.
                    SharedNetExam.NLoggerWrapper.Exception(ex);
                    throw;
                }
            }
        }

        private static void SaveChangesThread(Context context)
        {
            // Cleared before saving, so a request that arrives during this save queues one more
            // pass.
            _saveChangesQueue = false;
            try
            {
                lock (context)
                {
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                SharedNetExam.NLoggerWrapper.Exception(ex);
            }
        }

        private static void SaveChangesEnded(IAsyncResult ar)
        {
            // Any number of requests made during one save collapse into a single extra save, run
            // on the callback thread.
            if (!_saveChangesQueue)
                return;
            var context = ar.AsyncState as Context;
            if (context != null)
                SaveChangesThread(context);
        }

        public void SaveChangesAsync()
        {
            // A new background save starts only when none is pending; otherwise the request is
            // only flagged.
            if (_saveChangesAsyncResult == null || _saveChangesAsyncResult.IsCompleted)
                _saveChangesAsyncResult = _saveChangesAsync.BeginInvoke(_context, SaveChangesEnded, _context);
            else
                _saveChangesQueue = true;
        }

        /// <summary>
        /// Unsaved changes are dropped by replacing the context outright.
        /// </summary>
        public void RollbackChanges()
        {
            InitializeContext();
        }

        public IDbConnection GetConnection()
        {
            return _context.Database.Connection;
        }

        public void Disconnect()
        {
            GetConnection().Close();
        }

        public void DetachEntity(IEnumerable<object> entityList)
        {
            // Copying first keeps the loop off a sequence that detaching could change.
            foreach (var changedEntity in new List<object>(entityList))
                ((IObjectContextAdapter)_context).ObjectContext.Detach(changedEntity);
        }

        ~Database()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // The finalizer path only sets the flag; the context is disposed only by an explicit
            // Dispose().
            if (!_isDisposed)
                if (disposing)
                {
                    lock (_context) { _context.Dispose(); }
                }
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
