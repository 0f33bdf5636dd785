/*
 * Checks the read-only catalogizers on content files written by ContentFile and opened through
 * ContentFileProvider. xUnit creates a new instance for each test, so each test gets its own
 * temporary folder. Files are written and closed before a catalogizer opens them, and Dispose
 * closes every provider before deleting the folder.
 */
using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer;
using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.MultiSource;
using Dorleria.Utilities.Catalogizer.LiteDB.Dopog.Factories;
using Dorleria.Utilities.Catalogizer.LiteDB.GibddLikeProducts.Factories;
using Xunit;

namespace NetExam.Tests.Catalogizer;

public sealed class CatalogizerTests : IDisposable
{
    private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "catalogizer-" + Guid.NewGuid())).FullName;
    private readonly List<ContentFileProvider> m_providers = [];

    [Fact]
    public async Task GibddAndDopogFilesAreReadThroughTheMultiSourceCatalogizer()
    {
        var gibdd = Write("officialDb.db", f => f.WriteGibdd());
        var dopog = Write("dopogDb.db", f => f.WriteDopog());
        // Two sources under the keys "gibdd" and "dopog"; the Dopog catalogizer is cast to the
        // Gibdd-like interface CatalogSource is given.
        var catalogizer = await MultiSourceCatalogizerFactory.CreateInitializedAsync(
        [
            new CatalogSource("gibdd", await GibddReadOnlyCatalogizerFactory.CreateInitializedAsync(Open("officialDb.db"))),
            new CatalogSource("dopog", (IGibddLikeReadOnlyCatalogizer)await DopogReadOnlyCatalogizerFactory.CreateInitializedAsync(Open("dopogDb.db")))
        ]);

        var packs = await catalogizer.GetCategoryPackListAsync();
        // Packs come in source order: the Gibdd pack first, then the Dopog category.
        Assert.Equal([ContentFile.PackName, ContentFile.DopogCategoryName], packs.Select(p => p.Name));
        Assert.Equal([gibdd.Pack.Id, dopog.Category.Id], packs.Select(p => p.Id));
        Assert.Equal("dopog", catalogizer.GetSourceKeyByCategoryId(dopog.Category.Id));

        var ticket = Assert.Single(await catalogizer.GetTicketListAsync(gibdd.Pack.Id));
        Assert.Equal((gibdd.Ticket.Id, "Билет 1"), (ticket.Id, ticket.Name));
        var questions = await catalogizer.GetQuestionsListByTestIdAsync(ticket.Id, gibdd.Pack.Id);
        // Ordinals number the ticket's questions 1 to 20 in the order they were stored.
        Assert.Equal(Enumerable.Range(1, 20), questions.Select(q => q.Ordinal));
        Assert.Equal(gibdd.Questions.Select(q => q.Text), questions.Select(q => q.Text));
        // Three answers with CorrectAnswer = 2 mark only the second as correct, so CorrectAnswer
        // counts from 1.
        Assert.Equal([false, true, false], questions[0].AnswersList!.Select(a => a.IsCorrect));

        var theme = Assert.Single(await catalogizer.GetThemesListAsync(gibdd.Pack.Id));
        Assert.Equal(gibdd.Theme.Id, theme.Id);
        // A theme gives only the questions that stand in the category's tickets.
        Assert.Equal(["Вопрос 1", "Вопрос 2", "Вопрос 3"], (await catalogizer.GetQuestionsListByTestIdAsync(theme.Id, gibdd.Pack.Id)).Select(q => q.Text));

        // The picture is on question 1; its SmallName comes back as the FileStorage id ImageName,
        // not as the name stored on the ImageInfo.
        var imageId = questions[0].ImageInfoId!.Value;
        Assert.Equal("gibdd", catalogizer.GetSourceKeyByImageId(imageId));
        Assert.Equal(ContentFile.ImageName, (await catalogizer.GetImageInfoAsync(imageId))!.SmallName);

        var dopogTicket = Assert.Single(await catalogizer.GetTicketListAsync(dopog.Category.Id));
        // The Dopog ticket holds 10 questions.
        Assert.Equal(10, (await catalogizer.GetQuestionsListByTestIdAsync(dopogTicket.Id, dopog.Category.Id)).Count);
    }

    [Fact]
    public async Task AReplacedQuestionIsReadAsItsNewestVersionWithTheOldOneBehind()
    {
        var gibdd = Write("officialDb.db", f =>
        {
            var content = f.WriteGibdd();
            f.Replace(content.Questions[4], "Вопрос 5, новая редакция");
            return content;
        });
        var catalogizer = await GibddReadOnlyCatalogizerFactory.CreateInitializedAsync(Open("officialDb.db"));

        // The ticket lists questions by StableId, which the new version shares, so it shows the
        // newest version in the old place with the old version behind it.
        var questions = await catalogizer.GetQuestionsListByTestIdAsync(gibdd.Ticket.Id, gibdd.Pack.Id);

        Assert.Equal(20, questions.Count);
        Assert.Equal("Вопрос 5, новая редакция", questions[4].Text);
        Assert.Equal(5, questions[4].Ordinal);
        Assert.Equal(["Вопрос 5"], questions[4].PreviousVersionsList.Select(q => q.Text));
    }

    /// <summary>
    /// Two categories sharing one ticket, or a tickets group with another name, make the factory
    /// throw; each expected text is a fragment of the message.
    /// </summary>
    [Theory]
    [InlineData(2, ContentFile.DopogOfficialTickets, "одновременно принадлежит категориям")]
    [InlineData(1, "Билеты", "отсутствует группа «Официальные экзаменационные билеты»")]
    public async Task ADopogFileThatBreaksTheCatalogRulesIsRefused(int categories, string ticketsGroupName, string expected)
    {
        Write("dopogDb.db", f => f.WriteDopog(categories, ticketsGroupName));

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => DopogReadOnlyCatalogizerFactory.CreateInitializedAsync(Open("dopogDb.db")));

        Assert.Contains(expected, error.Message);
    }

    public void Dispose()
    {
        m_providers.ForEach(p => p.Dispose());
        Directory.Delete(m_dir, true);
    }

    /// <summary>
    /// Disposes the file before returning, so it is closed when a provider opens it.
    /// </summary>
    private T Write<T>(string name, Func<ContentFile, T> write)
    {
        using var file = new ContentFile(Path.Combine(m_dir, name));
        return write(file);
    }

    /// <summary>
    /// Keeps the provider for Dispose, since the catalogizers go on reading through it after this
    /// returns.
    /// </summary>
    private ContentFileProvider Open(string name)
    {
        var provider = new ContentFileProvider(Path.Combine(m_dir, name));
        m_providers.Add(provider);
        return provider;
    }
}
