/*
 * Declares generation of TicketContract tests, themes and tickets, plus ticket naming, lookup,
 * reload, removal, question adding and SaveChanges. A TicketCollectionChanged event carries
 * standard collection-change arguments.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using RalveVex.SharedDTO.Versioning;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Service
{
    public interface ITicketService
    {
        event EventHandler<NotifyCollectionChangedEventArgs> TicketCollectionChanged;

        void AddQuestion(Question newQuestion);
        /// <summary>
        /// Builds a ticket name either from an exam, a student and a testing number, or, as in the
        /// next overload, from exam-student rows with a Guid-to-Question dictionary.
        /// </summary>
        string ExtractTicketName(Exam exam, Student student, int testingNum, bool isntBlock);
        string ExtractTicketName(IList<ExamStudent> examStudents, IDictionary<Guid, Question> questionsDict, bool isntBlock);
        TicketContract GenerateNewTest(int ticketCategory, Ticket ticket, bool random);
        /// <summary>
        /// Here ticketCategory is a nullable int, unlike the plain int in the two sibling
        /// generators.
        /// </summary>
        TicketContract GenerateNewTheme(int? ticketCategory, QuestionCategory theme, bool random);
        /// <summary>
        /// ticketNumber defaults to -1 when omitted. ticketsExclude is passed by ref, so the
        /// caller's variable may be reassigned.
        /// </summary>
        TicketContract GenerateNewTicket(int ticketCategory, ref IList<Guid> ticketsExclude, int ticketNumber = -1, bool shuffleAnswers = false);
        IEnumerable<Ticket> GetOfficialTickets();
        Ticket GetTicketByQuestionId(Guid questionId);
        string GetTicketNameById(Guid? ticketId);
        string GetTicketNameByQuestionId(Guid questionId);
        IEnumerable<Ticket> GetTickets(IList<Guid> ticketsId, INetExamDbContext context = null);
        IEnumerable<Ticket> GetUserTickets();
        void ReloadEntity(Ticket ticket);
        void RemoveTicket(Ticket ticket);
        void SaveChanges();
    }
}
