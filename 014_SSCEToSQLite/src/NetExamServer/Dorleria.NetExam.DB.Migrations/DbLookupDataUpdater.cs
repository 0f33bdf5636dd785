using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.SqlCe;
using System.Diagnostics;
using Dorleria.Toolkit;

namespace Dorleria.NetExam.DB.Migrations
{
	internal class DbLookupDataUpdater
	{
		/// <summary>
		/// A single MD5 instance is shared by all calls, so hashing must not run concurrently.
		/// </summary>
		private static readonly MD5 _md5 = MD5.Create();

		private const string TICKETS_TABLE = "Tickets";
		private const string QUESTIONS_TABLE = "Questions";
        private const string QUESTION_CATEGORIES_TABLE = "QuestionCategories";
		private const string ANSWERS_TABLE = "Answers";
        private const string IMAGES_TABLE = "Images";

		public const string UPDATE_FILE_CONFIG_KEY = "db.update.lookup";
		public const string UPDATE_FILE_DEFAULT = "content.sdf";

		public static string UpdateFileName
		{
			get
			{
				return Path.Combine("C:\\ProgramData\\Sample Vendor\\NetExam_SM\\TractorBCDEF\\Сервер", UPDATE_FILE_DEFAULT);
			}
		}

		public static bool UpdateExists
		{
			get
			{
				return File.Exists(UpdateFileName);
			}
		}

		internal void Update(string connectionString)
		{
			// Uses the user connection settings, with only the data source switched to the update
			// file.
			using (var updateDbConnection = new SqlCeConnection(new SqlCeConnectionStringBuilder(connectionString) { DataSource = UpdateFileName }.ConnectionString))
			{
				updateDbConnection.Open();
				UpdateUserDbFrom(updateDbConnection, connectionString);
			}

			// Reached only if no exception is thrown. The file is deleted even when the version
			// check skipped the update.
			RemoveUpdateSourceDb();
		}

		private static void RemoveUpdateSourceDb()
		{
			File.Delete(UpdateFileName);
		}

		private void UpdateUserDbFrom(IDbConnection sourceConnection, string connectionString)
		{
			var userDbConnection = new NetExamDbContext(new SqlCeConnection(connectionString), true).Database.Connection;
			if (userDbConnection.State == ConnectionState.Closed)
				userDbConnection.Open();

			using (var userSqlCeContext = new SqlCeContext(userDbConnection))
			{
				try
				{
					using (var sourceSqlCeContext = new SqlCeContext(sourceConnection))
					{
						try
						{
							var newContentVersion = sourceSqlCeContext.Sql<string>(
								"SELECT [VALUE] FROM SystemRegistry WHERE [key] = {0}", "", "version");
							var oldContentVersion = userSqlCeContext.Sql<string>(
								"SELECT ContentVersion FROM DBVERSION ORDER BY Id DESC", "");

		                    // Updates when the user DB has no version, when it is exactly "4.1.5",
		                    // or when the new version sorts higher character by character. For
		                    // example, "4.2.0" is greater than "4.1.5".
		                    if (String.IsNullOrWhiteSpace(oldContentVersion) || oldContentVersion == "4.1.5" || String.CompareOrdinal(newContentVersion, oldContentVersion) > 0)
		                    {
                                // Runs before the data copy, so tickets copied with content
                                // category ids find matching TicketCategories rows.
                                FixTicketCategoryIDs(sourceSqlCeContext, userSqlCeContext);
								ProcessDataTransferOperations(sourceSqlCeContext, userSqlCeContext);
								// The user DB is committed only after every step has succeeded.
								// The content version is written afterwards, through a separate
								// context.
								userSqlCeContext.Commit();
							    var updater = DbMigration.Create<NetExamDbContext>(() => new NetExamDbContext(SqlDatabaseConnectionFactory.CreateDbConnection(connectionString), true));
							    updater.SetContentVertion(newContentVersion);
		                    }
						}
						finally
						{
							// The content DB is always rolled back, so the hash column and the
							// remapped image ids are never saved to the update file.
							sourceSqlCeContext.Rollback();
						}
					}
				}
				catch
				{
					userSqlCeContext.Rollback();
					throw;
				}
			}
		}

