/*
 * Drives a cascading ticket picker: a content kind loads ticket categories, the chosen category
 * loads its test types, and the chosen test type loads the ticket list. The first ticket's
 * questions are then exposed for preview. Each setter hands its change callback to UpdateProperty,
 * so setting one level re-derives every level beneath it, down to SelectedQuestion. Content kind,
 * category and test type together form a request, and the last one loaded is kept so repeated
 * cascades skip reloading the same tickets. Ticket data comes from the injected ticket, instructor
 * and official-ticket services, filtered by the current user for non-readonly kinds.
 */
using Dorleria.IA_Testing;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Services;
using Dorleria.NetExam.Shared;
using Dorleria.Toolkit.MVVM;
using Dorleria.Toolkit.WPF.Extensions;
using Microsoft.Practices.Unity;
using NetExam.DB;
using NetExamClient.NetExamSrvClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Guid = System.Guid;

namespace NetExam.Forms.ViewModels
{
    using ContentCategoryKind = ContentCategories;
    public class SelectTicketViewModel : ViewModelBase
    {
        private ContentCategories _selectedContentKind;
        private List<Ticket> _ticketList;
        private Ticket _selectedTicket;
        private List<Question> _questionList;
        private Question _selectedQuestion;

        public SelectTicketViewModel()
        {
            if (!this.IsInDesignMode())
            {
                // The injected services are used by every setter in the cascade, so they must be
                // filled in before ContentCategories is assigned below.
                this.BuildUp();
                ContentCategories = Database.GetAvailableTypes().ToList();
                // Loads the categories once more after the content kind is chosen; the category,
                // test-type and ticket selections all follow from this call.
                InvalidateTicketCategoryList();
            }
        }

        [Dependency]
        public ITicketService TicketService { get; set; }
        [Dependency]
        public IInstructorService InstructorService { get; set; }
        [Dependency]
        public IOfficialTicketsService OfficialTicketsService { get; set; }

        private TicketCategory _selectedTicketCategory;
        private IEnumerable<Tuple<ContentCategories, string>> _contentCategories;
        private IEnumerable<TicketCategory> _ticketCategories;
        private TestType _selectedTestType;
        private IEnumerable<TestType> _testTypes;
        /// <summary>
        /// Snapshot of the last request that produced TicketList, written by UpdateRequestInfo and
        /// compared by IsSameRequest.
        /// </summary>
        private TestType _loadedTestType;
        private ContentCategories? _loadedContentCategory;
        private TicketCategory _loadedTicketCategory;

        public IEnumerable<Tuple<ContentCategories, string>> ContentCategories
        {
            get => _contentCategories;
            // Selecting the first entry's kind starts the whole cascade; First throws on an empty
            // sequence, so the source must yield at least one kind.
            private set => UpdateProperty(() => ContentCategories, ref _contentCategories, value, () => SelectedContentKind = value.First().Item1);
        }

        public ContentCategories SelectedContentKind
        {
            get => _selectedContentKind;
            // Changing the kind reloads categories, which in turn re-resolves the category, the
            // test types and the tickets.
            set => UpdateProperty(() => SelectedContentKind, ref _selectedContentKind, value, InvalidateTicketCategoryList);
        }

        private void InvalidateTicketCategoryList()
        {
            Categories = OfficialTicketsService.GetCategoryList().ToList();
        }

        private void InvalidateTicketList()
        {
            // Nothing loads until a test type is chosen, and a request equal to the last loaded
            // one is skipped; the snapshot is written before any service call.
            if (SelectedTestType == default || IsSameRequest()) return;

            UpdateRequestInfo();

            IEnumerable<Ticket> tickets;

            // The Standard kind uses all active standard tickets, with no category or test-type
            // filter.
            if (SelectedContentKind == ContentCategoryKind.Standard)
            {
                tickets = TicketService.GetActiveStandardTickets();
            }
            else
            {
                // Readonly kinds take every active official ticket. Other kinds take the current
                // user's tickets that the instructor service assigns to SelectedCategory, where
                // Item1 is the ticket id and Item2 the category id.
                tickets = SelectedContentKind.IsReadonly()
                    ? TicketService.GetActiveOfficialTickets()
                    : TicketService.GetUserTicketsByIds(
                        InstructorService
                            .GetActiveUserTicketsByInstructor(App.Current.CurrentUser.Id)
                            .Where(ut => ut.Item2 == SelectedCategory.Id)
                            .Select(it => it.Item1));

                if (SelectedCategory != default)
                {
                    // First throws when the general test-type list has no entry with the selected
                    // Id.
                    var testTypesId = OfficialTicketsService.GetTestTypeList().First(tt => tt.Id == SelectedTestType.Id).Id;
                    // The test-type filter is skipped only when the category is
                    // TicketCategories.NONE and the edition is NEA_All or WS_Ticket. For example,
                    // NONE under NEA_All keeps tickets of every test type, while NONE under any
                    // other edition still filters.
                    if (SelectedCategory.Id != TicketCategories.NONE || (CommonConfiguration.ProductEdition != SharedNetExam.ProductEdition.NEA_All && CommonConfiguration.ProductEdition != SharedNetExam.ProductEdition.WS_Ticket))
                    {
                        tickets = tickets.Where(x => testTypesId == x.TestTypeId);
                    }
                }
            }

            // For every kind, tickets with no questions or marked archived are dropped.
            tickets = tickets.Where(t => t.Questions.Any() && !t.IsArchive);

            TicketList = tickets.ToList();
        }

