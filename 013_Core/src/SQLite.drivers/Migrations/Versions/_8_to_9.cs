/*
 * Upgrades a user SQLite database to version 9 by re-keying ticket categories and test types,
 * rebuilding category-to-section links from the catalog, and copying missing images from the
 * tickets database. Migrate runs four steps in a fixed order on one Context, and they all share
 * its connection, its temp tables and its current transaction. The id rework first replaces
 * TestType with the tickets database's rows and snapshots them into OldTestType. It then rewrites
 * category ids through a temporary IdMap, inserts catalog sections and links, and remaps ticket
 * test-type ids through a second IdMap built from name matches. Image copying and the fallback
 * link depend on CommonConfiguration.HasOfficialContent, and one product edition also loses a
 * named question category.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.DatabasePathService.Abstractions;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.SQLite.Sql;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Models;
using Dorleria.Utilities.Common;
using NetExam.Theory;
using NetExam.Theory.Entities;
using NLog;
using SharedNetExam;

namespace Dorleria.NetExam.Infrastructure.SQLite.Migrations.Versions;

public class _8_to_9 : IMigration
{
    /// <summary>
    /// Source of catalog sections per category id, queried once per remapped category in
    /// UpsertSections.
    /// </summary>
    private readonly ISelfPropelledMultiDatabaseReadOnlyCatalogizer _catalogizer;
    /// <summary>
    /// Supplies the database keys whose names decide which categories get new ids.
    /// </summary>
    private readonly IDatabasePathCollectionService _databasePathCollectionService;
    /// <summary>
    /// Connection string of the separate tickets database, read for test types and image rows.
    /// </summary>
    private readonly string _ticketsDbConnectionString;

    public _8_to_9(
        ISelfPropelledMultiDatabaseReadOnlyCatalogizer catalogizer,
        IDatabasePathCollectionService databasePathCollectionService,
        IIoCContainer container
    )
    {
        // Resolved by name from the container, so a missing registration fails at construction
        // rather than during Migrate.
        _ticketsDbConnectionString = container.Resolve<string>("ticketsDatabaseConnectionString");
        _catalogizer = catalogizer;
        _databasePathCollectionService = databasePathCollectionService;
    }

    public int Version => 9;

    public void Migrate(Context context)
    {
        // Must run before the link fallback below, because UpsertSections deletes every row of
        // TestTypesToTicketCategoriesLinks.
        UpdateCategoryAndSectionIds(context);

        SaveImagesFromTicketsDbIfNeeded(context);

        UpdateTestTypesToTicketCategoriesLinksForProductsWithoutOfficialContent(context);

        UpdateQuestionCategoriesForSlinger(context);
    }

    /// <summary>
    /// Only for the Slinger edition: deletes the question category with the exact name below; First
    /// throws InvalidOperationException if no such row exists.
    /// </summary>
    private void UpdateQuestionCategoriesForSlinger(Context context)
    {
        if (CommonConfiguration.ProductEdition is ProductEdition.Slinger)
        {
            QuestionCategory imageCategory = context.QuestionCategories.First(qc => qc.Name == "Картинки из официальных билетов");

            context.QuestionCategories.Remove(imageCategory);
            context.SaveChanges();
        }
    }

    private void UpdateCategoryAndSectionIds(Context context)
    {
        // The step order matters: TestType is refilled before the snapshot, and the category IdMap
        // is dropped before the test-type IdMap reuses that table name.
        Dictionary<string, Guid> categoryNewIds = GetNewCategoryIds();

        ReplaceTestTypesWithTestTypesFromTickets(context, _ticketsDbConnectionString);

        // The snapshot must be taken before UpsertSections inserts section rows, so that later
        // rows count as new in CreateTestTypeIdMap.
        SaveOldTestTypesInTempTable(context);

        UpdateCategoryIds(context, categoryNewIds);
        UpsertSections(context, categoryNewIds);

        UpdateSectionIdsInTickets(context);
    }

    /// <summary>
    /// Returns the fixed name-to-id table, keeping only entries whose key equals the name of an
    /// EDatabaseKey present in the path list; for example, keys B and D yield a two-entry
    /// dictionary.
    /// </summary>
    private Dictionary<string, Guid> GetNewCategoryIds()
    {
        Dictionary<string, Guid> categoryNewIds = new()
        {
            { "B", Guid.Parse("39e7b4cb-508d-492d-98f7-b4f400a195f1") },
            { "C", Guid.Parse("ccc50cc5-51a1-4f1e-9cab-4d3dbf879c06") },
            { "D", Guid.Parse("951366f5-9782-44e7-9d96-ac165ca24ed8") },
            { "E", Guid.Parse("9d88bd3b-78d4-4ccb-8591-c392c0898848") },
            { "F", Guid.Parse("61d81c5d-15ea-45f4-ad84-ca97211ef685") },
        };

        IDictionary<EDatabaseKey, string> dbPathList = _databasePathCollectionService.GetDataBasePathList();

        // Keys are compared by enum name, so the comparison is case-sensitive and exact.
        return categoryNewIds.Where(pair => dbPathList.Keys.Select(k => k.ToString()).Contains(pair.Key)).ToDictionary(x => x.Key, x => x.Value);
    }

    /// <summary>
    /// Copies images only when the product has official content; statistics images come first, then
    /// theory images, and both use INSERT OR IGNORE so overlap is harmless.
    /// </summary>
    private void SaveImagesFromTicketsDbIfNeeded(Context context)
    {
        if (CommonConfiguration.HasOfficialContent is false)
        {
            return;
        }

        CopyImagesFromTicketsDbForStatistics(context, _ticketsDbConnectionString);

        CopyImagesFromTicketsDbForTheory(context, _ticketsDbConnectionString);
    }

    /// <summary>
    /// Scans every theory article's FlowDoc for embedded image ids and copies those rows from the
    /// tickets database; ids repeated across articles are not removed before loading.
    /// </summary>
    private void CopyImagesFromTicketsDbForTheory(Context usersDbContext, string ticketDbConnectionString)
    {
        List<Guid> imageIdsToLoad = new();

        foreach (TheoryArticle article in TheoryDB.Entities.TheoryArticles.ToArray())
        {
            List<Guid> imageIds = GetImageGuidByFlowDoc(article.FlowDoc);

            imageIdsToLoad.AddRange(imageIds);
        }

        LoadImagesFromTicketToUserDb(usersDbContext, ticketDbConnectionString, imageIdsToLoad);
    }

    /// <summary>
    /// Copies Images rows with the given ids from the tickets database into the user database, in
    /// batches of at most 500 ids per SELECT.
    /// </summary>
    private static void LoadImagesFromTicketToUserDb(Context usersDbContext, string ticketDbConnectionString, List<Guid> imageIdsToLoad)
    {
        // An empty list returns early, which also avoids building a SELECT with an empty IN list.
        if (imageIdsToLoad.Count == 0)
        {
            return;
        }

        SQLiteConnectionFactory sqlConnectionFactory = new();

        using DbConnection ticketsConnection = sqlConnectionFactory.CreateConnection(ticketDbConnectionString);
        ticketsConnection.Open();

        // One insert command is reused for all rows; its parameters are created once and only
        // their values change per row.
        DbCommand insertCmd = usersDbContext.Database.Connection.CreateCommand();
        // INSERT OR IGNORE leaves an image that already exists in the user database unchanged.
        insertCmd.CommandText = """
                                    INSERT OR IGNORE INTO Images
                                    (id, bigImage, smallImage, name, categoryId, isUserOwner)
                                    VALUES (@id, @bigImage, @smallImage, @name, @categoryId, @isUserOwner)
                                """;

        insertCmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@id"));
        insertCmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@bigImage"));
        insertCmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@smallImage"));
        insertCmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@name"));
        insertCmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@categoryId"));
        insertCmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@isUserOwner"));

        // Batching keeps each IN list at 500 parameters or fewer, within SQLite's host-parameter
        // limit; 1234 ids run as batches of 500, 500 and 234.
        for (int i = 0; i < imageIdsToLoad.Count; i += 500)
        {
            List<Guid> imageIds = imageIdsToLoad.Skip(i).Take(500).ToList();

            DbCommand selectCmd = ticketsConnection.CreateCommand();

            // Parameter names restart at @p0 for each batch because each batch gets its own
            // command.
            List<System.Data.SQLite.SQLiteParameter> parameters = imageIds
                                                                  .Select((id, index) => new System.Data.SQLite.SQLiteParameter
                                                                   (
                                                                    $"@p{index}",
                                                                    id
                                                                   ))
                                                                  .ToList();

            // Only generated parameter names go into the SQL text; the ids themselves are bound as
            // values.
            selectCmd.CommandText = $"""
                                         SELECT id, bigImage, smallImage, name, categoryId, isUserOwner
                                         FROM Images
                                         WHERE id IN ({string.Join(",", parameters.Select(p => p.ParameterName))})
                                     """;

            selectCmd.Parameters.AddRange(parameters.ToArray());

            using DbDataReader reader = selectCmd.ExecuteReader();

            // Ids absent from the tickets database simply return no row and are skipped.
            while (reader.Read())
            {
                insertCmd.Parameters["@id"].Value = reader["id"];
                insertCmd.Parameters["@bigImage"].Value = reader["bigImage"];
                insertCmd.Parameters["@smallImage"].Value = reader["smallImage"];
                insertCmd.Parameters["@name"].Value = reader["name"];
                insertCmd.Parameters["@categoryId"].Value = reader["categoryId"];
                insertCmd.Parameters["@isUserOwner"].Value = reader["isUserOwner"];

                insertCmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Extracts every parseable Id attribute of nefde:ImageGuid elements from a FlowDoc string, in
    /// document order and with duplicates kept; null or whitespace input gives an empty list.
    /// </summary>
    public static List<Guid> GetImageGuidByFlowDoc(string flowDocString)
    {
        List<Guid> imageIds = new();

        if (string.IsNullOrWhiteSpace(flowDocString))
        {
            return imageIds;
        }

        // <nefde:ImageGuid xmlns:nefde="dotnetint" Width="320" Height="240" Id="904eaf31-4c1b-43e7-a73c-2bd9c5604439" />
        MatchCollection matches =
            Regex.Matches(flowDocString, @"<nefde:ImageGuid[^>]*Id=""([^""]+)""");

        foreach (Match m in matches)
        {
            // Values that are not valid GUIDs are dropped silently rather than failing the
            // migration.
            if(Guid.TryParse(m.Groups[1].Value, out Guid imageId))
            {
                imageIds.Add(imageId);
            }
        }

        return imageIds;
    }

    /// <summary>
    /// Forces a full garbage collection once the migration is finished.
    /// </summary>
    public void ExecutePostMigrationActions()
    {
        GC.Collect();
    }

    /// <summary>
    /// Loads images that exam questions in the user database reference but that its Images table
    /// does not yet contain.
    /// </summary>
    private void CopyImagesFromTicketsDbForStatistics(Context usersDbContext, string ticketDbConnectionString)
    {
        DbConnection mainConnection = usersDbContext.Database.Connection;

        List<Guid> imageIdsToLoad = GetImageIdsToLoad(mainConnection);

        LoadImagesFromTicketToUserDb(usersDbContext, ticketDbConnectionString, imageIdsToLoad);
    }

    /// <summary>
    /// Finds distinct ExamQuestion.ImageId values that have no matching Images row; the LEFT JOIN
    /// with i.id IS NULL selects exactly those missing references.
    /// </summary>
    private static List<Guid> GetImageIdsToLoad(DbConnection mainConnection)
    {
        HashSet<object> imageIs = new();

        using (DbCommand select = mainConnection.CreateCommand().With(c =>
               {
                   c.CommandText = """
                                       SELECT DISTINCT q.ImageId
                                       FROM ExamQuestion q
                                       LEFT JOIN Images i ON i.id = q.ImageId
                                       WHERE q.ImageId IS NOT NULL AND i.id IS NULL
                                   """;
               }))
            using (DbDataReader reader = select.ExecuteReader())
            {
                while (reader.Read())
                {
                    imageIs.Add(reader["ImageId"]);
                }
            }

        // Each raw value is turned into a string and parsed back into a Guid for the loader.
        return imageIs.Select(id => Guid.Parse(id.ToString())).ToList();
    }

    /// <summary>
    /// Rewrites Tickets.testType_id from snapshot ids to the matching new section ids, then drops
    /// both temp tables, ending the id rework.
    /// </summary>
    private void UpdateSectionIdsInTickets(Context context)
    {
        DbConnection connection = context.Database.Connection;

        CreateTestTypeIdMap(connection);

        DbCommand command = connection.CreateCommand();
        // The WHERE clause limits the update to mapped ids; without it, unmapped rows would get
        // NULL from the scalar subquery.
        command.CommandText = """
                                  UPDATE Tickets
                                  SET testType_id = (
                                      SELECT NewId FROM IdMap WHERE OldId = testType_id
                                  )
                                  WHERE testType_id IN (SELECT OldId FROM IdMap);

                                  DROP TABLE IdMap;
                                  DROP TABLE OldTestType;
                              """;

        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Copies the current TestType rows into a connection-scoped temp table that later serves as
    /// the set of old ids.
    /// </summary>
    private static void SaveOldTestTypesInTempTable(Context context)
    {
        DbCommand oldTestTypesCommand = context.Database.Connection.CreateCommand();
        oldTestTypesCommand.CommandText = """
                                              CREATE TEMP TABLE OldTestType AS
                                              SELECT Id, Name
                                              FROM TestType;
                                          """;
        oldTestTypesCommand.ExecuteNonQuery();
    }

    /// <summary>
    /// Empties the user TestType table and refills it with the id and name rows from the tickets
    /// database; duplicate ids are ignored on insert.
    /// </summary>
    private static void ReplaceTestTypesWithTestTypesFromTickets(Context userDbContext, string ticketDbConnectionString)
    {
        SQLiteConnectionFactory sqlConnectionFactory = new();

        DbCommand cleanCommand = userDbContext.Database.Connection.CreateCommand();
        cleanCommand.CommandText = "DELETE FROM TestType;";
        cleanCommand.ExecuteNonQuery();

        using DbConnection ticketsConnection = sqlConnectionFactory.CreateConnection(ticketDbConnectionString);
        ticketsConnection.Open();

        DbCommand selectCommand = ticketsConnection.CreateCommand();
        selectCommand.CommandText = """
                                        SELECT id, name
                                        FROM TestType
                                    """;

        DbCommand insertCommand = userDbContext.Database.Connection.CreateCommand();
        insertCommand.CommandText = """
                                        INSERT OR IGNORE INTO TestType (id, name)
                                        VALUES (@id, @name)
                                    """;

        insertCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@id"));
        insertCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@name"));

        using DbDataReader reader = selectCommand.ExecuteReader();

        while (reader.Read())
        {
            insertCommand.Parameters["@id"].Value = reader["id"];
            insertCommand.Parameters["@name"].Value = reader["name"];

            insertCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Builds a temp IdMap from each old test type to a newly added test type with the same name,
    /// where new means the row is in TestType but not in OldTestType.
    /// </summary>
    private static void CreateTestTypeIdMap(DbConnection connection)
    {
        DbCommand createMapTable = connection.CreateCommand();
        createMapTable.CommandText = """
                                         CREATE TEMP TABLE IdMap (
                                             OldId BLOB PRIMARY KEY,
                                             NewId BLOB NOT NULL
                                         );
                                     """;
        createMapTable.ExecuteNonQuery();

        DbCommand fillMapTable = connection.CreateCommand();
        // Old names that occur more than once are skipped as ambiguous; MIN picks one id when
        // several new rows share a name. For example, OldTestType {A:"X"} and TestType {A:"X",
        // S:"X"} give the single pair A to S.
        fillMapTable.CommandText = """
                                       INSERT INTO IdMap (OldId, NewId)
                                       SELECT 
                                           old.Id,
                                           MIN(new.Id)
                                       FROM OldTestType old
                                       JOIN (
                                           SELECT Name
                                           FROM OldTestType
                                           GROUP BY Name
                                           HAVING COUNT(*) = 1
                                       ) uniqueOld ON uniqueOld.Name = old.Name
                                       JOIN TestType new ON new.Name = old.Name
                                       LEFT JOIN OldTestType old2 ON new.Id = old2.Id
                                       WHERE old2.Id IS NULL
                                       GROUP BY old.Id;
                                   """;
        fillMapTable.ExecuteNonQuery();
    }

    /// <summary>
    /// Moves every table that references ticket categories, and the TicketCategories keys
    /// themselves, from old ids to the fixed new ids through a temp IdMap.
    /// </summary>
    private void UpdateCategoryIds(Context context, Dictionary<string, Guid> categoryNewIds)
    {
        DbConnection connection = context.Database.Connection;

        CreateCategoryIdMap(connection, categoryNewIds);

        DbCommand command = connection.CreateCommand();
        // Each UPDATE filters with IN IdMap so that unmapped ids keep their value instead of
        // becoming NULL; IdMap is dropped at the end so CreateTestTypeIdMap can create a table
        // with the same name.
        command.CommandText = """
                                      UPDATE TestTypesToTicketCategoriesLinks
                                      SET ticketCategory_id = (
                                          SELECT NewId FROM IdMap WHERE OldId = ticketCategory_id
                                      )
                                      WHERE ticketCategory_id IN (SELECT OldId FROM IdMap);

                                      UPDATE ExamQuestion
                                      SET CategoryId = (
                                          SELECT NewId FROM IdMap WHERE OldId = CategoryId
                                      )
                                      WHERE CategoryId IN (SELECT OldId FROM IdMap);

                                      UPDATE Images
                                      SET CategoryId = (
                                          SELECT NewId FROM IdMap WHERE OldId = CategoryId
                                      )
                                      WHERE CategoryId IN (SELECT OldId FROM IdMap);
                                  
                                      UPDATE InstructorTickets
                                      SET ticketCategoryId = (
                                          SELECT NewId FROM IdMap WHERE OldId = ticketCategoryId
                                      )
                                      WHERE ticketCategoryId IN (SELECT OldId FROM IdMap);
                                  
                                      UPDATE Questions
                                      SET categoryId = (
                                          SELECT NewId FROM IdMap WHERE OldId = categoryId
                                      )
                                      WHERE categoryId IN (SELECT OldId FROM IdMap);
                                      
                                      UPDATE TicketCategories
                                      SET Id = (
                                          SELECT NewId FROM IdMap WHERE OldId = TicketCategories.Id
                                      )
                                      WHERE Id IN (SELECT OldId FROM IdMap);
                          
                                      DROP TABLE IdMap;
                      """;

        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Maps every TicketCategories row whose Name equals a dictionary key to that key's new id; a
    /// key with no matching row adds nothing.
    /// </summary>
    private static void CreateCategoryIdMap(DbConnection connection, Dictionary<string, Guid> map)
    {
        DbCommand createTempTable = connection.CreateCommand();
        createTempTable.CommandText = """
                                              CREATE TEMP TABLE IdMap (
                                                  OldId BLOB PRIMARY KEY,
                                                  NewId BLOB NOT NULL
                                              );
                                      """;
        createTempTable.ExecuteNonQuery();

        foreach (KeyValuePair<string, Guid> pair in map)
        {
            DbCommand insertCommand = connection.CreateCommand();
            insertCommand.CommandText = """
                                                INSERT INTO IdMap (OldId, NewId)
                                                SELECT Id, @newId
                                                FROM TicketCategories
                                                WHERE Name = @name;
                                        """;

            var p1 = insertCommand.CreateParameter();
            p1.ParameterName = "@newId";
            // The new id is stored as its byte array, so it is written as a BLOB and matches the
            // BLOB columns of IdMap.
            p1.Value = pair.Value.ToByteArray();
            insertCommand.Parameters.Add(p1);

            var p2 = insertCommand.CreateParameter();
            p2.ParameterName = "@name";
            p2.Value = pair.Key;
            insertCommand.Parameters.Add(p2);

            insertCommand.ExecuteNonQuery();
        }
    }


    /// <summary>
    /// Clears all category-to-section links, then for each remapped category inserts its catalog
    /// sections as test types along with one link per section.
    /// </summary>
    private void UpsertSections(Context context, Dictionary<string, Guid> categoryNewIds)
    {
        List<Guid> ticketCategoryIds = categoryNewIds.Select(pack => pack.Value).ToList();

        DbCommand command = context.Database.Connection.CreateCommand();
        // Expects the context to have an open transaction; these commands are enlisted in it
        // explicitly.
        command.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;
        command.CommandText = "DELETE FROM TestTypesToTicketCategoriesLinks";
        command.ExecuteNonQuery();

        foreach (Guid ticketCategoryId in ticketCategoryIds)
        {
            // The async catalog call is awaited synchronously through Result, so any failure
            // surfaces as an AggregateException.
            List<Section> sections = _catalogizer.GetSectionListByCategoryPackStableIdAsync(ticketCategoryId, null).Result;

            foreach (Section section in sections)
            {
                DbCommand upsertSectionCommand = context.Database.Connection.CreateCommand();
                upsertSectionCommand.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

                // A section whose StableId already exists in TestType keeps its current row, and
                // only the link is added.
                upsertSectionCommand.CommandText = """
                                                       INSERT OR IGNORE INTO TestType (Id, Name)
                                                       VALUES (@id, @name);
                                                   """;

                upsertSectionCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@id", section.StableId.ToByteArray()));
                upsertSectionCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@name", section.Name));
                upsertSectionCommand.ExecuteNonQuery();

                DbCommand upsertLinkCommand = context.Database.Connection.CreateCommand();
                upsertLinkCommand.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

                upsertLinkCommand.CommandText = """
                                                    INSERT INTO TestTypesToTicketCategoriesLinks (Id, testType_id, ticketCategory_id)
                                                    VALUES (@id, @sectionId, @categoryId);
                                                """;

                // Each link gets a fresh random id, so running this loop again would add duplicate
                // links rather than replace them.
                upsertLinkCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@id", Guid.NewGuid().ToByteArray()));
                upsertLinkCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@sectionId", section.StableId.ToByteArray()));
                upsertLinkCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@categoryId", ticketCategoryId.ToByteArray()));
                upsertLinkCommand.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Without official content, adds a single link from TicketCategories.NONE to an all-ones
    /// section id; this replaces the links that UpsertSections deleted.
    /// </summary>
    private void UpdateTestTypesToTicketCategoriesLinksForProductsWithoutOfficialContent(Context context)
    {
        if (CommonConfiguration.HasOfficialContent)
        {
            return;
        }

        Guid mockCategoryId = TicketCategories.NONE;
        Guid mockSectionId = Guid.Parse("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");

        DbCommand upsertLinkCommand = context.Database.Connection.CreateCommand();
        // Enlisted in the context's current transaction, like the commands in UpsertSections.
        upsertLinkCommand.Transaction = context.Database.CurrentTransaction.UnderlyingTransaction;

        upsertLinkCommand.CommandText = """
                                            INSERT OR IGNORE INTO TestTypesToTicketCategoriesLinks (Id, testType_id, ticketCategory_id)
                                            VALUES (@id, @sectionId, @categoryId);
                                        """;

        upsertLinkCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@id", Guid.NewGuid().ToByteArray()));
        upsertLinkCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@sectionId", mockSectionId.ToByteArray()));
        upsertLinkCommand.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@categoryId", mockCategoryId.ToByteArray()));
        upsertLinkCommand.ExecuteNonQuery();
    }
}
