/*
 * Upgrades the user database's schema and data in numbered steps. Each _N method takes one shared
 * DbTransaction and runs SQL through the SqlNonQuery and Sql helpers against the lazily created
 * user SqlContext, then logs success. The steps reshape ticket and student categories, compute
 * image hashes, add indexes and foreign keys, and in _8 replace the local category and test type
 * rows with rows read from the official tickets database. UpdateCategory is a shared
 * insert-or-describe routine used by several steps. When a step has to change users' existing
 * rows, it can queue a message through the delayed notification service.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.SqlCE.Sql;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Extensions.NullObject;
using Dorleria.Toolkit.Localization;
using Dorleria.Toolkit.Notifications;
using SharedNetExam;
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;

namespace Dorleria.NetExam.Infrastructure.SqlCE.Migrations
{
    internal partial class DbMigration<T> : IDisposable where T : DbContext
    {
        #region Fields

        /// <summary>
        /// Context that every Sql and SqlNonQuery helper below runs against; it is created on first
        /// use, so no connection is opened until a step issues SQL.
        /// </summary>
        private readonly Lazy<SqlContext> _sqlContextUserBase;
        /// <summary>
        /// Second lazily created context; _8 only reads TicketCategories, TestType and
        /// TestTypesToTicketCategoriesLinks from it and writes nothing back.
        /// </summary>
        private readonly Lazy<SqlContext> _sqlContextOfficialTicketsBase;
        private readonly T _contextUser;
        private readonly T _contextOfficialTickets;
        /// <summary>
        /// Delegates with the same shape as the _N step methods, each taking the transaction that
        /// the step's SQL must join.
        /// </summary>
        private readonly Action<DbTransaction>[] _migrations;
        /// <summary>
        /// Receives messages that _1 and _8 push when stored user data was changed in a way the
        /// user should know about.
        /// </summary>
        private readonly IDelayedNotificationService _notificationService;
        /// <summary>
        /// Not readonly, unlike the other lazies, so it can be replaced with a fresh Lazy after it
        /// has been evaluated.
        /// </summary>
        private Lazy<int> _dbVersion;
        private readonly LazyEx<string> _dbContentVersion;
        #endregion

        #region Static
        /// <summary>
        /// Upserts a ticket category by id. When a row with that id exists, only its description
        /// changes. Otherwise same-named rows are flagged legacy and a new row is inserted.
        /// Example: a call for DOPOG_cistern with ordinal 101 and no row with that id marks a row
        /// named "dopog_cistern" (any case) as legacy and adds the new id.
        /// </summary>
        private void UpdateCategory(DbTransaction transaction, Guid id, String name, String description, Int32 ordinal)
        {
            // A zero count means no row carries this id, which is the only case that leads to
            // flagging and inserting.
            if (SqlNonQuery("UPDATE TicketCategories SET description = {0} WHERE id = {1}", false, transaction, description, id) == 0)
            {
                // The name match is case-insensitive, so an older row spelled "Dopog" is flagged
                // as well before the new row with the same name is added.
                SqlNonQuery("UPDATE TicketCategories SET legacy = 1 WHERE UPPER(name) = UPPER({0})", false, transaction, name);
                // This insert passes true for throwOnSqlError while the two updates pass false.
                SqlNonQuery("INSERT INTO TicketCategories (id, name, description, ordinalNum) VALUES ({0},{1},{2},{3})", true, transaction, id, name, description, ordinal);
            }
        }

        /// <summary>
        /// First step: archive flags, the StudentCategories table, descriptions for the three fixed
        /// categories, and remapping of the students' old category codes to the new
        /// StudentCategories ids.
        /// </summary>
        private void _1(DbTransaction transaction)
        {
            // NOT NULL with DEFAULT(0) gives existing rows 0 when the column is added; the UPDATEs
            // below set any remaining nulls to 0 as well.
            SqlNonQuery("ALTER TABLE Images ADD isArchive BIT NOT NULL DEFAULT(0)", false, transaction);
            SqlNonQuery("ALTER TABLE Questions ADD isArchive BIT NOT NULL DEFAULT(0)", false, transaction);
            SqlNonQuery("ALTER TABLE Tickets ADD isArchive BIT NOT NULL DEFAULT(0)", false, transaction);

            SqlNonQuery("UPDATE Questions SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL", false, transaction);
            SqlNonQuery("UPDATE Tickets SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL", false, transaction);
            SqlNonQuery("UPDATE Images SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL", false, transaction);

            // create table StudentCategories
            SqlNonQuery("CREATE TABLE StudentCategories (Id INT PRIMARY KEY, Ordinal INT NOT NULL, Name NVARCHAR(10) NOT NULL, TicketCategoryId UNIQUEIDENTIFIER NOT NULL)", false, transaction);

            // The description column must exist before UpdateCategory runs, because its first
            // statement writes to that column.
            SqlNonQuery("ALTER TABLE TicketCategories ADD description NVARCHAR(1024)", false, transaction);
            // dopog, abCategory and cdCategory are the fixed category ids that the
            // StudentCategories rows below and _4 refer to.
            UpdateCategory(transaction, dopog, "DOPOG", "Опасные грузы", 100);
            UpdateCategory(transaction, abCategory, "AB", "Комплект «М» и «А1-В»", 1);
            UpdateCategory(transaction, cdCategory, "CD", "Комплект «С1-D», «Tm» и «Tb»", 2);

            #region Migrates Student's Categories 
            // Ids 0 to 15 point to the AB or CD category, and Id 100 points to DOPOG. The Ordinal
            // values set here are reassigned in _3.
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 0, "M", 1, abCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 1, "A1", 2, abCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 2, "A", 3, abCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 3, "B1", 4, abCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 4, "B", 5, abCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 5, "BE", 6, abCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 6, "С1", 7, cdCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 7, "С1Е", 8, cdCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 8, "C", 9, cdCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 9, "СЕ", 10, cdCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 10, "D1", 11, cdCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 11, "D1E", 12, cdCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 12, "D", 13, cdCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 13, "DE", 14, cdCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 14, "Tm", 15, cdCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 15, "Tb", 16, cdCategory);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 100, "DOPOG", 17, dopog);

            // Old codes are rewritten from the highest to the lowest, so no value this pass
            // produces is read again later. For example, old 4 becomes 12 before old 1 becomes 4,
            // so a student who started at 1 ends at 4 and not 12.
            SqlNonQuery("UPDATE Students SET category_type = 100 WHERE category_type = 7", transaction); // DOPOG
            SqlNonQuery("UPDATE Students SET category_type = 15 WHERE category_type = 6", transaction); // Tb
            SqlNonQuery("UPDATE Students SET category_type = 14 WHERE category_type = 5", transaction); // Tm
            SqlNonQuery("UPDATE Students SET category_type = 12 WHERE category_type = 4", transaction); // D
            SqlNonQuery("UPDATE Students SET category_type = 8  WHERE category_type = 2", transaction); // С
            SqlNonQuery("UPDATE Students SET category_type = 4  WHERE category_type = 1", transaction); // B
            // Old 0 becomes 2. It must run after 2 has already become 8, or these students would
            // move on to 8.
            SqlNonQuery("UPDATE Students SET category_type = 2  WHERE category_type = 0", transaction); // A

            // Old code 3 is merged into 8, the same target as old 2. The update count decides
            // whether users are told about the merge.
            var rowsUpdate = SqlNonQuery("UPDATE Students SET category_type = 8 WHERE category_type = 3", transaction); // BC  -> C
            if (rowsUpdate > 0)
            {
                // The message says that candidates who held the combined B, C category were given
                // category C.
                _notificationService.Do(x =>
                {
                    var title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
                    var message = LocalizableString.Create("DBUpdate.BCToBNotificationText", "Кандидатами, имеющим категорию «В, С» при обновлении была присвоена категория «С».");
                    x.PushMessage(title, message);
                });
            }
            NLoggerWrapper.Info("Migration1 successed");
            #endregion
        }

        /// <summary>
        /// Second step: it only hands the user context and the open transaction to
        /// DbLookupDataUpdater to fill image hashes.
        /// </summary>
        private void _2(DbTransaction transaction)
        {
            DbLookupDataUpdater.InitializeImageHashes(_sqlContextUserBase.Value, transaction);
            NLoggerWrapper.Info("Migration2 successed");
        }

        /// <summary>
        /// Reorders StudentCategories by writing Ordinal for each Id. For example, Id 2 moves to
        /// the first position (0) and Id 0 moves to 13. Id 100 is not touched and keeps the ordinal
        /// of 17 set in _1.
        /// </summary>
        private void _3(DbTransaction transaction)
        {
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 0 WHERE  Id = 2", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 1 WHERE  Id = 1", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 2 WHERE  Id = 4", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 3 WHERE  Id = 3", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 4 WHERE  Id = 8", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 5 WHERE  Id = 6", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 6 WHERE  Id = 12", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 7 WHERE  Id = 10", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 8 WHERE  Id = 5", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 9 WHERE  Id = 9", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 10 WHERE Id = 7", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 11 WHERE Id = 13", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 12 WHERE Id = 11", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 13 WHERE Id = 0", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 14 WHERE Id = 14", transaction);
            SqlNonQuery("UPDATE StudentCategories SET Ordinal = 15 WHERE Id = 15", transaction);
            NLoggerWrapper.Info("Migration3 successed");
        }

        /// <summary>
        /// Makes sure the three fixed categories exist under their fixed ids. It then points
        /// references from same-named rows that have other ids at them and deletes those other
        /// rows.
        /// </summary>
        private void _4(DbTransaction transaction)
        {
            // These inserts pass false for throwOnSqlError, so a failing insert here, for instance
            // one whose id already exists from _1, does not use the throwing path.
            SqlNonQuery("INSERT INTO TicketCategories (id, name, ordinalNum, description) VALUES({0}, {1}, {2}, {3})", false, transaction, abCategory, "AB", 1, "Комплект «М» и «А1-В»");
            SqlNonQuery("INSERT INTO TicketCategories (id, name, ordinalNum, description) VALUES({0}, {1}, {2}, {3})", false, transaction, cdCategory, "CD", 2, "Комплект «С1-D», «Tm» и «Tb»");
            SqlNonQuery("INSERT INTO TicketCategories (id, name, ordinalNum, description) VALUES({0}, {1}, {2}, {3})", false, transaction, dopog, "DOPOG", 100, "Опасные грузы");

            // ищем потерянные категории
            var losedCategories = _sqlContextUserBase.Value.GetRows(() => new { SourceId = Guid.Empty, TargetId = Guid.Empty },
                    "select a.id SourceId, b.id TargetId from TicketCategories a, TicketCategories b WHERE a.name = b.name AND a.id <> b.id and a.id not in ({0})", transaction, new[] { dopog, abCategory, cdCategory })
                .ToList();

            // Each pair joins two rows with the same name and different ids, where the source is
            // not one of the three fixed ids. For example, an "AB" row with id X paired with the
            // abCategory row gives SourceId X and TargetId abCategory. References are moved from X
            // to the target in three tables.
            foreach (var losedCategory in losedCategories)
            {
                // In this query {1} is the new id and {0} the old id. The argument order is
                // source, then target.
                var affectedGroup = SqlNonQuery("UPDATE Groups SET TicketCategories_id = {1} WHERE TicketCategories_id = {0}", transaction, losedCategory.SourceId, losedCategory.TargetId);
                Trace.WriteLine("[M4] Groups affected: " + affectedGroup);

                var affectedTickets = SqlNonQuery("UPDATE Tickets SET categoryId = {1} WHERE categoryId = {0}", transaction, losedCategory.SourceId, losedCategory.TargetId);
                Trace.WriteLine("[M4] Tickets affected: " + affectedTickets);

                var affectedStudentCategories = SqlNonQuery("UPDATE StudentCategories SET TicketCategoryId = {1} WHERE TicketCategoryId = {0}", transaction, losedCategory.SourceId, losedCategory.TargetId);
                Trace.WriteLine("[M4] Student categories affected: " + affectedStudentCategories);
            }

            // The guard skips the DELETE when nothing was found, so no IN list is built from an
            // empty sequence.
            if (losedCategories.Any())
            {
                SqlNonQuery("DELETE FROM TicketCategories WHERE id IN ({0})", transaction, losedCategories.Select(x => x.SourceId));
            }

            NLoggerWrapper.Info("Migration4 successed");
        }

        /// <summary>
        /// Adds three more categories through UpdateCategory. Each uses its name as its
        /// description, and the ordinals are 101, 200 and 300.
        /// </summary>
        private void _6(DbTransaction transaction)
        {
            UpdateCategory(transaction,
                TicketCategories.DOPOG_cistern,
                nameof(TicketCategories.DOPOG_cistern),
                nameof(TicketCategories.DOPOG_cistern),
                101);
            UpdateCategory(transaction,
                TicketCategories.Crane,
                nameof(TicketCategories.Crane),
                nameof(TicketCategories.Crane),
                200);
            UpdateCategory(transaction,
                TicketCategories.Excavator,
                nameof(TicketCategories.Excavator),
                nameof(TicketCategories.Excavator),
                300);
            NLoggerWrapper.Info("Migration6 successed");
        }

        /// <summary>
        /// Adds six NetComp categories with ordinals 210 to 215, using the same name-as-description
        /// rule as _6.
        /// </summary>
        private void _7(DbTransaction transaction)
        {
            UpdateCategory(transaction,
                TicketCategories.NetComp.A1,
                nameof(TicketCategories.NetComp.A1),
                nameof(TicketCategories.NetComp.A1),
                210);
            UpdateCategory(transaction,
                TicketCategories.NetComp.B,
                nameof(TicketCategories.NetComp.B),
                nameof(TicketCategories.NetComp.B),
                211);
            UpdateCategory(transaction,
                TicketCategories.NetComp.C,
                nameof(TicketCategories.NetComp.C),
                nameof(TicketCategories.NetComp.C),
                212);
            UpdateCategory(transaction,
                TicketCategories.NetComp.D,
                nameof(TicketCategories.NetComp.D),
                nameof(TicketCategories.NetComp.D),
                213);
            UpdateCategory(transaction,
                TicketCategories.NetComp.E,
                nameof(TicketCategories.NetComp.E),
                nameof(TicketCategories.NetComp.E),
                214);
            UpdateCategory(transaction,
                TicketCategories.NetComp.F,
                nameof(TicketCategories.NetComp.F),
                nameof(TicketCategories.NetComp.F),
                215);
            NLoggerWrapper.Info("Migration7 successed");
        }

        /// <summary>
        /// Large restructuring step. It moves the category and instructor links off Tickets, copies
        /// reference tables from the official database, assigns every ticket a test type and
        /// repairs exam questions whose ticket link is null.
        /// </summary>
        private void _8(DbTransaction transaction)
        {
            // The ticket list is read first, while Tickets still has categoryId and
            // instructors_id. Both columns are dropped further down, and the per-ticket update
            // near the end loops over this list. This read passes no transaction.
            var tickets = _sqlContextUserBase.Value
            .GetRows(() => new
            {
                ticketId = Guid.Empty,
                ticketName = string.Empty,
                ticketCategoryName = string.Empty,
                instructors_id = Guid.Empty
            }, "SELECT ti.id ticketId, ti.name ticketName, cat.name ticketCategoryName, ti.instructors_id instructors_id FROM [Tickets] ti LEFT JOIN [TicketCategories] cat ON ti.[categoryId] = cat.[id]")
            .ToList();

            // This must run before instructors_id is dropped below. Tickets with no instructor and
            // a nonzero TestKind are archived.
            SqlNonQuery("UPDATE Tickets SET isArchive = {0} WHERE instructors_id is null and TestKind != 0", transaction, true);

            // These statements use the throwing overload. The index statements further down pass
            // false for throwOnSqlError.
            SqlNonQuery("CREATE INDEX [IXFK_InstructorTickets_Instructors] ON [InstructorTickets] ([instructorId] ASC);", transaction);
            SqlNonQuery("CREATE INDEX [IXFK_InstructorTickets_Tickets] ON [InstructorTickets] ([ticketId] ASC);", transaction);
            SqlNonQuery("ALTER TABLE [TestType] ADD CONSTRAINT [UQ__TestType__000000000000030F] UNIQUE ([id]);", transaction);
            SqlNonQuery("CREATE INDEX [IXFk_TestTypeToCategoryLinks_TestTypes] ON [TestTypesToTicketCategoriesLinks] ([testType_id] ASC);", transaction);
            SqlNonQuery("CREATE INDEX [IXFK_TestTypeToCategoryLinks_TicketCategories] ON [TestTypesToTicketCategoriesLinks] ([ticketCategory_id] ASC);", transaction);
            SqlNonQuery("ALTER TABLE [TestTypesToTicketCategoriesLinks] ADD CONSTRAINT [UQ__TestTypesToTicketCategoriesLinks__00000000000001E0] UNIQUE ([id]);", transaction);

            // Deleting an instructor cascades to its InstructorTickets rows. Deleting or updating
            // a ticket is not allowed while link rows still refer to it.
            SqlNonQuery("ALTER TABLE [InstructorTickets] ADD CONSTRAINT [FK_InstructorTickets_Instructors] FOREIGN KEY ([instructorId]) REFERENCES [Instructors]([id]) ON DELETE CASCADE ON UPDATE CASCADE;", transaction);
            SqlNonQuery("ALTER TABLE [InstructorTickets] ADD CONSTRAINT [FK_InstructorTickets_Tickets] FOREIGN KEY ([ticketId]) REFERENCES [Tickets]([id]) ON DELETE NO ACTION ON UPDATE NO ACTION;", transaction);
            SqlNonQuery("ALTER TABLE [TestTypesToTicketCategoriesLinks] ADD CONSTRAINT [FK_TestTypesToTicketCategoriesLinks_ToTestTypes] FOREIGN KEY ([testType_id]) REFERENCES [TestType]([id]) ON DELETE CASCADE ON UPDATE CASCADE;", transaction);
            SqlNonQuery("ALTER TABLE [TestTypesToTicketCategoriesLinks] ADD CONSTRAINT [FK_TestTypesToTicketCategoriesLinks_ToTicketCategories] FOREIGN KEY ([ticketCategory_id]) REFERENCES [TicketCategories]([id]) ON DELETE CASCADE ON UPDATE CASCADE;", transaction);

            SqlNonQuery("ALTER TABLE[ExamQuestion] DROP COLUMN[OriginalQuestionId];", transaction);


            // These index statements pass false for throwOnSqlError, unlike the schema changes
            // around them.
            SqlNonQuery("CREATE INDEX[IX_SHADOWANSWERS_XX1] ON[ShadowAnswers]([ExamQuestionId] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX[IX_SHADOWANSWERS_XX2] ON[ShadowAnswers]([ExamQuestionId] ASC,[ordinalNumber] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX[IX_SHADOWANSWERS_XX3] ON[ShadowAnswers] ([ordinalNumber] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX[IX_SHADOWANSWERS_XX4] ON[ShadowAnswers] ([ExamQuestionId] ASC,[isCorrect] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX[IX_SHADOWANSWERS_XX5] ON[ShadowAnswers] ([isCorrect] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX[IX_SHADOWANSWERS_XX6] ON[ShadowAnswers] ([isCorrect] ASC,[ordinalNumber] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX[IX_SHADOWANSWERS_XX7] ON[ShadowAnswers] ([ExamQuestionId] ASC, [ordinalNumber] ASC, [isCorrect] ASC);", false, transaction);

            SqlNonQuery("CREATE INDEX [IX_EXAMQUESTION_XX1] ON [ExamQuestion] ([Ticket_id] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX [IX_EXAMQUESTION_XX2] ON [ExamQuestion] ([Ticket_id] ASC,[OriginalNum] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX [IX_EXAMQUESTION_XX3] ON [ExamQuestion] ([CategoryId] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX [IX_EXAMQUESTION_XX4] ON [ExamQuestion] ([CategoryId] ASC,[OriginalNum] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX [IX_EXAMQUESTION_XX5] ON [ExamQuestion] ([OriginalNum] ASC);", false, transaction);

            SqlNonQuery("CREATE INDEX[IX_EXAMSTUDENTS_EXAMQUESTIONID] ON[ExamStudents]([ExamQuestionId] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX [IX_EXAMSTUDENTS_EXAMBONUSEXAMQUEST] ON [ExamStudents] ([student_id] ASC,[isBonus] ASC,[ExamQuestionId] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX [IX_EXAMSTUDENTS_STUDQUESTNUMEXAMQUEST] ON [ExamStudents] ([student_id] ASC,[ExamQuestionId] ASC,[testing_num] ASC);", false, transaction);
            SqlNonQuery("CREATE INDEX [IX_EXAMSTUDENTS_STUDQUESTNUMBONUSEXAMQUEST] ON [ExamStudents] ([student_id] ASC,[ExamQuestionId] ASC,[testing_num] ASC,[isBonus] ASC);", false, transaction);

            // Both constraints are dropped first so that categoryId and instructors_id, which they
            // cover, can be dropped next.
            SqlNonQuery("ALTER TABLE [Tickets] DROP CONSTRAINT [i2tc];", transaction);
            SqlNonQuery("ALTER TABLE [Tickets] DROP CONSTRAINT [tickets2instructors];", transaction);

            SqlNonQuery("ALTER TABLE[Tickets] DROP COLUMN[categoryId];", transaction);
            SqlNonQuery("ALTER TABLE [Tickets] DROP COLUMN [instructors_id];", transaction);

            // Removes the columns that UpdateCategory writes to (description and legacy) and drops
            // StudentCategories. From here on, UpdateCategory and the earlier steps' statements no
            // longer match this schema.
            SqlNonQuery("ALTER TABLE [TicketCategories] DROP COLUMN [description];", transaction);
            SqlNonQuery("ALTER TABLE [TicketCategories] DROP COLUMN [legacy];", false, transaction);
            SqlNonQuery("DROP TABLE[StudentCategories];", transaction);

            SqlNonQuery("ALTER TABLE[Images] DROP COLUMN[IsArchive]", transaction);
            SqlNonQuery("ALTER TABLE[Images] DROP CONSTRAINT[i2qc];", transaction);

            // The index, then the constraint, then the column are dropped in that order. This
            // removes the last link from Groups to ticket categories that _4 updated.
            SqlNonQuery("DROP INDEX [Groups].[IX_GROUP_XX3];", transaction);
            SqlNonQuery("ALTER TABLE [Groups] DROP CONSTRAINT [group2tc];", transaction);
            SqlNonQuery("ALTER TABLE [Groups] DROP COLUMN [TicketCategories_id];", transaction);


            // Clears the local categories before copying. Because of the cascade foreign key added
            // above, this also deletes the local TestTypesToTicketCategoriesLinks rows that point
            // at them.
            SqlNonQuery("DELETE FROM[TicketCategories]", transaction);
            // Categories are read from the official database without a transaction, because that
            // context plays no part in this migration's transaction.
            var ticketCategories = _sqlContextOfficialTicketsBase.Value.GetRows(() =>
                new { id = Guid.Empty, name = string.Empty, ordinalNum = 0 },
                "SELECT id, name, ordinalNum FROM [TicketCategories]"
            ).ToList();
            // Each copied row keeps its official id, so link rows copied below refer to the same
            // ids.
            ticketCategories.ForEach(t => SqlNonQuery("INSERT INTO [TicketCategories] (id, name, ordinalNum) VALUES ({0}, {1}, {2})", transaction, t.id, t.name, t.ordinalNum));

            // TestType is not cleared before the copy, so rows already stored stay alongside the
            // copied ones.
            var testTypes = _sqlContextOfficialTicketsBase.Value.GetRows(() =>
                new { id = Guid.Empty, name = String.Empty },
                "SELECT id, name FROM [TestType]"
            ).ToList();
            testTypes.ForEach(t => SqlNonQuery("INSERT INTO [TestType] (id, name) VALUES ({0}, {1})", transaction, t.id, t.name));

            var testTypesToTicketCategories = _sqlContextOfficialTicketsBase.Value.GetRows(() =>
                    new { id = Guid.Empty, testType_id = Guid.Empty, ticketCategory_id = Guid.Empty },
                "SELECT id, testType_id, ticketCategory_id  FROM [TestTypesToTicketCategoriesLinks]"
            ).ToList();
            // Links are inserted last, after both tables they reference have been filled.
            testTypesToTicketCategories.ForEach(t => SqlNonQuery("INSERT INTO [TestTypesToTicketCategoriesLinks] (id, testType_id, ticketCategory_id) VALUES ({0}, {1}, {2})", transaction, t.id, t.testType_id, t.ticketCategory_id));
            var avaibleTicketCategoriesName = global::Common.TicketCategoryListProtected.AvaibleTicketCategories.Select(tc => tc.Key).ToList();


            // Set when at least one existing ticket got the new test type. It decides whether the
            // exam warning below is shown.
            bool userTicketsUpdated = false;


            // Every ticket read at the start gets the same fixed test type id. A ticket whose row
            // is no longer found by id (zero rows updated) is archived instead.
            tickets.ForEach(ticket =>
            {
                int rowsAffected = SqlNonQuery("UPDATE [Tickets] SET testtype_id = 'BA000000-0000-0000-0000-00000002B000' WHERE id = {0}", transaction, ticket.ticketId);
                if (rowsAffected == 0)
                    SqlNonQuery("UPDATE [Tickets] SET isArchive = {0} WHERE id = {1}", transaction, true, ticket.ticketId);
                else
                    userTicketsUpdated = true;
            });
            // The foreign key is added only after the loop has written testtype_id for each ticket
            // read earlier.
            SqlNonQuery("ALTER TABLE [Tickets] ADD CONSTRAINT [FX_TicketsToTestTypes] FOREIGN KEY ([testType_id]) REFERENCES [TestType]([id]) ON DELETE CASCADE ON UPDATE CASCADE;", transaction);

            // Exam questions with no ticket link are read inside the transaction, so the result
            // reflects the changes made above.
            var donWithoutTickets = _sqlContextUserBase.Value.GetRows(() =>
                    new { questionId = Guid.Empty, questionTicketName = String.Empty },
                "SELECT [id] questionId,[TicketName] questionTicketName FROM [ExamQuestion] WHERE Ticket_Id is NULL;", transaction
            ).ToList();
            // Each orphan question is linked to the ticket whose name matches its stored
            // TicketName. When the UPDATE changes no row, the question is deleted.
            donWithoutTickets.ForEach(q =>
            {
                // The WHERE clause matches on the question id, so the row count shows whether the
                // question row was found. It does not show whether a ticket name matched.
                int rowsAffected = SqlNonQuery("UPDATE [ExamQuestion] SET ticket_Id = (SELECT id FROM tickets where Name = {0}) WHERE id = {1}", transaction, q.questionTicketName, q.questionId);
                if (rowsAffected == 0)
                    SqlNonQuery("DELETE FROM [ExamQuestion] WHERE id = {0}", transaction, q.questionId);
            });
            // The message tells the user to delete the exams they created earlier and take them
            // again.
            if (userTicketsUpdated)
            {
                // The push is run through the WPF dispatcher of the current thread. Invoke on the
                // thread's own dispatcher runs the delegate synchronously.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                    _notificationService.Do(x =>
                    {
                        var title = LocalizableString.Create("DBUpdate.MsgBoxTitle", "Обновление базы данных");
                        var message = LocalizableString.Create("DBUpdate.UpdateTickets", "Для полноценной работы системы, требуется удалить созданные ранее экзамены, и пройти эти экзамены заново");
                        x.PushMessage(title, message);
                    }));
            }
            NLoggerWrapper.Info("Migration8 successed");
        }


        #endregion

        #region SqlHelpers

        /// <summary>
        /// Scalar query without a transaction. It forwards null as the transaction to the overload
        /// below.
        /// </summary>
        [DebuggerStepThrough]
        private TResult Sql<TResult>(string query, TResult defaultValue, bool throwOnSqlError, params object[] args)
        {
            return this.Sql<TResult>(query, defaultValue, throwOnSqlError, null, args);
        }

        /// <summary>
        /// Runs a scalar query on the user context. defaultValue is passed twice: once as
        /// InvokeSql's fallback and once as the state that ExecuteScalarInternal returns for
        /// DBNull.
        /// </summary>
        [DebuggerStepThrough]
        private TResult Sql<TResult>(string query, TResult defaultValue, bool throwOnSqlError, DbTransaction transaction, params object[] args)
        {
            // Binding the method group to an explicit Func fixes the generic TResult for
            // InvokeSql.
            Func<IDbCommand, object, TResult> f = ExecuteScalarInternal<TResult>;
            return _sqlContextUserBase.Value.InvokeSql(query, args, f, defaultValue, throwOnSqlError, transaction, defaultValue);
        }

        [DebuggerStepThrough]
        private TResult ExecuteScalarInternal<TResult>(IDbCommand x, object state)
        {
            // Only DBNull is mapped to the default. Any other value, including a null from a query
            // with no rows, goes to the direct cast.
            var value = x.ExecuteScalar();
            return value is DBNull ? (TResult)state : (TResult)value;
        }

        /// <summary>
        /// Simplest form: no transaction, and throwOnSqlError is true.
        /// </summary>
        [DebuggerStepThrough]
        private int SqlNonQuery(string query, params object[] args)
        {
            return SqlNonQuery(query, true, args);
        }

        /// <summary>
        /// Used by most migration statements: the SQL joins the given transaction, and
        /// throwOnSqlError is true.
        /// </summary>
        [DebuggerStepThrough]
        private int SqlNonQuery(string query, DbTransaction transaction, params object[] args)
        {
            return SqlNonQuery(query, true, transaction, args);
        }

        /// <summary>
        /// Runs without a transaction. -1 is the default count handed to InvokeSql, and the state
        /// argument is null because ExecuteNonQueryInternal needs none here.
        /// </summary>
        [DebuggerStepThrough]
        private int SqlNonQuery(string query, bool throwOnSqlError, params object[] args)
        {
            return _sqlContextUserBase.Value.InvokeSql(query, args, ExecuteNonQueryInternal, -1, throwOnSqlError, null, null);
        }
        #endregion
    }
}