		private void FixTicketCategoryIDs(SqlCeContext sourceCeContext, SqlCeContext targetCeContext)
		{
			Trace.WriteLine("FixTicketCategoryIDs:");
			Trace.Indent();
			try
			{
				// перетаскиваем сначала старые категории
				var contentTicketCategories = sourceCeContext
					.GetRows(() => new {id = Guid.Empty, name = "", ordinalNum = 0}, 
						@"SELECT id, name, ordinalNum FROM TicketCategories")
					.ToList();
				
				Trace.WriteLine("Content DB categories: " + contentTicketCategories.Count);

				var userTicketCategories = targetCeContext
					.GetRows(() => new { id = Guid.Empty, name = "", ordinalNum = 0 },
						@"SELECT id, name, ordinalNum FROM TicketCategories")
					.ToList();

				Trace.WriteLine("User DB categories: " + userTicketCategories.Count);

				// Pairs categories by name, using a culture-aware case-insensitive comparison.
				// Only pairs whose ids differ need to be moved to the content id.
				var categories2Update = contentTicketCategories
					.Join(userTicketCategories,
						c => c.name,
						u => u.name,
						(c, u) => new
						{
							sourceId = c.id,
							targetId = u.id,
							name = u.name,
							ordinalNum = c.ordinalNum,
						},
						StringComparer.CurrentCultureIgnoreCase)
					.Where(x => x.sourceId != x.targetId)
					.ToList();

				Trace.WriteLine("Categories to update: " + categories2Update.Count);
				
				foreach (var category in categories2Update)
				{
					Trace.WriteLine("Moving category " + category.name + " from " + category.targetId + " to " + category.sourceId);

					// вставляем новые категории как копии старых
					var q = $@"INSERT INTO TicketCategories (id, name, ordinalNum, description) SELECT '{category.sourceId}', name, ordinalNum, description FROM TicketCategories WHERE id = '{category.targetId}'";
					targetCeContext.SqlNonQuery(q);

					// перетаскиваем на них новьіе группы, билеты, категории справочника категорий
					var affected = targetCeContext.SqlNonQuery(
						"UPDATE Groups SET TicketCategories_id = {1} WHERE TicketCategories_id = {0}", 
						category.targetId, category.sourceId);
					Trace.WriteLine("Groups affected: " + affected);

					affected = targetCeContext.SqlNonQuery(
						"UPDATE Tickets SET categoryId = {1} WHERE categoryId = {0}", 
						category.targetId, category.sourceId);
					Trace.WriteLine("Tickets affected: " + affected);

					affected = targetCeContext.SqlNonQuery(
						"UPDATE StudentCategories SET TicketCategoryId = {1} WHERE TicketCategoryId = {0}", 
						category.targetId, category.sourceId);
					Trace.WriteLine("Student categories affected: " + affected);

					targetCeContext.SqlNonQuery(
						"DELETE FROM TicketCategories WHERE id = {0}", 
						category.targetId);
				}

				// добавляем новые категории
				foreach (var category in contentTicketCategories.FindAll(x => !userTicketCategories.Any(t => String.Equals(t.name, x.name, StringComparison.CurrentCultureIgnoreCase) ) ) )
				{
					Trace.WriteLine("Category " + category.name + " was added");
					targetCeContext.SqlNonQuery(
						"INSERT INTO TicketCategories (id, name, ordinalNum) VALUES ({0}, {1}, {2})", 
						category.id, category.name, category.ordinalNum);
				}
			}
			finally
			{
				Trace.Unindent();
			}
		}

		private void ProcessDataTransferOperations(SqlCeContext sourceSqlCeContext, SqlCeContext targetSqlCeContext)
		{
			// Marks every ticket and question as archived first. The copy and update steps then
			// restore isArchive only for rows present in the content DB, so rows missing from it
			// stay archived.
			ArchiveData(targetSqlCeContext, TICKETS_TABLE);
			ArchiveData(targetSqlCeContext, QUESTIONS_TABLE);

			CopyTickets(sourceSqlCeContext, targetSqlCeContext);
            CopyQuestionCategories(sourceSqlCeContext, targetSqlCeContext);
            ProcessImages(sourceSqlCeContext, targetSqlCeContext);
			CopyQuestions(sourceSqlCeContext, targetSqlCeContext);
			CopyAnswers(sourceSqlCeContext, targetSqlCeContext);
			CopyTestTypes(sourceSqlCeContext, targetSqlCeContext);
			CopyTestTypesToTicketCategoriesLinks(sourceSqlCeContext, targetSqlCeContext);

			UpdateTickets(sourceSqlCeContext, targetSqlCeContext);
            UpdateQuestionCategories(sourceSqlCeContext, targetSqlCeContext);
			UpdateQuestions(sourceSqlCeContext, targetSqlCeContext);
			UpdateAnswers(sourceSqlCeContext, targetSqlCeContext);

			//обновление знаачения колонки IsArchive
			FixArchiveColumn(targetSqlCeContext, TICKETS_TABLE);
			FixArchiveColumn(targetSqlCeContext, IMAGES_TABLE);
			FixArchiveColumn(targetSqlCeContext, QUESTIONS_TABLE);
		}

