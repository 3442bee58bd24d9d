/*
 * Backs a modal image-source window as its data context: the user picks one file or a whole
 * folder, matching images are listed as ImageInfo entries, and the chosen image is read with
 * OpenCV and drawn into the window. The window and the last read Mat sit in non-serialized fields,
 * so serializing keeps only the settings and the lists. ShowImage draws nothing until a window is
 * set, which ShowWindows does before blocking in ShowDialog. Selecting an entry, opening a file or
 * opening a folder each replace the shared image and redraw it, and subclasses react to the window
 * closing through ImageFiles_Closed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LogModule;
using Microsoft.Win32;
using OpenCvSharp;
using Ookii.Dialogs.WinForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace ImageSource
{
    /// <summary>
    /// 图像文件
    /// </summary>
    [Serializable]
    public abstract class ImageFile : ObservableObject
    {
       /// <summary>
       /// Starts CamList as an empty list, so readers get an empty list and not null until
       /// something assigns a new one.
       /// </summary>
       public  ImageFile()
        {
            CamList = new List<string>();
        }

        private List<string> camList;

        public List<string> CamList
        {
            get { return camList; }
            set { camList = value; 
                RaisePropertyChanged(() => CamList);
            }
        }

        private string selectCam;

        public string SelectCam
        {
            get { return selectCam; }
            set { selectCam = value;
                RaisePropertyChanged(() => SelectCam);
            }
        }

        private bool loop = false;

        /// <summary>
        /// 是否取最新图像
        /// </summary>
        public bool Loop
        {
            get { return loop; }
            set { loop = value; RaisePropertyChanged(() => Loop); }
        }
       
       
        /// <summary>
        /// Only the open-file command writes this; the folder scan fills ImageFolder and the list
        /// instead.
        /// </summary>
        private string imagePath;

        /// <summary>
        /// 图片地址
        /// </summary>
        public string ImagePath
        {
            get { return imagePath; }
            set { imagePath = value; RaisePropertyChanged(() => ImagePath); }
        }

        /// <summary>
        /// Assigned only when the folder dialog returns OK with a non-empty path.
        /// </summary>
        private string imageFolder;

        /// <summary>
        /// 图片文件夹
        /// </summary>
        public string ImageFolder
        {
            get { return imageFolder; }
            set { imageFolder = value; RaisePropertyChanged(() => ImageFolder); }
        }

        /// <summary>
        /// The defaults pick the folder source: FolderImage starts true while AssignImage and
        /// CamImage start false.
        /// </summary>
        private bool assignImage = false;

        /// <summary>
        /// 指定图像
        /// </summary>
        public bool AssignImage
        {
            get { return assignImage; }
            set { assignImage = value; RaisePropertyChanged(() => AssignImage); }
        }

        private bool folderImage = true;

        /// <summary>
        /// 文件夹下图像
        /// </summary>
        public bool FolderImage
        {
            get { return folderImage; }
            set { folderImage = value; RaisePropertyChanged(() => FolderImage); }
        }

        private bool camImage=false;

        /// <summary>
        /// 相机源
        /// </summary>
        public bool CamImage
        {
            get { return camImage; }
            set { camImage = value; RaisePropertyChanged(() => CamImage); }
        }

        // 不写序列号，这样就不会被保存
        [NonSerialized]
        public ImageFiles imageFiles;

        /// <summary>
        /// The most recently read image, replaced by selection and by both open commands and
        /// redrawn by ShowWindows.
        /// </summary>
        [NonSerialized]
        public Mat image;

        /// <summary>
        /// Subscribed to the window's Closed event in Init, so each subclass decides what happens
        /// when the dialog closes.
        /// </summary>
        public abstract void ImageFiles_Closed(object sender, EventArgs e);


        /// <summary>
        /// 图片信息
        /// </summary>
        private ObservableCollection<ImageInfo> imageInfos = new ObservableCollection<ImageInfo>();

        /// <summary>
        /// The folder command assigns a fresh collection here, and the raised change lets bindings
        /// switch to the new list.
        /// </summary>
        public ObservableCollection<ImageInfo> ImageInfos
        {
            get { return imageInfos; }
            set { imageInfos = value; RaisePropertyChanged(() => ImageInfos); }
        }

        /// <summary>
        /// Position of the selected entry in ImageInfos; the folder scan resets it to 0.
        /// </summary>
        [NonSerialized]
        public int index = 0;

        /// <summary>
        /// Matched against Path.GetExtension, which returns only the last dot and what follows it,
        /// such as ".png" or ".bmp". Entries with spaces, like ".tiff lzw", can never match a real
        /// file. The folder scan ignores case, so ".JPG" or ".PNG" files are listed too.
        /// </summary>
        private List<string> ExtensionList
        {
            get
            {
                // A new list is built on every read, so the folder scan rebuilds it once per file
                // it checks.
                List<string> extensionList = new List<string>()
                {
                    ".tif", ".tiff", ".tiff mask", ".tiff alpha", ".tiff deflate 9", ".tiff deflate 9 alpha", ".tiff jpeg 90", ".tiff lzw", ".tiff lzw alpha ", ".tiff packbits",
                        ".bigtiff", ".bigtiff mask", ".bigtiff alpha", ".bigtiff deflate 9", ".bigtiff deflate 9 alpha", ".bigtiff jpeg 90", ".bigtiff lzw", ".bigtiff lzw alpha ", ".bigtiff packbits",
                        ".bmp",

                        ".jpg", ".jpeg 100", ".jpeg 80", ".jpeg 60", ".jpeg 40", ".jpeg 20", ".jp2", ".jp2 50", ".jp2 40", ".jp2 30", ".jp2 20",
                         ".jpegxr",".BMP",".jpegxr 50",".jpegxr 40",".jpegxr 30",".jpegxr 20",

                        ".png",".png best",".png fastest",".png none",
                    ".ima",
                    ".hobj",
                    ".off",
                    ".ply",
                    ".dxf",
                    ".om3",
                    ".stl"
                };
                return extensionList;
            }
        }

        private ImageInfo seletedImageInfo;

        /// <summary>
        /// 当前选中图片
        /// </summary>
        public ImageInfo SeletedImageInfo
        {
            get { return seletedImageInfo; }
            set
            {
                // A null selection just clears the field; index and image keep their old values
                // and no change is raised.
                if (value == null)
                {
                    seletedImageInfo = value;
                }
                else
                {
                    seletedImageInfo = value;

                    // Compares references and doesn't stop at the first hit, so if one entry
                    // appears twice the last position wins; an entry not in the list leaves index
                    // unchanged.
                    for (int i = 0; i < ImageInfos.Count; i++)
                    {
                        if (ImageInfos[i] == value)
                        {
                            index = i;
                        }
                    }

                    // Unchanged mode keeps the stored channels and bit depth, alpha included,
                    // instead of converting to 3-channel colour.
                    if (File.Exists(value.ImagePath))
                    {
                        image = Cv2.ImRead(value.ImagePath, ImreadModes.Unchanged);
                        ShowImage(image);
                    }
                    else
                    {
                        // The field is already set when this throws, so the caller sees the
                        // exception and no change notification is raised.
                        throw new Exception("读取图片失败，图片路径不存在:" + value.ImagePath);
                    }

                    RaisePropertyChanged(() => SeletedImageInfo);
                }
            }
        }

        /// <summary>
        /// ResultTrue starts shown and ResultFalse starts hidden, so the OK mark appears until
        /// something sets these.
        /// </summary>
        private Visibility resultTrue = Visibility.Visible;

        /// <summary>
        /// 结果为OK
        /// </summary>
        public Visibility ResultTrue
        {
            get { return resultTrue; }
            set { resultTrue = value; RaisePropertyChanged(() => ResultTrue); }
        }

        private Visibility resultFalse = Visibility.Hidden;

        /// <summary>
        /// 结果为NG
        /// </summary>
        public Visibility ResultFalse
        {
            get { return resultFalse; }
            set { resultFalse = value; RaisePropertyChanged(() => ResultFalse); }
        }

        /// <summary>
        /// 图像展示
        /// </summary>
        /// <param name="Image"></param>
        public void ShowImage(Mat Image)
        {
            try
            {

                // Skips drawing while no window is attached or no image has been read yet.
                if (imageFiles != null&&Image != null)
                {
                    imageFiles.ShowImageInRecordDisplay(Image);
                }
            }
            catch (Exception ex)
            {
                // Display errors are logged and swallowed, so a failed redraw doesn't abort the
                // selection or command that called it.
                Log.Error(ex.ToString(), true);
            }
        }

        /// <summary>
        /// 选择打开的图片文件
        /// </summary>
        public RelayCommand OpenFileCommand
        {
            get
            {
                // Each read of the property builds a new command around the same lambda.
                return new RelayCommand(() =>
                {



                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    // Each filter is a description followed by a pattern after the bar, so the
                    // dialog offers two choices: the listed formats, or all files.
                    openFileDialog.Filter = "(*.jpg,*.png,*.jpeg,*.bmp,*.gif,*.ply,*.off,*.dxf,*.om3,*.stl,*.obj)" +
                       "|*.jpg;*.png;*.jpeg;*.bmp;*.gif;*.ply;*.off;*.dxf;*.om3;*.stl;*.obj" +
                       "|All files(*.*)|*.*";

                    // Only an OK result updates ImagePath; a cancel leaves path and image as they
                    // were.
                    if ((bool)openFileDialog.ShowDialog())
                    {
                        this.ImagePath = openFileDialog.FileName;

                        if (File.Exists(ImagePath))
                        {
                            image = Cv2.ImRead(ImagePath, ImreadModes.Unchanged);
                            ShowImage(image);
                        }
                        else
                        {
                            // A missing file throws after ImagePath is already set to the chosen
                            // name.
                            throw new Exception("读取指定图片失败，图片路径不存在:" + ImagePath);
                        }
                    }
                }, false);
            }
        }

        /// <summary>
        /// 选择打开的文件夹路径
        /// </summary>
        public RelayCommand OpenFolderCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    VistaFolderBrowserDialog folderBrowserDialog = new VistaFolderBrowserDialog();


                    if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The list is replaced once OK is pressed, before the path is checked, so
                        // an empty path still leaves an empty list.
                        ImageInfos = new ObservableCollection<ImageInfo>();

                        if (!string.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
                        {
                            ImageFolder = folderBrowserDialog.SelectedPath;
                            // Lists only files directly in the folder, not in subfolders.
                            string[] paths = Directory.GetFiles(ImageFolder);
                            for (int i = 0; i < paths.Length; i++)
                            {
                                ImageInfo imageInfo = new ImageInfo()
                                {
                                    ImageName = Path.GetFileNameWithoutExtension(paths[i]),
                                    ImagePath = paths[i]
                                };

                                string Extension = Path.GetExtension(imageInfo.ImagePath);
                                // For example a folder holding a.bmp, b.txt and c.JPG yields two
                                // entries, a and c, in the order GetFiles returns them.
                                if (ExtensionList.Contains(Extension, StringComparer.OrdinalIgnoreCase))
                                {
                                    ImageInfos.Add(imageInfo);
                                }
                            }

                            // Points at the first entry, which is the one read and drawn below.
                            index = 0;
                        }

                        if (ImageInfos.Count > 0)
                        {
                            // The first listed file is read straight away without a File.Exists
                            // check, since it came from the directory listing.
                            image = Cv2.ImRead(this.ImageInfos[0].ImagePath, ImreadModes.Unchanged);
                            ShowImage(image);
                        }
                    }
                }, false);
            }
        }

        /// <summary>
        /// 设置ImageFiles对话框
        /// </summary>
        /// <param name="imageFiles"></param>
        public void ShowWindows(ImageFiles imageFiles)
        {
            // Init logs its own failure and returns false; ShowWindows carries on either way.
            Init(imageFiles);
            // Must be set before ShowImage, which draws nothing while the field is null.
            this.imageFiles = imageFiles;
            // The dialog is set first, so the image already loaded is drawn into the new dialog.
            ShowImage(image);
            //同步显示，需要阻塞
            imageFiles.ShowDialog();
        }

        public bool Init(ImageFiles imageFiles)
        {
            // 设置数据上下文
            try
            {
                // Binding the window to this object lets its controls use the commands and
                // properties here.
                imageFiles.DataContext = this;
                // Each call adds another handler, so showing the same window twice runs
                // ImageFiles_Closed twice on close.
                imageFiles.Closed += ImageFiles_Closed;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString(), true);
                // The exception is logged and reported as false rather than rethrown.
                return false;
            }
            return true;
        }


    }
}
