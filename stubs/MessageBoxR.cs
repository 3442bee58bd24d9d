// Stand-in for MessageBoxR of the Rubyer package, which no registry here serves: it shows the
// message with WPF's own MessageBox.
using System.Windows;

namespace Rubyer
{
    /// <summary>
    /// 消息框
    /// </summary>
    public static class MessageBoxR
    {
        /// <summary>
        /// 全局提示
        /// </summary>
        public static void ConfirmGlobal(string message)
        {
            MessageBox.Show(message, "提示");
        }
    }
}
