using System.Windows.Forms;

namespace EVMETOR.eShop.UIControl
{
    /// <summary>
    /// 功能窗体基类
    /// </summary>
    public class FrmBase : Form
    {
        /// <summary>
        /// 窗体对应的功能名称
        /// </summary>
        public string FrmFunName { get; set; }
    }
}
