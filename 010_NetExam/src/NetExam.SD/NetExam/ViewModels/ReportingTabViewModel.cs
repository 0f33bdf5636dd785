/*
 * Drives a chain of report filters: group, candidate, mode, ticket category, test type, ticket and
 * exam. Picking a value at one level rebuilds the next level's list from Database.Entity, and a
 * list with exactly one entry selects it automatically, so the chain moves on by itself. Each
 * Selected* change callback calls the next loader. Each loader replaces its
 * FastObservableCollection with change notifications suspended, raises PropertyChanged, then sets
 * the next selection and its Single* display text. IsExamFilteredByCandidate decides whether modes
 * come from the whole group or from one student. CreateReportCommand copies the selections into
 * TestResultQuery and raises StartReportGenerationSignal, and ResetReportCommand writes them back
 * and raises ResetReportSignal.
 */
using Catel.Collections;
using Catel.Data;
using Catel.MVVM;
using Dorleria.NetExam.Controls.Instructor.TestResultTab;
using Dorleria.NetExam.Controls.Instructor.TestResultTab.TestResultFrames;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SharedNetExam;

namespace Dorleria.NetExam.ViewModels;

public class ReportingTabViewModel: ViewModelBase
{
    /// <summary>
    /// Display text for the group when exactly one group is loaded. It defaults to an empty string,
    /// while the other Single* properties default to null until their loader first runs.
    /// </summary>
    public static readonly PropertyData SingleGroupProperty = ModelBase.RegisterProperty<string>(
        nameof(SingleGroup), typeof(string), "");


    /// <summary>
    /// Groups offered for reporting. ReloadGroups refills this same instance in place, so bindings
    /// keep the collection they were given.
    /// </summary>
    public static readonly PropertyData GroupListProperty = RegisterProperty(
        nameof(GroupList), typeof(FastObservableCollection<Group>),
        () => new FastObservableCollection<Group>());

    /// <summary>
    /// Start of the chain: a new group reloads candidates, and the later callbacks then drive
    /// modes, categories, test types, tickets and exams.
    /// </summary>
    [Obsolete("Obsolete")]
    public static readonly PropertyData SelectedGroupProperty = RegisterProperty(
        nameof(SelectedGroup), typeof(Group), null, (sender, args) =>
        {
            var viewModel = sender as ReportingTabViewModel;
            if (viewModel is null) return;

            // Reassigning the same instance, including null to null, stops here, so nothing
            // further down is reloaded.
            if (ReferenceEquals(args.OldValue, args.NewValue)) return;

            // Candidates are reloaded before the two flags below because both flags are computed
            // from the new CandidatesList count.
            viewModel.ReloadCandidates();
            // Example: a group with three candidates enables the filter toggle; a group with one
            // candidate disables it (see CanFilterByCandidate).
            viewModel.IsExamFilterByCandidateEnable = viewModel.CanFilterByCandidate();
            viewModel.RaisePropertyChanged(nameof(IsExamFilterByCandidateEnable));

            // Turned on when the group has exactly one candidate, so modes then come from that
            // student alone; a change here runs the IsExamFilteredByCandidate callback.
            viewModel.IsExamFilteredByCandidate = viewModel.IsCandidateAlone();
            viewModel.RaisePropertyChanged(nameof(IsExamFilteredByCandidate));
        });

    public static readonly PropertyData SingleCandidateProperty = RegisterProperty(
        nameof(SingleCandidate), typeof(string), null);

    public static readonly PropertyData CandidatesListProperty = RegisterProperty(
        nameof(CandidatesList), typeof(FastObservableCollection<Student>),
        () => new FastObservableCollection<Student>());

    /// <summary>
    /// Switches how modes are found: when on, they come from the selected candidate's exams; when
    /// off, from every exam of the selected group.
    /// </summary>
    [Obsolete("Obsolete")]
    public static readonly PropertyData IsExamFilteredByCandidateProperty = RegisterProperty(
        nameof(IsExamFilteredByCandidate), typeof(bool), null, (sender, _) =>
        {
            var viewModel = sender as ReportingTabViewModel;
            if (viewModel is null) return;

            // Filtering by candidate: old modes are dropped and candidates are reloaded. The modes
            // come back through the SelectedCandidate callback when the chosen candidate changes.
            if (viewModel.IsExamFilteredByCandidate)
            {
                if (viewModel.ModesList.Count != 0)
                    viewModel.ClearTargetCollection(viewModel.ModesList, nameof(ModesList));

                viewModel.ReloadCandidates();
            }
            else
            {
                // Group-wide: the candidate list is emptied and modes are rebuilt from all exams
                // of the selected group.
                if (viewModel.CandidatesList.Count != 0)
                    viewModel.ClearTargetCollection(viewModel.CandidatesList,
                        nameof(CandidatesList));

                viewModel.ReloadModes();
            }

            // Raised in both branches, so a view bound to CandidatesList refreshes whichever
            // branch ran.
            viewModel.RaisePropertyChanged(nameof(CandidatesList));
        });

