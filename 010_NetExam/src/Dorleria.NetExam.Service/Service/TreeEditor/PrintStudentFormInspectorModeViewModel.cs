/*
 * Catel view model that selects a student's test type and exam and shows the archive entry for
 * that exam. Property changes cascade through their handlers. A new CurrentStudent refills
 * StudentTestTypes and selects the first; the selected test type rebuilds Exams from the student's
 * exams run by an Administrator and selects the first; the selected exam loads its
 * ExamArchiveEntry into CurrentStudentInfo. The two-argument constructor drives this cascade with
 * a given student and exam, with message boxes silenced.
 */
using Catel.Collections;
using Catel.Data;
using Catel.MVVM;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Student = Dorleria.NetExam.DB.Entities.Student;
using Dorleria.Toolkit.WPF.Localization;
using System.Data.Entity;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.Service;

namespace Dorleria.NetExam.Forms
{
    public class PrintStudentFormInspectorModeViewModel : ViewModelBase
    {
        public static readonly PropertyData CurrentStudentProperty = RegisterProperty(
            "CurrentStudent",
            typeof(Student),
            null, CurrentStudentChangedEventHandler, true);

        public static readonly PropertyData CurrentStudentInfoProperty = RegisterProperty(
            "CurrentStudentInfo",
            typeof(ExamArchiveEntry),
            null, null, true);

        public static readonly PropertyData StudentTestTypesProperty = RegisterProperty(
            "StudentTestTypes",
            typeof(FastObservableCollection<TestType>),
            () => new FastObservableCollection<TestType>());

        public static readonly PropertyData SelectedTestTypeProperty = RegisterProperty(
            "SelectedTestType",
            typeof(TestType),
            null, SelectedTestTypeChangedHandler, true);

        public static readonly PropertyData ExamsProperty = RegisterProperty(
            "Exams",
            typeof(FastObservableCollection<Exam>),
            () => new FastObservableCollection<Exam>());

        public static readonly PropertyData SelectedExamProperty = RegisterProperty(
            "SelectedExam",
            typeof(Exam),
            null, SelectedExamChangedPropertyHandler, true);

        public PrintStudentFormInspectorModeViewModel()
        {

        }

        /// <summary>
        /// While true, an empty exam list shows no message box; only the two-argument constructor
        /// sets it.
        /// </summary>
        private bool _isSilentMode = false;

        public PrintStudentFormInspectorModeViewModel(Student student, Exam exam)
        {
            _isSilentMode = true;
            // Set before CurrentStudent because GetStudentTestTypes returns nothing while
            // SelectedExam is null.
            SelectedExam = exam;
            // Starts the cascade, which ends by selecting the first exam of the first test type by
            // name, not necessarily the given exam.
            CurrentStudent = student;
            // Switches to the test type of the tickets answered in the given exam. For example,
            // with exam A of type X and given exam B of type Y, the cascade chose X and A; this
            // step rebuilds Exams as B alone, if an Administrator ran it, and selects B.
            SelectedTestType = student.ExamStudents
                .Where(item => item.Exam == exam)
                .Select(item => item.Question)
                .Where(item => item != null)
                .Select(item => item.Ticket)
                .Where(item => item != null)
                .Select(item => item.TestType)
                .FirstOrDefault();
            // Restores the given exam in case the cascade selected another, such as when the
            // derived test type was null and Exams was cleared.
            SelectedExam = exam;
            _isSilentMode = false;
        }

        public override string Title
        {
            get
            {
                return "PrintStudentFormInspectorMode view model.";
            }
        }

        public Student CurrentStudent
        {
            get { return GetValue<Student>(CurrentStudentProperty); }
            set { SetValue(CurrentStudentProperty, value); }
        }

        private static void CurrentStudentChangedEventHandler(object sender, AdvancedPropertyChangedEventArgs advancedPropertyChangedEventArgs)
        {
            var model = sender as PrintStudentFormInspectorModeViewModel;

            if (model != null)
            {
                model.UpdateCurrentStudentInfo();
            }
        }

