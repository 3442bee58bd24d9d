// Stand-in for VistaFolderBrowserDialog of Ookii.Dialogs.WinForms, which no registry here serves:
// it hands on to Windows Forms' own FolderBrowserDialog.
using System.Windows.Forms;

namespace Ookii.Dialogs.WinForms
{
    /// <summary>
    /// 文件夹选择对话框
    /// </summary>
    public class VistaFolderBrowserDialog
    {
        /// <summary>
        /// 选中的文件夹
        /// </summary>
        public string SelectedPath { get; set; }

        /// <summary>
        /// 打开对话框
        /// </summary>
        public DialogResult ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                DialogResult result = dialog.ShowDialog();
                SelectedPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}
