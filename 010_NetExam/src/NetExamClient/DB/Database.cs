/*
 * Serves as the exam client's static data layer: one shared Entity Framework context on a SQLite
 * file, the logged-in instructor, and lazily created services over two separate catalog database
 * files. Ticket and question lookups try the catalog services first and fall back to the SQL
 * tables. Saved answers are tied to question snapshots, so results can still be shown when the
 * source question is gone. The static constructor must finish before any member works, because it
 * opens the context, checks that the catalog files exist, seeds the administrator and reads
 * category ids. Backup writes the user tables into a typed DataSet as XML, and Restore empties and
 * refills those tables inside one transaction, then reopens the shared context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Objects;
using System.Linq;
using System.Linq.Expressions;
using Common;
using NetExam.DataAccess.DB;
using NetExam.DataAccess.DB.Entities;
using NetExamService;
using SharedNetExam;
using Instructor = NetExam.DataAccess.DB.Entities.Instructor;
using Ticket = NetExam.DataAccess.DB.Entities.Ticket;
using CatalogTicket = Dorleria.Utilities.Catalogizer.Data.Ticket;
using Group = NetExam.DataAccess.DB.Entities.Group;
using Student = NetExam.DataAccess.DB.Entities.Student;
using MessageText = Common.NetExam.MessageText;

namespace NetExam.DB
{
    /// <summary>
    /// The class is static, so every caller shares one context, one current user and one pair of
    /// catalog services. If the static constructor stops early or fails, those members keep
    /// whatever state it reached.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// The shared context behind Entity. CreateEntity replaces it, and it stays null if opening
        /// the database failed.
        /// </summary>
        private static NetExamDbContext entity = null;
        /// <summary>
        /// Set by InvalidateUser. Restore looks it up again by id in the new context, because the
        /// old object belongs to the context it discards.
        /// </summary>
        private static Instructor currentUser = null;

        /// <summary>
        /// These values are the student category numbers passed to GetTicketCategoryOrdNum. 7, 8, 9
        /// and 10 map there to ticket ordinals 3, 4, 5 and 6, so DOPOG_Class7 = 10 ends up as
        /// ordinal 6.
        /// </summary>
        public enum e_ticketcategies
        {
            A = 0,
            В = 1,
            DOPOG = 7,
            DOPOG_CISTERN = 8,
            DOPOG_Class1 = 9,
            DOPOG_Class7 = 10
        }

        /// <summary>
        /// The catalog service is opened only on first access to OfficialCatalog. Lazy&lt;T&gt;
        /// with this constructor allows one creation across threads.
        /// </summary>
        private static readonly Lazy<OfficialCatalogService> s_officialCatalog = new Lazy<OfficialCatalogService>(CreateOfficialCatalogService);
        /// <summary>
        /// Building the content service reads OfficialCatalog, so the first touch of CatalogContent
        /// also opens both catalog database files.
        /// </summary>
        private static readonly Lazy<CatalogContentService> s_catalogContent = new Lazy<CatalogContentService>(() => new CatalogContentService(OfficialCatalog));

        private static readonly NLog.ILogger s_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The keys are the test procedures handled as DOPOG. IsDopogProcedure and GetCatalogSource
        /// check only key membership. The value is the category number that GetTicketCategoryOrdNum
        /// turns into a ticket ordinal, for example dopog_class1 → 9 → ordinal 5.
        /// </summary>
        private static readonly Dictionary<e_test_procedures, int> _categoryByProcedureDictionary = new Dictionary<e_test_procedures, int>
        {
            [e_test_procedures.dopog] = (int)e_ticketcategies.DOPOG,
            [e_test_procedures.dopog_cistern] = (int)e_ticketcategies.DOPOG_CISTERN,
            [e_test_procedures.dopog_class1] = (int)e_ticketcategies.DOPOG_Class1,
            [e_test_procedures.dopog_class7] = (int)e_ticketcategies.DOPOG_Class7
        };

        /// <summary>
        /// The old file name. GetSQLiteDatabasePath maps it to DefaultSQLiteDBName in the same
        /// folder.
        /// </summary>
        public const string LegacyDefaultDBName = "database.sdf";
        public const string DefaultSQLiteDBName = "database.sqlite3";
        public const string DefaultDBName = DefaultSQLiteDBName;
        /// <summary>
        /// The nick given to the seeded administrator row created by InvalidateAdmin.
        /// </summary>
        public const string AdminLogin = "admin";

        /// <summary>
        /// Stored in ExamStudent.catalog_source for questions found in the SQL tables. Stored
        /// sources pass through NormalizeCatalogSource, which lower-cases them before comparison,
        /// so this key must stay lower-case.
        /// </summary>
        private const string SqlCatalogSourceKey = "sql";
        /// <summary>
        /// Names of the three tables that are added to the backup DataSet at run time. Backup and
        /// Restore both use these names, so a renamed constant stops older backup files from
        /// restoring their snapshots.
        /// </summary>
        private const string ExamQuestionBackupTableName = "ExamQuestion";
        private const string ExamQuestionAnswersBackupTableName = "ExamQuestionAnswers";
        private const string ExamStudentSnapshotLinksBackupTableName = "ExamStudentSnapshotLinks";

        public static UserTypesEnum UserTypesEnum;

        /// <summary>
        /// Only the extension is checked, case-insensitively. "x.SDF" is true, "x.sqlite3" is
        /// false, and a null or blank path is false.
        /// </summary>
        public static bool IsLegacySqlCompactDatabasePath(string databasePath)
        {
            if (string.IsNullOrWhiteSpace(databasePath))
                return false;

            return string.Equals(System.IO.Path.GetExtension(databasePath), ".sdf", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Traces: "D:\exam\database.sdf" becomes "D:\exam\database.sqlite3", "old.SDF" becomes
        /// "old.sqlite3", and "a.sqlite3" comes back unchanged. A null or blank path is returned as
        /// given.
        /// </summary>
        public static string GetSQLiteDatabasePath(string databasePath)
        {
            if (string.IsNullOrWhiteSpace(databasePath))
                return databasePath;

            string directory = System.IO.Path.GetDirectoryName(databasePath);
            // The default legacy name is matched first, so a bare "database.sdf" with no folder
            // yields just DefaultSQLiteDBName rather than a path joined to an empty directory.
            if (string.Equals(System.IO.Path.GetFileName(databasePath), LegacyDefaultDBName, StringComparison.OrdinalIgnoreCase))
                return string.IsNullOrEmpty(directory) ? DefaultSQLiteDBName : System.IO.Path.Combine(directory, DefaultSQLiteDBName);

            if (!IsLegacySqlCompactDatabasePath(databasePath))
                return databasePath;

            // ChangeExtension swaps only the last extension and keeps the folder and base name.
            return System.IO.Path.ChangeExtension(databasePath, ".sqlite3");
        }

        /// <summary>
        /// Order matters here. CreateEntity must come first because every later step queries
        /// Entity. If a catalog file is missing, shutdown is requested and the constructor returns,
        /// leaving TicketCategories_DOPOG and TicketCategories_DOPOG_cistern as Guid.Empty and the
        /// group formatter unset.
        /// </summary>
        static Database()
        {
            try
            {
                CreateEntity();
                if (!EnsureOfficialCatalogDatabasesExist())
                    return;
                InvalidateAdmin();

                // Ordinals 3 and 4 are the ones GetTicketCategoryOrdNum yields for DOPOG (7) and
                // DOPOG_CISTERN (8). The name appears only in the error message if the row is
                // missing.
                TicketCategories_DOPOG = GetTicketCategoryIdByOrdinal(3, "ОГ. Базовый курс");
                TicketCategories_DOPOG_cistern = GetTicketCategoryIdByOrdinal(4, "ОГ. Цистерны");
                // Runs after the category ids are set, because the formatter compares against
                // TicketCategories_DOPOG.
                ConfigureGroupNameFormatter();
            }
            catch (Exception ex)
            {
                // Any failure above, including a missing ticket category, ends here. The exception
                // is logged, not rethrown, so the type initializer still completes with partial
                // state while the application shuts down.
                s_logger.Error(ex);
                Forms.MsgWindow.Show(MessageText.DBIsNotFound, "", Forms.MsgWindowType.Informaton);
                ((System.Windows.Application)App.Current).Shutdown();
            }
        }

        /// <summary>
        /// FirstOrDefault plus an explicit throw yields a message that names the missing category.
        /// The static constructor's catch turns this into the "database not found" shutdown.
        /// </summary>
        private static Guid GetTicketCategoryIdByOrdinal(int ordinalNum, string name)
        {
            TicketCategory category = Entity.TicketCategories.FirstOrDefault(tc => tc.ordinalNum == ordinalNum);
            if (category == null)
                throw new InvalidOperationException(string.Format("Ticket category '{0}' with ordinalNum {1} was not found.", name, ordinalNum));

            return category.id;
        }

        /// <summary>
        /// Installs a static delegate on Group that builds a group's display name. Only groups
        /// whose category equals TicketCategories_DOPOG get the localized suffix, appended with no
        /// separating space. Other groups keep their bare name because concatenating null adds
        /// nothing.
        /// </summary>
        private static void ConfigureGroupNameFormatter()
        {
            Group.NameCatFormatter = group =>
            {
                if (group == null)
                    return null;

                string dopogSuffix = Language.Instance.Get("GroupContainer.suffix_dopog", "(Опасные грузы)");
                return group.name + (group.TicketCategories_id == TicketCategories_DOPOG ? dopogSuffix : null);
            };
        }

        /// <summary>
        /// Returns false after asking the application to shut down. The caller must check the
        /// result, since Shutdown does not stop the code that is running now.
        /// </summary>
        private static bool EnsureOfficialCatalogDatabasesExist()
        {
            // The array lists every missing file, so one log line names both when neither exists.
            var missingDatabases = GetOfficialCatalogDatabasePaths()
                .Where(path => !System.IO.File.Exists(path))
                .ToArray();

            if (missingDatabases.Length == 0)
                return true;

            s_logger.Error("Official content database files were not found: {0}", string.Join("; ", missingDatabases));
            Forms.MsgWindow.Show(MessageText.DBIsNotFound, "", Forms.MsgWindowType.Informaton);
            ((System.Windows.Application)App.Current).Shutdown();
            return false;
        }

        /// <summary>
        /// Used at startup and again by Restore. On failure it logs, shows a message and requests
        /// shutdown instead of throwing, so callers must be ready for Entity to be null afterwards.
        /// </summary>
        private static void CreateEntity()
        {
            try
            {
                // Clearing the field first means a failed open leaves Entity null instead of
                // pointing at the previous context. The previous context is only dropped here, not
                // disposed.
                entity = null;
                GC.Collect();
                // MigrateDBPathToSQLite runs before SQLiteDBPath is read, in the same order Backup
                // and Restore use, so all three open the same file.
                Settings.ServiceSettings.Current.MigrateDBPathToSQLite();
                var databasePath = Settings.ServiceSettings.Current.SQLiteDBPath;
                s_logger.Info("Loading DB: " + databasePath);
                entity = CreateDataAccessContext(databasePath);
            }
            catch (Exception ex)
            {
                s_logger.Error(ex);
                Forms.MsgWindow.Show(Language.Instance.Get("Database.DBIsNotFound", "Нет подключения к базе данных. Проверьте наличие базы данных в корневом каталоге."), "", Forms.MsgWindowType.Informaton);
                ((System.Windows.Application)App.Current).Shutdown();
            }
        }

        /// <summary>
        /// Each call returns a new context on the full path. A missing folder is created first.
        /// Callers other than CreateEntity own the result and dispose it with using. A blank path
        /// throws ArgumentException.
        /// </summary>
        private static NetExamDbContext CreateDataAccessContext(string databasePath)
        {
            if (string.IsNullOrWhiteSpace(databasePath))
                throw new ArgumentException("SQLite database path is empty.", nameof(databasePath));

            // GetFullPath resolves a relative setting against the process's current directory, not
            // the application folder.
            var fullPath = System.IO.Path.GetFullPath(databasePath);
            var directory = System.IO.Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
                System.IO.Directory.CreateDirectory(directory);

            return new NetExamDbContext(global::Common.Common.GetSqliteConnectionString(fullPath));
        }

        /// <summary>
        /// The factory behind s_officialCatalog. Both catalog files sit next to the user database,
        /// as resolved by GetUserDatabaseDirectory.
        /// </summary>
        private static OfficialCatalogService CreateOfficialCatalogService()
        {
            var gibddPath = GetOfficialCatalogDatabasePath();
            var dopogPath = GetDopogCatalogDatabasePath();
            s_logger.Info("Loading official DB: {0}", gibddPath);
            s_logger.Info("Loading DOPOG DB: {0}", dopogPath);

            return new OfficialCatalogService(gibddPath, dopogPath);
        }

        /// <summary>
        /// Uses DBPath, not SQLiteDBPath. When DBPath has no folder part, for example a bare
        /// "database.sdf", the application base directory is used instead; "D:\exam\database.sdf"
        /// gives "D:\exam".
        /// </summary>
        private static string GetUserDatabaseDirectory()
        {
            var databasePath = Settings.ServiceSettings.Current.DBPath;
            var directory = System.IO.Path.GetDirectoryName(databasePath);
            return string.IsNullOrEmpty(directory) ? AppDomain.CurrentDomain.BaseDirectory : directory;
        }

        private static string GetOfficialCatalogDatabasePath()
        {
            return System.IO.Path.Combine(GetUserDatabaseDirectory(), "officialDb.db");
        }

        private static string GetDopogCatalogDatabasePath()
        {
            return System.IO.Path.Combine(GetUserDatabaseDirectory(), "dopogDb.db");
        }

        /// <summary>
        /// Yields the same two paths CreateOfficialCatalogService opens, in the same order, so the
        /// existence check covers exactly those files.
        /// </summary>
        private static IEnumerable<string> GetOfficialCatalogDatabasePaths()
        {
            yield return GetOfficialCatalogDatabasePath();
            yield return GetDopogCatalogDatabasePath();
        }

        /// <summary>
        /// Each read runs queries. When the School table is empty, a blank row with a new id is
        /// inserted and saved first, so the getter does not return null.
        /// </summary>
        public static School SchoolInfo
        {
            get
            {
                if (!Entity.School.Any())
                {
                    var school = new School();
                    school.id = Guid.NewGuid();
                    Entity.School.AddObject(school);
                    Save();
                }
                // First() takes whichever row the store returns first. The refresh uses
                // ClientWins, so unsaved edits already made to that row in this context are kept
                // rather than replaced by stored values.
                var result = Entity.School.Select(s => s).First();
                Entity.Refresh(RefreshMode.ClientWins, result);
                return result;
            }
        }

        public static IEnumerable<string> DocumentOrganizations
        {
            // Distinct runs in memory after AsEnumerable and yields each non-empty document
            // organisation once, compared with the default ordinal string comparer.
            get { return Entity.Students.Select(s => s.doc_org).Where(s => !string.IsNullOrEmpty(s)).AsEnumerable().Distinct(); }
        }
        public static List<Instructor> Instructors
        {
            // Leaves out the administrator row (UserType -1) and sorts by nick. The result is a
            // fresh list on each read.
            get { return Entity.Instructors.Where(i => i.UserType != -1).OrderBy(u => u.nick).ToList(); }
        }
        public static IQueryable<TicketCategory> TicketCategories
        {
            // The query is deferred, so it runs against Entity each time it is enumerated.
            get { return Entity.TicketCategories.OrderBy(tc => tc.ordinalNum); }
        }
        public static List<Group> GroupsNoAchive 
        {
            // Null when nobody is logged in. Otherwise it lists the non-archived groups linked to
            // the current instructor, sorted by name.
            get { return CurrentUser != null 
                                      ? CurrentUser.InstructorsToGroupsLinks.Where(l => !l.Group.IsArchive).Select(s=>s.Group).OrderBy(g=>g.name).ToList() 
                                      : null; }
        }
        public static IQueryable<Student> Students
        {
            get { return Entity.Students.OrderBy(s => s.lastName).Select(s => s); }
        }
        /// <summary>
        /// Filled by the static constructor and read by the group name formatter. It remains
        /// Guid.Empty if the constructor stopped before setting it.
        /// </summary>
        public static Guid TicketCategories_DOPOG;
        public static Guid TicketCategories_DOPOG_cistern;

        /// <summary>
        /// Makes sure at least one administrator row (UserType -1) exists, creating it with the
        /// AdminLogin nick. It saves straight through Entity.SaveChanges, so the Save timing log is
        /// not written.
        /// </summary>
        private static void InvalidateAdmin()
        {
            if (Entity.Instructors.FirstOrDefault(i => i.UserType == -1) == null)
            {
                Instructor user = new Instructor();
                user.UserType = -1;
                user.id = Guid.NewGuid();
                user.first_name = Language.Instance.Get("UserType.Administrator", "Администратор");
                user.nick = AdminLogin;
                user.password = AdminLogin;
                user.savepasw = 0;
                Entity.Instructors.AddObject(user);
                Entity.SaveChanges();
            }
        }
        /// <summary>
        /// Read-only to callers. Only InvalidateUser and Restore assign the backing field.
        /// </summary>
        public static Instructor CurrentUser 
        { 
            get { return currentUser; }
        }
        /// <summary>
        /// Throws NullReferenceException when nobody is logged in. An administrator login yields
        /// the cast value of -1.
        /// </summary>
        public static UserTypesEnum CurrentUserType
        {
            get
            {
                return (UserTypesEnum) CurrentUser.UserType;
            }
        }
        /// <summary>
        /// First looks for a row with the requested role. If none matches, it accepts an
        /// administrator row with the same nick and password whatever role was chosen, so the admin
        /// can sign in under the teacher or inspector choice. A failed attempt leaves currentUser
        /// null, which logs out any previous user.
        /// </summary>
        public static bool InvalidateUser(string Login, string Password, UserTypesEnum UserType)
        {
            currentUser = Entity.Instructors.Where(i => i.nick == Login && i.password == Password && i.UserType == (int)UserType).FirstOrDefault();
            // Repeats the password comparison in memory with ordinal string equality, so the match
            // does not depend on how the database compares strings.
            if (currentUser != null && currentUser.password != Password) currentUser = null;
            if (currentUser == null)
                currentUser = Entity.Instructors.Where(i => i.nick == Login && i.password == Password && i.UserType == (int)(-1)).FirstOrDefault();
            return currentUser != null;
        }
        /// <summary>
        /// Offers only TypeId 0 and 1. The administrator type (-1) is not listed, and a new list is
        /// built on each read.
        /// </summary>
        public static List<UserType> UserTypes
        {
            get
            {
                List<UserType> result = new List<UserType>
                {
                    new UserType {TypeId = 0, TypeName = Language.Instance.Get("UserType.Teacher", "Преподаватель")},
                    new UserType {TypeId = 1, TypeName = Language.Instance.Get("UserType.Inspector", "Экзаменатор")}
                };
                return result;
            }
        }
        /// <summary>
        /// Position matters to code that uses an index as a category number.
        /// GetTicketCategoryOrdNum sends 0–1 to ticket ordinal 1 and 2–6 to ordinal 2, and
        /// StudentCategories appends entries 7–10 to line up with e_ticketcategies.
        /// </summary>
        public static List<string> StudentCategories_
        {
            get
            {
                List<string> result = new List<string>
                {
                    Language.Instance.Get("StudentCategories.A", "A"),
                    Language.Instance.Get("StudentCategories.B", "B"),
                    Language.Instance.Get("StudentCategories.C", "C"),
                    Language.Instance.Get("StudentCategories.BC", "B, C"),
                    Language.Instance.Get("StudentCategories.D", "D"),
                    Language.Instance.Get("StudentCategories.Tram", "Tm"),
                    Language.Instance.Get("StudentCategories.Trol", "Tb"),
                };
                return result;
            }
        }
        public static List<string> StudentCategories
        {
            get
            {
                // StudentCategories_ builds a new list on each read, so appending here does not
                // change what StudentCategories_ returns.
                List<string> result = StudentCategories_;
                result.Add(Language.Instance.Get("StudentCategories.DOPOG", "Опасные грузы: базовый курс"));
                result.Add(Language.Instance.Get("StudentCategories.DOPOG_CISTERN", "Опасные грузы: спец. курс по перевозке грузов в цистернах"));
                result.Add(Language.Instance.Get("StudentCategories.DOPOG_Class1", "Опасные грузы: спец. курс по перевозке грузов класса 1"));
                result.Add(Language.Instance.Get("StudentCategories.DOPOG_Class7", "Опасные грузы: спец. курс по перевозке грузов класса 7"));
                return result;
            }
        }

        /// <summary>
        /// The shared context used by all static members. It is null if CreateEntity failed, and
        /// Restore replaces it with a new instance.
        /// </summary>
        public static NetExamDbContext Entity
        {
            get { return entity; }
        }

        public static OfficialCatalogService OfficialCatalog
        {
            get { return s_officialCatalog.Value; }
        }

        public static CatalogContentService CatalogContent
        {
            get { return s_catalogContent.Value; }
        }

        /// <summary>
        /// Any exception, including one thrown while the catalog files are being opened, becomes
        /// null. Callers treat that as "no catalog name".
        /// </summary>
        public static string TryGetCatalogQuestionTicketName(Guid questionId)
        {
            try
            {
                return CatalogContent.TryGetQuestionTicketName(questionId);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any failure becomes null, just as a missing ticket does.
        /// </summary>
        public static Guid? TryGetCatalogQuestionTicketId(Guid questionId)
        {
            try
            {
                return CatalogContent.TryGetQuestionTicketId(questionId);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// sourceKey is passed through as given. GetQuestionTicketName passes the raw stored
        /// catalog_source.
        /// </summary>
        public static string TryGetCatalogTicketName(Guid ticketId, string sourceKey)
        {
            try
            {
                return CatalogContent.TryGetTicketName(ticketId, sourceKey);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Checking IsValueCreated avoids opening the catalog files only to close them again.
        /// </summary>
        public static void DisposeOfficialCatalog()
        {
            if (s_officialCatalog.IsValueCreated)
                s_officialCatalog.Value.Dispose();

        }

        /// <summary>
        /// Wraps SaveChanges with begin and end timing log lines. A failure is logged and rethrown
        /// with its original stack, and the finally block logs the elapsed time on both paths.
        /// </summary>
        public static void Save()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            s_logger.Info("BASELINE Database.Save begin");
            try
            {
                Entity.SaveChanges();
            }
            catch (Exception ex)
            {
                s_logger.Error("Database.Save failed: " + ex);
                throw;
            }
            finally
            {
                sw.Stop();
                s_logger.Info("BASELINE Database.Save end. ElapsedMs={0}", sw.ElapsedMilliseconds);
            }
        }
        /// <summary>
        /// Maps student category numbers to ticket category ordinals: 0 and 1 (and any negative) →
        /// 1; 2 to 6 → 2; 7 → 3; 8 → 4; 9 → 5; 10 and above → 6.
        /// </summary>
        private static int GetTicketCategoryOrdNum(int studentCategory)
        {
            return studentCategory <= 1 ? 1
              : studentCategory <= 6 ? 2
              : studentCategory <= 7 ? 3
              : studentCategory <= 8 ? 4
              : studentCategory <= 9 ? 5
              : 6;
        }

        /// <summary>
        /// Single throws unless exactly one category row has that ordinal, so duplicate or missing
        /// ordinals fail here.
        /// </summary>
        private static Guid GetSqlTicketCategoryId(int studentCategory)
        {
            int ticketCategoryOrdNum = GetTicketCategoryOrdNum(studentCategory);
            Guid ticketCategoryId = Entity.TicketCategories
              .Where(tc => tc.ordinalNum == ticketCategoryOrdNum)
              .Single()
              .id;
            return ticketCategoryId;
        }

        /// <summary>
        /// The SQL category id and a list of possible names are both handed to the catalog, which
        /// resolves the matching category pack. The SQL lookup must succeed first, or this throws
        /// before the catalog is asked.
        /// </summary>
        private static Guid GetTicketCategoryId(int studentCategory)
        {
            Guid sqlTicketCategoryId = GetSqlTicketCategoryId(studentCategory);
            return CatalogContent.GetCategoryPack(sqlTicketCategoryId, GetCatalogCategoryPackNameCandidates(studentCategory)).Id;
        }

        /// <summary>
        /// Each list spells one pack name several ways, with different quotes, Latin or Cyrillic
        /// letters, separators and short forms, so the catalog can match whichever spelling it
        /// holds. The default branch cannot be reached because GetTicketCategoryOrdNum returns only
        /// 1 to 6.
        /// </summary>
        private static IEnumerable<string> GetCatalogCategoryPackNameCandidates(int studentCategory)
        {
            switch (GetTicketCategoryOrdNum(studentCategory))
            {
                case 1:
                    return new[] { "Комплект «А» и «В»", "Комплект «A» и «B»", "Комплект А и В", "Комплект A и B", "Комплект АВ", "Комплект AB", "Категории А и В", "Категории A и B", "A/B", "AB", "АВ" };
                case 2:
                    return new[] { "Комплект «C» и «D»", "Комплект C и D", "Комплект CD", "Категории C и D", "C/D", "CD" };
                case 3:
                    return new[] { "ОГ. Базовый курс", "ОГ: Базовый курс", "ОГ Базовый курс", "Опасные грузы: базовый курс", "Базовый курс" };
                case 4:
                    return new[] { "ОГ. Цистерны", "ОГ: Цистерны", "ОГ Цистерны", "Спец. курс по перевозке грузов в цистернах", "Опасные грузы: спец. курс по перевозке грузов в цистернах", "Цистерны" };
                case 5:
                    return new[] { "ОГ. Класс 1", "ОГ: Класс 1", "ОГ Класс 1", "Спец. курс по перевозке грузов класса 1", "ОГ: Спец. курс по перевозке грузов класса 1", "ОГ: Cпец. курс по перевозке грузов класса 1", "Класс 1" };
                case 6:
                    return new[] { "ОГ. Класс 7", "ОГ: Класс 7", "ОГ Класс 7", "Спец. курс по перевозке грузов класса 7", "ОГ: Спец. курс по перевозке грузов класса 7", "ОГ: Cпец. курс по перевозке грузов класса 7", "Радиоактивные материалы", "ОГ. Радиоактивные материалы", "ОГ: Радиоактивные материалы", "Спец. курс по перевозке радиоактивных материалов", "ОГ: Спец. курс по перевозке радиоактивных материалов", "Класс 7" };
                default:
                    throw new InvalidOperationException("Не удалось определить комплект категорий для билета.");
            }
        }

        /// <summary>
        /// DOPOG procedures take one whole catalog ticket; other procedures build a ticket from
        /// blocks. ticketsExclude carries the ids already used in this session. If the catalog path
        /// throws for any reason, the SQL path is tried with the same list.
        /// </summary>
        public static TicketContract GenerateNewTicket(int studentCategory, ref IList<Guid> ticketsExclude, e_test_procedures testProcedure)
        {
            try
            {
                Guid ticketCategoryId = GetTicketCategoryIdByTestProcedure(studentCategory, testProcedure);
                return IsDopogProcedure(studentCategory, testProcedure)
                ? CatalogContent.GenerateTicketContract(ticketCategoryId, ref ticketsExclude)
                : CatalogContent.GenerateTicketContractByBlocks(ticketCategoryId, ref ticketsExclude);
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "Catalog ticket generation failed. Falling back to SQL ticket. Student category: {0}. Test procedure: {1}.", studentCategory, testProcedure);
                return GenerateNewTicketFromSql(studentCategory, ref ticketsExclude, testProcedure);
            }
        }

        /// <summary>
        /// Opens and disposes its own context, so it does not depend on the shared one. A null
        /// exclusion list is replaced with a new list that the caller sees through ref.
        /// </summary>
        private static TicketContract GenerateNewTicketFromSql(int studentCategory, ref IList<Guid> ticketsExclude, e_test_procedures testProcedure)
        {
            if (ticketsExclude == null)
                ticketsExclude = new List<Guid>();

            var result = new TicketContract();
            // Questions are copied into contracts inside the using block, before the context is
            // disposed.
            using (NetExamDbContext entity = CreateDataAccessContext(Settings.ServiceSettings.Current.SQLiteDBPath))
            {
                Guid ticketCategoryId = GetSqlTicketCategoryIdByTestProcedure(studentCategory, testProcedure);
                if (IsDopogProcedure(studentCategory, testProcedure))
                {
                    // For DOPOG, every question of one random ticket is taken in navigation order.
                    Ticket ticket = get_random_ticket(entity, ticketCategoryId, ref ticketsExclude);
                    foreach (Question question in ticket.Questions)
                        result.Questions.Add(QuestionToQuestionContract(question));
                }
                else
                {
                    // Otherwise four random tickets are drawn, and block n takes questions 5n−4 to
                    // 5n from the n-th one, giving 20 questions in block order. Each draw adds its
                    // ticket to the exclusion list, so the four tickets differ from each other.
                    TakeQuestions(result.Questions, get_random_ticket(entity, ticketCategoryId, ref ticketsExclude), 1);
                    TakeQuestions(result.Questions, get_random_ticket(entity, ticketCategoryId, ref ticketsExclude), 2);
                    TakeQuestions(result.Questions, get_random_ticket(entity, ticketCategoryId, ref ticketsExclude), 3);
                    TakeQuestions(result.Questions, get_random_ticket(entity, ticketCategoryId, ref ticketsExclude), 4);
                }
            }
            return result;
        }

        /// <summary>
        /// For DOPOG procedures, the procedure's own category number replaces the student's.
        /// Example: student category 1 with dopog_cistern gives 8, which is ticket ordinal 4. Other
        /// procedures use the student's category.
        /// </summary>
        private static Guid GetTicketCategoryIdByTestProcedure(int studentCategory, e_test_procedures testProcedure)
        {
            return GetTicketCategoryId(IsDopogProcedure(studentCategory, testProcedure)
                ? (int)_categoryByProcedureDictionary[testProcedure]
                : studentCategory);
        }

        private static Guid GetSqlTicketCategoryIdByTestProcedure(int studentCategory, e_test_procedures testProcedure)
        {
            return GetSqlTicketCategoryId(IsDopogProcedure(studentCategory, testProcedure)
                ? (int)_categoryByProcedureDictionary[testProcedure]
                : studentCategory);
        }

        /// <summary>
        /// Only the procedure decides the result; membership in the dictionary means DOPOG.
        /// </summary>
        private static bool IsDopogProcedure(int studentCategory, e_test_procedures testProcedure)
        {
            return _categoryByProcedureDictionary.ContainsKey(testProcedure);
        }

        /// <summary>
        /// Picks one non-archived ticket of the category that is not already excluded, at a random
        /// index, and appends its id to the caller's list. When no ticket qualifies, gen.Next(0)
        /// returns 0 and First() throws InvalidOperationException.
        /// </summary>
        private static Ticket get_random_ticket(NetExamDbContext db, Guid ticketCategoryId, ref IList<Guid> ticketsExclude)
        {
            // A local list copy is what the LINQ-to-Entities query captures for the exclusion
            // test.
            List<Guid> ticketsExcludeLocal = ticketsExclude.ToList();
            List<Ticket> tickets = db.Tickets.Where(t =>
                t.categoryId == ticketCategoryId
                && t.isArchive == false
                && ticketsExcludeLocal.All(te => te != t.id)).ToList();
            Random gen = new Random(new Random().Next(2000));
            int num = gen.Next(tickets.Count);
            Ticket result = tickets.Skip(num).First();
            // Adding to the caller's list is what makes the next draw in the session skip this
            // ticket.
            ticketsExclude.Add(result.id);
            return result;
        }

        /// <summary>
        /// Only InvalidOperationException from the catalog falls back to SQL. Other exceptions
        /// reach the caller.
        /// </summary>
        public static TicketContract GetTicket(NetExamDbContext db, int StudentCategory, Guid ticketId)
        {
            try
            {
                Guid ticketCategoryId = GetTicketCategoryId(StudentCategory);
                return CatalogContent.GetTicketContract(ticketCategoryId, ticketId);
            }
            catch (InvalidOperationException ex)
            {
                s_logger.Warn(ex, "Catalog ticket was not found. Falling back to SQL ticket.");
            }

            return GetSqlTicket(db, StudentCategory, ticketId);
        }

        /// <summary>
        /// ticket.categoryId is passed to the catalog as the pack id. This works for tickets built
        /// by CreateCatalogTicketProjection, which stores the pack id in that field.
        /// </summary>
        public static TicketContract GetTicket(NetExamDbContext db, int studentCategory, Ticket ticket)
        {
            if (ticket == null)
                throw new ArgumentNullException(nameof(ticket));

            try
            {
                return CatalogContent.GetTicketContract(ticket.categoryId, ticket.id);
            }
            catch (InvalidOperationException ex)
            {
                s_logger.Warn(ex, "Catalog ticket selected in UI was not found. Falling back to SQL ticket.");
            }

            return GetSqlTicket(db, studentCategory, ticket.id);
        }

        /// <summary>
        /// First throws InvalidOperationException when the ticket is missing, archived or in
        /// another category. Questions are copied in navigation order, not by number.
        /// </summary>
        private static TicketContract GetSqlTicket(NetExamDbContext db, int StudentCategory, Guid ticketId)
        {
            TicketContract result = new TicketContract();
            Guid ticketCategoryId = GetSqlTicketCategoryId(StudentCategory);
            Ticket ticket = db.Tickets.Where(t => t.categoryId == ticketCategoryId && t.isArchive == false && ticketId == t.id).First();

            foreach (Question question in ticket.Questions)
                result.Questions.Add(QuestionToQuestionContract(question));

            return result;
        }

        /// <summary>
        /// Lecture is not a key in _categoryByProcedureDictionary, so this overload uses the
        /// student's own category.
        /// </summary>
        public static List<Ticket> GetTicketByCategory(NetExamDbContext db, int StudentCategory)
        {
            return GetTicketByCategory(db, StudentCategory, e_test_procedures.lecture);
        }

        /// <summary>
        /// Catalog tickets are turned into Ticket entities that are not added to any context. Any
        /// catalog failure is logged and the SQL tickets are returned instead.
        /// </summary>
        public static List<Ticket> GetTicketByCategory(NetExamDbContext db, int studentCategory, e_test_procedures testProcedure)
        {
            try
            {
                Guid ticketCategoryId = GetTicketCategoryIdByTestProcedure(studentCategory, testProcedure);
                return CatalogContent.GetTickets(ticketCategoryId).Select(ticket => CreateCatalogTicketProjection(ticket, ticketCategoryId)).ToList();
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "Catalog tickets were not resolved. Falling back to SQL tickets.");
            }

            return GetSqlTicketByCategory(db, studentCategory, testProcedure);
        }

        private static List<Ticket> GetSqlTicketByCategory(NetExamDbContext db, int StudentCategory)
        {
            return GetSqlTicketByCategory(db, StudentCategory, e_test_procedures.lecture);
        }

        private static List<Ticket> GetSqlTicketByCategory(NetExamDbContext db, int StudentCategory, e_test_procedures testProcedure)
        {
            Guid ticketCategoryId = GetSqlTicketCategoryIdByTestProcedure(StudentCategory, testProcedure);
            return db.Tickets.Where(t => t.categoryId == ticketCategoryId && t.isArchive == false).ToList();
        }

        /// <summary>
        /// The catalog pack id goes into categoryId, which GetTicket(db, int, Ticket) relies on
        /// when the ticket is chosen again. TestKind is always lecture.
        /// </summary>
        private static Ticket CreateCatalogTicketProjection(CatalogTicket ticket, Guid categoryPackId)
        {
            var projection = Ticket.CreateTicket(ticket.Id, ticket.Name, categoryPackId, true, false);
            projection.TestKind = (int)e_test_procedures.lecture;
            return projection;
        }

        /// <summary>
        /// Block n covers question numbers 5n−4 to 5n. Stored OriginalNum is zero-based, so
        /// questNum 11 matches OriginalNum 10. An unknown block, or a missing or archived question,
        /// throws, and GenerateNewTicketFromSql does not catch it.
        /// </summary>
        private static void TakeQuestions(System.Collections.ObjectModel.ObservableCollection<QuestionContract> result, Ticket ticket, int blockNum)
        {
            int firstQuestionNum = 0;
            int lastQuestionNum = 0;
            switch (blockNum)
            {
                case 1:
                    {
                        firstQuestionNum = 1;
                        lastQuestionNum = 5;
                    }
                    break;
                case 2:
                    {
                        firstQuestionNum = 6;
                        lastQuestionNum = 10;
                    }
                    break;
                case 3:
                    {
                        firstQuestionNum = 11;
                        lastQuestionNum = 15;
                    }
                    break;
                case 4:
                    {
                        firstQuestionNum = 16;
                        lastQuestionNum = 20;
                    }
                    break;
                default:
                    throw new Exception(Language.Instance.Get("Database.WrongBlock", "TakeQuestions - Не верно задан блок!"));
            }

            for (int questNum = firstQuestionNum; questNum <= lastQuestionNum; questNum++)
            {
                Question currQuest = ticket.Questions
                                .Where(q => q.OriginalNum == questNum - 1 && q.isArchive == false)
                                .FirstOrDefault();
                if (currQuest == null)
                    throw new Exception(string.Format(Language.Instance.Get("Database.QuestionNotFound", "Вопрос с номером {0} не существует"), questNum));

                QuestionContract qc = QuestionToQuestionContract(currQuest);
                result.Add(qc);
            }
        }

        /// <summary>
        /// Num is OriginalNum plus one, and a null OriginalNum gives 1. Answers are copied in
        /// ordinalNumber order with their text trimmed. Image fields are set only when the question
        /// has an image.
        /// </summary>
        public static QuestionContract QuestionToQuestionContract(Question quest)
        {
            QuestionContract q = new QuestionContract();
            q.ID = quest.id;
            q.QuestionText = quest.text;
            q.Comments = quest.comments;
            q.Num = (quest.OriginalNum ?? 0) + 1;

            if (quest.Image != null)
            {
                q.Image = quest.Image.smallImage;
                q.BigImage = quest.Image.bigImage;
            }

            foreach (Answer item in quest.Answers.OrderBy(a => a.ordinalNumber))
            {
                AnswerContract answerContract = new AnswerContract();
                answerContract.QuestionID = quest.id;
                answerContract.Num = item.ordinalNumber;
                answerContract.IsCurrect = item.isCorrect;
                answerContract.AnswerText = item.text.Trim();

                q.Answers.Add(answerContract);
            }
            return q;
        }

        /// <summary>
        /// Collects the SQL question (skipped for catalog sources) and the snapshot, then resolves
        /// them in source order.
        /// </summary>
        public static QuestionContract ResolveQuestionContract(ExamStudent examStudent)
        {
            if (examStudent == null)
                throw new ArgumentNullException(nameof(examStudent));

            return ResolveQuestionContract(examStudent.question_id, examStudent.catalog_source, TryGetSqlQuestion(examStudent), TryGetExamQuestionSnapshot(examStudent));
        }

        /// <summary>
        /// Resolves the question, ticket id and ticket name in one pass. The snapshot's OriginalNum
        /// is passed through so ResolvedExamStudentQuestion can group questions by position.
        /// </summary>
        public static ResolvedExamStudentQuestion ResolveExamStudentQuestion(ExamStudent examStudent)
        {
            if (examStudent == null)
                throw new ArgumentNullException(nameof(examStudent));

            ExamQuestion examQuestion = TryGetExamQuestionSnapshot(examStudent);
            Question sqlQuestion = TryGetSqlQuestion(examStudent);
            QuestionContract question = ResolveQuestionContract(examStudent.question_id, examStudent.catalog_source, sqlQuestion, examQuestion);
            Guid? ticketId = GetQuestionTicketId(sqlQuestion, examQuestion, examStudent.question_id, examStudent.catalog_source);

            return new ResolvedExamStudentQuestion(
                examStudent,
                question,
                ticketId,
                GetQuestionTicketName(sqlQuestion, ticketId, examStudent.question_id, examStudent.catalog_source),
                examQuestion == null ? (int?)null : examQuestion.OriginalNum);
        }

        /// <summary>
        /// Immutable result of ResolveExamStudentQuestion. Its constructor is internal, so outside
        /// code cannot build one.
        /// </summary>
        public sealed class ResolvedExamStudentQuestion
        {
            /// <summary>
            /// Five fixed ids stand in for ticket groups when a question has no known ticket. One
            /// id covers each run of five question positions.
            /// </summary>
            private static readonly Guid[] s_fallbackTicketGroupIds = new[]
            {
                new Guid("B3F1A7F2-6CE8-49FD-98F0-2F50F8F4F101"),
                new Guid("B3F1A7F2-6CE8-49FD-98F0-2F50F8F4F102"),
                new Guid("B3F1A7F2-6CE8-49FD-98F0-2F50F8F4F103"),
                new Guid("B3F1A7F2-6CE8-49FD-98F0-2F50F8F4F104"),
                new Guid("B3F1A7F2-6CE8-49FD-98F0-2F50F8F4F105")
            };

            internal ResolvedExamStudentQuestion(ExamStudent examStudent, QuestionContract question, Guid? ticketId, string ticketName, int? originalNum)
            {
                ExamStudent = examStudent;
                Question = question;
                TicketId = ticketId;
                TicketName = ticketName;
                OriginalNumValue = originalNum;
            }

            public ExamStudent ExamStudent { get; private set; }
            public QuestionContract Question { get; private set; }
            public Guid QuestionId { get { return ExamStudent.question_id; } }
            /// <summary>
            /// The ?? operator binds looser than the minus, so the snapshot number is used as
            /// stored. Without one the value is Question.Num − 1, or −1 without a question, and the
            /// result is clamped to at least 0. Example: no snapshot and Num 7 gives 6.
            /// </summary>
            public int OriginalNum { get { return Math.Max(OriginalNumValue ?? (Question == null ? 0 : Question.Num) - 1, 0); } }
            public Guid? TicketId { get; private set; }
            public string TicketName { get; private set; }
            private int? OriginalNumValue { get; set; }

            public Guid TicketGroupId
            {
                get
                {
                    if (TicketId != null)
                        return TicketId.Value;

                    // Position / 5 picks a fallback id, clamped to 0–4. Example: OriginalNum 12
                    // gives index 2; 27 gives 5, clamped to 4.
                    int fallbackIndex = Math.Max(0, Math.Min(s_fallbackTicketGroupIds.Length - 1, OriginalNum / 5));
                    return s_fallbackTicketGroupIds[fallbackIndex];
                }
            }
        }

        /// <summary>
        /// Two rows are equal when they share question_id. Distinct therefore keeps only the first
        /// row for each question, so a repeated question counts once in ExamIsCorrect.
        /// </summary>
        internal class ExamAnswerEqualityComparer : IEqualityComparer<DatabaseDataSet.ExamStudentsRow>
        {
            public bool Equals(DatabaseDataSet.ExamStudentsRow x, DatabaseDataSet.ExamStudentsRow y)
            {
                return x.question_id.Equals(y.question_id);
            }

            public int GetHashCode(DatabaseDataSet.ExamStudentsRow obj)
            {
                return obj.question_id.GetHashCode();
            }
        }

        public static string GetCorrectAnswerNumbers(ExamStudent examStudent)
        {
            return GetCorrectAnswerNumbers(ResolveExamStudentQuestion(examStudent).Question);
        }

        /// <summary>
        /// Returns the correct answers' Num + 1 in ascending order, joined by commas. Example: Nums
        /// 0 and 2 correct gives "1,3". A null contract or null answers gives an empty string.
        /// </summary>
        public static string GetCorrectAnswerNumbers(QuestionContract questionContract)
        {
            if (questionContract == null || questionContract.Answers == null)
                return string.Empty;

            return string.Join(",", questionContract.Answers
                .Where(a => a.IsCurrect)
                .OrderBy(a => a.Num)
                .Select(a => (a.Num + 1).ToString(System.Globalization.CultureInfo.InvariantCulture))
                .ToArray());
        }

        /// <summary>
        /// Each comma-separated number is compared straight to Num with no +1 shift, matching the
        /// raw Num values GetAnswerNumber stores. Example: "0,2" marks Num 0 and Num 2. Unparsable
        /// parts and numbers with no matching answer are skipped, and flags already set are not
        /// cleared.
        /// </summary>
        public static void ApplyUserAnswers(QuestionContract questionContract, string answerNumber)
        {
            if (questionContract == null || questionContract.Answers == null || string.IsNullOrEmpty(answerNumber))
                return;

            foreach (string part in answerNumber.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries))
            {
                int answerNum;
                if (!int.TryParse(part, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out answerNum))
                    continue;

                AnswerContract answerContract = questionContract.Answers.FirstOrDefault(a => a.Num == answerNum);
                if (answerContract != null)
                    answerContract.IsUserSelected = true;
            }
        }

        /// <summary>
        /// Sources are tried in GetQuestionResolveOrder's order and the first non-null contract
        /// wins. If none yields one, a placeholder with Num 0 is returned instead of null.
        /// </summary>
        public static QuestionContract ResolveQuestionContract(Guid questionId, string catalogSource = null, Question sqlQuestion = null, ExamQuestion snapshotQuestion = null)
        {
            foreach (string sourceKey in GetQuestionResolveOrder(catalogSource))
            {
                QuestionContract result = TryResolveQuestionContract(questionId, sourceKey, sqlQuestion, snapshotQuestion);
                if (result != null)
                    return result;
            }

            return CreateMissingQuestionContract(questionId);
        }

        /// <summary>
        /// The stored source comes first, then SQL, then the snapshot. The SQL source skips both
        /// catalogs. An empty or unknown source tries both catalogs before SQL and the snapshot.
        /// Matching uses the trimmed, lower-cased value.
        /// </summary>
        private static IEnumerable<string> GetQuestionResolveOrder(string catalogSource)
        {
            string normalizedSource = NormalizeCatalogSource(catalogSource);
            if (normalizedSource == OfficialCatalogService.GibddSource)
            {
                yield return OfficialCatalogService.GibddSource;
                yield return SqlCatalogSourceKey;
                yield return "snapshot";
            }
            else if (normalizedSource == OfficialCatalogService.DopogSource)
            {
                yield return OfficialCatalogService.DopogSource;
                yield return SqlCatalogSourceKey;
                yield return "snapshot";
            }
            else if (normalizedSource == SqlCatalogSourceKey)
            {
                yield return SqlCatalogSourceKey;
                yield return "snapshot";
            }
            else
            {
                yield return OfficialCatalogService.GibddSource;
                yield return OfficialCatalogService.DopogSource;
                yield return SqlCatalogSourceKey;
                yield return "snapshot";
            }
        }

        /// <summary>
        /// An unknown key returns null, so the loop moves on to the next source.
        /// </summary>
        private static QuestionContract TryResolveQuestionContract(Guid questionId, string sourceKey, Question sqlQuestion, ExamQuestion snapshotQuestion)
        {
            if (sourceKey == OfficialCatalogService.GibddSource || sourceKey == OfficialCatalogService.DopogSource)
                return TryResolveCatalogQuestionContract(questionId, sourceKey);

            if (sourceKey == SqlCatalogSourceKey)
                return TryResolveSqlQuestionContract(questionId, sqlQuestion);

            if (sourceKey == "snapshot")
                return TryResolveSnapshotQuestionContract(questionId, snapshotQuestion);

            return null;
        }

        /// <summary>
        /// Any catalog exception is logged and treated as "not found", so resolution continues with
        /// the next source.
        /// </summary>
        private static QuestionContract TryResolveCatalogQuestionContract(Guid questionId, string sourceKey)
        {
            try
            {
                return CatalogContent.TryGetQuestionContract(questionId, sourceKey);
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "Catalog question was not resolved. Source: {0}. Question id: {1}.", sourceKey, questionId);
                return null;
            }
        }

        private static QuestionContract TryResolveSqlQuestionContract(Guid questionId, Question sqlQuestion)
        {
            try
            {
                // The question already loaded by the caller is preferred; otherwise the shared
                // context is queried by id.
                Question question = sqlQuestion ?? Entity.Questions.FirstOrDefault(q => q.id == questionId);
                return question == null ? null : QuestionToQuestionContract(question);
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "SQL question was not resolved. Question id: {0}.", questionId);
                return null;
            }
        }

        private static QuestionContract TryResolveSnapshotQuestionContract(Guid questionId, ExamQuestion snapshotQuestion)
        {
            try
            {
                // Without a given snapshot, the newest one for the original question id is used,
                // the same one GetOrCreateExamQuestionSnapshot reuses when saving.
                ExamQuestion question = snapshotQuestion
                    ?? Entity.ExamQuestion
                    .Where(eq => eq.OriginalQuestionId == questionId)
                    .OrderByDescending(eq => eq.CreationTime)
                    .FirstOrDefault();
                return question == null ? null : ExamQuestionToQuestionContract(question);
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "Snapshot question was not resolved. Question id: {0}.", questionId);
                return null;
            }
        }

        /// <summary>
        /// An exception raised while reading the navigation property is logged and yields null, so
        /// the snapshot source is simply skipped.
        /// </summary>
        private static ExamQuestion TryGetExamQuestionSnapshot(ExamStudent examStudent)
        {
            try
            {
                return examStudent.ExamQuestion;
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "ExamStudent snapshot navigation was not resolved. ExamStudent id: {0}.", examStudent.id);
                return null;
            }
        }

        /// <summary>
        /// Catalog-sourced rows skip SQL entirely. Otherwise the navigation property is tried, then
        /// a query by question_id. Each step catches its own failure, so a failing navigation still
        /// leads to the query.
        /// </summary>
        private static Question TryGetSqlQuestion(ExamStudent examStudent)
        {
            if (IsCatalogSource(examStudent.catalog_source))
                return null;

            try
            {
                Question question = examStudent.Question;
                if (question != null)
                    return question;
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "ExamStudent SQL question navigation was not resolved. ExamStudent id: {0}.", examStudent.id);
            }

            try
            {
                return Entity.Questions.FirstOrDefault(q => q.id == examStudent.question_id);
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "ExamStudent SQL question query was not resolved. ExamStudent id: {0}. Question id: {1}.", examStudent.id, examStudent.question_id);
                return null;
            }
        }

        /// <summary>
        /// Priority: the SQL question's ticket, then the snapshot's ticket, then a catalog lookup
        /// when the source is a catalog. Otherwise null.
        /// </summary>
        private static Guid? GetQuestionTicketId(Question sqlQuestion, ExamQuestion snapshotQuestion, Guid questionId, string catalogSource)
        {
            if (sqlQuestion != null && sqlQuestion.ticket_id != null)
                return sqlQuestion.ticket_id.Value;

            if (snapshotQuestion != null && snapshotQuestion.Ticket_id != null)
                return snapshotQuestion.Ticket_id.Value;

            return IsCatalogSource(catalogSource)
                ? TryGetCatalogQuestionTicketId(questionId)
                : (Guid?)null;
        }

        /// <summary>
        /// Priority: the SQL question's ticket name; for catalog sources, the catalog by question
        /// and then by ticket id; finally the SQL Tickets table by id. Any exception gives null.
        /// </summary>
        private static string GetQuestionTicketName(Question sqlQuestion, Guid? ticketId, Guid questionId, string catalogSource)
        {
            try
            {
                if (sqlQuestion != null && sqlQuestion.Ticket != null)
                    return sqlQuestion.Ticket.name;

                if (IsCatalogSource(catalogSource))
                {
                    string result = TryGetCatalogQuestionTicketName(questionId);
                    if (!string.IsNullOrEmpty(result))
                        return result;

                    if (ticketId != null)
                    {
                        result = TryGetCatalogTicketName(ticketId.Value, catalogSource);
                        if (!string.IsNullOrEmpty(result))
                            return result;
                    }
                }

                if (ticketId != null)
                {
                    Ticket ticket = Entity.Tickets.FirstOrDefault(t => t.id == ticketId.Value);
                    return ticket == null ? null : ticket.name;
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "Question ticket name was not resolved. Ticket id: {0}. Catalog source: {1}.", ticketId, catalogSource);
            }

            return null;
        }

        /// <summary>
        /// The contract takes the original question id, not the snapshot id, so it matches
        /// contracts built from other sources. Num uses the same +1 rule as
        /// QuestionToQuestionContract, and no image is carried.
        /// </summary>
        private static QuestionContract ExamQuestionToQuestionContract(ExamQuestion question)
        {
            QuestionContract result = new QuestionContract
            {
                ID = question.OriginalQuestionId,
                QuestionText = question.Text,
                Comments = question.Comments,
                Num = (question.OriginalNum ?? 0) + 1
            };

            foreach (AnswerContract answer in GetExamQuestionSnapshotAnswers(question))
                result.Answers.Add(answer);

            return result;
        }

        /// <summary>
        /// Num 0 marks the placeholder. ResolvedExamStudentQuestion then places it at position 0
        /// unless a snapshot says otherwise.
        /// </summary>
        private static QuestionContract CreateMissingQuestionContract(Guid questionId)
        {
            return new QuestionContract
            {
                ID = questionId,
                QuestionText = "Вопрос не найден.",
                Comments = string.Format("Идентификатор вопроса: {0}", questionId),
                Num = 0
            };
        }

        /// <summary>
        /// Blank becomes null; anything else is trimmed and lower-cased. Example: " SQL " becomes
        /// "sql".
        /// </summary>
        private static string NormalizeCatalogSource(string catalogSource)
        {
            return string.IsNullOrWhiteSpace(catalogSource)
                ? null
                : catalogSource.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// True only for the two catalog source constants after normalizing, so "sql", null and
        /// unknown values are false.
        /// </summary>
        private static bool IsCatalogSource(string catalogSource)
        {
            string normalizedSource = NormalizeCatalogSource(catalogSource);
            return normalizedSource == OfficialCatalogService.GibddSource
                || normalizedSource == OfficialCatalogService.DopogSource;
        }

        /// <summary>
        /// Students with no ExamStudents row whose exam passes MainWindow.ExamIsCorrect for them
        /// with the argument 1. The query is deferred and runs against Entity when enumerated.
        /// </summary>
        internal static IQueryable<Student> StudentsNoCorrectExam
        {
            get
            {
                return Entity.Students.Where(s => !Entity.ExamStudents.Any(
                                                            es => es.Student.id == s.id
                                                            && MainWindow.ExamIsCorrect(es.Exam, s, 1)));
            }
        }

        /// <summary>
        /// The next attempt number is the highest saved testing_num for this student and exam plus
        /// one, or 1 when none exist. Example: saved attempts 1 and 2 give 3. The query reads the
        /// database, so rows added but not yet saved are not counted.
        /// </summary>
        internal static int ComputeTestingNum(Controls.Lessons.Lesson lesson, Exam exam)
        {
            var studentTestingList =
                Entity.ExamStudents.Where(s => s.Student.id == lesson.Student.id 
                                        && s.Exam.id == exam.id);
            int num = studentTestingList.Any() 
                ? studentTestingList.Max(s => s.testing_num) + 1
                : 1;
            return num;
        }

        /// <summary>
        /// Locking the client keeps its ticket and active blocks from changing while rows are
        /// built. All rows share one attempt number. Main ticket rows get isBonus false,
        /// active-block rows get isBonus true. Nothing is saved here; the caller must call Save.
        /// </summary>
        internal static void LessonSave(Controls.Lessons.Lesson lesson, Exam exam)
        {
            var client = lesson.Client;
            lock (client)
            {
                int testingNum = ComputeTestingNum(lesson, exam);
                if (client.Ticket != null)
                {
                    foreach (QuestionContract item in client.Ticket.Questions)
                    {
                        ExamStudent studentExam = new ExamStudent();
                        studentExam.id = Guid.NewGuid();
                        studentExam.Exam = exam;
                        FillExamStudentQuestion(studentExam, item, exam);
                        studentExam.Student = lesson.Student;
                        studentExam.isBonus = false;
                        studentExam.isCorrect = item.IsAnswersCurrected;
                        studentExam.answerNumber = GetAnswerNumber(item);
                        studentExam.testing_num = testingNum;
                        exam.ExamStudents.Add(studentExam);
                    }
                }

                if (lesson.Client.TicketActiveBlocks != null)
                {
                    foreach (QuestionContract item in client.TicketActiveBlocks)
                    {
                        ExamStudent studentExam = new ExamStudent();
                        studentExam.id = Guid.NewGuid();
                        studentExam.Exam = exam;
                        FillExamStudentQuestion(studentExam, item, exam);
                        studentExam.Student = lesson.Student;
                        studentExam.isBonus = true;
                        studentExam.isCorrect = item.IsAnswersCurrected;
                        studentExam.answerNumber = GetAnswerNumber(item);
                        studentExam.testing_num = testingNum;
                        exam.ExamStudents.Add(studentExam);
                    }
                }
            }
        }

        /// <summary>
        /// A question found in SQL is linked directly and marked with the SQL source. Otherwise the
        /// source comes from the exam's procedure, and the ticket id is asked of the catalog. The
        /// snapshot is attached in both cases.
        /// </summary>
        private static void FillExamStudentQuestion(ExamStudent studentExam, QuestionContract question, Exam exam)
        {
            studentExam.question_id = question.ID;
            Question sqlQuestion = Entity.Questions.FirstOrDefault(qq => qq.id == question.ID);
            if (sqlQuestion != null)
                studentExam.Question = sqlQuestion;

            string catalogSource = sqlQuestion == null ? GetCatalogSource(exam) : SqlCatalogSourceKey;
            Guid? ticketId = sqlQuestion != null && sqlQuestion.ticket_id != null
                ? sqlQuestion.ticket_id.Value
                : IsCatalogSource(catalogSource)
                    ? TryGetCatalogQuestionTicketId(question.ID)
                    : (Guid?)null;

            studentExam.catalog_source = catalogSource;
            studentExam.ExamQuestion = GetOrCreateExamQuestionSnapshot(question, ticketId);
        }

        /// <summary>
        /// metodik is cast to e_test_procedures. DOPOG procedures give
        /// OfficialCatalogService.DopogSource; any other value, including unknown numbers, gives
        /// GibddSource.
        /// </summary>
        private static string GetCatalogSource(Exam exam)
        {
            e_test_procedures testProcedure = (e_test_procedures)exam.metodik;
            return _categoryByProcedureDictionary.ContainsKey(testProcedure)
                ? OfficialCatalogService.DopogSource
                : OfficialCatalogService.GibddSource;
        }

        /// <summary>
        /// Reuses the newest snapshot for the same original question, filling in a missing ticket
        /// id and missing answers. A new snapshot caps text at 1024 and comments at 4000
        /// characters. OriginalNum is Num − 1, so Num 7 gives 6, and null when Num ≤ 0 as for the
        /// placeholder. It is only added to the context, not saved.
        /// </summary>
        private static ExamQuestion GetOrCreateExamQuestionSnapshot(QuestionContract question, Guid? ticketId)
        {
            // The query reads stored rows, so a snapshot added earlier in the same unsaved batch
            // is not found here.
            ExamQuestion snapshot = Entity.ExamQuestion
                .Where(eq => eq.OriginalQuestionId == question.ID)
                .OrderByDescending(eq => eq.CreationTime)
                .FirstOrDefault();
            if (snapshot != null)
            {
                ApplyExamQuestionTicketId(snapshot, ticketId);
                EnsureExamQuestionSnapshotAnswers(snapshot, question);
                return snapshot;
            }

            snapshot = new ExamQuestion
            {
                id = Guid.NewGuid(),
                Text = LimitLength(question.QuestionText ?? string.Empty, 1024),
                IsReadOnly = true,
                Comments = LimitLength(question.Comments, 4000),
                Ticket_id = ticketId,
                OriginalNum = question.Num <= 0 ? (int?)null : question.Num - 1,
                CreationTime = DateTime.Now,
                OriginalQuestionId = question.ID
            };
            Entity.ExamQuestion.AddObject(snapshot);
            EnsureExamQuestionSnapshotAnswers(snapshot, question);
            return snapshot;
        }

        /// <summary>
        /// A snapshot's ticket is set once: an existing Ticket_id is never overwritten, and a null
        /// ticketId changes nothing.
        /// </summary>
        private static void ApplyExamQuestionTicketId(ExamQuestion examQuestion, Guid? ticketId)
        {
            if (examQuestion == null || ticketId == null || examQuestion.Ticket_id != null)
                return;

            examQuestion.Ticket_id = ticketId.Value;
        }

        /// <summary>
        /// Answer rows are written only when the snapshot has none stored yet. The check queries
        /// the database, so rows added earlier in the same unsaved batch are not counted. Failures
        /// are logged rather than thrown, so the exam row itself can still be saved.
        /// </summary>
        private static void EnsureExamQuestionSnapshotAnswers(ExamQuestion examQuestion, QuestionContract question)
        {
            if (examQuestion == null || question == null || question.Answers == null || !question.Answers.Any())
                return;

            try
            {
                if (ExamQuestionSnapshotAnswersExist(examQuestion.id))
                    return;

                foreach (AnswerContract answer in question.Answers.OrderBy(a => a.Num))
                    InsertExamQuestionSnapshotAnswer(examQuestion.id, answer);
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "Exam question answer snapshot was not saved. ExamQuestion id: {0}. Question id: {1}.", examQuestion.id, question.ID);
            }
        }

        private static bool ExamQuestionSnapshotAnswersExist(Guid examQuestionId)
        {
            return Entity.ExamQuestionAnswers.Any(a => a.ExamQuestionId == examQuestionId);
        }

        private static void InsertExamQuestionSnapshotAnswer(Guid examQuestionId, AnswerContract answer)
        {
            Entity.ExamQuestionAnswers.AddObject(new ExamQuestionAnswer
            {
                id = Guid.NewGuid(),
                ExamQuestionId = examQuestionId,
                ordinalNumber = answer.Num,
                text = LimitLength(answer.AnswerText ?? string.Empty, 4000),
                isCorrect = answer.IsCurrect
            });
        }

        /// <summary>
        /// Returns the snapshot's answers in ordinalNumber order, tagged with the original question
        /// id. A null snapshot or a failing query gives an empty list.
        /// </summary>
        private static List<AnswerContract> GetExamQuestionSnapshotAnswers(ExamQuestion question)
        {
            List<AnswerContract> result = new List<AnswerContract>();
            if (question == null)
                return result;

            try
            {
                List<ExamQuestionAnswer> answers = Entity.ExamQuestionAnswers
                    .Where(a => a.ExamQuestionId == question.id)
                    .OrderBy(a => a.ordinalNumber)
                    .ToList();

                foreach (ExamQuestionAnswer answer in answers)
                {
                    result.Add(new AnswerContract
                    {
                        QuestionID = question.OriginalQuestionId,
                        Num = answer.ordinalNumber,
                        AnswerText = answer.text,
                        IsCurrect = answer.isCorrect
                    });
                }
            }
            catch (Exception ex)
            {
                s_logger.Warn(ex, "Exam question answer snapshot was not resolved. ExamQuestion id: {0}.", question.id);
            }

            return result;
        }

        /// <summary>
        /// Joins the Num values the user selected, as raw values without the +1 that
        /// GetCorrectAnswerNumbers adds, and caps the text at 100 characters. Example: Nums 1 and 3
        /// selected gives "1,3".
        /// </summary>
        private static string GetAnswerNumber(QuestionContract question)
        {
            return LimitLength(string.Join(",", question.Answers
                .Where(a => a.IsUserSelected)
                .Select(a => a.Num.ToString())
                .ToArray()), 100);
        }

        /// <summary>
        /// Null and short strings come back unchanged. Longer ones are cut, so 1030 characters with
        /// a limit of 1024 keeps the first 1024.
        /// </summary>
        private static string LimitLength(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
                return value;

            return value.Substring(0, maxLength);
        }

        /// <summary>
        /// Adds the three snapshot tables when absent. Restore calls this before ReadXml, so
        /// snapshot rows in the file have tables with the right columns to load into.
        /// </summary>
        private static void EnsureSnapshotBackupTables(DataSet dataSet)
        {
            EnsureExamQuestionBackupTable(dataSet);
            EnsureExamQuestionAnswersBackupTable(dataSet);
            EnsureExamStudentSnapshotLinksBackupTable(dataSet);
        }

        /// <summary>
        /// These column names must match those written in FillSnapshotBackupTables and read in
        /// RestoreExamQuestion.
        /// </summary>
        private static DataTable EnsureExamQuestionBackupTable(DataSet dataSet)
        {
            if (dataSet.Tables.Contains(ExamQuestionBackupTableName))
                return dataSet.Tables[ExamQuestionBackupTableName];

            DataTable table = new DataTable(ExamQuestionBackupTableName);
            table.Columns.Add("id", typeof(Guid));
            table.Columns.Add("Text", typeof(string));
            table.Columns.Add("IsReadOnly", typeof(bool));
            table.Columns.Add("CategoryId", typeof(Guid));
            table.Columns.Add("ImageId", typeof(Guid));
            table.Columns.Add("Comments", typeof(string));
            table.Columns.Add("Ticket_id", typeof(Guid));
            table.Columns.Add("OriginalNum", typeof(int));
            table.Columns.Add("CreationTime", typeof(DateTime));
            table.Columns.Add("OriginalQuestionId", typeof(Guid));
            dataSet.Tables.Add(table);
            return table;
        }

        private static DataTable EnsureExamQuestionAnswersBackupTable(DataSet dataSet)
        {
            if (dataSet.Tables.Contains(ExamQuestionAnswersBackupTableName))
                return dataSet.Tables[ExamQuestionAnswersBackupTableName];

            DataTable table = new DataTable(ExamQuestionAnswersBackupTableName);
            table.Columns.Add("id", typeof(Guid));
            table.Columns.Add("ExamQuestionId", typeof(Guid));
            table.Columns.Add("ordinalNumber", typeof(int));
            table.Columns.Add("text", typeof(string));
            table.Columns.Add("isCorrect", typeof(bool));
            dataSet.Tables.Add(table);
            return table;
        }

        /// <summary>
        /// Maps an exam row id to its snapshot id in its own table, so the link does not depend on
        /// a column in the typed ExamStudents table.
        /// </summary>
        private static DataTable EnsureExamStudentSnapshotLinksBackupTable(DataSet dataSet)
        {
            if (dataSet.Tables.Contains(ExamStudentSnapshotLinksBackupTableName))
                return dataSet.Tables[ExamStudentSnapshotLinksBackupTableName];

            DataTable table = new DataTable(ExamStudentSnapshotLinksBackupTableName);
            table.Columns.Add("ExamStudentId", typeof(Guid));
            table.Columns.Add("ExamQuestionId", typeof(Guid));
            dataSet.Tables.Add(table);
            return table;
        }

        /// <summary>
        /// Copies the user tables from db into the data set, then the snapshot tables, and marks
        /// all rows Unchanged before the data set is written.
        /// </summary>
        private static void FillBackupDataSet(NetExamDbContext db, DatabaseDataSet dataSet)
        {
            EnsureSnapshotBackupTables(dataSet);

            // The administrator row is left out. Restore keeps the target's own administrator,
            // because ClearRestoreTarget does not delete it and RestoreInstructors skips UserType
            // -1.
            foreach (Instructor instructor in db.Instructors.Where(i => i.UserType != -1).OrderBy(i => i.nick).ToList())
            {
                AddBackupRow(dataSet.Instructors,
                    "id", instructor.id,
                    "nick", RequiredString(instructor.nick),
                    "last_name", instructor.last_name,
                    "first_name", instructor.first_name,
                    "mid_name", instructor.mid_name,
                    "password", instructor.password,
                    "savepasw", instructor.savepasw,
                    "UserType", instructor.UserType,
                    "JobTitle", instructor.JobTitle,
                    "JobStatus", instructor.JobStatus,
                    "WorkPlace", instructor.WorkPlace);
            }

            foreach (Group group in db.Groups.OrderBy(g => g.name).ToList())
            {
                AddBackupRow(dataSet.Groups,
                    "id", group.id,
                    "name", RequiredString(group.name),
                    "created", group.created,
                    "fromDate", group.fromDate,
                    "toDate", group.toDate,
                    "TicketCategories_id", group.TicketCategories_id,
                    "IsArchive", group.IsArchive);
            }

            foreach (InstructorsToGroupsLink link in db.InstructorsToGroupsLinks.ToList())
            {
                AddBackupRow(dataSet.InstructorsToGroupsLinks,
                    "Groups_id", link.Groups_id,
                    "Instructors_id", link.Instructors_id,
                    "id", link.id);
            }

            // The name column gets the joined display name next to the separate parts.
            // GetStudentNameParts splits that name when a restored row has no parts.
            foreach (Student student in db.Students.OrderBy(s => s.lastName).ThenBy(s => s.firstName).ToList())
            {
                AddBackupRow(dataSet.Students,
                    "id", student.id,
                    "groupId", student.groupId,
                    "code", student.code,
                    "birthday", student.birthday,
                    "doc_serial", student.doc_serial,
                    "doc_number", student.doc_number,
                    "doc_dt", student.doc_dt,
                    "doc_org", student.doc_org,
                    "category_type", student.category_type,
                    "card_number", student.card_number,
                    "IsArchive", student.IsArchive,
                    "jobPlace", student.jobPlace,
                    "firstName", student.firstName,
                    "middleName", student.middleName,
                    "lastName", student.lastName,
                    "name", GetStudentDisplayName(student));
            }

            foreach (School school in db.School.ToList())
            {
                AddBackupRow(dataSet.School,
                    "id", school.id,
                    "name", school.name,
                    "inn", school.inn,
                    "lic", school.lic,
                    "lic_dt_begin", school.lic_dt_begin,
                    "lic_dt_end", school.lic_dt_end);
            }

            foreach (Exam exam in db.Exam.OrderBy(e => e.dt).ToList())
            {
                // A null errorCount is written as 0.
                AddBackupRow(dataSet.Exam,
                    "id", exam.id,
                    "instructor_id", exam.instructor_id,
                    "dt", exam.dt,
                    "metodik", exam.metodik,
                    "errorCount", exam.errorCount.GetValueOrDefault(),
                    "timeLimit", exam.timeLimit);
            }

            foreach (ExamStudent examStudent in db.ExamStudents.ToList())
            {
                AddBackupRow(dataSet.ExamStudents,
                    "id", examStudent.id,
                    "exam_id", examStudent.exam_id,
                    "testing_num", examStudent.testing_num,
                    "student_id", examStudent.student_id,
                    "question_id", examStudent.question_id,
                    "isBonus", examStudent.isBonus,
                    "isCorrect", examStudent.isCorrect,
                    "answerNumber", RequiredString(examStudent.answerNumber),
                    "catalog_source", examStudent.catalog_source);
            }

            foreach (ExamArchive archive in db.ExamArchive.ToList())
            {
                AddBackupRow(dataSet.ExamArchive,
                    "Id", archive.Id,
                    "Exam_id", archive.Exam_id,
                    "Result", archive.Result,
                    "Elapsed", archive.Elapsed,
                    "Elapsed_bonus", archive.Elapsed_bonus,
                    "Attempt", archive.Attempt,
                    "Category", archive.Category,
                    "Student_id", archive.Student_id,
                    "Birthday", archive.Birthday,
                    "LastName", RequiredString(archive.LastName),
                    "FirstName", RequiredString(archive.FirstName),
                    "MidName", RequiredString(archive.MidName),
                    "Code", RequiredString(archive.Code),
                    "Inspector_id", archive.Inspector_id,
                    "InspLastName", RequiredString(archive.InspLastName),
                    "InspFirstName", RequiredString(archive.InspFirstName),
                    "InspMidName", RequiredString(archive.InspMidName),
                    "JobTitle", archive.JobTitle,
                    "JobStatus", archive.JobStatus,
                    "Workplace", archive.Workplace,
                    "SchoolName", archive.SchoolName,
                    "SchoolInn", archive.SchoolInn,
                    "SchoolLic", archive.SchoolLic);
            }

            // Snapshot tables are filled after the main ones; AcceptChanges then marks all added
            // rows Unchanged.
            FillSnapshotBackupTables(db, dataSet);
            dataSet.AcceptChanges();
        }

        private static void FillSnapshotBackupTables(NetExamDbContext db, DataSet dataSet)
        {
            EnsureSnapshotBackupTables(dataSet);

            foreach (ExamQuestion question in db.ExamQuestion.ToList())
            {
                AddBackupRow(dataSet.Tables[ExamQuestionBackupTableName],
                    "id", question.id,
                    "Text", RequiredString(question.Text),
                    "IsReadOnly", question.IsReadOnly,
                    "CategoryId", question.CategoryId,
                    "ImageId", question.ImageId,
                    "Comments", question.Comments,
                    "Ticket_id", question.Ticket_id,
                    "OriginalNum", question.OriginalNum,
                    "CreationTime", question.CreationTime,
                    "OriginalQuestionId", question.OriginalQuestionId);
            }

            foreach (ExamQuestionAnswer answer in db.ExamQuestionAnswers.ToList())
            {
                AddBackupRow(dataSet.Tables[ExamQuestionAnswersBackupTableName],
                    "id", answer.id,
                    "ExamQuestionId", answer.ExamQuestionId,
                    "ordinalNumber", answer.ordinalNumber,
                    "text", RequiredString(answer.text),
                    "isCorrect", answer.isCorrect);
            }

            // Only exam rows that point at a snapshot get a link row.
            foreach (ExamStudent examStudent in db.ExamStudents.Where(es => es.ExamQuestionId != null).ToList())
            {
                AddBackupRow(dataSet.Tables[ExamStudentSnapshotLinksBackupTableName],
                    "ExamStudentId", examStudent.id,
                    "ExamQuestionId", examStudent.ExamQuestionId.Value);
            }
        }

        /// <summary>
        /// values alternates column name and value, so AddBackupRow(t, "id", x, "nick", n) sets two
        /// columns. The array must have an even length, or values[index + 1] goes out of range.
        /// </summary>
        private static void AddBackupRow(DataTable table, params object[] values)
        {
            DataRow row = table.NewRow();
            for (int index = 0; index < values.Length; index += 2)
                SetBackupValue(row, (string)values[index], values[index + 1]);

            table.Rows.Add(row);
        }

        /// <summary>
        /// A column the table lacks is skipped without error, and null is stored as DBNull.
        /// </summary>
        private static void SetBackupValue(DataRow row, string columnName, object value)
        {
            if (!row.Table.Columns.Contains(columnName))
                return;

            row[columnName] = value ?? DBNull.Value;
        }

        /// <summary>
        /// Uses its own context and data set, both disposed afterwards, and writes the result to
        /// path as XML.
        /// </summary>
        internal static void Backup(string path)
        {
            Settings.ServiceSettings.Current.MigrateDBPathToSQLite();
            using (NetExamDbContext db = CreateDataAccessContext(Settings.ServiceSettings.Current.SQLiteDBPath))
            using (DatabaseDataSet dataSet = new DatabaseDataSet())
            {
                FillBackupDataSet(db, dataSet);
                dataSet.WriteXml(path);
            }
        }
        /// <summary>
        /// Returns 0 on success and −1 on any failure, which is logged. The current user's id is
        /// kept so the login survives the context being replaced. If anything fails before Commit,
        /// disposing the transaction rolls the database back.
        /// </summary>
        public static int Restore(string path)
        {
            Guid? currentUserId = currentUser == null ? (Guid?)null : currentUser.id;
            try
            {
                Settings.ServiceSettings.Current.MigrateDBPathToSQLite();
                using (DatabaseDataSet dataSet = new DatabaseDataSet())
                {
                    EnsureSnapshotBackupTables(dataSet);
                    dataSet.ReadXml(path);
                    // Legacy metodik numbers are converted before any row is inserted.
                    UpdateLegacyTestProcedureNumbers(dataSet);

                    using (NetExamDbContext db = CreateDataAccessContext(Settings.ServiceSettings.Current.SQLiteDBPath))
                    using (DbContextTransaction transaction = db.Database.BeginTransaction())
                    {
                        // Clearing and inserting run inside the same transaction, so a failed
                        // insert does not leave the tables empty.
                        ClearRestoreTarget(db);
                        RestoreBackupDataSet(db, dataSet);
                        db.SaveChanges();

                        // When the backup holds no archive rows, they are rebuilt from the
                        // restored exam answers and saved before the commit.
                        if (!dataSet.ExamArchive.Any())
                        {
                            GenerateExamArchive(db, dataSet);
                            db.SaveChanges();
                        }

                        transaction.Commit();
                    }
                }

                // The shared context is reopened so it does not keep entities read before the
                // restore. The user is looked up again by id and becomes null if that id is no
                // longer present.
                CreateEntity();
                currentUser = currentUserId == null
                    ? null
                    : Entity.Instructors.FirstOrDefault(i => i.id == currentUserId.Value);

                return 0;
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Database restore failed.");
                return -1;
            }
        }

        private static void UpdateLegacyTestProcedureNumbers(DatabaseDataSet dataSet)
        {
            foreach (DatabaseDataSet.ExamRow exam in dataSet.Exam)
                exam.metodik = LegacyTestProcedure.ConvertMetodikValue(exam.metodik);
        }

        /// <summary>
        /// Dependent rows go before the rows they refer to, for example answers and exam rows
        /// before snapshots, and exams before students. TestResults is emptied and not refilled
        /// from the backup. Administrator rows and the ticket, question and category tables are
        /// left as they are.
        /// </summary>
        private static void ClearRestoreTarget(NetExamDbContext db)
        {
            db.Database.ExecuteSqlCommand("DELETE FROM [ExamArchive]");
            db.Database.ExecuteSqlCommand("DELETE FROM [ExamQuestionAnswers]");
            db.Database.ExecuteSqlCommand("DELETE FROM [ExamStudents]");
            db.Database.ExecuteSqlCommand("DELETE FROM [TestResults]");
            db.Database.ExecuteSqlCommand("DELETE FROM [ExamQuestion]");
            db.Database.ExecuteSqlCommand("DELETE FROM [Exam]");
            db.Database.ExecuteSqlCommand("DELETE FROM [InstructorsToGroupsLinks]");
            db.Database.ExecuteSqlCommand("DELETE FROM [Students]");
            db.Database.ExecuteSqlCommand("DELETE FROM [Groups]");
            db.Database.ExecuteSqlCommand("DELETE FROM [School]");
            // @p0 is bound to −1, so only non-administrator instructors are deleted.
            db.Database.ExecuteSqlCommand("DELETE FROM [Instructors] WHERE [UserType] <> @p0", -1);
        }

        /// <summary>
        /// Parent tables are added before the rows that refer to them. Snapshot links are turned
        /// into a dictionary first so RestoreExamStudents can find each row's snapshot.
        /// </summary>
        private static void RestoreBackupDataSet(NetExamDbContext db, DatabaseDataSet dataSet)
        {
            RestoreInstructors(db, dataSet.Instructors);
            RestoreGroups(db, dataSet.Groups);
            RestoreSchool(db, dataSet.School);
            RestoreInstructorsToGroupsLinks(db, dataSet.InstructorsToGroupsLinks);
            RestoreStudents(db, dataSet.Students);
            RestoreExam(db, dataSet.Exam);
            RestoreExamQuestion(db, dataSet.Tables[ExamQuestionBackupTableName]);
            RestoreExamQuestionAnswers(db, dataSet.Tables[ExamQuestionAnswersBackupTableName]);
            RestoreExamStudents(db, dataSet.ExamStudents, GetExamStudentSnapshotLinks(dataSet.Tables[ExamStudentSnapshotLinksBackupTableName]));
            RestoreExamArchive(db, dataSet.ExamArchive);
        }

        /// <summary>
        /// Deleted rows and administrator rows are skipped, because the target keeps its own
        /// administrator.
        /// </summary>
        private static void RestoreInstructors(NetExamDbContext db, IEnumerable<DatabaseDataSet.InstructorsRow> rows)
        {
            foreach (DatabaseDataSet.InstructorsRow item in rows)
            {
                if (item.RowState == DataRowState.Deleted || item.UserType == -1)
                    continue;

                db.Instructors.Add(new Instructor
                {
                    id = item.id,
                    nick = RequiredString(item.nick),
                    last_name = item.Islast_nameNull() ? null : item.last_name,
                    first_name = item.Isfirst_nameNull() ? null : item.first_name,
                    mid_name = item.Ismid_nameNull() ? null : item.mid_name,
                    password = item.IspasswordNull() ? null : item.password,
                    savepasw = item.savepasw,
                    UserType = item.UserType,
                    JobTitle = item.IsJobTitleNull() ? null : item.JobTitle,
                    JobStatus = item.IsJobStatusNull() ? null : item.JobStatus,
                    WorkPlace = item.IsWorkPlaceNull() ? null : item.WorkPlace
                });
            }
        }

        private static void RestoreGroups(NetExamDbContext db, IEnumerable<DatabaseDataSet.GroupsRow> rows)
        {
            foreach (DatabaseDataSet.GroupsRow item in rows)
            {
                if (item.RowState == DataRowState.Deleted)
                    continue;

                db.Groups.Add(new Group
                {
                    id = item.id,
                    name = RequiredString(item.name),
                    created = item.created,
                    fromDate = item.IsfromDateNull() ? (DateTime?)null : item.fromDate,
                    toDate = item.IstoDateNull() ? (DateTime?)null : item.toDate,
                    TicketCategories_id = item.IsTicketCategories_idNull() ? (Guid?)null : item.TicketCategories_id,
                    IsArchive = item.IsArchive
                });
            }
        }

        private static void RestoreSchool(NetExamDbContext db, IEnumerable<DatabaseDataSet.SchoolRow> rows)
        {
            foreach (DatabaseDataSet.SchoolRow item in rows)
            {
                if (item.RowState == DataRowState.Deleted)
                    continue;

                db.School.Add(new School
                {
                    id = item.id,
                    name = item.IsnameNull() ? null : item.name,
                    inn = item.IsinnNull() ? null : item.inn,
                    lic = item.IslicNull() ? null : item.lic,
                    lic_dt_begin = item.Islic_dt_beginNull() ? (DateTime?)null : item.lic_dt_begin,
                    lic_dt_end = item.Islic_dt_endNull() ? (DateTime?)null : item.lic_dt_end
                });
            }
        }

        private static void RestoreInstructorsToGroupsLinks(NetExamDbContext db, IEnumerable<DatabaseDataSet.InstructorsToGroupsLinksRow> rows)
        {
            foreach (DatabaseDataSet.InstructorsToGroupsLinksRow item in rows)
            {
                if (item.RowState == DataRowState.Deleted)
                    continue;

                db.InstructorsToGroupsLinks.Add(new InstructorsToGroupsLink
                {
                    id = item.id,
                    Groups_id = item.Groups_id,
                    Instructors_id = item.Instructors_id
                });
            }
        }

        /// <summary>
        /// Name parts come from GetStudentNameParts, which splits the single name column when all
        /// parts are empty.
        /// </summary>
        private static void RestoreStudents(NetExamDbContext db, IEnumerable<DatabaseDataSet.StudentsRow> rows)
        {
            foreach (DatabaseDataSet.StudentsRow item in rows)
            {
                if (item.RowState == DataRowState.Deleted)
                    continue;

                string lastName;
                string firstName;
                string middleName;
                GetStudentNameParts(item, out lastName, out firstName, out middleName);

                db.Students.Add(new Student
                {
                    id = item.id,
                    groupId = item.groupId,
                    code = item.code,
                    birthday = item.IsbirthdayNull() ? (DateTime?)null : item.birthday,
                    doc_serial = item.Isdoc_serialNull() ? null : item.doc_serial,
                    doc_number = item.Isdoc_numberNull() ? null : item.doc_number,
                    doc_dt = item.Isdoc_dtNull() ? (DateTime?)null : item.doc_dt,
                    doc_org = item.Isdoc_orgNull() ? null : item.doc_org,
                    category_type = item.category_type,
                    card_number = item.Iscard_numberNull() ? null : item.card_number,
                    IsArchive = item.IsArchive,
                    jobPlace = item.IsjobPlaceNull() ? null : item.jobPlace,
                    firstName = firstName,
                    middleName = middleName,
                    lastName = lastName
                });
            }
        }

        private static void RestoreExam(NetExamDbContext db, IEnumerable<DatabaseDataSet.ExamRow> rows)
        {
            foreach (DatabaseDataSet.ExamRow item in rows)
            {
                if (item.RowState == DataRowState.Deleted)
                    continue;

                db.Exam.Add(new Exam
                {
                    id = item.id,
                    instructor_id = item.instructor_id,
                    dt = item.dt,
                    metodik = item.metodik,
                    errorCount = item.errorCount,
                    timeLimit = item.timeLimit
                });
            }
        }

        /// <summary>
        /// The snapshot tables are not typed, so values are read by column name. A missing column
        /// gives Guid.Empty, null, false or 0, and a missing CreationTime gives DateTime.Now.
        /// </summary>
        private static void RestoreExamQuestion(NetExamDbContext db, DataTable table)
        {
            foreach (DataRow row in GetRows(table))
            {
                db.ExamQuestion.Add(new ExamQuestion
                {
                    id = GetGuidValue(row, "id"),
                    Text = RequiredString(GetStringValue(row, "Text")),
                    IsReadOnly = GetBooleanValue(row, "IsReadOnly"),
                    CategoryId = GetNullableGuidValue(row, "CategoryId"),
                    ImageId = GetNullableGuidValue(row, "ImageId"),
                    Comments = GetStringValue(row, "Comments"),
                    Ticket_id = GetNullableGuidValue(row, "Ticket_id"),
                    OriginalNum = GetNullableIntValue(row, "OriginalNum"),
                    CreationTime = GetDateTimeValue(row, "CreationTime"),
                    OriginalQuestionId = GetGuidValue(row, "OriginalQuestionId")
                });
            }
        }

        private static void RestoreExamQuestionAnswers(NetExamDbContext db, DataTable table)
        {
            foreach (DataRow row in GetRows(table))
            {
                db.ExamQuestionAnswers.Add(new ExamQuestionAnswer
                {
                    id = GetGuidValue(row, "id"),
                    ExamQuestionId = GetGuidValue(row, "ExamQuestionId"),
                    ordinalNumber = GetIntValue(row, "ordinalNumber"),
                    text = RequiredString(GetStringValue(row, "text")),
                    isCorrect = GetBooleanValue(row, "isCorrect")
                });
            }
        }

        /// <summary>
        /// Rows with no entry in snapshotLinks get a null ExamQuestionId.
        /// </summary>
        private static void RestoreExamStudents(NetExamDbContext db, IEnumerable<DatabaseDataSet.ExamStudentsRow> rows, IDictionary<Guid, Guid> snapshotLinks)
        {
            foreach (DatabaseDataSet.ExamStudentsRow item in rows)
            {
                if (item.RowState == DataRowState.Deleted)
                    continue;

                Guid? examQuestionId = null;
                if (snapshotLinks.ContainsKey(item.id))
                    examQuestionId = snapshotLinks[item.id];

                db.ExamStudents.Add(new ExamStudent
                {
                    id = item.id,
                    exam_id = item.exam_id,
                    testing_num = item.testing_num,
                    student_id = item.student_id,
                    question_id = item.question_id,
                    isBonus = item.isBonus,
                    isCorrect = item.isCorrect,
                    answerNumber = RequiredString(item.answerNumber),
                    catalog_source = item.Iscatalog_sourceNull() ? null : item.catalog_source,
                    ExamQuestionId = examQuestionId
                });
            }
        }

        /// <summary>
        /// Rows missing a student or inspector id are skipped, along with deleted rows.
        /// </summary>
        private static void RestoreExamArchive(NetExamDbContext db, IEnumerable<DatabaseDataSet.ExamArchiveRow> rows)
        {
            foreach (DatabaseDataSet.ExamArchiveRow item in rows)
            {
                if (item.RowState == DataRowState.Deleted || item.IsStudent_idNull() || item.IsInspector_idNull())
                    continue;

                db.ExamArchive.Add(new ExamArchive
                {
                    Id = item.Id,
                    Exam_id = item.Exam_id,
                    Result = item.Result,
                    Elapsed = item.Elapsed,
                    Elapsed_bonus = item.IsElapsed_bonusNull() ? (long?)null : item.Elapsed_bonus,
                    Attempt = item.Attempt,
                    Category = item.Category,
                    Student_id = item.Student_id,
                    Birthday = item.IsBirthdayNull() ? (DateTime?)null : item.Birthday,
                    LastName = RequiredString(item.LastName),
                    FirstName = RequiredString(item.FirstName),
                    MidName = RequiredString(item.MidName),
                    Code = RequiredString(item.Code),
                    Inspector_id = item.Inspector_id,
                    InspLastName = RequiredString(item.InspLastName),
                    InspFirstName = RequiredString(item.InspFirstName),
                    InspMidName = RequiredString(item.InspMidName),
                    JobTitle = item.IsJobTitleNull() ? null : item.JobTitle,
                    JobStatus = item.IsJobStatusNull() ? null : item.JobStatus,
                    Workplace = item.IsWorkplaceNull() ? null : item.Workplace,
                    SchoolName = item.IsSchoolNameNull() ? null : item.SchoolName,
                    SchoolInn = item.IsSchoolInnNull() ? null : item.SchoolInn,
                    SchoolLic = item.IsSchoolLicNull() ? null : item.SchoolLic
                });
            }
        }

        /// <summary>
        /// Builds one archive row for each distinct (student, attempt, exam) triple among the
        /// backed-up exam answers. Result comes from ExamIsCorrect over that student's rows for
        /// that attempt, and Elapsed is 0. A triple whose exam, student or inspector row is absent
        /// is skipped, such as an exam run by the administrator, whom FillBackupDataSet leaves out.
        /// </summary>
        private static void GenerateExamArchive(NetExamDbContext db, DatabaseDataSet dataSet)
        {
            DatabaseDataSet.SchoolRow school = dataSet.School.FirstOrDefault();
            List<DatabaseDataSet.ExamStudentsRow> distinctExams = dataSet.ExamStudents.Aggregate(
                new List<DatabaseDataSet.ExamStudentsRow>(),
                (accumulator, exam) =>
                {
                    // Keeps the first row of each triple. Example: rows (s1,1,e1), (s1,1,e1),
                    // (s1,2,e1) give two entries.
                    if (accumulator.All(row => row.student_id != exam.student_id || row.testing_num != exam.testing_num || row.exam_id != exam.exam_id))
                        accumulator.Add(exam);
                    return accumulator;
                });

            foreach (DatabaseDataSet.ExamStudentsRow examStudent in distinctExams)
            {
                DatabaseDataSet.ExamRow exam = dataSet.Exam.FirstOrDefault(item => item.id == examStudent.exam_id);
                DatabaseDataSet.StudentsRow student = dataSet.Students.FirstOrDefault(item => item.id == examStudent.student_id);
                if (exam == null || student == null)
                    continue;

                DatabaseDataSet.InstructorsRow inspector = dataSet.Instructors.FirstOrDefault(item => item.id == exam.instructor_id);
                if (inspector == null)
                    continue;

                string lastName;
                string firstName;
                string middleName;
                GetStudentNameParts(student, out lastName, out firstName, out middleName);

                db.ExamArchive.Add(new ExamArchive
                {
                    Id = Guid.NewGuid(),
                    Exam_id = examStudent.exam_id,
                    Result = ExamIsCorrect(exam.GetExamStudentsRows().Where(es => es.student_id == student.id && es.testing_num == examStudent.testing_num).ToList(), exam),
                    Elapsed = 0,
                    Elapsed_bonus = null,
                    Attempt = examStudent.testing_num,
                    Category = student.category_type,
                    Student_id = student.id,
                    Birthday = student.IsbirthdayNull() ? (DateTime?)null : student.birthday,
                    LastName = RequiredString(lastName),
                    FirstName = RequiredString(firstName),
                    MidName = RequiredString(middleName),
                    Code = student.code.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Inspector_id = inspector.id,
                    InspLastName = RequiredString(inspector.Islast_nameNull() ? null : inspector.last_name),
                    InspFirstName = RequiredString(inspector.Isfirst_nameNull() ? null : inspector.first_name),
                    InspMidName = RequiredString(inspector.Ismid_nameNull() ? null : inspector.mid_name),
                    JobTitle = inspector.IsJobTitleNull() ? null : inspector.JobTitle,
                    JobStatus = inspector.IsJobStatusNull() ? null : inspector.JobStatus,
                    Workplace = inspector.IsWorkPlaceNull() ? null : inspector.WorkPlace,
                    SchoolName = school == null || school.IsnameNull() ? null : school.name,
                    SchoolInn = school == null || school.IsinnNull() ? null : school.inn,
                    SchoolLic = school == null || school.IslicNull() ? null : school.lic
                });
            }
        }

        /// <summary>
        /// A later row for the same exam row id overwrites an earlier one.
        /// </summary>
        private static IDictionary<Guid, Guid> GetExamStudentSnapshotLinks(DataTable table)
        {
            Dictionary<Guid, Guid> result = new Dictionary<Guid, Guid>();
            foreach (DataRow row in GetRows(table))
                result[GetGuidValue(row, "ExamStudentId")] = GetGuidValue(row, "ExamQuestionId");

            return result;
        }
        /// <summary>
        /// A null table gives no rows, and rows marked Deleted are skipped.
        /// </summary>
        private static IEnumerable<DataRow> GetRows(DataTable table)
        {
            return table == null
                ? Enumerable.Empty<DataRow>()
                : table.Rows.Cast<DataRow>().Where(row => row.RowState != DataRowState.Deleted);
        }

        /// <summary>
        /// When the first, middle and last name are all null or empty, the combined name is split
        /// with ExtractFIO, with a null name treated as empty. Otherwise the parts are used as
        /// stored, with database nulls becoming null.
        /// </summary>
        private static void GetStudentNameParts(DatabaseDataSet.StudentsRow row, out string lastName, out string firstName, out string middleName)
        {
            if ((row.IsfirstNameNull() || string.IsNullOrEmpty(row.firstName))
                && (row.IsmiddleNameNull() || string.IsNullOrEmpty(row.middleName))
                && (row.IslastNameNull() || string.IsNullOrEmpty(row.lastName)))
            {
                ExtractFIO(row.IsnameNull() ? string.Empty : row.name, out lastName, out firstName, out middleName);
                return;
            }

            lastName = row.IslastNameNull() ? null : row.lastName;
            firstName = row.IsfirstNameNull() ? null : row.firstName;
            middleName = row.IsmiddleNameNull() ? null : row.middleName;
        }

        /// <summary>
        /// Joins the non-blank parts with single spaces. Example: "Last", null, "Middle" gives
        /// "Last Middle".
        /// </summary>
        private static string GetStudentDisplayName(Student student)
        {
            return string.Join(" ", new[] { student.lastName, student.firstName, student.middleName }
                .Where(part => !string.IsNullOrWhiteSpace(part))
                .ToArray());
        }

        private static string RequiredString(string value)
        {
            return value ?? string.Empty;
        }

        /// <summary>
        /// Returns null for a null row, a detached row, a missing column or a DBNull value; the
        /// typed getters below map null to their defaults.
        /// </summary>
        private static object GetRawValue(DataRow row, string columnName)
        {
            if (row == null || row.Table == null || !row.Table.Columns.Contains(columnName) || row.IsNull(columnName))
                return null;

            return row[columnName];
        }

        private static string GetStringValue(DataRow row, string columnName)
        {
            object value = GetRawValue(row, columnName);
            return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing value gives Guid.Empty. A non-Guid value is parsed from its string form, and
        /// text that is not a Guid throws FormatException.
        /// </summary>
        private static Guid GetGuidValue(DataRow row, string columnName)
        {
            object value = GetRawValue(row, columnName);
            if (value is Guid)
                return (Guid)value;
            if (value != null)
                return new Guid(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));

            return Guid.Empty;
        }

        private static Guid? GetNullableGuidValue(DataRow row, string columnName)
        {
            object value = GetRawValue(row, columnName);
            if (value == null)
                return null;
            if (value is Guid)
                return (Guid)value;

            return new Guid(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        private static int GetIntValue(DataRow row, string columnName)
        {
            object value = GetRawValue(row, columnName);
            return value == null ? 0 : Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static int? GetNullableIntValue(DataRow row, string columnName)
        {
            object value = GetRawValue(row, columnName);
            return value == null ? (int?)null : Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static bool GetBooleanValue(DataRow row, string columnName)
        {
            object value = GetRawValue(row, columnName);
            return value != null && Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing value becomes the current local time, not DateTime.MinValue.
        /// </summary>
        private static DateTime GetDateTimeValue(DataRow row, string columnName)
        {
            object value = GetRawValue(row, columnName);
            return value == null ? DateTime.Now : Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits at the first space, then repeats on the rest with the outputs shifted by one.
        /// Trace for "A B C D": last "A", first "B", middle "C", and "D" is dropped. "A B" gives
        /// middle "", and "A" gives first and middle "". de must not be null.
        /// </summary>
        private static void ExtractFIO(string de, out string lastName, out string firstName, out string midName)
        {
            string source = de;
            if (source.Contains(" "))
            {
                lastName = source.Substring(0, source.IndexOf(" ", StringComparison.Ordinal)).Trim();
                source = source.Substring(source.IndexOf(" ", StringComparison.Ordinal)).Trim();

                string rest;
                ExtractFIO(source, out firstName, out midName, out rest);
                return;
            }

            lastName = source;
            firstName = midName = "";
        }

        /// <summary>
        /// If any bonus rows exist, only the bonus questions count, and every one must be answered
        /// correctly. Otherwise errors are counted over distinct questions: with metodik 1 the
        /// count must be below errorCount, and with any other value at most errorCount. Example
        /// with errorCount 2 and two errors: metodik 1 fails, others pass.
        /// </summary>
        public static bool ExamIsCorrect(IList<DatabaseDataSet.ExamStudentsRow> examStudents, DatabaseDataSet.ExamRow exam)
        {
            if (examStudents.Any(e => e.isBonus))
                return examStudents.Where(s => s.isBonus).Distinct(new ExamAnswerEqualityComparer()).Count(e => !e.isCorrect) == 0;
            else if (exam.metodik == 1)
                return examStudents.Where(s => !s.isBonus).Distinct(new ExamAnswerEqualityComparer()).Count(s => !s.isCorrect) < exam.errorCount;

            return examStudents.Where(s => !s.isBonus).Distinct(new ExamAnswerEqualityComparer()).Count(s => !s.isCorrect) <= exam.errorCount;
        }

        /// <summary>
        /// Splits the licence text into two parts. With a ';', the parts are the text before and
        /// after the first one: "AB;123" gives "AB" and "123". Without one, the first part is the
        /// leading run of characters that are neither digits nor symbols, so "Series 12345" gives
        /// "Series " and "12345". A null licence gives two empty strings.
        /// </summary>
        public static string[] LisenceToArray()
        {
            string lic = SchoolInfo.lic ?? string.Empty;
            string[] result = new string[2];

            if (!lic.Any(c => c.Equals(';')))
            {
                result[0] = new string(lic.TakeWhile(c => !Char.IsNumber(c) && !Char.IsSymbol(c)).ToArray());
                result[1] = lic.Substring(result[0].Length, lic.Length - result[0].Length);
            }
            else
            {
                result[0] = new string(lic.TakeWhile(c => !c.Equals(';')).ToArray());
                result[1] = lic.Substring(result[0].Length + 1, lic.Length - result[0].Length - 1);
            }

            return result;
        }

        /// <summary>
        /// Sorts the current instructor's tickets by category ordinal, then name. Throws
        /// NullReferenceException when nobody is logged in.
        /// </summary>
        internal static List<Ticket> GetInstructorTickets()
        {
            return CurrentUser.Tickets
                .OrderBy(t => t.TicketCategory.ordinalNum)
                .ThenBy(t => t.name)
                .ToList();
        }

        /// <summary>
        /// Loads every student into memory and returns the first other student with the same
        /// category, last name, document serial and number, compared after trimming and
        /// case-sensitively, and the same birthday and document date by calendar day. Ordering by
        /// IsArchive puts non-archived matches first, because false sorts before true.
        /// </summary>
        public static Student FindStudentDublicateByStudent(Student student)
        {
            if (student == null)
                return null;

            var lastName = NormalizeStudentDuplicateString(student.lastName);
            var docSerial = NormalizeStudentDuplicateString(student.doc_serial);
            var docNumber = NormalizeStudentDuplicateString(student.doc_number);

            return Entity.Students
                .ToList()
                .OrderBy(g => g.IsArchive)
                .FirstOrDefault(g => g != null
                    && g.id != student.id
                    && g.category_type == student.category_type
                    && string.Equals(NormalizeStudentDuplicateString(g.lastName), lastName, StringComparison.Ordinal)
                    && SameDate(g.birthday, student.birthday)
                    && SameDate(g.doc_dt, student.doc_dt)
                    && string.Equals(NormalizeStudentDuplicateString(g.doc_serial), docSerial, StringComparison.Ordinal)
                    && string.Equals(NormalizeStudentDuplicateString(g.doc_number), docNumber, StringComparison.Ordinal));
        }

        /// <summary>
        /// Null, empty and whitespace all become "", so a missing value matches a blank one; other
        /// values are only trimmed.
        /// </summary>
        private static string NormalizeStudentDuplicateString(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();
        }

        /// <summary>
        /// Two missing dates count as equal, and one missing date counts as different. Otherwise
        /// only the calendar day is compared, so 10:00 and 18:00 on the same day match.
        /// </summary>
        private static bool SameDate(DateTime? left, DateTime? right)
        {
            if (!left.HasValue || !right.HasValue)
                return !left.HasValue && !right.HasValue;

            return left.Value.Date == right.Value.Date;
        }
    }

}