    /// <summary>
    /// Whether the user may switch candidate filtering. The SelectedGroup callback sets it from
    /// CanFilterByCandidate; it has no callback of its own.
    /// </summary>
    public static readonly PropertyData IsExamFilterByCandidateEnableProperty = RegisterProperty(
        nameof(IsExamFilterByCandidateEnable), typeof(bool), null);

    /// <summary>
    /// A new candidate changes which exams are counted, and with them which modes are offered.
    /// </summary>
    [Obsolete("Obsolete")]
    public static readonly PropertyData SelectedCandidateProperty = RegisterProperty(
        nameof(SelectedCandidate), typeof(Student), null, (sender, args) =>
        {
            var viewModel = sender as ReportingTabViewModel;
            if (viewModel is null) return;

            if (ReferenceEquals(args.OldValue, args.NewValue)) return;

            viewModel.ReloadModes();
        });

    public static readonly PropertyData SingleModeProperty = RegisterProperty(
        nameof(SingleMode), typeof(string), null);

    /// <summary>
    /// The loaders below compare Mode.Id with Exam.Metodik, so the selected mode narrows every
    /// later query.
    /// </summary>
    [Obsolete("Obsolete")]
    public static readonly PropertyData SelectedModeProperty = RegisterProperty(
        nameof(SelectedMode), typeof(Mode), null, (sender, args) =>
        {
            var viewModel = sender as ReportingTabViewModel;
            if (viewModel is null) return;

            if (ReferenceEquals(args.OldValue, args.NewValue)) return;

            viewModel.UpdateTicketCategories();
        });

    public static readonly PropertyData ModesListProperty = RegisterProperty(
        nameof(ModesList), typeof(FastObservableCollection<Mode>),
        () => new FastObservableCollection<Mode>());


    public static readonly PropertyData SingleCategoryProperty = RegisterProperty(
        nameof(SingleCategory), typeof(string), null);

    /// <summary>
    /// A new category reloads the test types of tickets answered by students in that category.
    /// </summary>
    [Obsolete("Obsolete")]
    public static readonly PropertyData SelectedCategoryProperty = RegisterProperty(
        nameof(SelectedCategory), typeof(TicketCategory), null, (sender, args) =>
        {
            var viewModel = sender as ReportingTabViewModel;
            if (viewModel is null) return;

            if (ReferenceEquals(args.OldValue, args.NewValue)) return;

            viewModel.UpdateTestTypes();
        }
    );

    public static readonly PropertyData CategoriesListProperty = RegisterProperty(
        nameof(CategoriesList), typeof(FastObservableCollection<TicketCategory>),
        () => new FastObservableCollection<TicketCategory>());

    public static readonly PropertyData SingleTestTypeProperty = RegisterProperty(
        nameof(SingleTestType), typeof(string), null);

    /// <summary>
    /// A new test type reloads the tickets of that type.
    /// </summary>
    [Obsolete("Obsolete")]
    public static readonly PropertyData SelectedTestTypeProperty = RegisterProperty(
        nameof(SelectedTestType), typeof(ModifiedTestType), null, (sender, args) =>
        {
            var viewModel = sender as ReportingTabViewModel;
            if (viewModel is null) return;

            if (ReferenceEquals(args.OldValue, args.NewValue)) return;

            viewModel.UpdateTicketList();
        });

    public static readonly PropertyData TestTypesListProperty = RegisterProperty(
        nameof(TestTypesList), typeof(FastObservableCollection<ModifiedTestType>),
        () => new FastObservableCollection<ModifiedTestType>());

    /// <summary>
    /// Filled from ServiceSettings.Current.TestKindList when the default value is created.
    /// SelectedTestKind has no change callback and only goes into TestResultQuery.
    /// </summary>
    public static readonly PropertyData TestKindListProperty = RegisterProperty(
        nameof(TestKindList), typeof(FastObservableCollection<string>),
        () => new FastObservableCollection<string>(ServiceSettings.Current.TestKindList));

    public static readonly PropertyData SelectedTestKindProperty = RegisterProperty(
        nameof(SelectedTestKind), typeof(string), null);

    public Catel.Collections.FastObservableCollection<Mode> ModesList
    {
        get { return GetValue<FastObservableCollection<Mode>>(ModesListProperty); }

        set { SetValue(ModesListProperty, value); }
    }

