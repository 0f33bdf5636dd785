// Stand-in for Catel.MVVM 4 (not served), without WPF: IFileSupport.

namespace Catel.Services
{
    public interface IFileSupport
    {
        string Filter { get; set; }
        string FileName { get; set; }
        /// <summary>Asks the user for a file; true when one was chosen (then in FileName).</summary>
        bool DetermineFile();
    }
}
