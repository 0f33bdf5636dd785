/*
 * Exposes GimsDbService, built with its parameterless base constructor, as a migration source and
 * logs each construction at debug level.
 */
using NLog;

namespace Dorleria.NetExam.Service
{
	/// <inheritdoc />
	public class MigrationGimsDbSource : GimsDbService, IMigrationOfficialDBSource
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		///     Конструктор
		/// </summary>
		public MigrationGimsDbSource()
		{
			Logger.Debug("MigrationGimsDbSource");
		}
	}
}
