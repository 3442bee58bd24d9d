/*
 * Steps through images, runs one of several AI inference back ends on the current image and shows
 * the annotated result in a WPF view model. ExcuteRun picks and reads the image under a lock.
 * RunEx then checks that a model is ready and runs the model chosen by Select_AI_Type on a worker
 * task, converting between Mat and Bitmap with MatToBitmap and BitmapToMat and overlaying masks
 * with DrawColorMask. AI_Init loads the model at AI_Path for the selected type, or closes it when
 * one is already loaded, and DeviceState, Lock and Isopen record that state for binding.
 * Colverting runs an ONNX conversion in the background with a timed progress value, and each step
 * reports back to the UI through the dispatcher and the shared log box.
 */
using EVDll;
using ImageSource.Onnx;
using LogModule;
using Microsoft.Win32;
using OpenCvSharp;
using OpenCvSharp.Flann;
using Rubyer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace ImageSource
{
    /// <summary>
    /// Marked serializable, but lockObject and Loading are excluded. After deserialization
    /// lockObject is null until ExcuteRun recreates it, and Loading is null until a task shows the
    /// loading dialog again.
    /// </summary>
    [Serializable]
    public class ImageSourceBase : ImageFile
    {
        #region 数据

        /// <summary>
        /// Path
        /// </summary>
        public string Path { get;  set; }
        /// <summary>
        /// 锁
        /// </summary>
        [NonSerialized]
        private object lockObject=new object();
        /// <summary>
        /// name
        /// </summary>
        private string name;
        /// <summary>
        /// costtime
        /// </summary>
        private string costTime;

        /// <summary>
        /// 设备状态
        /// </summary>
        private bool deviceState;

        /// <summary>
        /// 是否旋转
        /// </summary>
        private bool isRoate;

        private string aI_Path;

        private string onnx_Path;

        /// <summary>
        /// Confidence threshold passed, together with NMS_THRESHOLD, to the model Run calls of the
        /// cpu, gpu, cpu_cls, GPU分割 and Cpu新 types. The gpu_detection, GPU目标检测 and GPU分类 calls take
        /// no thresholds, so for those types changing it has no effect.
        /// </summary>
        public double CONF_THRESHOLD {
            get { return cONF_THRESHOLD; }
            set { cONF_THRESHOLD = value; RaisePropertyChanged(() => CONF_THRESHOLD); }
        }

        /// <summary>
        /// Second threshold, sent alongside CONF_THRESHOLD to the same Run calls. Both start at 0.5
        /// and raise change notification when set.
        /// </summary>
        public double NMS_THRESHOLD
        {
            get { return nMS_THRESHOLD; }
            set { nMS_THRESHOLD = value; RaisePropertyChanged(() => NMS_THRESHOLD); }
        }


        #endregion
        /// <summary>
        /// Handle of the loading dialog, shared between ShowLoading and every Close call made by
        /// the running task. A later run overwrites it.
        /// </summary>
        [NonSerialized]
        private ImageSource.view.Loading Loading = null;

        #region 字段

        private double cONF_THRESHOLD = 0.5;

        private double nMS_THRESHOLD = 0.5;
        
        private string roateAngel = "0";

        /// <summary>
        /// Starts true. AI_Init and AI_Close set it to the opposite of DeviceState, so after those
        /// calls it is false while a model is loaded.
        /// </summary>
        private bool _lock = true;


        /// <summary>
        /// Only ever assigned the current value of DeviceState: after a run starts, after init
        /// succeeds or fails, and in the error paths.
        /// </summary>
        private bool isopen = false;

        /// <summary>
        /// When true, each classification result clears the log box before its line is written, so
        /// only the newest result stays visible.
        /// </summary>
        private bool islogDisp = true;

    

     
        /// <summary>
        /// True from the start of a Colverting run until its worker task reports success or
        /// failure.
        /// </summary>
        private bool covertLoading = false;

        /// <summary>
        /// ID
        /// </summary>
        public int ID { get;  set; }

        /// <summary>
        /// Conversion progress from 0 to 100. It starts at 100, the same value a conversion leaves
        /// it at when it ends.
        /// </summary>
        private int _Value = 100;

        /// <summary>
        /// AI类型
        /// </summary>
        private string select_AI_Type = "cpu";

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="imageFiles">图像窗口</param>
        public ImageSourceBase(ImageFiles imageFiles) 
        {
            //初始化日志
            Log.RegisterLog();
            //初始化界面
            Log.InitializeTextBox(imageFiles.TextBox);
            // PreviewKeyDown tunnels from the outer element inward, so the arrow keys reach
            // ImageFiles_KeyDown before child controls can consume them.
            imageFiles.PreviewKeyDown += ImageFiles_KeyDown;
            ShowWindows(imageFiles);

            
        }

        /// <summary>
        /// Left runs the previous image and Right the next, both through RunEx on the UI thread.
        /// Other keys are ignored, and the event is not marked handled.
        /// </summary>
        private void ImageFiles_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                    {
                        RunEx("Previous");
                        break;
                    }
                case Key.Right:
                    {
                        RunEx("Next");
                        break;
                    }

            }
        }
        #endregion

        #region 属性



        #region 相机编号/名称

        /// <summary>
        /// Progress percentage for the ONNX conversion. Colverting resets it to 0, its timer adds 1
        /// per tick, and both outcomes of the conversion set it to 100.
        /// </summary>
        public int Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                 RaisePropertyChanged(() => Value);
            }
        }

        /// <summary>
        /// Busy flag for the conversion. It is raised before the timer starts and lowered inside
        /// the dispatcher call that reports the result.
        /// </summary>
        public bool CovertLoading
        {
            get { return covertLoading; }
            set
            {
                covertLoading = value;
                RaisePropertyChanged(() => CovertLoading);
            }
        }


        /// <summary>
        /// Checked on the worker task before a classification result is logged; it decides whether
        /// the box is cleared first.
        /// </summary>
        public bool IslogDisp
        {
            get { return islogDisp; }
            set
            {
                islogDisp = value;
                RaisePropertyChanged(() => IslogDisp);
            }
        }


        /// <summary>
        /// When true, RunEx rotates by RoateAngel through Roateimage before inference. WarpAffine
        /// writes into a new Mat, so the loaded image itself stays unrotated.
        /// </summary>
        public bool IsRoate
        {
            get { return isRoate; }
            set
            {
                isRoate = value;
                RaisePropertyChanged(() => IsRoate);
            }
        }


        /// <summary>
        /// Mirrors DeviceState for binding, but it is copied at discrete points. For example, at
        /// the end of RunEx it is set as soon as the task starts, not when inference ends.
        /// </summary>
        public bool Isopen
        {
            get { return isopen; }
            set
            {
                isopen = value;
                RaisePropertyChanged(() => Isopen);
            }
        }


        /// <summary>
        /// 设备状态
        /// </summary>
        public bool DeviceState
        {
            // Becomes true only when an Init branch in AI_Init finishes without an error string.
            // AI_Close and the catch in AI_Init set it back to false. RunEx refuses to infer while
            // it is false, and OpenAIFileCommand refuses to change AI_Path while it is true.
            get { return deviceState; }
            set
            {
                deviceState = value;
                RaisePropertyChanged(() => DeviceState);
            }
        }


        /// <summary>
        /// 锁
        /// </summary>
        public bool Lock
        {
            // Updated with DeviceState but inverted. The failure branches of AI_Init return before
            // the line that sets it, so it keeps its previous value there.
            get { return _lock; }
            set
            {
                _lock = value;
                RaisePropertyChanged(() => Lock);
            }
        }   

        /// <summary>
        /// Bound angle text; it is validated only at parse time inside the RunEx task, where
        /// non-numeric text faults the task.
        /// </summary>
        public string RoateAngel
        {
            get { return roateAngel; }
            set
            {
                roateAngel = value;
                RaisePropertyChanged(() => RoateAngel);
            }
        }


        /// <summary>
        /// costtime
        /// </summary>
        public string CostTime
        {
            // Set by RunEx to "AI耗时：" followed by the whole milliseconds of the model call, for
            // example "AI耗时：37ms". Failed runs leave the previous value in place.
            get { return costTime; }
            set
            {
                costTime = value;
                RaisePropertyChanged(() => CostTime);
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Model file handed to the Init call of the selected type. For gpu_detection, AI_Init also
        /// requires the extension to be exactly ".engine".
        /// </summary>
        public string AI_Path
        {
            get { return aI_Path; }
            set
            {
                aI_Path = value;
                RaisePropertyChanged(() => AI_Path);
            }
        }

        /// <summary>
        /// Source file for Colverting, normally chosen through OpenOnnxFileCommand.
        /// </summary>
        public string Onnx_Path
        {
            get { return onnx_Path; }
            set
            {
                onnx_Path = value;
                RaisePropertyChanged(() => Onnx_Path);
            }
        }

        /// <summary>
        /// AI类型
        /// </summary>
        public string Select_AI_Type
        {
            // This value selects the branch in AI_Init, RunEx and AI_Close. The recognized values
            // are cpu, gpu, cpu_cls, gpu_detection, GPU目标检测, GPU分割, GPU分类 and Cpu新, compared
            // case-sensitively; any other value matches no model branch in any of them.
            get { return select_AI_Type; }
            set
            {
                select_AI_Type = value;
                RaisePropertyChanged(() => Select_AI_Type);
            }
        }


        #endregion


        #region 命令

        /// <summary>
        /// Each read of these expression-bodied command properties builds a new RelayCommand
        /// instance. This one removes every block from the log text box.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ClearLog => new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        imageFiles.TextBox.Document.Blocks.Clear();
                    });


        /// <summary>
        /// Starts the ONNX conversion of Onnx_Path on a worker task and drives a simulated progress
        /// value while it runs. The lambda has no await, so it returns right after starting both
        /// the timer and the task.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand Colverting => new GalaSoft.MvvmLight.Command.RelayCommand(

            async () =>
            {
                // Returns at once while Onnxtoengine reports a conversion running, so a second
                // click does not start a parallel one.
                if (Onnxtoengine.IsRun) return;
                CovertLoading=true;
                Value = 0;

                // Progress is simulated rather than measured. Every 1070 ms Value rises by 1, so
                // from 0 it would reach 100 after about 107 s (100 × 1.07 s) if the conversion had
                // not ended first.
                System.Timers.Timer timer = new System.Timers.Timer(1070);
                // Elapsed fires on a thread-pool thread, hence the dispatcher call before touching
                // the bound property. The timer stops only on a tick that finds Value at 100,
                // reached either by counting up or because the completion code set it to 100.
                timer.Elapsed += (sender, e) =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (Value < 100)
                        {
                            Value += 1;
                        }
                        else
                        {
                            timer.Stop();
                        }
                    });
                };
                timer.Start();
                // The conversion runs on a task that nothing awaits. Its outcome comes back to the
                // UI only through the dispatcher calls inside it.
                Task.Run(
                     () =>
                    {

                        string erro = "";
                        // The boolean result alone chooses between the success and failure
                        // messages.
                        bool res=Onnxtoengine.TrytoConvert(Onnx_Path, ref erro);
                        if (res == true)
                        {
                            // Both outcomes end the same way: Value 100, CovertLoading false, a
                            // blocking message box, then focus back on imageFiles, whose
                            // PreviewKeyDown handler steps images with the arrow keys.
                            Application.Current.Dispatcher.Invoke(() => 
                            {
                               CovertLoading = false; 
                                Value=100;
                                MessageBoxR.ConfirmGlobal("Onnx转换完成");
                                imageFiles.Focus();
                            }); 
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(() => 
                            {
                                Value =100;
                                CovertLoading = false;
                                MessageBoxR.ConfirmGlobal("Onnx转换失败"); 
                                imageFiles.Focus();
                            });
                        }
                    }
                    );


            });

       



        /// <summary>
        /// The filter lists .onnx files first, with an all-files fallback. On cancel, ShowDialog
        /// returns false and Onnx_Path keeps its old value.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand OpenOnnxFileCommand => new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        OpenFileDialog openFileDialog =new OpenFileDialog();
                        openFileDialog.Filter = "(*.onnx)|*.onnx|All files(*.*)|*.*";
                        if (openFileDialog.ShowDialog().Value)
                        {
                            Onnx_Path = openFileDialog.FileName;
                        }
                    });

        public GalaSoft.MvvmLight.Command.RelayCommand OpenAIFileCommand => new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        // A new model file cannot be picked while DeviceState is true, so this
                        // command never changes AI_Path under a model that Init has loaded; the
                        // user has to close it through AI_Init first.
                        if (DeviceState)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                MessageBoxR.ConfirmGlobal("请先关闭AI模型"); imageFiles.Focus();
                            });
                        }
                        else
                        {
                            OpenFileDialog openFileDialog=new OpenFileDialog();
                            // Offers .xml, .engine and .selbenex model files plus an all-files
                            // entry.
                            openFileDialog.Filter = "(*.xml,*.engine,*.selbenex)|*.xml;*.engine*;*.selbenex|All files(*.*)|*.*";
                            if (openFileDialog.ShowDialog().Value)
                            {
                                AI_Path =openFileDialog.FileName;
                            }
                        }
                    });
        /// <summary>
        /// 执行运行
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand Run => new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                        {
                           // Run always steps forward, because RunEx defaults RunStytle to "Next".
                           RunEx();
                        });
        /// <summary>
        /// 执行检测
        /// </summary>
        public void  RunEx(string RunStytle= "Next")
        {
            // First steps to and loads the image given by RunStytle ("Next" or "Previous"), then
            // runs the selected model on a worker task. The method returns as soon as the task
            // starts; timing, log lines and the annotated image arrive later through the
            // dispatcher.
            try
            {
                Mat srcImage = null;
                string erro = "";
                string elapsedTime = "";
                // When loading fails, NG is shown and no inference starts.
                if (ExcuteRun(true, RunStytle))
                {
                    // ExcuteRun has already advanced and loaded the image here, so a missing model
                    // still moves the selection and only the inference is skipped.
                    if (!DeviceState)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            MessageBoxR.ConfirmGlobal("AI模型未初始化！！请重新初始化AI模型"); imageFiles.Focus();
                        });
                       
                        return;
                    }
                    // A loaded image with a ready model shows the ResultTrue indicator. Any load
                    // failure shows ResultFalse and stops before the task.
                    ResultTrue = Visibility.Visible;
                    ResultFalse = Visibility.Collapsed;
                }
                else
                {
                    ResultTrue = Visibility.Collapsed;
                    ResultFalse = Visibility.Visible;
                    return;
                }
                // The worker task owns inference. Every UI change inside it uses
                // Dispatcher.Invoke, which blocks the task until the UI thread has run the
                // delegate, so updates happen in the written order.
                Task.Run(() =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Each early return below closes this dialog itself, because those returns
                        // skip the Close at the end of the task.
                        Loading = ImageSource.view.Loading.ShowLoading(imageFiles, null, "AI处理中.....");
                    });
                    // When ImagePath does not exist on disk, no branch runs, and the task only
                    // opens and closes the loading dialog.
                    if (System.IO.File.Exists(ImagePath))
                    {
                        // RoateAngel is a string that is parsed here. Text that is not numeric
                        // throws inside the task, and the task's fault handler below reports it.
                        if (IsRoate)
                            srcImage = Roateimage(image, Convert.ToDouble(RoateAngel));
                        else srcImage = image;
                        Result result;
                        // A channel count of 1 marks a grayscale image. The branches that draw
                        // expand it to 3-channel BGR first, because DrawColorMask blends with a
                        // CV_8UC3 palette and AddWeighted needs matching types, and because
                        // colored boxes need three channels.
                        int channels = srcImage.Channels();
                       // The model APIs take a System.Drawing.Bitmap. MatToBitmap turns a
                       // 1-channel Mat into an 8bpp indexed gray bitmap and any other Mat into a
                       // 24bpp bitmap.
                       System.Drawing.Bitmap bitmap = ImageSourceBase.MatToBitmap(srcImage);
                        // Placeholder; the mask branches replace it with the bitmap the model
                        // returns.
                        System.Drawing.Bitmap maskBitmap = new System.Drawing.Bitmap(1, 1);
                        // The stopwatch spans only the model Run call. Bitmap conversion, gray
                        // expansion and drawing all fall outside the measured time.
                        Stopwatch stopwatch = new Stopwatch();
                        stopwatch.Start();
                        if (Select_AI_Type == "cpu")
                        {
                             
                            // A non-empty erro marks failure. The branch then closes the loading
                            // dialog, shows the text and returns without touching CostTime or the
                            // displayed image.
                            maskBitmap = AI_Cpu_Disp.Run(bitmap, ref erro, CONF_THRESHOLD, NMS_THRESHOLD);
                            if (erro != "")
                            {
                                stopwatch.Stop();
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ImageSource.view.Loading.Close(Loading);
                                    MessageBoxR.ConfirmGlobal(erro);
                                    imageFiles.Focus();
                                });
                                return;
                            }
                            stopwatch.Stop();
                            // When srcImage already has 3 channels, mat is the same Mat object and
                            // no copy is made.
                            Mat mat = srcImage;
                            if (channels == 1)
                            {
                                mat = new Mat(srcImage.Rows, srcImage.Cols, MatType.CV_8UC3);
                                Cv2.CvtColor(srcImage, mat, ColorConversionCodes.GRAY2BGR);
                             }
                            elapsedTime = stopwatch.ElapsedMilliseconds.ToString()+ "ms";
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CostTime = "AI耗时：" + elapsedTime;
                            });
                            // BitmapToMat accepts only 24bpp and 8bpp indexed bitmaps. Any other
                            // pixel format from the model throws NotSupportedException, which
                            // faults the task and lands in the continuation below.
                            Mat mask= BitmapToMat(maskBitmap);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // DrawColorMask colors mask values 1 to 5 and blends that palette
                                // with the image at 50 % each. It returns a new Mat, so mat itself
                                // is not changed.
                                ShowImage(DrawColorMask(mask, mat ));
                            });
                        }
                        else if (Select_AI_Type == "gpu")
                        {
                            // Same flow as the cpu branch, with the gpu engine producing the mask.
                            maskBitmap = AI_Gpu_Disp.Run(bitmap, ref erro, CONF_THRESHOLD, NMS_THRESHOLD);
                            if (erro != "")
                            {
                                stopwatch.Stop();

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ImageSource.view.Loading.Close(Loading);
                                    MessageBoxR.ConfirmGlobal(erro);
                                    imageFiles.Focus();
                                });
                                return;
                            }
                            stopwatch.Stop();
                            Mat mat = srcImage;
                            if (channels == 1)
                            {
                                mat = new Mat(srcImage.Rows, srcImage.Cols, MatType.CV_8UC3);
                                Cv2.CvtColor(srcImage, mat, ColorConversionCodes.GRAY2BGR);
                            }
                            elapsedTime =  stopwatch.ElapsedMilliseconds.ToString() + "ms";
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CostTime = "AI耗时：" + elapsedTime;
                            });
                            Mat mask = BitmapToMat(maskBitmap);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ShowImage(DrawColorMask(mask, mat));
                            });
                           
                        }
                        else if (Select_AI_Type == "cpu_cls")
                        {
                            // Classification yields a single Result. Nothing is drawn, and
                            // srcImage is shown as it is.
                            result = AI_Cpu_Cls_Disp.Run(bitmap, ref erro, CONF_THRESHOLD, NMS_THRESHOLD);
                            if (erro != "")
                            {
                                stopwatch.Stop();
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ImageSource.view.Loading.Close(Loading);
                                    MessageBoxR.ConfirmGlobal(erro);
                                    imageFiles.Focus();
                                });
                                return;
                            }
                            stopwatch.Stop();
                            elapsedTime =  stopwatch.ElapsedMilliseconds.ToString() + "ms";
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CostTime = "AI耗时：" + elapsedTime;
                            });
                            // The score is formatted with three decimals, for example 0.98765
                            // becomes "0.988".
                            string log = "ID:" + result.ID.ToString() + "       Score:" + result.Score.ToString("f3");
                            // With IslogDisp, the log box is cleared first so the debug line below
                            // is the only entry. Without it, results accumulate.
                            if (IslogDisp) Application.Current.Dispatcher.Invoke(() =>
                            {
                                imageFiles.TextBox.Document.Blocks.Clear();
                            });
                            Log.Debug(log);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ShowImage(srcImage);
                            });
                        }
                        else if (Select_AI_Type == "gpu_detection")
                        {

                            // This engine's Run takes neither an error string nor thresholds, so a
                            // failure can surface here only as an exception caught by the task
                            // continuation.
                            AI_gpu_Detection.ResultList resultList = AI_gpu_Detection_Disp.Run(bitmap);
                            stopwatch.Stop();
                            // When srcImage has 3 channels and no rotation was applied, mat is the
                            // loaded image itself, so the boxes are drawn onto that image.
                            Mat mat = srcImage;
                            if (channels == 1)
                            {
                                mat = new Mat(srcImage.Rows, srcImage.Cols, MatType.CV_8UC3);
                                Cv2.CvtColor(srcImage, mat, ColorConversionCodes.GRAY2BGR);
                            }
                            elapsedTime =  stopwatch.ElapsedMilliseconds.ToString() + "ms";
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CostTime = "AI耗时：" + elapsedTime;
                            });

                            // Each result is a center (X, Y) with half-lengths Length1 and
                            // Length2. For example, X=100, Y=60, Length1=20 and Length2=10 give a
                            // rectangle at (80, 50) sized 40 by 20. Convert.ToInt16 throws
                            // OverflowException for values outside the short range.
                            for (int i = 0; i < resultList.Id.Count; i++)
                            {
                                int minx = Convert.ToInt16(resultList.X[i] - resultList.Length1[i]);
                                int miny = Convert.ToInt16(resultList.Y[i] - resultList.Length2[i]);
                                int width = Convert.ToInt16(resultList.Length1[i] * 2);
                                int height = Convert.ToInt16(resultList.Length2[i] * 2);
                                // The box color is BGR with only the blue channel set, at 255
                                // minus ten per Id: Id 0 gives 255 and Id 3 gives 225. Line
                                // thickness is 1 pixel.
                                Cv2.Rectangle(mat, new OpenCvSharp.Rect(minx, miny, width, height), new Scalar(255 - resultList.Id[i] * 10, 0, 0), 1);
                            }

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ShowImage(mat);
                            });
                             
                        }
                        else if (Select_AI_Type =="GPU目标检测")
                        {
                            // GPU目标检测, GPU分割 and GPU分类 all use AI_Gpu_Disp. The overload without
                            // thresholds returns a ResultList; the one with thresholds returns a
                            // mask bitmap.
                            EVDll.AI_GpuALL.AI_GpuALL.ResultList resultList = EVDll.AI_GpuALL.AI_Gpu_Disp.Run(bitmap, ref erro);
                            if (erro != "")
                            {
                                stopwatch.Stop();
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ImageSource.view.Loading.Close(Loading);
                                    MessageBoxR.ConfirmGlobal(erro);
                                    imageFiles.Focus();
                                });
                                return;
                            }
                            stopwatch.Stop();
                            Mat mat = srcImage;
                            if (channels == 1)
                            {
                                mat = new Mat(srcImage.Rows, srcImage.Cols, MatType.CV_8UC3);
                                Cv2.CvtColor(srcImage, mat, ColorConversionCodes.GRAY2BGR);
                            }
                            elapsedTime =  stopwatch.ElapsedMilliseconds.ToString() + "ms";
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CostTime = "AI耗时：" + elapsedTime;
                            });

                            for (int i = 0; i < resultList.Id.Count; i++)
                            {
                                int minx = Convert.ToInt16(resultList.X[i] - resultList.Length1[i]);
                                int miny = Convert.ToInt16(resultList.Y[i] - resultList.Length2[i]);
                                int width = Convert.ToInt16(resultList.Length1[i] * 2);
                                int height = Convert.ToInt16(resultList.Length2[i] * 2);
                                Cv2.Rectangle(mat, new OpenCvSharp.Rect(minx, miny, width, height), new Scalar(255 - resultList.Id[i] * 10, 0, 0), 1);
                                // The label is drawn starting at the box center in red (BGR 0, 0,
                                // 255), in HersheySimplex at scale 0.4, and shows the score with
                                // three decimals.
                                Cv2.PutText(mat, "ID:" + resultList.Id[i].ToString()+ "   Score:" + resultList.Score[i].ToString("f3"), new OpenCvSharp.Point(resultList.X[i], resultList.Y[i]), HersheyFonts.HersheySimplex, 0.4, new Scalar(0, 0, 255));
                            }
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ShowImage(mat);
                            });
                        }
                        else if (Select_AI_Type =="GPU分割")
                        {
                            // Mask flow as in the cpu branch, using the thresholded overload of
                            // the shared GPU engine.
                            maskBitmap = EVDll.AI_GpuALL.AI_Gpu_Disp.Run(bitmap, ref erro, CONF_THRESHOLD, NMS_THRESHOLD);
                            if (erro != "")
                            {
                                stopwatch.Stop();

                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ImageSource.view.Loading.Close(Loading);
                                    MessageBoxR.ConfirmGlobal(erro);
                                    imageFiles.Focus();
                                });
                                return;
                            }
                            stopwatch.Stop();
                            Mat mat = srcImage;
                            if (channels == 1)
                            {
                                mat = new Mat(srcImage.Rows, srcImage.Cols, MatType.CV_8UC3);
                                Cv2.CvtColor(srcImage, mat, ColorConversionCodes.GRAY2BGR);
                            }
                            elapsedTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CostTime = "AI耗时：" + elapsedTime;
                            });
                            Mat mask = BitmapToMat(maskBitmap);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ShowImage(DrawColorMask(mask, mat));
                            });
                        }
                        else if (Select_AI_Type =="GPU分类")
                        {
                            // Only the first entry of the list is logged. An empty list throws
                            // here, and the task continuation reports it.
                            EVDll.AI_GpuALL.AI_GpuALL.ResultList resultList = EVDll.AI_GpuALL.AI_Gpu_Disp.Run(bitmap, ref erro);
                            if (erro != "")
                            {
                                stopwatch.Stop();
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ImageSource.view.Loading.Close(Loading);
                                    MessageBoxR.ConfirmGlobal(erro);
                                    imageFiles.Focus();
                                });
                                return;
                            }
                            stopwatch.Stop();
                            elapsedTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CostTime = "AI耗时：" + elapsedTime;
                            });
                            string log = "ID:" + resultList.Id[0].ToString() + "   Score:" + resultList.Score[0].ToString("f3");
                            if (IslogDisp) Application.Current.Dispatcher.Invoke(() =>
                            {
                                imageFiles.TextBox.Document.Blocks.Clear();
                            });
                            Log.Debug(log);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ShowImage(srcImage);
                            });
                        }
                        else if (Select_AI_Type =="Cpu新")
                        {
                            // The Cpu新 branch chooses its output by AI_Cpu_Disp.class_ID: 3 draws
                            // a mask, 1 logs the first result, and 2 draws labeled boxes. Any
                            // other value draws nothing, and the task just closes the dialog.
                            if(EVDll.AI_CpuALL.AI_Cpu_Disp.class_ID==3)
                            {
                                // The type argument names the result asked of Run: Bitmap here for
                                // the mask, ResultList in the two branches below.
                                System.Drawing.Bitmap cpuMaskBitmap = EVDll.AI_CpuALL.AI_Cpu_Disp.Run<System.Drawing.Bitmap>(bitmap, ref erro, CONF_THRESHOLD, NMS_THRESHOLD);
                                if (erro != "")
                                {
                                    stopwatch.Stop();

                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ImageSource.view.Loading.Close(Loading);
                                        MessageBoxR.ConfirmGlobal(erro);
                                        imageFiles.Focus();
                                    });
                                    return;
                                }
                                stopwatch.Stop();
                                elapsedTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    CostTime = "AI耗时：" + elapsedTime;
                                });
                                Mat mat = srcImage;
                                if (channels == 1)
                                {
                                    mat = new Mat(srcImage.Rows, srcImage.Cols, MatType.CV_8UC3);
                                    Cv2.CvtColor(srcImage, mat, ColorConversionCodes.GRAY2BGR);
                                }
                                elapsedTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    CostTime = "AI耗时：" + elapsedTime;
                                });
                                Mat mask = BitmapToMat(cpuMaskBitmap);
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ShowImage(DrawColorMask(mask, mat));
                                });
                            }
                            else if(EVDll.AI_CpuALL.AI_Cpu_Disp.class_ID == 1)
                            {
                                // Classification result for class_ID 1; as in GPU分类, only index 0
                                // is logged and the plain srcImage is shown.
                                EVDll.AI_CpuALL.AI_Cpu_All.ResultList resultList = EVDll.AI_CpuALL.AI_Cpu_Disp.Run<EVDll.AI_CpuALL.AI_Cpu_All.ResultList>(bitmap, ref erro, CONF_THRESHOLD, NMS_THRESHOLD);
                                if (erro != "")
                                {
                                    stopwatch.Stop();
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ImageSource.view.Loading.Close(Loading);
                                        MessageBoxR.ConfirmGlobal(erro);
                                        imageFiles.Focus();
                                    });
                                    return;
                                }
                                stopwatch.Stop();
                                elapsedTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    CostTime = "AI耗时：" + elapsedTime;
                                });
                                string log = "ID:" + resultList.Id[0].ToString() + "   Score:" + resultList.Score[0].ToString("f3");
                                if (IslogDisp) Application.Current.Dispatcher.Invoke(() =>
                                {
                                    imageFiles.TextBox.Document.Blocks.Clear();
                                });
                                Log.Debug(log);
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ShowImage(srcImage);
                                });
                            }
                            else if (EVDll.AI_CpuALL.AI_Cpu_Disp.class_ID == 2)
                            {
                                // Box result for class_ID 2, drawn with the same center and
                                // half-length arithmetic and the same labels as GPU目标检测.
                                EVDll.AI_CpuALL.AI_Cpu_All.ResultList resultList = EVDll.AI_CpuALL.AI_Cpu_Disp.Run<EVDll.AI_CpuALL.AI_Cpu_All.ResultList>(bitmap, ref erro, CONF_THRESHOLD, NMS_THRESHOLD);
                                if (erro != "")
                                {
                                    stopwatch.Stop();
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        ImageSource.view.Loading.Close(Loading);
                                        MessageBoxR.ConfirmGlobal(erro);
                                        imageFiles.Focus();
                                    });
                                    return;
                                }
                                stopwatch.Stop();
                                elapsedTime = stopwatch.ElapsedMilliseconds.ToString() + "ms";
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    CostTime = "AI耗时：" + elapsedTime;
                                });
                                Mat mat = srcImage;
                                if (channels == 1)
                                {
                                    mat = new Mat(srcImage.Rows, srcImage.Cols, MatType.CV_8UC3);
                                    Cv2.CvtColor(srcImage, mat, ColorConversionCodes.GRAY2BGR);
                                }
                                for (int i = 0; i < resultList.Id.Count; i++)
                                {
                                    int minx = Convert.ToInt16(resultList.X[i] - resultList.Length1[i]);
                                    int miny = Convert.ToInt16(resultList.Y[i] - resultList.Length2[i]);
                                    int width = Convert.ToInt16(resultList.Length1[i] * 2);
                                    int height = Convert.ToInt16(resultList.Length2[i] * 2);
                                    Cv2.Rectangle(mat, new OpenCvSharp.Rect(minx, miny, width, height), new Scalar(255 - resultList.Id[i] * 10, 0, 0), 1);
                                    Cv2.PutText(mat, "ID:" + resultList.Id[i].ToString() + "   Score:" + resultList.Score[i].ToString("f3"), new OpenCvSharp.Point(resultList.X[i], resultList.Y[i]), HersheyFonts.HersheySimplex, 0.4, new Scalar(0, 0, 255));
                                }
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    ShowImage(mat);
                                });
                            }
                        }

                    }
                    // Normal end of the task. It closes the dialog, including when ImagePath was
                    // missing and no branch ran.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ImageSource.view.Loading.Close(Loading);
                    });
                   
                }).ContinueWith(task =>
                {
                    // An exception inside the task closes the loading window and goes to the log.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ImageSource.view.Loading.Close(Loading);
                    });
                    // A faulted task stores an AggregateException; InnerException unwraps the real
                    // error, and only its message is logged.
                    Log.Error(task.Exception.InnerException.Message, true);
                }, TaskContinuationOptions.OnlyOnFaulted);
                // Runs right after the task is started, not after inference has finished.
                Isopen = DeviceState;
               
            }
            catch (Exception ex)
            {
                // Only exceptions raised before the task starts reach here. Exceptions inside the
                // task go to the continuation instead.
                Isopen = DeviceState;
                Log.Error(ex.Message,true);
            }
        }

        /// <summary>
        /// Acts as a toggle. When DeviceState is true it closes through AI_Close; otherwise it
        /// initializes the model for Select_AI_Type from AI_Path on a worker task.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand AI_Init => new GalaSoft.MvvmLight.Command.RelayCommand(
                    () =>
                    {
                        try
                        {
                            

                            string erro = "";
                            if (DeviceState)
                            {
                                AI_Close();
                                return;
                            }

                         
                            // Init runs off the UI thread so the loading dialog can be shown while
                            // the model loads. The command returns immediately.
                            Task.Run(() =>
                         {
                             Application.Current.Dispatcher.Invoke(() =>
                             {
                                 Loading = ImageSource.view.Loading.ShowLoading(imageFiles, null, "AI加载中.....");
                             });
                             // Every branch follows one pattern. It calls Init, then on a
                             // non-empty erro closes the dialog, shows the text, copies
                             // DeviceState to Isopen and returns without touching Lock. On success
                             // it sets DeviceState to true.
                             if (Select_AI_Type == "cpu")
                             {
                                 AI_Cpu_Disp.Init(AI_Path, ref erro);
                                 if (erro != "")
                                 {
                                     Application.Current.Dispatcher.Invoke(() =>
                                     {
                                         ImageSource.view.Loading.Close(Loading);
                                         MessageBoxR.ConfirmGlobal(erro);
                                         imageFiles.Focus();
                                     });
                                     Isopen = DeviceState;
                                     return;
                                 }
                                 DeviceState = true;
                             }
                             else if (Select_AI_Type == "gpu")
                             {
                                 AI_Gpu_Disp.Init(AI_Path, ref erro);
                                 if (erro != "")
                                 {
                                     Application.Current.Dispatcher.Invoke(() =>
                                     {
                                         ImageSource.view.Loading.Close(Loading);
                                         MessageBoxR.ConfirmGlobal(erro);
                                         imageFiles.Focus();
                                     });
                                     Isopen = DeviceState;
                                     return;
                                 }
                                 DeviceState = true;
                             }
                             else if (Select_AI_Type == "cpu_cls")
                             {
                                 AI_Cpu_Cls_Disp.Init(AI_Path, ref erro);
                                 if (erro != "")
                                 {
                                     Application.Current.Dispatcher.Invoke(() =>
                                     {
                                         ImageSource.view.Loading.Close(Loading);
                                         MessageBoxR.ConfirmGlobal(erro);
                                         imageFiles.Focus();
                                     });
                                     Isopen = DeviceState;
                                     return;
                                 }
                                 DeviceState = true;
                             }
                             else if (Select_AI_Type == "gpu_detection")
                             {
                                 // gpu_detection checks the file extension instead of an error
                                 // string. GetExtension includes the dot and the comparison is
                                 // case-sensitive, so "model.ENGINE" is rejected.
                                 if (System.IO.Path.GetExtension(AI_Path) != ".engine")
                                 {
                                     Application.Current.Dispatcher.Invoke(() =>
                                     {
                                         ImageSource.view.Loading.Close(Loading);
                                         MessageBoxR.ConfirmGlobal("未加载正确的Gpu模型文件，请选择正确带.engine结尾的模型文件");
                                         imageFiles.Focus();
                                     });
                                     Isopen = DeviceState;
                                     return;
                                 }
                                 // This Init returns no error string, so DeviceState is set right
                                 // after the call unless the call throws.
                                 AI_gpu_Detection_Disp.Init(AI_Path);
                                 DeviceState = true;
                             }
                             else if (Select_AI_Type == "GPU目标检测")
                             {
                                 // The three GPU types pass 2, 3 and 1 to the same Init. RunEx
                                 // chooses the matching Run overload from the same Select_AI_Type
                                 // values.
                                 EVDll.AI_GpuALL.AI_Gpu_Disp.Init(AI_Path, 2, ref erro);
                                 if (erro != "")
                                 {
                                     Application.Current.Dispatcher.Invoke(() =>
                                     {
                                         ImageSource.view.Loading.Close(Loading);
                                         MessageBoxR.ConfirmGlobal(erro);
                                         imageFiles.Focus();
                                     });
                                     Isopen = DeviceState;
                                     return;
                                 }
                                 DeviceState = true;
                             }
                             else if (Select_AI_Type == "GPU分割")
                             {
                                 EVDll.AI_GpuALL.AI_Gpu_Disp.Init(AI_Path, 3, ref erro);
                                 if (erro != "")
                                 {
                                     Application.Current.Dispatcher.Invoke(() =>
                                     {
                                         ImageSource.view.Loading.Close(Loading);
                                         MessageBoxR.ConfirmGlobal(erro);
                                         imageFiles.Focus();
                                     });
                                     Isopen = DeviceState;
                                     return;
                                 }
                                 DeviceState = true;
                             }
                             else if (Select_AI_Type == "GPU分类")
                             {
                                 EVDll.AI_GpuALL.AI_Gpu_Disp.Init(AI_Path, 1, ref erro);
                                 if (erro != "")
                                 {
                                     Application.Current.Dispatcher.Invoke(() =>
                                     {
                                         ImageSource.view.Loading.Close(Loading);
                                         MessageBoxR.ConfirmGlobal(erro);
                                         imageFiles.Focus();
                                     });
                                     Isopen = DeviceState;
                                     return;
                                 }
                                 DeviceState = true;
                             }
                             else if (Select_AI_Type == "Cpu新")
                             {
                                 EVDll.AI_CpuALL.AI_Cpu_Disp.Init(AI_Path, ref erro);
                                 if (erro != "")
                                 {
                                     Application.Current.Dispatcher.Invoke(() =>
                                     {
                                         ImageSource.view.Loading.Close(Loading);
                                         MessageBoxR.ConfirmGlobal(erro);
                                         imageFiles.Focus();
                                     });
                                     Isopen = DeviceState;
                                     return;
                                 }
                                 DeviceState = true;
                             }
                             // Reached on success, and also when Select_AI_Type matches no branch.
                             // In that case DeviceState stays false, Lock becomes true and no
                             // model is loaded.
                             Lock = !DeviceState;
                             Isopen = DeviceState;
                             Application.Current.Dispatcher.Invoke(() =>
                             {
                                 ImageSource.view.Loading.Close(Loading);
                             });
                         }).ContinueWith(task =>
                         {
                             // A model Init that throws closes the loading window, goes to the log
                             // and returns Isopen to its previous value.
                             Application.Current.Dispatcher.Invoke(() =>
                             {
                                 ImageSource.view.Loading.Close(Loading);
                             });
                             Log.Error(task.Exception.InnerException.Message, true);
                             Isopen = DeviceState;
                         }, TaskContinuationOptions.OnlyOnFaulted);
                        }

                        catch (Exception ex)
                        {
                            // Only exceptions raised before the task starts land here. Model state
                            // is reset to closed and Lock to true.
                            Log.Error(ex.Message,true);
                            DeviceState = false;
                            Lock =! DeviceState;
                        }
                    });


        /// <summary>
        /// Starts the external program main.exe from an ISAT_windows folder under the application
        /// base directory. The working directory is set to that folder, so the program resolves
        /// relative paths from there.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand LabelImage => new GalaSoft.MvvmLight.Command.RelayCommand(

            () =>
            {
                string exePath = AppDomain.CurrentDomain.BaseDirectory;
                string ISATPath = exePath + "\\ISAT_windows" + "\\main.exe";
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = ISATPath;
                startInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(ISATPath);
                try
                {
                    // Process.Start throws when the file is missing or cannot be started. The full
                    // exception text, stack included, is then shown in a message box.
                    Process.Start(startInfo);
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBoxR.ConfirmGlobal(ex.ToString()); imageFiles.Focus();
                    });

                }


            });   
       /// <summary>
       /// Closes the engine that matches the current Select_AI_Type, so the selection at close time
       /// decides which Close runs; the three GPU types share one Close. DeviceState and Lock are
       /// reset only when Close does not throw; otherwise the error is logged and the state is
       /// kept.
       /// </summary>
       private void AI_Close()
        {
            try
            {
                if (Select_AI_Type=="cpu")
                AI_Cpu_Disp.Close();
                else if (Select_AI_Type == "gpu")
                    AI_Gpu_Disp.Close();
                else if (Select_AI_Type == "cpu_cls")
                    AI_Cpu_Cls_Disp.Close();
                else if (Select_AI_Type == "gpu_detection")
                    AI_gpu_Detection_Disp.Close();
                else if (Select_AI_Type == "GPU目标检测")
                    EVDll.AI_GpuALL.AI_Gpu_Disp.Close();
                else if (Select_AI_Type == "GPU分割")
                    EVDll.AI_GpuALL.AI_Gpu_Disp.Close();
                else if (Select_AI_Type == "GPU分类")
                    EVDll.AI_GpuALL.AI_Gpu_Disp.Close();
                else if (Select_AI_Type == "Cpu新")
                    EVDll.AI_CpuALL.AI_Cpu_Disp.Close();
                DeviceState = false;
                Lock = !DeviceState;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, true);
            }

        }
        #endregion

        #endregion



        #region 方法
        #region 图像处理方法

        /// <summary>
        /// Colors the labeled pixels of a single-label mask and blends the result half and half
        /// with Inputimage. Pixels outside the mask's bounding rectangle stay black in the palette,
        /// so the output there is the input at half brightness.
        /// </summary>
        public Mat DrawColorMask(Mat mat, Mat Inputimage)
        {
            // Allocated before the try so the catch can return it. It has the mask's size and
            // Inputimage's type.
            Mat imageWithMask = new Mat(mat.Rows, mat.Cols, Inputimage.Type());
            try
            {
                Mat palette = new Mat(mat.Rows, mat.Cols, MatType.CV_8UC3, Scalar.All(0)); // 掩码图像掩膜
                Mat grayMask = new Mat();
                // A binary threshold at 0 turns every non-zero mask pixel into 255. BoundingRect
                // therefore covers all labeled pixels, and the loops skip empty margins.
                Cv2.Threshold(mat, grayMask, 0, 255, ThresholdTypes.Binary); //  非 0 的部分是掩码
                OpenCvSharp.Rect boundingRect = Cv2.BoundingRect(grayMask); //  获取掩码图像的包围矩形
                // RandomArrays supplies per-label color components. Entries 0 to 4 serve mask
                // values 1 to 5, and a new instance is created on each call.
                RandomArrays randomArrays = new RandomArrays();
                // 处理掩码图像中于包围矩形重合部分的掩码值
                for (int y = boundingRect.Top; y < boundingRect.Bottom; y++)
                {
                    // Rows, then columns, of the bounding rectangle only; Bottom and Right are
                    // exclusive limits.
                    for (int x = boundingRect.Left; x < boundingRect.Right; x++)
                    {
                        // 获取掩码图像中的颜色
                        Vec3b colorMask = mat.Get<Vec3b>(y, x);
                        // 获取掩码图像中的掩码值
                        byte maskValue = mat.Get<byte>(y, x);

                        // Mask values 1 to 5 pick palette entries 0 to 4. A value of 0, or any
                        // value above 5, copies colorMask into the palette instead.
                        if (maskValue == 1)
                        {
                            byte red = (byte)randomArrays.Array1[0];
                            byte green = (byte)randomArrays.Array2[0];
                            byte blue = (byte)randomArrays.Array3[0];

                            palette.Set(y, x, new Vec3b(red, green, blue));
                        }
                        else if (maskValue == 2)
                        {
                            byte red = (byte)randomArrays.Array1[1];
                            byte green = (byte)randomArrays.Array2[1];
                            byte blue = (byte)randomArrays.Array3[1];

                            palette.Set(y, x, new Vec3b(red, green, blue));
                        }
                        else if (maskValue == 3)
                        {
                            byte red = (byte)randomArrays.Array1[2];
                            byte green = (byte)randomArrays.Array2[2];
                            byte blue = (byte)randomArrays.Array3[2];

                            palette.Set(y, x, new Vec3b(red, green, blue));
                        }
                        else if (maskValue == 4)
                        {
                            byte red = (byte)randomArrays.Array1[3];
                            byte green = (byte)randomArrays.Array2[3];
                            byte blue = (byte)randomArrays.Array3[3];

                            palette.Set(y, x, new Vec3b(red, green, blue));
                        }
                        else if (maskValue == 5)
                        {
                            byte red = (byte)randomArrays.Array1[4];
                            byte green = (byte)randomArrays.Array2[4];
                            byte blue = (byte)randomArrays.Array3[4];

                            palette.Set(y, x, new Vec3b(red, green, blue));
                        }
                        else
                        {
                            palette.Set(y, x, colorMask);
                        }

                    }
                }
                // AddWeighted then writes every pixel of imageWithMask as 0.5·input + 0.5·palette.
                // For example, input (100, 50, 200) over a black palette pixel gives (50, 25,
                // 100). Inputimage must match the CV_8UC3 palette in size and type.
                Inputimage.CopyTo(imageWithMask, null);
                // 将 mask 叠加到原图上
                OpenCvSharp.Cv2.AddWeighted(Inputimage, 0.5, palette, 0.5, 0, imageWithMask);
                return imageWithMask;
               

            }
            catch (Exception ex)
            {
                // On error, the message goes to the console and the preallocated Mat is returned
                // as it stands.
                Console.WriteLine(ex.Message);
                return imageWithMask;
               
            }

        }
        /// <summary>
        /// Copies a 24bpp or 8bpp indexed Bitmap into a new Mat pixel by pixel. A null bitmap gives
        /// an empty Mat, and any other pixel format throws NotSupportedException before the bits
        /// are locked.
        /// </summary>
        public static Mat BitmapToMat(System.Drawing.Bitmap bitmap)
        {
            Mat mat = new Mat();
            if (bitmap != null)
            {
                MatType type;
                switch (bitmap.PixelFormat)
                {
                    case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                        type = MatType.CV_8UC3;
                        break;
                    case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                        type = MatType.CV_8UC1;
                        break;
                    default:
                        throw new NotSupportedException("Unsupported pixel format.");
                }

                mat = new Mat(bitmap.Height, bitmap.Width, type);

                // LockBits exposes the raw rows. Each row is Stride bytes long, padded to a
                // multiple of four, so a 5-pixel 24bpp row holds 15 data bytes inside a 16-byte
                // stride.
                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);

                IntPtr bitmapDataIntPtr = bitmapData.Scan0;

                unsafe
                {
                    byte* ptr = (byte*)bitmapDataIntPtr.ToPointer();

                    if (type == MatType.CV_8UC1)
                    {
                        // 256色灰度图
                        for (int y = 0; y < bitmap.Height; y++)
                        {
                            for (int x = 0; x < bitmap.Width; x++)
                            {
                                // For indexed bitmaps the palette index is copied as is and the
                                // palette itself is ignored. This gives gray levels only when
                                // entry i is gray i, as MatToBitmap builds it.
                                byte value = ptr[y * bitmapData.Stride + x];
                                mat.Set<byte>(y, x, value);
                            }
                        }
                    }
                    else if (type == MatType.CV_8UC3)
                    {
                        // 真彩色图
                        for (int y = 0; y < bitmap.Height; y++)
                        {
                            for (int x = 0; x < bitmap.Width; x++)
                            {
                                // 24bpp GDI+ pixels lie in memory as B, G, R, the same order
                                // OpenCV uses, so the bytes map across without swapping.
                                byte blue = ptr[y * bitmapData.Stride + x * 3];
                                byte green = ptr[y * bitmapData.Stride + x * 3 + 1];
                                byte red = ptr[y * bitmapData.Stride + x * 3 + 2];
                                mat.Set<Vec3b>(y, x, new Vec3b(blue, green, red));
                            }
                        }
                    }
                }

                bitmap.UnlockBits(bitmapData);
            }

            return mat;
        }
        /// <summary>
        /// Copies a Mat into a new Bitmap, reading the Mat as raw bytes. A 1-channel Mat becomes an
        /// 8bpp indexed bitmap with a gray palette; any other channel count becomes a 24bpp bitmap.
        /// </summary>
        public static unsafe  System.Drawing.Bitmap MatToBitmap(Mat mat)
        {
            int channels = mat.Channels();

            System.Drawing.Bitmap bitmap;
            System.Drawing.Imaging. BitmapData bitmapData;

            if (channels == 1)
            {
                // 单通道图像,256色灰度图像，每个像素占8位
                bitmap = new System.Drawing.Bitmap(mat.Width, mat.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                System.Drawing.Imaging.ColorPalette palette = bitmap.Palette;
                // Indexed bitmaps show color only through their palette, so each index i is set to
                // (i, i, i) for the values to display as gray levels.
                for (int i = 0; i < 256; i++)
                {
                    palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                }
                bitmap.Palette = palette;
            }
            else
            {
                // 多通道图像,真彩色图像，每个像素由R、G、B三种颜色组成,每个像素占24位
                bitmap = new System.Drawing.Bitmap(mat.Width, mat.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            }

            bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, mat.Width, mat.Height),
                System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);

            byte* matDataPtr = (byte*)mat.DataPointer;
            byte* bitmapDataPtr = (byte*)bitmapData.Scan0;
            //逐行、逐列将该位图的像素值复制到灰度图像数据指针指向的数组中  pixel_size = channel_num * (data_depth / 8)
            if (channels == 1)
            {
                for (int y = 0; y < mat.Height; y++)
                { //遍历行
                    for (int x = 0; x < mat.Width; x++)
                    { //遍历列
                        // Source rows are stepped by mat.Cols, which addresses a continuous
                        // 1-channel Mat correctly. Destination rows are stepped by Stride, which
                        // includes the padding.
                        bitmapDataPtr[x + (y * bitmapData.Stride)] = matDataPtr[x + y * mat.Cols];
                    }
                }
            }
            else
            {
                // 多通道图像，根据实际通道数复制像素值
                int pixelSize = 3; // 每个像素占用的字节数,RGB为24位，即灰度图8位的3倍
                for (int y = 0; y < mat.Height; y++)
                {
                    // Example: for a 640-wide 3-channel 8-bit Mat, row y starts at byte y × 1920
                    // in the Mat and at y × Stride in the bitmap; here Stride is also 1920, since
                    // that width is already a multiple of four.
                    byte* matRowPtr = matDataPtr + y * (int)mat.ElemSize() * mat.Cols;
                    byte* bitmapRowPtr = bitmapDataPtr + y * bitmapData.Stride;

                    for (int x = 0; x < mat.Width; x++)
                    {
                        // Advances by the Mat channel count but writes only the first three bytes.
                        // For a 4-channel Mat this takes B, G and R and drops the fourth byte.
                        // ElemSize in the row offset equals channels only for 8-bit depth.
                        byte* matPixelPtr = matRowPtr + x * channels;
                        byte* bitmapPixelPtr = bitmapRowPtr + x * pixelSize;
                        //彩色图像的BGR像素通道值写入位图（B通道，需采用小尾方式写入）
                        bitmapPixelPtr[2] = matPixelPtr[2];//第三个通道map文件R
                        bitmapPixelPtr[1] = matPixelPtr[1];//第二个通道
                        bitmapPixelPtr[0] = matPixelPtr[0];//第一个通道map文件B
                    }
                }
            }
            // The bitmap is returned unlocked, and the caller owns it.
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        #endregion

        #endregion

        /// <summary>
        /// Rotates about the image center by angle degrees; in OpenCV, positive angles turn
        /// counter-clockwise. The output keeps the input size, so corners that move outside are cut
        /// off and uncovered areas are filled black by the default constant border.
        /// </summary>
        private Mat Roateimage(Mat mat,double angle)
        {
            // The halves use integer division before the cast, so a 641 × 481 image gets center
            // (320, 240).
            Point2f center = new Point2f((float)(mat.Cols / 2), (float)(mat.Rows / 2));
            // Scale 1.0 rotates without enlarging or shrinking the content.
            double scale = 1.0;
            //获取旋转矩阵
            Mat m = Cv2.GetRotationMatrix2D(center, angle, scale);
           //旋转图像
            Mat rotatedImage = new Mat();
            Cv2.WarpAffine(mat, rotatedImage, m, mat.Size(), InterpolationFlags.Linear);
            return rotatedImage;
        }
        #region 执行方法

        /// <summary>
        /// 执行运行

        /// </summary>
        /// <param name="manual"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool ExcuteRun(bool manual = false,string str = "Next")
        {
            // Chooses and loads the image for a run. In folder mode it moves index according to
            // str and reads the selected file; in AssignImage mode it reads ImagePath as set. With
            // neither mode set it loads nothing and returns true. False means no usable image was
            // read.
            try
            {
                // lockObject is NonSerialized, so it is null after deserialization and is
                // recreated here before locking.
                if (lockObject == null)
                    lockObject = new object();
                // The lock keeps one caller at a time selecting and reading the image, so index,
                // ImagePath and image change together.
                lock (lockObject)
                {

                    if (FolderImage)
                    {
                        // An empty list shows the failure indicator. Hidden keeps the element's
                        // layout space, unlike the Collapsed used in RunEx.
                        if (!ImageInfos.Any())
                        {
                            ResultTrue = Visibility.Hidden;
                            ResultFalse = Visibility.Visible;
                            return false;
                        }
                        // With Loop set, the index wraps: with 5 images, Next from 4 gives 0 and
                        // Previous from 0 gives 4. Without Loop, or with any other str, the index
                        // stays and the same image is read again.
                        if (str == "Next" && Loop)
                            index = index == ImageInfos.Count() - 1 ? 0 : index + 1;
                        else if (str == "Previous" && Loop)
                            index = index == 0 ? ImageInfos.Count() - 1 : index - 1;
                        SeletedImageInfo = ImageInfos[index];
                        ImagePath = SeletedImageInfo.ImagePath;

                        // ImRead does not throw on a missing or unreadable file; it returns an
                        // empty image.
                        image = OpenCvSharp.Cv2.ImRead(ImagePath);
                        // Both load paths treat an empty Mat as failure and show ResultFalse
                        // before returning false.
                        if (image.Empty())
                        {
                            ResultTrue = Visibility.Hidden;
                            ResultFalse = Visibility.Visible;
                            return false;
                        }

                    
                    }
                    else if (AssignImage)
                    {
                        image = OpenCvSharp.Cv2.ImRead(ImagePath);
                        if (image.Empty())
                        {
                            ResultTrue = Visibility.Hidden;
                            ResultFalse = Visibility.Visible;
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged through the dispatcher and reported as false, so RunEx
                // shows the failure indicator and starts no inference.
                Application.Current.Dispatcher.Invoke(() => Log.Error(string.Format("执行ExcuteRun时发生异常: {0}", ex), true));
                return false;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        public bool Load(string Path)
        {
            try
            {
                return true;
            }

            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Log.Error(ex.ToString(),true);
                });
                return false;
            }
        }

        public bool CloseDevice()
        {
            
            return true;
        }

        public bool OpenDevice()
        {
            
            return true;
        }
        #endregion

        public override void ImageFiles_Closed(object sender, EventArgs e)
        {
            
        }

    }

   


}
