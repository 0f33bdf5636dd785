namespace Dorleria.NetExam.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Catel.Collections;
    using Catel.Data;
    using Catel.MVVM;
    using global::NetExam.DataAccess.DB.Entities;
    using DB.Entities;
    using TestType = Models.TestSettingsBase.TestType;
    using NLog;
    using Service;
    using SharedNetExam;
    using SharedNetExam.Legacy;
    using Toolkit;
    using Toolkit.Localization;

    /// <summary>
    /// Представляющий фильтр по тестам ViewModels
    /// </summary>
    public class PrintStudentFormFilterViewModel : ViewModelBase
    {
        /// <summary>
        /// Private field for IExamService.
        /// </summary>
        private readonly IExamService m_examService;

        /// <summary>
        /// Private field for IInstructorService.
        /// </summary>
        private readonly IInstructorService m_instructorService;

        /// <summary>
        /// Private field for IExamStudentService.
        /// </summary>
        private readonly IExamStudentService m_examStudentService;

        /// <summary>
        /// Private field for IExamStudentGimsService.
        /// </summary>
        private readonly IExamStudentGimsService m_examStudentGimsService;

        /// <summary>
        /// Private field for IGimsCatalogizer.
        /// </summary>
        private readonly IGimsCatalogizer m_gimsCatalogizer;

        /// <summary>
        /// Private field for ILocalizationService.
        /// </summary>
        private readonly ILocalizationService m_localizationService;

        /// <summary>
        /// Logger instance.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Register the StudentId property so it is known in the class.
        /// </summary>
        public static readonly PropertyData StudentIdProperty = RegisterProperty<Guid>("StudentId", typeof(Guid), Guid.Empty, (sender, args) =>
        {
            // The callback is static; the instance is recovered from the sender and other senders
            // are ignored.
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.OnStudentChanged();
        }, true, true, true);

        /// <summary>
        /// Register the BeginDate property so it is known in the class.
        /// </summary>
        public static readonly PropertyData BeginDateProperty = RegisterProperty(nameof(BeginDate), typeof(DateTime), null,
            (sender, args) =>
            {
                var viewModel = sender as PrintStudentFormFilterViewModel;
                if (viewModel == null)
                {
                    return;
                }

                // Both date bounds share one handler, so changing either reapplies all filters.
                viewModel.OnDateChanged();
            }, true, true, true);

        /// <summary>
        /// Register the EndDate property so it is known in the class.
        /// </summary>
        public static readonly PropertyData EndDateProperty = RegisterProperty(nameof(EndDate), typeof(DateTime), null,
            (sender, args) =>
            {
                var viewModel = sender as PrintStudentFormFilterViewModel;
                if (viewModel == null)
                {
                    return;
                }

                viewModel.OnDateChanged();
            }, true, true, true);

        /// <summary>
        /// Register the IsExpanded property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsExpandedProperty = RegisterProperty<bool>(nameof(IsExpanded), typeof(bool), false);

        /// <summary>
        /// Register the TestList property so it is known in the class.
        /// </summary>
        public static readonly PropertyData TestListProperty = RegisterProperty(nameof(TestList), typeof(FastObservableCollection<TestTreeItemViewModel>), () => new FastObservableCollection<TestTreeItemViewModel>());

        /// <summary>
        /// Register the SelectedTest property so it is known in the class.
        /// </summary>
        public static readonly PropertyData SelectedTestProperty = RegisterProperty(nameof(SelectedTest), typeof(TestTreeItemViewModel));

        /// <summary>
        /// Register the IsShipTypeChecked property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsShipTypeCheckedProperty = RegisterProperty(nameof(IsShipTypeChecked), typeof(bool), () => true, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Cascades to the four subsection flags; each of them rebuilds the tree through its
            // own callback, so no extra rebuild is made here.
            viewModel.IsMMCChecked 
                = viewModel.IsMPCChecked 
                = viewModel.IsGChecked
                = viewModel.IsCOKChecked
                = (bool)args.NewValue;
        }, true, true, true);

        /// <summary>
        /// Register the IsMMC property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsMMCProperty = RegisterProperty(nameof(IsMMCChecked), typeof(bool), () => true, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Each subsection flag records its state under the same name passed to
            // GetSubsectionIdsByName, then reapplies the filters.
            viewModel.SubsectionsDictionary["ММС"] = (bool) args.NewValue;

            viewModel.OnTestTypeChanged();
        },
        true, true, true);

        /// <summary>
        /// Register the IsMPC property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsMPCProperty = RegisterProperty(nameof(IsMPCChecked), typeof(bool), () => true, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SubsectionsDictionary["МПС"] = (bool)args.NewValue;

            viewModel.OnTestTypeChanged();
        },
        true, true, true);

        /// <summary>
        /// Keyed by subsection name; written by each subsection flag callback.
        /// </summary>
        public IDictionary<string, bool> SubsectionsDictionary = new Dictionary<string, bool>();

        /// <summary>
        /// Register the IsG property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsGProperty = RegisterProperty(nameof(IsGChecked), typeof(bool), () => true, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SubsectionsDictionary["Г"] = (bool)args.NewValue;

            viewModel.OnTestTypeChanged();
        },
        true, true, true);

        /// <summary>
        /// Register the IsCOK property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsCOKProperty = RegisterProperty(nameof(IsCOKChecked), typeof(bool), () => true, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SubsectionsDictionary["СОК"] = (bool)args.NewValue;

            viewModel.OnTestTypeChanged();
        },
        true, true, true);

        /// <summary>
        /// Register the IsRegionType property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsRegionTypeCheckedProperty = RegisterProperty(nameof(IsRegionTypeChecked), typeof(bool), true, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Cascades to the four region flags, each of which rebuilds the tree, then rebuilds
            // once more.
            viewModel.IsBBPChecked
                = viewModel.IsBPChecked
                = viewModel.IsMPChecked
                = viewModel.IsMTChecked
                = (bool)args.NewValue;

            viewModel.OnTestTypeChanged();
        }, true, true, true);

        /// <summary>
        /// Register the IsBBP property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsBBPProperty = RegisterProperty(nameof(IsBBPChecked), typeof(bool), () => true, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SubsectionsDictionary["ВВП"] = (bool)args.NewValue;

            viewModel.OnTestTypeChanged();
        },
        true, true, true);

        /// <summary>
        /// Register the IsVP property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsVPProperty = RegisterProperty(
            nameof(IsBPChecked), typeof(bool), () => true,
            (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SubsectionsDictionary["ВП"] = (bool)args.NewValue;

            viewModel.OnTestTypeChanged();
        },
        true, true, true);

        /// <summary>
        /// Register the IsMP property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsMPProperty = RegisterProperty(nameof(IsMPChecked), typeof(bool), () => true, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SubsectionsDictionary["МП"] = (bool)args.NewValue;

            viewModel.OnTestTypeChanged();
        },
        true, true, true);

        /// <summary>
        /// Register the IsMT property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsMTProperty = RegisterProperty(nameof(IsMTChecked), typeof(bool), () => true, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SubsectionsDictionary["МТ"] = (bool) args.NewValue;

            viewModel.OnTestTypeChanged();
        },
        true, true, true);

        /// <summary>
        /// Register the IsMTVisible property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsMTVisibleProperty = RegisterProperty(nameof(IsMTVisible), typeof(bool), () => true);

        /// <summary>
        /// Keyed by test type caption; written by each methodik flag callback.
        /// </summary>
        public IDictionary<string, bool> TestTypesDictionary = new Dictionary<string, bool>();

        /// <summary>
        /// Register the IsTopic property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsTopicCheckedProperty = RegisterProperty(nameof(IsTopicChecked), typeof(bool), false, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Records the flag under its caption and reapplies the filters.
            viewModel.TestTypesDictionary["По темам"] = (bool) args.NewValue;

            viewModel.OnMethodikChanged();
        },
        true, true, true);

        /// <summary>
        /// Register the IsUserTickets property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsUserTicketsCheckedProperty = RegisterProperty(nameof(IsUserTicketsChecked), typeof(bool), false, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.TestTypesDictionary["Мои тесты"] = (bool) args.NewValue;

            viewModel.OnMethodikChanged();
        },
        true, true, true);

        /// <summary>
        /// Register the IsTicketsType property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsTicketsCheckedProperty = RegisterProperty(nameof(IsTicketsChecked), typeof(bool), false, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.TestTypesDictionary["По билетам"] = (bool) args.NewValue;

            viewModel.OnMethodikChanged();
        },
        true, true, true);

        /// <summary>
        /// Register the IsInnerExamType property so it is known in the class.
        /// </summary>
        public static readonly PropertyData IsInnerExamCheckedProperty = RegisterProperty(nameof(IsInnerExamChecked), typeof(bool), false, (sender, args) =>
        {
            var viewModel = sender as PrintStudentFormFilterViewModel;
            if (viewModel == null)
            {
                return;
            }

            // This key is localised, while the other methodik keys are fixed Russian strings.
            viewModel.TestTypesDictionary[viewModel.m_localizationService.GetValueOrDefault("LessonSettings.InnerExamTest", "Внутренний зачёт")] = (bool) args.NewValue;

            viewModel.OnMethodikChanged();
        },
        true, true, true);

        /// <summary>
        /// Private field for flag OnMethodikChanged and OnDateChanged.
        /// </summary>
        private bool m_suspendEvents;

        /// <summary>
        /// Private field for all tests results from database.
        /// </summary>
        private IList<Exam> m_examsList;

        /// <summary>
        /// Private field for all gims tests results from database.
        /// </summary>
        private IList<ExamStudentGims> m_examStudentsGimsList;

        /// <summary>
        /// Private field for all student tests results from database.
        /// </summary>
        private IList<ExamStudent> m_examStudentsList;

        /// <summary>
        /// Private field for test type list.
        /// </summary>
        private List<TestType> m_typesList;

        protected PrintStudentFormFilterViewModel()
        {
            InitializeTypeList();
        }

        /// <summary>
        /// Services are assigned before InitializeTypeList and before StudentId, because both the
        /// type list and the StudentId change callback use them.
        /// </summary>
        public PrintStudentFormFilterViewModel(Guid studentId, IExamService examService, IInstructorService instructorService, IExamStudentService examStudentService, IExamStudentGimsService examStudentGimsService, IGimsCatalogizer gimsCatalogizer, ILocalizationService localizationService)
        {
            m_examService = examService;
            m_instructorService = instructorService;
            m_examStudentService = examStudentService;
            m_examStudentGimsService = examStudentGimsService;
            m_gimsCatalogizer = gimsCatalogizer;
            m_localizationService = localizationService;

            InitializeTypeList();

            // Setting StudentId fires OnStudentChanged, which loads the data and builds the
            // initial tree.
            StudentId = studentId;
        }

        /// <summary>
        /// Инициализация списка видов тестов
        /// </summary>
        private void InitializeTypeList()
        {
            // The order here is the display order of methodik nodes in the tree; each name is
            // localised with a Russian fallback.
            m_typesList = new List<TestType>
            {
                new TestType
                {
                    Name = m_localizationService.GetValueOrDefault("PrintStudentFormFilterViewModel.ThemesTest", "По темам"),
                    Type = ETestTypes.Themes
                },
                new TestType
                {
                    Name = m_localizationService.GetValueOrDefault("PrintStudentFormFilterViewModel.CustomTest", "Мои тесты"),
                    Type = ETestTypes.Custom
                },
                new TestType
                {
                    Name = m_localizationService.GetValueOrDefault("PrintStudentFormFilterViewModel.TicketTest", "По билетам"),
                    Type = ETestTypes.Ticket
                },
                new TestType
                {
                    Name = m_localizationService.GetValueOrDefault("PrintStudentFormFilterViewModel.InnerExamTest", "Внутренний зачёт"),
                    Type = ETestTypes.InnerExam
                }
            };
        }

        /// <summary>
        /// Method to invoke when StudentIdProperty property has been changed.
        /// </summary>
        private void OnStudentChanged()
        {
            Logger.Debug("OnStudentChanged");

            // Raised while every filter below is reassigned, so OnUpdateTree returns early instead
            // of rebuilding the tree once per property change; the full tree is built once by
            // CreateTestTreeItems from the unfiltered lists.
            m_suspendEvents = true;

            // Only exams belonging to the current user are considered; the student's results are
            // then narrowed to those exams.
            var examIds = m_examService.GetExamsByUserId(m_instructorService.GetCurrentUser().Id)
                .Select(exam => exam.Id)
                .ToList();

            m_examStudentsList = m_examStudentService
                .GetExamStudentsByExamIdsAndStudentIds(examIds, new[] { StudentId })
                .ToList();

            // Sorted by date so the first and last entries give the earliest and latest exam for
            // the date range.
            m_examsList = m_examService
                .GetExamsByIds(
                    m_examStudentsList
                        .Select(es => es.ExamId)
                        .Distinct())
                .OrderBy(o => o.Dt)
                .ToList();

            // Rows sharing subsection and archive id collapse to one, so each subsection appears
            // once per archived exam in the leaf captions.
            m_examStudentsGimsList = m_examStudentGimsService
                .GetExamStudentsGimsByExamIdsAndStudentIds(m_examsList.Select(e => e.Id), new[] { StudentId })
                .Distinct(new LambdaComparer<ExamStudentGims>((x, y) => x.SubsectionId == y.SubsectionId && x.ExamArchiveId == y.ExamArchiveId))
                .ToList();

            CreateTestTreeItems(m_examsList, m_examStudentsGimsList, m_examStudentsList);

            // With no exams the date range keeps its previous values.
            if (m_examsList.Count > 0)
            {
                BeginDate = m_examsList.First().Dt;
                EndDate = m_examsList.Last().Dt;
            }
            // A methodik flag starts checked only if the student has at least one exam of that
            // kind.
            IsTopicChecked = m_examsList.Any(e => e.Metodik == (int)ETestProcedures.TopicTest);
            IsUserTicketsChecked = m_examsList.Any(e => e.Metodik == (int)ETestProcedures.TestByUserTests);
            // Both ticket procedures share one flag; OnUpdateTree excludes the same pair when it
            // is unchecked.
            IsTicketsChecked = m_examsList.Any(e => e.Metodik == (int)ETestProcedures.TestByTickets || e.Metodik == (int)ETestProcedures.TestByTicketsWithoutManualCheck);
            // Both inner exam procedures share one flag, matching the pair excluded in
            // OnUpdateTree.
            IsInnerExamChecked = m_examsList.Any(e => e.Metodik == (int)ETestProcedures.InnerExamByTestSet || e.Metodik == (int)ETestProcedures.InnerExamByTestSetWithoutManualCheck);

            var availableSubsectionIds = m_examStudentsGimsList
                .Select(s => s.SubsectionId)
                .Distinct()
                .ToLookup(d => d);

            // A null result from the catalogue leaves the flag unchecked; otherwise it is checked
            // only when one of the student's GIMS rows falls in that subsection.
            var subsections = m_gimsCatalogizer.GetSubsectionIdsByName("ММС");
            IsMMCChecked = subsections != null && availableSubsectionIds.Any(s => subsections.Contains(s.Key));

            subsections = m_gimsCatalogizer.GetSubsectionIdsByName("МПС");
            IsMPCChecked = subsections != null && availableSubsectionIds.Any(s => subsections.Contains(s.Key));

            subsections = m_gimsCatalogizer.GetSubsectionIdsByName("Г");
            IsGChecked = subsections != null && availableSubsectionIds.Any(s => subsections.Contains(s.Key));

            subsections = m_gimsCatalogizer.GetSubsectionIdsByName("СОК");
            IsCOKChecked = subsections != null && availableSubsectionIds.Any(s => subsections.Contains(s.Key));

            subsections = m_gimsCatalogizer.GetSubsectionIdsByName("ВВП");
            IsBBPChecked = subsections != null && availableSubsectionIds.Any(s => subsections.Contains(s.Key));

            subsections = m_gimsCatalogizer.GetSubsectionIdsByName("ВП");
            IsBPChecked = subsections != null && availableSubsectionIds.Any(s => subsections.Contains(s.Key));

            subsections = m_gimsCatalogizer.GetSubsectionIdsByName("МП");
            IsMPChecked = subsections != null && availableSubsectionIds.Any(s => subsections.Contains(s.Key));

            subsections = m_gimsCatalogizer.GetSubsectionIdsByName("МТ");
            // The MT section sets visibility rather than IsMTChecked, so IsMTChecked keeps its
            // current value.
            IsMTVisible = subsections != null && availableSubsectionIds.Any(s => subsections.Contains(s.Key));

            // From here on each filter change rebuilds the tree through OnUpdateTree.
            m_suspendEvents = false;
        }

        /// <summary>
        /// Создание структуры тестов
        /// </summary>
        /// <param name="exams">Тесты, разрешённые для передачи</param>
        /// <param name="examStudentGims">ГИМС часть</param>
        /// <param name="examStudents">Результаты тестов</param>
        private void CreateTestTreeItems
            (IEnumerable<Exam> exams,
            IEnumerable<ExamStudentGims> examStudentGims,
            IEnumerable<ExamStudent> examStudents)
        {
            // The order of m_typesList decides the order of methodik nodes under each date.
            List<ETestTypes> testTypeOrderedList = m_typesList.Select(t => t.Type).ToList();

            using (TestList.SuspendChangeNotifications())
            {
                // Notifications are suspended so the view sees the whole replacement as one change
                // rather than one per item.
                TestList.ReplaceRange(new FastObservableCollection<TestTreeItemViewModel>
                (exams
                    .OrderBy(o => o.Dt)
                    .GroupBy(g => g.Dt.ToShortDateString())
                    .Select(groupingExams =>
                    {
                        var methodiks = groupingExams.AsEnumerable()
                            .GroupBy(a => a.Metodik)
                            .OrderBy(o => testTypeOrderedList.IndexOf(TestProcedureUtil.TestProcedureToTestTypeDictionary[(ETestProcedures)o.Key]))
                            .Select(s => s.Key);

                        return CreateTestTreeCaptionDataItem(groupingExams, methodiks, examStudentGims, examStudents);
                    })));
            }
        }

        /// <summary>
        /// Method to invoke when BeginDateProperty or EndDateProperty properties have been changed.
        /// </summary>
        private void OnDateChanged()
        {
            Logger.Debug("OnDateChanged");

            OnUpdateTree();
        }

        /// <summary>
        /// Create test tree item that will later be viewed in the tree control.
        /// </summary>
        /// <param name="groupingExamsOrderedByDt">Test/exam.</param>
        /// <param name="methodiks">Тип теста</param>
        /// <param name="examStudentGims">ГИМС часть</param>
        /// <param name="examStudents">Результаты тестов</param>
        private TestTreeItemViewModel CreateTestTreeCaptionDataItem(IGrouping<string, Exam> groupingExamsOrderedByDt, IEnumerable<int> methodiks, IEnumerable<ExamStudentGims> examStudentGims, IEnumerable<ExamStudent> examStudents)
        {
            // Date node whose children are one node per methodik, each given only that day's exams
            // of that methodik.
            return new TestTreeItemViewModel
                (groupingExamsOrderedByDt.Key,
                methodiks.Select(methodik =>
                    CreateTestTreeCaptionMethodikItem((ETestProcedures) methodik,
                    groupingExamsOrderedByDt
                        .Where(e => e.Metodik == methodik)
                        .Select(e => e.Id),
                    examStudentGims,
                    examStudents)
                ));
        }

        /// <summary>
        /// Method to invoke when TestTypeProperty has been changed.
        /// </summary>
        private void OnMethodikChanged()
        {
            Logger.Debug("OnMethodikChanged");

            OnUpdateTree();
        }

        /// <summary>
        /// Правила отображения тестов
        /// </summary>
        private void OnUpdateTree()
        {
            // Set only by OnStudentChanged while it loads data and presets the filters; any change
            // made during that window does not rebuild the tree.
            if (m_suspendEvents)
            {
                return;
            }

            Logger.Debug("OnUpdateTree");

            // Deferred query: BeginDate and EndDate are read when the list is materialised below,
            // after the methodik filters are chained on.
            IEnumerable<Exam> testsFiltered = m_examsList
                .Where(w => w.Dt >= BeginDate && w.Dt <= EndDate);

            #region Вид теста

            if (!IsTopicChecked)
            {
                testsFiltered = testsFiltered
                    .Where(w => w.Metodik != (int)ETestProcedures.TopicTest);
            }

            if (!IsUserTicketsChecked)
            {
                testsFiltered = testsFiltered
                    .Where(w => w.Metodik != (int)ETestProcedures.TestByUserTests);
            }

            if (!IsTicketsChecked)
            {
                testsFiltered = testsFiltered
                    .Where(w => w.Metodik != (int)ETestProcedures.TestByTicketsWithoutManualCheck && w.Metodik != (int)ETestProcedures.TestByTickets);
            }

            if (!IsInnerExamChecked)
            {
                testsFiltered = testsFiltered
                    .Where(w => w.Metodik != (int)ETestProcedures.InnerExamByTestSetWithoutManualCheck && w.Metodik != (int)ETestProcedures.InnerExamByTestSet);
            }

            // Materialised once so the date and methodik conditions are not re-evaluated on each
            // later pass.
            var testsFilteredIds = testsFiltered.ToList();

            #endregion

            // Rows lacking a subsection or archive id are dropped, and rows repeating the same
            // subsection and archive pair are kept once.
            IEnumerable<ExamStudentGims> examStudentGimsFiltered = m_examStudentsGimsList
                .Where(exam => exam.SubsectionId != Guid.Empty && exam.ExamArchiveId != Guid.Empty)
                .Distinct(new LambdaComparer<ExamStudentGims>((x, y) => x.SubsectionId == y.SubsectionId && x.ExamArchiveId == y.ExamArchiveId));

            #region Раздел

            // Each unchecked subsection removes GIMS rows whose subsection belongs to that name in
            // the catalogue; checked ones add no condition.
            if (!IsMMCChecked)
            {
                examStudentGimsFiltered = examStudentGimsFiltered
                    .Where(w => !m_gimsCatalogizer.GetSubsectionIdsByName("ММС").Contains(w.SubsectionId));
            }

            if (!IsMPCChecked)
            {
                examStudentGimsFiltered = examStudentGimsFiltered
                    .Where(w => !m_gimsCatalogizer.GetSubsectionIdsByName("МПС").Contains(w.SubsectionId));
            }

            if (!IsGChecked)
            {
                examStudentGimsFiltered = examStudentGimsFiltered
                    .Where(w => !m_gimsCatalogizer.GetSubsectionIdsByName("Г").Contains(w.SubsectionId));
            }

            if (!IsCOKChecked)
            {
                examStudentGimsFiltered = examStudentGimsFiltered
                    .Where(w => !m_gimsCatalogizer.GetSubsectionIdsByName("СОК").Contains(w.SubsectionId));
            }

            if (!IsBBPChecked)
            {
                examStudentGimsFiltered = examStudentGimsFiltered
                    .Where(w => !m_gimsCatalogizer.GetSubsectionIdsByName("ВВП").Contains(w.SubsectionId));
            }

            if (!IsBPChecked)
            {
                examStudentGimsFiltered = examStudentGimsFiltered
                    .Where(w => !m_gimsCatalogizer.GetSubsectionIdsByName("ВП").Contains(w.SubsectionId));
            }

            if (!IsMPChecked)
            {
                examStudentGimsFiltered = examStudentGimsFiltered
                    .Where(w => !m_gimsCatalogizer.GetSubsectionIdsByName("МП").Contains(w.SubsectionId));
            }

            if (!IsMTChecked)
            {
                examStudentGimsFiltered = examStudentGimsFiltered
                    .Where(w => !m_gimsCatalogizer.GetSubsectionIdsByName("МТ").Contains(w.SubsectionId));
            }

            // Materialised once; the same list feeds both the exam result lookup and the tree
            // leaves.
            var examStudentGimsFilteredIds = examStudentGimsFiltered
                .ToList();

            #endregion

            #region Раздел

            // An exam result survives only if at least one of its GIMS rows passed the subsection
            // filters, so an exam with no remaining GIMS rows drops out of the tree entirely.
            IEnumerable<Guid> examStudentsFilteredIds = examStudentGimsFilteredIds
                .Select(s => s.ExamStudentId);

            var examStudentsFiltered = m_examStudentsList.Where(es =>
                    examStudentsFilteredIds.Contains(es.Id))
                .ToList();

            #endregion

            IEnumerable<Guid> examFiltered = examStudentsFiltered.Select(s => s.ExamId);

            // Keeps only the exams that passed the date and methodik filters and are referenced by
            // a remaining exam result.
            testsFiltered = testsFilteredIds.Where(w => examFiltered.Contains(w.Id));

            CreateTestTreeItems(testsFiltered, examStudentGimsFilteredIds, examStudentsFiltered);
        }

        /// <summary>
        /// Создание вкладки тестов
        /// </summary>
        /// <param name="testProcedure">Тип теста</param>
        /// <param name="examsOrderedByDt">Результаты прохождения теста</param>
        /// <param name="examStudentGims">ГИМС часть</param>
        /// <param name="examStudents">Результаты тестов</param>
        private TestTreeItemViewModel CreateTestTreeCaptionMethodikItem(ETestProcedures testProcedure, IEnumerable<Guid> examsOrderedByDt,
            IEnumerable<ExamStudentGims> examStudentGims, IEnumerable<ExamStudent> examStudents)
        {
            // Exam results belonging to this methodik's exams on this day.
            var examStudentsByDt = examStudents
                .Where(es => examsOrderedByDt.Contains(es.ExamId))
                .Select(s => s.Id);

            // GIMS rows belonging to those results.
            var examStudentsGimsList = examStudentGims
                .Where(esg => examStudentsByDt.Contains(esg.ExamStudentId));

            // Null if the procedure's type is absent from m_typesList.
            var testName = m_typesList
                .FirstOrDefault(testType => testType.Type == TestProcedureUtil.TestProcedureToTestTypeDictionary[testProcedure])
                ?.Name;

            // One leaf per archived exam; its GIMS rows form the caption.
            var examItems = examStudentsGimsList
                .GroupBy(examStudent => examStudent.ExamArchiveId)
                .Select(examStudentsByExam => CreateTestTreeCaptionTestItem(testProcedure, examStudentsByExam.AsEnumerable()));

            return new TestTreeItemViewModel(testName, examItems);
        }

        /// <summary>
        /// Создание вкладки теста
        /// </summary>
        /// <param name="testProcedure">Тип теста</param>
        /// <param name="examStudentGimsByExam">Результат прохождения теста</param>
        private TestTreeItemViewModel CreateTestTreeCaptionTestItem(ETestProcedures testProcedure, IEnumerable<ExamStudentGims> examStudentGimsByExam)
        {
            // Takes the archive id from the first row with a non-empty one; since callers group by
            // archive id, all rows normally share it.
            IEnumerable<ExamStudentGims> examStudentsGimsByExam = examStudentGimsByExam;

            List<string> namesList = new List<string>();
            Guid examArchiveId = Guid.Empty;
            foreach (ExamStudentGims student in examStudentsGimsByExam)
            {
                if (examArchiveId == Guid.Empty)
                {
                    examArchiveId = student.ExamArchiveId;
                }

                // Rows without a subsection add nothing to the caption.
                if (student.SubsectionId != Guid.Empty)
                {
                    // Each subsection id is resolved to its catalogue name for the caption.
                    namesList.Add(m_gimsCatalogizer.GetSubsectionById(student.SubsectionId).Name);
                }

                // Theme names are added only for topic tests, and only when the row has a theme.
                if (TestProcedureUtil.TestProcedureToTestTypeDictionary[testProcedure] == ETestTypes.Themes)
                {
                    if (student.ThemeId != null)
                    {
                        namesList.Add(m_gimsCatalogizer.GetThemeById(student.ThemeId.Value).Name);
                    }
                }
            }

            // Names keep row order; a subsection S1 with theme T1 followed by S2 with theme T2
            // gives "S1 / T1 / S2 / T2".
            return new TestTreeItemViewModel(string.Join(" / ", namesList), examArchiveId);
        }

        /// <summary>
        /// Method to invoke when TestTypeChanged has been changed.
        /// </summary>
        private void OnTestTypeChanged()
        {
            Logger.Debug("OnTestTypeChanged");

            OnUpdateTree();
        }

        /// <summary>
        /// Gets or sets the Student property value.
        /// </summary>
        public Guid StudentId
        {
            get { return GetValue<Guid>(StudentIdProperty); }
            set { SetValue(StudentIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the BeginDate property value.
        /// </summary>
        public DateTime BeginDate
        {
            get { return GetValue<DateTime>(BeginDateProperty); }
            set
            {
                // Truncated to midnight so the inclusive comparison in OnUpdateTree covers the
                // whole first day; 14:30 on a given day becomes 00:00:00 of that day.
                var date = new DateTime(value.Year, value.Month, value.Day, 0, 0, 0);
                SetValue(BeginDateProperty, date);
            }
        }

        /// <summary>
        /// Gets or sets the EndDate property value.
        /// </summary>
        public DateTime EndDate
        {
            get { return GetValue<DateTime>(EndDateProperty); }
            set
            {
                // Pushed to 23:59:59 so exams taken any time on the last day still pass the
                // filter; 09:15 on a given day becomes 23:59:59 of that day.
                var date = new DateTime(value.Year, value.Month, value.Day, 23, 59, 59);
                SetValue(EndDateProperty, date);
            }
        }

        /// <summary>
        /// Gets or sets the IsExpanded property value.
        /// </summary>
        public bool IsExpanded
        {
            get { return GetValue<bool>(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the TestList property value.
        /// </summary>
        public FastObservableCollection<TestTreeItemViewModel> TestList
        {
            get { return GetValue<FastObservableCollection<TestTreeItemViewModel>>(TestListProperty); }
            set { SetValue(TestListProperty, value); }
        }

        /// <summary>
        /// Gets or sets the SelectedTest property value.
        /// </summary>
        public TestTreeItemViewModel SelectedTest
        {
            get { return GetValue<TestTreeItemViewModel>(SelectedTestProperty); }
            set { SetValue(SelectedTestProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of Ship Type
        /// </summary>
        public bool IsShipTypeChecked
        {
            get { return GetValue<bool>(IsShipTypeCheckedProperty); }
            set { SetValue(IsShipTypeCheckedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of MMC
        /// </summary>
        public bool IsMMCChecked
        {
            get { return GetValue<bool>(IsMMCProperty); }
            set { SetValue(IsMMCProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of MPC
        /// </summary>
        public bool IsMPCChecked
        {
            get { return GetValue<bool>(IsMPCProperty); }
            set { SetValue(IsMPCProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of G
        /// </summary>
        public bool IsGChecked
        {
            get { return GetValue<bool>(IsGProperty); }
            set { SetValue(IsGProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of COK
        /// </summary>
        public bool IsCOKChecked
        {
            get { return GetValue<bool>(IsCOKProperty); }
            set { SetValue(IsCOKProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of Region Type
        /// </summary>
        public bool IsRegionTypeChecked
        {
            get { return GetValue<bool>(IsRegionTypeCheckedProperty); }
            set { SetValue(IsRegionTypeCheckedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of BBP
        /// </summary>
        public bool IsBBPChecked
        {
            get { return GetValue<bool>(IsBBPProperty); }
            set { SetValue(IsBBPProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of BP
        /// </summary>
        public bool IsBPChecked
        {
            get { return GetValue<bool>(IsVPProperty); }
            set { SetValue(IsVPProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of MP
        /// </summary>
        public bool IsMPChecked
        {
            get { return GetValue<bool>(IsMPProperty); }
            set { SetValue(IsMPProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of MT
        /// </summary>
        public bool IsMTChecked
        {
            get { return GetValue<bool>(IsMTProperty); }
            set { SetValue(IsMTProperty, value); }
        }

        /// <summary>
        /// Computed in OnStudentChanged from whether the student has any MT subsection rows.
        /// </summary>
        public bool IsMTVisible
        {
            get { return GetValue<bool>(IsMTVisibleProperty); }
            set { SetValue(IsMTVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of Topic inspect type
        /// </summary>
        public bool IsTopicChecked
        {
            get { return GetValue<bool>(IsTopicCheckedProperty); }
            set { SetValue(IsTopicCheckedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of UserTIckets inspect type
        /// </summary>
        public bool IsUserTicketsChecked
        {
            get { return GetValue<bool>(IsUserTicketsCheckedProperty); }
            set { SetValue(IsUserTicketsCheckedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of Tickets inspect type
        /// </summary>
        public bool IsTicketsChecked
        {
            get { return GetValue<bool>(IsTicketsCheckedProperty); }
            set { SetValue(IsTicketsCheckedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the flag of InnerExam inspect type
        /// </summary>
        public bool IsInnerExamChecked
        {
            get { return GetValue<bool>(IsInnerExamCheckedProperty); }
            set { SetValue(IsInnerExamCheckedProperty, value); }
        }

        /// <summary>
        /// Private field for command ShowCommand.
        /// </summary>
        private Command m_showCommand;

        /// <summary>
        /// Method of command ShowCommand.
        /// </summary>
        public Command ShowCommand => m_showCommand ?? (m_showCommand = new Command(Show));

        /// <summary>
        /// Private field for command HideCommand.
        /// </summary>
        private Command m_hideCommand;

        /// <summary>
        /// Method of command HideCommand.
        /// </summary>
        public Command HideCommand => m_hideCommand ?? (m_hideCommand = new Command(Hide));

        /// <summary>
        /// Раскрыть фильтр
        /// </summary>
        private void Show()
        {
            // Bound through ShowCommand; HideCommand clears the same flag.
            IsExpanded = true;
        }

        /// <summary>
        /// Скрыть фильтр
        /// </summary>
        private void Hide()
        {
            IsExpanded = false;
        }
    }
}
