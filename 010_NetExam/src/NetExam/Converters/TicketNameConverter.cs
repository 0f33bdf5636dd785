/*
 * Turns a question collection bound in WPF into display strings: one Т/Б/В label for a single
 * question, or four ticket names for the questions numbered 1, 6, 11 and 16. Ticket names come
 * from a static map from ticket id to name. The map is filled once from the ticket service's
 * official tickets and grows when that service raises an Add collection change. A second static
 * map remembers each question's resolved name, so the question service is asked only once per
 * question id. Both maps are shared by every converter instance and guarded by locks.
 */
using Catel.IoC;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using SharedNetExam.WCF;
using Dorleria.NetExam.DB.Entities;
using System.Collections.Specialized;

namespace Dorleria.NetExam.Converters
{
    internal class TicketNameConverter : IValueConverter
    {
        /// <summary>
        /// Maps question id to ticket name; entries are only added and never removed, so a
        /// question's name is fixed after its first lookup.
        /// </summary>
        private static readonly IDictionary<Guid, string> _ticketNames = new Dictionary<Guid, string>();
        /// <summary>
        /// Maps ticket id to ticket name; it is built in the static constructor, so the services
        /// are resolved and queried on first use of the type.
        /// </summary>
        private static readonly IDictionary<Guid, string> _ticketIdToNameCache;
        private static readonly ITicketService _ticketService;
        private static readonly IQuestionService _questionService;

        static TicketNameConverter()
        {
            _ticketService = ServiceLocator.Default.ResolveType<ITicketService>();
            _questionService = ServiceLocator.Default.ResolveType<IQuestionService>();

            _ticketIdToNameCache = _ticketService.GetOfficialTickets()
                .ToDictionary(x => x.Id, x => x.Name);

            if (_ticketIdToNameCache != null)
            {
                // Only Add actions update the map; other actions leave it as it is, and an id
                // already present makes Add throw.
                _ticketService.TicketCollectionChanged += (sender, args) =>
                {
                    lock (_ticketIdToNameCache)
                    {
                        switch (args.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                                {
                                    foreach (Ticket ticket in args.NewItems)
                                    {
                                        _ticketIdToNameCache.Add(ticket.Id, ticket.Name);
                                    }
                                    return;
                                }
                        }
                    }
                };
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // Four empty strings keep the result the same shape as the four-slot case below.
                return new List<string>
                {
                    "",
                    "",
                    "",
                    ""
                };
            }
            if (value is ObservableCollection<QuestionContract> questions)
            {
                if (questions.Count == 1)
                {
                    // Left-aligned fields pad theme and ticket numbers to two characters and the
                    // question number to three, e.g. theme 3, ticket 12, question 7 gives " Т3
                    // Б12 В7   ".
                    string result = $" Т{questions[0].ThemeNum,-2:d} Б{questions[0].TicketNum,-2:d} В{questions[0].QuestionNum,-3:d} ";
                    return new List<string> { result };
                }

                // Samples question numbers 1, 6, 11 and 16; with questions numbered 1 and 11 the
                // result is name, empty, name, empty.
                int i = 1;
                var parsedResult = new List<string>();
                do
                {
                    if (questions.All(q => q.Num != i))
                    {
                        parsedResult.Add(string.Empty);
                    }
                    else
                    {
                        Guid questionId = questions.First(q => q.Num == i).ID;
                        string ticketName;
                        // Locks are taken in the order names then ticket map, and the event
                        // handler takes only the ticket map, so the two cannot wait on each other.
                        lock (_ticketNames)
                        {
                            if (_ticketNames.Keys.Contains(questionId))
                            {
                                ticketName = _ticketNames[questionId];
                            }
                            else
                            {
                                var question = _questionService.GetQuestionById(questionId);
                                lock (_ticketIdToNameCache)
                                {
                                    // A question with a null ticket id is looked up as Guid.Empty.
                                    ticketName = _ticketIdToNameCache[question.TicketId.GetValueOrDefault()];
                                }
                                _ticketNames.Add(questionId, ticketName);
                            }
                        }
                        parsedResult.Add(ticketName);
                    }

                    i += 5;
                } while (i <= 20);

                return parsedResult;
            }
            // Any other value type yields the same four empty slots as null.
            return new List<string> { "", "", "", "" };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotImplementedException();
    }
}
