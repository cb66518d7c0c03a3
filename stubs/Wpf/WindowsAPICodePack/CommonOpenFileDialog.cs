// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (the Windows API Code Pack shell
// library, not served by the package registry): the members that 003 calls, handing on to the WinForms
// folder browser (IsFolderPicker) or the WPF open-file dialog.
using System;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog : IDisposable
    {
        /// <summary>Picks a folder instead of a file.</summary>
        public bool IsFolderPicker { get; set; }

        public string Title { get; set; }

        /// <summary>Folder the dialog opens at; ignored when it does not exist.</summary>
        public string InitialDirectory { get; set; }

        /// <summary>The chosen file or folder after ShowDialog returned Ok.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            string initial = (!string.IsNullOrEmpty(InitialDirectory) && Directory.Exists(InitialDirectory)) ? InitialDirectory : null;
            if (IsFolderPicker)
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.Description = Title;
                    if (initial != null)
                    {
                        dialog.SelectedPath = initial;
                    }
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return CommonFileDialogResult.Cancel;
                    }
                    FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }

            var fileDialog = new Microsoft.Win32.OpenFileDialog { Title = Title };
            if (initial != null)
            {
                fileDialog.InitialDirectory = initial;
            }
            if (fileDialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = fileDialog.FileName;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
        }
    }
}
