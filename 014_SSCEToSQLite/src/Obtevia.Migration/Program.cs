/*
 * Moves an application database from a SQL Server Compact file into a SQLite file, with the work
 * chosen by a command-line mode. Main calls Run, which parses the mode and path switches into
 * static fields and then does one of four things: copies tables, converts a backup, analyses
 * duplicate images or fills test results. Table copying goes through the generic Migrate, which
 * streams source rows through a converter such as Copy into the SQLite context in batches of
 * RecordsToCommit. Both connection strings are rebuilt from the static path fields on every read,
 * so Run must set those paths before any database work starts.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SQLite;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Backup;
using Dorleria.NetExam.DB.Entities;
using Dorleria.Toolkit.Extensions;
using SSCEToSQLiteMigrator.DB;
using SSCEToSQLiteMigrator.DB.Backup;

namespace SSCEToSQLiteMigrator
{
    /// <summary>
    /// Static command-line tool whose state lives in static fields that Run fills once per process.
    /// </summary>
    internal class Program
    {
        //..Ключи
        private const string DeleteSourceKey = "--delete-source";
        /// <summary>
        /// Only the mode switch has a fixed place: args[0], with its value in args[1]. The other
        /// switches may appear anywhere and are matched exactly and case-sensitively against the
        /// raw args array.
        /// </summary>
        private const string ModeKey = "--mode";
        private const string ShowLogKey = "--show-log";
        /// <summary>
        /// The --sdf and --sqlite switches take the following argument as a file path, which
        /// replaces the path derived from the database folder.
        /// </summary>
        private const string SdfKey = "--sdf";
        private const string SqliteKey = "--sqlite";
        private const string SilentKey = "--silent";
        //.Модсы
        private const string AllMode = "all";
        /// <summary>
        /// The user-data mode copies only the school, instructor, group, student and exam tables.
        /// It skips the version data and the content tables that all mode also copies.
        /// </summary>
        private const string UserDataMode = "user-data";
        private const string ImagesAnalyzeMode = "images-analyze";
        private const string BackupMode = "backup";
        /// <summary>
        /// Run turns the patch mode into all mode after its checks, taking the folder from the last
        /// argument.
        /// </summary>
        private const string PatchMode = "patch";
        private const string FillTestResultsMode = "test-results";
        /// <summary>
        /// Set from --show-log. It controls Log only, not the image report or the error output in
        /// Main.
        /// </summary>
        private static bool _showLog;

        /// <summary>
        /// Recomputed on every access from _sscePath, so it reflects the path at the moment of the
        /// call. The trailing options set SQL Server Compact buffer, temp-file and database-size
        /// limits.
        /// </summary>
        private static string SsceConnectionString => $"Data Source={_sscePath};" +
                                              $"Password={GetPassword()};" +
                                              "Persist Security Info=True; Max Buffer Size=1024; Temp File Max Size=1024; Max Database Size=2048";

        /// <summary>
        /// Built the same way for the SQLite file, with the password given through the
        /// System.Data.SQLite Password keyword.
        /// </summary>
        private static string SqLiteConnectionString => $"Data Source={_sqlitePath};" +
                                                        $"Password={GetPassword()}";

        /// <summary>
        /// Batch size: the target context is saved and replaced each time the running count reaches
        /// a multiple of this value.
        /// </summary>
        private const int RecordsToCommit = 500;
        private const string SsceDatabaseFile = "database.sdf";
        private const string SqLiteDatabaseFile = "database.sqlite3";
        private const string SsceContentFile = "content.sdf";
        /// <summary>
        /// These version numbers are passed to the backup services in MigrateSsceBackupToSqlite;
        /// the table copy does not read them.
        /// </summary>
        private const int SsceDatabaseVersion = 8;
        private const int SqliteDatabaseVersion = 9;

        /// <summary>
        /// Default folder. Only patch mode replaces it, using the last argument.
        /// </summary>
        private static string _databaseFolder = @"C:\ProgramData\Northwind Software\NetExam_SM\TractorBCDEF\Сервер";
        private static string _sscePath;
        private static string _sqlitePath;

        /// <summary>
        /// The Win32 FreeConsole call detaches the process from its console; the --silent switch
        /// uses it.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool FreeConsole();

        /// <summary>
        /// Exit code 0 means Run returned, including when it only printed usage. Exit code 1 means
        /// an exception escaped Run and was printed in red.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                // Detaching happens before Run, so later console output, including logs and the
                // error text, is not shown.
                if (args.Contains(SilentKey)) FreeConsole();
                Run(args);
            }
            catch (Exception exception)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(exception);
                return 1;
            }

            return 0;
        }

        private static void Run(string[] args)
        {
            var modes = new[] { AllMode, UserDataMode, ImagesAnalyzeMode, BackupMode, PatchMode, FillTestResultsMode };
            // Example: "--mode user-data --show-log" passes. "--show-log --mode all" fails because
            // args[0] is not --mode. An unknown mode value likewise only prints usage and returns.
            if (args.Length < 2 || args[0] != ModeKey || !modes.Contains(args[1]))
            {
                Console.WriteLine($"Укажите режим используя '{ModeKey} {String.Join("|", modes)}'");
                return;
            }

            var mode = args[1];

            _showLog = args.Contains(ShowLogKey);

            // In patch mode the last argument is the database folder, so "--mode patch
            // --delete-source C:\Data" uses C:\Data.
            if (mode == PatchMode)
            {
                Log("Производим миграцию базы при обновлении приложения");
                _databaseFolder = args.Last();
                // If content.sdf exists but database.sdf does not, there is no user database to
                // migrate. With --delete-source, content.sdf is then removed.
                if (File.Exists($"{_databaseFolder}\\{SsceContentFile}") && !File.Exists($"{_databaseFolder}\\{SsceDatabaseFile}"))
                {
                    Log("Целевая база не содержит пользовательских данных");
                    if (args.Contains(DeleteSourceKey))
                    {
                        Log("Удаляем старую базу");
                        File.Delete($"{_databaseFolder}\\{SsceContentFile}");
                    }
                    return;
                }

                // An existing database.sqlite3 in the folder makes patch mode stop without doing
                // anything further.
                if (File.Exists($"{_databaseFolder}\\{SqLiteDatabaseFile}"))
                {
                    Log("Обновленная база уже существует");
                    return;
                }

                // From here on, patch runs exactly as all mode against the chosen folder.
                mode = AllMode;
            }

            // The paths are derived before the overrides below, so --sdf or --sqlite win over the
            // folder.
            _sscePath = _databaseFolder + "\\" + SsceDatabaseFile;
            _sqlitePath = _databaseFolder + "\\" + SqLiteDatabaseFile;

            var sdfIndex = Array.IndexOf(args, SdfKey);
            // The length check requires a value after the switch. For example, with --sdf at index
            // 3 the array needs at least 5 elements.
            if (sdfIndex != -1 && args.Length >= sdfIndex + 2)
            {
                _sscePath = args[sdfIndex + 1];
            }

            var sqliteIndex = Array.IndexOf(args, SqliteKey);
            if (sqliteIndex != -1 && args.Length >= sqliteIndex + 2)
            {
                _sqlitePath = args[sqliteIndex + 1];
            }


            // The image, backup and test-result modes return here without running the table copy.
            // Backup mode reads its source file path from the last argument.
            if (mode == ImagesAnalyzeMode)
            {
                CheckDuplicateImages();
                return;
            }

            if (mode == BackupMode)
            {
                MigrateSsceBackupToSqlite(args.Last(), args);
                return;
            }

            if (mode == FillTestResultsMode)
            {
                FillTestResults();
                return;
            }

            // Only all and user-data reach this point.
            CopyContentFromSsceToSqlite(mode, args.Contains(DeleteSourceKey));
        }

        /// <summary>
        /// Reads exam-student rows from the SQLite file through Extensions.ExtractTestResults and
        /// inserts the results it yields. ExamStudents must therefore already be in the target,
        /// which is why CopyContentFromSsceToSqlite calls this after copying them.
        /// </summary>
        private static void FillTestResults()
        {
            Log("Заполняем результаты тестирований...");
            var connection = new SQLiteConnection(SqLiteConnectionString);
            connection.Open();
            var dbContext = new NetExamDbContext(connection, false);
            var testResults = Extensions.ExtractTestResults(dbContext.ExamStudents);
            var count = 0;

            foreach (var testResult in testResults)
            {
                count++;
                // Same batching as Migrate: when the count reaches 500, the pending adds are saved
                // and a new connection and context take over before the 500th item is added.
                if (count % RecordsToCommit == 0)
                {
                    dbContext.SaveChanges();
                    dbContext.Dispose();
                    GC.Collect();
                    var newConnection = new SQLiteConnection(SqLiteConnectionString);
                    newConnection.Open();
                    dbContext = new NetExamDbContext(newConnection, true);
                }

                Log($"Добавляем запись о тестировании от: {testResult.TestDt}, Студента: {testResult.StudentId}, Номер: {testResult.TestingNum}");
                dbContext.TestResults.Add(testResult);
            }

            // The final save commits the remainder. With 1200 results, 499 are saved at count 500,
            // 500 at count 1000, and the last 201 here.
            dbContext.SaveChanges();
            dbContext.Dispose();
        }

        /// <summary>
        /// Restores the XML backup into the SQL Server Compact database at _sscePath, then writes a
        /// new backup through SqliteMigrationBackupService. The args array is searched for --sqlite
        /// to choose the output path.
        /// </summary>
        private static void MigrateSsceBackupToSqlite(string ssceBackupPath, params string[] args)
        {
            Log("Восстанавливаем резервную копию SSCE базы...");
            IBackupService backupService = new SsceDataSetXmlBackupService(
                SsceConnectionString,
                GetPassword().GetBytes(),
                SsceDatabaseVersion);
            // The restore must finish before the Backup call below; both services are built on the
            // same connection string.
            backupService.Restore(ssceBackupPath);
            Log("Резервная копия SSCE восстановлена");
            Log("Делаем резервную копию SQLite базы...");
            IBackupService sqliteBackupService = new SqliteMigrationBackupService(
                SsceConnectionString,
                GetPassword().GetBytes(),
                SqliteDatabaseVersion,
                new SsceDatabaseConnectionFactory());
            var sqliteIndex = Array.IndexOf(args, SqliteKey);
            string backupedSqlitePath;
            if (sqliteIndex != -1 && args.Length >= sqliteIndex + 2)
            {
                backupedSqlitePath = args[sqliteIndex + 1];
            }
            else
            {
                // Without --sqlite the output sits next to the input. For "C:\b\exam.xml" the
                // extension is ".xml", which Replace removes, giving "C:\b\exam-sqlite.xml".
                var extension = Path.GetExtension(ssceBackupPath);
                backupedSqlitePath = ssceBackupPath.Replace(extension, String.Empty) + "-sqlite" + extension;
            }
            sqliteBackupService.Backup(backupedSqlitePath);
            Log("Резервная копия сохранена по пути " + backupedSqlitePath);
        }

        /// <summary>
        /// Copies the tables in a fixed order, one Migrate call each, then fills test results; all
        /// mode first copies version data and the content tables. The source file is deleted only
        /// at the end, after every stage has returned without throwing.
        /// </summary>
        private static void CopyContentFromSsceToSqlite(string mode, bool deleteSource = false)
        {
            var stopwatch = new Stopwatch();
            Log($"Начинаем копировать данные из {_databaseFolder}\\{SsceDatabaseFile} в {_databaseFolder}\\{SqLiteDatabaseFile}");
            stopwatch.Start();

            if (mode == AllMode)
            {
                // MigrateDbVersion creates its target tables with plain CREATE TABLE, so the
                // SQLite file must not already contain them.
                MigrateDbVersion();

                Migrate(x => x.TestTypes, Copy<TestType>, "Копируем типы тестирований");
                Migrate(x => x.TicketCategories, Copy<TicketCategory>, "Копируем категории билетов");
                Migrate(x => x.Images, Copy<Image>, "Копируем изображения");
                Migrate(x => x.QuestionCategories, Copy<QuestionCategory>, "Копируем категории вопросов");
                Migrate(x => x.TestTypesToTicketCategoriesLinks, Copy<TestTypesToTicketCategoriesLink>, "Копируем связи типов тестов и категорий билетов");
                Migrate(x => x.StudentCategories, Copy<StudentCategory>, "Копируем категории кандидатов");
                Migrate(x => x.Tickets, Copy<Ticket>, "Копируем билеты");
                Migrate(x => x.Questions, Copy<Question>, "Копируем данные вопросов");
                Migrate(x => x.Answers, Copy<Answer>, "Копируем данные ответов");
            }

            Migrate(x => x.Schools, Copy<School>, "Копируем данные организации");
            Migrate(x => x.Instructors, Copy<Instructor>, "Копируем данные преподавателей");
            Migrate(x => x.Groups, Copy<Group>, "Копируем данные групп");
            Migrate(x => x.Students, source =>
            {
                var student = Copy(source);
                // Students and exam archive entries are not copied verbatim: CategoryType and
                // VehicleCategory are incremented, so a source value of 2 is stored as 3.
                student.CategoryType += 1;
                return student;
            }, "Копируем данные кандидатов");
            Migrate(x => x.InstructorsToGroupsLinks, Copy<InstructorsToGroupsLink>, "Копируем связи групп и преподавателей");
            Migrate(x => x.Exams, Copy<Exam>, "Копируем данные экзаменов");
            Migrate(x => x.ExamQuestions, Copy<ExamQuestion>, "Копируем связи вопросов и экзаменов");
            Migrate(x => x.ExamStudents, Copy<ExamStudent>, "Копируем связи кандидатов и экзаменов");
            Migrate(x => x.ExamArchive, source =>
            {
                var examArchiveEntry = Copy(source);
                examArchiveEntry.VehicleCategory += 1;
                return examArchiveEntry;
            }, "Копируем архив экзаменов");

            // Runs after ExamStudents has been copied, because FillTestResults reads that table
            // from the SQLite side.
            FillTestResults();

            Log($"Копирование завершено. Затрачено: {stopwatch.Elapsed}");
            stopwatch.Stop();

            // Deletion happens only with --delete-source; an exception at any earlier stage skips
            // it.
            if (!deleteSource) return;

            Log("Удаляем исходную базу...");
            File.Delete(_sscePath);
            Log("Удаление завершено");
        }

        /// <summary>
        /// Streams one table from a fresh SQL Server Compact context into a fresh SQLite context.
        /// The selector picks the same set on both contexts, and the converter builds the entity to
        /// add. The callers pass converters built on Copy, so the target receives new instances
        /// rather than source entities. Change detection is turned off on both contexts so that
        /// adding many rows stays cheap.
        /// </summary>
        private static void Migrate<TEntity>(Func<NetExamDbContext, IDbSet<TEntity>> dbSetSelector, Func<TEntity, TEntity> entityConverter,
            string stageName = null)
            where TEntity : class
        {
            var sourceContext = new NetExamDbContext(new SqlCeConnection(SsceConnectionString), true);
            var connection = new SQLiteConnection(SqLiteConnectionString);
            connection.Open();
            var targetContext = new NetExamDbContext(connection);
            sourceContext.Configuration.AutoDetectChangesEnabled = false;
            targetContext.Configuration.AutoDetectChangesEnabled = false;

            // AsNoTracking keeps the source context from holding on to every row it reads.
            var items = dbSetSelector(sourceContext)
                .AsNoTracking();
            var totalCount = items.Count();
            var count = 0;
            if (totalCount == 0) return;

            foreach (var item in items)
            {
                count++;
                // Every RecordsToCommit items the target is saved, disposed and rebuilt on a new
                // connection, so its tracked set stays bounded. The source enumeration continues
                // on the original context.
                if (count % RecordsToCommit == 0)
                {
                    targetContext.SaveChanges();
                    targetContext.Dispose();
                    GC.Collect();
                    var newConnection = new SQLiteConnection(SqLiteConnectionString);
                    newConnection.Open();
                    targetContext = new NetExamDbContext(newConnection, true);
                }

                Log(string.IsNullOrEmpty(stageName) ? string.Empty : stageName + ". " + $"Обрабатываем запись {count} из {totalCount}");
                var convertedEntity = entityConverter(item);
                // The set is looked up again for each item because the batch step above may have
                // replaced targetContext.
                var dbSet = dbSetSelector(targetContext);
                dbSet.Add(convertedEntity);
            }
            // Saves the last partial batch. For example, 1200 rows are committed as 499, then 500,
            // then 201.
            targetContext.SaveChanges();
            sourceContext.Dispose();
            targetContext.Dispose();

            Log(String.Empty);
            GC.Collect();
        }

        /// <summary>
        /// Shallow copy: creates a new TEntity and copies each writable public property whose
        /// getter is not virtual. Virtual properties, such as Entity Framework navigation
        /// properties, stay at their defaults, and reference-typed values are shared rather than
        /// cloned.
        /// </summary>
        private static TEntity Copy<TEntity>(TEntity entity) where TEntity : class, new()
        {
            var newEntity = new TEntity();
            foreach (var entityProperty in typeof(TEntity).GetProperties().Where(it => !it.GetMethod.IsVirtual && it.CanWrite).ToArray())
            {
                entityProperty.SetValue(newEntity, entityProperty.GetValue(entity));
            }

            return newEntity;
        }

        /// <summary>
        /// Writes only when --show-log was given.
        /// </summary>
        private static void Log(string message)
        {
            if (!_showLog) return;
            Console.WriteLine(message);
        }

        /// <summary>
        /// Loads every image from SQLite with its hash, name, category and linked questions, then
        /// groups them by hash in memory. The report goes to images_log.txt in the current
        /// directory and to the console, regardless of --show-log.
        /// </summary>
        private static void CheckDuplicateImages()
        {
            var connection = new SQLiteConnection(SqLiteConnectionString);
            connection.Open();
            var dbContext = new NetExamDbContext(connection);
            var result = new StringBuilder();
            var allImages = dbContext.Images
                .Include(it => it.Questions)
                .Include(it => it.QuestionCategory)
                .Include(it => it.Questions.Select(q => q.QuestionCategory))
                .Include(it => it.Questions.Select(q => q.Ticket))
                .Select(it => new
                {
                    it.Hash,
                    it.Name,
                    it.QuestionCategory,
                    Questions = it.Questions.Select(q => new
                    {
                        q.OriginalNum,
                        q.QuestionCategory,
                        q.Ticket
                    })
                })
                .ToArray()
                .GroupBy(it => it.Hash)
                .ToArray();

            result.AppendLine("Дубликаты:");
            // Only hashes that occur more than once are listed.
            foreach (var imagesByHashGroup in allImages.Where(it => it.Count() > 1))
            {
                result.AppendLine($"Хэш: {imagesByHashGroup.Key}; " +
                                  $"Кол-во: {imagesByHashGroup.Count()}; " +
                                  $"Картинки: {String.Join(", ", imagesByHashGroup.Select(it => $"[Название: {it.Name}; Категория: {it.QuestionCategory.Name}; Вопросы: [{String.Join(", ", it.Questions.Select(q => $"Номер: {q.OriginalNum}; Категория вопроса: {q.QuestionCategory.Name}; Билет: {q.Ticket.Name}"))}]]"))}");
                result.AppendLine();
            }

            // Example totals: hash A appearing three times and hash B once give 4 images, 2
            // unique, 1 with repeats and 2 extra.
            result.AppendLine("Всего картинок: " + allImages.Sum(it => it.Count()));
            result.AppendLine("Всего уникальных картинок: " + allImages.Length);
            result.AppendLine("Картинок с повторениями: " + allImages.Count(it => it.Count() > 1));
            result.AppendLine("Всего лишних картинок: " + allImages.Sum(it => it.Count() - 1));
            var log = result.ToString();
            File.WriteAllText("images_log.txt", log);
            Console.WriteLine(log);
            dbContext.Dispose();
        }

        /// <summary>
        /// Copies DBVERSION and SystemRegistry with raw ADO.NET commands. Each source table is read
        /// fully into a list; then the table is created in SQLite and the rows are inserted one by
        /// one with a reused parameterised command.
        /// </summary>
        private static void MigrateDbVersion()
        {
            using (var sourceConnection = new SqlCeConnection(SsceConnectionString))
            using (var targetConnection = new SQLiteConnection(SqLiteConnectionString))
            {
                var dbVersions = new List<DbVersionData>();
                Log("Копируем информацию о версиях БД...");
                sourceConnection.Open();
                using (var command = sourceConnection.CreateCommand())
                {
                    command.CommandText = "Select * from DBVERSION";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The direct casts require non-null values of these types. A NULL
                            // column makes the cast throw, and the exception reaches Main.
                            var id = (int)reader["Id"];
                            var dbVersion = (int)reader["DbVersion"];
                            var contentVersion = (string)reader["ContentVersion"];
                            var updateTime = (DateTime)reader["UpdateTime"];
                            var entry = new DbVersionData
                            {
                                Id = id,
                                DbVersion = dbVersion,
                                ContentVersion = contentVersion,
                                UpdateTime = updateTime
                            };
                            dbVersions.Add(entry);
                            Log($"Найдена запись о версии: {entry}");
                        }
                    }
                }

                // The target is opened only after the source rows have been read into memory.
                targetConnection.Open();

                using (var command = targetConnection.CreateCommand())
                {
                    Log("Создаем таблицу версий в целевой базе...");
                    command.CommandText =
                        "CREATE TABLE DBVERSION (Id INT IDENTITY(1,1) PRIMARY KEY, DbVersion INT NOT NULL, ContentVersion NVARCHAR(10) NOT NULL,  UpdateTime DATETIME)";
                    command.ExecuteNonQuery();
                }

                using (var command = targetConnection.CreateCommand())
                {
                    Log("Переносим данные в целевую базу...");
                    command.CommandText = "INSERT INTO DBVERSION (Id, DbVersion, ContentVersion, UpdateTime) VALUES (@id, @dbVersion, @contentVersion, @updateTime);";
                    foreach (var it in dbVersions)
                    {
                        // Parameters are cleared on each pass because the same command object is
                        // reused for every row.
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@id", it.Id);
                        command.Parameters.AddWithValue("@dbVersion", it.DbVersion);
                        command.Parameters.AddWithValue("@contentVersion", it.ContentVersion);
                        // UpdateTime is written as text in "yyyy-MM-dd HH:mm:ss" form, keeping
                        // seconds and dropping fractions.
                        command.Parameters.AddWithValue("@updateTime", it.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                        command.ExecuteNonQuery();
                    }
                }

                var registryEntries = new List<SystemRegistryData>();
                Log("Ищем информацию о версиях в SystemRegistry...");
                // The source connection is still open from the DBVERSION read, so it is reused
                // here.
                using (var command = sourceConnection.CreateCommand())
                {
                    command.CommandText = "Select * from SystemRegistry";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var key = (string)reader["KEY"];
                            var value = (string)reader["VALUE"];
                            var entry = new SystemRegistryData
                            {
                                KEY = key,
                                VALUE = value
                            };
                            registryEntries.Add(entry);
                            Log($"Найдена запись о версии: {entry}");
                        }
                    }
                }

                using (var command = targetConnection.CreateCommand())
                {
                    Log("Создаем таблицу SystemRegistry в целевой базе...");
                    command.CommandText =
                        "CREATE TABLE SystemRegistry (KEY NVARCHAR(512) NOT NULL PRIMARY KEY, VALUE NVARCHAR(512))";
                    command.ExecuteNonQuery();
                }

                using (var command = targetConnection.CreateCommand())
                {
                    Log("Переносим данные в целевую базу...");
                    command.CommandText = "INSERT INTO SystemRegistry (KEY, VALUE) VALUES (@key, @value);";
                    foreach (var it in registryEntries)
                    {
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@key", it.KEY);
                        command.Parameters.AddWithValue("@value", it.VALUE);
                        command.ExecuteNonQuery();
                    }
                }

                Log("Копирование информации о версиях завершено");
            }
        }

        /// <summary>
        /// Single source of the password, used by both connection strings and, through GetBytes, by
        /// the backup services.
        /// </summary>
        private static string GetPassword()
        {
            return "<database-password>";
        }
    }
}
