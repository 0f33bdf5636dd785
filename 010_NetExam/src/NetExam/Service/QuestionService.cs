/*
 * Reads exam questions from an official database and a user database and turns them into
 * QuestionContract objects with their answers attached. Id lookups check one store and fall back
 * to the other. Ticket lookups first find a ticket by its name or id, then collect that ticket's
 * non-archived questions. GetRandomQuestions draws up to five questions from each of four
 * different tickets, using a static per-category list of shuffled ticket ids that every instance
 * shares. The conversion overloads all end in the one that takes a ticket number, and when
 * LinkToId is set they take the numbering from the referenced question.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;
using NLog;
using SharedNetExam.WCF;

namespace Dorleria.NetExam.Service;

public class QuestionService : IQuestionService
{
    private static readonly ILogger s_logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Static lock shared by all instances; it serializes fetching and converting ticket questions
    /// inside GetRandomQuestions.
    /// </summary>
    private static readonly object QuestionEnumeratorSyncRoot = new();
    /// <summary>
    /// Shuffled ticket wrappers keyed by ticket category id, shared by all instances. A category is
    /// filled once on first use and is not refreshed in this class; access to the dictionary is
    /// guarded by locking on it.
    /// </summary>
    private static readonly Dictionary<Guid, List<TicketWrapper>> TicketCache = new();

    private readonly IAnswerService _answerService;
    private readonly IOfficialDbService _officialDbService;
    private readonly IQuestionCategoryService _questionCategoryService;

    private readonly IUserDbService _userDbService;

    public QuestionService(IUserDbService userDbService, IOfficialDbService officialDbService,
        IQuestionCategoryService questionCategoryService, IAnswerService answerService)
    {
        _userDbService = userDbService;
        _officialDbService = officialDbService;
        _questionCategoryService = questionCategoryService;
        _answerService = answerService;
    }

    /// <summary>
    /// An iterator, so the answers are fetched only when enumeration starts, and each enumeration
    /// fetches them again and yields copies with fresh Ids. Ordinal, correctness and text are kept.
    /// </summary>
    public IEnumerable<Answer> GetCopyAnswersByQuestionId(Guid questionId)
    {
        IEnumerable<Answer> answers = _answerService.GetAnswersByQuestionId(questionId, null);
        foreach (Answer answer in answers)
        {
            Answer answer1 = new()
            {
                Id = Guid.NewGuid(),
                OrdinalNumber = answer.OrdinalNumber,
                IsCorrect = answer.IsCorrect,
                Text = answer.Text
            };
            yield return answer1;
        }
    }

    /// <summary>
    /// Builds an unsaved, editable copy that points back through LinkToId. TicketId is not copied,
    /// so QuestionToQuestionContract takes the ticket and question numbers of a linked question
    /// from the referenced one.
    /// </summary>
    public Question GetLinkQuestionTo(Question question)
    {
        return new Question
        {
            Id = Guid.NewGuid(),
            Text = question.Text,
            IsReadOnly = false,
            ImageId = question.ImageId,
            CategoryId = question.CategoryId,
            Comments = question.Comments,
            OriginalNum = question.OriginalNum,
            LastEdited = question.LastEdited,
            IsArchive = question.IsArchive,
            LinkToId = question.Id
        };
    }

    public Question GetQuestionById(Guid id, INetExamDbContext? context = null)
    {
        // The user database wins; the official database is asked only when no local question has
        // this id.
        Question? localq = _userDbService.SelectQuestions(context).FirstOrDefault(qq => qq.Id == id);
        return localq ?? _officialDbService.GetQuestionById(id);
    }

    public IDictionary<Guid, Question> GetQuestionDictByExamStudents(List<ExamStudent> examStudents)
    {
        List<Guid> list = examStudents.Select(s => s.QuestionId).ToList();
        // ToDictionary throws if two returned questions share a PrivateId.
        return GetQuestionsByIds(list).ToDictionary(q => q.PrivateId, q => q);
    }

    public IEnumerable<Question> GetQuestionsByIds(IList<Guid> questionsIds, INetExamDbContext? context = null)
    {
        // Official matches come first, then user-database matches, with PrivateId copied from Id
        // for the local ones.
        List<Question> result = _officialDbService.GetQuestionsByIds(questionsIds).ToList();
        IQueryable<Question> localqq = _userDbService.SelectQuestions(context).Where(q => questionsIds.Contains(q.Id));
        localqq.ForEach(q => q.PrivateId = q.Id);
        result.AddRange(localqq);
        return result;
    }

    public IEnumerable<Question> GetQuestionsByQuestionCategoryId(Guid id)
    {
        return _officialDbService.GetQuestionsByQuestionCategoryId(id).OrderBy(o => o.OriginalNum);
    }

    public IEnumerable<Question> GetQuestionsByQuestionCategoryAndTicketCategory(Guid questionCategoryId,
        Guid ticketCategoryId)
    {
        return _officialDbService.GetQuestionsByQuestionCategoryAndTicketCategory(questionCategoryId, ticketCategoryId)
            .OrderBy(o => o.OriginalNum);
    }

    public IEnumerable<QuestionContract> GetQuestionsByTheme(Guid? ticketCategoryId, Guid questionCategoryId, INetExamDbContext context)
    {
        List<QuestionContract> resultList = new();
        QuestionCategory questionCategory = _questionCategoryService.GetQuestionCategoryById(questionCategoryId, context);
        IEnumerable<Question> questions = ticketCategoryId.HasValue
            ? GetQuestionsByQuestionCategoryAndTicketCategory(questionCategory.Id, ticketCategoryId.Value)
            : GetQuestionsByQuestionCategoryId(questionCategory.Id);
        // Only non-archived, read-only questions from the official database are returned,
        // converted without a context and without shuffling.
        resultList.AddRange(questions.Where(t => t.IsArchive == false && t.IsReadOnly)
            .Select(QuestionToQuestionContract)
            .OrderBy(o => o.ThemeNum)
            .ThenBy(o => o.TicketNum)
            .ThenBy(o => o.QuestionNum));
        return resultList;
    }

    public IEnumerable<QuestionContract> GetQuestionsByTicketId(Guid ticketCategoryId, int ticketNumber,
        INetExamDbContext context)
    {
        List<QuestionContract> resultList = new();
        using (new PerformanceCheck(x => $"{"GetQuestionsByTicket took "}{x}"))
        {
            // The ticket number is padded to two digits, so 3 gives a name ending in "03"; the
            // conversion code later strips the first eight characters of such a name to recover
            // the number.
            string name = "Билет № " + ticketNumber.ToString("D2");
            Ticket? ticket = _officialDbService.GetTicketByCategoryIdAndName(ticketCategoryId, name);
            // Fallback: a user-database ticket with no instructor, the same name and category, and
            // not archived.
            ticket ??= _userDbService.SelectTickets()
                .FirstOrDefault(x => x.InstructorsId == null && x.Name == name && x.CategoryId == ticketCategoryId && x.IsArchive == false);
            if (ticket == null)
            {
                s_logger.Info("GetQuestionsByTicketId, ticket == null");
                // An unknown ticket number gives an empty list, not an exception.
                return resultList;
            }

            resultList.AddRange(GetQuestionsByTicketId(ticket.Id).Select(q => QuestionToQuestionContract(q, context)));
        }

        return resultList;
    }

    public IEnumerable<QuestionContract> GetQuestionsByTicketId(Guid ticketCategoryId, Guid ticketId)
    {
        List<QuestionContract> resultList = new();
        using (new PerformanceCheck(x => $"{"GetQuestionsByTicket took "}{x}"))
        {
            // Expects the ticket to exist in the user database under the given category; its
            // questions are converted without a context.
            Ticket ticket = _userDbService.SelectTickets()
                .FirstOrDefault(x => x.Id == ticketId && x.CategoryId == ticketCategoryId);
            resultList.AddRange(GetQuestionsByTicketId(ticket.Id).Where(w => w.IsArchive == false)
                .Select(QuestionToQuestionContract));
        }

        return resultList;
    }

    public IEnumerable<QuestionContract> GetQuestionsByTicketId(Guid ticketCategoryId, Guid ticketId,
        INetExamDbContext userDbContext)
    {
        List<QuestionContract> resultList = new();
        using (new PerformanceCheck(x => $"{"GetQuestionsByTicket took "}{x}"))
        {
            // Same lookup as the overload above, but the given context is used for the ticket, its
            // questions and the conversion.
            Ticket ticket = _userDbService.SelectTickets(userDbContext)
                .FirstOrDefault(x => x.Id == ticketId && x.CategoryId == ticketCategoryId);
            resultList.AddRange(GetQuestionsByTicketId(ticket.Id, userDbContext).Where(w => w.IsArchive == false)
                .Select(s => QuestionToQuestionContract(s, false, userDbContext)));
        }

        return resultList;
    }

    public IEnumerable<Question> GetQuestionsByTicketId(Guid ticketId, INetExamDbContext? userDbContext = null)
    {
        // Official questions are preferred. The user database is queried only when the official
        // one has no non-archived question for the ticket, so the two sources are never merged.
        List<Question> result = _officialDbService.GetQuestionsByTicketId(ticketId).Where(w => w.IsArchive == false)
            .ToList();
        if (!result.Any())
        {
            result = _userDbService.SelectQuestions(userDbContext).Where(q => q.TicketId == ticketId && q.IsArchive == false).ToList();
            result.ForEach(f => f.PrivateId = f.Id);
        }

        return result;
    }

    public IEnumerable<QuestionContract> GetRandomQuestions(Guid categoryId, ref IList<Guid> ticketsExclude,
        bool shuffleAnswers, INetExamDbContext context)
    {
        List<TicketWrapper> tickets;
        // The cache is filled under the lock so that concurrent first calls for one category store
        // a single shuffled list.
        lock (TicketCache)
        {
            if (!TicketCache.TryGetValue(categoryId, out tickets))
            {
                List<Guid> ids = _officialDbService.GetTicketsByTicketCategoryId(categoryId).Where(t => t.IsArchive == false)
                    .Select(t => t.Id).ToList();
                ids.Shuffle();
                tickets = ids.Select(t => new TicketWrapper(t)).ToList();
                TicketCache[categoryId] = tickets;
            }
        }

        // Local copy used for filtering. The caller's list is extended separately, once per chosen
        // ticket, so it ends up holding the tickets picked here.
        List<Guid> ticketsExcludeLocal = ticketsExclude.ToList();
        tickets = tickets.Where(t => ticketsExcludeLocal.All(te => te != t.Ticket)).ToList();
        List<QuestionContract> serializableQuestionList = new();
        using (new PerformanceCheck(x => $"{"GetRandomQuestions took "}{x}"))
        {
            for (int i = 0; i < 4; i++)
            {
                // With ten eligible tickets, Math.Ceiling(10 * 0.8) = 8 is passed to
                // GetRandomItem.
                TicketWrapper? ticketWrapper = tickets.GetRandomItem((int)Math.Ceiling(tickets.Count * 0.8));
                // The wrappers are the cached objects, so access counts persist across calls; the
                // sort orders only this call's filtered list, least-used first.
                ticketWrapper.ItemAccessCount++;
                tickets.Sort((x, y) => x.ItemAccessCount - y.ItemAccessCount);
                // First throws if the official database has no non-archived ticket for the chosen
                // id.
                Ticket ticket = _officialDbService.GetTicketsByIds(new[] {ticketWrapper.Ticket}).First(t => t.IsArchive == false);
                ticketsExclude.Add(ticket.Id);
                lock (QuestionEnumeratorSyncRoot)
                {
                    // Pass i takes slice i of the ticket ordered by OriginalNum: the first ticket
                    // gives questions 1–5, the second 6–10, up to 16–20 from the fourth.
                    IEnumerable<Question> localQuestions = GetQuestionsByTicketId(ticket.Id, context)
                        .OrderBy(t => t.OriginalNum).Skip(i * 5).Take(5);
                    serializableQuestionList.AddRange(
                        localQuestions.Select(s => QuestionToQuestionContract(s, shuffleAnswers, context)));
                }

                ticketsExcludeLocal.Add(ticket.Id);
                // The chosen ticket is removed from the pool, so the four passes use four
                // different tickets.
                tickets = tickets.Where(t => ticketsExcludeLocal.All(te => te != t.Ticket)).ToList();
            }
        }

        return serializableQuestionList;
    }

    public QuestionContract QuestionToQuestionContract(Question question, bool shuffleAnswers = false)
    {
        return QuestionToQuestionContract(question, shuffleAnswers, null);
    }

    /// <summary>
    /// Works out the ticket number from the ticket's name. A linked question uses the ticket of the
    /// question it points to. The user database is searched first, then the official one.
    /// </summary>
    public QuestionContract QuestionToQuestionContract(Question question, bool shuffleAnswers,
        INetExamDbContext? context)
    {
        s_logger.Trace("QuestionToQuestionContract({0}, {1}, {2})", question.Id, shuffleAnswers, context);
        int ticketNum = 0;
        if (question.LinkToId != null)
        {
            Question referenceQuestion = GetQuestionById(question.LinkToId.Value, context);
            Ticket? ticketReference = _userDbService.SelectTickets(context).FirstOrDefault(f => f.Id == referenceQuestion.TicketId);
            if (ticketReference == null)
            {
                s_logger.Trace("ticketReference == null, QuestionToQuestionContract({0})", referenceQuestion.TicketId);
                ticketReference =
                    _officialDbService.GetTicketsByIds(new[] {referenceQuestion.TicketId!.Value}).FirstOrDefault();
            }

            // Removing the first eight characters leaves the padded digits, so a name ending in
            // "03" parses to 3.
            ticketNum = int.Parse(ticketReference!.Name.Remove(0, 8));
        }
        else
        {
            Ticket? ticketReference = _userDbService.SelectTickets(context).FirstOrDefault(f => f.Id == question.TicketId);
            if (ticketReference == null)
            {
                // With no TicketId and no user-database match, the reference stays null when the
                // name is read.
                if (question.TicketId != null)
                {
                    ticketReference = _officialDbService.GetTicketsByIds(new[] {question.TicketId.Value})
                        .FirstOrDefault();
                }
            }

            ticketNum = int.Parse(ticketReference!.Name.Remove(0, 8));
        }

        return QuestionToQuestionContract(question, ticketNum, shuffleAnswers, context);
    }

    public QuestionContract QuestionToQuestionContract(Question question, int ticketNum, bool shuffleAnswers = false,
        INetExamDbContext? context = null)
    {
        if (question == null)
        {
            throw new ArgumentNullException(nameof(question));
        }

        // A linked question takes its QuestionNum and ThemeNum from the referenced question, but
        // Num still comes from its own OriginalNum.
        int? questionNum = question.LinkToId != null
            ? GetQuestionById(question.LinkToId.Value, context).OriginalNum
            : question.OriginalNum;
        // A null OriginalNum gives Num 1, and null plus one stays null, so QuestionNum also falls
        // back to 1. A missing image becomes Guid.Empty.
        QuestionContract questionContract = new()
        {
            ID = question.Id,
            QuestionText = question.Text,
            Num = (question.OriginalNum ?? 0) + 1,
            Comments = question.Comments,
            ThemeNum = question.LinkToId != null ? _questionCategoryService.GetQuestionCategoryByQuestionId(question.LinkToId.Value, context).Ordinal : _questionCategoryService.GetQuestionCategoryByQuestionId(question.Id, context).Ordinal,
            TicketNum = ticketNum,
            QuestionNum = (questionNum + 1) ?? 1,
            ImageId = question.ImageId ?? Guid.Empty
        };
        // Answers are shuffled on request; otherwise they come in OrdinalNumber order.
        IEnumerable<Answer> enumerable = shuffleAnswers
            ? _answerService.GetAnswersByQuestionId(question.Id, context).Shuffle()
            : _answerService.GetAnswersByQuestionId(question.Id, context).OrderBy(a => a.OrdinalNumber);
        foreach (Answer answer in enumerable)
        {
            AnswerContract answerContract = new()
            {
                QuestionID = question.Id,
                Num = answer.OrdinalNumber,
                IsCorrect = answer.IsCorrect,
                AnswerText = answer.Text
            };
            questionContract.Answers.Add(answerContract);
        }

        return questionContract;
    }

    /// <summary>
    /// Add, remove and save all go straight to the user database service; nothing here touches the
    /// official database.
    /// </summary>
    public void RemoveQuestion(Question question)
    {
        _userDbService.RemoveQuestion(question.Id);
    }

    public void SaveChanges()
    {
        _userDbService.SaveChanges();
    }

    public void AddQuestion(Question question)
    {
        _userDbService.AddQuestion(question);
    }

    /// <summary>
    /// Shortcut with no shuffling and no context; this is the one-argument method used as a method
    /// group in the Select calls above.
    /// </summary>
    public QuestionContract QuestionToQuestionContract(Question quest)
    {
        return QuestionToQuestionContract(quest, false);
    }

    /// <summary>
    /// Shortcut with no shuffling that passes the given context on to every lookup.
    /// </summary>
    public QuestionContract QuestionToQuestionContract(Question quest, INetExamDbContext context)
    {
        return QuestionToQuestionContract(quest, false, context);
    }
}
