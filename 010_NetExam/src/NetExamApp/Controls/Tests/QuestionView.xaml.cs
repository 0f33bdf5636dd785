/*
 * Code-behind for a question item that sends user gestures to the bound QuestionViewModel's
 * ShowQuestionCommand. Expanding the main expander and double-clicking the group title both run
 * that command. A title click selects the enclosing list box item, and an event is declared for
 * requests to delete a sub-item.
 */
using Dorleria.NetExam.ViewModels;
using Dorleria.Toolkit.Patterns.EventAggregator;
using MigraDoc.DocumentObjectModel.Shapes;
using NetExam;
using NetExam.DataAccess.DB.Entities;
using NLog;
using NLog.LayoutRenderers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Question = NetExam.DataAccess.DB.Entities.Question;
using Task = System.Threading.Tasks.Task;

namespace Dorleria.NetExam.Controls.Tests
{
    public partial class QuestionView
    {
        public QuestionView()
        {
            InitializeComponent();
        }

        public event EventHandler<DataEventArgs<Question>> SubItemDeletingRequested;

        private void expanderMain_Expanded(object sender, RoutedEventArgs e)
        {
            var exp = sender as Expander;
            if (exp != null)
            {
                // The expander is closed again at once, so expanding it acts as a trigger to show
                // the question rather than revealing inline content.
                exp.IsExpanded = false;
            }

            var viewModel = DataContext as QuestionViewModel;
            viewModel?.ShowQuestionCommand.Execute();

            // Marking the event handled stops the Expanded event from bubbling to parent elements.
            e.Handled = true;
        }

        private void Title_Click(object sender, RoutedEventArgs e)
        {
            UIFunctions.SelectListBoxItem(sender as FrameworkElement);
        }

        private void BtnGroupTitle_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as QuestionViewModel;
            vm?.ShowQuestionCommand.Execute();
        }
    }
}
