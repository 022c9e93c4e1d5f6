using System.Configuration.Install;
using System.ServiceProcess;

namespace DGMServer
{
    partial class ProjectInstaller
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.DGMServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.DGMServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // DGMServiceProcessInstaller
            // 
            this.DGMServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.DGMServiceProcessInstaller.Password = null;
            this.DGMServiceProcessInstaller.Username = null;
            // 
            // DGMServiceInstaller
            // 
            this.DGMServiceInstaller.DelayedAutoStart = true;
            this.DGMServiceInstaller.Description = "后台壁纸切换服务";
            this.DGMServiceInstaller.DisplayName = "DGM壁纸切换服务";
            this.DGMServiceInstaller.ServiceName = "DGM壁纸切换服务";
            this.DGMServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.DGMServiceInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.DGMServiceInstaller_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.DGMServiceProcessInstaller,
            this.DGMServiceInstaller});

        }

        #endregion

        private System.ServiceProcess.ServiceProcessInstaller DGMServiceProcessInstaller;
        private ServiceInstaller DGMServiceInstaller;
    }
}
