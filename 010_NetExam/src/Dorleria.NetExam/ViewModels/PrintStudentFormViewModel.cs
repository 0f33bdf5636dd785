/*
 * Drives a per-student report screen: a child filter view model picks a test for the selected
 * student, and commands load that test's archived exam data into a StudentReportViewModel or
 * export the report being shown. The constructor sorts the student list by name, creates the
 * filter for the given student and registers it as a child view model. Each change of
 * SelectedStudent pushes the new id into the filter and discards any open report. ShowReport gets
 * the archive, exam students and exam from the injected services before building the report, while
 * ExportReport works only on the report held in StudentReportViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedNetExam;
using SharedNetExam.Legacy;
using Catel;
using Catel.Data;
using Catel.IoC;
using Catel.Collections;
using Catel.MVVM;
using Dorleria.NetExam.Service;
using Dorleria.Toolkit.Localization;
using Dorleria.NetExam.Common;
using NLog;
using NetExam.DataAccess.DB.Entities;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.ViewModels
{
    public class PrintStudentFormViewModel : ViewModelBase
    {
        #region Fields

        private static readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Service stuff
        /// </summary>
        private readonly IExamStudentService m_examStudentService;
        private readonly IExamService m_examService;
        private readonly IReportExporter m_reportExporter;
        private readonly IProgressFormService m_progressFormService;
        private readonly IMsgWindowService m_msgWindowService;
        private readonly ILocalizationService m_localizationService;
        private readonly IExamStudentGimsService m_examStudentGimsService;
        /// <summary>
        /// Each command is created on the first read of its property and reused after that.
        /// </summary>
        private Catel.MVVM.Command m_showReportCommand;
        private Catel.MVVM.Command m_showReportAndCloseFilterPanelCommand;
        private Catel.MVVM.Command m_exportReportCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every service field null; the design-time subclasses are built through this
        /// constructor.
        /// </summary>
        protected PrintStudentFormViewModel() : base() { }

        public PrintStudentFormViewModel(Student student, IList<Student> students,
                                IExamStudentService examStudentService, 
                                IExamService examService, IReportExporter reportExporter,
                                IProgressFormService progressFormService, IMsgWindowService msgWindowService,
                                ILocalizationService localizationService,
                                IExamStudentGimsService examStudentGimsService)
            : base()
        {
            // services
            m_examStudentService = examStudentService;
            m_examService = examService;
            m_reportExporter = reportExporter;
            m_progressFormService = progressFormService;
            m_msgWindowService = msgWindowService;
            m_localizationService = localizationService;
            m_examStudentGimsService = examStudentGimsService;
            //
            StudentsCollection = new FastObservableCollection<Student>(students.OrderBy(s=>s.Name));
            // Assigned before the filter exists, so the property callback sees a null filter here
            // and only clears a report that is still empty.
            SelectedStudent = student;
            // The filter starts with the id of the first selected student; later changes reach it
            // through the SelectedStudent callback.
            PrintStudentFormFilterViewModel = TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<PrintStudentFormFilterViewModel>(SelectedStudent.Id);
            //
            InvalidateCommandsOnPropertyChanged = true;
            //
            ((IRelationalViewModel)this).RegisterChildViewModel(PrintStudentFormFilterViewModel);
        }

        #endregion

        #region Properties

        /// <summary>Register the SelectedStudent property so it is known in the class.</summary>
        public static readonly PropertyData SelectedStudentProperty = RegisterProperty("SelectedStudent", typeof(Student), null,
            (sender, args) => 
            {
                // The registered callback is static, so the instance is taken from sender, and any
                // other sender is ignored.
                var vm = sender as PrintStudentFormViewModel;

                if (vm == null)
                    return;

                // Null during construction, because SelectedStudent is assigned before the filter
                // view model is created.
                if (vm.PrintStudentFormFilterViewModel != null)
                    vm.PrintStudentFormFilterViewModel.StudentId = vm.SelectedStudent.Id;

                // A shown report belongs to the previous student, so it is closed and cleared.
                vm.HideStudentReport();
            });
        public Student SelectedStudent
        {
            get { return GetValue<Student>(SelectedStudentProperty); }
            set { SetValue(SelectedStudentProperty, value); }
        }

        /// <summary>Register the StudentsCollection property so it is known in the class.</summary>
        public static readonly PropertyData StudentsCollectionProperty = RegisterProperty("StudentsCollection", typeof(FastObservableCollection<Student>));
        public FastObservableCollection<Student> StudentsCollection
        {
            get { return GetValue<FastObservableCollection<Student>>(StudentsCollectionProperty); }
            set { SetValue(StudentsCollectionProperty, value); }
        }

        /// <summary>Register the PrintStudentFormFilterViewModel property so it is known in the class.</summary>
        public static readonly PropertyData PrintStudentFormFilterViewModelProperty = RegisterProperty("PrintStudentFormFilterViewModel", typeof(PrintStudentFormFilterViewModel));
        public PrintStudentFormFilterViewModel PrintStudentFormFilterViewModel
        {
            get { return GetValue<PrintStudentFormFilterViewModel>(PrintStudentFormFilterViewModelProperty); }
            set { SetValue(PrintStudentFormFilterViewModelProperty, value); }
        }

        /// <summary>Register the StudentReportViewModel property so it is known in the class.</summary>
        public static readonly PropertyData StudentReportViewModelProperty = RegisterProperty("StudentReportViewModel", typeof(StudentReportViewModel));
        public StudentReportViewModel StudentReportViewModel
        {
            get { return GetValue<StudentReportViewModel>(StudentReportViewModelProperty); }
            set { SetValue(StudentReportViewModelProperty, value); }
        }

        #endregion

        #region Commands


        #region ShowReportCommand

        /// <summary>
        /// Gets the ShowReportCommand command.
        /// </summary>
        public Catel.MVVM.Command ShowReportCommand
        {
            get { return m_showReportCommand ?? (m_showReportCommand = new Catel.MVVM.Command(ShowReport, CanShowReport)); }
        }

        /// <summary>
        /// Method to invoke when the ShowReportCommand command is executed.
        /// </summary>
        private void ShowReport()
        {
            Logger.Info("Показать отчет");

            // Both lookups use the archive id of the test chosen in the filter; CanShowReport
            // ensures that a test is chosen and that its id is not Guid.Empty.
            var examArchive = m_examService.GetExamArchiveById(PrintStudentFormFilterViewModel.SelectedTest.ExamArchiveId);

            var examStudentsGims = m_examStudentGimsService.GetExamStudentsGimsByExamArchiveId(PrintStudentFormFilterViewModel.SelectedTest.ExamArchiveId);
            // The exam students are those linked to this archive through the ExamStudentGims
            // records, loaded in one call by their ExamStudentId values.
            var examStudents = m_examStudentService.GetExamStudentsByIds(examStudentsGims.Select(s => s.ExamStudentId).ToList()).ToList();

            // The exam supplies Metodik, which selects the test type for the report.
            var exam = m_examService.GetExamById(examArchive.ExamId);

            try
            {
                // The progress window appears only when there are more than 160 exam students;
                // with 160 or fewer the report opens without it.
                if (examStudents.Count > 160)
                {
                    m_msgWindowService.Show(m_localizationService.GetValueOrDefault("TestListControl.RemovingTestPleaseWait", "Пожалуйста, подождите..."),
                        m_localizationService.GetValueOrDefault("TestListControl.ShowReport", "Отображаю тест..."),
                        MsgWindowType.ProgressBar);
                }

                // Metodik is cast to ETestProcedures and mapped to a test type, which is passed to
                // the new report view model together with the student, the archive and the exam
                // students.
                ShowStudentReport(TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<StudentReportViewModel>(TestProcedureUtil.TestProcedureToTestTypeDictionary[(ETestProcedures)exam.Metodik], SelectedStudent, examArchive, examStudents));
            }
            finally
            {
                // Runs even when building the report throws, so a progress window that was shown
                // does not stay open.
                m_msgWindowService.Close();
            }
        }

        /// <summary>
        /// Method to check whether the ShowReportCommand command can be executed.
        /// </summary>
        /// <returns><c>true</c> if the command can be executed; otherwise <c>false</c>.</returns>
        private bool CanShowReport()
        {
            // This check also guards ShowReportAndCloseFilterPanel.
            return PrintStudentFormFilterViewModel.SelectedTest != null && PrintStudentFormFilterViewModel.SelectedTest.ExamArchiveId != Guid.Empty;
        }

        #endregion

        #region ShowReportAndCloseFilterPanelCommand

        /// <summary>
        /// Gets the ShowReportAndCloseFilterPanelCommand command.
        /// </summary>
        public Catel.MVVM.Command ShowReportAndCloseFilterPanelCommand
        {
            get { return m_showReportAndCloseFilterPanelCommand ?? (m_showReportAndCloseFilterPanelCommand = new Catel.MVVM.Command(ShowReportAndCloseFilterPanel, CanShowReportAndCloseFilterPanel)); }
        }

        /// <summary>
        /// Method to invoke when the ShowReportAndCloseFilterPanelCommand command is executed.
        /// </summary>
        private void ShowReportAndCloseFilterPanel()
        {
            // Hides the filter panel first and then builds the report exactly as ShowReport does.
            PrintStudentFormFilterViewModel.HideCommand.Execute();

            ShowReport();
        }

        /// <summary>
        /// Method to check whether the ShowReportAndCloseFilterPanelCommand command can be executed.
        /// </summary>
        /// <returns><c>true</c> if the command can be executed; otherwise <c>false</c>.</returns>
        private bool CanShowReportAndCloseFilterPanel()
        {
            return CanShowReport();
        }

        #endregion

        #region ExportReportCommand

        /// <summary>
        /// Gets the ExportReportCommand command.
        /// </summary>
        public Catel.MVVM.Command ExportReportCommand
        {
            get { return m_exportReportCommand ?? (m_exportReportCommand = new Catel.MVVM.Command(ExportReport, CanExportReport)); }
        }

        /// <summary>
        /// Method to invoke when the ExportReportCommand command is executed.
        /// </summary>
        private void ExportReport()
        {
            Logger.Info("ExportReport");
            // Unlike ShowReport, the export always shows the progress window, whatever its size.
            m_msgWindowService.Show(m_localizationService.GetValueOrDefault("TestListControl.RemovingTestPleaseWait", "Пожалуйста, подождите..."),
                m_localizationService.GetValueOrDefault("TestListControl.ExportReport", "Экспортирую тест..."),
                MsgWindowType.ProgressBar);

            try
            {
                // Exports the archive, student and testing blocks held by the report view model
                // currently shown.
                m_reportExporter.ExportToExcel(StudentReportViewModel.ExamArchive, StudentReportViewModel.Student, StudentReportViewModel.TestingBlocks);
            }
            catch (Exception excepton)
            {
                Logger.Error(excepton);

                try
                {
                    // Fallback used when the Excel export throws; a failure here is only logged,
                    // so the command never passes an exception on to its caller.
                    m_reportExporter.ExportToWordpad(StudentReportViewModel.ExamArchive, StudentReportViewModel.Student, StudentReportViewModel.TestingBlocks);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            finally
            {
                m_msgWindowService.Close();
            }
        }

        /// <summary>
        /// Method to check whether the ExportReportCommand command can be executed.
        /// </summary>
        /// <returns><c>true</c> if the command can be executed; otherwise <c>false</c>.</returns>
        private bool CanExportReport()
        {
            // Requires a shown report and an exporter that is present and not already exporting;
            // the exporter is null for view models built with the design-time constructor.
            return StudentReportViewModel != null && m_reportExporter != null && !m_reportExporter.IsExporting;
        }

        #endregion

        #endregion

        #region Methods


        /// <summary>
        /// Closes the previous report view model before replacing it, so only one report is held at
        /// a time.
        /// </summary>
        private void ShowStudentReport(StudentReportViewModel studentReportViewModel)
        {
            if (StudentReportViewModel != null)
            {
                StudentReportViewModel.CloseViewModelAsync(true);
            }

            StudentReportViewModel = studentReportViewModel;
            // Throws when a null report was passed, after the property has already been set to
            // null.
            Argument.IsNotNull(() => StudentReportViewModel);
        }

        /// <summary>
        /// Called from the SelectedStudent callback; it leaves StudentReportViewModel null, which
        /// disables ExportReport.
        /// </summary>
        private void HideStudentReport()
        {
            if (StudentReportViewModel != null)
            {
                StudentReportViewModel.CloseViewModelAsync(true);
            }
            StudentReportViewModel = null;
        }

        #endregion
    }
}
