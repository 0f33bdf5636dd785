/*
 * Writes small LiteDB content files for the catalogizer tests and opens them again. Add stamps
 * each document with a new Id, a StableId and a date, then inserts it in the collection its type
 * names; Group, Leaf and Questions build on it, and WriteGibdd and WriteDopog assemble whole
 * trees. Parents refer to children by StableId, so children are added first, and a parent that
 * gains children after insertion is written again with Update. ContentFileProvider opens such a
 * file for reading.
 */
using Dorleria.Utilities.Catalogizer.LiteDB.GibddLikeProducts.Factories;
using Dorleria.Utilities.DataAccessKit.LiteDb;
using LiteDB;
using RalveVex.SharedDTO;
using RalveVex.SharedDTO.Versioning;
using DtoQuestion = RalveVex.SharedDTO.Question;

namespace NetExam.Tests.Catalogizer;

/// <summary>
///     Writes a small content file as the older code stored one: the RalveVex documents in the collections their
///     [CollectionName] gives, pictures in FileStorage.
/// </summary>
internal sealed class ContentFile : IDisposable
{
    public const string PackName = "Комплект «А» и «В»";
    public const string DopogCategoryName = "ОГ. Базовый курс";
    public const string DopogOfficialTickets = "Официальные экзаменационные билеты";
    public const string ImageName = "$img/q1_s.jpg";

    private readonly LiteDatabase m_db;

    public ContentFile(string path) => m_db = new LiteDatabase(path);

    /// <summary>
    /// Every call gives a new Id; a given stableId makes the item another version of an existing
    /// element, while without one it starts a new element.
    /// </summary>
    public T Add<T>(T item, Guid? stableId = null) where T : VersioningElementBase
    {
        item.Id = Guid.NewGuid();
        item.StableId = stableId ?? Guid.NewGuid();
        item.ChangingDate = DateTime.Now;
        Collection<T>().Insert(item);
        return item;
    }

    /// <summary>
    /// Child leaves start empty, for callers to add after insertion and then Update.
    /// </summary>
    public Group Group(string name, params Guid[] childGroups) =>
        Add(new Group { Name = name, Description = name, ChildGroups = childGroups.ToList(), ChildLeafGroups = [] });

    /// <summary>
    /// The leaf stores question StableIds, so it points at an element rather than at one version.
    /// </summary>
    public LeafGroup Leaf(string name, IEnumerable<DtoQuestion> questions) =>
        Add(new LeafGroup { Name = name, Description = name, QuestionList = questions.Select(q => q.StableId).ToList() });

    /// <summary>
    /// Texts run prefix 1 to prefix count, each question with three answers and CorrectAnswer 2; a
    /// given stableId is shared by all of them.
    /// </summary>
    public List<DtoQuestion> Questions(string prefix, int count, Guid? stableId = null) => Enumerable.Range(1, count)
        .Select(i => Add(new DtoQuestion { Text = $"{prefix} {i}", Comment = "", Answers = ["А", "Б", "В"], CorrectAnswer = 2 }, stableId))
        .ToList();

    /// <summary>Adds a new version of the question; the old one is marked replaced, as the editors do.</summary>
    public DtoQuestion Replace(DtoQuestion old, string text)
    {
        // The new version shares the old StableId; the old one gets ReplacedById set to the new Id
        // and is written back.
        var question = Add(new DtoQuestion { Text = text, Comment = "", Answers = old.Answers, CorrectAnswer = old.CorrectAnswer }, old.StableId);
        old.ReplacedById = question.Id;
        Collection<DtoQuestion>().Update(old);
        return question;
    }

    public void Update<T>(T item) => Collection<T>().Update(item);

    /// <summary>The GIBDD tree: root → «Категории» → pack (themes; «Билеты» → ticket of 20), «Темы»; picture on question 1.</summary>
    public (Group Pack, LeafGroup Ticket, LeafGroup Theme, List<DtoQuestion> Questions) WriteGibdd()
    {
        // The picture's bytes go into FileStorage under ImageName; question 1 is then linked to
        // its ImageInfo by Id and StableId and written again.
        var questions = Questions("Вопрос", 20);
        var image = Add(new ImageInfo { SmallName = @"img\q1_s.jpg", LargeName = @"img\q1_l.jpg", PreviewName = @"img\q1_p.jpg" });
        m_db.FileStorage.Upload(ImageName, "q1_s.jpg", new MemoryStream([1, 2, 3]));
        questions[0].ImageInfoId = image.Id;
        questions[0].ImageInfoStableId = image.StableId;
        Update(questions[0]);

        var ticket = Leaf("Билет 1", questions);
        // The theme takes three ticket questions plus one question that stands in no ticket.
        var theme = Leaf("Тема 1", questions.Take(3).Concat(Questions("Вне билетов", 1)));
        var tickets = Group("Билеты");
        tickets.ChildLeafGroups.Add(ticket.StableId);
        Update(tickets);
        var pack = Group(PackName, tickets.StableId);
        pack.ChildLeafGroups.Add(theme.StableId);
        Update(pack);
        // The root, named as the Gibdd factory expects, holds the categories group with the pack
        // and an empty themes group.
        Group(GibddReadOnlyCatalogizerFactory.DefaultRootGroupName, Group("Категории", pack.StableId).StableId, Group("Темы").StableId);
        return (pack, ticket, theme, questions);
    }

    /// <summary>The DOPOG tree: root → categories → official tickets group → one ticket of 10, shared by all categories.</summary>
    public (Group Category, LeafGroup Ticket) WriteDopog(int categories = 1, string ticketsGroupName = DopogOfficialTickets)
    {
        // One ticket leaf is shared: each category gets its own tickets group named
        // ticketsGroupName pointing to it, so categories = 2 puts the same ticket under two
        // categories; the first category is returned.
        var ticket = Leaf("Билет 1", Questions("Вопрос ДОПОГ", 10));
        var categoryList = Enumerable.Range(0, categories).Select(_ =>
        {
            var tickets = Group(ticketsGroupName);
            tickets.ChildLeafGroups.Add(ticket.StableId);
            Update(tickets);
            return Group(DopogCategoryName, tickets.StableId);
        }).ToList();
        Group("Перевозка опасных грузов", categoryList.Select(c => c.StableId).ToArray());
        return (categoryList[0], ticket);
    }

    public void Dispose() => m_db.Dispose();

    private ILiteCollection<T> Collection<T>() => m_db.GetCollection<T>(AttributeUtil.GetCollectionName(typeof(T)));
}

/// <summary>Opens a content file as OfficialCatalogService does.</summary>
internal sealed class ContentFileProvider(string path) : LiteDatabaseProviderBase(null)
{
    /// <summary>
    /// A direct connection with Upgrade set, so LiteDB upgrades a file in an older format when it
    /// opens it.
    /// </summary>
    protected override ConnectionString CreateConnectionString() => CreateConnectionString(path);

    protected override ConnectionString CreateConnectionString(string filePath) =>
        new() { Filename = filePath, Connection = ConnectionType.Direct, Upgrade = true };
}
