/*
 * Manages questions stored in the user database and reads official questions from the catalogizer.
 * Deletion removes a question's answers before the question itself. Archiving copies a question
 * and its answers under new ids and moves existing test results onto the copy. The answer, test
 * result and exam student services are created on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Extensions;
using Dorleria.Toolkit.Patterns;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer;

namespace Dorleria.NetExam.Infrastructure.Services.Impl
{
    public class QuestionService : ServiceBase<IRepository<Question>, Question>, IQuestionService
    {
        private readonly Lazy<IAnswerService> _answerService;
        private readonly Lazy<ITestResultService> _testResultService;
        private readonly Lazy<IExamStudentService> _examStudentService;
        private readonly ISelfPropelledMultiDatabaseReadOnlyCatalogizer _catalogizer;

        /// <summary>
        /// QuestionService
        /// </summary>
        public QuestionService(IRepository<Question> repository, IUnitOfWork unitOfWork
            , IFactory<IAnswerService> answerServiceFactory
            , IFactory<ITestResultService> testResultServiceFactory
            , IFactory<IExamStudentService> examStudentServiceFactory
            , ISelfPropelledMultiDatabaseReadOnlyCatalogizer catalogizer)
            : base(repository, unitOfWork)
        {
            _catalogizer = catalogizer;
            _answerService = new Lazy<IAnswerService>(answerServiceFactory.Create);
            _testResultService = new Lazy<ITestResultService>(testResultServiceFactory.Create);
            _examStudentService = new Lazy<IExamStudentService>(examStudentServiceFactory.Create);
        }

        public override void Delete(Question entity, bool saveAutomatically = true)
        {
            // The loop runs over a snapshot, so any changes the answer deletions make to
            // entity.Answers do not disturb the iteration. The answers are removed before the
            // question is deleted.
            foreach (var answer in entity.Answers.ToList())
            {
                _answerService.Value.Delete(answer);
            }

            base.Delete(entity, saveAutomatically);
        }

        public List<int> GetOrdinalsByTicketId(Guid ticketId)
        {
            // A question with no OriginalNum contributes 0 to the list.
            return SelectAllFromUserDatabase().Where(item => item.TicketId == ticketId).Select(item => item.OriginalNum).Select(x => x.GetValueOrDefault()).ToList();
        }

        /// <summary>
        /// Everything below runs in one transaction. The original question is left in place, and
        /// the copy differs from it only by a new Id and IsArchive set to true.
        /// </summary>
        public void ArchiveQuestion(Question question)
        {
            UnitOfWork.StartTransaction();
            var newQuestion = new Question
            {
                Id = Guid.NewGuid(),
                Text = question.Text,
                IsReadOnly = question.IsReadOnly,
                ImageId = question.ImageId,
                Comments = question.Comments,
                OriginalNum = question.OriginalNum,
                IsArchive = true,
                TicketId = question.TicketId,
                CategoryId = question.CategoryId

            };
            Insert(newQuestion);
            foreach (var answer in question.Answers)
            {
                // Each answer copy is linked through the Question navigation property rather than
                // by id, so it refers to the new question.
                var newAnswer = new Answer()
                {
                    Id = Guid.NewGuid(),
                    Text = answer.Text,
                    IsCorrect = answer.IsCorrect,
                    OrdinalNumber = answer.OrdinalNumber,
                    Question = newQuestion
                };
                _answerService.Value.Insert(newAnswer);
            }

            // Every test result that pointed at the original question is re-pointed to the
            // archived copy before the commit.
            var results = _testResultService.Value.SelectAllFromUserDatabase().Where(w => w.QuestionId == question.Id);

            foreach (var result in results)
            {
                result.Question = newQuestion;
            }

            UnitOfWork.CommitTransaction();

        }

        public bool MustBeArchived(Guid questionId)
        {
            // Returns true as soon as any test result in the user database references the
            // question.
            return _testResultService.Value.SelectAllFromUserDatabase().Any(x => x.QuestionId == questionId);
        }

        public void Upsert(Question qsn, bool saveAutomatically = true)
        {
            // Only an instance of exactly Question is passed through. Derived instances are
            // replaced by a plain Question holding only the listed scalar properties, so Answers
            // and other references are not carried over.
            if (qsn.GetType() != typeof(Question))
            {
                qsn = new Question
                {
                    Id = qsn.Id,
                    Text = qsn.Text,
                    IsReadOnly = qsn.IsReadOnly,
                    CategoryId = qsn.CategoryId,
                    ImageId = qsn.ImageId,
                    Comments = qsn.Comments,
                    TicketId = qsn.TicketId,
                    OriginalNum = qsn.OriginalNum,
                    IsArchive = qsn.IsArchive
                };
            }
            Repository.Upsert(qsn, saveAutomatically);
        }

        public IEnumerable<Question> GetOfficialQuestionsByTicketId(Guid ticketId, Guid testTypeId)
        {
            // The ticket is loaded without its questions first, because its TestTypeId and Id are
            // needed to request them. Both calls block on the async result.
            var ticket = _catalogizer.GetTicketBySectionAsync(testTypeId, ticketId)
                .GetAwaiter().GetResult().ToDomainTicketWithoutQuestions(testTypeId);
            return _catalogizer.GetQuestionListFromTicketBySectionIdAsync(ticket.TestTypeId, ticket.Id)
                .GetAwaiter().GetResult()
                .Select((question, i) => question.ToDomainQuestion(i, ticket));
        }

        public IEnumerable<Question> GetUserQuestionsByIds(IEnumerable<Guid> ids)
        {
            // The list is built immediately, so the result does not depend on later changes to
            // ids.
            return Repository.SelectAllFromUserDatabase().Where(t => ids.Contains(t.Id)).ToList();
        }
    }
}
