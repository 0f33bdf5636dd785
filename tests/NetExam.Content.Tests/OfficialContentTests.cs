/*
 * Writes content files into a temporary folder and reads them back through the server-side
 * services. The first test reads the GIBDD file through OfficialDbService; the second reads the
 * GIMS file through GimsCatalogizer built over GimsDbService. Each file is written in a using
 * block, and the reading service is created only after the block closes it. The GIMS test points
 * the static WeltetorDbService.FullDatabaseDir at the folder before writing, and nothing here
 * resets it afterwards.
 */
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Settings;
using NetExam.Tests.Catalogizer;
using RalveVex.SharedDTO;
using Xunit;

namespace NetExam.Content.Tests;

/// <summary>The official content as the server reads it (OfficialDbService; GimsCatalogizer over GimsDbService).</summary>
public sealed class OfficialContentTests : IDisposable
{
    private readonly ContentFolder m_folder = new();

    [Fact]
    public void TicketsQuestionsAnswersAndImagesAreReadFromTheContentFile()
    {
        LeafGroup ticket;
        using (var file = m_folder.Open(OfficialDbService.DEFAULT_OFFICIAL_DB_NAME))
            ticket = ContentFolder.WriteGibdd(file).Ticket;
        // The arguments are version 3 and product ids 7 and 8, which GetDBVersionNumber and
        // GetDBinfo().SupportedProductIdList return below.
        m_folder.SetVersion(OfficialDbService.DEFAULT_OFFICIAL_DB_NAME, 3, 7, 8);
        // Three bytes are stored under ContentFile.ImageName, and the image read for the first
        // question must carry exactly these bytes.
        m_folder.Upload(OfficialDbService.DEFAULT_OFFICIAL_DB_NAME, ContentFile.ImageName, [1, 2, 3]);

        IOfficialDbService db = new OfficialDbService();
        Assert.Equal("officialDb.db", db.DBName);
        Assert.Equal([7, 8], db.GetDBinfo().SupportedProductIdList);
        Assert.Equal(3, db.GetDBVersionNumber());
        var category = Assert.Single(db.GetTickets());
        Assert.Equal(("Билет № 01", ticket.StableId), (category.Name, category.Id));
        Assert.Equal(ContentFile.PackName, db.GetTicketCategoryByTicketId(ticket.StableId).Name);

        var questions = db.GetQuestionsByTicketId(ticket.StableId).ToList();
        Assert.Equal(20, questions.Count);
        var first = questions.Single(q => q.Text == "Вопрос 1");
        // The question written as «Вопрос 1» reads back with OriginalNum 0.
        Assert.Equal(0, first.OriginalNum);
        var answers = db.GetAnswersByQuestionId(first.Id).ToList();
        Assert.Equal(["А", "Б", "В"], answers.Select(a => a.Text));
        Assert.Equal("Б", answers.Single(a => a.IsCorrect).Text);

        // The small picture is sent when the big ones are turned off (HasBigPictures in the registry).
        db.SetUseBigPictures(false);
        // ImageId is nullable; .Value relies on the first question having been written with an
        // image.
        var image = Assert.Single(db.GetImagesByIds([first.ImageId.Value], true));
        Assert.Equal([1, 2, 3], image.BigImage);
    }

    [Fact]
    public void GimsCatalogizerWalksSectionsToThemesAndGivesTheCurrentQuestionVersions()
    {
        // A GIMS start looks for the content file (DatabaseCheckService) in the folder of its settings.
        Assert.Equal(new GimsServiceSettings().FullSettingsDir, WeltetorDbService.FullDatabaseDir);
        WeltetorDbService.FullDatabaseDir = m_folder.Dir;
        Group section;
        LeafGroup theme;
        RalveVex.SharedDTO.Question replaced;
        using (var file = m_folder.Open(WeltetorDbService.DEFAULT_WELTETOR_DB_NAME))
        {
            var questions = file.Questions("Вопрос ГИМС", 3);
            // Replace gives the second question a new text. The catalogizer must return that
            // replacement in the second place, between questions 1 and 3.
            replaced = file.Replace(questions[1], "Вопрос ГИМС 2, новая редакция");
            theme = file.Leaf("Тема 1", questions);
            var pack = file.Group("Пакет тем");
            pack.ChildLeafGroups.Add(theme.StableId);
            file.Update(pack);
            // This builds the chain section «Раздел 1» → subsection «Подраздел 1» → pack → theme,
            // with the root «Экзамен. ГИМС.» holding the section. GetThemes reaches the theme from
            // the subsection only through the pack.
            section = file.Group("Раздел 1", file.Group("Подраздел 1", pack.StableId).StableId);
            file.Group("Экзамен. ГИМС.", section.StableId);
        }

        var db = new GimsDbService();
        IGimsCatalogizer catalogizer = new GimsCatalogizer(new DbQuestionService(db), new DbCatalogizerService(db));
        Assert.Equal(section.StableId, Assert.Single(catalogizer.GetSections()).StableId);
        var subsection = Assert.Single(catalogizer.GetSubsections(section.StableId));
        Assert.Equal("Подраздел 1", subsection.Name);
        Assert.Equal(theme.StableId, Assert.Single(catalogizer.GetThemes(subsection.StableId)).StableId);
        Assert.Equal(subsection.StableId, catalogizer.GetSubsectionByThemeId(theme.StableId).StableId);
        Assert.Equal(section.StableId, catalogizer.GetSectionByThemeId(theme.StableId).StableId);
        // The expected order follows the theme's question list, with the replacement taking the
        // place of question 2.
        Assert.Equal(["Вопрос ГИМС 1", replaced.Text, "Вопрос ГИМС 3"],
            catalogizer.GetQuestionsByThemeIdList([theme.StableId]).Select(q => q.Text));
    }

    public void Dispose() => m_folder.Dispose();
}
