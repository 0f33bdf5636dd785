// Stand-in for Catel.MVVM 4 (not served): SaveFileService on WPF.
using Microsoft.Win32;

namespace Catel.Services
{
    public class SaveFileService : ISaveFileService
    {
        public string Filter { get; set; }

        public string FileName { get; set; }

        public bool DetermineFile()
        {
            var dialog = new SaveFileDialog { Filter = Filter ?? string.Empty, FileName = FileName ?? string.Empty };
            if (dialog.ShowDialog() != true) return false;
            FileName = dialog.FileName;
            return true;
        }
    }
}
