// Stand-in for the Catel.Services interfaces that the NetExam view models call (Catel.MVVM). Interfaces only:
// their WPF implementations belong to the WPF side.
using System;

namespace Catel.Services
{
    using Catel.MVVM;

    public class UICompletedEventArgs : EventArgs
    {
        public UICompletedEventArgs(object dataContext, bool? result)
        {
            DataContext = dataContext; Result = result;
        }

        public object DataContext { get; }
        public bool? Result { get; }
    }

    public interface IUIVisualizerService
    {
        /// <summary>Shows the view registered for the view model as a modal dialog; returns its dialog result.</summary>
        bool? ShowDialog(IViewModel viewModel, EventHandler<UICompletedEventArgs> completedProc = null);
    }

    public interface IDispatcherService
    {
        void Invoke(Action action);
    }

    public interface IFileSupport
    {
        string Filter { get; set; }
        string FileName { get; set; }
        /// <summary>Asks the user for a file; true when one was chosen (then in FileName).</summary>
        bool DetermineFile();
    }

    public interface ISaveFileService : IFileSupport
    {
    }

    public interface IOpenFileService : IFileSupport
    {
        bool IsMultiSelect { get; set; }
    }
}
