/*
 * Makes sure an SQL CE database file is in the 4.0 format before it is used. It reads a version
 * stamp from the file header and rejects 2.0 and unrecognised files with exceptions. Error
 * messages are looked up through LocalizationService, with built-in default text. Files older than
 * 4.0 are upgraded in place with SqlCeEngine, and if verification fails they are first repaired
 * through a 3.5 context.
 */
namespace Dorleria.NetExam.Infrastructure.SqlCE
{
	using System;
	using System.Collections.Generic;
	using System.Data.SqlServerCe;
	using System.IO;
	using Toolkit.Localization;
	using Toolkit.Extensions;
	using Sql.Wrappers.Engines;

	internal static class SqlCeUpgrade
	{
		/// <summary>
		/// The declaration order gives SQLCE20 &lt; SQLCE30 &lt; SQLCE35 &lt; SQLCE40, which the
		/// &lt; comparison in EnsureVersion40 depends on. The unknown value is -1.
		/// </summary>
		internal enum SQLCEVersion
		{
			SQLCE_UNKNOWN = -1, SQLCE20, SQLCE30, SQLCE35, SQLCE40
		}

		/// <summary>
		/// Returns or sets the current localization service.
		/// </summary>
		public static ILocalizationService LocalizationService { get; set; }

		private static Exception CreateException(string key, string defaultValue)
		{
			var result = LocalizationService.Return(x => x.GetValueOrDefault(key, defaultValue), defaultValue);
			return new ApplicationException(result);
		}

		/// <summary>
		/// Provides access to upgrade code for SQL Ce databases.
		/// </summary>
		public static void EnsureVersion40(string connectionString)
		{
			var cnnStrBuilder = new SqlCeConnectionStringBuilder(connectionString);
			var version = DetermineVersion(cnnStrBuilder.DataSource);
			switch(version)
			{
				case SQLCEVersion.SQLCE20:
					throw CreateException("Exception.InconsistentDBVersion", "Невозможно произвести обновление файла базы данных с версии 2.0 до версии 4.0");

				case SQLCEVersion.SQLCE_UNKNOWN:
					throw CreateException("Exception.DBCorrupted", "Файл базы данных имеет неподдерживаемую версию или поврежден.");

				default:
					// Only 3.0 and 3.5 files reach the upgrade, since a 4.0 file needs no work.
					if(version < SQLCEVersion.SQLCE40)
					{
						using(SqlCeEngine engine = new SqlCeEngine(connectionString))
						{
							if(!engine.Verify())
							{
								using(SqlCe35Context importContext = new SqlCe35Context(connectionString))
								{
									if(!importContext.IsAvailable)
									{
										var ex = CreateException("Exception.NoSqlCe35CanNotRepair", "Драйвер базы данных версии 3.5 не найден. Без него невозможно восстановить файл базы данных.");
										throw ex;
									}
									importContext.Repair();
								}
							}
							// Upgrade runs after the optional repair, so a file that failed
							// verification is repaired before it is converted.
							engine.Upgrade();
						}
					}
					break;
			}
		}

		private static SQLCEVersion DetermineVersion(string filename)
		{
			Dictionary<int, SQLCEVersion> versionList = new Dictionary<int, SQLCEVersion>(){ { 1935762017, SQLCEVersion.SQLCE20}, { 3004180, SQLCEVersion.SQLCE30}, { 3505053, SQLCEVersion.SQLCE35}, { 4000000, SQLCEVersion.SQLCE40}};
			int versionValue;
			using(var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// The stamp is the 32-bit integer at byte offset 16, read little-endian. Values
				// not found in the table map to unknown.
				fs.Seek(16, SeekOrigin.Begin);
				using(var br = new BinaryReader(fs))
				{
					versionValue = br.ReadInt32();
				}
			}
			return versionList.ContainsKey(versionValue) ? versionList[versionValue] : SQLCEVersion.SQLCE_UNKNOWN;
		}
	}
}
