/*
 * Reads a versioned exam database in LiteDB and maps its groups, leaf groups, questions and images
 * into the service's ticket, category, question, answer and image entities. A record has a private
 * Id and a StableId; the current version of a record is the one whose ReplacedById is null, and
 * groups refer to their children by StableId. The constructor walks the hierarchy once: the root
 * group leads to "Категории" and "Темы", each category leads to a "Билеты" group, and that group's
 * leaf groups are the tickets. The constructor caches these sets in readonly fields, and the
 * lookup methods combine them with fresh queries. Most methods return lazy sequences, so queries
 * and image downloads run only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using RalveVex.SharedDTO;
using RalveVex.SharedDTO.Versioning;
using NLog;
using DBAnswer = Dorleria.NetExam.DB.Entities.Answer;
using DBImage = Dorleria.NetExam.DB.Entities.Image;
using DBQuestion = Dorleria.NetExam.DB.Entities.Question;
using DBQuestionCategory = Dorleria.NetExam.DB.Entities.QuestionCategory;
using DBTicket = Dorleria.NetExam.DB.Entities.Ticket;
using DBTicketCategory = Dorleria.NetExam.DB.Entities.TicketCategory;
using System.IO;

namespace Dorleria.NetExam.Service
{
	public partial class OfficialDbService : IOfficialDbService
	{
		public const string DEFAULT_OFFICIAL_DB_NAME = "officialDb.db";
		/// <summary>
		/// Stays null when the database file is missing, so every member that touches a collection
		/// needs IsOpen to be true first.
		/// </summary>
		protected LiteDatabase _database;
		protected ILiteCollection<Group> _groups;
		protected ILiteCollection<ImageInfo> _images;
		protected ILiteCollection<LeafGroup> _leafGroup;
		protected ILiteCollection<Question> _questions;
		protected ILiteCollection<DbVersionInfo> _versions;
		protected string _strDbName;

		/// <summary>
		/// The database file is expected in this folder under the common application data
		/// directory; the constructor only opens a file that already exists here.
		/// </summary>
		public static string FullDatabaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Contoso Labs",
			Dorleria.NetExam.Common.CommonConfiguration.ProgramDataDirectory, "Сервер");

		public OfficialDbService()
			: this(DEFAULT_OFFICIAL_DB_NAME)
		{
		}

		/// <summary>
		/// Set to true only after every collection and cached group set has loaded; a missing file
		/// or any exception during loading leaves it false.
		/// </summary>
		public bool IsOpen { get; set; }

		/// <summary>
		/// Category groups under "Категории" that are current (ReplacedById null); each one has a
		/// "Билеты" group among its children.
		/// </summary>
		private readonly IEnumerable<Group> _ABCDCategories;
		private readonly Group _categories;
		private readonly Group _themGroup;
		/// <summary>
		/// Current theme leaf groups under "Темы"; their QuestionList gives the questions of each
		/// question category.
		/// </summary>
		private readonly IEnumerable<LeafGroup> _themsLeafGroups;
		/// <summary>
		/// Current ticket leaf groups across all categories, sorted by Name; their concatenated
		/// QuestionList is the ordering key in GetQuestionsByQuestionCategoryId.
		/// </summary>
		private readonly IEnumerable<LeafGroup> _ticketLeafGroups;
		/// <summary>
		/// Current "Билеты" groups of all categories, used to tell ticket leaf groups apart from
		/// theme leaf groups.
		/// </summary>
		private readonly IEnumerable<Group> _ticketGroups;

		private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Chooses LargeName or SmallName as the source of BigImage in GetImagesByIds; it is read
		/// when the result is enumerated, not when the method is called.
		/// </summary>
		private bool _useBigPictures = true;

		public OfficialDbService(string strDbName)
		{
			_strDbName = strDbName;

			// A missing file is not an error: the object is created with IsOpen false and no
			// collections.
			if (!File.Exists(Path.Combine(FullDatabaseDir, strDbName)))
				return;

			try
			{
				var baseConnectonString = Common.DefaultConfiguration.GetOfficialBaseConnectionString(Path.Combine(FullDatabaseDir, strDbName));
				// Shared connection mode lets several LiteDatabase instances, in this process or
				// others, open the same file.
				_database = new LiteDatabase(new ConnectionString(baseConnectonString) { Connection = ConnectionType.Shared });
				_groups = _database.GetCollection<Group>(AttributeUtil.GetCollectionName(typeof(Group)));
				_leafGroup = _database.GetCollection<LeafGroup>(AttributeUtil.GetCollectionName(typeof(LeafGroup)));
				_questions = _database.GetCollection<Question>(AttributeUtil.GetCollectionName(typeof(Question)));
				_images = _database.GetCollection<ImageInfo>(AttributeUtil.GetCollectionName(typeof(ImageInfo)));
				_versions = _database.GetCollection<DbVersionInfo>(AttributeUtil.GetCollectionName(typeof(DbVersionInfo)));
				// Only Id is unique; several versions of one record share a StableId, so the
				// StableId indexes are not unique.
				_groups.EnsureIndex(x => x.Id, true);
				_groups.EnsureIndex(x => x.Name);
				_groups.EnsureIndex(x => x.StableId);
				// A multikey index over the elements of the ChildGroups array, so a group can be
				// found by one child StableId.
				_groups.EnsureIndex("ChildGroups", "$.ChildGroups[*]");
				_groups.EnsureIndex("ChildLeafGroups", "$.ChildLeafGroups[*]");

				_questions.EnsureIndex(x => x.Id, true);
				_questions.EnsureIndex(x => x.StableId);

				_leafGroup.EnsureIndex(x => x.Id, true);
				_leafGroup.EnsureIndex("QuestionList", "$.QuestionList[*]");
				_leafGroup.EnsureIndex(x => x.StableId);

				_images.EnsureIndex(x => x.Id, true);
				_images.EnsureIndex(x => x.StableId);

				_versions.EnsureIndex(x => x.VersionNumber);

				// StableIds of the root group's children; the category and theme groups are chosen
				// from among them.
				var docIds = _groups.FindOne(f => f.Name == "Теоретический экзамен в ГИБДД. Сетевая версия.").ChildGroups
						.Select(s => new BsonValue(s)).ToArray();
				// Keeps only the current version of "Категории", since older versions carry the
				// same StableId and name.
				_categories = _groups.FindOne(Query.And(
						Query.In("StableId", docIds),
						Query.EQ("Name", new BsonValue("Категории")),
						Query.EQ("ReplacedById", BsonValue.Null)
				));
				_ABCDCategories = _groups.Find(
					Query.And
					(
						Query.In("StableId", _categories.ChildGroups.Select(s => new BsonValue(s))),
						Query.EQ("ReplacedById", BsonValue.Null)
					)).ToList();

				_themGroup = _groups.FindOne(Query.And(
						Query.In("StableId", docIds),
						Query.EQ("Name", new BsonValue("Темы")),
						Query.EQ("ReplacedById", BsonValue.Null)));

				_themsLeafGroups = _leafGroup.Find(
					Query.And
					(
						Query.In("StableId", _themGroup.ChildLeafGroups.Select(s => new BsonValue(s))),
						Query.EQ("ReplacedById", BsonValue.Null)
					)).ToList();

				// Child group StableIds of every category; the "Билеты" groups are picked out of
				// these by name.
				var groupIds = _ABCDCategories.SelectMany(g => g.ChildGroups).Select(s => new BsonValue(s));

				// Materialises the ids once so that building the query does not enumerate the
				// SelectMany chain again.
				var bsonValues = groupIds as IList<BsonValue> ?? groupIds.ToList();
				_ticketGroups = _groups.Find(
					Query.And(
						Query.In("StableId", bsonValues),
						Query.EQ("Name", new BsonValue("Билеты")),
						Query.EQ("ReplacedById", BsonValue.Null)
					)).ToList();

				_ticketLeafGroups = _leafGroup.Find(Query.And
				(
					Query.In("StableId", _ticketGroups.SelectMany(sm => sm.ChildLeafGroups).Select(s => new BsonValue(s))),
					Query.EQ("ReplacedById", BsonValue.Null)
				)).OrderBy(o => o.Name).ToList();

				// Reached only if every query above succeeded.
				IsOpen = true;
			}
			catch (Exception e)
			{
				// Any failure while loading is logged and swallowed; callers learn of it only
				// through IsOpen.
				s_logger.Error(e);
			}
		}

		/// <summary>
		/// Disposes the database; the collections and cached fields are not reset and IsOpen keeps
		/// its value.
		/// </summary>
		public void Close()
		{
			_database.Dispose();
		}

		public ILiteCollection<Group> Groups
		{
			get { return _groups; }
		}

		public ILiteCollection<ImageInfo> Images
		{
			get { return _images; }
		}

		public ILiteCollection<LeafGroup> LeafGroup
		{
			get { return _leafGroup; }
		}

		public ILiteCollection<Question> Questions
		{
			get { return _questions; }
		}

		public ILiteCollection<DbVersionInfo> Versions
		{
			get { return _versions; }
		}

		/// <summary>
		/// LiteDB file storage of the open database; image bytes are kept here and read by
		/// CopyBytesToImage.
		/// </summary>
		public ILiteStorage<string> FileStorage
		{
			get { return _database.FileStorage; }
		}

		/// <summary>
		/// Выбрать все ответы на вопрос по его ID
		/// </summary>
		/// <param name="questionId"></param>
		/// <returns></returns>
		public IEnumerable<DBAnswer> GetAnswersByQuestionId(Guid questionId)
		{
			s_logger.Trace("OfficialDbService.GetAnswersByQuestionId({0})", questionId);
			// Tries the id as a StableId (current version) first, then as a private _id, so both
			// kinds of id work.
			var question = _questions.Find(Query.And(
					Query.EQ("StableId", new BsonValue(questionId)),
					Query.EQ("ReplacedById", BsonValue.Null))).FirstOrDefault() ??
							_questions.Find(Query.EQ("_id", new BsonValue(questionId))).FirstOrDefault();
			// An unknown id gives an empty list, not null.
			if (question == null) return new List<DBAnswer>();
			// CorrectAnswer is 1-based while i is 0-based: with CorrectAnswer 3, only the answer
			// at index 2 is correct. OrdinalNumber stays 0-based, and QuestionId is the id that
			// was passed in, even when it was a private _id.
			return question.Answers.Select((s, i) => new DBAnswer
			{
				Text = s,
				IsCorrect = (i == question.CorrectAnswer - 1),
				QuestionId = questionId,
				OrdinalNumber = i
			});
		}

		/// <summary>
		/// Выбрать все ответ на список вопросов по их ID
		/// </summary>
		/// <param name="questionsId"></param>
		/// <returns></returns>
		public IDictionary<Guid, IEnumerable<DBAnswer>> GetAnswersByQuestionsId(IEnumerable<Guid> questionsId)
		{
			s_logger.Trace("OfficialDbService.GetAnswersByQuestionsId({0})", questionsId);
			// Reuses the argument when it is already a list, so the sequence is enumerated only
			// once.
			var ids = questionsId as IList<Guid> ?? questionsId.ToList();
			// Only StableIds of current questions are matched; ids with no match are simply absent
			// from the dictionary.
			return (from question in _questions.Find(Query.And(Query.In("StableId", ids.Select(q => new BsonValue(q))), Query.EQ("ReplacedById", BsonValue.Null)))
					let d = question.Answers.Select((s, i) => new DBAnswer
					{
						Text = s,
						IsCorrect = (i == question.CorrectAnswer - 1),
						QuestionId = question.StableId,
						OrdinalNumber = i
					})
					select new
					{
						// Keyed by StableId; ToDictionary throws on a duplicate key, so this
						// relies on at most one current record per StableId.
						id = question.StableId,
						answers = d
					}).ToDictionary(d => d.id, d => d.answers);

		}

		/// <summary>
		/// Получить версию базы
		/// </summary>
		/// <returns></returns>
		public int GetDBVersionNumber()
		{
			// The newest version is the highest VersionNumber in the versions collection.
			var result = _versions.Max(v => v.VersionNumber);
			return result;
		}

		/// <summary>
		/// Получить версию базы
		/// </summary>
		public DbVersionInfo GetDbVersion()
		{
			var version = GetDBVersionNumber();
			// First throws if no record carries that number; when several do, the first one found
			// is returned.
			return _versions.Find(Query.EQ("VersionNumber", new BsonValue(version))).First();
		}

		/// <summary>
		/// Выбрать все изображения с заданными ID
		/// </summary>
		/// <param name="imageIds"></param>
		/// <param name="imageSize"></param>
		/// <returns></returns>
		public IEnumerable<DBImage> GetImagesByIds(Guid[] imageIds, bool? imageSize)
		{
			// Records whether the images were found by StableId, so the returned Id is the same
			// kind of id the caller passed.
			var stableId = true;
			var images = _images.Find(Query.And(Query.In("StableId", imageIds.Select(s => new BsonValue(s))), Query.EQ("ReplacedById", BsonValue.Null))).ToList();
			if (!images.Any())
			{
				// The fallback to private _id runs only when no current image matched at all, not
				// for each id separately.
				images = _images.Find(Query.In("_id", imageIds.Select(s => new BsonValue(s)))).ToList();
				stableId = false;
			}
			return images.Select(i =>
			{
				var dbi =
					new DBImage
					{
						Id = stableId ? i.StableId : i.Id
					};
				// imageSize null loads both sizes, false only the small preview, true only the big
				// image.
				if (i.PreviewName != null && (imageSize == null || imageSize == false))
				{
					CopyBytesToImage(i.PreviewName, out var bytes); dbi.SmallImage = bytes;
				}
				if (i.LargeName != null && (imageSize == null || imageSize == true))
				{
					// With _useBigPictures false, BigImage is filled from SmallName instead, but
					// only when LargeName is set.
					var name = _useBigPictures ? i.LargeName : i.SmallName;
					CopyBytesToImage(name, out var bytes); dbi.BigImage = bytes;
				}

				return dbi;
			});
		}

		/// <summary>
		/// Выбрать вопрос.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public DBQuestion GetQuestionById(Guid id)
		{
			s_logger.Trace("OfficialDbService.GetQuestionById({0})", id);
			// Same lookup order as for answers: current version by StableId, then the private _id.
			var q = _questions.Find(f => f.StableId == id && f.ReplacedById == null).FirstOrDefault();
			if (q == null)
			{
				q = _questions.FindById(new BsonValue(id));
				if (q == null) return null;
			}

			// Category and ticket are looked up by StableId even when the question was found by
			// its private _id.
			var cid = GetQuestionCategoryByQuestionId(q.StableId).Id;
			return QuestionToQuestionDB(q, cid, GetTicketByQuestionId(q.StableId).Id);
		}

		public IEnumerable<DBQuestionCategory> GetQuestionCategories()
		{
			return _themsLeafGroups.Select(LeafGroupQuestionCategoryDb);
		}

		private DBQuestionCategory LeafGroupQuestionCategoryDb(LeafGroup s)
		{
			// Ordinal is the 1-based position of the leaf group in the theme group's child list:
			// the third child gets 3, and a leaf not in that list gets 0.
			return new DBQuestionCategory
			{
				Id = s.StableId,
				Name = s.Name,
				Ordinal = _themGroup.ChildLeafGroups.IndexOf(s.StableId) + 1			};
		}

		public IEnumerable<DBQuestionCategory> GetQuestionCategories(IEnumerable<Guid> questionCategoriesId)
		{
			var categoriesId = questionCategoriesId.ToList();
			// Accepts private ids as well as StableIds of theme leaf groups.
			return _themsLeafGroups.Where(cc => categoriesId.Contains(cc.Id) || categoriesId.Contains(cc.StableId))
				.Select(LeafGroupQuestionCategoryDb);
		}

		public IEnumerable<DBQuestionCategory> GetQuestionCategoriesByTicketCategories(IList<Guid> ticketCategoriesIds)
		{
			// An empty list means every category; otherwise only the categories whose StableId is
			// in the list are used.
			var caterotiesIds = ticketCategoriesIds.Any() ?
				_ABCDCategories
					.Where(w => ticketCategoriesIds.Contains(w.StableId))
					.SelectMany(g => g.ChildGroups)
					.Select(s => new BsonValue(s))
				:
				_ABCDCategories
					.SelectMany(g => g.ChildGroups)
					.Select(s => new BsonValue(s));

			// Materialises the ids once before building the query.
			var groupIds = caterotiesIds as IList<BsonValue> ?? caterotiesIds.ToList();
			var ticketGroups = _groups.Find(
					Query.And(
						Query.In("StableId", groupIds),
						Query.EQ("Name", new BsonValue("Билеты")),
						Query.EQ("ReplacedById", BsonValue.Null)
					)).ToList();

			var ticketLeafGroups = _leafGroup.Find(Query.And
			(
				Query.In("StableId", ticketGroups.SelectMany(sm => sm.ChildLeafGroups).Select(s => new BsonValue(s))),
				Query.EQ("ReplacedById", BsonValue.Null)
			)).ToList();

			// All questions that appear in any ticket of the chosen categories.
			var questionsIds = ticketLeafGroups.SelectMany(lf => lf.QuestionList).ToList();
			// A theme is returned when at least one of its questions is in those tickets.
			return _themsLeafGroups
				.Where(w => w.QuestionList.Intersect(questionsIds).Any())
				.Select(s => new DBQuestionCategory
				{
					Id = s.StableId,
					Name = s.Name,
					Ordinal = _themGroup.ChildLeafGroups.IndexOf(s.StableId) + 1
				});
		}

		/// <summary>
		/// Выбрать свойства категории вопросов.
		/// </summary>
		/// <param name="questionCategoryId"></param>
		/// <returns></returns>
		public DBQuestionCategory GetQuestionCategoryById(Guid questionCategoryId)
		{
			s_logger.Trace("OfficialDbService.GetQuestionCategoryById({0})", questionCategoryId);
			// Only current leaf groups match, so a private id returns null.
			var tt = _leafGroup.FindOne(
				Query.And(
					Query.EQ("StableId", new BsonValue(questionCategoryId)),
					Query.EQ("ReplacedById", BsonValue.Null)));
			if (tt != null)
				return new DBQuestionCategory
				{
					Id = tt.StableId,
					Name = tt.Name,
					Ordinal = _themGroup.ChildLeafGroups.IndexOf(tt.StableId) + 1
				};
			return null;
		}

		public DBQuestionCategory GetQuestionCategoryByQuestionId(Guid questionId)
		{
			s_logger.Trace("OfficialDbService.GetQuestionCategoryByQuestionId({0})", questionId);

			// Uses the multikey QuestionList index; the question may be in a ticket and a theme,
			// so only theme leaf groups are kept. SingleOrDefault throws if two themes contain the
			// question.
			var leaf = _leafGroup.Find(Query.EQ("QuestionList[*] ANY", new BsonValue(questionId))).ToList().SingleOrDefault(s => _themsLeafGroups.Any(t => t.StableId == s.StableId));
			if (leaf == null) return null;
			return new DBQuestionCategory
			{
				Id = leaf.StableId,
				Name = leaf.Name,
				Ordinal = _themGroup.ChildLeafGroups.IndexOf(leaf.StableId) + 1
			};
		}

		/// <summary>
		/// Выбрать список вопросов по списку их ID
		/// </summary>
		/// <param name="questionsIds"></param>
		/// <returns></returns>
		public IEnumerable<DBQuestion> GetQuestionsByIds(IEnumerable<Guid> questionsIds)
		{
			// Deferred: this iterator runs no query until the result is enumerated.
			var questionsList = questionsIds.ToList();
			var bsonIds = questionsList.Select(s => new BsonValue(s)).ToArray();
			var questionsFromDb = _questions.Find(Query.And(Query.In("StableId", bsonIds), Query.EQ("ReplacedById", BsonValue.Null)));
			var questions = questionsFromDb.ToList();
			// Adds the records matched by private _id that were not already found by StableId, so
			// each record appears once.
			questions.AddRange(_questions.Find(Query.In("_id", bsonIds)).Where(w => questions.All(a => a.Id != w.Id)).ToList());
			// The sort key is the position of the record's private Id in the input list.
			foreach (var q in questions.OrderBy(o => questionsList.IndexOf(o.Id)))
			{
				yield return QuestionToQuestionDB(q, GetQuestionCategoryByQuestionId(q.StableId).Id, GetTicketByQuestionId(q.StableId).Id);
			}
		}

		/// <summary>
		/// Выбрать все вопросы по ID категории вопросов
		/// </summary>
		public IEnumerable<DBQuestion> GetQuestionsByQuestionCategoryAndTicketCategory(Guid questionCategoryId, Guid ticketCategoryId)
		{
			// Child groups of the chosen category; one of them is its "Билеты" group.
			var categories = _ABCDCategories
					.Where(w => ticketCategoryId == w.StableId && !w.ReplacedById.HasValue)
					.SelectMany(g => g.ChildGroups)
					.Select(s => new BsonValue(s));
			var caterotiesIds = categories as IList<BsonValue> ?? categories.ToList();

			var ticketGroups = _groups.Find(
					Query.And(
						Query.In("StableId", caterotiesIds),
						Query.EQ("Name", new BsonValue("Билеты")),
						Query.EQ("ReplacedById", BsonValue.Null)
					)).ToList();

			var ticketLeafGroups = _leafGroup.Find(
					Query.And(
						Query.In("StableId",
							ticketGroups.SelectMany(sm => sm.ChildLeafGroups).Select(s => new BsonValue(s))),
						Query.EQ("ReplacedById", BsonValue.Null)
					))
				.OrderBy(o => o.Name)
				.ToList();

			// Questions in ticket order: tickets sorted by Name, then each ticket's QuestionList
			// order.
			var questionsIds = ticketLeafGroups.SelectMany(lf => lf.QuestionList).ToList();

			// Keeps the theme's questions that are also in this category's tickets, in ticket
			// order. First throws when questionCategoryId is not the StableId of a current theme.
			return GetQuestionsByIds(
				_themsLeafGroups
					.First(t => t.StableId == questionCategoryId)
					.QuestionList
					.Where(q => questionsIds.Contains(q))
					.OrderBy(o => questionsIds.IndexOf(o)));
		}

		/// <summary>
		/// Выбрать все вопросы по категории вопросов
		/// </summary>
		public IEnumerable<DBQuestion> GetQuestionsByQuestionCategoryId(Guid questionCategoryId)
		{
			s_logger.Trace("OfficialDbService.GetQuestionsByQuestionCategoryId({0})", questionCategoryId);
			// The category id must be the StableId of a current leaf group.
			var questionsIds = _leafGroup.FindOne(Query.And(Query.EQ("StableId", new BsonValue(questionCategoryId)), Query.EQ("ReplacedById", BsonValue.Null))).QuestionList.ToList();
			// The question order of every ticket in all categories, built from the cached ticket
			// leaf groups.
			var leafGroupsIds = _ticketLeafGroups.SelectMany(lf => lf.QuestionList).ToList();
			// Questions are sorted by where they first appear in the tickets; each one also gets
			// its ticket through GetTicketByQuestionId.
			return _questions
				.Find(Query.And(Query.In("StableId", questionsIds.Select(s => new BsonValue(s))), Query.EQ("ReplacedById", BsonValue.Null)))
				.OrderBy(o => leafGroupsIds.IndexOf(o.StableId))
				.Select(
					s =>
						QuestionToQuestionDB(s, questionCategoryId, GetTicketByQuestionId(s.StableId).Id)
					);
		}


		/// <summary>
		/// Выбрать все вопросы по ID билета
		/// </summary>
		public IEnumerable<DBQuestion> GetQuestionsByTicketId(Guid ticketId)
		{
			s_logger.Trace("OfficialDbService.GetQuestionsByTicketId({0})", ticketId);
			var leafGroup = _leafGroup.FindOne(Query.And(Query.EQ("StableId", new BsonValue(ticketId)), Query.EQ("ReplacedById", BsonValue.Null)));
			if (leafGroup == null)
				return new List<DBQuestion>();
			// Ticket ids are StableIds; an unknown ticket gives an empty list.
			var questionIds = leafGroup.QuestionList.Select(s => new BsonValue(s));
			// The rows come in the order the database returns them, not in QuestionList order;
			// OriginalNum still holds the position within the ticket.
			return
				_questions.Find(
					Query.And(
						Query.In(
							"StableId",
							questionIds),
						Query.EQ("ReplacedById", BsonValue.Null))).ToList()
					.Select(
						s =>
							QuestionToQuestionDB(s, GetQuestionCategoryByQuestionId(s.StableId).Id, ticketId)
						);
		}

		/// <summary>
		/// Выбрать билет, соответствующий категории билетов и его названию
		/// </summary>
		/// <param name="ticketCategoryId"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public DBTicket GetTicketByCategoryIdAndName(Guid ticketCategoryId, string name)
		{
			s_logger.Trace("OfficialDbService.GetTicketByCategoryIdAndName({0}, {1})", ticketCategoryId, name);

			// The category is looked up by StableId among current groups.
			var cateroty = _groups.FindOne(Query.And(Query.EQ("StableId", new BsonValue(ticketCategoryId)), Query.EQ("ReplacedById", BsonValue.Null)));

			// Single requires exactly one current "Билеты" group among the category's children and
			// throws otherwise.
			var ABCDTicketsGroupIds = _groups.Find(
				Query.And(
					Query.EQ("Name", new BsonValue("Билеты")),
					Query.In("StableId", cateroty.ChildGroups.Select(s => new BsonValue(s))),
					Query.EQ("ReplacedById", BsonValue.Null)
				)).Single();

			// The ticket name must match exactly.
			var ticket = _leafGroup.FindOne(
				Query.And(
					Query.In("StableId", ABCDTicketsGroupIds.ChildLeafGroups.Select(s => new BsonValue(s))),
					Query.EQ("Name", new BsonValue(name)),
					Query.EQ("ReplacedById", BsonValue.Null)));

			return LeafGroupToTicket(ticket, ticketCategoryId);
		}

		/// <summary>
		/// Выбрать билет, содержащий заданный вопрос
		/// </summary>
		/// <param name="questionId"></param>
		/// <returns></returns>
		public DBTicket GetTicketByQuestionId(Guid questionId)
		{
			s_logger.Trace("OfficialDbService.GetTicketByQuestionId({0})", questionId);

			// Every leaf group holding the question, tickets and themes alike.
			var leaves = _leafGroup.Find(Query.EQ("QuestionList[*] ANY", new BsonValue(questionId))).ToList();
			var ticketsIds = _ticketGroups.SelectMany(s => s.ChildLeafGroups).ToList();

			// The first ticket leaf found is used; a question shared by tickets of several
			// categories gets just one of them.
			var ticketLeaf = leaves.FirstOrDefault(f => ticketsIds.Contains(f.StableId));

			if (ticketLeaf == null) return null;

			var ticketCategoryId = GetTicketCategoryByTicketId(ticketLeaf.StableId).Id;

			return LeafGroupToTicket(ticketLeaf, ticketCategoryId);
		}

		/// <summary>
		/// Выбрать категорию, соответствующую заданному билету
		/// </summary>
		/// <param name="ticketId"></param>
		/// <returns></returns>
		public DBTicketCategory GetTicketCategoryByTicketId(Guid ticketId)
		{
			s_logger.Trace("OfficialDbService.GetTicketCategoryByTicketId({0})", ticketId);
			// The cached ticket groups are searched by the ticket's StableId; null if no group
			// holds it.
			var ticketsGroup = _ticketGroups.FirstOrDefault(t => t.ChildLeafGroups.Contains(ticketId));

			if (ticketsGroup == null) return null;

			// The category is the one whose children include this "Билеты" group.
			var category = _ABCDCategories.SingleOrDefault(c => c.ChildGroups.Contains(ticketsGroup.StableId));

			// OrdinalNum is the 0-based position among the children of "Категории", unlike the
			// 1-based Ordinal of question categories.
			return new DBTicketCategory
			{
				Id = category.StableId,
				Name = category.Name,
				Description = category.Description,
				OrdinalNum = _categories.ChildGroups.IndexOf(category.StableId)
			};
		}

		/// <summary>
		/// Выбрать все билеты
		/// </summary>
		public IEnumerable<DBTicket> GetTickets()
		{
			// Runs fresh queries instead of using _ticketGroups, so it reflects the current
			// database contents.
			var TicketsGroupIds = _ABCDCategories
				.SelectMany(group => group.ChildGroups)
				.Select(s => new BsonValue(s));
			var ticketGroupIds = _groups
				.Find(
					Query.And(Query.EQ("Name", new BsonValue("Билеты")),
						Query.In("StableId", TicketsGroupIds),
						Query.EQ("ReplacedById", BsonValue.Null)))
				.ToList()
				.SelectMany(t => t.ChildLeafGroups.Select(s => new BsonValue(s)));

			// Each ticket also gets its category from the cached groups through
			// GetTicketCategoryByTicketId.
			return
					_leafGroup.Find(
						Query.And(Query.In("StableId",
							ticketGroupIds),
							Query.EQ("ReplacedById", BsonValue.Null)
						)).Select(s => LeafGroupToTicket(s, GetTicketCategoryByTicketId(s.StableId).Id));
		}

		/// <summary>
		/// Выбрать список билетов по списку их ID
		/// </summary>
		/// <param name="ticketsId"></param>
		/// <returns></returns>
		public IEnumerable<DBTicket> GetTicketsByIds(IEnumerable<Guid> ticketsId)
		{
			// Only StableIds of current tickets match; private ids are ignored.
			return
					_leafGroup.Find(
						Query.And(Query.In("StableId",
							ticketsId.Select(s => new BsonValue(s)).ToArray()),
							Query.EQ("ReplacedById", BsonValue.Null)
						)).Select(ticket => LeafGroupToTicket(ticket, GetTicketCategoryByTicketId(ticket.StableId).Id));
		}

		/// <summary>
		/// Выбрать все билеты, соответствующие категории билетов
		/// </summary>
		/// <param name="ticketCategoryId"></param>
		/// <returns></returns>
		public IEnumerable<DBTicket> GetTicketsByTicketCategoryId(Guid ticketCategoryId)
		{
			s_logger.Trace("OfficialDbService.GetTicketsByTicketCategoryId({0})", ticketCategoryId);
			var cateroty = _groups.FindOne(Query.And(Query.EQ("StableId", new BsonValue(ticketCategoryId)), Query.EQ("ReplacedById", BsonValue.Null)));
			var ABCDTicketsGroupIds = _groups.Find(
				Query.And(
					Query.EQ("Name", new BsonValue("Билеты")),
					Query.In("StableId", cateroty.ChildGroups.Select(s => new BsonValue(s))),
					Query.EQ("ReplacedById", BsonValue.Null)
				)).Single();

			// Every ticket gets the passed category id directly, with no further lookup.
			return
				_leafGroup.Find(
					Query.And(Query.In("StableId", ABCDTicketsGroupIds.ChildLeafGroups.Select(s => new BsonValue(s))), Query.EQ("ReplacedById", BsonValue.Null)))
					.Select(s => LeafGroupToTicket(s, ticketCategoryId));
		}


		/// <summary>
		/// Указать, должны ли использоваться большие картинки
		/// </summary>
		/// <param name="useBigPictures"></param>
		public void SetUseBigPictures(bool useBigPictures)
		{
			// Also affects image sequences already returned but not yet enumerated.
			_useBigPictures = useBigPictures;
		}

		private void CopyBytesToImage(string name, out byte[] imageBufer)
		{
			using (var ms = new MemoryStream())
			{
				var localDb = _database;
				{
					// Storage ids begin with "$" and use forward slashes: "img\a.png" becomes
					// "$img/a.png".
					name = "$" + name.Replace(@"\", "/");
					// A missing file gives a null buffer rather than an exception.
					if (localDb.FileStorage.Exists(name))
					{
						localDb.FileStorage.Download(name, ms);

						imageBufer = ms.ToArray();
					}
					else
					{
						imageBufer = null;
					}
				}
			}
		}

		/// <summary>
		/// Tickets from this database are always read-only and never archived.
		/// </summary>
		private static DBTicket LeafGroupToTicket(LeafGroup ticket, Guid ticketCategoryId)
		{
			var t = new DBTicket
			{
				Id = ticket.StableId,
				Name = ticket.Name,
				IsReadOnly = true,
				IsArchive = false,
				CategoryId = ticketCategoryId
			};
			return t;
		}

		private DBQuestion QuestionToQuestionDB(Question s, Guid questionCategoryId, Guid ticketId)
		{
			// Reloads the ticket so OriginalNum can be the 0-based position of the question in
			// that ticket's QuestionList.
			var tt = _leafGroup.FindOne(Query.And(Query.EQ("StableId", new BsonValue(ticketId)), Query.EQ("ReplacedById", BsonValue.Null)));
			// The public Id is the StableId, and the record's own Id is kept as PrivateId.
			var q = new DBQuestion
			{
				Id = s.StableId,
				PrivateId = s.Id,
				Text = s.Text,
				Comments = s.Comment,
				CategoryId = questionCategoryId,
				TicketId = ticketId,
				IsArchive = false,
				IsReadOnly = true,
				OriginalNum = tt.QuestionList.IndexOf(s.StableId),
				LastEdited = s.ChangingDate,
				ImageId = s.ImageInfoId
			};
			return q;
		}
	}
}
