// Stand-in for the Windows service control manager's database, which these machines lack. Each
// installed service is a file "<ServiceName>.service" of "key=value" lines (ServiceName,
// DisplayName, Path and what WMI's Win32_Service.Change sets) in the folder that DGM_SERVICES names
// (a temp folder by default); "<ServiceName>.port" beside it holds the loopback port on which
// the running service's host takes control codes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ServiceManager
{
    public static class ServiceRecords
    {
        private static string Folder => Environment.GetEnvironmentVariable("DGM_SERVICES") ?? Path.Combine(Path.GetTempPath(), "dgm-services");

        public static string[] Names()
        {
            if (!Directory.Exists(Folder)) return Array.Empty<string>();
            return Directory.GetFiles(Folder, "*.service").Select(Path.GetFileNameWithoutExtension).ToArray();
        }

        public static Dictionary<string, string> Load(string serviceName)
        {
            string path = Path.Combine(Folder, serviceName + ".service");
            if (!File.Exists(path)) return null;
            return File.ReadAllLines(path).Select(x => x.Split(new[] { '=' }, 2)).Where(x => x.Length == 2).ToDictionary(x => x[0], x => x[1]);
        }

        public static void Save(string serviceName, Dictionary<string, string> record)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(Path.Combine(Folder, serviceName + ".service"), record.Select(x => x.Key + "=" + x.Value));
        }

        public static void Remove(string serviceName)
        {
            File.Delete(Path.Combine(Folder, serviceName + ".service"));
        }

        public static string PortFile(string serviceName) => Path.Combine(Folder, serviceName + ".port");
    }
}
