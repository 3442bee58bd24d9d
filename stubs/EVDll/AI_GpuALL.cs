// Stand-in for the GPU library of the vendor's EVDll, which can't be had: the model type given to
// Init (1 classification, 2 detection, 3 segmentation) picks how Run answers.
using System.Drawing;

namespace EVDll.AI_GpuALL
{
    /// <summary>
    /// GPU通用模型
    /// </summary>
    public class AI_GpuALL
    {
        public class ResultList : ResultListBase
        {
        }
    }

    /// <summary>
    /// GPU通用模型调用
    /// </summary>
    public static class AI_Gpu_Disp
    {
        private static readonly StubModel model = new StubModel();

        private static int modelType;

        public static void Init(string path, int type, ref string erro)
        {
            modelType = type;
            model.Init(path, ref erro);
        }

        /// <summary>
        /// 分类或检测，没有阈值参数，按0.5计
        /// </summary>
        public static AI_GpuALL.ResultList Run(Bitmap image, ref string erro)
        {
            if (modelType == 1)
            {
                return model.ClassifyList<AI_GpuALL.ResultList>(image, ref erro, 0.5);
            }
            return model.Detect<AI_GpuALL.ResultList>(image, ref erro, 0.5);
        }

        /// <summary>
        /// 分割
        /// </summary>
        public static Bitmap Run(Bitmap image, ref string erro, double conf, double nms)
        {
            return model.Segment(image, ref erro, conf);
        }

        public static void Close()
        {
            model.Close();
        }
    }
}