        private IEnumerable<TestType> GetStudentTestTypes()
        {
            if (CurrentStudent == null || SelectedExam == null)
            {
                return Enumerable.Empty<TestType>();
            }

            // Uses all the student's answers, not only the selected exam's, and skips answers
            // without a question or ticket. Test types are deduplicated by reference, then sorted
            // by Name.
            return
                CurrentStudent.ExamStudents.Where(item => item.Question?.Ticket != null).Select(item => item.Question.Ticket.TestType).Distinct().OrderBy(
                    item => item.Name);
        }

        private void UpdateCurrentStudentInfo()
        {

            // Replaces contents in place so bindings keep the same instance; selecting the first
            // item then runs the test-type cascade.
            StudentTestTypes.ReplaceRange(GetStudentTestTypes());
            SelectedTestType = StudentTestTypes.FirstOrDefault();

            // Runs after the cascade to refresh CurrentStudentInfo for whichever exam it left
            // selected.
            UpdateStudentInfo();
        }

       



        private void UpdateStudentInfo()
        {
            if ((CurrentStudent != null) && (SelectedExam != null))
            {
                // First throws if the student has no archive entry for the selected exam, so each
                // listed exam needs one.
                CurrentStudentInfo = CurrentStudent.ExamArchiveEntries.First(f => f.ExamId == SelectedExam.Id);
            }
            else
            {
                CurrentStudentInfo = null;
            }
        }

        private void UpdateSelectedExam()
        {
            SelectedExam = Exams.FirstOrDefault();
        }

        public ExamArchiveEntry CurrentStudentInfo
        {
            get { return GetValue<ExamArchiveEntry>(CurrentStudentInfoProperty); }
            set { SetValue(CurrentStudentInfoProperty, value); }
        }

        public FastObservableCollection<TestType> StudentTestTypes
        {
            get { return GetValue<FastObservableCollection<TestType>>(StudentTestTypesProperty); }
            set { SetValue(StudentTestTypesProperty, value); }
        }

        public TestType SelectedTestType
        {
            get { return GetValue<TestType>(SelectedTestTypeProperty); }
            set { SetValue(SelectedTestTypeProperty, value); }
        }

        private static void SelectedTestTypeChangedHandler(object sender, AdvancedPropertyChangedEventArgs advancedPropertyChangedEventArgs)
        {
            var model = sender as PrintStudentFormInspectorModeViewModel;

            if (model != null)
            {
                model.UpdateExamInfoBySelectedTestType();
            }
        }

        private void UpdateExamInfoBySelectedTestType()
        {

            if (SelectedTestType == null)
            {
                Exams.Clear();
            }
            else
            {
                // Without a student Exams keeps its previous contents, and its first item is still
                // selected below.
                if (CurrentStudent != null)
                {
                    var exams = CurrentStudent.ExamStudents
                        .Where(item => item.Exam.Instructor.UserType == (int)UserType.Administrator)
                        .Where(item => item.Question?.Ticket?.TestTypeId == SelectedTestType.Id)
                        .Select(item => item.Exam).Distinct().ToList();
                    // Unlike StudentTestTypes, a new instance is assigned here, so the Exams
                    // property itself changes.
                    Exams = new FastObservableCollection<Exam>(exams);
                    if (Exams.Count == 0 && !_isSilentMode)
                    {
                        MsgWindow.Show(LocalizationService.Instance.GetValueOrDefault("Common.NoExamsFoundByTestKind",
                                "По выбранному виду тестирования экзамен не проводился"));
                    }
                }
            }
            // Runs in every branch, so an empty Exams leaves SelectedExam null and
            // CurrentStudentInfo cleared.
            UpdateSelectedExam();
        }

        public FastObservableCollection<Exam> Exams
        {
            get { return GetValue<FastObservableCollection<Exam>>(ExamsProperty); }
            set { SetValue(ExamsProperty, value); }
        }

        public Exam SelectedExam
        {
            get { return GetValue<Exam>(SelectedExamProperty); }
            set { SetValue(SelectedExamProperty, value); }
        }

        private static void SelectedExamChangedPropertyHandler(object sender, AdvancedPropertyChangedEventArgs advancedPropertyChangedEventArgs)
        {
            (sender as PrintStudentFormInspectorModeViewModel)?.UpdateStudentInfo();
        }
    }
}
