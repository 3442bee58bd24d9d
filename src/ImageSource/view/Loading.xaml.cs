using System.Windows;

namespace ImageSource.view
{
    /// <summary>
    /// 加载中窗口
    /// </summary>
    public partial class Loading : Window
    {
        public Loading()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 在owner上方显示，不阻塞
        /// </summary>
        public static Loading ShowLoading(Window owner, string title, string message)
        {
            Loading loading = new Loading();
            loading.Owner = owner;
            loading.Title = title;
            loading.Message.Text = message;
            loading.Show();
            return loading;
        }

        /// <summary>
        /// 关闭，loading为null时不做任何事
        /// </summary>
        public static void Close(Loading loading)
        {
            if (loading != null)
            {
                loading.Close();
            }
        }
    }
}
