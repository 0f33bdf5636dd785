/*
 * Merges a separately shipped content database (the update file named by
 * ConnectionBuilder.UpdateFileName) into the user database and then deletes that file. Update
 * opens the update file and calls UpdateUserDbFrom. That method compares version strings and, when
 * an update is due, runs FixTicketCategoryIDs and then ProcessDataTransferOperations inside
 * transactions on both databases. The target is committed and its content version recorded, while
 * the source transaction is always rolled back. ContentVersion reads or creates the update file's
 * version lazily and caches it. Failures push a localized notification and are rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Common;
using Dorleria.NetExam.Infrastructure;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Shared;
using Dorleria.NetExam.Infrastructure.SqlCE.Sql;
using Dorleria.NetExam.Infrastructure.SqlCE.Sql.SqlCe;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.Notifications;

namespace Dorleria.NetExam.Infrastructure.SqlCE.Migrations
{
    internal class DbLookupDataUpdater
    {
        /// <summary>
        /// Supplies the user database connection that receives the copied content.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly SqlCeConnectionFactory _connectionFactory;
        /// <summary>
        /// Each user-facing message is queued through this service with Do rather than shown
        /// directly.
        /// </summary>
        private readonly IDelayedNotificationService _notificationService;

        /// <summary>
        /// Cached result of ContentVersion; stays null or empty until a read succeeds.
        /// </summary>
        private string _contentVersion;

        public DbLookupDataUpdater(IUnitOfWork unitOfWork, SqlCeConnectionFactory connectionFactory, IDelayedNotificationService notificationService)
        {
            _unitOfWork = unitOfWork;
            _connectionFactory = connectionFactory;
            _notificationService = notificationService;
        }

        /// <summary>
        /// Packs a timestamp into an 8-digit uppercase hex code. Minutes (under 1440) fit below
        /// 10000 and the day of year (at most 366) fits below 1000, so the three fields never
        /// overlap and later times give larger codes. For example, minute 600, day 100 and year
        /// offset 24 give 600 + (100 + 24000) * 10000 = 241000600, which is "0E5D6098". Fixed-width
        /// hex keeps the ordinal string comparison in UpdateUserDbFrom in step with numeric order.
        /// </summary>
        private static string GetDateCode(DateTime dateTime)
        {
            int minutes = (int)(dateTime.TimeOfDay.TotalMinutes);
            int days = dateTime.DayOfYear;
            int years = dateTime.Year - 2000;
            int code = minutes + (days + years * 1000) * 10000;
            var result = code.ToString("X8");
            return result;
        }

        public string ContentVersion
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Only an empty cache triggers a read. An empty result is stored as string.Empty,
                // which still counts as empty here, so a failed read is retried on the next get.
                if (string.IsNullOrWhiteSpace(this._contentVersion))
                {
                    // With no update file present the property yields string.Empty without
                    // touching any database.
                    if (ConnectionBuilder.UpdateExists)
                        try
                        {
                            this._contentVersion = this.GetContentVersion();

                        }
                        catch (SqlCeInvalidDatabaseFormatException)
                        {
                            // The file could not be opened in the current SQL CE format. It is
                            // upgraded in place and read once more, and a second failure is
                            // ignored so the property falls through to string.Empty.
                            try
                            {
                                // Support for version 5.1.x
                                var connectionString = ConnectionBuilder.CreateConnectionString(ConnectionBuilder.UpdateFileName);
                                SqlCeUpgrade.EnsureVersion40(connectionString);
                                this._contentVersion = this.GetContentVersion();
                            }
                            catch
                            {
                            }

                        }
                        catch (SqlCeException ex)
                        {
                            System.Diagnostics.Trace.WriteLine(ex.Message, "ContentVersion");
                        }
                        catch
                        {
                        }

                    // Normalizes null (for example a missing 'version' row, since ExecuteScalar
                    // then gives null) and whitespace to string.Empty.
                    if (string.IsNullOrWhiteSpace(this._contentVersion))
                        this._contentVersion = string.Empty;
                }

                return this._contentVersion;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        private string GetContentVersion()
        {
            // Opens its own connection to the update file, separate from the one Update uses.
            using (var connection = this._connectionFactory.Create(ConnectionBuilder.UpdateFileName, null))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT [VALUE] FROM SystemRegistry WHERE [key] = 'version'";
                    // A SqlCeException here is taken to mean SystemRegistry is absent, and control
                    // falls through to create it. Any other exception propagates.
                    try
                    {
                        return (string)cmd.ExecuteScalar();
                    }
                    catch (SqlCeException)
                    {
                        // Trying to create new version
                    }
                }

                // The new version is derived from the update file's creation time through
                // GetDateCode. Re-reading the same file later returns this stored value instead of
                // recomputing it.
                var contentFile = new FileInfo(ConnectionBuilder.UpdateFileName);
                var version = GetDateCode(contentFile.CreationTime);
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE SystemRegistry ([key] NVARCHAR(100) NOT NULL, [VALUE] nvarchar(100))";
                    cmd.ExecuteNonQuery();
                }

                using (var cmd = connection.CreateCommand())
                {
                    // The version is a hex string from GetDateCode, inserted as a literal.
                    cmd.CommandText = "INSERT INTO SystemRegistry ([key], [VALUE]) VALUES ('version', '" + version + "')";
                    cmd.ExecuteNonQuery();
                }

                return version;
            }
        }

		/// <summary>
		/// Entry point for applying the update file. The connection is disposed before
		/// RemoveUpdateSourceDb runs, so this code no longer holds the file open when it is
		/// deleted. Any exception, including a failed delete, queues an "update cannot be
		/// installed" message and is rethrown. A failed delete therefore produces both its own
		/// message and this one.
		/// </summary>
		internal void Update()
		{
            try {
                using (var connection = this._connectionFactory.Create(ConnectionBuilder.UpdateFileName, null))
                {
                    connection.Open();
                    UpdateUserDbFrom(connection);
                }

                RemoveUpdateSourceDb();
            } catch (Exception ex) {
                _notificationService.Do(x =>
                {
                    var title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
                    var message = LocalizableString.Create("DBUpdate.ContentFileNotDeleted", "Обновление контента не может быть установлено.\nОшибка: {0}.");
                    message.SetFormatArguments(ex.Message);
                    x.PushMessage(title, message);
                });
                throw;
            }
		}

        /// <summary>
        /// Deletes the update file once its content has been merged. On failure it asks the user to
        /// remove the file manually before the next start and rethrows.
        /// </summary>
        private void RemoveUpdateSourceDb()
        {
            try
            {
                File.Delete(ConnectionBuilder.UpdateFileName);
            }
            catch
            {
                _notificationService.Do(x =>
                {
                    var title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
                    var message = LocalizableString.Create("DBUpdate.ContentFileNotDeleted", "Файл '{0}' не может быть удален. Удалите его вручную до следующего запуска программы.");
                    message.SetFormatArguments(ConnectionBuilder.UpdateFileName);
                    x.PushMessage(title, message);
                });
                throw;
            }
        }

        /// <summary>
        /// Runs the whole merge against the user database. The target connection is opened only if
        /// it is closed, so an already open shared connection is reused as is. On any failure the
        /// target context is rolled back, a "restored to original state" message is queued and the
        /// exception is rethrown.
        /// </summary>
        private void UpdateUserDbFrom(IDbConnection sourceConnection)
        {
            var targetConnection = _unitOfWork.UserDatabase.GetConnection();
            if (targetConnection.State == ConnectionState.Closed)
            {
                targetConnection.Open();
            }

            using (var targetContext = new SqlContext(targetConnection, true, true))
            {
                try
                {
                    using (var sourceContext = new SqlContext(sourceConnection, true, true))
                    {
                        try
                        {
                            // "" is the fallback value if the source holds no version row. The
                            // target's current version is the newest DBVERSION row by UpdateTime.
                            var contentDbVersion = sourceContext.Sql<string>("SELECT [VALUE] FROM SystemRegistry WHERE [key] = {0}", "", "version");
                            var currentVersion = targetContext.Sql<string>("SELECT ContentVersion FROM DBVERSION ORDER BY UpdateTime DESC", string.Empty);

                            // An update runs when the user database has no version yet, has
                            // exactly "4.1.5", or has a version that compares ordinally lower than
                            // the content file's. For example, "0E5D6098" versus "0E5D6000"
                            // differs first at the seventh character, '9' > '0', so the update
                            // runs. Equal versions skip it.
                            var updateRequired = string.IsNullOrWhiteSpace(currentVersion) || currentVersion == "4.1.5" || string.CompareOrdinal(contentDbVersion, currentVersion) > 0;
                            if (updateRequired)
                            {
                                // Category ids are reconciled before any tickets are copied, so
                                // copied tickets find their category ids already present in the
                                // target.
                                FixTicketCategoryIDs(sourceContext, targetContext);
                                ProcessDataTransferOperations(sourceContext, targetContext);
                                // The target is committed before the version is recorded.
                                // SetContentVersion goes through a separately created DbMigration
                                // that is disposed right after use.
                                targetContext.Commit();
                                using (var dbMigration = DbMigration.CreateDefault(_connectionFactory, _notificationService))
                                {
                                    dbMigration.SetContentVersion(contentDbVersion);
                                }
                                _notificationService.Do(x => x.PushMessage(LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных"),
                                    LocalizableString.Create("DBUpdate.ContentUpdated", "Билеты успешно обновлены.")));
                            }
                            else
                            {
                                _notificationService.Do(x => x.PushMessage(LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных"),
                                    LocalizableString.Create("DBUpdate.ContentUpdated", "Обновление не требуется.")));
                            }
                        }
                        catch(Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(ex);
                            throw;
                        }
                        finally
                        {
                            // Runs on success and on failure alike. Schema and id changes made in
                            // the update file during the merge (the added columns, the rewritten
                            // image ids) are never committed there.
                            sourceContext.Rollback();
                        }
                    }
                }
                catch (Exception)
                {
                    targetContext.Rollback();
                    _notificationService.Do(x => x.PushMessage(LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных"),
                        LocalizableString.Create("DBUpdate.ContentUpdated", "При обновлении билетов возникли проблемы. База данных возвращены в исходное состояние.")));
                    throw;
                }
            }
        }


        /// <summary>
        /// Aligns category ids in the user database with the content database's ids by matching
        /// names with the current culture, ignoring case. For each name that matches but has a
        /// different id, it inserts a copy of the user's row under the content id, repoints groups,
        /// tickets and student categories, and then deletes the old row. The new row exists before
        /// references move and the old one goes only after, so references always have a row to
        /// point at. Content categories whose id is neither present nor mapped are then inserted.
        /// </summary>
        private void FixTicketCategoryIDs(SqlContext sourceContext, SqlContext targetContext)
        {
            System.Diagnostics.Trace.WriteLine("FixTicketCategoryIDs:");
            System.Diagnostics.Trace.Indent();
            try
            {
                var contentDbTicketCategories = sourceContext.GetRows(() => new {Id = Guid.Empty, Name = "", OrdinalNum = 0}, "SELECT id, name, ordinalNum FROM TicketCategories").ToList();
                System.Diagnostics.Trace.WriteLine("Content DB categories: " + contentDbTicketCategories.Count);

                var userTicketCategories = targetContext.GetRows(() => new { Id = Guid.Empty, Name = "", OrdinalNum = 0 }, "SELECT id, name, ordinalNum FROM TicketCategories").ToList();
                System.Diagnostics.Trace.WriteLine("User DB categories: " + userTicketCategories.Count);

                // Для каждой категории, по которой сошлись имена, 
                var categoryMappings = contentDbTicketCategories
                    .Join(userTicketCategories, c => c.Name, u => u.Name, (c, u) => new {SourceId = c.Id, TargetId = u.Id, Name = u.Name, OrdinalNum = c.OrdinalNum}, StringComparer.CurrentCultureIgnoreCase)
                    .Where(x => x.SourceId != x.TargetId).ToList();

                System.Diagnostics.Trace.WriteLine("Categories to update: " + categoryMappings.Count);
                foreach (var mapping in categoryMappings)
                {
                    System.Diagnostics.Trace.WriteLine("Moving category " + mapping.Name + " from " + mapping.TargetId + " to " + mapping.SourceId);
                    // изменить Id категории в целевой БД
                    var cmd = string.Format("INSERT INTO TicketCategories (id, name, ordinalNum, description) SELECT '{0}', name, ordinalNum, description FROM TicketCategories WHERE id = '{1}'", mapping.SourceId, mapping.TargetId);
                    targetContext.SqlNonQuery(cmd);

                    // Arguments are (TargetId, SourceId), so {1} is the new content id and {0} the
                    // old user id: rows pointing at the user id are moved to the content id.
                    var groups = targetContext.SqlNonQuery("UPDATE Groups SET TicketCategories_id = {1} WHERE TicketCategories_id = {0}", mapping.TargetId, mapping.SourceId);
                    System.Diagnostics.Trace.WriteLine("Groups affected: " + groups);

                    var tickets =targetContext.SqlNonQuery("UPDATE Tickets SET categoryId = {1} WHERE categoryId = {0}", mapping.TargetId, mapping.SourceId);
                    System.Diagnostics.Trace.WriteLine("Tickets affected: " + tickets);

                    var tkStudentCategories = targetContext.SqlNonQuery("UPDATE StudentCategories SET TicketCategoryId = {1} WHERE TicketCategoryId = {0}", mapping.TargetId, mapping.SourceId);
                    System.Diagnostics.Trace.WriteLine("Student categories affected: " + tkStudentCategories);

                    targetContext.SqlNonQuery("DELETE FROM TicketCategories WHERE id = {0}", mapping.TargetId);
                }

                // A content category is treated as missing when its id is absent from the user
                // database and it was not just created by a mapping above. The same name under a
                // different id is handled by the mappings, so it is not added twice.
                var missedRows = contentDbTicketCategories.FindAll(x => userTicketCategories.All(t => t.Id != x.Id) && categoryMappings.All(m => m.SourceId != x.Id));
                foreach (var categoryMissed in missedRows)
                {
                    System.Diagnostics.Trace.WriteLine("Category " + categoryMissed.Name + " was added");
                    targetContext.SqlNonQuery("INSERT INTO TicketCategories (id, name, ordinalNum) VALUES ({0}, {1}, {2})", categoryMissed.Id, categoryMissed.Name, categoryMissed.OrdinalNum);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
                throw;
            }
            finally
            {
                System.Diagnostics.Trace.Unindent();
            }
        }

        /// <summary>
        /// The order of steps matters. Read-only tickets already in the user database are archived
        /// before new tickets arrive. ProcessImages rewrites Questions.imageId in the source, so it
        /// must run before CopyQuestions. Categories are copied before the questions that use them.
        /// After copying, isArchive values left NULL on the copied rows are set to false.
        /// </summary>
        private void ProcessDataTransferOperations(SqlContext sourceSqlContext, SqlContext targetSqlContext)
        {
            ArchiveOldTickets(targetSqlContext);

            // Adds isArchive to the source Images table so it has the column when the table is
            // bulk copied. The change is discarded by the source rollback.
            sourceSqlContext.SqlNonQuery("ALTER TABLE Images ADD isArchive BIT DEFAULT(0)", false);

            CopyTickets(sourceSqlContext, targetSqlContext);
            CopyQuestionCategories(sourceSqlContext, targetSqlContext);
            ProcessImages(sourceSqlContext, targetSqlContext);
            CopyQuestions(sourceSqlContext, targetSqlContext);
            CopyAnswers(sourceSqlContext, targetSqlContext);

            FixArchiveColumn(targetSqlContext, "Tickets");
            FixArchiveColumn(targetSqlContext, "Images");
            FixArchiveColumn(targetSqlContext, "Questions");
        }

        /// <summary>
        /// Removes image duplicates by content. Hashes are filled in on the source, and each new
        /// image whose hash uniquely matches an existing user image is renamed in the source to
        /// that user image's id. The source Images table is then bulk copied.
        /// </summary>
        private void ProcessImages(SqlContext sourceConnection, SqlContext targetConnection)
        {
            InitializeImageHashes(sourceConnection);

            // Вычисляем значения HASH для существующих изображений в пользовательской БД
            var existingImages = GetImagesHash(targetConnection);
            // Вычисляем значения HASH для новых изображений из контент БД
            var newImages = GetImagesHash(sourceConnection);

            // Сопоставляет Id новых картинок с соответствующими им Id существующих картинок
            var imageIdMapping = CreateImageIdMapping(newImages, existingImages);
            UpdateContentImagesTable(sourceConnection, imageIdMapping);
            CopyImages(sourceConnection, targetConnection);
        }

        /// <summary>
        /// Each rename is done as insert-copy, repoint Questions, then delete, all inside the
        /// source transaction. A renamed image is written with IsUserOwner and IsArchive both
        /// false, whatever the original row held.
        /// </summary>
        private static void UpdateContentImagesTable(SqlContext sourceConnection, Dictionary<Guid, Guid> mapping)
        {
            // Для каждого существующего соответствия картинок, меняем запись в copy таблице картинок
            foreach (var map in mapping)
            {
                var sourceGuid = map.Key;
                var targetGuid = map.Value;

                // ID новой картинки обновляем на ID картинки из пользовательской БД
                var cmd = string.Format(@"INSERT INTO [Images] ([id], [hash], [categoryId], [IsUserOwner], [IsArchive])
SELECT '{0}' [id], [hash], [categoryId], convert(BIT, 0) [IsUserOwner], convert(BIT, 0) [IsArchive]
FROM [Images] 
WHERE [id] = '{1}'", targetGuid, sourceGuid);
                sourceConnection.SqlNonQuery(cmd, true);

                // В таблице вопросов поле imageId нужно тоже обновить
                sourceConnection.SqlNonQuery("UPDATE Questions SET imageId = {1} WHERE imageId = {0}", true, sourceGuid, targetGuid);
                // Удаляем старую картинку
                sourceConnection.SqlNonQuery("DELETE FROM Images WHERE id = {0}", true, sourceGuid);
            }
        }

        /// <summary>
        /// Maps a content image id to a user image id when both sides have the same hash but
        /// different ids. Images with equal ids, or with no matching hash, get no entry and keep
        /// their id.
        /// </summary>
        private static Dictionary<Guid, Guid> CreateImageIdMapping(Dictionary<Guid, Guid> newImages, Dictionary<Guid, Guid> existingImages)
        {
            var dict = new Dictionary<Guid, Guid>();

            foreach (var image in newImages)
            {
                var hashValue = image.Key;
                var sourceId = image.Value;
                Guid existingImageId;
                if (existingImages.TryGetValue(hashValue, out existingImageId) && (existingImageId != sourceId))
                {
                    dict[sourceId] = existingImageId;
                }
            }

            return dict;
        }

        /// <summary>
        /// Builds a hash-to-id lookup from the Images table. Hashes shared by more than one image
        /// are dropped. For example, if two images both hash to H, neither appears, so neither is
        /// used for id mapping.
        /// </summary>
        private static Dictionary<Guid, Guid> GetImagesHash(SqlContext targetConnection)
        {
            return targetConnection.GetRows(() => new { Hash = Guid.Empty, Id = Guid.Empty }, "SELECT hash, id FROM Images")
                .GroupBy(x => x.Hash)
                .Where(x => x.Count() == 1)
                .Select(x => x.First())
                .ToDictionary(x => x.Hash, x => x.Id);
        }

        private void CopyTickets(SqlContext sourceConnection, SqlContext targetConnection)
        {
            var count = BulkCopyTable(sourceConnection, targetConnection, "Tickets");
            System.Diagnostics.Trace.WriteLine("Tickets inserted: " + count);
        }

        private void CopyQuestionCategories(SqlContext sourceConnection, SqlContext targetConnection)
        {
            // Only categories whose id is not already in the user database are copied, so existing
            // question categories are left untouched.
            var questionCategories = targetConnection.GetRows("SELECT id FROM QuestionCategories")
                .Select(x => (Guid)x[0]).ToList();
            using (var reader = sourceConnection.GetDataReader("SELECT * FROM QuestionCategories WHERE id NOT IN ({0})", questionCategories))
            {
                ((SqlCeConnection)targetConnection.Connection).DoBulkCopy((SqlCeTransaction)targetConnection.Transaction, "QuestionCategories", true, true, reader);
            }
        }

        private void CopyImages(SqlContext sourceConnection, SqlContext targetConnection)
        {
            System.Diagnostics.Trace.WriteLine("Copying images");
            var count = BulkCopyTable(sourceConnection, targetConnection, "Images");
            System.Diagnostics.Trace.WriteLine("Images inserted: " + count);
        }

        private void CopyQuestions(SqlContext sourceConnection, SqlContext targetConnection)
        {
            var count = BulkCopyTable(sourceConnection, targetConnection, "Questions");
            System.Diagnostics.Trace.WriteLine("Questions inserted: " + count);
        }

        private void CopyAnswers(SqlContext sourceConnection, SqlContext targetConnection)
        {
            var count = BulkCopyTable(sourceConnection, targetConnection, "Answers");
            System.Diagnostics.Trace.WriteLine("Answers inserted: " + count);
        }

        private void FixArchiveColumn(SqlContext targetConnection, string table)
        {
            targetConnection.SqlNonQuery("UPDATE " + table + " SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL");
        }

        /// <summary>
        /// Accepts only a SQL CE target connection and throws NotSupportedException for any other.
        /// The copy itself runs through the overload below.
        /// </summary>
        private static int BulkCopyTable(SqlContext sourceConnection, SqlContext targetConnection, string table)
        {
            var targetConnect = targetConnection.Connection as SqlCeConnection;
            if (targetConnect != null)
            {
                using (sourceConnection.GetDataReader("SELECT * FROM " + table))
                {
                    return BulkCopyTable(sourceConnection, targetConnect, (SqlCeTransaction) targetConnection.Transaction,
                        table);
                }
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Streams every row of the named table from the source into the target through DoBulkCopy
        /// within the target transaction. Images is the only table passed true as the fourth
        /// argument. The row count is returned and is also captured for the PerformanceCheck
        /// message.
        /// </summary>
        private static int BulkCopyTable(SqlContext sourceConnection, SqlCeConnection targetConnection, SqlCeTransaction transaction, string table)
        {
            var rows = 0;
            using (new PerformanceCheck(x => Console.Write("Bulk copy of {0} items of table {1} took {2}", rows, table, x)))
            using (var cmdSelectMenu = sourceConnection.Connection.CreateCommand())
            {
                cmdSelectMenu.CommandText = "SELECT * FROM " + table;
                // Enlisting the select in the source context's transaction lets it see that
                // transaction's uncommitted changes, such as the added columns and the renamed
                // image ids.
                cmdSelectMenu.Transaction = sourceConnection.Transaction;
                using (var reader = cmdSelectMenu.ExecuteReader())
                {
                    rows = targetConnection.DoBulkCopy(transaction, table, true, table == "Images", reader);
                    return rows;
                }
            }
        }

        /// <summary>
        /// Runs before new tickets are copied, so only tickets that were already in the user
        /// database get archived.
        /// </summary>
        private static void ArchiveOldTickets(SqlContext ctxConnection)
        {
            // Помечаем как архивные все готовые билеты
            ctxConnection.SqlNonQuery("UPDATE Tickets SET IsArchive = convert(BIT, 1) WHERE isReadOnly = convert(BIT, 1)");
        }

		/// <summary>
		/// A single MD5 instance shared by every hash computation in this class.
		/// </summary>
		private static readonly System.Security.Cryptography.MD5 _md5 = System.Security.Cryptography.MD5.Create();
	    /// <summary>
	    /// Adds a hash column to Images and fills it for each row where it is NULL with the MD5 of
	    /// smallImage. Rows that already have a hash keep it.
	    /// </summary>
	    public static void InitializeImageHashes(SqlContext sqlContext, IDbTransaction transaction = null)
	    {
		    sqlContext.SqlNonQuery("ALTER TABLE Images ADD hash UNIQUEIDENTIFIER", false, transaction);
		    var missedHashImages = sqlContext.GetRows("SELECT id, smallImage FROM Images WHERE hash IS NULL", false, transaction);
		    foreach (var row in missedHashImages.Select(t => new { RowID = (Guid)t[0], MD5 = GetGuidByBinaryData((byte[])t[1]) }))
		    {
				sqlContext.SqlNonQuery("UPDATE Images SET hash = {1} " + " WHERE id = {0}", transaction, row.RowID, row.MD5);
		    }
	    }

	    /// <summary>
	    /// MD5 yields exactly 16 bytes, the length the Guid byte-array constructor needs, so the
	    /// digest can be stored in a UNIQUEIDENTIFIER column.
	    /// </summary>
	    private static Guid GetGuidByBinaryData(byte[] data)
	    {
		    var blob = _md5.ComputeHash(data);
		    return new Guid(blob);
	    }
    }
}
