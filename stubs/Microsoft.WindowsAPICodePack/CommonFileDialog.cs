// Stand-in for the Windows API Code Pack file dialogs (Microsoft.WindowsAPICodePack.Dialogs).
// The shell's file dialog is a host window that does not exist here: the dialogs keep the options
// they are given and ShowDialog answers Cancel, so no file or folder is ever chosen.

using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string rawDisplayName, string extensionList)
        {
            DisplayName = rawDisplayName;
            if (!string.IsNullOrEmpty(extensionList))
            {
                foreach (string extension in extensionList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Extensions.Add(extension.Trim().TrimStart('*').TrimStart('.'));
                }
            }
        }

        public string DisplayName { get; }

        public Collection<string> Extensions { get; } = new Collection<string>();
    }

    public class CommonFileDialogFilterCollection : Collection<CommonFileDialogFilter>
    {
    }

    public abstract class CommonFileDialog : IDisposable
    {
        private readonly List<string> fileNames = new List<string>();

        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public string DefaultFileName { get; set; }

        public string DefaultExtension { get; set; }

        public bool EnsureFileExists { get; set; }

        public bool EnsurePathExists { get; set; }

        public bool EnsureReadOnly { get; set; }

        public bool EnsureValidNames { get; set; }

        public CommonFileDialogFilterCollection Filters { get; } = new CommonFileDialogFilterCollection();

        /// <summary>The chosen file or folder; null, since nothing is ever chosen here.</summary>
        public string FileName => fileNames.FirstOrDefault();

        protected IEnumerable<string> FileNameCollection => fileNames;

        public CommonFileDialogResult ShowDialog(Window window)
        {
            return CommonFileDialogResult.Cancel;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    public sealed class CommonOpenFileDialog : CommonFileDialog
    {
        public bool Multiselect { get; set; }

        public bool IsFolderPicker { get; set; }

        public IEnumerable<string> FileNames => FileNameCollection;
    }

    public sealed class CommonSaveFileDialog : CommonFileDialog
    {
        public bool OverwritePrompt { get; set; }
    }
}
