/*
 * Manages questions on top of the generic repository service, reaching the answer, test result and
 * exam student services lazily. Deleting a question deletes its answers first. Archiving copies a
 * question and its answers into a new archived question inside one transaction and moves the
 * original's test results onto the copy. MustBeArchived reports whether any test result or exam
 * student refers to a question.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.Toolkit.Patterns;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Dorleria.NetExam.Infrastructure.Services.Impl
{
    public class QuestionService : ServiceBase<IRepository<Question>, Question>, IQuestionService
    {
        /// <summary>
        /// Each of these is created through its injected factory on the first Value access, so
        /// constructing this service does not build the other services.
        /// </summary>
        private readonly Lazy<IAnswerService> _answerService;
        private readonly Lazy<ITestResultService> _testResultService;
        private readonly Lazy<IExamStudentService> _examStudentService;

        public QuestionService(IRepository<Question> repository, 
                               IUnitOfWork unitOfWork,
                               IFactory<IAnswerService> answerServiceFactory,
                               IFactory<ITestResultService> testResultServiceFactory,
                               IFactory<IExamStudentService> examStudentServiceFactory)
            : base(repository, unitOfWork)
        {
            _answerService = new Lazy<IAnswerService>(answerServiceFactory.Create);
            _testResultService = new Lazy<ITestResultService>(testResultServiceFactory.Create);
            _examStudentService = new Lazy<IExamStudentService>(examStudentServiceFactory.Create);
        }

        public override void Delete(Question entity, bool saveAutomatically = true)
        {
            // ToList takes a snapshot first, so the loop does not enumerate a collection that the
            // deletes below may change.
            foreach(var a in entity.Answers.ToList())
            {
                _answerService.Value.Delete(a);
            }

            // The answers are removed before the question itself, and the caller's save flag is
            // passed only to this final call.
            base.Delete(entity, saveAutomatically);
        }

        public List<int> GetOrdinalsByTicketId(Guid ticketId)
        {
            // A question with no OriginalNum yields 0, so OriginalNum values of 3, null and 5 give
            // 3, 0, 5; duplicates are kept.
            return SelectAll().Where(item => item.TicketId == ticketId).Select(item => item.OriginalNum).Select(x => x.GetValueOrDefault()).ToList();
        }

        public void ArchiveQuestion(Question question)
        {
            var originalId = question.Id;
            // Everything up to CommitTransaction runs in one transaction; an exception before the
            // end skips the commit.
            UnitOfWork.StartTransaction();
            // The copy gets a fresh Id and IsArchive set to true; unlike in Upsert, CreateTime and
            // LastEdited are not copied.
            var q = new Question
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
            Insert(q);

            // Each answer is duplicated with a new Id and attached to the copy through its
            // Question navigation, while the original answers stay on the original question.
            foreach (var a in question.Answers)
            {
                var answer = new Answer
                {
                    Id = Guid.NewGuid(),
                    Text = a.Text,
                    IsCorrect = a.IsCorrect,
                    OrdinalNumber = a.OrdinalNumber,
                    Question = q
                };
                _answerService.Value.Insert(answer);
            }

            // Test results matching the original Id are pointed at the archived copy by setting
            // the navigation property rather than QuestionId.
            foreach (var t in _testResultService.Value.SelectAll().Where(w => w.QuestionId == originalId))
            {
                t.Question = q;
            }
            UnitOfWork.CommitTransaction();
        }

        public bool MustBeArchived(Guid questionId)
        {
            // The exam student query runs only when no test result references the question,
            // because || short-circuits.
            return _testResultService.Value.SelectAll().Any(x => x.QuestionId == questionId)
                || _examStudentService.Value.SelectAll().Any(x => x.QuestionId == questionId);
        }

        public void Upsert(Question qsn, bool saveAutomatically = true)
        {
            // A runtime subclass of Question is replaced by a plain Question that carries only
            // scalar fields, so navigations such as Answers are not passed on.
            if (qsn.GetType() != typeof(Question))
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
                              CreateTime = qsn.CreateTime,
                              LastEdited = qsn.LastEdited,
                              IsArchive = qsn.IsArchive
                          };

            // Calls the repository directly with the caller's save flag.
            Repository.Upsert(qsn, saveAutomatically);
        }
    }
}