		/// <summary>
		/// Must run before CopyQuestions and UpdateQuestions, because it rewrites Questions.imageId
		/// in the content DB to the user's image ids.
		/// </summary>
		private void ProcessImages(SqlCeContext sourceConnection, SqlCeContext targetConnection)
		{
			InitializeImageHashes(sourceConnection);

			var existingImages = GetImagesHash(targetConnection);
			var newImages = GetImagesHash(sourceConnection);

			var mapping = CreateImageIdMapping(newImages, existingImages);

			UpdateContentImagesTable(sourceConnection, mapping);

			CopyImages(sourceConnection, targetConnection);
			ArchiveOldImages(targetConnection, existingImages, mapping);
		}

		/// <summary>
		/// Archives each user image that no content image was mapped onto. Images whose hash occurs
		/// more than once in the user DB are left out of existingImages, so they are never archived
		/// here.
		/// </summary>
		private static void ArchiveOldImages(SqlCeContext targetConnection, Dictionary<Guid, Guid> existingImages, Dictionary<Guid, Guid> mapping)
		{
			foreach (var id in existingImages.Values.Except(mapping.Values).ToList())
			{
				targetConnection.SqlNonQuery("UPDATE Images SET IsArchive = convert(BIT, 1) WHERE id = {0}", id);
			}
		}

		/// <summary>
		/// Rewrites the content DB so a matched image takes the user's id. The copy is inserted
		/// first, Questions are repointed next, and the old row is deleted last, so no question
		/// ever points at a missing image.
		/// </summary>
		private static void UpdateContentImagesTable(SqlCeContext sourceConnection, Dictionary<Guid, Guid> mapping)
		{
			foreach (var idPair in mapping)
			{
				var oldId = idPair.Key;
				var newId = idPair.Value;
				if (oldId == newId)
					continue;

				var query = $@"INSERT INTO Images (id, hash, categoryId, IsUserOwner)
SELECT '{newId}' id, hash, categoryId, convert(BIT, 0)
FROM Images 
WHERE id = '{oldId}'";

				sourceConnection.SqlNonQuery(query, true);
				sourceConnection.SqlNonQuery("UPDATE Questions SET imageId = {1} WHERE imageId = {0}", true, oldId, newId);

				sourceConnection.SqlNonQuery("DELETE FROM Images WHERE id = {0}", true, oldId);
			}
		}

		/// <summary>
		/// Both inputs map hash to id. The result maps the content image id to the user image id
		/// with the same hash. Example: content {H: S} and user {H: T} give {S: T}. Hashes found
		/// only in the content DB get no entry.
		/// </summary>
		private static Dictionary<Guid, Guid> CreateImageIdMapping(Dictionary<Guid, Guid> newImages, Dictionary<Guid, Guid> existingImages)
		{
			var result = new Dictionary<Guid, Guid>();

			foreach (var imageItem in newImages)
			{
				Guid id;
				if (existingImages.TryGetValue(imageItem.Key, out id))
				{
					result[imageItem.Value] = id;
				}

			}

			return result;
		}

		/// <summary>
		/// Keeps only hashes that occur exactly once, so duplicate images are never matched and
		/// ToDictionary cannot throw on a repeated key.
		/// </summary>
		private static Dictionary<Guid, Guid> GetImagesHash(SqlCeContext targetConnection)
		{
			return targetConnection
					.GetRows(() => new { hash = Guid.Empty, id = Guid.Empty }, @"SELECT hash, id FROM Images")
					.GroupBy(x => x.hash)
					.Where(x => x.Count() == 1)
					.Select(x => x.First())
					.ToDictionary(x => x.hash, x => x.id);
		}

