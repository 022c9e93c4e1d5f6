/*
 * Registers the service under the LocalSystem account with delayed automatic start. After install,
 * a WMI call on Win32_Service sets DesktopInteract on the installed service so it may use the
 * desktop.
 */
using System.Configuration.Install;
using System.Management;
using System.ServiceProcess;

namespace DGMServer
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void DGMServiceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            ConnectionOptions options = new ConnectionOptions()
            {
                Impersonation = ImpersonationLevel.Impersonate
            };
            ManagementScope scope = new ManagementScope(@"root\CIMV2", options);
            scope.Connect();

            // The lookup uses the installer's ServiceName, so a rename in InitializeComponent
            // carries over here.
            ManagementObject managementObject = new ManagementObject(
                new ManagementPath("Win32_Service.Name='" + this.DGMServiceInstaller.ServiceName + "'"));
            ManagementBaseObject managementBaseObject =
                managementObject.GetMethodParameters("Change");
            managementBaseObject["DesktopInteract"] = true;
            managementObject.InvokeMethod("Change", managementBaseObject, null);
        }
    }
}
