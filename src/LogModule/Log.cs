using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LogModule
{
    /// <summary>
    /// 日志
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// 日志文件夹，RegisterLog之前为null，此时不写文件
        /// </summary>
        private static string logFolder;

        /// <summary>
        /// 界面日志框，InitializeTextBox之前为null，此时不显示
        /// </summary>
        private static RichTextBox textBox;

        private static readonly object lockObject = new object();

        /// <summary>
        /// 注册日志：程序目录下的Log文件夹，每天一个文件
        /// </summary>
        public static void RegisterLog()
        {
            logFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            Directory.CreateDirectory(logFolder);
        }

        /// <summary>
        /// 设置界面日志框
        /// </summary>
        public static void InitializeTextBox(RichTextBox box)
        {
            textBox = box;
        }

        /// <summary>
        /// 调试信息，写入文件并显示
        /// </summary>
        public static void Debug(string message)
        {
            Write("Debug", message, true);
        }

        /// <summary>
        /// 错误信息，写入文件，show为true时显示
        /// </summary>
        public static void Error(string message, bool show)
        {
            Write("Error", message, show);
        }

        private static void Write(string level, string message, bool show)
        {
            DateTime now = DateTime.Now;
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", now, level, message);
            if (logFolder != null)
            {
                lock (lockObject)
                {
                    File.AppendAllText(Path.Combine(logFolder, now.ToString("yyyy-MM-dd") + ".log"), line + Environment.NewLine);
                }
            }
            // 工作线程也会写日志，界面的修改都交给日志框的Dispatcher
            RichTextBox box = textBox;
            if (show && box != null)
            {
                box.Dispatcher.Invoke(() =>
                {
                    box.Document.Blocks.Add(new Paragraph(new Run(line)));
                    box.ScrollToEnd();
                });
            }
        }
    }
}
