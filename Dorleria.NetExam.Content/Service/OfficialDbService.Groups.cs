/*
 * Lookups in the official LiteDB content that keep only current versions, where a document is
 * current when its ReplacedById is null. GetOutdatedGroups returns the opposite set, and
 * GetQuestionsDBByIds also accepts exact document ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using RalveVex.SharedDTO;

namespace Dorleria.NetExam.Service
{
	public partial class OfficialDbService
	{
		public virtual string DBName => _strDbName;

		public DBInfo GetDBinfo() => _database.GetCollection<DBInfo>(AttributeUtil.GetCollectionName(typeof(DBInfo))).FindOne(Query.All());

		public Group GetGroupByName(string name) => _groups.FindOne(Query.And(Query.EQ("ReplacedById", null), Query.EQ("Name", name)));

		public IEnumerable<Group> GetOutdatedGroups() => _groups.Find(Query.Not("ReplacedById", null));

		public IEnumerable<Group> GetGroupsByIdList(List<Guid> ids) =>
			_groups.Find(Query.And(Query.In("StableId", ids.Select(s => new BsonValue(s))), Query.EQ("ReplacedById", null)));

		public IEnumerable<LeafGroup> GetLeafGroupByIds(List<Guid> ids) =>
			_leafGroup.Find(Query.And(Query.In("StableId", ids.Select(s => new BsonValue(s))), Query.EQ("ReplacedById", null)));

		public Question GetQuestionDBById(Guid id) => _questions.FindOne(Query.And(Query.EQ("StableId", id), Query.EQ("ReplacedById", null)));

		public IEnumerable<Question> GetQuestionsDBByIds(IEnumerable<Guid> questionsIds)
		{
			// Materialized once so the input is enumerated a single time and reused for both
			// queries and the final ordering.
			var ids = questionsIds.ToList();
			var bsonValues = ids.Select(s => new BsonValue(s)).ToArray();
			// Current versions keyed by StableId; ToDictionary throws if two current documents
			// share a StableId.
			var questions = _questions.Find(Query.And(Query.In("StableId", bsonValues), Query.EQ("ReplacedById", null))).ToDictionary(k => k.StableId);
			// Matches on the document _id overwrite StableId matches, so an id of a replaced
			// version returns that exact version.
			foreach (var question in _questions.Find(Query.In("_id", bsonValues)))
				questions[question.Id] = question;
			// The result follows the input order. For ids [A, B], where A is a StableId and B the
			// _id of an old version, it yields current A then old B. An id that matched neither
			// query throws KeyNotFoundException when the result is enumerated.
			return ids.Select(q => questions[q]);
		}
	}
}
