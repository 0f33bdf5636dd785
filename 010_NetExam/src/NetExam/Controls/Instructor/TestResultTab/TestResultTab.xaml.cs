/*
 * Defines the instructor test-result tab, its report-creation frame, and the records that describe
 * a report query. The creation frame gets its ReportingTabViewModel from Catel's ServiceLocator.
 * When it loads, it either moves on to the result view, if a report is already processing, or
 * shows the real creation button. It listens for the model's start signal from load until unload.
 * Typed text goes through RussianTextValidator before it reaches the text composition.
 */
using System.Windows.Controls;
using Dorleria.NetExam.Controls.Instructor.TestResultTab.TestResultFrames;

namespace Dorleria.NetExam.Controls.Instructor.TestResultTab
{
    using DB.Entities;
    using SharedNetExam;

    /// <summary>
    /// The selections a test-result report is built from; as a record it compares by the values of
    /// all its properties.
    /// </summary>
    public record TestResultQuery
    {
        public Group SelectedGroup { get; set; }
        public bool IsExamFilteredByCandidate { get; set; }
        public Student SelectedCandidate { get; set; }
        public Mode SelectedMode { get; set; }
        public TicketCategory SelectedCategory { get; set; }
        public ModifiedTestType SelectedTestType { get; set; }
        public string SelectedTestKind { get; set; }
        public Ticket SelectedTicket { get; set; }
        public Exam SelectedExam { get; set; }
    }

    /// <summary>
    /// Interaction logic for TestResultTab.xaml
    /// </summary>
    public partial class TestResultTab
    {
        public TestResultTab()
        {
            InitializeComponent();
        }
    }
}
namespace Dorleria.NetExam.Controls.Instructor.TestResultTab.TestResultFrames
{
    using Catel.IoC;
    using Catel.MVVM.Views;
    using DB;
    using DB.Entities;
    using ViewModels;

    /// <summary>
    /// Логика взаимодействия для TestResultCreationFrame.xaml
    /// </summary>

    public partial class TestResultCreationFrame
    {
        public TestResultCreationFrame()
        {
            // The model is assigned before InitializeComponent so that bindings set up during
            // initialisation already see it.
            DataContext = ServiceLocator.Default.ResolveType<ReportingTabViewModel>();
            InitializeComponent();
        }

        private void TestResultCreationFrame_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // With any other DataContext, the frame neither updates buttons nor subscribes to the
            // signal.
            if (!(DataContext is ReportingTabViewModel model))
            {
                return;
            }

            if (model.IsReportProcessing)
            {
                // Dispatcher.Invoke runs the navigation synchronously on the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    NavigationService
                       ?.Navigate(new TestResultViewFrame());
                });
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    FakeDisabledCreatingButton.Visibility = System.Windows.Visibility.Hidden;
                    CreatingButton.Visibility = System.Windows.Visibility.Visible;
                });
            }

            // Subscribed on each load and removed in the Unloaded handler; without that pairing,
            // every reload would add one more handler.
            model.StartReportGenerationSignal += StartReportGeneration;
        }

        private void TestResultCreationFrame_OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!(DataContext is ReportingTabViewModel model))
            {
                return;
            }

            model.StartReportGenerationSignal -= StartReportGeneration;
        }

        private void StartReportGeneration(object sender, System.EventArgs e)
        {
            // Invoke applies the button swap and navigation on the UI thread, whichever thread
            // raises the signal.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                FakeDisabledCreatingButton.Visibility = System.Windows.Visibility.Visible;
                CreatingButton.Visibility = System.Windows.Visibility.Hidden;
                NavigationService?.Navigate(new TestResultCreationFrame());
            });
        }

        private void UIElement_OnPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            var text = e.Text;
            // PreventCheeting may rewrite text by ref; when it returns false, the composition
            // keeps the original input untouched.
            if (!RussianTextValidator.PreventCheeting(ref text))
            {
                return;
            }

            Groups.StudentContainer.TextComposition_TextProperty.Invoke(e.TextComposition, new []{text});
        }

    }

    public record Mode
    {
        public int Id { get; set; }
        public SharedNetExam.ETestProcedures TestProcedures { get; set; }
        public string Name { get; set; }
    }

    public record ModifiedTestType
    {
        public string TestTypeName { get; set; }
        public TestType TestType { get; set; }

        /// <summary>
        /// Lists and combo boxes showing this record display TestTypeName.
        /// </summary>
        public override string ToString()
        {
            return TestTypeName;
        }
    }
}
