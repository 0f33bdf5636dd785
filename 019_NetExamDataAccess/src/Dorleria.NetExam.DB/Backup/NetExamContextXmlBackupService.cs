/*
 * Backs up the exam database to a file and restores it from one. Backup loads every table into a
 * BackupDataSet, maps each row property by property, and writes a four-character version header
 * followed by XML that is GZip-compressed and passed through EncryptingStream. Restore checks the
 * header digit: backups older than version 9 first go through an external migrator, and the
 * temporary file it produces is read instead. The data is then deserialized, and within one
 * transaction every table is emptied and refilled from the backup. Subclasses can change what gets
 * saved by overriding PrepareData or ModifyDataSetForSave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Dorleria.NetExam.DB.BackupData;
using Dorleria.NetExam.Extensions;
using NetExam.Streams;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.DB.Backup
{
    public class NetExamContextXmlBackupService
        : IBackupService
    {
        private readonly string connectionString;
        /// <summary>
        /// The same key is given to EncryptingStream both when a backup is written and when it is
        /// read, so a file only restores with the key that saved it.
        /// </summary>
        private readonly byte[] cryptKey;
        /// <summary>
        /// Written into the file header as a single character and into the DOCTYPE name, so it must
        /// be one digit (0 to 9) or char.Parse throws while saving.
        /// </summary>
        private readonly int databaseVersion;
        private readonly IDbConnectionFactory dbConnectionFactory;
        /// <summary>
        /// Only handed to the external migrator for pre-version-9 backups; it may be null.
        /// </summary>
        private readonly string sdfPath;

        public NetExamContextXmlBackupService(string connectionString, byte[] cryptKey, int databaseVersion,
            IDbConnectionFactory dbConnectionFactory, string sdfDatabasePath = null)
        {
            this.connectionString = connectionString;
            this.cryptKey = cryptKey;
            this.databaseVersion = databaseVersion;
            this.dbConnectionFactory = dbConnectionFactory;
            sdfPath = sdfDatabasePath;
        }

        /// <summary>
        /// The context owns its connection and disposes it. The method returns true or throws; it
        /// never returns false.
        /// </summary>
        public bool Backup(string path)
        {
            using (var backupContext = new NetExamDbContext(dbConnectionFactory.CreateConnection(connectionString), true))
            {
                var backupData = PrepareData(backupContext);

                // Runs after all rows are mapped and before serialization, so an override sees the
                // full data set and can change it.
                ModifyDataSetForSave(backupData);

                SaveBackupFile(path, backupData);

                return true;
            }
        }

        public bool Restore(string path)
        {
            // FillDataSet replaces this instance. It only exists to supply the type for the
            // XmlSerializer.
            var backupData = new BackupDataSet();
            var temporaryBackup = false;

            try
            {
                try
                {
                    // If the file had to be migrated, path now points to the migrator's temporary
                    // file and temporaryBackup is true, so the finally block deletes that file
                    // rather than the user's backup.
                    FillDataSet(ref path, ref backupData, out temporaryBackup);

                    // Only the first instructor with UserType -1 is dropped from the restored
                    // data, so that row is not inserted from the file.
                    var supportInstructor = backupData.Instructors.FirstOrDefault(x => x.UserType == -1);

                    if (supportInstructor != null)
                    {
                        backupData.Instructors.Remove(supportInstructor);
                    }
                }
                catch
                {
                    // Any read, decrypt or parse failure ends the restore here, before the
                    // database has been touched.
                    return false;
                }

                using (var connection = dbConnectionFactory.CreateConnection(connectionString))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            // Both contexts are created with contextOwnsConnection false, so
                            // disposing them leaves the connection and its open transaction usable
                            // for the next step and the commit.
                            var backupContext = new NetExamDbContext(connection, false);

                            // Every row of all ten tables is deleted with raw SQL before anything
                            // is inserted, so the restore replaces the data instead of merging
                            // with it.
                            RemoveUnnecessaryData<Entities.Exam>(backupContext);
                            RemoveUnnecessaryData<Entities.Group>(backupContext);
                            RemoveUnnecessaryData<Entities.Instructor>(backupContext);
                            RemoveUnnecessaryData<Entities.School>(backupContext);
                            RemoveUnnecessaryData<Entities.Student>(backupContext);
                            RemoveUnnecessaryData<Entities.ExamArchiveEntry>(backupContext);
                            RemoveUnnecessaryData<Entities.ExamQuestion>(backupContext);
                            RemoveUnnecessaryData<Entities.ExamStudent>(backupContext);
                            RemoveUnnecessaryData<Entities.TestResult>(backupContext);
                            RemoveUnnecessaryData<Entities.InstructorsToGroupsLink>(backupContext);

                            backupContext.SaveChanges();
                            backupContext.Dispose();

                            // A new context is used so that no state tracked during the delete
                            // step is carried into the inserts.
                            backupContext = new NetExamDbContext(connection, false);

                            AddChangesToDbContext(backupContext.Exams, backupData.Exams);
                            AddChangesToDbContext(backupContext.Groups, backupData.Groups);
                            AddChangesToDbContext(backupContext.Instructors, backupData.Instructors);
                            AddChangesToDbContext(backupContext.Schools, backupData.Schools);
                            AddChangesToDbContext(backupContext.Students, backupData.Students);
                            AddChangesToDbContext(backupContext.ExamStudents, backupData.ExamStudents);
                            AddChangesToDbContext(backupContext.ExamArchive, backupData.ExamArchive);
                            AddChangesToDbContext(backupContext.ExamQuestions, backupData.ExamQuestions);
                            AddChangesToDbContext(backupContext.TestResults, backupData.TestResults);
                            AddChangesToDbContext(backupContext.InstructorsToGroupsLinks, backupData.InstructorsToGroupsLinks);

                            backupContext.SaveChanges();
                            backupContext.Dispose();

                            transaction.Commit();
                        }
                        catch
                        {
                            // Any failure during the delete or insert steps rolls back both,
                            // leaving the tables as they were before the restore.
                            transaction.Rollback();
                            return false;
                        }
                    }
                }

                return true;
            }
            finally
            {
                if (temporaryBackup && File.Exists(path))
                    File.Delete(path);
            }
        }

        /// <summary>
        /// Hook that does nothing here; an override can change or remove data before it is written.
        /// </summary>
        protected virtual void ModifyDataSetForSave(BackupDataSet backupDataSet)
        {
        }

        protected virtual BackupDataSet PrepareData(NetExamDbContext backupContext)
        {
            var backupDataSet = new BackupDataSet();

            // ReflectionMap is passed as a method group, which cannot become an expression tree,
            // so Enumerable.Select is used: every row is loaded from the database and mapped in
            // memory.
            backupDataSet.Exams = backupContext.Exams.Select(
                ReflectionMap<Entities.Exam, BackupData.Exam>)
                .ToList();
            backupDataSet.Groups = backupContext.Groups.Select(
                ReflectionMap<Entities.Group, BackupData.Group>)
                .ToList();
            backupDataSet.Instructors = backupContext.Instructors.Select(
                ReflectionMap<Entities.Instructor, BackupData.Instructor>)
                .ToList();
            backupDataSet.Schools = backupContext.Schools.Select(
                ReflectionMap<Entities.School, BackupData.School>)
                .ToList();
            backupDataSet.Students = backupContext.Students.Select(
                ReflectionMap<Entities.Student, BackupData.Student>)
                .ToList();
            backupDataSet.ExamArchive = backupContext.ExamArchive.Select(
                ReflectionMap<Entities.ExamArchiveEntry, BackupData.ExamArchiveEntry>)
                .ToList();
            backupDataSet.ExamQuestions = backupContext.ExamQuestions.Select(
                ReflectionMap<Entities.ExamQuestion, BackupData.ExamQuestion>)
                .ToList();
            backupDataSet.ExamStudents = backupContext.ExamStudents.Select(
                ReflectionMap<Entities.ExamStudent, BackupData.ExamStudent>)
                .ToList();
            backupDataSet.TestResults = backupContext.TestResults.Select(
                ReflectionMap<Entities.TestResult, BackupData.TestResult>)
                .ToList();
            backupDataSet.InstructorsToGroupsLinks = backupContext.InstructorsToGroupsLinks.Select(
                ReflectionMap<Entities.InstructorsToGroupsLink, BackupData.InstructorsToGroupsLink>)
                .ToList();

            return backupDataSet;
        }

        /// <summary>
        /// Reads a backup file into backupData. The header decides between the current format and
        /// migration, and migration calls this method again on the migrated file.
        /// </summary>
        private void FillDataSet(ref string path, ref BackupDataSet backupData, out bool backupWasMigrated)
        {
            backupWasMigrated = false;

            using (var fileStream = File.OpenRead(path))
            {
                Stream stream = fileStream;

                // This reader is only used to look at the first four characters; its own buffering
                // is why the stream position is reset further down.
                var srTest = new StreamReader(stream);
                var header = new char[4];
                srTest.ReadBlock(header, 0, header.Length);

                // The fourth header character is the version digit. For example, "BUv8" gives 8,
                // so the file is migrated, while "BUv9" is read directly. A non-digit fails
                // TryParse and is treated as the current format.
                if (int.TryParse(header[3].ToString(), out int version)
                    && version < 9)
                {
                    backupWasMigrated = true;

                    path = MigrateBackup(path);

                    // The migrated file is read in the current format; the nested out flag is
                    // discarded because the caller already knows a migration happened.
                    FillDataSet(ref path, ref backupData, out _);

                    return;
                }

                // StreamReader may have buffered more than four bytes, so the position is set back
                // to just after the header, where the encrypted data begins.
                stream.Position = 4;
                var ss = new SubStream(stream);
                var cs = new EncryptingStream(ss, true, cryptKey);
                // The layers are taken off in the reverse of SaveBackupFile's order: decrypt
                // first, then decompress.
                var gz = new GZipStream(cs, CompressionMode.Decompress);
                stream = gz;

                using (var xml = new XmlTextReader(stream))
                {
                    // With no resolver, the DOCTYPE that SaveBackupFile writes is not resolved to
                    // any external source.
                    xml.XmlResolver = null;

                    // The first node must be the XML declaration written by WriteStartDocument.
                    // Anything else counts as an unreadable file, and the thrown exception makes
                    // Restore return false.
                    if (!xml.Read() || xml.NodeType != XmlNodeType.XmlDeclaration)
                        throw new Exception();

                    // Reads past any whitespace after the declaration; reaching the end of the
                    // document at this point counts as an invalid file.
                    do
                    {
                        if (!xml.Read())
                            throw new Exception();
                    }
                    while (xml.NodeType == XmlNodeType.Whitespace);

                    var xs = new XmlSerializer(backupData.GetType());
                    backupData = xs.Deserialize(xml) as BackupDataSet;
                }
            }
        }

        /// <summary>
        /// Copies every destination property that is writable, has a non-virtual getter and has no
        /// NotMapped attribute, taking the value from the source property with the same name. If
        /// the source has no such writable, non-virtual property, the dictionary lookup throws
        /// KeyNotFoundException.
        /// </summary>
        protected static TDestination ReflectionMap<TSource, TDestination>(TSource source)
            where TDestination : new()
        {
            var destination = new TDestination();
            var destType = typeof(TDestination);
            var srcType = typeof(TSource);

            var properties = (from it in destType.GetProperties()
                              where !it.GetMethod.IsVirtual && it.CanWrite
                              && it.GetCustomAttribute(typeof(NotMappedAttribute)) == null
                              select it).ToArray();

            // Source properties are keyed by name, so each destination property needs only one
            // lookup.
            var srcProperties = (from it in srcType.GetProperties()
                                 where !it.GetMethod.IsVirtual && it.CanWrite
                                 select it).ToDictionary(it => it.Name);

            foreach (var dstProp in properties)
            {
                dstProp.SetValue(destination, srcProperties[dstProp.Name].GetValue(source));
            }

            return destination;
        }

        private void SaveBackupFile(string path, BackupDataSet backupData)
        {
            // The whole payload is built in memory first, so the target file is only opened once
            // compression and encryption are finished.
            using (var tempStream = new MemoryStream())
            {
                using (var cs = new EncryptingStream(tempStream, false, cryptKey))
                {
                    // leaveOpen is true so that disposing the GZip stream flushes the compressed
                    // data into the encrypting stream without closing it; the encrypting stream is
                    // then disposed by its own using block.
                    using (var gz = new GZipStream(cs, CompressionMode.Compress, true))
                    {
                        using (var xml = new XmlTextWriter(gz, Encoding.UTF8))
                        {
                            var xs = new XmlSerializer(backupData.GetType());
                            // The standalone declaration is what FillDataSet requires as the first
                            // node when reading.
                            xml.WriteStartDocument(true);
                            xml.WriteDocType($"BACKUP_v{databaseVersion}", null, null, null);
                            xs.Serialize(xml, backupData);
                            xml.WriteEndDocument();
                        }
                    }
                }

                tempStream.Position = 0;

                using (var fileStream = File.OpenWrite(path))
                {
                    // File.OpenWrite does not truncate an existing file, so without this a shorter
                    // backup would leave old bytes after the new data.
                    fileStream.SetLength(0);

                    using (var br = new BinaryWriter(fileStream))
                    {
                        // BinaryWriter uses UTF-8 by default, so these four ASCII characters take
                        // exactly four bytes. FillDataSet depends on this when it moves to
                        // position 4.
                        br.Write(new[] { 'B', 'U', 'v', char.Parse(databaseVersion.ToString()) });
                        br.Write(tempStream.ToArray());
                    }
                }
            }
        }

        private string MigrateBackup(string backupPath)
        {
            // GetTempFileName creates an empty file at this path. Restore deletes it after
            // reading, whether or not the restore succeeds.
            string tempSqlitePath = Path.GetTempFileName();

            // The path is relative, so it is resolved against the process's current working
            // directory.
            var migratorPath = Path.Combine("Required", "SSCEMigrator", "SSCEToSQLiteMigrator.exe");

            if (!File.Exists(migratorPath))
                throw new InvalidOperationException("Migrator not found");

            var migratorInfo = new ProcessStartInfo
            {
                FileName = migratorPath,
                Arguments = $"--mode backup --show-log --sdf \"{sdfPath}\" --sqlite \"{tempSqlitePath}\" \"{backupPath}\"",
                CreateNoWindow = true,
                UseShellExecute = false,
            };

            var migrator = Process.Start(migratorInfo);
            // Process.Start can return null, hence the null check. The exit code is not read:
            // FillDataSet simply tries to read the temporary file afterwards.
            migrator?.WaitForExit();

            return tempSqlitePath;
        }

        private static void RemoveUnnecessaryData<TDbEntity>(NetExamDbContext backupContext) where TDbEntity : class
        {
            // The table name comes from the context's mapping for TDbEntity and is inserted into
            // the SQL text directly; "where true" matches every row.
            var clearSql = $"delete from {backupContext.GetTableName<TDbEntity>()} where true";
            backupContext.Database.ExecuteSqlCommand(clearSql);
        }

        /// <summary>
        /// Maps each source item to a new entity and adds it to the set. Nothing is written until
        /// the caller calls SaveChanges.
        /// </summary>
        internal static void AddChangesToDbContext<TDbEntity, TSourceEntity>(
            IDbSet<TDbEntity> set, IReadOnlyList<TSourceEntity> sourceEntities)
            where TDbEntity : class, new()
            where TSourceEntity : new()
        {
            foreach (var mappedEntity in sourceEntities
                .Select(ReflectionMap<TSourceEntity, TDbEntity>))
                set.Add(mappedEntity);
        }
    }
}
