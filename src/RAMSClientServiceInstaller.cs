/*
 * Installer picked up by the install tooling through RunInstaller. It registers the service to
 * start automatically under LocalSystem, after the Event Log service.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace RAMSClientService
{
    [RunInstaller(true)]
    public partial class RAMSClientServiceInstaller : System.Configuration.Install.Installer
    {
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        public RAMSClientServiceInstaller()
        {
            InitializeComponent();
        }
    }
}
