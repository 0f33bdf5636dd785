/*
 * Builds a browsable tree of the tickets available for one content category and finds the first
 * ticket in it. The constructor injects the services, then TicketGroupingCategoryCollection loads
 * the tickets and nests them as category, test-type and ticket nodes. All nodes are exposed
 * through INamedItem, so one view can walk mixed levels. Standard tickets stay a flat list, while
 * other kinds are grouped, dropping levels when only one category or test type would appear.
 * GetFirstTicketItemOrDefault then descends that tree to pick a starting ticket.
 */
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.Toolkit;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.MVVM;
using Microsoft.Practices.Unity;
using NetExamClient.NetExamSrvClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace NetExam.Forms.ViewModels
{
    public class TestAssignmentViewModel : ViewModelBase
    {
        [Dependency]
        public IOfficialTicketsService OfficialTicketsService { get; set; }
        [Dependency]
        public IInstructorService InstructorService { get; set; }
        [Dependency]
        public ITicketService TicketService { get; set; }

        public TestAssignmentViewModel(ContentCategories contentCategory)
        {
            // Services must be injected first, because the collection built next queries all three
            // in its constructor.
            this.BuildUp();
            CategorizedTickets = new TicketGroupingCategoryCollection(OfficialTicketsService, InstructorService, TicketService, contentCategory);
        }

        public TicketGroupingCategoryCollection CategorizedTickets { get; set; }

        /// <summary>
        /// Returns the first ticket it can reach: a top-level TicketItem as is, the first ticket of
        /// a top-level test-type group, or the first ticket of the first non-empty test type inside
        /// a category. Empty groups are skipped, and null is returned when nothing is found.
        /// </summary>
        public INamedItem GetFirstTicketItemOrDefault()
        {
            foreach (INamedItem item in CategorizedTickets)
            {
                if (item is TicketGroupingTestTypeItem testTypeGroup)
                {
                    INamedItem firstTicketItem = testTypeGroup.Collection?.FirstOrDefault();
                    if (firstTicketItem != null) return firstTicketItem;
                    continue;
                }
                if (item is not TicketGroupingCategoryItem categoryItem) return item;
                foreach (INamedItem categoryItemCollection in categoryItem.Collection)
                {
                    INamedItem testTypeItem = categoryItemCollection.Collection.FirstOrDefault();
                    if (testTypeItem != null) return testTypeItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Common node shape for the tree; Collection holds child nodes and is null for leaves.
        /// </summary>
        public interface INamedItem : INotifyPropertyChanged
        {
            string Name { get; }
            IEnumerable<INamedItem> Collection { get; }
        }

        /// <summary>
        /// Leaf node for one ticket; TestTypeId stays null for standard tickets, which are not
        /// grouped by test type, and ToString returns Name for display.
        /// </summary>
        public class TicketItem : NotifyableObject, INamedItem
        {
            public string Name { get; set; }
            public Guid TicketId { get; set; }
            public Guid? TestTypeId { get; set; }
            public IEnumerable<INamedItem> Collection => null;

            public override string ToString()
            {
                return Name;
            }
        }

        internal class TicketGroupingTestTypeItem : NotifyableObject, INamedItem
        {
            public string Name { get; set; }

            public IEnumerable<INamedItem> Collection { get; set; }
        }

        class TicketGroupingCategoryItem : NotifyableObject, INamedItem
        {
            public string Name { get; set; }

            public IEnumerable<INamedItem> Collection { get; set; }
        }

        public class TicketGroupingCategoryCollection : System.Collections.ObjectModel.ObservableCollection<INamedItem>
        {
            public TicketGroupingCategoryCollection(IOfficialTicketsService officialTicketsService, IInstructorService instructorService, ITicketService ticketService, ContentCategories contentCategory)
            {
                // Maps ticket id to category id. It is filled only for Private and read only
                // there, because the filter below short-circuits for other kinds.
                Dictionary<Guid, Guid> ticketIds = new Dictionary<Guid, Guid>();

                List<Ticket> tickets;

                // Standard tickets with at least one question become flat top-level items, and
                // grouping is skipped entirely.
                if (contentCategory == ContentCategories.Standard)
                {
                    tickets = ticketService.GetActiveStandardTickets().ToList();
                    tickets.Where(t => contentCategory == ContentCategories.Standard && t.Questions.Any()).ForEach(ticket => Add(new TicketItem
                    {
                        Name = ticket.Name,
                        TicketId = ticket.Id
                    }));
                    return;
                }

                {
                    if (contentCategory == ContentCategories.Private)
                    {
                        // ToDictionary throws if the instructor service returns the same ticket id
                        // twice; the map's keys choose which user tickets are loaded.
                        ticketIds = instructorService.GetActiveUserTicketsByInstructor(App.Current.CurrentUser.Id)
                            .Select(s => s)
                            .ToDictionary(t => t.Item1, t => t.Item2);
                        tickets = ticketService.GetUserTicketsByIds(ticketIds.Keys).ToList();
                    }
                    else
                    {
                        tickets = ticketService.GetActiveOfficialTickets().ToList();
                    }
                    // The total category count decides below whether category nodes are shown at
                    // all.
                    int categoriesCount = officialTicketsService.GetCategoryList().Count();
                    officialTicketsService.GetCategoryList().ForEach(category =>
                    {
                        List<TicketGroupingTestTypeItem> testTypes = new List<TicketGroupingTestTypeItem>();
                        officialTicketsService.GetTestTypesByTicketCategoryId(category.Id).ForEach(type =>
                        {
                            List<TicketItem> ticketItems = new List<TicketItem>();
                            // Tickets must match the test type. For Private they must also be
                            // assigned to this category and have questions; because && binds
                            // tighter than ||, official tickets are not filtered by questions
                            // here.
                            tickets.Where(t => t.TestTypeId == type.Id &&
                                               (contentCategory != ContentCategories.Private || ticketIds[t.Id] == category.Id &&
                                                t.Questions.Any()))
                                .ForEach(ticket => ticketItems.Add(new TicketItem
                                {
                                    Name = ticket.Name,
                                    TicketId = ticket.Id,
                                    TestTypeId = type.Id
                                }));
                            // A test type with no matching tickets produces no node.
                            if (ticketItems.Any())
                            {
                                testTypes.Add(new TicketGroupingTestTypeItem { Name = type.Name, Collection = ticketItems });
                            }
                        });

                        // With more than one category, a category that has tickets becomes a node
                        // holding its test types. Otherwise a single test type is flattened to
                        // bare tickets, and several test types become top-level groups. For
                        // example, one category with test types A (2 tickets) and B (1 ticket)
                        // yields groups A and B; with only A it yields the two tickets directly. A
                        // category left with no test types adds nothing.
                        if (testTypes.Any() && categoriesCount > 1)
                        {
                            Add(new TicketGroupingCategoryItem { Name = category.Name, Collection = testTypes });
                        }
                        else if (testTypes.Count == 1)
                        {
                            testTypes.SelectMany(it => it.Collection).ForEach(Add);
                        }
                        else
                        {
                            testTypes.ForEach(Add);
                        }
                    });
                }
            }
        }
    }
}
