using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EVMETOR.eShop.UIControl
{
    /// <summary>
    /// 按钮控件
    /// </summary>
    public class ButtonEx : Button
    {
        /// <summary>
        /// 设计器使用：按钮随窗体的组件容器一起释放
        /// </summary>
        public ButtonEx(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>
        /// 文字颜色。窗体设计时给的是透明色，普通按钮画透明文字会看不见，此时改用系统文字颜色。
        /// </summary>
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value == Color.Transparent ? SystemColors.ControlText : value; }
        }
    }
}
