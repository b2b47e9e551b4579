/*
 * Process entry point: it hands one RAMSClientService instance to the Windows service control
 * manager through ServiceBase.Run, which blocks until the service stops.
 */
using System.Configuration.Install;
using System.ServiceProcess;
namespace RAMSClientService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            System.ServiceProcess.ServiceBase[] ServicesToRun;
            ServicesToRun = new System.ServiceProcess.ServiceBase[] 
			{ 
				new RAMSClientService() 
			};
            System.ServiceProcess.ServiceBase.Run(ServicesToRun);
        }
    }
}