    public Catel.Collections.FastObservableCollection<TicketCategory> CategoriesList
    {
        get { return GetValue<FastObservableCollection<TicketCategory>>(CategoriesListProperty); }

        set { SetValue(CategoriesListProperty, value); }
    }

    public Catel.Collections.FastObservableCollection<ModifiedTestType> TestTypesList
    {
        get { return GetValue<FastObservableCollection<ModifiedTestType>>(TestTypesListProperty); }

        set { SetValue(TestTypesListProperty, value); }
    }

    public FastObservableCollection<string> TestKindList
    {
        get { return GetValue<FastObservableCollection<string>>(TestKindListProperty); }

        set { SetValue(TestKindListProperty, value); }

    }

    public string SelectedTestKind
    {
        get { return GetValue<string>(SelectedTestKindProperty); }

        set { SetValue(SelectedTestKindProperty, value); }
    }

    public static readonly PropertyData SingleTicketProperty = RegisterProperty(
        nameof(SingleTicket), typeof(string), null);

    public static readonly PropertyData TicketListProperty = RegisterProperty(
        nameof(TicketList), typeof(FastObservableCollection<Ticket>),
        () => new FastObservableCollection<Ticket>());

    /// <summary>
    /// A new ticket reloads the exams that used it; this is the last step of the chain.
    /// </summary>
    [Obsolete("Obsolete")]
    public static readonly PropertyData SelectedTicketProperty = RegisterProperty(
        nameof(SelectedTicket), typeof(Ticket), null, (sender, args) =>
        {
            var viewModel = sender as ReportingTabViewModel;
            if (viewModel is null) return;

            if (ReferenceEquals(args.OldValue, args.NewValue)) return;

            viewModel.UpdateExamList();
        });

    public static readonly PropertyData SingleExamProperty = RegisterProperty(
        nameof(SingleExam), typeof(string), null);

    public static readonly PropertyData ExamListProperty = RegisterProperty(
        nameof(ExamList), typeof(FastObservableCollection<Exam>),
        () => new FastObservableCollection<Exam>());

    /// <summary>
    /// Final selection of the chain. CanCreateReport enables the report command only while this is
    /// set.
    /// </summary>
    public static readonly PropertyData SelectedExamProperty = RegisterProperty(
        nameof(SelectedExam), typeof(Exam), null);

    /// <summary>
    /// Raised by CreateReport, with null event arguments, once TestResultQuery holds the current
    /// selections.
    /// </summary>
    public event EventHandler StartReportGenerationSignal;
    /// <summary>
    /// Raised by ResetReport after the selections have been restored from TestResultQuery.
    /// </summary>
    public event EventHandler ResetReportSignal;
    /// <summary>
    /// Snapshot of the selections taken by the last CreateReport. It is null until then, and
    /// ResetReport restores from it.
    /// </summary>
    public TestResultQuery TestResultQuery { get; private set; }
    /// <summary>
    /// Set to true by CreateReport and to false by ResetReport; no PropertyChanged is raised for it
    /// in this class.
    /// </summary>
    public bool IsReportProcessing { get; private set; }

    /// <summary>
    /// The only modes the tab can offer, with Ids 0 and 1. Exam Metodik values outside these Ids
    /// never appear in ModesList.
    /// </summary>
    private readonly HashSet<Mode> m_modes = new()
    {
        new Mode { Id = 0, TestProcedures = ETestProcedures.Training, Name = "Обучение"},
        new Mode { Id = 1, TestProcedures = ETestProcedures.InternalTest, Name = "Внутренний зачёт"}
    };

    [Obsolete("Obsolete")]
    public ReportingTabViewModel()
    {
        // Loading groups first may auto-select a sole group, which runs the whole chain inside the
        // constructor.
        ReloadGroups();

        // The first configured test kind, or null when the settings list is empty.
        SelectedTestKind = TestKindList.FirstOrDefault();

        // Set after ReloadGroups, so it overrides whatever the SelectedGroup callback computed for
        // a sole group.
        IsExamFilterByCandidateEnable = false;
        
        // CanCreateReport makes the command depend on SelectedExam being set.
        CreateReportCommand = new TaskCommand(CreateReport, CanCreateReport);
        ResetReportCommand = new TaskCommand(ResetReport);
    }

    public override string Title => "ReportingTab view model.";

    public string SingleGroup
    {
        get => GetValue<string>(SingleGroupProperty);

        set => SetValue(SingleGroupProperty, value);
    }

    public Catel.Collections.FastObservableCollection<Group> GroupList
    {
        get => GetValue<FastObservableCollection<Group>>(GroupListProperty);

        set => SetValue(GroupListProperty, value);
    }

