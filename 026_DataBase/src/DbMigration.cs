/*
 * Builds the default migration runner from one connection taken from the supplied factory and the
 * notification service.
 */
namespace Dorleria.NetExam.Infrastructure.SqlCE.Migrations
{
	using Dorleria.Toolkit.Patterns;
	using Dorleria.Toolkit.Notifications;
	using System.Data.SqlServerCe;
	using System.Data.Common;

	internal static class DbMigration
	{
		internal static DbMigration<Context> CreateDefault(IFactory<SqlCeConnection> connectionFactory, IDelayedNotificationService notificationService)
		{
			SqlCeConnection connection = connectionFactory.Create();
			// The connection is flagged as owned by the context, so callers do not keep it.
			Context context = new Context(connection, contextOwnsConnection: true);
			return new DbMigration<Context>(context, notificationService);
		}
	}
}
