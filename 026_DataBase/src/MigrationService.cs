namespace Dorleria.NetExam.Infrastructure.SqlCE
{
	using Toolkit.Extensions;
	using Migrations;
	using Common;
	using Entities;
	using Services;
	using System.Data.SqlServerCe;
	using Sql;
	using Sql.SqlCe;
	using System;

	/// <summary>
	/// Predicts a service that allows to automatically update database if it's out of data.
	/// </summary>
	public class MigrationService : IDbMigrationService
	{
		private readonly IIoCContainer _container;
		private readonly DbMigration<Context> _migration;
		private readonly DbLookupDataUpdater _contentUpdater;

		/// <summary>
		/// Initializes a new instance of the <see cref="MigrationService"/> class.
		/// <param name="container">IoC container.</param>
		/// </summary>
		public MigrationService(IIoCContainer container)
		{
			_container = container;
			_contentUpdater = _container.Resolve<DbLookupDataUpdater>();

			var factory = _container.Resolve<IUnitOfWorkFactory>();
			var sqlFactory = ((factory as UnitOfWorkFactory).Return(x => x.SqlConnectionFactory, null)) ?? new SqlCeConnectionFactory();

			_migration = DbMigration.CreateDefault(sqlFactory, _container.Resolve<Toolkit.Notifications.IDelayedNotificationService>());
		}

		/// <summary>
		/// Gets the maximum version of the database this instance can support.
		/// </summary>
		/// <value>The maximum supported version of the database.</value>
		public int MaxSupportedDbVersion
		{
			get { return _migration.LastAvailableVersion; }
		}

		/// <summary>
		/// Gets the maximum version of lookup data content.
		/// </summary>
		/// <value>The maximum version of lookup data content.</value>
		public string MaxSupportedContentVersion
		{
			get { return _contentUpdater.ContentVersion; }
		}

		/// <summary>
		/// Updates the content.
		/// </summary>
		bool IDbMigrationService.UpdateContent(IDbVersionService versionService)
		{
			if(versionService == null)
				throw new ArgumentNullException();

			if(string.CompareOrdinal(MaxSupportedContentVersion, versionService.ContentVersion) < 0)
				throw new InvalidOperationException();

			// Performing lookup data update.
			_contentUpdater.Update();
			_migration.InvalidateContentVersion();
			return _migration.CurrentContentVersion == MaxSupportedContentVersion;
		}

		/// <summary>
		/// Updates database.
		/// </summary>
		/// <returns><c>true</c> when the database has been updated successfully or no action was required, <c>false</c> otherwise.</returns>
		bool IDbMigrationService.UpdateDatabase(IDbVersionService versionService)
		{
			if(versionService == null)
				throw new ArgumentNullException();

			if(MaxSupportedDbVersion < versionService.DatabaseVersion)
				throw new InvalidOperationException();

			_migration.InvalidateSchema();
			_migration.Upgrade();
			return _migration.CurrentDbVersion == MaxSupportedDbVersion;
		}

		/// <summary>
		/// Выполняет аудит обновления базы данных
		/// </summary>
		private static void AuditUpdateInfo(IService<IRepository<DbVersion, int>, DbVersion, int> service, int dbVersion, string contentVersion)
		{
			service.Do(x => x.Insert(new DbVersion
			{
				UpdateTime = System.DateTime.Now,
				ContentVersion = contentVersion,
				Version = dbVersion
			}, true));
		}
	}
}
