// Stand-in for .NET Framework's InstallUtil.exe, run as "InstallUtil.exe [-u] <service exe>". It
// creates the exe's [RunInstaller(true)] installers and records each ServiceInstaller's service in
// the stand-in service manager's records, then raises its AfterInstall (Mono's ServiceInstaller
// does neither); -u removes the records.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using ServiceManager;

namespace InstallUtil
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool uninstall = args.Contains("-u");
            // The callers pass Windows paths.
            string exe = Path.GetFullPath(args.Last().Replace('\\', Path.DirectorySeparatorChar));
            try
            {
                IEnumerable<Installer> installers = Assembly.LoadFrom(exe).GetTypes()
                    .Where(x => typeof(Installer).IsAssignableFrom(x) && x.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true)
                    .Select(x => (Installer)Activator.CreateInstance(x));
                foreach (ServiceInstaller service in installers.SelectMany(x => x.Installers.OfType<ServiceInstaller>()))
                {
                    if (uninstall)
                    {
                        // Only the record is removed, so a running host keeps running, whereas
                        // InstallUtil's uninstall also stops the service before deleting it.
                        ServiceRecords.Remove(service.ServiceName);
                        Console.WriteLine($"Removed the service {service.ServiceName}.");
                        continue;
                    }
                    ServiceRecords.Save(service.ServiceName, new Dictionary<string, string>
                    {
                        ["ServiceName"] = service.ServiceName,
                        ["DisplayName"] = service.DisplayName,
                        ["Path"] = exe
                    });
                    Console.WriteLine($"Installed the service {service.ServiceName} ({service.DisplayName}) from {exe}.");
                    // Only this ServiceInstaller's AfterInstall is raised, with an empty state;
                    // BeforeInstall and the RunInstaller class's own events are not, unlike
                    // InstallUtil, whose install run raises them.
                    typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new Hashtable() });
                    Console.WriteLine($"Ran AfterInstall of {service.ServiceName}.");
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.GetBaseException().Message);
                return 1;
            }
        }
    }
}
