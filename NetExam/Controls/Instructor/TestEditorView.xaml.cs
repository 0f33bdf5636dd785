/*
 * Code-behind of the test editor. Each time the selection in the questions list changes, it copies
 * the multi-selection into the view model's SelectedQuestionsToAdd.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Dorleria.NetExam.ViewModels;

namespace Dorleria.NetExam.Controls.Instructor
{
    /// <summary>
    /// Редактор теста: вопросы темы слева, вопросы теста справа
    /// </summary>
    public partial class TestEditorView : UserControl
    {
        public TestEditorView()
        {
            InitializeComponent();
        }

        public event EventHandler CloseCreateTestRequest;

        private void LbQuestions_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is TestEditorViewModel viewModel)
            {
                // Cast throws if the list holds items other than QuestionViewModel.
                viewModel.SelectedQuestionsToAdd = lbQuestions.SelectedItems.Cast<QuestionViewModel>().ToList();
            }
        }
    }
}
