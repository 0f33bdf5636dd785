/*
 * Reads an exam question database from a LiteDB file under the common application data folder and
 * maps its records to the question, answer, image, category and group types the service hands out.
 * The constructor opens the file only if it exists, binds five collections, creates their indexes
 * and only then sets IsOpen. Most lookups ask first for the current record (matching StableId with
 * ReplacedById null) and, in several methods, fall back to the raw _id. Whether the file needs a
 * password is probed once and cached in _hasPassword, so later opens, such as the one made for
 * each image in CopyBytesToImage, skip the probe. Methods whose body is only a throw report
 * operations this database does not provide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Catel.Collections;
using Dorleria.NetExam.Common;
using LiteDB;
using Dorleria.NetExam.DB.Entities;
using NLog;
using RalveVex.SharedDTO;
using RalveVex.SharedDTO.Versioning;
using Question = Dorleria.NetExam.DB.Entities.Question;
using Group = RalveVex.SharedDTO.Group;

namespace Dorleria.NetExam.Service
{
    /// <summary>
    /// Получение данных из базы вопросов
    /// </summary>
    public class WeltetorDbService : IOfficialDbService
    {
        /// <summary>
        /// Обращение к журналу
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        ///<summary>
        /// Базовая часть пути к базе данных по умолчанию (без имени файла).
        ///</summary>
        public static string FullDatabaseDir     = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Vendor", "NetExam_GIMS", "Сервер");
        /// <summary>
        /// File name used by the parameterless constructor; DBName returns this constant even when
        /// another name was given to the other constructor.
        /// </summary>
        public const string DEFAULT_WELTETOR_DB_NAME = "weltetor.db";

        #region Fields

        /// <summary>
        /// Stays null when the file is missing or opening failed; Close disposes it, and the
        /// collection fields and FileStorage all come from it.
        /// </summary>
        protected LiteDatabase _database;

        /// <summary>
        /// Collections bound by the constructor from names supplied by
        /// AttributeUtil.GetCollectionName; they stay null whenever _database does.
        /// </summary>
        protected ILiteCollection<Group> _groups;
        protected ILiteCollection<ImageInfo> _images;
        protected ILiteCollection<LeafGroup> _leafGroup;
        protected ILiteCollection<RalveVex.SharedDTO.Question> _questions;
        protected ILiteCollection<DbVersionInfo> _versions;

        /// <summary>
        /// Имя базы данных
        /// </summary>
        protected string _strDbName;

        /// <summary>
        /// Есть ли в нашей базе пароль
        /// </summary>
        protected bool? _hasPassword;

        #endregion

        #region Properties

        /// <summary>
        /// База открыта
        /// </summary>
        public bool IsOpen { get; set; }

        public string DBName => DEFAULT_WELTETOR_DB_NAME;

        /// <summary>
        /// Конструктор
        /// </summary>
        public WeltetorDbService() : this(DEFAULT_WELTETOR_DB_NAME)
        {
            // Runs after the chained constructor has already opened the database, so this trace
            // follows the Info entry written there.
            Logger.Trace("WeltetorDbService()");
        }

        /// <summary>
        /// Chooses which stored file GetImagesByIds reads for BigImage: LargeName when true,
        /// SmallName when false; changed only through SetUseBigPictures.
        /// </summary>
        private bool _useBigPictures = true;


        /// <summary>
        /// Конструктор
        /// </summary>
        public WeltetorDbService(string strDbName)
        {
            Logger.Info($"WeltetorDbService({FullDatabaseDir}\\{strDbName})");
            // Kept even when the file is absent, because CopyBytesToImage reopens the same file by
            // this name for every image.
            _strDbName = strDbName;
            //Если базы не существует, то выходим
            if (!File.Exists(Path.Combine(FullDatabaseDir, strDbName)))
                return;
            // Any failure while opening or indexing is only logged, which leaves IsOpen false.
            try
            {
                _database = OpenDatabase(strDbName);

                // Each collection name comes from an attribute on the entity type, so the DTO
                // types decide which tables are read.
                _groups   = _database.GetCollection<Group>(AttributeUtil.GetCollectionName(typeof(Group)));
                _leafGroup = _database.GetCollection<LeafGroup>(AttributeUtil.GetCollectionName(typeof(LeafGroup)));
                _questions = _database.GetCollection<RalveVex.SharedDTO.Question>(AttributeUtil.GetCollectionName(typeof(RalveVex.SharedDTO.Question)));
                _images    = _database.GetCollection<ImageInfo>(AttributeUtil.GetCollectionName(typeof(ImageInfo)));
                _versions = _database.GetCollection<DbVersionInfo>(AttributeUtil.GetCollectionName(typeof(DbVersionInfo)));

                //Необходимо создать индексы
                _groups.EnsureIndex(x => x.Id, true);
                // Non-unique indexes: a StableId can appear in several records, and queries tell
                // the current one by adding ReplacedById null.
                _groups.EnsureIndex(x => x.Name);
                _groups.EnsureIndex(x => x.StableId);
                //Индексы на массивы не работают из-за бага https://github.com/mbdavid/LiteDB/issues/373
                _groups.EnsureIndex("ChildGroups", "$.ChildGroups[*]");
                // Expression indexes over each element of the array fields, used because indexes
                // on array fields are noted above as not working.
                _groups.EnsureIndex("ChildLeafGroups", "$.ChildLeafGroups[*]");

                // Id is unique, while StableId is shared across versions of a question, which is
                // why lookups pair it with ReplacedById null.
                _questions.EnsureIndex(x => x.Id, true);
                _questions.EnsureIndex(x => x.StableId);

                // The QuestionList expression index backs the "QuestionList[*] ANY" lookup in
                // QuestionToQuestionDB.
                _leafGroup.EnsureIndex(x => x.Id, true);
                //Индексы на массивы не работают из-за бага https://github.com/mbdavid/LiteDB/issues/373
                _leafGroup.EnsureIndex("QuestionList", "$.QuestionList[*]");
                _leafGroup.EnsureIndex(x => x.StableId);

                _images.EnsureIndex(x => x.Id, true);
                _images.EnsureIndex(x => x.StableId);

                // Serves the Max and equality lookups in GetDBVersionNumber and GetDbVersion.
                _versions.EnsureIndex(x => x.VersionNumber);

                // Reached only after every collection and index succeeded.
                IsOpen = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Подключение к базе данных
        /// </summary>
        /// <param name="strDbName">Имя файла базы данных</param>
        /// <returns>Объект подключения к базе</returns>
        /// <remarks>В зависимости от того, есть ли в базе пароль, используем разный код подключения</remarks>
        private LiteDatabase OpenDatabase(string strDbName)
        {
            // Both local functions assign this captured variable as well as returning the
            // instance.
            LiteDatabase database;

            // Uses the one-argument connection string overload, while OpenWithoutPassword passes
            // null as the second argument; Shared mode lets the extra instance opened by
            // CopyBytesToImage work on the same file alongside _database.
            LiteDatabase OpenWithPassword()
            {
                //Открываем
                database = new LiteDatabase(new ConnectionString(DefaultConfiguration.GetOfficialBaseConnectionString(Path.Combine(FullDatabaseDir, strDbName))) { Connection = ConnectionType.Shared }
                                           );
                return database;
            }

            LiteDatabase OpenWithoutPassword()
            {
                database = new LiteDatabase(new ConnectionString(DefaultConfiguration.GetOfficialBaseConnectionString(Path.Combine(FullDatabaseDir, strDbName), null)) { Connection = ConnectionType.Shared }
                                           );
                return database;
            }

            //Если мы еще пароля не определяли, то пробуем подключиться через пароль
            if (_hasPassword == null)
                try
                {
                    // GetCollectionNames forces a real read, so a password that does not fit fails
                    // here rather than on a later query.
                    database = OpenWithPassword();
                    //определяем список таблиц (запрос на который ругается, если пароль не подходит
                    database.GetCollectionNames();
                    //в базе есть пароль
                    _hasPassword = true;
                }
                catch (Exception ex)
                {
                    // Any exception, not only a bad password, sends the open down the passwordless
                    // path.
                    Logger.Warn(ex);
                    //Обрабатываем случай, когда пароль неверный. Диагностировать его в данном случае нельзя
                    //открываем без пароля
                    database = OpenWithoutPassword();
                    // Cached so later calls choose the open method directly through the else
                    // branches.
                    _hasPassword = false;
                }
            else
                if ((bool)_hasPassword)
                database = OpenWithPassword();
            else
                database = OpenWithoutPassword();
            return database;
        }

        public void Close()
        {
            // Disposes the shared connection; the exposed collections and FileStorage belong to
            // it.
            _database.Dispose();
        }

        public ILiteCollection<Group> Groups => _groups;

        public ILiteCollection<ImageInfo> Images => _images;
        public ILiteCollection<LeafGroup> LeafGroup => _leafGroup;
        public ILiteCollection<RalveVex.SharedDTO.Question> Questions => _questions;
        /// <summary>
        /// Таблица с записями о версиях базы данных
        /// </summary>
        public ILiteCollection<DbVersionInfo> Versions => _versions;

        /// <summary>
        /// File storage of the main connection with string ids; CopyBytesToImage reads through its
        /// own connection instead.
        /// </summary>
        public ILiteStorage<string> FileStorage => _database.FileStorage;

        #endregion

        /// <summary>
        /// Looks for the current version by StableId, then by _id, and expands the question's
        /// answer strings into Answer objects; QuestionId carries the id passed in, not the found
        /// record's StableId.
        /// </summary>
        public IEnumerable<Answer> GetAnswersByQuestionId(Guid questionId)
        {
            Logger.Trace("WeltetorDbService.GetAnswersByQuestionId({0})", questionId);
            var question = _questions.Find(Query.And(Query.EQ("StableId", questionId), Query.EQ("ReplacedById", null))).FirstOrDefault() ?? 
                           _questions.Find(Query.EQ("_id", questionId)).FirstOrDefault();
            // An empty list, never null, when neither lookup found a question.
            if (question == null)
                return new List<Answer>();
            // CorrectAnswer is one-based while i is zero-based: with CorrectAnswer 2, only the
            // answer at index 1 gets IsCorrect. The sequence is built lazily on enumeration.
            return question.Answers.Select((s, i) => new Answer { Text = s, IsCorrect = i == question.CorrectAnswer - 1, QuestionId = questionId, OrdinalNumber = i } );
        }

        /// <summary>
        /// Looks up only current records by StableId, with no _id fallback, so ids without a
        /// current record are simply absent from the dictionary.
        /// </summary>
        public IDictionary<Guid, IEnumerable<Answer>> GetAnswersByQuestionsId(IEnumerable<Guid> questionsId)
        {
            // Materialised once so the trace and the query do not enumerate the caller's sequence
            // twice.
            var ids = questionsId as IList<Guid> ?? questionsId.ToList();
            Logger.Trace("WeltetorDbService.GetAnswersByQuestionsId({0})", ids);
            //Получаем список вопросов
            return _questions.Find(Query.And(Query.In("StableId", ids.Select(q => new BsonValue(q))), Query.EQ("ReplacedById", null)))
                             .Select(question =>
                                     {
                                         // Same one-based CorrectAnswer rule as
                                         // GetAnswersByQuestionId, but QuestionId here is the
                                         // record's StableId.
                                         var answers = question.Answers.Select((s, i) => new Answer
                                                                                    {
                                                                                        Text          = s,
                                                                                        IsCorrect     = i == question.CorrectAnswer - 1,
                                                                                        QuestionId    = question.StableId,
                                                                                        //Исключительно для интерфейса
                                                                                        OrdinalNumber = i
                                                                                    });
                                         return new {id = question.StableId, answers};
                                     })
                             .ToDictionary(d => d.id, d => d.answers);
        }

        public int GetDBVersionNumber()
        {
            // Highest VersionNumber among all version records.
            return _versions.Max(v => v.VersionNumber);
        }

        public DbVersionInfo GetDbVersion()
        {
            var number = GetDBVersionNumber();
            // Returns the version record carrying the highest number; First picks one if several
            // share it.
            return _versions.Find(Query.EQ("VersionNumber", number)).First();
        }

        /// <summary>
        /// Получить изображения по ID
        /// </summary>
        /// <param name="imageIds">ID</param>
        /// <param name="imageSize">Размер изображения : true - большое , false - маленькое , null - оба</param>
        /// <returns>Изображения из базы</returns>
        public IEnumerable<Image> GetImagesByIds(Guid[] imageIds, bool? imageSize)
        {
            // Records which key matched, so each returned Image carries the same kind of id the
            // caller sent.
            var stableId = true;
            //Т.к. приходит stableId, то ищем сначала его. Это основной и рекомендуемый способ поиска.

            //Неверный stableId -> это id ( в том числе случай , когда мы выгружаем без изреплей )
            var values = _images.Find(Query.And(Query.In("StableId", imageIds.Select(s => new BsonValue(s))), Query.EQ("ReplacedById", null))).ToList();
            // The _id fallback runs only when no image matched by StableId at all, so a list in
            // which some ids match by StableId is resolved by StableId alone.
            if (!values.Any())
            {
                values = _images.Find(Query.In("_id", imageIds.Select(s => new BsonValue(s)))).ToList();
                stableId = false;
            }
            // Evaluated lazily: each enumeration reads the bytes again, opening a new connection
            // per stored file.
            return values.Select(i =>
                                 {
                                     var image = new Image { Id = stableId ? i.StableId : i.Id };
                                     //Формальное извлечение из базы и преобразование в кортеж байтов
                                     if (i.PreviewName != null && (imageSize == null || !((bool)imageSize)))
                                     {
                                         // A null imageSize or false loads the preview into
                                         // SmallImage.
                                         CopyBytesToImage(i.PreviewName, out var ps);
                                         image.SmallImage = ps;
                                     }

                                     // A null imageSize or true fills BigImage; the check is on
                                     // LargeName, but with _useBigPictures false the bytes come
                                     // from SmallName, e.g. imageSize true and _useBigPictures
                                     // false gives BigImage the small file.
                                     if (i.LargeName != null && (imageSize == null ||(bool) imageSize))
                                     {
                                         CopyBytesToImage(_useBigPictures ? i.LargeName : i.SmallName, out var pl);
                                         image.BigImage = pl;
                                     }
                                     return image;
                                 });
        }

        /// <summary>
        /// Тупо и некачественно копируем данные из базы в байтовый массив
        /// </summary>
        /// <param name="name">Имя записи в таблице</param>
        /// <param name="imageBufer">Заполняемый байтовый массив</param>
        private void CopyBytesToImage(string name, out byte[] imageBufer)
        {
            //Создаем выходной поток
            using (var stream = new MemoryStream())
            using (var database = OpenDatabase(_strDbName)) //База не предполагает доступа к картинкам из различных потоков. Их просто нет
            {
                // Stored file ids use forward slashes and a leading "$", so a name like "a\b.png"
                // is looked up as "$a/b.png".
                name = $"${name.Replace("\\", "/")}";
                // A missing stored file yields a null buffer instead of an exception.
                if (database.FileStorage.Exists(name))
                {
                    database.FileStorage.Download(name, stream);
                    imageBufer = stream.ToArray();
                }
                else
                    imageBufer = null;
            }
        }

        /// <summary>
        /// Prefers the current version by StableId and falls back to the record whose _id equals
        /// the given id, returning null when neither exists.
        /// </summary>
        public Question GetQuestionById(Guid id)
        {
            Logger.Trace("OfficialDbService.GetQuestionById({0})", id);
            var q = _questions.FindOne(Query.And(Query.EQ("StableId", id), Query.EQ("ReplacedById", null)));
            if (q == null)
            {
                q = _questions.FindById(id);
                if (q == null)
                    return null;
            }

            // The conversion also looks up the leaf group that lists the question.
            return QuestionToQuestionDB(q);
        }

        /// <summary>
        /// This and the other methods whose body is only a throw mark operations this database does
        /// not support.
        /// </summary>
        public IEnumerable<QuestionCategory> GetQuestionCategories()
        {
            throw new NotSupportedException();
        }

        public IEnumerable<QuestionCategory> GetQuestionCategories(IEnumerable<Guid> questionCategoriesId)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<QuestionCategory> GetQuestionCategoriesByTicketCategories(IList<Guid> ticketCategoriesIds)
        {
            throw new NotSupportedException();
        }

        public QuestionCategory GetQuestionCategoryById(Guid questionCategoryId)
        {
            Logger.Trace("WeltetorDbService.GetQuestionCategoryById({0})", questionCategoryId);
            // A leaf group serves as the question category; only the current record by StableId is
            // found, and Ordinal is always 1.
            var leaf = _leafGroup.FindOne(Query.And(Query.EQ("StableId", questionCategoryId), Query.EQ("ReplacedById", null)));
            return leaf != null ? new QuestionCategory {Id = leaf.StableId, Name = leaf.Name, Ordinal = 1} : null;
        }

        public QuestionCategory GetQuestionCategoryByQuestionId(Guid questionId)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<Question> GetQuestionsByIds(IEnumerable<Guid> questionsIds)
        {
            // Keeps the order of the given ids, since GetQuestionsDBByIds returns them in that
            // order.
            return GetQuestionsDBByIds(questionsIds).Select(QuestionToQuestionDB);
        }

        public RalveVex.SharedDTO.Question GetQuestionDBById(Guid id)
        {
            // Current record by StableId only, with no _id fallback; null when none.
            return _questions.FindOne(Query.And(Query.EQ("StableId", id), Query.EQ("ReplacedById", null)));
        }

        public IEnumerable<RalveVex.SharedDTO.Question> GetQuestionsDBByIds(IEnumerable<Guid> questionsIds)
        {
            var ids = questionsIds.ToList();
            // Current records are first keyed by StableId, then records found by _id are merged in
            // through AddRange, and the result is read back in input order: ids [B, A] return B's
            // question, then A's.
            var bsonValues = ids.Select(s => new BsonValue(s)).ToArray();
            //Собираем вопросы по stableId
            var questionsDBByIds = _questions.Find(Query.And(Query.In("StableId", bsonValues), Query.EQ("ReplacedById", null)))
                                             .ToDictionary(k => k.StableId);
            //Добираем вопросы по обычному
            questionsDBByIds.AddRange(_questions.Find(Query.In("_id", bsonValues)).ToDictionary(k => k.Id), true);
            //Сортируем по переданному порядку ( порядок нужен для вопросов)
            return ids.Select(q => questionsDBByIds[q]);
        }

        public IEnumerable<Question> GetQuestionsByQuestionCategoryAndTicketCategory(Guid questionCategoryId, Guid ticketCategoryId)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<Question> GetQuestionsByQuestionCategoryId(Guid questionCategoryId)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<Question> GetQuestionsByTicketId(Guid ticketId)
        {
            throw new NotSupportedException();
        }

        public Ticket GetTicketByCategoryIdAndName(Guid ticketCategoryId, string name)
        {
            throw new NotSupportedException();
        }

        public Ticket GetTicketByQuestionId(Guid questionId)
        {
            throw new NotSupportedException();
        }

        public TicketCategory GetTicketCategoryByTicketId(Guid ticketId)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<Ticket> GetTickets()
        {
            throw new NotSupportedException();
        }

        public IEnumerable<Ticket> GetTicketsByIds(IEnumerable<Guid> ticketsId)
        {
            //Заглушка для тестов
            return new List<Ticket>
                   {
                       new Ticket
                       {
                           // Returns one fixed read-only ticket with empty ids whatever ids are
                           // passed in.
                           CategoryId = Guid.Empty,
                           Id = Guid.Empty,
                           Name = "Билет № 01",
                           InstructorsId = null,
                           IsArchive = false,
                           IsReadOnly = true
                       }
                   };
        }

        public IEnumerable<Ticket> GetTicketsByTicketCategoryId(Guid ticketCategoryId)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Устанавливаем использование больших картинок
        /// </summary>
        public void SetUseBigPictures(bool useBigPictures)
        {
            // Affects only how GetImagesByIds calls made afterwards pick the file for BigImage.
            _useBigPictures = useBigPictures;
        }

        public DBInfo GetDBinfo()
        {
            // First record of the DBInfo collection, or null if it holds none.
            return _database.GetCollection<DBInfo>(AttributeUtil.GetCollectionName(typeof(DBInfo)))
                            .FindOne(Query.All());
        }

        public Group GetGroupByName(string name)
        {
            // Current group with this exact name; FindOne returns the first match if several
            // exist.
            return _groups.FindOne(Query.And(Query.EQ("ReplacedById", null), Query.EQ("Name", name)));
        }

        public IEnumerable<Group> GetGroups()
        {
            // Only groups not replaced by a newer version.
            return _groups.Find(Query.EQ("ReplacedById", null));
        }

        public IEnumerable<Group> GetOutdatedGroups()
        {
            // The complement of GetGroups: only groups that have been replaced.
            return _groups.Find(Query.Not("ReplacedById", null));
        }

        public Group GetGroupById(Guid id)
        {
            // In with a single value matches like an equality test on StableId.
            return _groups.FindOne(Query.And(Query.In("StableId", new BsonValue(id)), Query.EQ("ReplacedById", null)));
        }

        public IEnumerable<Group> GetGroupsByIdList(List<Guid> ids)
        {
            // Current groups whose StableId is in the list; ids without a current group are
            // skipped.
            return _groups.Find(Query.And(Query.In("StableId", ids.Select(s => new BsonValue(s))), Query.EQ("ReplacedById", null)));
        }

        public IEnumerable<LeafGroup> GetLeafGroupByIds(List<Guid> ids)
        {
            // Same filter as GetGroupsByIdList, applied to leaf groups.
            return _leafGroup.Find(Query.And(Query.In("StableId", ids.Select(s => new BsonValue(s))), Query.EQ("ReplacedById", null)));
        }

        /// <summary>
        /// Получение из вопроса базы вопроса для НЕТЭкзамен
        /// </summary>
        private Question QuestionToQuestionDB(RalveVex.SharedDTO.Question s)
        {
            // Finds the current leaf group whose QuestionList holds the question's StableId; that
            // group's StableId becomes both CategoryId and TicketId, and OriginalNum is the
            // zero-based position in its list, so with QuestionList [X, Y, Z], question Y gets 1.
            var group = _leafGroup.FindOne(Query.And(Query.EQ("QuestionList[*] ANY", new BsonValue(s.StableId)), Query.EQ("ReplacedById", null)));
            return new Question
                   {
                       Id               = s.StableId, //Должны работать по StableId
                       PrivateId        = s.Id,
                       Text             = s.Text,
                       Comments         = s.Comment,
                       //Категория и билет - это группа
                       CategoryId       = group.StableId,
                       TicketId         = group.StableId,
                       //Признаки редактируемости и архива для инструктора не имеют значения
                       IsArchive        = false,
                       IsReadOnly       = true,
                       OriginalNum      = group.QuestionList.IndexOf(s.StableId),
                       LastEdited       = s.ChangingDate,
                       ImageId          = s.ImageInfoId
                   };
        }
    }
}
