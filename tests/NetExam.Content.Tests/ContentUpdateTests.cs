/*
 * Builds an officialDb.db at version 1 and an officialDb.inc copied from it that adds one question
 * to a ticket and a theme. It then runs MigrationLiteDBService over both sources and reads the
 * result back through a new OfficialDbService, opened only after Migrate and Close. The migration
 * is created only after Write, so its HasIncrementalDB and version checks see the files as Write
 * left them. One test gives the increment version 2 and expects its question to arrive; the other
 * gives it version 0 and expects the database to stay as it was.
 */
using Dorleria.NetExam;
using Dorleria.NetExam.Service;
using LiteDB;
using RalveVex.SharedDTO;
using Xunit;

namespace NetExam.Content.Tests;

/// <summary>The content update from officialDb.inc (MigrationLiteDBService over the two migration sources).</summary>
public sealed class ContentUpdateTests : IDisposable
{
    private readonly ContentFolder m_folder = new();
    private const string Db = "officialDb.db";
    private const string Inc = "officialDb.inc";

    /// <summary>officialDb.db of version 1; officialDb.inc of the given version: the same content plus a question in the ticket and its theme.</summary>
    private (LeafGroup Ticket, RalveVex.SharedDTO.Question NewQuestion) Write(int incVersion)
    {
        LeafGroup ticket, theme;
        using (var file = m_folder.Open(Db))
            (ticket, theme, _, _) = ContentFolder.WriteGibdd(file);
        m_folder.SetVersion(Db, 1);
        // The copy starts the increment as the same content as the version-1 file, so only the
        // question and the replacing groups added below differ.
        File.Copy(m_folder.PathOf(Db), m_folder.PathOf(Inc));
        RalveVex.SharedDTO.Question question;
        using (var file = m_folder.Open(Inc))
        {
            question = file.Questions("Новый вопрос", 1)[0];
            foreach (var old in new[] { ticket, theme })
            {
                // Each old group gets a new group with the same name and description and its
                // question list plus the new question. The old group's ReplacedById is set to the
                // Id that Add returns, and Update writes that link back.
                old.ReplacedById = file.Add(new LeafGroup { Name = old.Name, Description = old.Description, QuestionList = [.. old.QuestionList, question.StableId] }, old.StableId).Id;
                file.Update(old);
            }
        }
        // The version is set only after the using block has closed the file.
        m_folder.SetVersion(Inc, incVersion);
        return (ticket, question);
    }

    private static MigrationLiteDBService Migration() => new(new MigrationOfficialDbSource(), new MigrationIncrementalDbSource());

    [Fact]
    public void NewerUpdateRaisesTheVersionAndBringsItsQuestions()
    {
        var (ticket, question) = Write(2);
        var migration = Migration();
        Assert.True(migration.HasIncrementalDB);
        Assert.Equal((1, 2), (migration.CurrentDbVersion, migration.LastAvailableVersion));
        migration.Migrate();
        migration.Close();

        IOfficialDbService db = new OfficialDbService();
        Assert.Equal(2, db.GetDBVersionNumber());
        Assert.Equal(question.Text, db.GetQuestionDBById(question.StableId).Text);
        Assert.Contains(question.StableId, Assert.Single(db.GetLeafGroupByIds([ticket.StableId])).QuestionList);
        // 21 is the ticket's 20 written questions plus the one added by the increment.
        Assert.Equal(21, db.GetQuestionsByTicketId(ticket.StableId).Count());
        Assert.Equal(ticket.StableId, db.GetQuestionById(question.StableId).TicketId);
    }

    [Fact]
    public void OlderUpdateChangesNothing()
    {
        var (ticket, question) = Write(0);
        var migration = Migration();
        migration.Migrate();
        migration.Close();

        IOfficialDbService db = new OfficialDbService();
        Assert.Equal(1, db.GetDBVersionNumber());
        Assert.Null(db.GetQuestionDBById(question.StableId));
        // Version 0 is below the database's 1, so the ticket keeps its 20 questions.
        Assert.Equal(20, Assert.Single(db.GetLeafGroupByIds([ticket.StableId])).QuestionList.Count);
    }

    public void Dispose() => m_folder.Dispose();
}
