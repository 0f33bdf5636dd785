using NLog;

namespace Dorleria.NetExam.Service
{
	/// <inheritdoc />
	public class MigrationGimsIncrementalDbSource : GimsDbService, IMigrationIncrementalDBSource
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		///     Имя базы данных ГИМС по умолчанию при импорте инкрементального обновления
		/// </summary>
		public static string DEFAULT_GIMS_INCREMENTAL_DB_NAME = "gims.inc";

		/// <summary>
		///     Конструктор
		/// </summary>
		public MigrationGimsIncrementalDbSource() : base(DEFAULT_GIMS_INCREMENTAL_DB_NAME)
		{
			Logger.Trace("MigrationGimsIncrementalDbSource");
		}
	}
}
