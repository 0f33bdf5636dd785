// Stand-in for Catel.MVVM 4 (not served): OpenFileService on WPF.
using Microsoft.Win32;

namespace Catel.Services
{
    /// <summary>
    /// With IsMultiSelect set, only the first chosen file is kept; Catel also lists every pick in
    /// FileNames.
    /// </summary>
    public class OpenFileService : IOpenFileService
    {
        public string Filter { get; set; }

        public string FileName { get; set; }

        public bool IsMultiSelect { get; set; }

        public bool DetermineFile()
        {
            var dialog = new OpenFileDialog { Filter = Filter ?? string.Empty, Multiselect = IsMultiSelect };
            if (dialog.ShowDialog() != true) return false;
            FileName = dialog.FileName;
            return true;
        }
    }
}
