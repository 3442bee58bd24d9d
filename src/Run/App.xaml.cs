using ImageSource;
using System.Windows;

namespace Run
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Opens the ImageFiles window through ImageSourceBase, which shows it modally, and shuts
        /// the application down when it closes.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new ImageSourceBase(new ImageFiles());
            Shutdown();
        }
    }
}
