using System.Drawing;

namespace EVMETOR.eShop.Tools.Properties
{
    /// <summary>
    /// 监控中心的状态图片：绿色为已启动，灰色为未启动
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Open { get { return Lamp(16, Color.LimeGreen, true); } }
        internal static Bitmap NoOpen { get { return Lamp(16, Color.Gray, true); } }
        internal static Bitmap SysServerStart { get { return Lamp(48, Color.LimeGreen, false); } }
        internal static Bitmap SysServerNoStart { get { return Lamp(48, Color.Gray, false); } }

        private static Bitmap Lamp(int size, Color color, bool round)
        {
            Bitmap bmp = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Brush brush = new SolidBrush(color))
            {
                if (round)
                {
                    g.FillEllipse(brush, 0, 0, size - 1, size - 1);
                }
                else
                {
                    g.FillRectangle(brush, size / 6, 0, size * 2 / 3, size - 1);
                }
            }
            return bmp;
        }
    }
}