    [Obsolete("Obsolete")]
    public Group SelectedGroup
    {
        get => GetValue<Group>(SelectedGroupProperty);

        set => SetValue(SelectedGroupProperty, value);
    }

    public string SingleCandidate
    {
        get => GetValue<string>(SingleCandidateProperty);

        set => SetValue(SingleCandidateProperty, value);
    }

    public Catel.Collections.FastObservableCollection<Student> CandidatesList
    {
        get => GetValue<FastObservableCollection<Student>>(CandidatesListProperty);

        set => SetValue(CandidatesListProperty, value);
    }

    [Obsolete("Obsolete")]
    public bool IsExamFilteredByCandidate
    {
        get => GetValue<bool>(IsExamFilteredByCandidateProperty);

        set => SetValue(IsExamFilteredByCandidateProperty, value);
    }

    public bool IsExamFilterByCandidateEnable
    {
        get => GetValue<bool>(IsExamFilterByCandidateEnableProperty);

        set => SetValue(IsExamFilterByCandidateEnableProperty, value);
    }

    [Obsolete("Obsolete")]
    public Student SelectedCandidate
    {
        get => GetValue<Student>(SelectedCandidateProperty);

        set => SetValue(SelectedCandidateProperty, value);
    }

    public string SingleMode
    {
        get => GetValue<string>(SingleModeProperty);

        set => SetValue(SingleModeProperty, value);
    }

    [Obsolete("Obsolete")]
    public Mode SelectedMode
    {
        get => GetValue<Mode>(SelectedModeProperty);

        set => SetValue(SelectedModeProperty, value);
    }

    public string SingleCategory
    {
        get => GetValue<string>(SingleCategoryProperty);

        set => SetValue(SingleCategoryProperty, value);
    }

    [Obsolete("Obsolete")]
    public TicketCategory SelectedCategory
    {
        get => GetValue<TicketCategory>(SelectedCategoryProperty);

        set => SetValue(SelectedCategoryProperty, value);
    }

    public string SingleTestType
    {
        get => GetValue<string>(SingleTestTypeProperty);

        set => SetValue(SingleTestTypeProperty, value);
    }

    [Obsolete("Obsolete")]
    public ModifiedTestType SelectedTestType
    {
        get => GetValue<ModifiedTestType>(SelectedTestTypeProperty);

        set => SetValue(SelectedTestTypeProperty, value);
    }

    public string SingleTicket
    {
        get => GetValue<string>(SingleTicketProperty);

        set => SetValue(SingleTicketProperty, value);
    }

    public Catel.Collections.FastObservableCollection<Ticket> TicketList
    {
        get => GetValue<FastObservableCollection<Ticket>>(TicketListProperty);

        set => SetValue(TicketListProperty, value);
    }

    [Obsolete("Obsolete")]
    public Ticket SelectedTicket
    {
        get => GetValue<Ticket>(SelectedTicketProperty);

        set => SetValue(SelectedTicketProperty, value);
    }

    public string SingleExam
    {
        get => GetValue<string>(SingleExamProperty);

        set => SetValue(SingleExamProperty, value);
    }

    public FastObservableCollection<Exam> ExamList
    {
        get => GetValue<FastObservableCollection<Exam>>(ExamListProperty);

        set => SetValue(ExamListProperty, value);
    }

    public Exam SelectedExam
    {
        get => GetValue<Exam>(SelectedExamProperty);

        set => SetValue(SelectedExamProperty, value);
    }

    public ICommand CreateReportCommand { get; set; }

    public ICommand ResetReportCommand { get; set; }

    [Obsolete("Obsolete")]
    public void ReloadExamsForGroup(Group curGroup)
    {
        // Rebuilds the exam list only when the given group is the current SelectedGroup; calls for
        // other groups do nothing.
        if (curGroup == SelectedGroup) UpdateExamList();
    }

    [Obsolete("Obsolete")]
    public void ReloadGroups()
    {
        // With no database context the group list is emptied and the method returns before
        // UpdateGroupSelection, so SelectedGroup keeps its previous value.
        if (Database.Entity is null)
        {
            ClearTargetCollection(GroupList, nameof(GroupList));
            return;
        }

        // Groups come from students who sat exams run by an Administrator instructor. Distinct and
        // name ordering are part of the query, then AsEnumerable moves to memory. In memory a
        // group is kept only if one of its students has a CategoryType that is a key of
        // Database.StudentCategories.
        var list = Database.Entity.ExamStudents
            .Where(item => item.Exam.Instructor.UserType == EUserType.Administrator)
            .Select(item => item.Student.Group)
            .Distinct()
            .OrderBy(item => item.Name)
            .AsEnumerable()
            .Where(group => group.Students.Any(student =>
                Database.StudentCategories.ContainsKey(student.CategoryType)))
            .ToList();

        // Suspending notifications lets ReplaceRange swap the contents of the same instance in one
        // batch; PropertyChanged is raised afterwards so bindings refresh.
        using (GroupList.SuspendChangeNotifications())
        {
            GroupList.ReplaceRange(list);
        }

        RaisePropertyChanged(nameof(GroupList));

        // Selection is recomputed even when the list did not change, so a single group ends up
        // selected after every reload.
        UpdateGroupSelection();
    }

