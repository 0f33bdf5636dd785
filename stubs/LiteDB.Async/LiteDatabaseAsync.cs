// Stand-in for LiteDB.Async (not served): LiteDatabaseAsync.
using System;

namespace LiteDB.Async
{
	public class LiteDatabaseAsync : IDisposable
	{
		private readonly LiteDatabase m_database;

		public LiteDatabaseAsync(ConnectionString connectionString, BsonMapper mapper = null)
		{
			m_database = new LiteDatabase(connectionString, mapper);
			FileStorage = new LiteStorageAsync<string>(m_database.FileStorage);
		}

		public LiteStorageAsync<string> FileStorage { get; }

		public LiteCollectionAsync<T> GetCollection<T>() => new LiteCollectionAsync<T>(m_database.GetCollection<T>());

		public void Dispose() => m_database.Dispose();
	}
}