		private void UpdateTickets(SqlCeContext sourceConnection, SqlCeContext targetConnection)
		{
			sourceConnection
				.GetRows(() => new
				{
					id = Guid.Empty,
					name = "",
					isArchive = false,
					testType_Id = Guid.Empty,
				}, "SELECT id, name, isArchive, testType_id FROM Tickets")
				.ToList()
				.ForEach(ticket =>
				{
					targetConnection.SqlNonQuery("UPDATE Tickets SET name = {0}, isArchive = {1}, testType_id = {2} WHERE id = {3}", 
						ticket.name, ticket.isArchive, ticket.testType_Id, ticket.id);
				});
		}

		private void UpdateQuestions(SqlCeContext sourceConnection, SqlCeContext targetConnection)
		{
			sourceConnection
				.GetRows(() => new
				{
					id = Guid.Empty,
					text = "",
					categoryId = Guid.Empty,
					imageId = Guid.Empty,
					comments = "",
					ticket_id = Guid.Empty,
					OriginalNum = 0,
					isArchive = false,
				}, "SELECT id, text, categoryId, imageId, comments, ticket_id, OriginalNum, isArchive FROM Questions")
				.ToList()
				.ForEach(question =>
				{
					// An empty content image id leaves the user row's imageId unchanged.
					if (question.imageId != Guid.Empty)
					{
                        targetConnection.SqlNonQuery("UPDATE Questions SET text = {0}, categoryId = {1}, imageId = {2}, comments = {3}, ticket_id ={4}, OriginalNum = {5}, isArchive = {6} WHERE id = {7}",
                            question.text,
                            question.categoryId,
                            question.imageId,
                            question.comments,
                            question.ticket_id,
                            question.OriginalNum,
                            question.isArchive,
                            question.id);
					}
					else
					{
                        targetConnection.SqlNonQuery("UPDATE Questions SET text = {0}, categoryId = {1}, comments = {2}, ticket_id ={3}, OriginalNum = {4}, isArchive = {5} WHERE id = {6}",
                            question.text,
                            question.categoryId,
                            question.comments,
                            question.ticket_id,
                            question.OriginalNum,
                            question.isArchive,
                            question.id);
					}

				});
		}

        private void UpdateQuestionCategories(SqlCeContext sourceConnection, SqlCeContext targetConnection)
        {
            sourceConnection
                .GetRows(() => new
                {
                    id = Guid.Empty,
                    name = "",
                    ordinal = 0,
                    testType_Id = Guid.Empty,
                }, "SELECT id, name, ordinal, testType_id FROM QuestionCategories")
                .ToList()
                .ForEach(category =>
                {
                    targetConnection.SqlNonQuery("UPDATE QuestionCategories SET name = {0}, ordinal = {1}, testType_id = {2} WHERE id = {3}",
                        category.name,
                        category.ordinal,
                        category.testType_Id,
                        category.id);
                });
        }

        private void UpdateAnswers(SqlCeContext sourceConnection, SqlCeContext targetConnection)
		{
			sourceConnection
				.GetRows(() => new
				{
					id = Guid.Empty,
					questionId = Guid.Empty,
					ordinalNumber = 0,
					text = "",
					isCorrect = false,
				}, "SELECT id, questionId, ordinalNumber, text, isCorrect FROM Answers")
				.ToList()
				.ForEach(answer =>
				{
					targetConnection.SqlNonQuery("UPDATE Answers SET questionId = {0}, ordinalNumber = {1}, text = {2}, isCorrect = {3}  WHERE id = {4}",
						answer.questionId, answer.ordinalNumber, answer.text, answer.isCorrect, answer.id);
				});
		}

        private void CopyTickets(SqlCeContext sourceConnection, SqlCeContext targetConnection)
        {
            int copied = BulkCopyTable(sourceConnection, targetConnection, TICKETS_TABLE);
            Trace.WriteLine($"Tickets inserted: {copied}");
        }

        private void CopyQuestionCategories(SqlCeContext sourceConnection, SqlCeContext targetConnection)
        {
            // Holds the ids already in the user DB, so only new categories are bulk-copied.
            var sourceIDs = targetConnection
                .GetRows(@"SELECT id FROM QuestionCategories")
                .Select(x => (Guid)x[0])
                .ToList();

            using (var dataReader = sourceConnection.GetDataReader(@"SELECT * FROM QuestionCategories WHERE id NOT IN ({0})", sourceIDs))
				((SqlCeConnection)targetConnection.Connection).DoBulkCopy((SqlCeTransaction)targetConnection.Transaction, QUESTION_CATEGORIES_TABLE, true, true, dataReader);
        }