        private void UpdateRequestInfo()
        {
            _loadedTestType = SelectedTestType;
            _loadedContentCategory = SelectedContentKind;
            _loadedTicketCategory = SelectedCategory;
        }

        /// <summary>
        /// Test types match by Id, the content kind by value and the category by reference, so a
        /// reloaded category object with the same Id counts as a new request. Before any load
        /// _loadedTestType is null, so a selected test type with an Id does not match.
        /// </summary>
        private bool IsSameRequest()
        {
            return SelectedTestType.Id == _loadedTestType?.Id &&
                   SelectedContentKind == _loadedContentCategory &&
                   ReferenceEquals(SelectedCategory, _loadedTicketCategory);
        }

        private void OnCategoriesChanged()
        {
            OnPropertyChanged(() => ShowCategorySelector);
            OnPropertyChanged(() => ShowTestTypeSelector);
            TicketCategory oldCategory = SelectedCategory;
            // Keeps the previous category if the new list holds one with the same Id; otherwise it
            // takes the first entry, or null for an empty list. For example, with Id 5 selected
            // and a reloaded list containing Id 5, the new Id 5 object becomes SelectedCategory.
            SelectedCategory = (SelectedCategory != null ? Categories.FirstOrDefault(x => x.Id == SelectedCategory.Id) : null) ?? Categories.FirstOrDefault();

            // If the same category object stays selected, the ticket list is refreshed directly.
            // After a content-kind switch that leaves category and test types unchanged, the
            // TestTypes setter returns early on an equal sequence, so this call is what reloads
            // tickets for the new kind.
            if (oldCategory == SelectedCategory)
            {
                InvalidateTicketList();
            }

            // Test types are reloaded for the resolved category whether or not it changed; the
            // TestTypes setter ignores an equal list.
            InvalidateTestTypesList();
        }

        public IEnumerable<TicketCategory> Categories
        {
            get => _ticketCategories;
            private set => UpdateProperty(() => Categories, ref _ticketCategories, value, OnCategoriesChanged);
        }

        public TicketCategory SelectedCategory
        {
            get => _selectedTicketCategory;
            set => UpdateProperty(() => SelectedCategory, ref _selectedTicketCategory, value, InvalidateTestTypesList);
        }

        /// <summary>
        /// The category picker is shown only for non-standard kinds with more than one category.
        /// </summary>
        public bool ShowCategorySelector => SelectedContentKind != ContentCategoryKind.Standard && Categories.Count() > 1;
        public bool ShowTestTypeSelector => SelectedContentKind != ContentCategoryKind.Standard;

        public IEnumerable<TestType> TestTypes
        {
            get => _testTypes;
            private set
            {
                // An equal sequence is ignored, so no callback runs and the ticket list is not
                // requested again.
                if (TestTypes != null && TestTypes.SequenceEqual(value)) return;
                UpdateProperty(() => TestTypes, ref _testTypes, value, OnTestTypesChanged);
            }
        }

        private void OnTestTypesChanged()
        {
            // An existing selection is kept across test-type reloads. Only a missing one is
            // replaced by the first entry, or stays null for an empty list.
            if (SelectedTestType == null)
            {
                SelectedTestType = TestTypes.FirstOrDefault();
            }

            // This runs even right after the selection changed and its own callback loaded
            // tickets; IsSameRequest then skips the duplicate load.
            InvalidateTicketList();
        }

        public TestType SelectedTestType
        {
            get => _selectedTestType;
            set
            {
                // Comparing by Id ignores an equivalent object from a reloaded list, so no ticket
                // reload happens; assigning null over null is ignored too.
                if (SelectedTestType?.Id == value?.Id) return;
                UpdateProperty(() => SelectedTestType, ref _selectedTestType, value, InvalidateTicketList);
            }
        }

        private void InvalidateTestTypesList()
        {
            TestTypes = OfficialTicketsService.GetTestTypesByTicketCategoryId(SelectedCategory.Id).ToList();
        }

        public List<Ticket> TicketList
        {
            get => _ticketList;
            // A new ticket list selects its first ticket, or clears the selection when the list is
            // null or empty, which in turn rebuilds QuestionList.
            set => UpdateProperty(() => TicketList, ref _ticketList, value, () =>
            {
                if (TicketList != null && TicketList.Count > 0)
                {
                    SelectedTicket = TicketList[0];
                }
                else
                {
                    SelectedTicket = null;
                }
            });
        }

        public Ticket SelectedTicket
        {
            get => _selectedTicket;
            set => UpdateProperty(() => SelectedTicket, ref _selectedTicket, value, () =>
            {
                if (value != null && value.Questions != null && value.Questions.Count > 0)
                {
                    // Questions are shown in OriginalNum order; a null ticket or one with no
                    // questions yields an empty list.
                    QuestionList = value.Questions.OrderBy(it => it.OriginalNum).ToList();
                }
                else
                {
                    QuestionList = new List<Question>();
                }
            });
        }

        public List<Question> QuestionList
        {
            get => _questionList;
            set => UpdateProperty(() => QuestionList, ref _questionList, value, () =>
            {
                // The first question becomes selected; for an empty or null list SelectedQuestion
                // keeps its previous value.
                if (value != null && value.Count > 0)
                {
                    SelectedQuestion = value[0];
                }
            });
        }

        public Question SelectedQuestion
        {
            get => _selectedQuestion;
            set => UpdateProperty(() => SelectedQuestion, ref _selectedQuestion, value);
        }
    }
}
