using System.ComponentModel;
using System.Windows.Forms;

namespace EVMETOR.eShop.UIControl
{
    /// <summary>
    /// 文本框控件
    /// </summary>
    public class TextBoxEx : TextBox
    {
        /// <summary>
        /// 设计器使用：文本框随窗体的组件容器一起释放
        /// </summary>
        public TextBoxEx(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>
        /// 文本输入类型
        /// </summary>
        public int TextType { get; set; }
    }
}
