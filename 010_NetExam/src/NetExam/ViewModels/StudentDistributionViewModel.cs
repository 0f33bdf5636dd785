/*
 * Lets the user choose students from a list, under a limit on how many may be chosen. The
 * constructor wraps each given StudentModel in a StudentViewModel and reads the limit from a
 * callback into TestsCount. The OK command reads the limit again and closes with true only when at
 * least one student is checked and the count is within the limit; otherwise it shows a message and
 * stays open. The select-all and clear-all commands set every row's IsChecked flag, and
 * GetStudents returns the models of the checked rows.
 */
namespace Dorleria.NetExam.ViewModels;

using Common;
using Models;
using System.Collections.Generic;
using System.Linq;
using Catel;
using Catel.Data;
using Catel.MVVM;
using Catel.Collections;
using Catel.IoC;

public class StudentDistributionViewModel : ViewModelBase
{
    public static readonly PropertyData StudentViewModelListProperty = RegisterProperty("StudentViewModelList", typeof(FastObservableCollection<StudentViewModel>));
    public static readonly PropertyData TestsCountProperty = RegisterProperty("TestsCount", typeof(int));

    /// <summary>
    /// Returns the current upper bound on how many students may be selected; it is called rather
    /// than stored so the bound is read fresh when needed.
    /// </summary>
    public delegate int TastCountCallbackHandler();

    private readonly TastCountCallbackHandler _testCount;
    private readonly IMsgWindowService _msgWindowService;

    private Command _distributionOkCommand;
    private Command _distributionCancelCommand;
    private Command _selectAllCommand;
    private Command _unselectAllCommand;

    protected StudentDistributionViewModel() { }

    public StudentDistributionViewModel(IEnumerable<StudentModel> students, TastCountCallbackHandler testCount, IMsgWindowService msgWindowService)
    {
        // In design mode nothing below runs, so the list stays null and the callback is never
        // invoked.
        if(Catel.CatelEnvironment.IsInDesignMode)
        {
            return;
        }

        _testCount = testCount;
        _msgWindowService = msgWindowService;
        // Runs before the list is built and invokes the callback, so testCount must not be null.
        UpdateMaxSelectedCountLabel();

        // The type factory builds each row from the model and its GroupId, keeping the input order
        // of the students.
        StudentViewModelList = new FastObservableCollection<StudentViewModel>(
            students.Select((s) => TypeFactory.Default.CreateInstanceWithParametersAndAutoCompletion<StudentViewModel>(s, s.GroupId)));

        Argument.IsNotNull(() => StudentViewModelList);
    }

    /// <summary>
    /// Gets the title of the view model.
    /// </summary>
    /// <value>The title.</value>
    public override string Title
    {
        get { return "StudentDistribution view model."; }
    }

    public FastObservableCollection<StudentViewModel> StudentViewModelList
    {
        get { return GetValue<FastObservableCollection<StudentViewModel>>(StudentViewModelListProperty); }
        set { SetValue(StudentViewModelListProperty, value); }
    }

    public int TestsCount
    {
        get { return GetValue<int>(TestsCountProperty); }
        set { SetValue(TestsCountProperty, value); }
    }

    #region Distribution OK command

    /// <summary>
    /// Gets the DistributionOkCommand command.
    /// </summary>
    public Command DistributionOkCommand
    {
        get { return _distributionOkCommand ?? (_distributionOkCommand = new Command(DistributionOk)); }
    }

    /// <summary>
    /// Method to invoke when the DistributionOkCommand command is executed.
    /// </summary>
    private void DistributionOk()
    {
        // Re-reads the limit so the check uses the callback's value at the moment of confirmation.
        UpdateMaxSelectedCountLabel();
        if(StudentViewModelList.Any(s => s.IsChecked))
        {
            // Example: with TestsCount 3, four checked rows show the limit message and keep the
            // dialog open, while two checked rows close it with true.
            if(StudentViewModelList.Count(s => s.IsChecked) > TestsCount)
            {
                _msgWindowService.Show(MessageText.LessonSelectStudentMaxCountLimit, "", MsgWindowType.OK);
                return;
            }

            // A true result marks confirmation, after which the caller can take the selection from
            // GetStudents.
            CloseViewModelAsync(true);
        }
        else
        {
            _msgWindowService.Show(MessageText.LessonStudentDestribNoSelect, "", MsgWindowType.OK);
        }
    }

    #endregion

    #region Distribution Cancel command

    /// <summary>
    /// Gets the DistributionCancelCommand command.
    /// </summary>
    public Command DistributionCancelCommand
    {
        get { return _distributionCancelCommand ?? (_distributionCancelCommand = new Command(DistributionCancel)); }
    }

    /// <summary>
    /// Method to invoke when the DistributionCancelCommand command is executed.
    /// </summary>
    private void DistributionCancel()
    {
        // A false result marks cancellation, and the checked flags are left as they were.
        CloseViewModelAsync(false);
    }

    #endregion

    #region SelectAllCommand command

    /// <summary>
    /// Gets the SelectAllCommand command.
    /// </summary>
    public Command SelectAllCommand
    {
        get { return _selectAllCommand ?? (_selectAllCommand = new Command(SelectAll)); }
    }

    /// <summary>
    /// Method to invoke when the SelectAllCommand command is executed.
    /// </summary>
    private void SelectAll()
    {
        StudentViewModelList.ForEach((s) => s.IsChecked = true);
    }

    #endregion

    #region UnselectAll command

    /// <summary>
    /// Gets the UnselectAllCommand command.
    /// </summary>
    public Command UnselectAllCommand
    {
        get { return _unselectAllCommand ?? (_unselectAllCommand = new Command(UnselectAll)); }
    }

    /// <summary>
    /// Method to invoke when the UnselectAllCommand command is executed.
    /// </summary>
    private void UnselectAll()
    {
        StudentViewModelList.ForEach((s) => s.IsChecked = false);
    }

    #endregion

    private void UpdateMaxSelectedCountLabel()
    {
        TestsCount = _testCount();
    }

    public IEnumerable<StudentModel> GetStudents()
    {
        // The query is deferred, so it reflects the IsChecked flags at the time it is enumerated,
        // not when GetStudents was called.
        return StudentViewModelList.Where((svm) => svm.IsChecked).Select((svm) => svm.Student);
    }
}
