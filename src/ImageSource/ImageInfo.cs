/*
 * Holds one listed image as a bindable pair of display name and full path, raising a change on
 * each set; the folder scan fills both and selecting the entry reads the path to load the file.
 */
using GalaSoft.MvvmLight;
using System;

namespace ImageSource
{
    /// <summary>
    /// 图像解析结果
    /// </summary>
    [Serializable]
    public class ImageInfo : ObservableObject
    {
        private string imageName;

        /// <summary>
        /// 图片名称
        /// </summary>
        public string ImageName
        {
            get { return imageName; }
            set { imageName = value; RaisePropertyChanged(() => ImageName); }
        }

        private string imagepath;

        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImagePath
        {
            get { return imagepath; }
            set { imagepath = value; RaisePropertyChanged(() => ImagePath); }
        }
    }
}
