/*
 * Entry point that hands one DGMMainServer instance to the Windows service control manager.
 */
using System.ServiceProcess;

namespace DGMServer
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[]
            {
                new DGMMainServer()
            });
        }
    }
}
