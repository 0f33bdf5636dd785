/*
 * Turns on message-box display for delayed notifications, then resolves the database version
 * service from the given container and calls UpdateDatabase before UpdateContent.
 */
using System.Windows;
using System.Windows.Controls;
using NetExam.DB;
using NetExam.Notifications.Delayed;
using SharedNetExam;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Services;
using Microsoft.Practices.Unity;

namespace NetExam.DB
{
	static class DbUpdater
	{
		internal static void TryUpdateDb(IUnityContainer container)
		{
			MessageBoxDelayedNotificationService.ShowMessages = true;

			var dbversion = container.Resolve<IDbVersionService>();
			
			dbversion.UpdateDatabase();
			dbversion.UpdateContent();
		}
	}
}
