// Stand-ins for the static classes of the vendor's EVDll inference library, which can't be had:
// each hands its calls to a StubModel.
using System.Drawing;

namespace EVDll
{
    /// <summary>
    /// 分割模型调用，每个派生类因类型参数不同而有自己的模型
    /// </summary>
    public class SegmentationDisp<TDisp>
    {
        private static readonly StubModel model = new StubModel();

        public static void Init(string path, ref string erro)
        {
            model.Init(path, ref erro);
        }

        public static Bitmap Run(Bitmap image, ref string erro, double conf, double nms)
        {
            return model.Segment(image, ref erro, conf);
        }

        public static void Close()
        {
            model.Close();
        }
    }

    /// <summary>
    /// CPU分割
    /// </summary>
    public class AI_Cpu_Disp : SegmentationDisp<AI_Cpu_Disp>
    {
    }

    /// <summary>
    /// GPU分割
    /// </summary>
    public class AI_Gpu_Disp : SegmentationDisp<AI_Gpu_Disp>
    {
    }

    /// <summary>
    /// CPU分类
    /// </summary>
    public static class AI_Cpu_Cls_Disp
    {
        private static readonly StubModel model = new StubModel();

        public static void Init(string path, ref string erro)
        {
            model.Init(path, ref erro);
        }

        public static Result Run(Bitmap image, ref string erro, double conf, double nms)
        {
            return model.Classify(image, ref erro, conf);
        }

        public static void Close()
        {
            model.Close();
        }
    }

    /// <summary>
    /// GPU目标检测
    /// </summary>
    public class AI_gpu_Detection
    {
        public class ResultList : ResultListBase
        {
        }
    }

    /// <summary>
    /// GPU目标检测，没有错误输出
    /// </summary>
    public static class AI_gpu_Detection_Disp
    {
        private static readonly StubModel model = new StubModel();

        public static void Init(string path)
        {
            string erro = "";
            model.Init(path, ref erro);
        }

        public static AI_gpu_Detection.ResultList Run(Bitmap image)
        {
            string erro = "";
            return model.Detect<AI_gpu_Detection.ResultList>(image, ref erro, 0.5);
        }

        public static void Close()
        {
            model.Close();
        }
    }
}
