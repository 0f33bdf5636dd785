/*
 * Queries and deletes test results through the shared service base, filtering by test date, group
 * and student; Delete also removes the result's archived question and ticket through their own
 * services before deleting the result itself.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.Toolkit.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Dorleria.NetExam.Infrastructure.Services.Impl
{
    public class TestResultService : ServiceBase<IRepository<TestResult>, TestResult>, ITestResultService
    {
        private readonly IQuestionService _questionService;
        private readonly ITicketService _ticketService;

        public TestResultService(IRepository<TestResult> repository, IUnitOfWork unitOfWork, IQuestionService questionService, ITicketService ticketService)
            : base(repository, unitOfWork)
        {
            _questionService = questionService;
            _ticketService = ticketService;
        }

        public override void Delete(TestResult entity, bool saveAutomatically = true)
        {
            if (entity.Question.Return(x => x.IsArchive, false))
            {
                // Passing false here leaves saving to the final base.Delete call, so the result
                // and its archived question and ticket can be committed together.
                _questionService.Delete(entity.Question, false);
            }

            if (entity.Ticket.Return(x => x.IsArchive, false))
            {
                _ticketService.Delete(entity.Ticket, false);
            }

            base.Delete(entity, saveAutomatically);
        }

        public List<TestResult> SelectByDate(DateTime dt)
        {
            // Matches TestDt exactly, so a stored time of day must equal the one in dt.
            return SelectAll().Where(x => x.TestDt == dt).ToList();
        }

        public IEnumerable<TestResult> SelectByGroupId(Guid groupId)
        {
            return SelectAll().Where(t => t.Student.Group.Id == groupId);
        }

        public int StudentsCount(DateTime dt)
        {
            // Distinct counts each student once even when they have several results on that date.
            return SelectAll().Where(tr => tr.TestDt == dt).Select(tr => tr.Student).Distinct().Count();
        }

        public bool ExistsByGroupId(Guid groupId)
        {
            return SelectAll().Any(t => t.Student.Group.Id == groupId);
        }

        public List<TestResult> SelectByDateAndGroupAndStudent(DateTime dt, Group @group, Student student)
        {
            var query = SelectAll().Where(t => t.TestDt == dt && t.Student.GroupId == @group.Id);

            // The student filter is stacked onto the same query before ToList, so one combined
            // query runs.
            student.Do(x =>
            {
                query = query.Where(q => q.StudentId == x.Id);
            });

            return query.ToList();
        }
    }
}
