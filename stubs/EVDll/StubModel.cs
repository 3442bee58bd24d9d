// Stand-in for the model of the vendor's EVDll inference library (OpenVINO .xml and TensorRT
// .engine models), which can't be had: it only checks that the model file exists, and computes
// its answers from the gray levels of the image it is given.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace EVDll
{
    /// <summary>
    /// 结果列表
    /// </summary>
    public class ResultListBase
    {
        public List<int> Id { get; } = new List<int>();

        /// <summary>
        /// 框中心
        /// </summary>
        public List<double> X { get; } = new List<double>();

        public List<double> Y { get; } = new List<double>();

        /// <summary>
        /// 半宽
        /// </summary>
        public List<double> Length1 { get; } = new List<double>();

        /// <summary>
        /// 半高
        /// </summary>
        public List<double> Length2 { get; } = new List<double>();

        public List<double> Score { get; } = new List<double>();
    }

    /// <summary>
    /// 分类结果
    /// </summary>
    public class Result
    {
        public int ID { get; set; }

        public double Score { get; set; }
    }

    /// <summary>
    /// 模型替身
    /// </summary>
    internal class StubModel
    {
        private string modelPath;

        public bool Init(string path, ref string erro)
        {
            if (!File.Exists(path))
            {
                erro = "模型文件不存在:" + path;
                return false;
            }
            modelPath = path;
            return true;
        }

        public void Close()
        {
            modelPath = null;
        }

        /// <summary>
        /// 分割：灰度/255不小于conf的像素为1，其余为0
        /// </summary>
        public Bitmap Segment(Bitmap image, ref string erro, double conf)
        {
            byte[] gray = GrayLevels(image, ref erro);
            if (gray == null)
            {
                return null;
            }
            Bitmap mask = new Bitmap(image.Width, image.Height, PixelFormat.Format8bppIndexed);
            BitmapData data = mask.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            byte[] row = new byte[image.Width];
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    row[x] = (byte)(gray[y * image.Width + x] / 255.0 >= conf ? 1 : 0);
                }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, image.Width);
            }
            mask.UnlockBits(data);
            return mask;
        }

        /// <summary>
        /// 分类：Score为平均灰度/255，不小于conf时ID为1
        /// </summary>
        public Result Classify(Bitmap image, ref string erro, double conf)
        {
            byte[] gray = GrayLevels(image, ref erro);
            if (gray == null)
            {
                return null;
            }
            double score = Average(gray) / 255.0;
            return new Result() { ID = score >= conf ? 1 : 0, Score = score };
        }

        public T ClassifyList<T>(Bitmap image, ref string erro, double conf) where T : ResultListBase, new()
        {
            T list = new T();
            Result result = Classify(image, ref erro, conf);
            if (result != null)
            {
                list.Id.Add(result.ID);
                list.Score.Add(result.Score);
            }
            return list;
        }

        /// <summary>
        /// 检测：一个框围住灰度/255不小于conf的像素，Score为它们在框内的占比
        /// </summary>
        public T Detect<T>(Bitmap image, ref string erro, double conf) where T : ResultListBase, new()
        {
            T list = new T();
            byte[] gray = GrayLevels(image, ref erro);
            if (gray == null)
            {
                return list;
            }
            int minX = image.Width, minY = image.Height, maxX = -1, maxY = -1, count = 0;
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    if (gray[y * image.Width + x] / 255.0 >= conf)
                    {
                        minX = Math.Min(minX, x);
                        minY = Math.Min(minY, y);
                        maxX = Math.Max(maxX, x);
                        maxY = Math.Max(maxY, y);
                        count++;
                    }
                }
            }
            if (count > 0)
            {
                double halfWidth = (maxX - minX + 1) / 2.0;
                double halfHeight = (maxY - minY + 1) / 2.0;
                list.Id.Add(0);
                list.X.Add(minX + halfWidth);
                list.Y.Add(minY + halfHeight);
                list.Length1.Add(halfWidth);
                list.Length2.Add(halfHeight);
                list.Score.Add(count / (4 * halfWidth * halfHeight));
            }
            return list;
        }

        private static double Average(byte[] gray)
        {
            long sum = 0;
            foreach (byte value in gray)
            {
                sum += value;
            }
            return (double)sum / gray.Length;
        }

        /// <summary>
        /// 每个像素的灰度，未加载模型时为null并设置erro
        /// </summary>
        private byte[] GrayLevels(Bitmap image, ref string erro)
        {
            if (modelPath == null)
            {
                erro = "AI模型未初始化";
                return null;
            }
            Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
            using (Bitmap rgb = image.Clone(rect, PixelFormat.Format24bppRgb))
            {
                BitmapData data = rgb.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                byte[] bytes = new byte[data.Stride * image.Height];
                Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                rgb.UnlockBits(data);
                byte[] gray = new byte[image.Width * image.Height];
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        int i = y * data.Stride + x * 3;
                        gray[y * image.Width + x] = (byte)((bytes[i + 2] * 299 + bytes[i + 1] * 587 + bytes[i] * 114) / 1000);
                    }
                }
                return gray;
            }
        }
    }
}