    [Obsolete("Obsolete")]
    private void UpdateGroupSelection()
    {
        // Exactly one group is selected automatically, which fires the SelectedGroup callback.
        // Zero or several groups clear both the selection and the display text.
        if (GroupList.Count == 1)
        {
            SelectedGroup = GroupList[0];
            SingleGroup = SelectedGroup.Name;
        }
        else
        {
            SelectedGroup = null;
            SingleGroup = string.Empty;
        }

        RaisePropertyChanged(nameof(SelectedGroup));
    }

    [Obsolete("Obsolete")]
    private void ReloadCandidates()
    {
        // No group means no candidates. The list is cleared, and the single-candidate check below
        // then leaves no selection.
        if (SelectedGroup is null)
        {
            ClearTargetCollection(CandidatesList, nameof(CandidatesList));
        }
        else
        {
            // Assumes Database.Entity is set whenever a group is selected. Students come from
            // Administrator-run exams of the selected group; after ToList they are sorted in
            // memory with Student's default comparer.
            var candidates = Database.Entity.ExamStudents
                .Where(item => item.Exam.Instructor.UserType == EUserType.Administrator
                               && item.Student.GroupId == SelectedGroup.Id)
                .Select(item => item.Student)
                .Distinct()
                .ToList()
                .OrderBy(student => student);

            using (CandidatesList.SuspendChangeNotifications())
            {
                CandidatesList.ReplaceRange(candidates);
            }

            RaisePropertyChanged(nameof(CandidatesList));
        }

        // Example: if one student took the group's exams, that student is selected and its Name is
        // shown. With two or more, SelectedCandidate stays null until the user chooses.
        if (CandidatesList.Count == 1)
        {
            SelectedCandidate = CandidatesList[0];
            SingleCandidate = SelectedCandidate.Name;
        }
        else
        {
            SelectedCandidate = null;
            SingleCandidate = "";
        }

        RaisePropertyChanged(nameof(SelectedCandidate));
    }

    [Obsolete("Obsolete")]
    private void ReloadModes()
    {
        // An empty set matches no mode, so UpdateModesCollection empties ModesList.
        HashSet<int> modesIds = new HashSet<int>();

        // Nothing can be looked up without a group, or when the candidate filter is on and no
        // candidate is chosen. && binds tighter than ||, so the second test applies only with the
        // filter on.
        if (SelectedGroup is null || IsExamFilteredByCandidate && SelectedCandidate is null)
        {
            UpdateModesCollection(modesIds);
            return;
        }

        // Both helpers return an IQueryable of exam Ids, so they become part of the join below
        // before it runs.
        var query = IsExamFilteredByCandidate ? GetExamsByCandidate() : GetExamsByGroup();

        // Joins the chosen exam Ids to Exams and collects the distinct Metodik values, which are
        // later matched against Mode.Id. Example: exams with Metodik 1, 1 and 0 give the set {0,
        // 1}.
        modesIds = Database.Entity.Exams
            .Join(query, exam => exam.Id, examId => examId, (exam, examId) => exam.Metodik)
            .ToHashSet();

        UpdateModesCollection(modesIds);
    }

    [Obsolete("Obsolete")]
    private IQueryable<Guid> GetExamsByCandidate()
    {
        // With no candidate the sequence is empty, so no modes are found.
        return SelectedCandidate is null
            ? Enumerable.Empty<Guid>().AsQueryable()
            : Database.Entity.ExamStudents
                .Where(e => e.StudentId == SelectedCandidate.Id)
                .Select(e => e.ExamId)
                .Distinct();
    }

    [Obsolete("Obsolete")]
    private IQueryable<Guid> GetExamsByGroup()
    {
        // Reads SelectedGroup.Id, so it is called only when a group is selected, as the guard in
        // ReloadModes ensures.
        return Database.Entity.ExamStudents
            .Where(e => e.Student.GroupId == SelectedGroup.Id)
            .Select(e => e.ExamId)
            .Distinct();
    }


