/*
 * Upgrades an embedded SQL Server Compact database one numbered schema step at a time, recording
 * each step as a new row in a DBVERSION table. Upgrade reads the newest recorded version, creates
 * DBVERSION first if there is none, and then runs the remaining steps in order, each in its own
 * transaction. After the steps it verifies the database file and repairs it if needed. The largest
 * step builds an ExamArchive table from exam results and splits student names into three parts.
 * All SQL goes through one lazily created SqlCeContext on the EF connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.DB.Migrations {
    /// <summary>
    /// Position in the step array is the version number: a step at array index i brings the
    /// database to version i+1, whatever its method name or place in the source.
    /// </summary>
    class DbMigration<T>
        where T : DbContext {
        /// <summary>
        /// Fixed TicketCategoryId values that _1 links to the StudentCategories rows it seeds, one
        /// per category.
        /// </summary>
        static readonly Guid a1Category = Guid.Parse("242AF24C-9B92-40D5-B8CD-9EB503CAB378");
        static readonly Guid bCategory = Guid.Parse("82604498-7200-4732-BBA3-575044C1826F");
        static readonly Guid cCategory = Guid.Parse("4A68776B-7F96-414A-BCC9-946CB0DE3F91");
        static readonly Guid dCategory = Guid.Parse("0EE8154D-B33B-427C-A734-5AD3ECC794F1");
        static readonly Guid eCategory = Guid.Parse("9C4EABDA-AC1F-4071-AEB3-F8C2553A5C20");
        static readonly Guid fCategory = Guid.Parse("18032D44-7C8F-4CAB-8795-9F68F70B27FD");
        static readonly Guid aIIICategory = Guid.Parse("b13df852-af4e-49ed-8cd1-81384cf7ee40");
        /// <summary>
        /// Created on first use over the DbContext's own connection, so every step, lookup and
        /// version write shares one connection.
        /// </summary>
        readonly Lazy<SqlCeContext> _sqlContext;
        readonly T _context;
        readonly Action<DbTransaction>[] _migrations;
        /// <summary>
        /// Replaced by a constant Lazy after each version write, so later reads return the written
        /// value without another query.
        /// </summary>
        Lazy<int> _dbVersion;
        Lazy<string> _dbContentVersion;


        /// <summary>
        /// Updates only the description column of the TicketCategories row whose id matches, inside
        /// the caller's transaction, and does not throw on an SQL error.
        /// </summary>
        void UpdateCategory(DbTransaction transaction, Guid id, string name, string description, int ordinal) {
            SqlNonQuery(
                    "UPDATE TicketCategories SET description = {0} WHERE id = {1}",
                    false,
                    transaction,
                    description,
                    id);
        }

        /// <summary>
        /// The isArchive columns are added with DEFAULT(0), and the NULL fix-ups after them set 0
        /// on any row that still has no value. The StudentCategories rows get Id 0 to 6 and Ordinal
        /// 1 to 7.
        /// </summary>
        void _1(DbTransaction transaction) {
            SqlNonQuery("ALTER TABLE Images ADD isArchive BIT NOT NULL DEFAULT(0)", false, transaction);
            SqlNonQuery("ALTER TABLE Questions ADD isArchive BIT NOT NULL DEFAULT(0)", false, transaction);
            SqlNonQuery("ALTER TABLE Tickets ADD isArchive BIT NOT NULL DEFAULT(0)", false, transaction);
            SqlNonQuery("UPDATE Questions SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL", false, transaction);
            SqlNonQuery("UPDATE Tickets SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL", false, transaction);
            SqlNonQuery("UPDATE Images SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL", false, transaction);
            // Unlike the surrounding statements, this one uses the overload that throws, so a
            // failure here aborts the step and rolls back the whole transaction.
            SqlNonQuery("CREATE TABLE StudentCategories (Id INT PRIMARY KEY, Ordinal INT NOT NULL, Name NVARCHAR(10) NOT NULL, TicketCategoryId UNIQUEIDENTIFIER NOT NULL)", transaction);
            SqlNonQuery("ALTER TABLE TicketCategories ADD description NVARCHAR(1024)", false, transaction);

            SqlNonQuery("ALTER TABLE ExamStudents ADD AcceptedErrorsCount int NOT NULL DEFAULT(2)", false, transaction);

            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", transaction, 0, "AI", 1, a1Category);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", transaction, 1, "B", 2, bCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", transaction, 2, "C", 3, cCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", transaction, 3, "D", 4, dCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", transaction, 4, "E", 5, eCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", transaction, 5, "F", 6, fCategory);

            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", transaction, 6, "AIII", 7, aIIICategory);
        }

        void _2(DbTransaction transaction) {
            // Hands the shared context and this step's transaction to the helper, so its writes
            // commit or roll back together with the version bump.
            DbLookupDataUpdater.InitializeImageHashes(_sqlContext.Value, transaction);
        }

        void _3(DbTransaction transaction) {
        }

        void _4(DbTransaction transaction) {
        }

        void _5(DbTransaction transaction) {
            // The index covers the hash column that _2 fills in.
            SqlNonQuery("CREATE INDEX IDX_ImageHash ON IMAGES (hash)", false, transaction);
        }

        void _7(DbTransaction transaction) {
            // Adds a nullable self-reference on Questions, plus an index and a foreign key on that
            // column with no cascade on delete or update.
            SqlNonQuery(@"ALTER TABLE [Questions] ADD [LinkToId] uniqueidentifier NULL", false, transaction);
            SqlNonQuery(@"CREATE INDEX [IX_QUESTION_XX6] ON [Questions] ([LinkToId] ASC)", false, transaction);
            SqlNonQuery(@"ALTER TABLE [Questions] ADD CONSTRAINT [q2q] FOREIGN KEY ([LinkToId]) REFERENCES [Questions]([id]) ON DELETE NO ACTION ON UPDATE NO ACTION", false, transaction);
        }

        /// <summary>
        /// Finds the DBVERSION row written when version 6 was reached and uses its UpdateTime as a
        /// cut-off. It then rewrites the three inspector name columns of every ExamArchive row
        /// whose exam is dated at or before that time. If no such row exists, nothing changes.
        /// </summary>
        void _8(DbTransaction transaction) {
            var tx = _sqlContext.Value;
            var verInfo = tx.GetRows(() => new { DbVersion = 0, ContentVersion = "", UpdateTime = DateTime.Now }, "SELECT DbVersion, ContentVersion, UpdateTime FROM DBVERSION WHERE DbVersion = 6").FirstOrDefault();

            if (verInfo != null) {
                foreach (
                    var r in
                    tx.GetRows(
                            () => new { id = Guid.Empty, inspLastName = "", inspFirstName = "", inspMidName = "" },
                            "SELECT ea.Id, inspFirstName, inspMidName, inspLastName FROM ExamArchive ea LEFT OUTER JOIN exam ex ON ex.id = ea.exam_id WHERE (ex.dt <= {0})",
                            verInfo.UpdateTime))
                    SqlNonQuery(
                        "UPDATE ExamArchive SET inspFirstName = {0} , inspMidName = {1} , inspLastName = {2} WHERE Id = {3}",
                        transaction,
                        r.inspLastName, r.inspFirstName, r.inspMidName, r.id);
            }
        }

        void _9(DbTransaction transaction) {
            // Widens the column to 1024 characters and allows NULL; _10 does the same for
            // jobTitle.
            SqlNonQuery(@"ALTER TABLE [ExamArchive] ALTER COLUMN [schoolName] nvarchar(1024) NULL", false, transaction);
        }

        void _10(DbTransaction transaction) {
            SqlNonQuery(@"ALTER TABLE [ExamArchive] ALTER COLUMN [jobTitle] nvarchar(1024) NULL", false, transaction);
        }

        void _11(DbTransaction transaction) {
            // NOT NULL with DEFAULT (0), so existing archive rows get 0.
            SqlNonQuery(@"ALTER TABLE [ExamArchive] ADD [documentRegulation] int DEFAULT (0) NOT NULL", false, transaction);
        }

        /// <summary>
        /// The order matters. The split name columns must exist and be filled, both by the archive
        /// pass and by the fix-up of the remaining students, before they can be made NOT NULL. The
        /// old index must be dropped before it is rebuilt on the new columns, and only then can the
        /// name column be dropped.
        /// </summary>
        void _6(DbTransaction transaction) {
            _6_CreateColumns(transaction);
            _6_CreateExamArchiveTable(transaction);
            FillExamArchiveTable(transaction, true);
            SqlNonQuery("ALTER TABLE [Students] ALTER COLUMN [lastName] nvarchar(150) NOT NULL", transaction);
            SqlNonQuery("ALTER TABLE [Students] ALTER COLUMN [firstName] nvarchar(150) NOT NULL", transaction);
            SqlNonQuery("DROP INDEX [Students].IX_STUDENT_XX2", transaction);
            SqlNonQuery("CREATE INDEX IX_STUDENT_XX2 ON [Students] (lastName,firstName,midName)", false, transaction);
            SqlNonQuery("ALTER TABLE [Students] DROP COLUMN [name]", transaction);
        }

        /// <summary>
        /// Loads the instructor-type users keyed by Id; ToDictionary throws if two rows share an
        /// Id. With no instructors the exam pass is skipped, because its IN list would be empty.
        /// </summary>
        void FillExamArchiveTable(DbTransaction transaction, bool updateStudentTable, SqlCeContext ctx = null) {
            ctx = ctx ?? _sqlContext.Value;
            var inspectors =
                ctx.GetRows<_6_InspectorData>("SELECT id, last_name LastName, first_name FirstName, mid_name MidName, JobTitle, JobStatus, UserType, WorkPlace FROM Instructors WHERE usertype = " + (int)InspectorType.Instructor)
                    .ToDictionary(x => x.Id);
            if (inspectors.Any())
                _6_ProcessStudentsData(ctx, transaction, inspectors, updateStudentTable);
            // Students that the archive pass did not reach still have NULL name parts. These are
            // split from the old name column, which only exists before _6 drops it, so this branch
            // is for the migration itself.
            if (updateStudentTable) {
                var studentsToFix = ctx.GetRows(() => new { id = Guid.Empty, name = "" }, "SELECT id, name FROM Students WHERE [lastName] IS NULL or [firstName] IS NULL or [midName] IS NULL", transaction);
                foreach (var student in studentsToFix) {
                    string l, f, m;
                    GetNameParts(student.name, out l, out f, out m);
                    ctx.SqlNonQuery("UPDATE Students SET lastName = {1}, firstName = {2}, midName = {3} WHERE id = {0}", transaction, student.id, l, f, m);
                }
            }
        }

        /// <summary>
        /// Reads exam answer rows for the given instructors, ordered by student and date, and
        /// groups consecutive rows that share student, exam date, exam and attempt. Each group
        /// becomes one ExamArchive row. If a group has the same student, the same exam and the same
        /// calendar day as the last archived group, it is dropped.
        /// </summary>
        static void _6_ProcessStudentsData(SqlCeContext ctx, DbTransaction transaction, Dictionary<Guid, _6_InspectorData> inspectors, bool updateStudentData) {
            // Builds a quoted, comma-separated GUID list in "D" format for the IN clause, for
            // example 'xxxxxxxx-…','yyyyyyyy-…'.
            var inspectorIds = string.Join(",", inspectors.Values.Select(x => "'" + x.Id.ToString("D") + "'"));

            var schoolData = ctx.GetRows(() => new { name = "", inn = "", lic = "" }, "SELECT name, inn, lic FROM School").FirstOrDefault();
            // A missing School row or a null field becomes an empty string, so every archive row
            // gets non-null school values.
            var schoolName = schoolData.Return(x => x.name, null) ?? "";
            var schoolInn = schoolData.Return(x => x.inn, null) ?? "";
            var schoolLic = schoolData.Return(x => x.lic, null) ?? "";

            var prevEntry = default(_6_ExamDataEntry);
            var lastArchiveEntry = default(_6_ArchiveData);
            var entries = new List<_6_ExamDataEntry>();
            var nameColumn = "s.name";
            // Students.name no longer exists once _6 has dropped it, so a later call rebuilds the
            // full name from the three parts instead.
            if (ctx.Sql<int>("SELECT count(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Students' AND COLUMN_NAME = 'name'", 0, transaction, false) == 0) {
                nameColumn = "s.lastName + ' ' + s.firstName + ' ' + s.midName";
            }

            foreach (var current in
                ctx.GetRows<_6_ExamDataEntry>(
                    "SELECT ex.id exam_id, s.category_type [Category], ex.instructor_id ins_id, ex.dt dt, ex.metodik [Procedure], es.isCorrect isCorrect, es.isBonus isBonus, s.birthday, " + nameColumn +
                    " [name], es.student_id id, s.code code, es.testing_num attempt\r\n" +
                    "FROM ExamStudents es\r\n" +
                    "LEFT OUTER JOIN exam ex ON ex.id = es.exam_id\r\n" +
                    "LEFT OUTER JOIN students s ON es.student_id = s.id\r\n" +
                    "WHERE ex.instructor_id in (" + inspectorIds + ")\r\n" + "ORDER BY es.student_id, ex.dt", transaction)) {
                // A change in any grouping key closes the previous group. On the first row
                // prevEntry is null, so nothing is flushed yet.
                if (prevEntry != null && (prevEntry.id != current.id || prevEntry.dt != current.dt || prevEntry.exam_id != current.exam_id || prevEntry.attempt != current.attempt)) {
                    if (IsNotDuplicate(lastArchiveEntry, prevEntry)) {
                        lastArchiveEntry = _6_ProcessEntry(ctx, transaction, prevEntry, inspectors, entries, schoolName, schoolInn, schoolLic, updateStudentData);
                    } else
                        entries.Clear();
                }
                // The current row starts or extends the open group after any flush, so it always
                // belongs to the group that follows.
                entries.Add(current);
                prevEntry = current;
            }
            // The last group has no following row to trigger a flush, so it is written here under
            // the same duplicate rule.
            if (entries.Count > 0 && IsNotDuplicate(lastArchiveEntry, prevEntry)) {
                _6_ProcessEntry(ctx, transaction, prevEntry, inspectors, entries, schoolName, schoolInn, schoolLic, updateStudentData);
            }
        }

        /// <summary>
        /// Returns true when nothing has been archived yet, or when the date part, the student or
        /// the exam differs. The attempt number and time of day are ignored, so a second attempt on
        /// the same exam on the same day counts as a duplicate.
        /// </summary>
        static bool IsNotDuplicate(_6_ArchiveData lastArchiveEntry, _6_ExamDataEntry lastEntry) {
            return lastArchiveEntry == null || lastArchiveEntry.Dt.Date != lastEntry.dt.Date || lastArchiveEntry.StudentId != lastEntry.id || lastArchiveEntry.ExamId != lastEntry.exam_id;
        }

        /// <summary>
        /// Writes one ExamArchive row for the group in entries, using the group's last row for
        /// student, exam and inspector data, and clears entries for the next group. It returns the
        /// group's key for the next duplicate check.
        /// </summary>
        static _6_ArchiveData _6_ProcessEntry(
            SqlCeContext ctx,
            DbTransaction transaction,
            _6_ExamDataEntry lastEntry,
            Dictionary<Guid, _6_InspectorData> inspectors,
            List<_6_ExamDataEntry> entries,
            string schoolName,
            string schoolInn,
            string schoolLic,
            bool updateStudentData) {
            string l, f, m;
            GetNameParts(lastEntry.name, out l, out f, out m);
            if (updateStudentData) {
                ctx.SqlNonQuery("UPDATE Students SET lastName = {1}, firstName = {2}, midName = {3} WHERE id = {0}", transaction, lastEntry.id, l, f, m);
            }
            var inspData = inspectors.GetValueOrDefault(lastEntry.ins_id);
            // The exam's Procedure value chooses between the old and new pass rules, each applied
            // to every row of the group.
            var examResult = lastEntry.Procedure == (int)ExamProcedures.OldProcedure ? _6_GetExamResultOld(entries) : _6_GetExamResultNew(entries);
            ctx.SqlNonQuery(@"INSERT INTO ExamArchive 
(Id, exam_id, result, elapsed, elapsed_bonus, attempt, category, student_id, birthday, lastName, firstName, midName, code, inspector_id, inspLastName, inspFirstName, inspMidName, jobTitle, jobStatus, workplace, schoolName, schoolInn, schoolLic, testType_id) VALUES
({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, {17}, {18}, {19}, {20}, {21}, {22}, {23})",
                transaction,
                Guid.NewGuid(), lastEntry.exam_id, examResult, 0, DBNull.Value, lastEntry.attempt, lastEntry.Category, lastEntry.id, lastEntry.birthday, l, f, m,
                lastEntry.code.ToString(), inspData.Return(x => x.Id, default(Guid)), inspData.Return(x => x.FirstName, null) ?? "",
                inspData.Return(x => x.MidName, null) ?? "", inspData.Return(x => x.LastName, null) ?? "",
                inspData.Return(x => x.JobTitle, null) ?? "", inspData.Return(x => x.JobStatus, null) ?? "",
                inspData.Return(x => x.WorkPlace, null) ?? "", schoolName, schoolInn, schoolLic, Guid.Empty);
            // The caller keeps using the same list, so clearing it here is what starts the next
            // group empty.
            entries.Clear();
            return new _6_ArchiveData { ExamId = lastEntry.exam_id, StudentId = lastEntry.id, Dt = lastEntry.dt };
        }

        /// <summary>
        /// The columns start nullable so existing rows accept them; _6 makes them NOT NULL only
        /// after filling them.
        /// </summary>
        void _6_CreateColumns(DbTransaction transaction) {
            SqlNonQuery("ALTER TABLE [Students] ADD [lastName] nvarchar(150) NULL", transaction);
            SqlNonQuery("ALTER TABLE [Students] ADD [firstName] nvarchar(150) NULL", transaction);
            SqlNonQuery("ALTER TABLE [Students] ADD [midName] nvarchar(150) NULL", transaction);
        }

        void _6_CreateExamArchiveTable(DbTransaction transaction) {
            SqlNonQuery(@"CREATE TABLE ExamArchive ([Id] UNIQUEIDENTIFIER PRIMARY KEY, 
                [exam_id] UNIQUEIDENTIFIER NOT NULL, 
                [testType_id] UNIQUEIDENTIFIER NOT NULL,
                [result] BIT NOT NULL, 
                [elapsed] BIGINT NOT NULL, 
                [elapsed_bonus] BIGINT NULL,
                [attempt] int NOT NULL,
                [category] int NOT NULL, 

                [student_id] uniqueidentifier NULL, 
                [birthday] datetime NULL, 
                [lastName] nvarchar(150) NOT NULL,  
                [firstName] nvarchar(150) NOT NULL, 
                [midName] nvarchar(150) NOT NULL, 
                [code] nvarchar(32) NOT NULL, 

                [inspector_id] uniqueidentifier NULL, 
                [inspLastName] nvarchar(150) NOT NULL, 
                [inspFirstName] nvarchar(150) NOT NULL, 
                [inspMidName] nvarchar(150) NOT NULL, 
                [jobTitle] nvarchar(200) NULL, 
                [jobStatus] nvarchar(200) NULL, 
                [workplace] nvarchar(500) NULL,

                [schoolName] nvarchar(150) NULL, 
                [schoolInn] nvarchar(150) NULL, 
                [schoolLic] nvarchar(150) NULL)", transaction);
            // The indexes match the lookups by exam, student, inspector, student name and
            // inspector name.
            SqlNonQuery(@"CREATE INDEX IDX_exam_id ON ExamArchive (exam_id)", false, transaction);
            SqlNonQuery(@"CREATE INDEX IDX_student_id ON ExamArchive (student_id)", false, transaction);
            SqlNonQuery(@"CREATE INDEX IDX_inspector_id ON ExamArchive (inspector_id)", false, transaction);
            SqlNonQuery(@"CREATE INDEX IDX_student_name ON ExamArchive (lastName,firstName,midName)", false, transaction);
            SqlNonQuery(@"CREATE INDEX IDX_inspector_name ON ExamArchive (inspLastName,inspFirstName,inspMidName)", false, transaction);
        }

        /// <summary>
        /// Passes when at least 18 regular answers are correct and every missed regular answer is
        /// made up by exactly 5 correct bonus answers. For example, 19 correct with 5 bonus passes,
        /// 20 with 0 passes, 18 needs exactly 10, and 19 with 6 fails.
        /// </summary>
        static bool _6_GetExamResultNew(List<_6_ExamDataEntry> rows) {
            var bonusesCount = rows.Count(x => x.IsBonus && x.IsCorrect);
            var otherCount = rows.Where(x => !x.IsBonus).Count(x => x.IsCorrect);
            return otherCount >= 18 && (20 - otherCount) * 5 == bonusesCount;
        }

        static bool _6_GetExamResultOld(IEnumerable<_6_ExamDataEntry> rows) {
            // Only correct regular answers count, and bonus rows are ignored: 18 or more passes.
            return rows.Where(x => !x.IsBonus).Count(x => x.IsCorrect) >= 18;
        }

        /// <summary>
        /// Splits a full name into last, first and middle parts. The first token is the last name,
        /// extended across hyphen tokens; the final token becomes the middle name and the tokens
        /// between become the first name. For example, "Smith-Jones Ann Marie Lee" gives
        /// Smith-Jones / Ann Marie / Lee, and "Doe John" gives Doe / John with an empty middle
        /// name.
        /// </summary>
        internal static void GetNameParts(string name, out string lastName, out string firstName, out string midName) {
            lastName = "";
            firstName = "";
            midName = "";

            var parts = Tokenize(name);

            if (parts.Count > 0) {
                if (parts.Count == 1) {
                    lastName = parts[0];
                    // A single token longer than the 150-character column is cut into three slices
                    // instead of being lost.
                    if (lastName.Length > 150) {
                        FixLastName(ref lastName, ref firstName, ref midName);
                    }
                } else {
                    var lastNameBuilder = new StringBuilder(parts[0]);
                    var i = 1;
                    var hyphenDetected = false;
                    for (; i < parts.Count; i++) {
                        var currentToken = parts[i];
                        // A hyphen token joins the next token to the last name. Without a pending
                        // hyphen the first other token ends the last name.
                        if (currentToken == "-") {
                            lastNameBuilder.Append(currentToken);
                            hyphenDetected = true;
                        } else if (!hyphenDetected)
                            break;
                        else {
                            lastNameBuilder.Append(currentToken);
                            // Moves past the joined token, because break skips the loop's own
                            // increment.
                            i++;
                            break;
                        }
                    }
                    lastName = lastNameBuilder.ToString();
                    // If exactly one token remains, it is the first name. With more, the last one
                    // is the middle name and all the tokens between form the first name.
                    if (i < parts.Count) {
                        if (i == parts.Count - 1) {
                            firstName = parts[parts.Count - 1];
                        } else {
                            midName = parts[parts.Count - 1];
                            firstName = string.Join(" ", parts.Skip(i).Take(parts.Count - i - 1));
                        }
                    }
                    FixNameData(ref lastName, ref firstName, ref midName);
                }
            }
        }

        /// <summary>
        /// Keeps each part within the 150-character column width. An overlong first name spills its
        /// tail into an empty middle name, so a 200-character first name gives 150 + 50. An
        /// overlong last name with no first name is sliced into all three parts; otherwise it is
        /// truncated.
        /// </summary>
        static void FixNameData(ref string lastName, ref string firstName, ref string midName) {
            if (midName.Length > 150) {
                midName = midName.Substring(0, 150);
            }
            if (firstName.Length > 150) {
                if (midName.Length == 0) {
                    midName = firstName.Substring(150);
                }
                firstName = firstName.Substring(0, 150);
            }
            if (lastName.Length > 150) {
                if (firstName.Length == 0) {
                    FixLastName(ref lastName, ref firstName, ref midName);
                } else {
                    lastName = lastName.Substring(0, 150);
                }
            }
        }

        /// <summary>
        /// Slices the value at offsets 0, 150 and 300 into last, first and middle name.
        /// </summary>
        static void FixLastName(ref string lastName, ref string firstName, ref string midName) {
            var temp = lastName;
            lastName = temp.SubstringSafe(0, 150);
            firstName = temp.SubstringSafe(150, 150);
            midName = temp.SubstringSafe(300, 150);
        }

        /// <summary>
        /// Breaks a name into tokens on whitespace. Each hyphen or dash becomes its own "-" token,
        /// and a period ends the current token while staying attached to it, so "J.R. Doe" gives
        /// J., R., Doe. Empty tokens are never added.
        /// </summary>
        static List<string> Tokenize(string name) {
            var parts = new List<string>(3);
            var sb = new StringBuilder();
            Action pushSb = () => {
                var v = sb.ToString();
                if (v.Length > 0)
                    parts.Add(v);
                sb.Clear();
            };
            // Starts as true so leading whitespace produces no push.
            var space = true;
            foreach (var t in name) {
                if (char.IsWhiteSpace(t)) {
                    if (!space)
                        pushSb();
                    space = true;
                } else {
                    if (t == '-' || t == '—') //дефис или тире (очень похоже)
                    {
                        pushSb();
                        parts.Add("-");
                    } else if (t == '.') {
                        sb.Append(t);
                        pushSb();
                    } else
                        sb.Append(t);
                    space = false;
                }
            }
            // Flushes the last token, which no whitespace follows.
            pushSb();
            return parts;
        }

        /// <summary>
        /// Refills the archive from current data without rewriting Students, so it relies on the
        /// fallback name expression once the name column is gone.
        /// </summary>
        internal void FillExamArchiveTable(DbTransaction transaction, SqlCeContext ctx = null) {
            ctx = ctx ?? _sqlContext.Value;
            FillExamArchiveTable(transaction, false, ctx);
        }

        /// <summary>
        /// Key of the last archived group, used to skip same-day repeats.
        /// </summary>
        class _6_ArchiveData {
            public DateTime Dt { get; set; }
            public Guid StudentId { get; set; }
            public Guid ExamId { get; set; }
        }

        /// <summary>
        /// Filled from the instructors query, whose column aliases match these property names.
        /// </summary>
        class _6_InspectorData {
            public Guid Id { get; }
            public string FirstName { get; }
            public string MidName { get; }
            public string LastName { get; }
            public string JobTitle { get; }
            public string JobStatus { get; }
            public int UserType { get; set; }
            public string WorkPlace { get; }
        }

        /// <summary>
        /// One answer row of the exam query, whose aliases match these property names.
        /// </summary>
        class _6_ExamDataEntry {
            public DateTime dt { get; }
            public Guid ins_id { get; }
            public int Procedure { get; }
            public bool IsCorrect { get; }
            public bool IsBonus { get; }
            public string name { get; }
            public Guid id { get; }
            public Guid exam_id { get; }
            public int code { get; }
            public int attempt { get; }
            public DateTime birthday { get; }
            public int Category { get; }
        }

        [System.Diagnostics.DebuggerStepThrough]
        TResult Sql<TResult>(string query, TResult defaultValue, bool throwOnSqlError, params object[] args) {
            return Sql(query, defaultValue, throwOnSqlError, null, args);
        }

        [System.Diagnostics.DebuggerStepThrough]
        TResult Sql<TResult>(string query, TResult defaultValue, bool throwOnSqlError, DbTransaction transaction, params object[] args) {
            // The default value also goes in as state, so a DBNull result falls back to it.
            return _sqlContext.Value.InvokeSql(query, args, (x, state) => ExecuteScalarInternal<TResult>(x, state), defaultValue, throwOnSqlError, transaction, defaultValue);
        }

        [System.Diagnostics.DebuggerStepThrough]
        TResult ExecuteScalarInternal<TResult>(IDbCommand x, object state) {
            var result = x.ExecuteScalar();
            // The cast is an unboxing, so the scalar's stored type must match TResult exactly, for
            // example int for count(*).
            return result is DBNull ? (TResult)state : (TResult)result;
        }

        /// <summary>
        /// The overloads without a throwOnSqlError flag pass true, so their SQL errors are meant to
        /// reach the caller.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        int SqlNonQuery(string query, params object[] args) {
            return SqlNonQuery(query, true, args);
        }

        [System.Diagnostics.DebuggerStepThrough]
        int SqlNonQuery(string query, DbTransaction transaction, params object[] args) {
            return SqlNonQuery(query, true, transaction, args);
        }

        [System.Diagnostics.DebuggerStepThrough]
        int SqlNonQuery(string query, bool throwOnSqlError, params object[] args) {
            return _sqlContext.Value.InvokeSql(query, args, (x, state) => ExecuteNonQueryInternal(x, state), -1, throwOnSqlError);
        }

        [System.Diagnostics.DebuggerStepThrough]
        int SqlNonQuery(string query, bool throwOnSqlError, DbTransaction transaction, params object[] args) {
            return _sqlContext.Value.InvokeSql(query, args, (x, state) => ExecuteNonQueryInternal(x, state), -1, throwOnSqlError, transaction);
        }

        [System.Diagnostics.DebuggerStepThrough]
        int ExecuteNonQueryInternal(IDbCommand command, object state) {
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Only creates the Lazy wrappers and the step list; nothing touches the database until a
        /// version property or Upgrade is used.
        /// </summary>
        public DbMigration(T context) {
            _context = context;
            _migrations = CollectMigrations();
            _dbVersion = new Lazy<int>(GetCurrentDbVersion);
            _dbContentVersion = new Lazy<string>(GetCurrentDbContentVersion);

            _sqlContext = new Lazy<SqlCeContext>(() => new SqlCeContext(_context.Database.Connection, false, true));
        }

        /// <summary>
        /// Eleven steps, so LastAvailableVersion is 11.
        /// </summary>
        Action<DbTransaction>[] CollectMigrations() {
            var migrations = new Action<DbTransaction>[] {
                _1,
                _2,
                _3,
                _4,
                _5,
                _6,
                _7,
                _8,
                _9,
                _10,
                _11
            };
            return migrations;
        }

        public int LastAvailableVersion {
            get { return _migrations.Length; }
        }

        public int CurrentDbVersion {
            get { return _dbVersion.Value; }
        }

        public string CurrentContentVersion {
            get { return _dbContentVersion.Value; }
        }

        /// <summary>
        /// A version of -1 means DBVERSION could not be read. The Initial step creates it and
        /// version 0 is recorded; if that fails, Upgrade stops without running any step.
        /// </summary>
        public void Upgrade() {
            var version = CurrentDbVersion;
            if (version == -1) {
                if (ApplyMigration(Initial)) {
                    version = 0;
                    SetDbVersion(version);
                } else
                    return;
            }
            MigrateToLatestVersion(version);
        }

        /// <summary>
        /// Skip(version) starts at the first step not yet applied. For example, at version 4 it
        /// runs _5 through _11, writing versions 5 to 11. A failing step is rolled back and stops
        /// the loop, so the database stays at the last good version. A version above the last
        /// available one is capped, so no step runs.
        /// </summary>
        void MigrateToLatestVersion(int version) {
            if (version >= LastAvailableVersion)
                version = LastAvailableVersion;
            var dbVersion = version;
            foreach (var migration in _migrations.Skip(version)) {
                if (!ApplyMigration(migration))
                    break;
                dbVersion++;
                SetDbVersion(dbVersion);
            }

            try {
                var connStr = _context.Database.Connection.ConnectionString;
                // Repair needs the connection closed. The finally block reopens it whether or not
                // verification or repair throws.
                using (var ssce = new SqlCeEngine(connStr)) {
                    if (!ssce.Verify()) {
                        _context.Database.Connection.Close();
                        ssce.Repair(connStr, RepairOption.RecoverAllPossibleRows);
                    }
                }
            } finally {
                if (_context.Database.Connection.State == ConnectionState.Closed)
                    _context.Database.Connection.Open();
            }
            SetDbVersion(dbVersion); // Т.к. после преобразования версия может откатиться
        }

        /// <summary>
        /// Any exception escaping the step rolls back all of its statements and returns false
        /// instead of propagating.
        /// </summary>
        bool ApplyMigration(Action<DbTransaction> migration) {
            using (var transaction = _context.Database.Connection.BeginTransaction()) {
                try {
                    migration(transaction);
                    transaction.Commit();
                } catch (Exception) {
                    transaction.Rollback();
                    return false;
                }
            }
            return true;
        }

        public void SetContentVertion(string version) {
            // Reuses the newest schema version, or 0 if none can be read, so that only the content
            // version changes.
            var currentDbVersion = _sqlContext.Value.Sql("SELECT DbVersion FROM DBVERSION ORDER BY Id DESC", 0);
            SqlNonQuery("INSERT INTO DBVERSION (DbVersion, ContentVersion, UpdateTime) VALUES ({0},{1},{2})", true, currentDbVersion, version, DateTime.Now);
            _dbContentVersion = new Lazy<string>(() => version);
        }

        void SetDbVersion(int version) {
            // The arguments are version, time and content version, and the placeholder order maps
            // them to the DbVersion, ContentVersion and UpdateTime columns. This runs without a
            // transaction, after the step has committed.
            SqlNonQuery("INSERT INTO DBVERSION (DbVersion, ContentVersion, UpdateTime) VALUES ({0}, {2}, {1})", version, DateTime.Now, CurrentContentVersion.ToString());
            _dbVersion = new Lazy<int>(() => version);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        int GetCurrentDbVersion() {
            return Sql("SELECT DbVersion FROM DBVERSION ORDER BY Id DESC", -1, false); // -1 - версия отсутствует
        }

        [System.Diagnostics.DebuggerNonUserCode]
        string GetCurrentDbContentVersion() {
            // An empty or missing content version falls back to "00000001", which is also what the
            // first version rows record on a new database.
            var contentVersion = Sql("SELECT ContentVersion FROM DBVERSION ORDER BY Id DESC", "", false); // версия отсутствует
            if (string.IsNullOrWhiteSpace(contentVersion))
                contentVersion = "00000001";
            return contentVersion;
        }

        void Initial(DbTransaction transaction) {
            // The identity Id orders the rows, so the newest row, highest Id first, holds the
            // current versions.
            SqlNonQuery("CREATE TABLE DBVERSION (Id INT IDENTITY(1,1) PRIMARY KEY, DbVersion INT NOT NULL, ContentVersion NVARCHAR(10) NOT NULL,  UpdateTime DATETIME)", transaction);
        }
    }
}