        private void CopyImages(SqlCeContext sourceConnection, SqlCeContext targetConnection)
        {
			Trace.WriteLine("Copying images");

			int copied = BulkCopyTable(sourceConnection, targetConnection, IMAGES_TABLE);
            Trace.WriteLine($"Images inserted: {copied}");
        }

		private void CopyQuestions(SqlCeContext sourceConnection, SqlCeContext targetConnection)
		{
            int copied = BulkCopyTable(sourceConnection, targetConnection, QUESTIONS_TABLE);
            Trace.WriteLine($"Questions inserted: {copied}");
        }

		private void CopyAnswers(SqlCeContext sourceConnection, SqlCeContext targetConnection)
		{
            int copied = BulkCopyTable(sourceConnection, targetConnection, ANSWERS_TABLE);
            Trace.WriteLine($"Answers inserted: {copied}");
        }

		private void CopyTestTypes(SqlCeContext sourceConnection, SqlCeContext targetConnection)
		{
			// TestType and its links are fully replaced by the content rows, not merged.
			targetConnection.SqlNonQuery("DELETE FROM TestType");
			int copied = BulkCopyTable(sourceConnection, targetConnection, "TestType");
			Trace.WriteLine($"TestType inserted: {copied}");
		}

        private void CopyTestTypesToTicketCategoriesLinks(SqlCeContext sourceConnection, SqlCeContext targetConnection)
        {
            targetConnection.SqlNonQuery("DELETE FROM TestTypesToTicketCategoriesLinks");
            int copied = BulkCopyTable(sourceConnection, targetConnection, "TestTypesToTicketCategoriesLinks");
            Trace.WriteLine($"TestTypesToTicketCategoriesLinks inserted: {copied}");
        }

		private void FixArchiveColumn(SqlCeContext targetConnection, string table)
		{
			string query = $"UPDATE {table} SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL";
			targetConnection.SqlNonQuery(query);
		}
		
		private static int BulkCopyTable(SqlCeContext sourceConnection, SqlCeContext targetConnection, string table)
		{
			var sqlCeConnection = targetConnection.Connection as SqlCeConnection;
			if (sqlCeConnection != null)
				return BulkCopyTable(sourceConnection, sqlCeConnection, (SqlCeTransaction) targetConnection.Transaction, table);

			// Bulk copy is supported only for a SQL CE target connection.
			throw new NotSupportedException();
		}

		private static int BulkCopyTable(SqlCeContext sourceConnection, SqlCeConnection targetConnection, SqlCeTransaction transaction, string table)
		{
			int rows = 0;
			using (new PerformanceCheck(x => Console.Write($"Bulk copy of {rows} items of table {table} took {x}")))
				using (var cmd = sourceConnection.Connection.CreateCommand())
				{
					cmd.CommandText = $"SELECT * FROM {table}";
					// Reads inside the source transaction, so the uncommitted image remapping is
					// visible.
					cmd.Transaction = sourceConnection.Transaction;
					using (var dataReader = cmd.ExecuteReader())
					{
						rows = targetConnection.DoBulkCopy(transaction, table, true, true, dataReader);
						return rows;
					}
				}
		}

		#region InitializeImageHashes

		private static void ArchiveData(SqlCeContext ctxConnection, string tableName)
		{
			string query = $@"UPDATE {tableName} SET IsArchive = convert(BIT, 1)";
			ctxConnection.SqlNonQuery(query);
		}

		static Guid GetGuidByBinaryData(byte[] data)
		{
			return new Guid(_md5.ComputeHash(data));
		}

		/// <summary>
		/// Adds the hash column and fills it only for rows where hash is NULL. Each hash is the
		/// 16-byte MD5 of smallImage, read as a Guid.
		/// </summary>
		public static void InitializeImageHashes(SqlCeContext sqlCeContext, IDbTransaction transaction = null)
		{
			sqlCeContext.SqlNonQuery("ALTER TABLE Images ADD hash UNIQUEIDENTIFIER", false, transaction);
			var data = sqlCeContext.GetRows(@"SELECT id, smallImage FROM Images WHERE hash IS NULL", false, transaction)
				.Select(t => new
				{
					RowId = (Guid) t[0],
					MD5 = GetGuidByBinaryData((Byte[]) t[1])
				});

			foreach (var item in data)
			{
				sqlCeContext.SqlNonQuery("UPDATE Images SET hash = {1}  WHERE id = {0}", transaction, item.RowId, item.MD5);
			}
		}

		#endregion InitializeImageHashes
	}
}