    [Obsolete("Obsolete")]
    private void UpdateModesCollection(HashSet<int> modesIds)
    {
        // Filters the fixed m_modes set, so Ids with no matching mode are ignored. Example: {1, 7}
        // keeps only the mode with Id 1, and UpdateSelection then selects it.
        var matchingModes = m_modes.Where(m => modesIds.Contains(m.Id));

        using (ModesList.SuspendChangeNotifications())
        {
            ModesList.ReplaceRange(matchingModes);
        }

        RaisePropertyChanged(nameof(ModesList));

        UpdateSelection();
    }

    [Obsolete("Obsolete")]
    private void UpdateSelection()
    {
        // A single mode is selected automatically and its callback loads the categories. Otherwise
        // SelectedMode becomes null; if a mode was selected before, the callback then clears the
        // categories.
        if (ModesList.Count == 1)
        {
            SelectedMode = ModesList.FirstOrDefault();
            SingleMode = SelectedMode?.Name ?? string.Empty;
        }
        else
        {
            SelectedMode = null;
            SingleMode = string.Empty;
        }

        RaisePropertyChanged(nameof(SelectedMode));
    }

    [Obsolete("Obsolete")]
    private void UpdateTicketCategories()
    {
        // Without a mode the categories are cleared and the method returns, leaving
        // SelectedCategory as it was.
        if (SelectedMode is null)
        {
            ClearTargetCollection(CategoriesList, nameof(CategoriesList));
            return;
        }

        // Assumes SelectedGroup is set. Keeps exam rows of Administrator-run exams for the
        // selected group and mode.
        var groupedExamStudents = Database.Entity.ExamStudents
            .Where(item => item.Exam.Instructor.UserType == EUserType.Administrator)
            .Where(item => item.Student.GroupId == SelectedGroup.Id)
            .Where(item => item.Exam.Metodik == SelectedMode.Id);

        // With the filter on, SelectedCandidate must not be null here, because its Id is read.
        if (IsExamFilteredByCandidate)
        {
            groupedExamStudents = groupedExamStudents
                .Where(item => item.StudentId == SelectedCandidate.Id);
        }

        // Still a query. The CategoryType values of these distinct students decide which ticket
        // categories appear.
        var candidatesList = groupedExamStudents.Select(item => item.Student).Distinct();

        // A ticket category is kept when its OrdinalNum equals the CategoryType of any of those
        // students; categories with no OrdinalNum are skipped. The name sort runs in memory.
        // Example: students with CategoryType 2 and 5 keep the categories whose OrdinalNum is 2 or
        // 5.
        var categories = Database.Entity.TicketCategories
            .Where(category => category.OrdinalNum.HasValue &&
                               candidatesList
                                   .Select(student => student.CategoryType).ToList()
                                   .Contains(category.OrdinalNum.Value)).Distinct()
            .AsEnumerable()
            .OrderBy(category => category.Name);

        using (CategoriesList.SuspendChangeNotifications())
        {
            CategoriesList.ReplaceRange(categories);
        }

        RaisePropertyChanged(nameof(CategoriesList));

        // A single category is selected automatically and loads the test types; otherwise the
        // selection and display text are cleared.
        if (CategoriesList.Count == 1)
        {
            SelectedCategory = CategoriesList[0];
            SingleCategory = SelectedCategory.Name;
        }
        else
        {
            SelectedCategory = null;
            SingleCategory = "";
        }

        RaisePropertyChanged(nameof(SelectedCategory));
    }

