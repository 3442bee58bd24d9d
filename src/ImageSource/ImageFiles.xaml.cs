using OpenCvSharp;
using System.IO;
using System.Windows.Media.Imaging;

namespace ImageSource
{
    /// <summary>
    /// 图像窗口
    /// </summary>
    public partial class ImageFiles : System.Windows.Window
    {
        public ImageFiles()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示图像
        /// </summary>
        /// <param name="image">灰度、BGR或BGRA图像</param>
        public void ShowImageInRecordDisplay(Mat image)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = new MemoryStream(image.ToBytes(".png"));
            bitmapImage.EndInit();
            RecordDisplay.Source = bitmapImage;
        }
    }
}
