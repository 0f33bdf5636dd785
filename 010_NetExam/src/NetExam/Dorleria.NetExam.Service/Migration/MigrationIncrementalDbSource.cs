/*
 * Opens the incremental official database file, named by DEFAULT_INCREMENTAL_DB_NAME, into the
 * database and collection fields inherited from OfficialDbService. When the file is absent or
 * opening fails, those fields stay unset and IsOpen is not set here, with the error logged.
 */
using System;

using IO = System.IO;

using LiteDB;

using RalveVex.SharedDTO;
using RalveVex.SharedDTO.Versioning;

using NLog;

using Dorleria.NetExam.Common;

namespace Dorleria.NetExam.Service
{
	public class MigrationIncrementalDbSource : OfficialDbService, IMigrationIncrementalDBSource
	{
		private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

		public static string DEFAULT_INCREMENTAL_DB_NAME = "officialDb.inc";

		public MigrationIncrementalDbSource()
		{
			_strDbName = DEFAULT_INCREMENTAL_DB_NAME;
			if (IO.File.Exists(IO.Path.Combine(FullDatabaseDir, _strDbName)))
				try
				{
					// Shared mode opens the file for each operation instead of holding it
					// exclusively; IsOpen becomes true only after every collection has been
					// fetched without an exception.
					_database = new LiteDatabase(new ConnectionString(DefaultConfiguration.GetOfficialBaseConnectionString(IO.Path.Combine(FullDatabaseDir, _strDbName))) { Connection = ConnectionType.Shared });
					_groups = _database.GetCollection<Group>(AttributeUtil.GetCollectionName(typeof(Group)));
					_leafGroup = _database.GetCollection<LeafGroup>(AttributeUtil.GetCollectionName(typeof(LeafGroup)));
					_questions = _database.GetCollection<Question>(AttributeUtil.GetCollectionName(typeof(Question)));
					_images = _database.GetCollection<ImageInfo>(AttributeUtil.GetCollectionName(typeof(ImageInfo)));
					_versions = _database.GetCollection<DbVersionInfo>(AttributeUtil.GetCollectionName(typeof(DbVersionInfo)));

					IsOpen = true;
				}
				catch (Exception ex)
				{
					s_logger.Error(ex);
				}
		}
	}
}
