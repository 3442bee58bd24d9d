// Stand-in for the CPU library of the vendor's EVDll, which can't be had: the model file's name
// gives class_ID ("-seg" 3 segmentation, "-cls" 1 classification, else 2 detection).
using System.Drawing;
using System.IO;

namespace EVDll.AI_CpuALL
{
    /// <summary>
    /// CPU通用模型
    /// </summary>
    public class AI_Cpu_All
    {
        public class ResultList : ResultListBase
        {
        }
    }

    /// <summary>
    /// CPU通用模型调用
    /// </summary>
    public static class AI_Cpu_Disp
    {
        private static readonly StubModel model = new StubModel();

        /// <summary>
        /// 模型类型
        /// </summary>
        public static int class_ID;

        public static void Init(string path, ref string erro)
        {
            if (model.Init(path, ref erro))
            {
                string name = Path.GetFileName(path);
                class_ID = name.Contains("-seg") ? 3 : name.Contains("-cls") ? 1 : 2;
            }
        }

        /// <summary>
        /// T为Bitmap（分割）或AI_Cpu_All.ResultList（分类、检测）
        /// </summary>
        public static T Run<T>(Bitmap image, ref string erro, double conf, double nms)
        {
            if (class_ID == 3)
            {
                return (T)(object)model.Segment(image, ref erro, conf);
            }
            if (class_ID == 1)
            {
                return (T)(object)model.ClassifyList<AI_Cpu_All.ResultList>(image, ref erro, conf);
            }
            return (T)(object)model.Detect<AI_Cpu_All.ResultList>(image, ref erro, conf);
        }

        public static void Close()
        {
            model.Close();
        }
    }
}
