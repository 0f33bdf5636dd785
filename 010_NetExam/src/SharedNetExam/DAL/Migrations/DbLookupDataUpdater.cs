/*
 * Moves ticket content from a separate SQL Server Compact content file into the user's database,
 * then deletes that file. Update opens the content file and calls UpdateUserDbFrom. That method
 * checks content versions, reconciles ticket categories by name and image ids by a hash of the
 * image bytes, then bulk-copies tickets, question categories, images, questions and answers into
 * the user database. The user-side work commits as one unit, and the content-side edits are rolled
 * back. Every outcome pushes a message box notification, and failures are rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB.SqlCe;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Localization;
using NLog;

namespace Dorleria.NetExam.DB.Migrations
{
    internal class DbLookupDataUpdater
    {
        /// <summary>
        /// App settings key that may override the content file location; UPDATE_FILE_DEFAULT is
        /// used when the key is absent.
        /// </summary>
        public const string UPDATE_FILE_CONFIG_KEY = "db.update.lookup";
        public const string UPDATE_FILE_DEFAULT = "content.sdf";

        public static string UpdateFileName 
        {
            get
            {
                // A relative value is resolved against the process's current directory, so the
                // same setting can point to different files depending on where the program was
                // started.
                return Path.GetFullPath(ConfigurationManager.AppSettings.GetValueOrDefault(UPDATE_FILE_CONFIG_KEY, UPDATE_FILE_DEFAULT));
            }
        }
        public static bool UpdateExists 
        {
            get
            {
                // Checked on each read, so it reflects the file's presence at that moment and
                // becomes false once Update has deleted the file.
                return File.Exists(UpdateFileName);
            }
        }

        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

        internal void Update()
        {
            // The connection targets the content file, not the user database; UpdateUserDbFrom
            // opens the user database itself.
            string upConnectionString = DefaultConfiguration.GetConnectionString(UpdateFileName);

            try
            {
                // The timing scope encloses only the transfer, so deleting the file is not
                // included in the logged duration.
                using(new PerformanceCheck(x => s_logger.Info("DbUpdate: {0}", x)))
                using(SqlCeConnection ceConnection = new SqlCeConnection(upConnectionString))
                {
                    ceConnection.Open();
                    UpdateUserDbFrom(ceConnection);
                }

                // The content file is deleted only after the transfer returns without throwing, so
                // a failed update leaves it in place for the next attempt. A delete failure pushes
                // its own message and then also reaches the catch below, so two notifications are
                // queued.
                RemoveUpdateSourceDb();
            }
            catch (Exception ex)
            {
                var title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
                LocalizableString coreMsg = LocalizableString.Create("DBUpdate.ContentFileNotDeleted", "Обновление контента не может быть установлено.\nОшибка: {0}.");
                coreMsg.SetFormatArguments(ex.Message);
                MessageBoxDelayedNotificationService.PushMessage(title, coreMsg);
                // The error is rethrown after the message is queued, so the caller still sees the
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Deletes the content file. On failure it queues a message asking the user to remove the
        /// file by hand, then rethrows.
        /// </summary>
        private static void RemoveUpdateSourceDb()
        {
            try
            {
                File.Delete(UpdateFileName);
            }
            catch 
            {
                var title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
                LocalizableString coreMsg = LocalizableString.Create("DBUpdate.ContentFileNotDeleted", "Файл '{0}' не может быть удален. Удалите его вручную до следующего запуска программы.");
                coreMsg.SetFormatArguments(UpdateFileName);

                MessageBoxDelayedNotificationService.PushMessage(title, coreMsg);
                throw;
            }
        }

        /// <summary>
        /// Runs the whole transfer inside two SqlContext instances, one per database. The user
        /// database is committed only on success and rolled back on any exception. The content
        /// database is rolled back in every case.
        /// </summary>
        private void UpdateUserDbFrom(IDbConnection sourceConnection)
        {
            // The user connection comes from the entity context and is opened here only if it is
            // closed, so a connection that is already open is reused as is.
            NetExamDbContext userDb = new NetExamDbContext();
            var userConnection = userDb.Database.Connection;
            if (userConnection.State == ConnectionState.Closed)
                userConnection.Open();
            using (SqlContext sqlUserDb = new SqlContext(userConnection, true, true))
            {
                try
                {
                    using (SqlContext sqlSource = new SqlContext(sourceConnection, true, true))
                    {
                        try
                        {
                            // Reads the content file's version from its SystemRegistry table, and
                            // the user database's most recent ContentVersion by UpdateTime.
                            var version = sqlSource.Sql<string>("SELECT [VALUE] FROM SystemRegistry WHERE [key] = {0}", "", "version");
                            var userVersion = sqlUserDb.Sql<string>("SELECT ContentVersion FROM DBVERSION ORDER BY UpdateTime DESC", "");
                            // Runs the update when the user version is blank, equals one
                            // hard-coded value, or sorts ordinally below the content version. For
                            // example, content "5.0" against user "4.9" compares '5' > '4' and
                            // runs the update. Equal strings go to the "not required" branch.
                            if (string.IsNullOrWhiteSpace(userVersion) || userVersion == "4.1.5" || string.CompareOrdinal(version, userVersion) > 0)
                            {
                                // Categories are reconciled before the data copy, so the tickets
                                // copied afterwards carry category ids that exist in the user
                                // database.
                                FixTicketCategoryIDs(sqlSource, sqlUserDb);
                                ProcessDataTransferOperations(sqlSource, sqlUserDb);
                                // Commits the transfer first; the new content version is recorded
                                // afterwards through a separate migration context.
                                sqlUserDb.Commit();
                                // Обновляем версию контента в пользовательской базе
                                DbMigration.CreateDefault<NetExamDbContext>().SetContentVertion(version);

                                var title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
                                var message = LocalizableString.Create("DBUpdate.ContentUpdated", "Билеты успешно обновлены.");
                                MessageBoxDelayedNotificationService.PushMessage(title, message);
                            }
                            else
                            {
                                var title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
                                var message = LocalizableString.Create("DBUpdate.ContentAlreadyUpdated", "Обновление не требуется.");
                                MessageBoxDelayedNotificationService.PushMessage(title, message);
                            }
                        }
                        finally
                        {
                            // Rollback on the source happens on success as well. Edits made to the
                            // content file during the transfer, such as image id rewriting, are
                            // therefore not committed.
                            sqlSource.Rollback();
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Undoes all user-side changes before queuing the failure message, logging,
                    // and rethrowing.
                    sqlUserDb.Rollback();
                    var title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
                    var message = LocalizableString.Create("DBUpdate.ContentUpdateFailed", 
                        "При обновлении билетов возникли проблемы. База данных возвращены в исходное состояние.");
                    MessageBoxDelayedNotificationService.PushMessage(title, message);

                    s_logger.Error(ex, "Loockup DBUpdate failed:");
                    throw;
                }
            }
        }

        /// <summary>
        /// Aligns user category ids with the content file's ids by case-insensitive name under the
        /// current culture, then adds content categories whose names are missing from the user
        /// database.
        /// </summary>
        private void FixTicketCategoryIDs(SqlContext sourceContext, SqlContext targetContext)
        {
            s_logger.Trace("FixTicketCategoryIDs:");
            Trace.Indent();

            try
            {
                var contentCategories = sourceContext.GetRows(() => new { Id = Guid.Empty, Name = "", OrdinalNum = 0 }, "SELECT id, name, ordinalNum FROM TicketCategories").ToList();
                s_logger.Trace("Content DB categories: " + contentCategories.Count);
                var userTicketCategories = targetContext.GetRows(() => new { Id = Guid.Empty, Name = "", OrdinalNum = 0 }, "SELECT id, name, ordinalNum FROM TicketCategories").ToList();
                s_logger.Trace("User DB categories: " + userTicketCategories.Count);
                // Pairs each content category with each user category of the same name and keeps
                // only the pairs whose ids differ. Those are the user rows that must be
                // renumbered.
                var toUpdate = contentCategories
                    .Join(userTicketCategories,
                        c => c.Name,
                        u => u.Name,
                        (c, u) => new { SourceId = c.Id, TargetId = u.Id, u.Name, c.OrdinalNum },
                        StringComparer.CurrentCultureIgnoreCase)
                    .Where(x => x.SourceId != x.TargetId)
                    .ToList();
                s_logger.Trace("Categories to update: " + toUpdate.Count);
                foreach (var categoryToUpdate in toUpdate)
                {
                    s_logger.Trace("Moving category " + categoryToUpdate.Name + " from " + categoryToUpdate.TargetId + " to " + categoryToUpdate.SourceId);
                    // The order matters. A copy of the user row is inserted under the content id
                    // first, then the Groups, Tickets and StudentCategories references are moved
                    // to it, and the old row is deleted last. This way, referencing rows always
                    // have a category row to point to.
                    string sql = $"INSERT INTO TicketCategories (id, name, ordinalNum, description) SELECT '{categoryToUpdate.SourceId}', name, ordinalNum, description FROM TicketCategories WHERE id = '{categoryToUpdate.TargetId}'";
                    targetContext.SqlNonQuery(sql);
                    var groupsAffected = targetContext.SqlNonQuery("UPDATE Groups SET TicketCategories_id = {1} WHERE TicketCategories_id = {0}", categoryToUpdate.TargetId, categoryToUpdate.SourceId);
                    s_logger.Trace("Groups affected: " + groupsAffected);
                    var ticketsAffected = targetContext.SqlNonQuery("UPDATE Tickets SET categoryId = {1} WHERE categoryId = {0}", categoryToUpdate.TargetId, categoryToUpdate.SourceId);
                    s_logger.Trace("Tickets affected: " + ticketsAffected);
                    var studentAffected = targetContext.SqlNonQuery("UPDATE StudentCategories SET TicketCategoryId = {1} WHERE TicketCategoryId = {0}", categoryToUpdate.TargetId, categoryToUpdate.SourceId);
                    s_logger.Trace("Student categories affected: " + studentAffected);
                    targetContext.SqlNonQuery("DELETE FROM TicketCategories WHERE id = {0}", categoryToUpdate.TargetId);
                }
                // Compares against the user list read before the renumbering. Renumbering keeps
                // names, so that list is still accurate for this test.
                var toInsert = contentCategories.FindAll(x => !userTicketCategories.Any(t => string.Equals(t.Name, x.Name, StringComparison.CurrentCultureIgnoreCase)));
                foreach (var newCategory in toInsert)
                {
                    s_logger.Trace("Category " + newCategory.Name + " was added");
                    targetContext.SqlNonQuery("INSERT INTO TicketCategories (id, name, ordinalNum) VALUES ({0}, {1}, {2})", newCategory.Id, newCategory.Name, newCategory.OrdinalNum);
                }
            }
            finally
            {
                Trace.Unindent();
            }
        }

        /// <summary>
        /// The order here is required. Existing system content is archived before the new rows
        /// arrive, so the fresh copies stay unarchived. Images are processed before questions
        /// because ProcessImages rewrites Questions.imageId in the content file, and CopyQuestions
        /// then reads those rewritten ids.
        /// </summary>
        private void ProcessDataTransferOperations(SqlContext sourceSqlContext, SqlContext targetSqlContext)
        {
            // 1. Добавление системой новых билетов должно помечать старые билеты как архивные
            // Ранее созданные пользователями билеты не должны получить архивный статус.
            ArchiveOldTickets(targetSqlContext, "instructors_id IS NULL");
            // Questions with a non-null LinkToId keep their archive state.
            ArchiveOldQuestions(targetSqlContext, "LinkToId IS NULL");

            // Копирование билетов из одной базы в другую
            CopyTickets(sourceSqlContext, targetSqlContext);

            // Копирование категорий вопросов из контентной базы в пользовательскую
            CopyQuestionCategories(sourceSqlContext, targetSqlContext);
            // Перенос картинок и вопросов
            ProcessImages(sourceSqlContext, targetSqlContext);
            CopyQuestions(sourceSqlContext, targetSqlContext);
            CopyAnswers(sourceSqlContext, targetSqlContext);
            // Rows that arrive with a null isArchive are set to 0, so every row in these tables
            // ends up with an explicit flag.
            FixArchiveColumn(targetSqlContext, "Tickets");
            FixArchiveColumn(targetSqlContext, "Images");
            FixArchiveColumn(targetSqlContext, "Questions");
        }

        /// <summary>
        /// Matches content images to user images by hash so that identical pictures reuse the
        /// user's ids. It then copies the content images and archives user images that were neither
        /// matched nor identical in the content file.
        /// </summary>
        private void ProcessImages(SqlContext sourceConnection, SqlContext targetConnection)
        {
            InitializeImageHashes(sourceConnection);
            var existingImages = GetImagesHash(targetConnection); // Hash ID -> ImageID в пользовательской базе
            var sourceImages = GetImagesHash(sourceConnection);
            // Example: hash H maps to id S1 in the content file and to U1 in the user database, so
            // the mapping gets S1 -> U1. When the ids are equal, no entry is made.
            var mapping = CreateImageIdMapping(sourceImages, existingImages); // Mapping old key to existing key

            UpdateContentImagesTable(sourceConnection, mapping);

            // добавляем новые картинки в пользовательскую базу
            CopyImages(sourceConnection, targetConnection);

            // архивируем картинки пользовательской базы, которым не нашлось соответствия в контентной базе
            ArchiveOldImages(targetConnection,
                existingImages.Where(x => !sourceImages.Contains(x)).ToDictionary(x => x.Key, x => x.Value), mapping);
        }

        // По идее, заменили на новые картинки - значит старые не нужны, устанвливаем признак архивного хранения.
        private static void ArchiveOldImages(SqlContext targetConnection, Dictionary<Guid, Guid> existingImages,
            Dictionary<Guid, Guid> mapping)
        {
            // Candidates that the mapping matched by hash are kept active. Only the remaining ids
            // are flagged as archived.
            var imagesToArchive = existingImages.Values.Except(mapping.Values).ToList();
            foreach (var unsedImageId in imagesToArchive)
            {
                targetConnection.SqlNonQuery("UPDATE Images SET IsArchive = convert(BIT, 1) WHERE id = {0}", unsedImageId);
            }
        }

        /// <summary>
        /// Renames each mapped image inside the content file. A row with the user's id is inserted,
        /// the content file's questions are repointed to it, and the old row is deleted. Each
        /// statement throws on error.
        /// </summary>
        private static void UpdateContentImagesTable(SqlContext sourceConnection, Dictionary<Guid, Guid> mapping)
        {
            foreach(var mapInfo in mapping)
            {
                var oldId = mapInfo.Key;
                var newId = mapInfo.Value;
                // Key - ID картинки в КОНТЕНТ базе
                // Value - ID картинки в ПОЛЬЗОВАТЕЛЬСКОЙ базе

                // Новой надо, чтобы простым копированием Images можно было копировать данные    
                var sql =
$@"INSERT INTO Images (id, hash, categoryId, IsUserOwner)
SELECT '{newId}' id, hash, categoryId, convert(BIT, 0)
FROM Images 
WHERE id = '{oldId}'";
                sourceConnection.SqlNonQuery(sql, throwIfError: true);
                // Старую надо заменить на новую, чтобы вопросы сохранили целостность    
                sourceConnection.SqlNonQuery("UPDATE Questions SET imageId = {1} WHERE imageId = {0}", throwIfError: true, values: new object[]{oldId, newId});
                // Больше картинка не нужна - удаляем запись со старым id
                sourceConnection.SqlNonQuery("DELETE FROM Images WHERE id = {0}", throwIfError: true, values: oldId);
            }
        }

        /// <summary>
        /// Both inputs map hash to id. The result maps content id to user id for hashes present on
        /// both sides whose ids differ.
        /// </summary>
        private static Dictionary<Guid, Guid> CreateImageIdMapping(Dictionary<Guid, Guid> newImages,
            Dictionary<Guid, Guid> existingImages)
        {
            var result = new Dictionary<Guid, Guid>();
            foreach (var imgInfo in newImages)
            {
                Guid id;
                if (existingImages.TryGetValue(imgInfo.Key, out id))
                    if (id != imgInfo.Value)
                        result[imgInfo.Value] = id;
            }
            return result;
        }

        /// <summary>
        /// Hashes shared by more than one image are dropped entirely, so ambiguous duplicates are
        /// never mapped.
        /// </summary>
        private static Dictionary<Guid, Guid> GetImagesHash(SqlContext targetConnection)
        {
            // hash -> ID картинки
            var result = targetConnection
                .GetRows(() => new {Hash = Guid.Empty, Id = Guid.Empty}, "SELECT hash, id FROM Images")
                .GroupBy(x => x.Hash)
                .Where(x => x.Count() == 1)
                .Select(x => x.First())
                .ToDictionary(x => x.Hash, x => x.Id);

            return result;
        }
        /// <summary>
        /// Copies every row of the content Tickets table and logs the count.
        /// </summary>
        private void CopyTickets(SqlContext sourceConnection, SqlContext targetConnection)
        {
            var rowsCopied = BulkCopyTable(sourceConnection, targetConnection, "Tickets");
            s_logger.Trace("Tickets inserted: " + rowsCopied);
        }
        private void CopyQuestionCategories(SqlContext sourceConnection, SqlContext targetConnection)
        {
            // Collects the ids already present in the user database so that only new categories
            // are read from the content file.
            var ids = targetConnection.GetRows("SELECT id FROM QuestionCategories").Select(x => (Guid)x[0]).ToList();
            using (IDataReader reader = sourceConnection.GetDataReader("SELECT * FROM QuestionCategories WHERE id NOT IN ({0})", ids))
            {
                ((SqlCeConnection)targetConnection.Connection).DoBulkCopy((SqlCeTransaction)targetConnection.Transaction, "QuestionCategories", true, true, reader);
            }
        }
        /// <summary>
        /// Runs after UpdateContentImagesTable, so the copied rows already carry the user's ids for
        /// matched images.
        /// </summary>
        private void CopyImages(SqlContext sourceConnection, SqlContext targetConnection)
        {
            s_logger.Trace("Copying images");
            var rowsCopied = BulkCopyTable(sourceConnection, targetConnection, "Images");
            s_logger.Trace("Images inserted: " + rowsCopied);

        }
        private void CopyQuestions(SqlContext sourceConnection, SqlContext targetConnection)
        {
            var rowsCopied = BulkCopyTable(sourceConnection, targetConnection, "Questions");
            s_logger.Trace("Questions inserted: " + rowsCopied);
        }
        private void CopyAnswers(SqlContext sourceConnection, SqlContext targetConnection)
        {
            var rowsCopied = BulkCopyTable(sourceConnection, targetConnection, "Answers");
            s_logger.Trace("Answers inserted: " + rowsCopied);
        }
        /// <summary>
        /// The table name is concatenated into the statement; the callers here pass fixed literals.
        /// </summary>
        private void FixArchiveColumn(SqlContext targetConnection, string table)
        {
            targetConnection.SqlNonQuery("UPDATE " + table + " SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL");
        }
        /// <summary>
        /// Only a SqlCeConnection target is supported; any other connection type throws
        /// NotSupportedException.
        /// </summary>
        static int BulkCopyTable(SqlContext sourceConnection, SqlContext targetConnection, string table)
        {
            SqlCeConnection targetCeConnection = targetConnection.Connection as SqlCeConnection;
            if (targetCeConnection != null)
                return BulkCopyTable(sourceConnection, targetCeConnection,
                    (SqlCeTransaction) targetConnection.Transaction, table);

            throw new NotSupportedException();
        }

        static int BulkCopyTable(SqlContext sourceConnection, SqlCeConnection targetConnection, SqlCeTransaction transaction, string table)
        {
            int rows = 0;
            // The callback reads rows through the closure, so it reports the copied count only if
            // it runs after the copy has assigned that value.
            using (new PerformanceCheck(x => Console.Write("Bulk copy of {0} items of table {1} took {2}",
            rows, table, x)))
            using (var sqlCommand = sourceConnection.Connection.CreateCommand())
            {
                sqlCommand.CommandText = "SELECT * FROM " + table;
                // The reader is run within the source context's transaction, so it sees changes
                // made earlier in the same transfer, such as the renamed images.
                sqlCommand.Transaction = sourceConnection.Transaction;
                using (var reader = sqlCommand.ExecuteReader())
                {
                    // Copies all columns of the same-named table. The fourth argument is true only
                    // for Images.
                    rows = targetConnection.DoBulkCopy(transaction, table, true, table == "Images", reader);
                    return rows;
                }
            }
        }

        static void ArchiveOldTickets(SqlContext ctxConnection, string where)
        {
            ArchiveData(ctxConnection, "Tickets", where);
        }
        static void ArchiveOldQuestions(SqlContext ctxConnection, string where)
        {
            ArchiveData(ctxConnection, "Questions", where);
        }

        /// <summary>
        /// With a null or empty condition, every row of the table is flagged as archived.
        /// </summary>
        static void ArchiveData(SqlContext ctxConnection, string tableName, string where)
        {
            ctxConnection.SqlNonQuery("UPDATE " + tableName + " SET IsArchive = convert(BIT, 1) " +
                                      (!string.IsNullOrEmpty(where) ? "WHERE " + where : ""));
        }

        /// <summary>
        /// Shared across all calls to hash image bytes into Guid values.
        /// </summary>
        static readonly MD5 _md5 = MD5.Create();
        /// <summary>
        /// Adds the hash column to Images and fills it for rows that have no hash yet. Running it
        /// again therefore only hashes new rows.
        /// </summary>
        public static void InitializeImageHashes(SqlContext sqlContext, IDbTransaction transaction = null)
        {
            // Это нужно, чтобы сопоставить ID картинок при обновлении билетов
            sqlContext.SqlNonQuery("ALTER TABLE Images ADD hash UNIQUEIDENTIFIER", false, transaction);
            foreach (var id in sqlContext.GetRows("SELECT id, smallImage FROM Images WHERE hash IS NULL", false, transaction)
                .Select(t => new
                {
                    RowID = (Guid)t[0],
                    MD5 = GetGuidByBinaryData((byte[])t[1])
                }))
            {
                // The hash stored for each row comes from its smallImage bytes.
                sqlContext.SqlNonQuery("UPDATE Images SET hash = {1}  WHERE id = {0}", transaction, id.RowID, id.MD5);
            }
        }

        static Guid GetGuidByBinaryData(byte[] data)
        {
            // An MD5 digest is exactly 16 bytes, which is the length the Guid byte-array
            // constructor requires. Identical images therefore always get the same Guid.
            return new Guid(_md5.ComputeHash(data));
        }
    }
}
