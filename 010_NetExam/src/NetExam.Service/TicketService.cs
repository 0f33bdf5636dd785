/*
 * Resolves tickets and their names across two stores, a user database and an official database,
 * and builds TicketContract question sets for single tickets, themes and generated exam tickets.
 * Lookups by ticket id try the user store first and then the official one, while lookups by
 * question id try the official store first. Each Generate method opens its own NetExamDbContext
 * from the configured DBPath, maps the category through ITicketCategoryService, returns null for
 * an unknown category, fills the questions and forces a garbage collection after the context is
 * disposed. Writes go to the user store only, and that store's collection-changed event is
 * re-raised through this class's own TicketCollectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Settings;
using Dorleria.Toolkit.Extensions;
using NLog;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Service
{
    /// <summary>
    /// Класс для работы с билетами
    /// </summary>
    public class TicketService : ITicketService
    {
        /// <summary>
        /// Shared NLog logger, used for category failures and for tracing Generate calls.
        /// </summary>
        private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();
        private readonly IExamStudentService _examStudentService;
        private readonly IOfficialDbService _officialDbService;
        private readonly IQuestionService _questionService;
        private readonly ITicketCategoryService _ticketCategoryService;
        /// <summary>
        /// Target of every write in this class: AddQuestion, RemoveTicket, ReloadEntity and
        /// SaveChanges all delegate here.
        /// </summary>
        private readonly IUserDbService _userDbService;

        public TicketService(IUserDbService userDbService, IOfficialDbService officialDbService, ITicketCategoryService ticketCategoryService,
            IQuestionService questionService, IExamStudentService examStudentService)
        {
            _userDbService = userDbService;
            _officialDbService = officialDbService;
            _ticketCategoryService = ticketCategoryService;
            _questionService = questionService;
            _examStudentService = examStudentService;
            // The subscription forwards user-store changes to subscribers of this service. The
            // original sender is passed on unchanged, so handlers see the user store as sender,
            // not this instance.
            _userDbService.TicketCollectionChanged += OnTicketCollectionChanged;
        }

        public void AddQuestion(Question newQuestion)
        {
            _userDbService.AddQuestion(newQuestion);
        }


        /// <summary>
        /// Извлечь название билета по данным экзамена
        /// </summary>
        /// <param name="exam"></param>
        /// <param name="student"></param>
        /// <param name="testingNum"></param>
        /// <returns></returns>
        public string ExtractTicketName(Exam exam, Student student, int testingNum, bool isntBlock)
        {
            // Block mode names a single ticket. Otherwise the name is built from four tickets, one
            // per starting question.
            if (isntBlock)
            {
                List<ExamStudent> eStudents =
                    _examStudentService.GetExamStudentsByExamId(exam.Id).Where(s => s.TestingNum == testingNum && s.StudentId == student.Id).ToList();
                List<Guid> questionIds = eStudents.Select(s => s.QuestionId).ToList();
                Dictionary<Guid, Question> questionDict = _questionService.GetQuestionsByIds(questionIds).ToDictionary(q => q.PrivateId, q => q);
                // Takes the first exam record whose question has OriginalNum 0 and uses that
                // question's ticket. First throws when no such record exists, the dictionary
                // lookup throws when a question id was not returned, and Value throws when
                // TicketId is null.
                Guid? ticketId = questionDict[eStudents.First(e => questionDict[e.QuestionId].OriginalNum == 0).QuestionId].TicketId;
                // Drops the first seven characters of the name, so any name shorter than seven
                // characters throws ArgumentOutOfRangeException. An empty string, returned for an
                // unknown ticket, always throws here.
                return GetTicketNameById(ticketId.Value).Remove(0, 7);
            }

            List<ExamStudent> examStudents =
                _examStudentService.GetExamStudentsByExamId(exam.Id).Where(e => e.StudentId == student.Id && e.TestingNum == testingNum && !e.IsBonus).Distinct().ToList();
            var questionCategoryIds = examStudents.Select(s => s.QuestionId).Distinct().ToList();
            Dictionary<Guid, Question> questionCategoryDict =
                _questionService.GetQuestionsByIds(questionCategoryIds).ToDictionary(q => q.PrivateId, q => q);

            // Each part keeps the first character and removes the next seven. For a name
            // "ABCDEFGHIJ" that leaves "AIJ", and the four results are joined by single spaces.
            // Each name must be at least eight characters long.
            return String.Format("{0} {1} {2} {3}", GetTicketName(questionCategoryDict, examStudents, 0).Remove(1, 7),
                GetTicketName(questionCategoryDict, examStudents, 5).Remove(1, 7),
                GetTicketName(questionCategoryDict, examStudents, 10).Remove(1, 7), GetTicketName(questionCategoryDict, examStudents, 15).Remove(1, 7));
        }

        /// <summary>
        /// Same logic as the overload above, but the caller supplies the exam records and questions
        /// already loaded. This overload does not filter them, so bonus records and other students
        /// or testings are only excluded if the caller has done so.
        /// </summary>
        public string ExtractTicketName(IList<ExamStudent> examStudents, IDictionary<Guid, Question> questionsDict, bool isntBlock)
        {
            if (isntBlock)
            {
                Guid ticketId = questionsDict[examStudents.First(e => questionsDict[e.QuestionId].OriginalNum == 0).QuestionId].TicketId.Value;
                return GetTicketNameById(ticketId).Remove(0, 7);
            }

            return String.Format("{0} {1} {2} {3}", GetTicketName(questionsDict, examStudents, 0).Remove(1, 7),
                GetTicketName(questionsDict, examStudents, 5).Remove(1, 7),
                GetTicketName(questionsDict, examStudents, 10).Remove(1, 7), GetTicketName(questionsDict, examStudents, 15).Remove(1, 7));
        }


        /// <summary>
        /// Finds the first exam record whose question has the given OriginalNum and returns the
        /// name of that question's ticket. It has the same throwing preconditions as the block path
        /// above: a matching record, a known question id and a non-null TicketId.
        /// </summary>
        private String GetTicketName(IDictionary<Guid, Question> questionCategoryDict, IList<ExamStudent> examStudents, int originalNum)
        {
            Guid ticketId =
                questionCategoryDict[
                    examStudents
                        .First(
                            e =>
                                questionCategoryDict[e.QuestionId].OriginalNum == originalNum)
                        .QuestionId]
                    .TicketId.Value;
            return GetTicketNameById(ticketId);
        }
        /// <summary>
        /// Генерирует новый билет (тест) используя заданный порядковый номер категории TicketCategory и заданный билет
        /// </summary>
        /// <param name="ticketCategory"></param>
        /// <param name="ticket"></param>
        /// <param name="random"></param>
        /// <returns></returns>
        public TicketContract GenerateNewTest(int ticketCategory, Ticket ticket, Boolean random)
        {
            // BlockLength 1 marks a plain question list, while GenerateNewTicket uses 5.
            TicketContract ticketContract = new TicketContract { ID = ticket.Id, BlockLength = 1 };

            using (var ctx = new NetExamDbContext(DefaultConfiguration.GetConnectionString((ServiceSettings.Current).DBPath)))
            {
                Int32 ticketCategoryOrdNum = _ticketCategoryService.GetTicketCategoryIndex((TicketCategories)ticketCategory);
                // GetTicketCategoryIndex returns -1 for a category it does not know.
                if (ticketCategoryOrdNum == -1)
                {
                    // неизвестная категория
                    return null;
                }
                Guid ticketCategoryId;
                try
                {
                    // Single throws InvalidOperationException when no category row, or more than
                    // one, has this ordinal number. That case is logged and turned into a null
                    // result.
                    ticketCategoryId = ctx.TicketCategories.Single(tc => tc.OrdinalNum == ticketCategoryOrdNum).Id;
                }
                catch (InvalidOperationException ex)
                {
                    s_logger.Error(ex, "Unable to GeterateNewTicket for category {0}:", ticketCategory);
                    return null;
                }

                // Questions are sorted by their stored Num first, which fixes the order when
                // random is false.
                ticketContract.Questions = new System.Collections.ObjectModel.ObservableCollection<QuestionContract>(_questionService.GetQuestionsByTicketId(ticketCategoryId, ticket.Id, ctx).OrderBy(o => o.Num));

                if (random)
                    ticketContract.Questions.Shuffle();

                int num = 1;
                // Renumbers the final order from 1. For example, three questions shuffled into
                // stored order 3, 1, 2 get Num 1, 2, 3 in that new order.
                ticketContract.Questions.ForEach(a => a.Num = num++);
            }

            // Runs after the using block, so the context has already been disposed when the
            // collection is forced.
            GC.Collect();

            return ticketContract;
        }


        /// <summary>
        /// Генерирует новую тему (раздел) используя заданный порядковый номер категории TicketCategory и заданную тему theme (раздел записанный в БД).  
        /// Если ticketCategory == null, билеты категории игнорируются (выбираются все)
        /// </summary>
        /// <param name="ticketCategory"></param>
        /// <param name="theme"></param>
        /// <param name="random"></param>
        /// <returns></returns>
        public TicketContract GenerateNewTheme(int? ticketCategory, QuestionCategory theme, Boolean random)
        {
            // theme must not be null, because its Id is read here before anything else.
            s_logger.Info("GenerateNewTheme({0}, {1}, {2})", ticketCategory, theme.Id, random);

            TicketContract ticketContract = new TicketContract { BlockLength = 1 };

            using (var ctx = new NetExamDbContext(DefaultConfiguration.GetConnectionString((ServiceSettings.Current).DBPath)))
            {
                // Stays null when no category is given, and null is passed through to
                // GetQuestionsByTheme as is.
                Guid? ticketCategoryId = null;
                if (ticketCategory != null)
                {
                    Int32 ticketCategoryOrdNum = _ticketCategoryService.GetTicketCategoryIndex((TicketCategories)ticketCategory.Value);
                    if (ticketCategoryOrdNum == -1)
                    {
                        // неизвестная категория
                        return null;
                    }
                    try
                    {
                        // Uses GetTicketCategoryByIndex rather than querying the context directly.
                        // Its InvalidOperationException is treated the same way as in
                        // GenerateNewTest.
                        ticketCategoryId = _ticketCategoryService.GetTicketCategoryByIndex(ticketCategoryOrdNum, ctx).Id;
                    }
                    catch (InvalidOperationException ex)
                    {
                        s_logger.Error(ex, "Unable to GeterateNewTicket for category {0}:", ticketCategory);
                        return null;
                    }
                }
                // получить задания из БД модуля по категории стандартного билета ticketCategoryId и категории вопроса theme
                ticketContract.Questions = new System.Collections.ObjectModel.ObservableCollection<QuestionContract>(_questionService.GetQuestionsByTheme(ticketCategoryId, theme.Id, ctx));

                // если случайная выборка - перемешать задания
                if (random)
                {
                    ticketContract.Questions.Shuffle();
                }
                int num = 1;
                // Numbering from 1 runs after the optional shuffle, so Num always follows the
                // final display order.
                ticketContract.Questions.ForEach(a => a.Num = num++);
            }

            GC.Collect();

            return ticketContract;
        }


        /// <summary>
        /// Генерирует случайным образом новый билет используя заданный порядковый номер категории TicketCategory и заданный индекс билета
        /// </summary>
        /// <param name="ticketCategory"></param>
        /// <param name="ticketNumber"></param>
        /// <returns></returns>
        public TicketContract GenerateNewTicket(int ticketCategory, ref IList<Guid> ticketsExclude, int ticketNumber = -1, bool shuffleAnswers = false)
        {
            s_logger.Info("GenerateNewTicket({0}, {1}, {2})", ticketCategory, ticketNumber, shuffleAnswers);

            // BlockLength 5 is the only block size other than 1 that this class sets.
            TicketContract ticketContract = new TicketContract { BlockLength = 5 };

            using (var ctx = new NetExamDbContext(DefaultConfiguration.GetConnectionString((ServiceSettings.Current).DBPath)))
            {
                Int32 ticketCategoryOrdNum = _ticketCategoryService.GetTicketCategoryIndex((TicketCategories)ticketCategory);
                if (ticketCategoryOrdNum == -1)
                {
                    // неизвестная категория
                    return null;
                }
                Guid ticketCategoryId;
                try
                {
                    ticketCategoryId = _ticketCategoryService.GetTicketCategoryByIndex(ticketCategoryOrdNum, ctx).Id;
                }
                catch (InvalidOperationException ex)
                {
                    s_logger.Error(ex, "Unable to GeterateNewTicket for category {0}:", ticketCategory);
                    return null;
                }
                // A ticketNumber below 1, including the default -1, selects random questions and
                // passes ticketsExclude by ref so the callee can replace the list. Any positive
                // number loads that ticket by number instead. shuffleAnswers is used only on the
                // random path, and questions are not renumbered here.
                ticketContract.Questions = new System.Collections.ObjectModel.ObservableCollection<QuestionContract>(ticketNumber < 1
                    ? _questionService.GetRandomQuestions(ticketCategoryId, ref ticketsExclude, shuffleAnswers, ctx)
                    : _questionService.GetQuestionsByTicketId(ticketCategoryId, ticketNumber, ctx));
            }

            GC.Collect();
            return ticketContract;
        }

        public IEnumerable<Ticket> GetOfficialTickets()
        {
            return _officialDbService.GetTickets();
        }
        /// <summary>
        /// Checks the official store first. It falls back to the user store by way of the
        /// question's TicketId, and returns null when neither store resolves a ticket.
        /// </summary>
        public Ticket GetTicketByQuestionId(Guid questionId)
        {
            Ticket ticket = _officialDbService.GetTicketByQuestionId(questionId);
            if (ticket == null)
            {
                Question question = _userDbService.SelectQuestions().FirstOrDefault(q => q.Id == questionId);
                if (question != null)
                {
                    if (question.TicketId != null)
                    {
                        ticket = _userDbService.SelectTickets().FirstOrDefault(t => t.Id == question.TicketId);
                    }
                }
            }
            return ticket;
        }
        public string GetTicketNameById(Guid? ticketId)
        {
            // The user store is searched first. When ticketId is null nothing matches and the
            // method returns an empty string without querying the official store.
            var ticket = _userDbService.SelectTickets().FirstOrDefault(t => t.Id == ticketId);
            if (ticket == null && ticketId.HasValue)
            {
                ticket = _officialDbService.GetTicketsByIds(new[] { ticketId.Value }).FirstOrDefault();
                if (ticket != null)
                {
                    return ticket.Name;
                }
            }
            return ticket != null ? ticket.Name : "";
        }

        /// <summary>
        /// Same lookup order as GetTicketByQuestionId, but it returns the name, or an empty string
        /// when no ticket is found.
        /// </summary>
        public string GetTicketNameByQuestionId(Guid questionId)
        {
            Ticket ticket = _officialDbService.GetTicketByQuestionId(questionId);
            if (ticket == null)
            {
                Question question = _userDbService.SelectQuestions().FirstOrDefault(q => q.Id == questionId);
                if (question != null)
                {
                    if (question.TicketId != null)
                    {
                        ticket = _userDbService.SelectTickets().FirstOrDefault(t => t.Id == question.TicketId);
                    }
                }
            }
            return ticket != null ? ticket.Name : "";
        }

        public IEnumerable<Ticket> GetTickets(IList<Guid> ticketsId, INetExamDbContext context = null)
        {
            // Official tickets come first and matching user tickets are appended. Ids present in
            // both stores are not deduplicated.
            var ret = _officialDbService.GetTicketsByIds(ticketsId).ToList();
            // The optional context is passed to the user store so the caller can reuse an open
            // context.
            ret.AddRange(_userDbService.SelectTickets(context).Where(t => ticketsId.Contains(t.Id)));
            return ret;
        }
        public IEnumerable<Ticket> GetUserTickets()
        {
            return _userDbService.SelectTickets();
        }

        public void ReloadEntity(Ticket ticket)
        {
            _userDbService.ReloadEntity(ticket);
        }

        public void RemoveTicket(Ticket ticket)
        {
            // Only the id is passed on, so the store removes by key rather than by the instance
            // given.
            _userDbService.RemoveTicket(ticket.Id);
        }

        public void SaveChanges()
        {
            _userDbService.SaveChanges();
        }
        /// <summary>
        /// Raised whenever the user store reports a ticket collection change, through
        /// OnTicketCollectionChanged.
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> TicketCollectionChanged;
        /// <summary>
        /// Получить билеты по категории
        /// </summary>
        /// <param name="ticketCategoryId"></param>
        /// <returns></returns>
        public IEnumerable<Ticket> GetTicketsByCategory(Guid ticketCategoryId)
        {
            // User tickets are filtered to non-archived ones with no InstructorsId. Official
            // tickets are appended without those filters.
            var ret = _userDbService.SelectTickets().Where(t => t.CategoryId == ticketCategoryId && !t.IsArchive && t.InstructorsId == null).ToList();

            ret.AddRange(_officialDbService.GetTicketsByTicketCategoryId(ticketCategoryId));
            return ret;
        }


        /// <summary>
        /// Получить случайный билет по билетам
        /// </summary>
        /// <param name="ticketCategoryId"></param>
        /// <param name="countOfTicketsInCategory"></param>
        /// <returns></returns>
        private Ticket get_random_ticket(Guid ticketCategoryId, int countOfTicketsInCategory)
        {
            // The seed is drawn from 0 to 1999, and idx then falls in 0 to
            // countOfTicketsInCategory minus 1. For example, a count of 3 gives an idx of 0, 1 or
            // 2.
            var rd = new Random(new Random().Next(2000));
            int idx = rd.Next(countOfTicketsInCategory);
            // Skip(idx).First() throws InvalidOperationException if idx is not below the actual
            // number of filtered user tickets. The caller's count must therefore match this same
            // filter.
            return GetUserTickets().Where(w => w.CategoryId == ticketCategoryId && !w.IsArchive && !w.InstructorsId.HasValue).Skip(idx).First();

        }

        private void OnTicketCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The null-conditional call makes raising the event a no-op when nobody has
            // subscribed.
            TicketCollectionChanged?.Invoke(sender, notifyCollectionChangedEventArgs);
        }
    }
}
