using System;
using System.Drawing;
using System.ServiceProcess;
using System.Windows.Forms;
using EVMETOR.eShop.Tools.Properties;

namespace EVMETOR.eShop.Tools
{
    /// <summary>
    /// 监控中心主窗体：显示监控服务状态，打开监控设置
    /// </summary>
    public class FrmMain : Form
    {
        /// <summary>
        /// 监控服务名称，与监控设置中启停的服务相同
        /// </summary>
        private const string ServiceName = "eShop监控服务";

        private PictureBox picOpen = new PictureBox();
        private PictureBox picServerStart = new PictureBox();

        public FrmMain()
        {
            this.Text = "eShop系统监控中心";
            this.ClientSize = new Size(360, 200);
            this.StartPosition = FormStartPosition.CenterScreen;

            // FrmSysSet 按名称在 Controls 中找这两个图片框，故须直接放在窗体上
            picServerStart.Name = "picServerStart";
            picServerStart.Location = new Point(24, 24);
            picServerStart.Size = new Size(48, 48);
            picOpen.Name = "picOpen";
            picOpen.Location = new Point(90, 40);
            picOpen.Size = new Size(16, 16);
            Label lblService = new Label();
            lblService.Text = "监控服务：" + ServiceName;
            lblService.Location = new Point(112, 41);
            lblService.AutoSize = true;
            Button btnSysSet = new Button();
            btnSysSet.Text = "监控设置";
            btnSysSet.Location = new Point(24, 120);
            btnSysSet.Size = new Size(100, 30);
            btnSysSet.Click += btnSysSet_Click;
            this.Controls.AddRange(new Control[] { picServerStart, picOpen, lblService, btnSysSet });

            bool running = false;
            try
            {
                using (ServiceController sc = new ServiceController(ServiceName))
                {
                    running = sc.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception)
            {
                // 服务未安装或取不到状态时显示为未启动
            }
            picOpen.Image = running ? Resources.Open : Resources.NoOpen;
            picServerStart.Image = running ? Resources.SysServerStart : Resources.SysServerNoStart;
        }

        private void btnSysSet_Click(object sender, EventArgs e)
        {
            using (FrmSysSet frm = new FrmSysSet(this))
            {
                frm.ShowDialog(this);
            }
        }
    }
}