    [Obsolete("Obsolete")]
    private void UpdateTestTypes()
    {
        // Without a category the test type list is cleared and SelectedTestType is left unchanged.
        if (SelectedCategory is null)
        {
            ClearTargetCollection(TestTypesList, nameof(TestTypesList));
            return;
        }

        // Same base filter as UpdateTicketCategories: Administrator exams of the selected group
        // and mode, narrowed to one candidate when the filter is on.
        var filteredStudentsResults = Database.Entity.ExamStudents
            .Where(item => item.Exam.Instructor.UserType == EUserType.Administrator)
            .Where(item => item.Student.GroupId == SelectedGroup.Id)
            .Where(item => item.Exam.Metodik == SelectedMode.Id);

        if (IsExamFilteredByCandidate)
        {
            filteredStudentsResults = filteredStudentsResults
                .Where(item => item.StudentId == SelectedCandidate.Id);
        }

        // Ids of the student categories tied to the chosen ticket category, put in a list so the
        // query can use Contains.
        var categoryList = SelectedCategory.StudentCategories.Select(s => s.Id).ToList();
            
        // Keeps answers from students in those categories, then goes from answer to question,
        // ticket and test type to get the distinct test types that were actually tested.
        var testTypesQuery = filteredStudentsResults
            .Where(item => categoryList.Contains(item.Student.CategoryType))
            .Select(exam => exam.Question)
            .Select(question => question.Ticket)
            .Select(ticket => ticket.TestType)
            .Distinct();

        // An inner join with the link table between test types and ticket categories, so a test
        // type with no link row drops out. The links are then grouped by test type.
        var grouped = testTypesQuery
            .Join(
                Database.Entity.TestTypesToTicketCategoriesLinks,
                testType => testType.Id,
                links => links.TestTypeId,
                (testType, links) => new{testType, links})
            .GroupBy(h => h.testType, h => h.links);

        // Each test type gets the distinct names of its linked ticket categories, and the display
        // name is built in memory after ToList. Two fixed test type Ids keep their bare Name;
        // every other one shows its first linked category in parentheses, e.g. type "A" linked to
        // "B" and "C" shows as "A (B)". Results are sorted by display name.
        var testTypes = grouped
            .Select(item => new
            {
                TestType = item.Key,
                TicketCategory = item.Select(item => item.TicketCategory.Name)
                    .Distinct()
                    .ToList()
            })
            .ToList()
            .Select(item => new ModifiedTestType
            {
                TestType = item.TestType,
                TestTypeName = item.TestType.Id == Guid.Parse("463ed1a6-e492-4fa0-98e5-782379857d0d") ||
                               item.TestType.Id == Guid.Parse("a4b0940d-d887-45b5-8ab7-f992c6307f6b")
                    ? item.TestType.Name
                    : $"{item.TestType.Name} ({item.TicketCategory.FirstOrDefault()})"
            })
            .OrderBy(testType => testType.TestTypeName);

        using (TestTypesList.SuspendChangeNotifications())
        {
            TestTypesList.ReplaceRange(testTypes);
        }

        RaisePropertyChanged(nameof(TestTypesList));

        // A single test type is selected automatically and its callback loads the tickets.
        if (TestTypesList.Count == 1)
        {
            SelectedTestType = TestTypesList[0];
            SingleTestType = SelectedTestType.TestTypeName;
        }
        else
        {
            SelectedTestType = null;
            SingleTestType = "";
        }

        RaisePropertyChanged(nameof(SelectedTestType));
    }

    [Obsolete("Obsolete")]
    private void UpdateTicketList()
    {
        // All four earlier selections are needed. If any is missing the ticket list is cleared and
        // SelectedTicket is left as it was.
        if (SelectedGroup is null ||                                                                              
            SelectedMode is null ||                                                                               
            SelectedCategory is null ||                                                                           
            SelectedTestType is null)                                                                             
        {                                                                                                         
            ClearTargetCollection(TicketList, nameof(TicketList));                                                
            return;                                                                                               
        }                                                                                                         
                                                                                                                  
        // Not put into a list; it is read when the query below runs.
        var categoryIds = SelectedCategory.StudentCategories.Select(s => s.Id);

        // Answers from Administrator exams for the selected group, mode and category whose
        // question's ticket belongs to the selected test type.
        var studentsResults = Database.Entity.ExamStudents
            .Where(item => item.Exam.Instructor.UserType == EUserType.Administrator)
            .Where(item => item.Student.GroupId == SelectedGroup.Id)
            .Where(item => item.Exam.Metodik == SelectedMode.Id)
            .Where(item => categoryIds.Contains(item.Student.CategoryType))
            .Where(item => item.Question.Ticket.TestTypeId == SelectedTestType.TestType.Id);

        // Here the candidate filter is skipped when no candidate is set, even if filtering by
        // candidate is on.
        if (IsExamFilteredByCandidate && SelectedCandidate != null)
        {
            studentsResults = studentsResults.Where(item => item.StudentId == SelectedCandidate.Id);
        }

        // Distinct tickets are loaded into memory, so the same list feeds both the sorted display
        // and the auto-selection.
        var tickets = studentsResults
            .Select(item => item.Question.Ticket)
            .Distinct()
            .ToList();

        using (TicketList.SuspendChangeNotifications())
        {
            TicketList.ReplaceRange(tickets.OrderBy(ticket => ticket.Name));
        }

        RaisePropertyChanged(nameof(TicketList));

        // A ticket is picked only when there is exactly one, so the display order does not matter
        // here.
        SelectedTicket = tickets.Count == 1 ? tickets[0] : null;
        SingleTicket = SelectedTicket?.Name ?? string.Empty;

        RaisePropertyChanged(nameof(SelectedTicket));
    }

