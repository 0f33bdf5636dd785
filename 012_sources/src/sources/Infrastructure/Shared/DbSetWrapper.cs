/*
 * Adapts an EF DbSet to the project's keyed set interface. Most members pass straight through to
 * the wrapped set, and the wrapper is itself queryable by forwarding the set's expression and
 * provider. Removal first looks the entity up by Id, and the wrapped set can be replaced so the
 * wrapper follows a newly created context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Dorleria.NetExam.Infrastructure.Common;
using System.Data.Entity.Migrations;
using System.Collections.ObjectModel;

namespace Dorleria.NetExam.Infrastructure.Shared
{
    public class DbSetWrapper<TEntity, TKey> : IDbSet<TEntity, TKey>, IDbSetWrapper
        where TEntity : class, IEntity<TKey>
    {
        /// <summary>
        /// Not readonly because UpdateEntireSet swaps in the set from a new context.
        /// </summary>
        private DbSet<TEntity> _dbSet;

        public DbSetWrapper(DbSet<TEntity> dbSet)
        {
            _dbSet = dbSet;
        }
        public ObservableCollection<TEntity> Local => _dbSet.Local;

        public TEntity Find(params object[] keyValues)
        {
            return _dbSet.Find(keyValues);
        }

        public TEntity Add(TEntity entity)
        {
            return _dbSet.Add(entity);
        }

        public TEntity Attach(TEntity entity)
        {
            return _dbSet.Attach(entity);
        }

        public TEntity Create()
        {
            return _dbSet.Create();
        }

        public TDerivedEntity Create<TDerivedEntity>() where TDerivedEntity : class, TEntity
        {
            return _dbSet.Create<TDerivedEntity>();
        }

        public TEntity Find(TKey key)
        {
            return _dbSet.Find(key);
        }

        public TEntity Remove(TEntity entity)
        {
            // Looking up by Id means a detached copy resolves to the tracked instance, which is
            // the one removed. If no row matches, nothing is removed and null is returned.
            entity = _dbSet.Find(entity.Id);
            return entity != null ? _dbSet.Remove(entity) : null;
        }

        public IQueryable<TEntity> Include<TProperty>(Expression<Func<TEntity, TProperty>> selector)
        {
            return _dbSet.Include(selector);
        }

        /// <summary>
        /// AddOrUpdate from EF Migrations matches rows by primary key here and by the given
        /// selector in the overload below, inserting the rows it cannot match.
        /// </summary>
        public void AddOrUpdate(params TEntity[] entities)
        {
            _dbSet.AddOrUpdate(entities);
        }

        public void AddOrUpdate(Expression<Func<TEntity, object>> idSelector, params TEntity[] entities)
        {
            _dbSet.AddOrUpdate(idSelector, entities);
        }

        /// <summary>
        /// After this call, enumeration, queries and Find all run against the given context's set.
        /// Entities tracked by the previous context are not carried over.
        /// </summary>
        public void UpdateEntireSet(Context context)
        {
            _dbSet = context.Set<TEntity>();
        }

        public IEnumerator<TEntity> GetEnumerator() => ((IEnumerable<TEntity>)_dbSet).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Forwarding these three members lets LINQ operators on the wrapper build queries that the
        /// wrapped DbSet's provider translates.
        /// </summary>
        public Expression Expression => ((IQueryable)_dbSet).Expression;
        public Type ElementType => ((IQueryable)_dbSet).ElementType;
        public IQueryProvider Provider => ((IQueryable)_dbSet).Provider;
    }
}
