/*
 * Upgrades a SQL CE database behind an Entity Framework DbContext. The MigrateToNN steps take the
 * caller's DbTransaction and do four kinds of work: add tables and columns, insert ticket and
 * student category rows, remap stored student category codes and bulk-load image mappings.
 * UpdateCategory is their shared helper: it either refreshes a category's description or retires
 * same-named rows and inserts a new one. InvalidateSchema works apart from the steps. It compares
 * table and column names from the EF model with INFORMATION_SCHEMA, then creates missing tables
 * and adds missing columns in one transaction on the lazily created SqlContext. That transaction
 * is rolled back and the error rethrown if any statement fails.
 */
namespace Dorleria.NetExam.Infrastructure.SqlCE.Migrations
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Text;
    using Dorleria.NetExam.Infrastructure.Common;
    using Dorleria.NetExam.Infrastructure.Entities;
    using Dorleria.NetExam.Infrastructure.SqlCE.Sql;
    using Dorleria.Toolkit;
    using Dorleria.Toolkit.Extensions;
    using Dorleria.Toolkit.Localization;
    using Dorleria.Toolkit.Notifications;

    internal partial class DbMigration<T> : IDisposable where T : DbContext
    {
        #region Fields

        /// <summary>
        /// Created on first use and shared by the migration steps, the bulk insert and
        /// InvalidateSchema, so all of them run on the same connection and transaction state.
        /// </summary>
        private readonly Lazy<SqlContext> _sqlContext;
        /// <summary>
        /// EF context whose model metadata GetCodeDbSchema reads to build the expected schema; the
        /// database is not queried through it here.
        /// </summary>
        private readonly T _context;
        /// <summary>
        /// Upgrade steps with the same shape as the MigrateToNN methods: each receives the
        /// transaction it must run inside.
        /// </summary>
        private readonly Action<DbTransaction>[] _migrations;
        /// <summary>
        /// Receives the user-facing message MigrateTo17 pushes when students were moved to a
        /// different category.
        /// </summary>
        private readonly IDelayedNotificationService _notificationService;
        /// <summary>
        /// Not readonly, so the lazily read version can be replaced with a fresh Lazy after the
        /// database changes.
        /// </summary>
        private Lazy<int> _dbVersion;
        private readonly LazyEx<string> _dbContentVersion;
        private bool _isDisposed;

        #endregion Fields

        /// <summary>
        /// Ensures three categories exist under their fixed ids, with ordinals 101, 200 and 300
        /// used only if a row has to be inserted.
        /// </summary>
        void MigrateTo20 ( DbTransaction transaction )
        {
            UpdateCategory(transaction, TicketCategories.DOPOG_cistern, "DOPOG_cistern", "DOPOG_cistern", 101);
            UpdateCategory(transaction, TicketCategories.Crane, "Crane", "Crane", 200);
            UpdateCategory(transaction, TicketCategories.Excavator, "Excavator", "Excavator", 300);
        }

        /// <summary>
        /// Each category id gets a matching StudentCategories row whose Id equals its Ordinal (210
        /// to 215). The category rows must exist first because the inserts reference their ids.
        /// </summary>
        void MigrateTo19 ( DbTransaction transaction )
        {
            UpdateCategory(transaction, TicketCategories.NetComp.A1, "A1", "A1", 210);
            UpdateCategory(transaction, TicketCategories.NetComp.B, "B", "B", 211);
            UpdateCategory(transaction, TicketCategories.NetComp.C, "C", "C", 212);
            UpdateCategory(transaction, TicketCategories.NetComp.D, "D", "D", 213);
            UpdateCategory(transaction, TicketCategories.NetComp.E, "E", "E", 214);
            UpdateCategory(transaction, TicketCategories.NetComp.F, "F", "F", 215);

            // Parameters fill the {0}..{3} placeholders in order: Id, Name, Ordinal,
            // TicketCategoryId.
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 210, "A1", 210, TicketCategories.NetComp.A1);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 211, "B", 211, TicketCategories.NetComp.B);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 212, "C", 212, TicketCategories.NetComp.C);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 213, "D", 213, TicketCategories.NetComp.D);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 214, "E", 214, TicketCategories.NetComp.E);
            SqlNonQuery("INSERT INTO StudentCategories (Id, Name, Ordinal, TicketCategoryId) VALUES({0},{1},{2},{3})", false, transaction, 215, "F", 215, TicketCategories.NetComp.F);
        }
        /// <summary>
        /// BulkInsert pulls rows from the lazy iterator inside the given transaction, so the
        /// inserted mappings commit or roll back with the rest of the step.
        /// </summary>
        void MigrateTo18 ( DbTransaction transaction )
        {
            _sqlContext.Value.BulkInsert("ImageMappings", EnumerateImages(), transaction);
        }

        /// <summary>
        /// Iterator method: the array below is built only when the caller starts enumerating. Each
        /// entry is then turned into an ImageMapping from its Md5 and Name, in array order.
        /// </summary>
        IEnumerable<ImageMapping> EnumerateImages ()
        {
            var images =
                new[]
                {
                    new ImageEx(154, "Рис_2_15_В  507.BMP", false),
                    new ImageEx(155, "Рис_2_16_МАП  1935.BMP", false),
                    new ImageEx(156, "Рис_2_17_МАП  1936.BMP", false),
                    new ImageEx(157, "Рис_2_18_МСП  5025.BMP", false),
                    new ImageEx(158, "Рис_2_19_МСП  5026.BMP", false),
                    new ImageEx(159, "Рис_2_20_МСП  5027.BMP", false),
                    new ImageEx(160, "Рис_2_21_МАП  1937.BMP", false),
                    new ImageEx(161, "Рис_2_22_МАП  1938.BMP", false),
                    new ImageEx(162, "Рис_2_23_МАП  1939.BMP", false),
                    new ImageEx(163, "Рис_2_24_МАП  1940.BMP", false),
                    new ImageEx(164, "Рис_2_25_МАП  1941.BMP", false),
                    new ImageEx(165, "Рис_2_26_МАП  1942.BMP", false),
                    new ImageEx(166, "Рис_2_27_МАП  1943.BMP", false),
                    new ImageEx(167, "Рис_2_28_МАП  1944.BMP", false),
                    new ImageEx(168, "Рис_2_29_МАП  1945.BMP", false),
                    new ImageEx(169, "Рис_2_30_МАП  1946.BMP", false),
                    new ImageEx(170, "Рис_3_1_В  501.BMP", false),
                    new ImageEx(171, "Рис_3_2_В  502.BMP", false),
                    new ImageEx(172, "Рис_3_3_В  503.BMP", false),
                    new ImageEx(173, "Рис_3_4_В  504.BMP", false),
                    new ImageEx(174, "Рис_3_5_В  505.BMP", false),
                    new ImageEx(175, "Рис_3_6_В  506.BMP", false),
                    new ImageEx(176, "Рис_3_7_В  508.BMP", false),
                    new ImageEx(177, "Рис_3_8_Упр.проход_pic1.jpg", false),
                    new ImageEx(178, "Рис_3_9_Упр.проход_pic2.jpg", false),
                    new ImageEx(179, "Рис_3_10_Упр.проход_pic3.jpg", false),
                    new ImageEx(180, "Рис_3_11_МСП  5028.BMP", false),
                    new ImageEx(181, "Рис_3_12_МСП  5029.BMP", false),
                    new ImageEx(182, "Рис_3_13_МСП  5030.BMP", false),
                    new ImageEx(183, "Рис_3_14_Financial_21.jpg", false),
                    new ImageEx(184, "Рис_3_15_Financial_27.jpg", false),
                    new ImageEx(185, "Рис_3_16_Financial_26.jpg", false),
                    new ImageEx(186, "Рис_3_17_Financial_28.jpg", false),
                    new ImageEx(187, "Рис_4_11_МЖД  7066.BMP", false),
                    new ImageEx(188, "Рис_4_12_МСП  5041.BMP", false),
                    new ImageEx(189, "Рис_4_13_МАП  1947.BMP", false),
                    new ImageEx(190, "Рис_4_14_МАП  1948.BMP", false),
                    new ImageEx(191, "Рис_4_15_МАП  1949.BMP", false),
                    new ImageEx(192, "Рис_4_16_МАП  1950.BMP", false),
                    new ImageEx(193, "Рис_4_17_КСМ  2327.BMP", false),
                    new ImageEx(194, "Рис_4_18_МАП  1951.BMP", false),
                    new ImageEx(195, "Рис_5_1_МАП  1952.BMP", false),
                    new ImageEx(196, "Рис_5_10_МАП  1961.BMP", false),
                    new ImageEx(197, "Рис_5_11_МСП  10083.BMP", false),
                    new ImageEx(198, "Рис_5_12_К  2971.BMP", false),
                    new ImageEx(199, "Рис_5_13_К  2972.BMP", false),
                    new ImageEx(200, "Рис_5_14_К  2973.BMP", false),
                    new ImageEx(201, "Рис_5_15_К  2974.BMP", false),
                    new ImageEx(202, "Рис_5_16_К  2975.BMP", false),
                    new ImageEx(203, "Рис_5_17_К  2976.BMP", false),
                    new ImageEx(204, "Рис_5_18_К  2977.BMP", false),
                    new ImageEx(205, "Рис_5_19_К  2978.BMP", false),
                    new ImageEx(206, "Рис_5_2_В  515.BMP", false),
                    new ImageEx(207, "Рис_5_20_К  2979.BMP", false),
                    new ImageEx(208, "Рис_5_21_КСМ  2328.BMP", false),
                    new ImageEx(209, "Рис_5_3_В  516.BMP", false),
                    new ImageEx(210, "Рис_5_4_В  517.BMP", false),
                    new ImageEx(211, "Рис_5_5_В  518.BMP", false),
                    new ImageEx(212, "Рис_5_6_В  519.BMP", false),
                    new ImageEx(213, "Рис_5_7_В  520.BMP", false),
                    new ImageEx(214, "Рис_5_8_В  521.BMP", false),
                    new ImageEx(215, "Рис_5_9_В  522.BMP", false),
                    new ImageEx(216, "Рис_6_1_Financial_22.jpg", false),
                    new ImageEx(217, "Рис_6_10_П  1162.BMP", false),
                    new ImageEx(218, "Рис_6_11_П  1086.BMP", false),
                    new ImageEx(219, "Рис_6_12_Financial_36.jpg", false),
                    new ImageEx(220, "Рис_6_13_Financial_37.jpg", false),
                    new ImageEx(221, "Рис_6_14_Financial_38.jpg", false),
                    new ImageEx(222, "Рис_6_15_Financial_39.jpg", false),
                    new ImageEx(223, "Рис_6_16_Financial_40.jpg", false),
                    new ImageEx(224, "Рис_6_17_Financial_41.jpg", false),
                    new ImageEx(225, "Рис_6_18_Financial_42.jpg", false),
                    new ImageEx(226, "Рис_6_19_Financial_43.jpg", false),
                    new ImageEx(227, "Рис_6_2_Financial_23.jpg", false),
                    new ImageEx(228, "Рис_6_20_Financial_44.jpg", false),
                    new ImageEx(229, "Рис_6_21_Financial_45.jpg", false),
                    new ImageEx(230, "Рис_6_22_Financial_46.jpg", false),
                    new ImageEx(231, "Рис_6_23_В  509.BMP", false),
                    new ImageEx(232, "Рис_6_24_В  527.BMP", false),
                    new ImageEx(233, "Рис_6_25_МСП  5051.BMP", false),
                    new ImageEx(234, "Рис_6_26_В  528.BMP", false),
                    new ImageEx(235, "Рис_6_27_В  529-1.BMP", false),
                    new ImageEx(236, "Рис_6_28_В  529-2.BMP", false),
                    new ImageEx(237, "Рис_6_29_В  530.BMP", false),
                    new ImageEx(238, "Рис_6_3_Financial_24.jpg", false),
                    new ImageEx(239, "Рис_6_30_В  531.BMP", false),
                    new ImageEx(240, "Рис_6_31_В  532.BMP", false),
                    new ImageEx(241, "Рис_6_32_В  533.BMP", false),
                    new ImageEx(242, "Рис_6_33_В  534.BMP", false),
                    new ImageEx(243, "Рис_6_34_В  535.BMP", false),
                    new ImageEx(244, "Рис_6_35_В  536.BMP", false),
                    new ImageEx(245, "Рис_6_36_В  537.BMP", false),
                    new ImageEx(246, "Рис_6_37_В  538.BMP", false),
                    new ImageEx(247, "Рис_6_38_В  539.BMP", false),
                    new ImageEx(248, "Рис_6_39_В  540.BMP", false),
                    new ImageEx(249, "Рис_6_4_Financial_29.jpg", false),
                    new ImageEx(250, "Рис_6_40_В  541.BMP", false),
                    new ImageEx(251, "Рис_6_41_В  542.BMP", false),
                    new ImageEx(252, "Рис_6_42_В  543.BMP", false),
                    new ImageEx(253, "Рис_6_43_В  544.BMP", false),
                    new ImageEx(254, "Рис_6_44_В  545.BMP", false),
                    new ImageEx(255, "Рис_6_45_В  546.BMP", false),
                    new ImageEx(256, "Рис_6_46_В  547.BMP", false),
                    new ImageEx(257, "Рис_6_47_Financial_47.jpg", false),
                    new ImageEx(258, "Рис_6_48_Financial_48.jpg", false),
                    new ImageEx(259, "Рис_6_49_A  548.BMP", false),
                    new ImageEx(260, "Рис_6_5_Financial_30.jpg", false),
                    new ImageEx(261, "Рис_6_50_В  549.BMP", false),
                    new ImageEx(262, "Рис_6_51_В  550.BMP", false),
                    new ImageEx(263, "Рис_6_52_B  551.BMP", false),
                    new ImageEx(264, "Рис_6_53_В  552.BMP", false),
                    new ImageEx(265, "Рис_6_54_В  553.BMP", false),
                    new ImageEx(266, "Рис_6_55_В  554.BMP", false),
                    new ImageEx(267, "Рис_6_56_В  555.BMP", false),
                    new ImageEx(268, "Рис_6_57_В  556.BMP", false),
                    new ImageEx(269, "Рис_6_58_В  557.BMP", false),
                    new ImageEx(270, "Рис_6_6_Financial_31.jpg", false),
                    new ImageEx(271, "Рис_6_7_Financial_32.jpg", false),
                    new ImageEx(272, "Рис_6_8_Financial_33.jpg", false),
                    new ImageEx(273, "Рис_6_9_Financial_34.jpg", false),
                    new ImageEx(274, "Рис_В_Знаки и разметка.pdf", false),
                    new ImageEx(275, "Рис_7_1_МЗП  258.BMP", false),
                    new ImageEx(276, "Рис_7_2_МСП  5057.BMP", false),
                    new ImageEx(277, "Рис_7_3_МСП  5058.BMP", false),
                    new ImageEx(278, "Рис_7_4_П  1190.BMP", false),
                    new ImageEx(279, "Рис_7_5_П  1191.BMP", false),
                    new ImageEx(280, "Рис_7_6_П  1182.BMP", false),
                    new ImageEx(281, "Рис_7_7_Financial_9.jpg", false),
                    new ImageEx(282, "Рис_7_8_П  1183.BMP", false),
                    new ImageEx(283, "Рис_7_9_П  1184.BMP", false),
                    new ImageEx(284, "Рис_D_МСП  5024.BMP", false),
                    new ImageEx(285, "Рис_F-1_МЖД  7067.BMP", false),
                    new ImageEx(286, "Рис_F-2_МЖД  7067.BMP", false),
                    new ImageEx(287, "Рис_F-3_МЖД  7067.BMP", false),
                    new ImageEx(288, "Рис_F-4_МЖД  7067.BMP", false),
                    new ImageEx(289, "Рис_A_МАП  1953.BMP", false)
                };

            // One mapping per array entry; duplicates in the array would produce duplicate
            // mappings.
            foreach (var x in images)
                yield return new ImageMapping(x.Md5, x.Name);
        }

        /// <summary>
        /// Upserts a category by id. If a row with this id exists, only its description changes,
        /// and name and ordinal are ignored. Otherwise, any existing rows with the same name are
        /// flagged legacy before the new row is inserted. Example: if no row has the NetComp.B id,
        /// a row named "b" gets legacy = 1 and a new "B" row with ordinal 211 is added.
        /// </summary>
        void UpdateCategory(DbTransaction transaction, Guid id, string name, string description, int ordinal)
        {
            // The result is treated as an affected-row count, so zero means no row has this id.
            if (SqlNonQuery("UPDATE TicketCategories SET description = {0} WHERE id = {1}", false, transaction, description, id) == 0)
            {
                // UPPER on both sides makes the name match case-insensitive. Zero, one or many
                // rows may be flagged.
                SqlNonQuery("UPDATE TicketCategories SET legacy = 1 WHERE UPPER(name) = UPPER({0})", false, transaction, name);
                // The new row has no legacy value set, so it is not flagged by the update above
                // even when its name matches.
                SqlNonQuery("INSERT INTO TicketCategories (id, name, description, ordinalNum) VALUES ({0},{1},{2},{3})", true, transaction, id, name, description, ordinal);
            }
        }

        /// <summary>
        /// Schema changes come first: StudentCategories and TicketCategories.description must exist
        /// before UpdateCategory writes descriptions and before the inserts below run. Student
        /// categories get ids 0 to 15 with ordinals 1 to 16, plus id 100 for DOPOG with ordinal 17.
        /// Stored student codes are then remapped to these ids.
        /// </summary>
        void MigrateTo17 ( DbTransaction transaction )
        {
            // NOT NULL with DEFAULT(0) lets the column be added to tables that already hold rows.
            SqlNonQuery("ALTER TABLE Images ADD isArchive BIT NOT NULL DEFAULT(0)", false, transaction);
            SqlNonQuery("ALTER TABLE Questions ADD isArchive BIT NOT NULL DEFAULT(0)", false, transaction);
            SqlNonQuery("ALTER TABLE Tickets ADD isArchive BIT NOT NULL DEFAULT(0)", false, transaction);

            // Sets any NULL isArchive to 0. With the NOT NULL default above, no NULLs are
            // expected, so this normally changes nothing.
            SqlNonQuery("UPDATE Questions SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL", false, transaction);
            SqlNonQuery("UPDATE Tickets SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL", false, transaction);
            SqlNonQuery("UPDATE Images SET isArchive = convert(BIT, 0) WHERE isArchive IS NULL", false, transaction);

            SqlNonQuery("CREATE TABLE StudentCategories (Id INT PRIMARY KEY, Ordinal INT NOT NULL, Name NVARCHAR(10) NOT NULL, TicketCategoryId UNIQUEIDENTIFIER NOT NULL)", false, transaction);
            SqlNonQuery("ALTER TABLE TicketCategories ADD description NVARCHAR(1024)", false, transaction);

            UpdateCategory(transaction, dopog, "DOPOG", "Опасные грузы", 100);

            UpdateCategory(transaction, abCategory, "AB", "Комплект «М» и «А1-В»", 1);
            UpdateCategory(transaction, cdCategory, "CD", "Комплект «С1-D», «Tm» и «Tb»", 2);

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

            // Old codes are remapped largest first so that no row is moved twice. For example, 4
            // becomes 12 before 1 becomes 4; in the reverse order, former 1s would end up as 12.
            // Likewise 2 becomes 8 before 0 becomes 2.
            SqlNonQuery("UPDATE Students SET category_type = 100 WHERE category_type = 7", transaction);

            SqlNonQuery("UPDATE Students SET category_type = 15 WHERE category_type = 6", transaction);
            SqlNonQuery("UPDATE Students SET category_type = 14 WHERE category_type = 5", transaction);
            SqlNonQuery("UPDATE Students SET category_type = 12 WHERE category_type = 4", transaction);
            SqlNonQuery("UPDATE Students SET category_type = 8  WHERE category_type = 2", transaction);
            SqlNonQuery("UPDATE Students SET category_type = 4  WHERE category_type = 1", transaction);
            SqlNonQuery("UPDATE Students SET category_type = 2  WHERE category_type = 0", transaction);

            // Code 3 is handled last because it is not the target of any earlier update. Its
            // affected count decides whether users are told that students were moved to category
            // C.
            var updatedToC =
                SqlNonQuery("UPDATE Students SET category_type = 8 WHERE category_type = 3", transaction);

            // Only students whose category was actually changed by the statement above trigger the
            // message; zero rows pushes nothing.
            if (updatedToC > 0)
                _notificationService.Do(x =>
                    x.PushMessage(
                        new LocalizableString {ResourceID = "DBUpdate.MsgBoxTitle", DefaultValue = "Обновление базы данных"},
                        new LocalizableString {ResourceID = "DBUpdate.BCToBNotificationText", DefaultValue = "Курсантам, имеющим категорию «В, С» при обновлении была присвоена категория «С»."}));
        }

        /// <summary>
        /// Delegates to DbLookupDataUpdater on the shared SqlContext so the hash initialisation
        /// runs in this step's transaction.
        /// </summary>
        void MigrateTo16 ( DbTransaction transaction )
        {
            DbLookupDataUpdater.InitializeImageHashes(_sqlContext.Value, transaction);
        }

        /// <summary>
        /// Adds what the model needs and never drops anything. Tables or columns present only in
        /// the database are left alone, and column types of matching columns are not compared. Both
        /// schemas are read before the transaction starts.
        /// </summary>
        internal void InvalidateSchema ()
        {
            var codeSchema = GetCodeDbSchema();

            var dbSchema = GetDbSchema();

            _sqlContext.Value.StartTransaction();
            try
            {
                // Except with a case-insensitive comparer keeps code keys exactly as spelled, so
                // codeSchema[item] below finds them with its default comparer.
                var newTables = codeSchema.Keys
                    .Except(dbSchema.Keys, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();

                foreach (var item in newTables)
                {
                    GenerateTable(item, codeSchema[item], _sqlContext.Value);
                }

                // Tables present on both sides get a column check; dbSchema[item] works even if
                // the casing differs because that dictionary ignores case.
                var diffet = codeSchema.Keys
                    .Intersect(dbSchema.Keys, StringComparer.CurrentCultureIgnoreCase)
                    .Except(newTables)
                    .ToList();

                foreach (var item in diffet)
                {
                    EnsureSchemaIsCapatablbe(item, codeSchema[item], dbSchema[item], _sqlContext.Value);
                }

                _sqlContext.Value.Commit();
            }
            catch (Exception)
            {
                // Any failure undoes every table and column created so far, then rethrows to the
                // caller.
                _sqlContext.Value.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Adds each model column missing from the table, matching names case-insensitively. A NOT
        /// NULL column is added in three steps: first as nullable so existing rows are accepted,
        /// then its NULLs are filled with the item's default value, then it is altered to NOT NULL.
        /// The item's string form supplies the column definition, so IsNullable is set before each
        /// append.
        /// </summary>
        void EnsureSchemaIsCapatablbe ( string table, List<DbSchemaItem> codeSchema, IEnumerable<DbSchemaItem> dbSchema, SqlContext ctx )
        {
            var diff = codeSchema.Select(x => x.DbColumn).Except(dbSchema.Select(t => t.DbColumn), StringComparer.CurrentCultureIgnoreCase).ToList();
            foreach (var col in diff)
            {
                var dbItem = codeSchema.Find(x => x.DbColumn.Equals(col, StringComparison.CurrentCultureIgnoreCase));

                // Remembered because IsNullable is overwritten on the shared model item. It is
                // restored to false only in the NOT NULL branch; a nullable column stays true as
                // it was.
                var origNotNullable = !dbItem.IsNullable;

                dbItem.IsNullable = true;
                var sb = new StringBuilder("ALTER TABLE ")
                    .Append(table)
                    .Append(" ADD ")
                    .Append(dbItem);
                ctx.SqlNonQuery(sb.ToString(), true);

                if (origNotNullable)
                {
                    sb.Clear();
                    sb
                        .Append("UPDATE ")
                        .Append(table)
                        .Append(" SET ")
                        .Append(dbItem.DbColumn)
                        .Append(" = {0} WHERE ")
                        .Append(dbItem.DbColumn)
                        .Append(" IS NULL");
                    // The default value is passed as the {0} parameter, so every existing row gets
                    // a value before the NOT NULL constraint is applied.
                    ctx.SqlNonQuery(sb.ToString(), true, dbItem.GetDefaultValue());

                    dbItem.IsNullable = false;
                    sb.Clear();
                    sb
                        .Append("ALTER TABLE ")
                        .Append(table)
                        .Append(" ALTER COLUMN ")
                        .Append(dbItem);
                    ctx.SqlNonQuery(sb.ToString(), true);
                }
            }
        }

        /// <summary>
        /// Builds CREATE TABLE with the items' string forms separated by commas, in list order. An
        /// empty list yields empty parentheses.
        /// </summary>
        void GenerateTable ( string table, IEnumerable<DbSchemaItem> list, SqlContext ctx )
        {
            var sql = new StringBuilder("CREATE TABLE ").AppendLine(table).Append("(");

            bool isFirst = true;
            foreach (var item in list)
            {
                if (!isFirst)
                {
                    sql.Append(", ");
                }
                isFirst = false;

                sql.Append(item);
            }
            sql.AppendLine(")");

            ctx.SqlNonQuery(sql.ToString());
        }

        /// <summary>
        /// Reads all user columns from INFORMATION_SCHEMA, grouped by table name,
        /// case-insensitively. Only table, column name and data type are filled, so nullability,
        /// keys and lengths of existing columns play no part in the comparison.
        /// </summary>
        Dictionary<string, List<DbSchemaItem>> GetDbSchema ()
        {
            var dbSchema =
                _sqlContext.Value.GetRows(() => new DbSchemaItem { Tab = "", Type = "", DbColumn = "" }, "SELECT table_name tab, column_name dbcolumn, data_type type FROM INFORMATION_SCHEMA.COLUMNS ORDER BY tab, dbcolumn")
                .GroupBy(x => x.Tab)
                .ToDictionary(x => x.Key, x => x.ToList(), StringComparer.CurrentCultureIgnoreCase);

            return dbSchema;
        }

        /// <summary>
        /// Builds the expected schema from the conceptual model: one entry per entity set's element
        /// type, keyed by its configured table name. ToDictionary throws if two types resolve to
        /// the same name or a name is null.
        /// </summary>
        Dictionary<string, List<DbSchemaItem>> GetCodeDbSchema ()
        {
            var octx = ((IObjectContextAdapter)_context).ObjectContext;
            var ws = octx.MetadataWorkspace;

            var schema =
                ws.GetEntityContainer(octx.DefaultContainerName, System.Data.Entity.Core.Metadata.Edm.DataSpace.CSpace)
                    .BaseEntitySets
                    .Select(x => x.MetadataProperties["ElementType"].Value)
                    .OfType<System.Data.Entity.Core.Metadata.Edm.EntityType>()
                    .ToDictionary(GetEntitySetName, CollectColumns);

            return schema;
        }

        /// <summary>
        /// Prefers the configured TableName and falls back to EntitySetName when TableName is null;
        /// both are read by name from the EF configuration object.
        /// </summary>
        static string GetEntitySetName ( System.Data.Entity.Core.Metadata.Edm.EntityType entityType )
        {
            var config =
                entityType.MetadataProperties["Configuration"]
                    .Return(x => x.Value);

            var tabName =
                config
                    .Return(x =>
                    {
                        var container = x.AsDynamicMemberContainer();
                        return container.GetPropertyValue<string>("TableName", false) ?? container.GetPropertyValue<string>("EntitySetName", false);
                    });
            return tabName;
        }

        /// <summary>
        /// Properties without a Configuration metadata value are filtered out, so they never become
        /// columns in the expected schema.
        /// </summary>
        static List<DbSchemaItem> CollectColumns ( System.Data.Entity.Core.Metadata.Edm.EntityType entityType )
        {
            var tabName = GetEntitySetName(entityType);
            return entityType
                    .Properties
                        .Select(prop =>
                        {
                            return
                                new { prop = prop, config = prop.MetadataProperties["Configuration"].Return(p => p.Value) };
                        })
                        .Where(a => a.config != null)
                        .Select(a => GenerateDbSchemaItem(tabName, a.prop, a.config))
                    .ToList();
        }

        /// <summary>
        /// Maps an EDM property to a column description: the SQL type comes from GetType and the
        /// column name, MaxLength and IsMaxLength from the configuration object. Nullability comes
        /// from the model property, and IsMaxLength counts as false when absent.
        /// </summary>
        static DbSchemaItem GenerateDbSchemaItem ( string tableName, System.Data.Entity.Core.Metadata.Edm.EdmProperty property, object config )
        {
            var cfg = config.AsDynamicMemberContainer();
            var item =
                new DbSchemaItem
                {
                    Tab = tableName,
                    Type = GetType(property.TypeName),
                    DbColumn = cfg.GetPropertyValue<string>("ColumnName", false),
                    IsNullable = property.Nullable,
                    IsPrimaryKey = property.AsDynamicMemberContainer().GetPropertyValueOrDefault<bool>("IsPrimaryKeyColumn"),
                    IsIdentity = IsIdentity(property),
                    MaxLength = cfg.GetPropertyValueOrDefault<int?>("MaxLength"),
                    IsMaxLength = cfg.GetPropertyValueOrDefault<bool?>("IsMaxLength") ?? false
                };
            return item;
        }

        /// <summary>
        /// True only when the StoreGeneratedPattern annotation parses to
        /// DatabaseGeneratedOption.Identity. A missing annotation, an unparsable value or another
        /// option such as Computed gives false.
        /// </summary>
        static bool IsIdentity ( System.Data.Entity.Core.Metadata.Edm.EdmProperty property )
        {
            var gen =
                property.MetadataProperties
                    .FirstOrDefault(x => x.Name == "http://schemas.microsoft.com/ado/2009/02/edm/annotation:StoreGeneratedPattern")
                    .Return(x => x.Value);

            if (gen == null)
            {
                return false;
            }

            DatabaseGeneratedOption genVal;

            if (!Enum.TryParse(Convert.ToString(gen), out genVal))
            {
                return false;
            }

            return genVal == DatabaseGeneratedOption.Identity;
        }

        /// <summary>
        /// Maps the EDM primitive names used here to SQL CE type names. Any other name passes
        /// through unchanged, so "Decimal" is emitted as "Decimal".
        /// </summary>
        static string GetType ( string edmType )
        {
            switch (edmType)
            {
                case "Guid":
                    return "UNIQUEIDENTIFIER";
                case "Int32":
                    return "INTEGER";
                case "String":
                    return "NVARCHAR";
                case "Boolean":
                    return "BIT";
                case "DateTime":
                    return "DATETIME";
                default:
                    return edmType;
            }
        }
    }
}