    [Obsolete("Obsolete")]
    private void UpdateExamList()
    {
        // All five earlier selections are needed. Otherwise the exam list is cleared and
        // SelectedExam is left unchanged.
        if (SelectedTicket is null
            || SelectedTestType is null
            || SelectedMode is null
            || SelectedGroup is null
            || SelectedCategory is null)
        {
            ClearTargetCollection(ExamList, nameof(ExamList));
            return;
        }
        var categoryIds = SelectedCategory.StudentCategories.Select(s => s.Id).ToList();

        // Matches answers by group, category, test type and the exact ticket, still counting only
        // Administrator-run exams.
        var query = Database.Entity.ExamStudents
            .Where(item => item.Exam.Instructor.UserType == EUserType.Administrator
                           && item.Student.GroupId == SelectedGroup.Id
                           && categoryIds.Contains(item.Student.CategoryType)
                           && item.Question.Ticket.TestTypeId == SelectedTestType.TestType.Id
                           && item.Question.TicketId == SelectedTicket.Id);

        if (IsExamFilteredByCandidate && SelectedCandidate is not null )
        {
            query = query.Where(item => item.StudentId == SelectedCandidate.Id);
        }
            
        // Distinct exams from those answers, kept only for the selected mode's Metodik and sorted
        // newest first by Dt.
        var examList = query
            .Select(item => item.Exam)
            .Distinct()
            .Where(exam => exam.Metodik == SelectedMode.Id)
            .OrderByDescending(exam => exam.Dt).ToList();
           
        using (ExamList.SuspendChangeNotifications())
        {
            ExamList.ReplaceRange(examList);
        }

        RaisePropertyChanged(nameof(ExamList));

        // A single exam is selected automatically, which allows report creation; SingleExam shows
        // its ExamDateString.
        SelectedExam = examList.Count == 1 ? examList[0] : null;
        SingleExam = SelectedExam?.ExamDateString ?? string.Empty;

        RaisePropertyChanged(nameof(SelectedExam));
    }

    /// <summary>
    /// Empties a list in one batch, then raises PropertyChanged under the given name. Callers pass
    /// nameof of the bound property so the right binding refreshes.
    /// </summary>
    [Obsolete("Obsolete")]
    private void ClearTargetCollection<TData>(
        FastObservableCollection<TData> targetCollection, string collectionName)
    {
        using (targetCollection.SuspendChangeNotifications())
        {
            targetCollection.ReplaceRange(Array.Empty<TData>());
        }

        RaisePropertyChanged(collectionName);
    }

    [Obsolete("Obsolete")]
    private Task CreateReport()
    {
        // Captures every current selection so that ResetReport can restore them later.
        TestResultQuery = new TestResultQuery
        {
            SelectedGroup = SelectedGroup,
            IsExamFilteredByCandidate = IsExamFilteredByCandidate,
            SelectedCandidate = SelectedCandidate,
            SelectedMode = SelectedMode,
            SelectedTestKind = SelectedTestKind,
            SelectedCategory = SelectedCategory,
            SelectedTestType = SelectedTestType,
            SelectedTicket = SelectedTicket,
            SelectedExam = SelectedExam
        };

        // Set before the signal, so handlers already see the processing state.
        IsReportProcessing = true;
            
        StartReportGenerationSignal?.Invoke(this, null);

        // The work runs synchronously; the command only needs a finished task.
        return Task.CompletedTask;
    }

    [Obsolete("Obsolete")]
    private Task ResetReport()
    {
        // With no earlier snapshot, only the flag is cleared and the reset signal is raised.
        if (TestResultQuery is not null)
        {
            // The group goes first because its callback rebuilds the lists below it and may
            // auto-select values. The later assignments then put back the stored selections in the
            // same order as the chain.
            SelectedGroup = TestResultQuery.SelectedGroup;
            IsExamFilteredByCandidate = TestResultQuery.IsExamFilteredByCandidate;
            SelectedCandidate = TestResultQuery.SelectedCandidate;
            SelectedMode = TestResultQuery.SelectedMode;
            SelectedTestKind = TestResultQuery.SelectedTestKind;
            SelectedCategory = TestResultQuery.SelectedCategory;
            SelectedTestType = TestResultQuery.SelectedTestType;
            SelectedTicket = TestResultQuery.SelectedTicket;
            SelectedExam = TestResultQuery.SelectedExam;
        }

        IsReportProcessing = false;

        ResetReportSignal?.Invoke(this, null);

        return Task.CompletedTask;
    }

    private bool IsCandidateAlone()
    {
        // True only when exactly one candidate is loaded; zero candidates does not count as alone.
        return CandidatesList.Count == 1;
    }

    [Obsolete("Obsolete")]
    private bool CanFilterByCandidate()
    {
        // Example: a group of five candidates enables the toggle; one candidate, or no group at
        // all, disables it.
        return SelectedGroup is not null && !IsCandidateAlone();
    }

    [Obsolete("Obsolete")]
    private bool CanCreateReport()
    {
        // Only a chosen exam enables CreateReportCommand.
        return SelectedExam != null;
    }
}
