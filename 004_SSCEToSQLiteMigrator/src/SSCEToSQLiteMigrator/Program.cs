/*
 * Copies data from a SQL Server Compact database into a SQLite database, or rewrites a settings
 * XML file so that it points at new database files. Main registers the SQLite creator and
 * connection factory, and Run then reads the mode and the paths and picks one copy routine.
 * CopyContentFromSsceToSqlite first makes sure the source opens under the SQL CE 4.0 engine, then
 * runs that routine, and can delete the source file afterwards. Each copy routine makes one
 * Migrate call per table in a fixed order, placing categories, tickets and questions before the
 * rows that refer to them; each call streams rows and commits to SQLite in batches. Run sets the
 * static path fields that every connection-string property reads, so it must run before any copy
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using SSCE = System.Data.SqlServerCe;
using SQLite = System.Data.SQLite;
using ConsoleColor = System.ConsoleColor;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;
using Dorleria.NetExam.Infrastructure.Entities;
using StopWatch = System.Diagnostics.Stopwatch;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.SQLite.Sql;
using SSCEToSQLiteMigrator.DB.Entities;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using System.Linq.Expressions;
using NetExam.DB;

namespace SSCEToSQLiteMigrator
{
    internal class Program
    {
        /// <summary>
        /// Batch size for both migrators. When the running count reaches 500, SaveChanges stores
        /// rows 1–499 and a fresh SQLite context takes row 500 onward, which keeps each context's
        /// pending set bounded. For 1200 rows, saves happen at rows 500 and 1000, and the final
        /// SaveChanges after the loop writes rows 1000–1200.
        /// </summary>
        private const int RecordsToCommit = 500;

        /// <summary>
        /// File names resolved inside _databaseFolder. The content file is only checked for, and
        /// possibly deleted, in the two patch modes.
        /// </summary>
        private const string SsceDatabaseFile = "database.sdf";
        private const string SqLiteDatabaseFile = "database.sqlite3";
        private const string SsceContentFile = "content.sdf";

        /// <summary>
        /// Default folder for both database files. The patch modes replace it with the last
        /// argument, and --sdf / --sqlite can override each file path separately.
        /// </summary>
        private static string _databaseFolder = @"C:\ProgramData\Example Vendor\NetExam_SM\TractorBCDEF\Сервер";
        /// <summary>
        /// Source and target paths that Run assigns before any copy routine runs. The
        /// connection-string properties read them on every access.
        /// </summary>
        private static string _sscePath;
        private static string _sqlitePath;

        /// <summary>
        /// Command-line flags. Run looks for them anywhere in args, except --mode, which must be
        /// the first argument.
        /// </summary>
        private const string DeleteSourceKey = "--delete-source";
        private const string ModeKey = "--mode";
        private const string ShowLogKey = "--show-log";
        private const string SdfKey = "--sdf";
        private const string SqliteKey = "--sqlite";
        private const string SilentKey = "--silent";
        private const string NotCloseKey = "--not-close";


        /// <summary>
        /// Values accepted after --mode. Run maps both patch modes to all or all-b after its
        /// pre-checks.
        /// </summary>
        private const string AllMode = "all";
        private const string UserDataMode = "user-data";
        private const string PatchMode = "patch";
        private const string UserTheoryMode = "theory";
        private const string AllFromBranchesMode = "all-b";
        private const string PatcFromBrancheshMode = "patch-b";
        private const string CreateEmptyTicketsDbMode = "empty-tickets";
        private const string MigrateSettingsMode = "settings";

        /// <summary>
        /// Detaches the process from its console. Main calls it only for --silent on Windows NT.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();

        /// <summary>
        /// Built fresh on each access, so it reflects _sscePath as set by Run. TryUpgradeCqlCeTo40,
        /// MigrateDbVersion and ContextMigrator all use it.
        /// </summary>
        private static string SsceConnectionString =>
            "Data Source=" + _sscePath + ";Password=" + GetPassword() +
            ";Persist Security Info=True; Max Buffer Size=1024; Temp File Max Size=1024; Max Database Size=2048";

        /// <summary>
        /// Target connection string. The target file is whatever _sqlitePath names, and every
        /// SQLite connection in the copy routines is opened from it.
        /// </summary>
        private static string SqLiteConnectionString =>
            "Data Source=" + _sqlitePath;

        /// <summary>
        /// Entity Framework connection string for the databaseEntities model. It names the
        /// DB.DatabaseModel metadata resources and the SQL CE 4.0 provider, and embeds the same
        /// provider settings as SsceConnectionString in quotes.
        /// </summary>
        private static string BranchesConnectionString =>
            "metadata=res://*/DB.DatabaseModel.csdl|res://*/DB.DatabaseModel.ssdl|res://*/DB.DatabaseModel.msl;provider=System.Data.SqlServerCe.4.0;provider connection string=\"" +
            "Data Source=" + _sscePath + ";Password=" + GetPassword() +
            ";Persist Security Info=True; Max Buffer Size=1024; Temp File Max Size=1024; Max Database Size=2048" +
            "\"";

        /// <summary>
        /// Set by Run from --show-log. While false, Log and ClearLogLine do nothing; Main's error
        /// output does not depend on it.
        /// </summary>
        private static bool _showLog;

        /// <summary>
        /// Returns 1 when --silent and --not-close are combined or when any exception escapes.
        /// Otherwise it returns 0, including when Run only prints the usage text.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                var isSilent = args.Contains(SilentKey);
                var notClose = args.Contains(NotCloseKey);
                // --not-close waits for a key press on the console, which --silent detaches from,
                // so the two flags are rejected together before anything runs.
                if (isSilent && notClose)
                {
                    Console.WriteLine("Нельзя одновременно указывать флаги --silent и --not-close");
                    return 1;
                }
                if (isSilent && Environment.OSVersion.Platform == PlatformID.Win32NT)
                    FreeConsole();

                // Both static slots are filled before Run, so every copy path sees the SQLite
                // implementations.
                SqlDatabaseCreator.Current = new SQLiteDatabaseCreator();
                SqlDatabaseConnectionFactory.Current = new SQLiteConnectionFactory();

                Run(args);

                if (notClose)
                {
                    Console.WriteLine("Нажмите клавишу чтобы закрыть окно...");
                    Console.ReadKey();
                }
            }
            catch (Exception ex)
            {
                // The exception is printed even without --show-log. The colour is left red.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(ex);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Reads the mode and the paths, runs the patch pre-checks, and dispatches to one copy
        /// routine. If the arguments are invalid, it prints the usage line and returns without
        /// copying.
        /// </summary>
        private static void Run(string[] args)
        {
            var availableModes = new string[]
            {
                AllMode,
                UserDataMode,
                PatchMode,
                UserTheoryMode,
                AllFromBranchesMode,
                PatcFromBrancheshMode,
                CreateEmptyTicketsDbMode,
                MigrateSettingsMode
            };

            // Positional check: "--mode all --show-log" passes, while "--show-log --mode all"
            // fails because args[0] is not --mode.
            if (args.Length < 2 || args[0] != ModeKey || !availableModes.Contains(args[1]))
            {
                Console.WriteLine("Укажите режим используя '--mode " + string.Join("|", availableModes) + "'");
                return;
            }

            var mode = args[1];
            _showLog = args.Contains(ShowLogKey);
            
            // The settings mode takes its four values from the end of args: the settings file, the
            // main database path, the user theory path and the tickets path. For example, "--mode
            // settings s.xml a b c" gives s.xml, a, b and c.
            if (mode == MigrateSettingsMode)
            {
                var sourceSettingsFilePath = args[args.Length - 4];
                var newDbPath = args[args.Length - 3];
                var newUserTheoryDbPath = args[args.Length - 2];
                var newTicketsDbPath = args[args.Length - 1];
                MigrateSettings(sourceSettingsFilePath, newDbPath, newUserTheoryDbPath, newTicketsDbPath);
                return;
            }

            // Patch modes are used on application update. The folder comes from the last argument,
            // and the pre-checks below can end the run before anything is copied.
            var isPatchMode = mode == PatchMode || mode == PatcFromBrancheshMode;
            if (isPatchMode)
            {
                Log("Производим миграцию базы при обновлении приложения");
                _databaseFolder = args.Last();

                // A content file without a user database means there is nothing of the user's to
                // convert. The content file is deleted only with --delete-source, and the run
                // stops either way.
                if (File.Exists(Path.Combine(_databaseFolder, SsceContentFile)) &&
                    !File.Exists(Path.Combine(_databaseFolder, SsceDatabaseFile)))
                {
                    Log("Целевая база не содержит пользовательских данных");

                    if (args.Contains(DeleteSourceKey))
                    {
                        Log("Удаляем старую базу");
                        File.Delete(Path.Combine(_databaseFolder, SsceContentFile));
                    }

                    return;
                }

                // An existing SQLite file means the migration already happened, so running the
                // patch again does not copy a second time.
                if (File.Exists(Path.Combine(_databaseFolder, SqLiteDatabaseFile)))
                {
                    Log("Обновленная база уже существует");
                    return;
                }

                // patch becomes all and patch-b becomes all-b, so both patch modes copy everything
                // once the checks pass.
                mode = mode == PatchMode ? AllMode : AllFromBranchesMode;
            }

            _sscePath = Path.Combine(_databaseFolder, SsceDatabaseFile);
            _sqlitePath = Path.Combine(_databaseFolder, SqLiteDatabaseFile);

            // The length check makes sure a value follows the flag. With 4 arguments and --sdf at
            // index 3, 4 >= 5 is false and the default path is kept.
            var sscePathFlagIndex = Array.IndexOf(args, SdfKey);
            if (sscePathFlagIndex != -1 && args.Length >= sscePathFlagIndex + 2)
            {
                _sscePath = args[sscePathFlagIndex + 1];
            }

            var sqlitePathFlagIndex = Array.IndexOf(args, SqliteKey);
            if (sqlitePathFlagIndex != -1 && args.Length >= sqlitePathFlagIndex + 2)
            {
                _sqlitePath = args[sqlitePathFlagIndex + 1];
            }

            // empty-tickets only writes placeholder rows and skips the SQL CE upgrade check.
            // theory uses the theory context, all-b reads the databaseEntities model, and the
            // remaining modes (all, user-data) use the shared context with the mode choosing what
            // gets copied.
            if (mode == CreateEmptyTicketsDbMode)
            {
                CreateEmptyTicketsDb();
            }
            else if (mode == UserTheoryMode)
            {
                CopyContentFromSsceToSqlite(mode, CopyTheoryContext, args.Contains(DeleteSourceKey));
            }
            else if (mode == AllFromBranchesMode)
            {
                CopyContentFromSsceToSqlite(mode, CopyBranchesContext, args.Contains(DeleteSourceKey));
            }
            else
            {
                CopyContentFromSsceToSqlite(mode, CopyMasterContext, args.Contains(DeleteSourceKey));
            }
        }

        /// <summary>
        /// Rewrites path values under SettingsFile/Settings and saves back to the same file. DBPath
        /// and DBUserTheoryPath change only if present, while DBTicketsPath is updated or appended.
        /// Any exception is logged and swallowed, so Main still returns 0.
        /// </summary>
        private static void MigrateSettings(
            string settingsFilePath,
            string newDbPath,
            string newUserTheoryDbPath,
            string newTicketsDbPath)
        {
            try
            {
                var doc = XDocument.Load(settingsFilePath);

                // Определение пространства имен
                var ns = "{http://tempuri.org/SettingsFile.xsd}";

                // Поиск элемента Settings
                var settingsRoot = doc.Element(ns + "SettingsFile")?.Element(ns + "Settings");
                // When SettingsFile or Settings is missing, the null-conditional chain yields null
                // and the file is left unsaved.
                if (settingsRoot == null)
                {
                    Log("Invalid XML structure: Settings element not found.");
                    return;
                }

                // Замена значения DBPath
                var dbPathElement = settingsRoot.Element(ns + "DBPath");
                if (dbPathElement != null)
                {
                    dbPathElement.Value = newDbPath;
                }

                // Замена значения DBUserTheoryPath
                var dbUserTheoryPathElement = settingsRoot.Element(ns + "DBUserTheoryPath");
                if (dbUserTheoryPathElement != null)
                {
                    dbUserTheoryPathElement.Value = newUserTheoryDbPath;
                }

                var dbTicketsPathElement = settingsRoot.Element(ns + "DBTicketsPath");
                if (dbTicketsPathElement != null)
                {
                    dbTicketsPathElement.Value = newTicketsDbPath;
                }
                else
                {
                    // The appended element goes at the end of Settings and uses the same
                    // namespace, so later lookups find it.
                    settingsRoot.Add(new XElement(ns + "DBTicketsPath", newTicketsDbPath));
                }

                doc.Save(settingsFilePath);
                Log("Миграция файла настроек прошла успешно.");
            }
            catch (Exception e)
            {
                Log("При миграции файла настроек возникла ошибка: " + e.Message);
            }
        }

        /// <summary>
        /// Order: upgrade check on the source, the copy routine, then an optional delete of
        /// _sscePath. If copyAction throws, the exception propagates before the delete, so the
        /// source file is kept.
        /// </summary>
        private static void CopyContentFromSsceToSqlite(string mode, Action<string> copyAction, bool deleteSource = false)
        {
            var watcher = new StopWatch();
            Log("Проверяем версию SqlCompact базы");
            // Opening the source under SQL CE 4.0 happens first because every later read uses a
            // 4.0 connection.
            TryUpgradeCqlCeTo40();
            Log("Начинаем копировать данные из " + _sscePath + " в " + _sqlitePath);
            
            watcher.Start();
            copyAction(mode);

            Log($"Копирование завершено. Затрачено: {watcher.Elapsed}");
            watcher.Stop();

            if (!deleteSource)
            {
                return;
            }
            Log($"Удаляем исходную базу...");
            File.Delete(_sscePath);
            Log($"Удаление завершено");
        }

        /// <summary>
        /// Chapters are copied before articles. Copy is used as the converter, so each row becomes
        /// a new instance carrying only its scalar values.
        /// </summary>
        private static void CopyTheoryContext(string mode)
        {
            var contextMigrator = new ContextMigrator<NetExam.Theory.TheoryContext>(
                 (connection, isOwner) => new NetExam.Theory.TheoryContext(connection, isOwner)
                );

            contextMigrator.Migrate(context => context.TheoryChapters, Copy, "Копируем главы теории");
            contextMigrator.Migrate(context => context.TheoryArticles, Copy, "Копируем статьи теории");
        }

        /// <summary>
        /// In all mode this first copies version rows, the SystemRegistry table and reference data,
        /// along with only the read-only or non-user rows of images, tickets, questions and
        /// answers. Both modes then copy the user-owned or editable rows of those tables and all
        /// school, group, student and exam data. The complementary filters mean that in all mode a
        /// row is taken by one pass, not both.
        /// </summary>
        private static void CopyMasterContext(string mode)
        {
            var contextMigrator = new ContextMigrator<Dorleria.NetExam.Infrastructure.Shared.Context>(
                    (connection, isOwner) => new Dorleria.NetExam.Infrastructure.Shared.Context(connection, isOwner)
                );

            if (mode == AllMode)
            {
                contextMigrator.Migrate(context => context.DBVersions, Copy, "Копируем версии базы данных");
                // Runs right after the DBVersions copy and opens its own connections to both
                // files.
                MigrateDbVersion();

                contextMigrator.Migrate(context => context.TestTypes, Copy, "Копируем типы тестирований");
                contextMigrator.Migrate(context => context.TicketCategories, Copy, "Копируем категории билетов");
                contextMigrator.Migrate(context => context.Images, Copy, "Копируем изображения", it => it.IsUserOwner == false);
                contextMigrator.Migrate(context => context.QuestionCategories, Copy, "Копируем категории вопросов");
                contextMigrator.Migrate(context => context.TestTypesToTicketCategoriesLinks, Copy, "Копируем связи типов тестов и категорий билетов");
                contextMigrator.Migrate(context => context.Tickets, Copy, "Копируем билеты", it => it.IsReadOnly == true);
                contextMigrator.Migrate(context => context.Questions, Copy, "Копируем данные вопросов", it => it.IsReadOnly == true);
                // Answers are split by their parent question's flag, so each answer goes in the
                // same pass as its question.
                contextMigrator.Migrate(context => context.Answers, Copy, "Копируем данные ответов", it => it.Question.IsReadOnly == true);
            }

            contextMigrator.Migrate(context => context.Images, Copy, "Копируем изображения", it => it.IsUserOwner == true);
            contextMigrator.Migrate(context => context.Tickets, Copy, "Копируем билеты", it => it.IsReadOnly == false);
            contextMigrator.Migrate(context => context.Questions, Copy, "Копируем данные вопросов", it => it.IsReadOnly == false);
            contextMigrator.Migrate(context => context.Answers, Copy, "Копируем данные ответов", it => it.Question.IsReadOnly == false);
            // Image mappings come after images and questions of both kinds.
            contextMigrator.Migrate(context => context.ImageMappings, Copy, "Копируем маппинги изображений");

            contextMigrator.Migrate(context => context.Schools, Copy, "Копируем данные организации");
            contextMigrator.Migrate(context => context.Instructors, Copy, "Копируем данные преподавателей");
            contextMigrator.Migrate(context => context.Groups, Copy, "Копируем данные групп");
            contextMigrator.Migrate(context => context.Students, Copy, "Копируем данные кандидатов");
            contextMigrator.Migrate(context => context.InstructorsToGroupsLinks, Copy, "Копируем связи групп и преподавателей");
            contextMigrator.Migrate(context => context.Exams, Copy, "Копируем данные экзаменов");
            contextMigrator.Migrate(context => context.ExamQuestions, Copy, "Копируем связи вопросов и экзаменов");
            contextMigrator.Migrate(context => context.ExamStudents, Copy, "Копируем связи кандидатов и экзаменов");
            contextMigrator.Migrate(context => context.TestResults, Copy, "Копируем результаты тестов");
            contextMigrator.Migrate(context => context.ShadowAnswers, Copy, "Копируем теневые ответы");
            contextMigrator.Migrate(context => context.InstructorTickets, Copy, "Копируем билеты инструкторов");
        }

        /// <summary>
        /// Reads the older schema through the databaseEntities model and builds each new entity
        /// field by field with explicit converter lambdas. The source has no test types or ticket
        /// categories, so a version row, one placeholder ticket category, one placeholder test type
        /// and their link are written first, and every ticket is assigned that test type. The local
        /// branchesContext stays open for the whole method because the ExamQuestions converter
        /// queries it.
        /// </summary>
        private static void CopyBranchesContext(string mode)
        {
            using var branchesContext = new NetExam.DB.databaseEntities(BranchesConnectionString);
            using var sqlitelConnection = new SQLite.SQLiteConnection(SqLiteConnectionString);
            sqlitelConnection.Open();
            // Owner flag true: this context takes over the connection opened above. It is used
            // only for the rows inserted directly here.
            var context = new Dorleria.NetExam.Infrastructure.Shared.Context(sqlitelConnection, true);
            
            var contextMigrator = new BranchesContextMigrator<Dorleria.NetExam.Infrastructure.Shared.Context>(
                (connectionString) => new NetExam.DB.databaseEntities(connectionString),
                (connection, isOwner) => new Dorleria.NetExam.Infrastructure.Shared.Context(connection, isOwner)
                );

            // A single version row with Id 1 and the current local time, saved before any migrated
            // rows.
            context.DBVersions.Add(new DbVersion { Id = 1, Version = 1, ContentVersion = "00000001", UpdateTime = DateTime.Now });
            context.SaveChanges();

            contextMigrator.Migrate<
                NetExam.DB.QuestionCategories,
                Dorleria.NetExam.Infrastructure.Entities.QuestionCategory>(it => it.QuestionCategories,
                    it => it.QuestionCategories,
                    slingerQuestionCategory => new Dorleria.NetExam.Infrastructure.Entities.QuestionCategory
                    {
                        Id = slingerQuestionCategory.id,
                        Name = slingerQuestionCategory.name,
                        Ordinal = slingerQuestionCategory.ordinal
                    }, "Копируем категории вопросов");


            contextMigrator.Migrate<
                NetExam.DB.Images,
                Dorleria.NetExam.Infrastructure.Entities.Image>(it => it.Images,
                    it => it.Images,
                    slingerImage => new Dorleria.NetExam.Infrastructure.Entities.Image
                    {
                        Id = slingerImage.id,
                        IsUserOwner = slingerImage.IsUserOwner,
                        Name = slingerImage.name,
                        CategoryId = slingerImage.categoryId,
                        BigImage = slingerImage.bigImage,
                        SmallImage = slingerImage.smallImage
                    }, "Копируем изображения");

            // The placeholder category and test type are each saved before the link, because the
            // link uses their Ids.
            var ticketCategory = GetEmptyTicketCategory();
            Log("Создаем категории тестов");
            context.TicketCategories.Add(ticketCategory);
            context.SaveChanges();
            
            var testType = GetEmptyTestType();
            Log("Создаем типы тестов");
            context.TestTypes.Add(testType);
            context.SaveChanges();

            var testTypesToTicketCategory = new TestTypesToTicketCategoriesLink
            {
                TestTypeId = testType.Id,
                TicketCategoryId = ticketCategory.Id
            };
            Log("Создаем связи типов тестов и категорий");
            context.TestTypesToTicketCategoriesLinks.Add(testTypesToTicketCategory);
            context.SaveChanges();
            
            // Every ticket gets the placeholder testType.Id, whatever the source held.
            contextMigrator.Migrate(it => it.Tickets, it => it.Tickets,
                slingerTicket => new Dorleria.NetExam.Infrastructure.Entities.Ticket
                {
                    Id = slingerTicket.id,
                    Name = slingerTicket.name,
                    TestTypeId = testType.Id,
                    IsArchive = slingerTicket.isArchive,
                    IsReadOnly = slingerTicket.isReadOnly,
                    TestKind = slingerTicket.TestKind
                }, "Копируем билеты");

            // The source Tickets set is read a second time. Each ticket with an instructor becomes
            // an InstructorTicket with a new GUID. The filter excludes null instructors_id, so
            // .Value is only read where a value exists.
            contextMigrator.Migrate(it => it.Tickets, it => it.InstructorTickets,
                it => new Dorleria.NetExam.Infrastructure.Entities.InstructorTicket
                {
                    Id = Guid.NewGuid(),
                    InstructorId = it.instructors_id.Value,
                    TicketId = it.id,
                    TicketCategoryId = it.TicketCategories.id
                }, "Копируем билеты инструкторов", it => it.instructors_id != null);

            // Questions follow tickets and images because they carry TicketId and ImageId.
            contextMigrator.Migrate(it => it.Questions, it => it.Questions,
                slingerQuestion => new Dorleria.NetExam.Infrastructure.Entities.Question
                {
                    Id = slingerQuestion.id,
                    CategoryId = slingerQuestion.categoryId,
                    IsArchive = slingerQuestion.isArchive,
                    IsReadOnly = slingerQuestion.isReadOnly,
                    Comments = slingerQuestion.comments,
                    Text = slingerQuestion.text,
                    ImageId = slingerQuestion.imageId,
                    TicketId = slingerQuestion.ticket_id,
                    OriginalNum = slingerQuestion.OriginalNum
                }, "Копируем вопросы");

            contextMigrator.Migrate(it => it.Answers, it => it.Answers,
                slingerAnswer => new Dorleria.NetExam.Infrastructure.Entities.Answer
                {
                    Id = slingerAnswer.id,
                    Text = slingerAnswer.text,
                    IsCorrect = slingerAnswer.isCorrect,
                    QuestionId = slingerAnswer.questionId,
                    OrdinalNumber = slingerAnswer.ordinalNumber
                }, "Копируем ответы");

            // Organisation, instructors, groups and students are copied before the link and exam
            // tables that refer to them.
            contextMigrator.Migrate(context => context.School, it => it.Schools,
                it => new Dorleria.NetExam.Infrastructure.Entities.School
                {
                    Id = it.id,
                    Name = it.name,
                    Inn = it.inn,
                    Lic = it.lic,
                    LicDtBegin = it.lic_dt_begin,
                    LicDtEnd = it.lic_dt_end
                }, "Копируем данные организации");

            contextMigrator.Migrate(context => context.Instructors, it => it.Instructors,
                it => new Dorleria.NetExam.Infrastructure.Entities.Instructor
                {
                    Id = it.id,
                    Nick = it.nick,
                    Password = it.password,
                    FirstName = it.first_name,
                    JobStatus = it.JobStatus,
                    JobTitle = it.JobTitle,
                    LastName = it.last_name,
                    MidName = it.mid_name,
                    SavePassword = it.savepasw,
                    UserType = it.UserType,
                    WorkPlace = it.WorkPlace
                }, "Копируем данные преподавателей");

            contextMigrator.Migrate(context => context.Groups, it => it.Groups,
                it => new Dorleria.NetExam.Infrastructure.Entities.Group
                {
                    Id = it.id,
                    Name = it.name,
                    IsArchive = it.IsArchive,
                    Created = it.created,
                    FromDate = it.fromDate,
                    ToDate = it.toDate
                }, "Копируем данные групп");

            contextMigrator.Migrate(context => context.Students, it => it.Students,
                it => new Dorleria.NetExam.Infrastructure.Entities.Student
                {
                    Id = it.id,
                    Name = it.name,
                    Birthday = it.birthday,
                    Code = it.code,
                    IsArchive = it.IsArchive,
                    CardNumber = it.card_number,
                    CategoryType = it.category_type,
                    DocDt = it.doc_dt,
                    DocNumber = it.doc_number,
                    DocOrg = it.doc_org,
                    DocSerial = it.doc_serial,
                    GroupId = it.groupId,
                    JobPlace = it.jobPlace
                }, "Копируем данные кандидатов");
            contextMigrator.Migrate(context => context.InstructorsToGroupsLinks, it => it.InstructorsToGroupsLinks,
                it => new Dorleria.NetExam.Infrastructure.Entities.InstructorsToGroupsLink
                {
                    Id = it.id,
                    InstructorsId = it.Instructors_id,
                    GroupsId = it.Groups_id
                }, "Копируем связи групп и преподавателей");

            // The instructor id is taken through the loaded related Instructors reference rather
            // than a scalar column.
            contextMigrator.Migrate(context => context.Exam, it => it.Exams,
                it => new Dorleria.NetExam.Infrastructure.Entities.Exam
                {
                    Id = it.id,
                    InstructorId = it.InstructorsReference.Value.id,
                    Dt = it.dt,
                    Metodik = it.metodik,
                    ErrorCount = it.errorCount,
                    TimeLimit = it.timeLimit,
                    IsRandomAnswersTicket = it.isRandomAnswersTicket
                }, "Копируем данные экзаменов");

            // When Ticket_id is null, the ticket is looked up by name in the branchesContext
            // opened at the start, and the first match is used. First throws when no ticket has
            // that name, and that aborts the stage through Migrate's rethrow.
            contextMigrator.Migrate(context => context.ExamQuestions, it => it.ExamQuestions,
                it => new Dorleria.NetExam.Infrastructure.Entities.ExamQuestion
                {
                    Id = it.id,
                    CategoryId = it.CategoryId,
                    Comments = it.Comments,
                    Text = it.Text,
                    TicketId = it.Ticket_id ?? branchesContext.Tickets.First(t => t.name == it.TicketName).id,
                    OriginalNum = it.OriginalNum,
                    IsReadOnly = it.IsReadOnly,
                    ImageId = it.ImageId,
                    CreationTime = it.CreationTime
                }, "Копируем связи вопросов и экзаменов");

            // QuestionId comes from the referenced question when one is loaded, and otherwise from
            // the exam question's OriginalQuestionId.
            contextMigrator.Migrate(context => context.ExamStudents, it => it.ExamStudents,
                it => new Dorleria.NetExam.Infrastructure.Entities.ExamStudent
                {
                    Id = it.id,
                    IsCorrect = it.isCorrect,
                    AnswerNumber = it.answerNumber,
                    QuestionId = (it.QuestionsReference.Value?.id ?? it.ExamQuestion.OriginalQuestionId),
                    ExamId = it.ExamReference.Value.id,
                    IsBonus = it.isBonus,
                    StudentId = it.StudentsReference.Value.id,
                    TestingNum = it.testing_num,
                    ExamQuestionId = it.ExamQuestionReference.Value.id
                }, "Копируем связи кандидатов и экзаменов");

            contextMigrator.Migrate(context => context.TestResults, it => it.TestResults,
                it => new Dorleria.NetExam.Infrastructure.Entities.TestResult
                {
                    Id = it.id,
                    QuestionId = it.Question_Id,
                    StudentId = it.Student_id,
                    TicketId = it.Ticket_id,
                    TestDt = it.test_dt,
                    AnswerTime = it.AnswerTime,
                    AnwserNumber = it.AnwserNumber,
                    IsRightAnswer = it.isRightAnswer
                }, "Копируем результаты тестов");

            // Shadow answers are copied last because each one points to an exam question copied
            // earlier.
            contextMigrator.Migrate(context => context.ShadowAnswers,
                it => it.ShadowAnswers,
                it => new Dorleria.NetExam.Infrastructure.Entities.ShadowAnswer
                {
                    Id = it.id,
                    Text = it.text,
                    IsCorrect = it.isCorrect,
                    OrdinalNumber = it.ordinalNumber,
                    ExamQuestionId = it.ExamQuestionReference.Value.id
                }
                , "Копируем теневые ответы");
        }

        /// <summary>
        /// Writes only the placeholder ticket category, test type and their link into the file at
        /// _sqlitePath, and reads no source. The three saves run in this order so the link's Ids
        /// already exist.
        /// </summary>
        private static void CreateEmptyTicketsDb()
        {
            using var sqlitelConnection = new SQLite.SQLiteConnection(SqLiteConnectionString);
            sqlitelConnection.Open();
            var context = new Dorleria.NetExam.Infrastructure.Shared.Context(sqlitelConnection, true);
            var ticketCategory = GetEmptyTicketCategory();
            Log("Создаем категории тестов");
            context.TicketCategories.Add(ticketCategory);
            context.SaveChanges();

            var testType = GetEmptyTestType();
            Log("Создаем типы тестов");
            context.TestTypes.Add(testType);
            context.SaveChanges();

            var testTypesToTicketCategory = new TestTypesToTicketCategoriesLink
            {
                TestTypeId = testType.Id,
                TicketCategoryId = ticketCategory.Id
            };
            context.TestTypesToTicketCategoriesLinks.Add(testTypesToTicketCategory);
            context.SaveChanges();
        }

        /// <summary>
        /// Fixed Id and the name "none". The same GUID literal is used as the placeholder ticket
        /// category Id, in a different table.
        /// </summary>
        private static TestType GetEmptyTestType()
        {
            return new Dorleria.NetExam.Infrastructure.Entities.TestType
            {
                Id = Guid.Parse("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF"),
                Name = "none"
            };
        }

        /// <summary>
        /// Placeholder category with OrdinalNum 0. Its Id matches the placeholder test type's, and
        /// both placeholder routines link the two.
        /// </summary>
        private static TicketCategory GetEmptyTicketCategory()
        {
            return new TicketCategory
            {
                Id = Guid.Parse("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF"),
                Name = "none",
                OrdinalNum = 0
            };
        }

        /// <summary>
        /// Builds a new TEntity by reflection and copies only writable properties whose getter is
        /// non-virtual or sealed and that carry no [NotMapped]. This leaves out virtual navigation
        /// properties, so a non-virtual Text property is copied but a virtual collection of related
        /// rows is not. The copy is shallow: reference values such as byte arrays are shared with
        /// the source object.
        /// </summary>
        private static TEntity Copy<TEntity>(TEntity entity)
            where TEntity : class, new()
        {
            var newEntity = new TEntity();

            // Гарантируем копирование только простых свойств
            foreach (var property in 
                typeof(TEntity).GetProperties()
                    .Where(it => 
                        (!it.GetMethod.IsVirtual || it.GetMethod.IsFinal) && 
                        it.CanWrite && it.CustomAttributes.All(a => a.AttributeType != typeof(NotMappedAttribute)))
                    .ToArray())
                property.SetValue(newEntity, property.GetValue(entity));

            return newEntity;
        }

        /// <summary>
        /// With singleLine the message is written without a newline, so ClearLogLine can blank it
        /// and the next progress message overwrites it in place.
        /// </summary>
        private static void Log(string message, bool singleLine = false)
        {
            if (!_showLog)
                return;

            if (singleLine)
                Console.Write(message);
            else
                Console.WriteLine(message);
        }

        /// <summary>
        /// Blanks the current console row with spaces across the buffer width, then returns the
        /// cursor to column 0 of that row.
        /// </summary>
        private static void ClearLogLine()
        {
            if (!_showLog)
                return;
            var cursorTop = Console.CursorTop;
            Console.SetCursorPosition(0, cursorTop);
            Console.Write(new string(' ', Console.BufferWidth));
            Console.SetCursorPosition(0, cursorTop);
        }

        /// <summary>
        /// Copies the SystemRegistry key/value table, which has no entity mapping, with raw SQL. It
        /// reads all rows from SQL CE, creates the table in SQLite and inserts everything in one
        /// statement. A DbException is logged and swallowed so the copy continues, while other
        /// exceptions propagate.
        /// </summary>
        private static void MigrateDbVersion()
        {
            using var sscContext = new SSCE.SqlCeConnection(SsceConnectionString);
            using var sqlitelConnection = new SQLite.SQLiteConnection(SqLiteConnectionString);
            try
            {
                sscContext.Open();
                sqlitelConnection.Open();

                var sysRegValues = new List<SystemRegistryData>();

                Log("Ищем информацию о версиях в SystemRegistry...");
                using (var command = sscContext.CreateCommand())
                {
                    command.CommandText = "Select * from SystemRegistry";
                    using var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Direct string casts require non-null column values. A DBNull value
                        // throws InvalidCastException, which is not a DbException and so is not
                        // swallowed here.
                        var key = (string)reader["KEY"];
                        var value = (string)reader["VALUE"];

                        var registryData = new SystemRegistryData
                        {
                            KEY = key,
                            VALUE = value,
                        };
                        sysRegValues.Add(registryData);

                        Log($"Найдена запись о версии: {registryData}");
                    }
                }

                using (var command = sqlitelConnection.CreateCommand())
                {
                    Log($"Создаем таблицу SystemRegistry в целевой базе...");
                    // Plain CREATE TABLE fails if the table already exists. The resulting SQLite
                    // error is a DbException, so the insert is skipped and the error is logged.
                    command.CommandText =
                        "CREATE TABLE SystemRegistry (KEY NVARCHAR(512) NOT NULL PRIMARY KEY, VALUE NVARCHAR(512))";
                    command.ExecuteNonQuery();
                }

                using (var command = sqlitelConnection.CreateCommand())
                {
                    Log($"Переносим данные в целевую базу...");
                    // Placeholder list for a multi-row insert. Two registry rows give "(@key0,
                    // @value0), (@key1, @value1)", and the loop binds each pair by index.
                    var valuesString = string.Join(", ", sysRegValues.Select((it, index) => $"(@key{index}, @value{index})"));
                    command.CommandText = "INSERT INTO SystemRegistry (KEY, VALUE) VALUES " + valuesString + ";";
                    for (var index = 0; index < sysRegValues.Count; index++)
                    {
                        command.Parameters.AddWithValue("@key" + index, sysRegValues[index].KEY);
                        command.Parameters.AddWithValue("@value" + index, sysRegValues[index].VALUE);
                    }
                    command.ExecuteNonQuery();
                }

                Log("Копирование информации о версиях завершено");
            }
            catch (DbException e)
            {
                Log("Ошибка: " + e.Message);
                return;
            }
        }

        /// <summary>
        /// Shared by both SQL CE connection strings, so the source open, the upgrade and the model
        /// context all use the same value.
        /// </summary>
        private static string GetPassword()
        {
            return "PLACEHOLDER_DATABASE_PASSWORD";
        }

        /// <summary>
        /// Tries to open the source with the 4.0 provider. On any SqlCeException it upgrades the
        /// file with SqlCeEngine.Upgrade and retries once with attemptApplied true; a second
        /// failure is rethrown, so recursion stops after one upgrade.
        /// </summary>
        private static void TryUpgradeCqlCeTo40(bool attemptApplied = false)
        {
            try
            {
                using var ce40Connection = new SSCE.SqlCeConnection(SsceConnectionString);
                ce40Connection.Open();
            }
            catch (SSCE.SqlCeException)
            {
                if (attemptApplied)
                    throw;

                var engine = new SSCE.SqlCeEngine(SsceConnectionString);
                engine.Upgrade();

                TryUpgradeCqlCeTo40(true);
            }
        }

        #region Migrators

        /// <summary>
        /// Copies one entity set at a time between two contexts of the same type. The factory
        /// builds TContext over a given connection, and its bool tells the context whether it owns
        /// that connection.
        /// </summary>
        private class ContextMigrator<TContext>
            where TContext : DbContext
        {
            private Func<DbConnection, bool, TContext> _contextFactory;

            public ContextMigrator(Func<DbConnection, bool, TContext> contextFactory)
            {
                _contextFactory = contextFactory;
            }

            /// <summary>
            /// The source context owns a new SqlCeConnection, and the target uses an opened SQLite
            /// connection. The source is read with AsNoTracking, optionally filtered, and counted
            /// first for progress output. Each row goes through entityConverter and is added to the
            /// target set, with batch commits every RecordsToCommit rows and a final save. On any
            /// error the stage name and messages are logged and the exception is rethrown, so the
            /// run stops while batches already saved stay in the target.
            /// </summary>
            public void Migrate<TEntity>(
                    Func<TContext, IDbSet<TEntity>> dbSetSelector,
                    Func<TEntity, TEntity> entityConverter,
                    string stageName = null,
                    Expression<Func<TEntity, bool>> filter = null)
                where TEntity : class
            {
                try
                {
                    var sscContext = _contextFactory.Invoke(new SSCE.SqlCeConnection(SsceConnectionString), true);
                    var sqlitelConnection = new SQLite.SQLiteConnection(SqLiteConnectionString);
                    sqlitelConnection.Open();
                    var context = _contextFactory.Invoke(sqlitelConnection, false);

                    // Automatic change detection is off on both contexts, so Add and SaveChanges
                    // do not rescan every tracked entry as the batch grows.
                    sscContext.Configuration.AutoDetectChangesEnabled = false;
                    context.Configuration.AutoDetectChangesEnabled = false;

                    var dbSet = dbSetSelector.Invoke(sscContext).AsNoTracking();

                    var count = 0;
                    var entities = (filter == null ? dbSet : dbSet.Where(filter));
                    // The count runs as its own query, and the foreach below runs the query again
                    // to stream rows.
                    var totalCount = entities.Count();
                    // An empty selection returns before any save, logging only the stage name with
                    // a note.
                    if (totalCount == 0)
                    {
                        Log(string.IsNullOrEmpty(stageName) ? string.Empty : stageName + ": выборка пуста");
                        return;
                    }

                    foreach (var entity in entities)
                    {
                        count++;
                        // At each batch boundary the pending rows are saved, the context is
                        // disposed and a new connection and context are created. The row that
                        // triggered the boundary is added to the new context.
                        if (count % RecordsToCommit == 0)
                        {
                            context.SaveChanges();
                            context.Dispose();
                            GC.Collect();

                            sqlitelConnection = new SQLite.SQLiteConnection(SqLiteConnectionString);
                            sqlitelConnection.Open();
                            context = _contextFactory.Invoke(sqlitelConnection, true);
                        }

                        ClearLogLine();
                        // Progress is drawn on one console line, for example "stage. … 120 of
                        // 5000", overwritten on each row.
                        Log(string.IsNullOrEmpty(stageName) ? string.Empty : stageName + ". " + string.Format("Обрабатываем запись {0} из {1}", count, totalCount), true);
                        TEntity newEntity = entityConverter.Invoke(entity);
                        dbSetSelector.Invoke(context).Add(newEntity);
                    }

                    context.SaveChanges();
                    sscContext.Dispose();
                    context.Dispose();

                    Log(string.Empty);

                    GC.Collect();
                }
                catch (Exception ex)
                {
                    Log(string.IsNullOrEmpty(stageName) ? string.Empty : stageName + ". Ошибка: " + ex.Message + ". " + ex.InnerException?.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Same batching as ContextMigrator, but the source is a databaseEntities model created
        /// from a connection string, and its row type differs from the target's. A converter
        /// therefore maps each TBranchEntity to a TEntity.
        /// </summary>
        private class BranchesContextMigrator<TContext>
            where TContext : DbContext
        {
            private Func<DbConnection, bool, TContext> _contextFactory;
            private Func<string, databaseEntities> _branchesContextFactory;

            public BranchesContextMigrator(
                Func<string, databaseEntities> branchesContextFactory,
                Func<DbConnection, bool, TContext> contextFactory)
            {
                _contextFactory = contextFactory;
                _branchesContextFactory = branchesContextFactory;
            }

            /// <summary>
            /// branchSetSelector picks the ObjectSet to read, and the filter is applied to it
            /// before counting. Change detection is turned off only on the target, because the
            /// source is an ObjectContext read with AsNoTracking.
            /// </summary>
            public void Migrate<TBranchEntity, TEntity>(
                    Func<databaseEntities, System.Data.Objects.ObjectSet<TBranchEntity>> branchSetSelector,
                    Func<TContext, IDbSet<TEntity>> dbSetSelector,
                    Func<TBranchEntity, TEntity> entityConverter,
                    string stageName = null,
                    Expression<Func<TBranchEntity, bool>> filter = null)
                where TBranchEntity : class
                where TEntity : class
            {
                try
                {
                    var branchesContext = _branchesContextFactory.Invoke(BranchesConnectionString);
                    var sqlitelConnection = new SQLite.SQLiteConnection(SqLiteConnectionString);
                    sqlitelConnection.Open();
                    var context = _contextFactory.Invoke(sqlitelConnection, false);

                    context.Configuration.AutoDetectChangesEnabled = false;

                    var dbSet = branchSetSelector.Invoke(branchesContext).AsNoTracking();

                    var count = 0;
                    var entities = (filter == null ? dbSet : dbSet.Where(filter));
                    var totalCount = entities.Count();
                    if (totalCount == 0)
                    {
                        Log(string.IsNullOrEmpty(stageName) ? string.Empty : stageName + ": выборка пуста");
                        return;
                    }

                    foreach (var entity in entities)
                    {
                        count++;
                        // Same boundary rule as in ContextMigrator: the triggering row goes into
                        // the fresh context.
                        if (count % RecordsToCommit == 0)
                        {
                            context.SaveChanges();
                            context.Dispose();
                            GC.Collect();

                            sqlitelConnection = new SQLite.SQLiteConnection(SqLiteConnectionString);
                            sqlitelConnection.Open();
                            context = _contextFactory.Invoke(sqlitelConnection, true);
                        }

                        ClearLogLine();
                        Log(string.IsNullOrEmpty(stageName) ? string.Empty : stageName + ". " + string.Format("Обрабатываем запись {0} из {1}", count, totalCount), true);
                        // The converter may read related references of the source row, such as
                        // InstructorsReference, while the source context is still open.
                        TEntity newEntity = entityConverter.Invoke(entity);
                        dbSetSelector.Invoke(context).Add(newEntity);
                    }

                    // The final save stores the rows added since the last boundary. The source
                    // context is disposed after that save.
                    context.SaveChanges();
                    branchesContext.Dispose();
                    context.Dispose();

                    Log(string.Empty);

                    GC.Collect();
                }
                catch (Exception ex)
                {
                    // The error is logged with the inner exception's message when there is one,
                    // then rethrown so the caller stops the run.
                    Log(string.IsNullOrEmpty(stageName) ? string.Empty : stageName + ". Ошибка: " + ex.Message + ". " + ex.InnerException?.Message);
                    throw;
                }
            }
        }
    }

    #endregion
}
