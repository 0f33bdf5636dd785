// Stand-in for the maker's Dorleria.Utilities.DataAccessKit.LiteDb (not public): LiteDatabaseProviderBase.
using System;
using LiteDB;
using LiteDB.Async;
using RalveVex.SharedDTO;

namespace Dorleria.Utilities.DataAccessKit.LiteDb
{
	public abstract class LiteDatabaseProviderBase : ILiteDatabaseProvider, IDisposable
	{
		private readonly BsonMapper m_mapper;
		private readonly object m_sync = new object();
		private LiteDatabaseAsync m_database;

		// The callers pass null: collections are then named by [CollectionName] (else the type name),
		// as the older code that wrote the content files named them.
		protected LiteDatabaseProviderBase(BsonMapper mapper)
		{
			m_mapper = mapper ?? new BsonMapper { ResolveCollectionName = t => AttributeUtil.GetCollectionName(t) ?? t.Name };
		}

		public LiteDatabaseAsync GetDatabase()
		{
			lock (m_sync)
				return m_database ?? (m_database = new LiteDatabaseAsync(CreateConnectionString(), m_mapper));
		}

		protected abstract ConnectionString CreateConnectionString();

		protected abstract ConnectionString CreateConnectionString(string filePath);

		public void Dispose()
		{
			lock (m_sync)
				m_database?.Dispose();
		}
	}
}
