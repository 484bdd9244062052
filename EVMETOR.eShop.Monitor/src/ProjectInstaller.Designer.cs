using System.Collections.Generic;
using System.ComponentModel;
using EVMETOR.Common;

namespace EVMETOR.eShop.Monitor
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private IContainer components = null;

        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            this.InitializeComponent();
            this.SetServiceName();
        }
        /// <summary>
        /// 设置服务名称、描述
        /// </summary>
        private void SetServiceName()
        {
            string serviceName = Gfunc.GetConfigValue("MonitorServiceName", "");
            this.serviceInstaller1.DisplayName = serviceName;
            this.serviceInstaller1.ServiceName = serviceName;
            this.serviceInstaller1.Description = serviceName;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "思迅eShop系统监控服务";
            this.serviceInstaller1.DisplayName = "思迅eShop系统监控服务";
            this.serviceInstaller1.ServiceName = "思迅eShop系统监控服务";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
    }
}
