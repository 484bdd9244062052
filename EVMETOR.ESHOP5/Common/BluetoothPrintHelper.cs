using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// 蓝牙小票（58mm，每行 32 个半角字符）打印内容：文本按 UTF-8 编码，汉字按两个字符宽计
    /// </summary>
    public class BluetoothPrintHelper
    {
        private const int LineWidth = 32;

        /// <summary>分隔线</summary>
        public string DashLine
        {
            get { return new string('-', LineWidth) + "\n"; }
        }

        /// <summary>双线分隔线</summary>
        public string DashLine2
        {
            get { return new string('=', LineWidth) + "\n"; }
        }

        public byte[] GetText(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        /// <summary>
        /// 左右两栏：左栏左对齐，右栏靠右，中间以空格补足一行宽度（放不下时至少隔一个空格）
        /// </summary>
        public byte[] GetTwoColumn(string left, string right)
        {
            left = left ?? string.Empty;
            right = right ?? string.Empty;
            string rightBody = right.TrimEnd('\n');
            int gap = LineWidth - Width(left) - Width(rightBody);
            return GetText(left + new string(' ', gap > 0 ? gap : 1) + right);
        }

        private static int Width(string s)
        {
            int w = 0;
            foreach (char c in s) w += c > 0xFF ? 2 : 1;
            return w;
        }
    }
}
