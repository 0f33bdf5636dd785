/*
 * Gives each test a fresh temporary folder and points OfficialDbService's static database
 * directory and a settings object at it, so content code reads and writes there until Dispose
 * deletes the folder. Content files are LiteDB databases opened with the connection string
 * DefaultConfiguration builds for their path. SetVersion and Upload write records straight into
 * such a file, while WriteGibdd builds a question tree through ContentFile.
 */
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Service;
using Dorleria.NetExam.Settings;
using LiteDB;
using NetExam.Tests.Catalogizer;
using RalveVex.SharedDTO;
using RalveVex.SharedDTO.Versioning;
using DtoQuestion = RalveVex.SharedDTO.Question;

namespace NetExam.Content.Tests;

/// <summary>A temporary server folder: the content services and the settings point at it (tests run one at a time).</summary>
internal sealed class ContentFolder : IDisposable
{
    /// <summary>
    /// The GUID in "N" format (32 hex digits, no dashes) gives each instance its own folder name
    /// under the temp path.
    /// </summary>
    public string Dir { get; } = Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N"));

    public ContentFolder()
    {
        Directory.CreateDirectory(Dir);
        // This is static and Dispose does not reset it, so it keeps pointing at this folder until
        // the next ContentFolder sets it.
        OfficialDbService.FullDatabaseDir = Dir;
        Settings = new TempSettings(Dir);
    }

    public ServiceSettings Settings { get; }

    public string PathOf(string file) => Path.Combine(Dir, file);

    /// <summary>A content file, written with the content password as the program opens it.</summary>
    public ContentFile Open(string file) => new(DefaultConfiguration.GetOfficialBaseConnectionString(PathOf(file)));

    /// <summary>Adds the version record (and the licence record) of a content file.</summary>
    public void SetVersion(string file, int version, params int[] products)
    {
        using var db = new LiteDatabase(DefaultConfiguration.GetOfficialBaseConnectionString(PathOf(file)));
        // ReleaseDate is the local current time; with no products given, the file gets no DBInfo
        // record at all rather than one with an empty list.
        db.GetCollection<DbVersionInfo>(AttributeUtil.GetCollectionName(typeof(DbVersionInfo))).Insert(new DbVersionInfo { VersionNumber = version, ReleaseDate = DateTime.Now });
        if (products.Length > 0)
            db.GetCollection<DBInfo>(AttributeUtil.GetCollectionName(typeof(DBInfo))).Insert(new DBInfo { SupportedProductIdList = products });
    }

    public void Upload(string file, string name, byte[] data)
    {
        using var db = new LiteDatabase(DefaultConfiguration.GetOfficialBaseConnectionString(PathOf(file)));
        // The name is passed as both the storage id and the file name, so a later lookup by either
        // uses the same string.
        db.FileStorage.Upload(name, name, new MemoryStream(data));
    }

    /// <summary>The GIBDD tree OfficialDbService reads: root → «Категории» → pack → «Билеты» → ticket; root → «Темы» → theme.</summary>
    public static (LeafGroup Ticket, LeafGroup Theme, List<DtoQuestion> Questions, ImageInfo Image) WriteGibdd(ContentFile file)
    {
        // The ticket leaf and the theme leaf below are both built from this same list of 20
        // questions.
        var questions = file.Questions("Вопрос", 20);
        var image = file.Add(new ImageInfo { SmallName = @"img\q1_s.jpg", LargeName = @"img\q1_l.jpg", PreviewName = @"img\q1_p.jpg" });
        // The question points at the image by StableId, and Update writes the change back into the
        // file.
        questions[0].ImageInfoId = image.StableId;
        file.Update(questions[0]);
        var ticket = file.Leaf("Билет № 01", questions);
        var theme = file.Leaf("Тема 1", questions);
        var tickets = file.Group("Билеты");
        // Child links are StableIds added after the group is created, so each group must be
        // updated to store them.
        tickets.ChildLeafGroups.Add(ticket.StableId);
        file.Update(tickets);
        var themes = file.Group("Темы");
        themes.ChildLeafGroups.Add(theme.StableId);
        file.Update(themes);
        // Built inside out, with each Group call taking child group StableIds after the name: the
        // pack holds «Билеты», «Категории» holds the pack, and the root holds «Категории» and
        // «Темы».
        file.Group("Теоретический экзамен в ГИБДД. Сетевая версия.", file.Group("Категории", file.Group(ContentFile.PackName, tickets.StableId).StableId).StableId, themes.StableId);
        return (ticket, theme, questions, image);
    }

    public void Dispose()
    {
        // The recursive delete removes every content file the test wrote; the Exists check makes a
        // second Dispose harmless.
        if (Directory.Exists(Dir))
            Directory.Delete(Dir, true);
    }

    /// <summary>
    /// Overrides only FullSettingsDir, so the settings resolve their directory to the temporary
    /// folder.
    /// </summary>
    private sealed class TempSettings(string dir) : ServiceSettings
    {
        public override string FullSettingsDir => dir;
    }
}
