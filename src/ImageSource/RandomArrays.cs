using System;

namespace ImageSource
{
    /// <summary>
    /// 随机颜色
    /// </summary>
    public class RandomArrays
    {
        /// <summary>
        /// 类别1到5的红色分量
        /// </summary>
        public int[] Array1 { get; }

        /// <summary>
        /// 类别1到5的绿色分量
        /// </summary>
        public int[] Array2 { get; }

        /// <summary>
        /// 类别1到5的蓝色分量
        /// </summary>
        public int[] Array3 { get; }

        public RandomArrays()
        {
            Random random = new Random();
            Array1 = new int[5];
            Array2 = new int[5];
            Array3 = new int[5];
            for (int i = 0; i < 5; i++)
            {
                Array1[i] = random.Next(0, 256);
                Array2[i] = random.Next(0, 256);
                Array3[i] = random.Next(0, 256);
            }
        }
    }
}
