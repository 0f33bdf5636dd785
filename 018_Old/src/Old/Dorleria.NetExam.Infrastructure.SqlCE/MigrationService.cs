/*
 * Runs schema migrations and lookup-content updates for the SQL CE database behind
 * IDbMigrationService. The constructor picks a connection factory and builds a default DbMigration
 * with it. It reuses the factory held by the registered unit-of-work factory when that is the
 * SqlCe variant. Each update method first compares the stored version with the highest this code
 * supports and refuses to go backwards. It then runs the update and reports whether the database
 * reached the supported version.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Infrastructure.Shared;
using Dorleria.NetExam.Infrastructure.SqlCE.Migrations;
using Dorleria.NetExam.Infrastructure.SqlCE.Sql;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Notifications;

namespace Dorleria.NetExam.Infrastructure.SqlCE
{
    public class MigrationService: IDbMigrationService
    {
        readonly IIoCContainer _container;
        readonly DbMigration<Context> _migration;
        readonly DbLookupDataUpdater _contentUpdater;

        public MigrationService(IIoCContainer container)
        {
            _container = container;
            _contentUpdater = _container.Resolve<DbLookupDataUpdater>();

            var factory = _container.Resolve<IUnitOfWorkFactory>();
            // For a unit-of-work factory of another connection type the cast gives null, and the
            // chain falls back to a fresh SqlCeConnectionFactory that relies on the static
            // directory setting.
            var f = (factory as UnitOfWorkFactory<System.Data.SqlServerCe.SqlCeConnection>)
                    // ReSharper disable once HeuristicUnreachableCode
                    .Return(x => x.SqlConnectionFactory)
                    ?? new SqlCeConnectionFactory();

            _migration = DbMigration.CreateDefault(f, _container.Resolve<IDelayedNotificationService>());
        }

        public int MaxSupportedDbVersion => _migration.LastAvailableVersion;
        public string MaxSupportedContentVersion => _contentUpdater.ContentVersion;

        bool IDbMigrationService.UpdateContent(IDbVersionService versionService)
        {
            if (versionService is null) throw new ArgumentNullException();

            // Content versions are compared ordinally, character by character. With supported
            // "1.5" and stored "1.6" the result is negative and the call throws, so content newer
            // than this code is never overwritten.
            if (string.CompareOrdinal(MaxSupportedContentVersion, versionService.ContentVersion) < 0)
            {
                throw new InvalidOperationException();
            }

            _contentUpdater.Update();
            // The cached content version is cleared so the comparison below reads the value
            // written by the update just applied.
            _migration.InvalidateContentVersion();

            return _migration.CurrentContentVersion == MaxSupportedContentVersion;
        }
        
        bool IDbMigrationService.UpdateDatabase(IDbVersionService versionService)
        {
            if (versionService is null) throw new ArgumentNullException();

            // A database newer than the last available migration throws; an equal version passes
            // on to the upgrade.
            if (MaxSupportedDbVersion < versionService.DatabaseVersion)
            {
                throw new InvalidOperationException();
            }

            _migration.InvalidateSchema();
            _migration.Upgrade();

            return _migration.CurrentDbVersion == MaxSupportedDbVersion;

        }
        
        static void AuditUpdateInfo(IService<IRepository<DbVersion, int>, DbVersion, int> service, int dbVersion, string contentVersion)
        {
            // Records one DbVersion row stamped with local time and saves it immediately.
            service.Do(x => x.Insert(new DbVersion
            {
                UpdateTime = DateTime.Now,
                ContentVersion = contentVersion,
                Version = dbVersion
            }, save: true));
        }
   }
}
