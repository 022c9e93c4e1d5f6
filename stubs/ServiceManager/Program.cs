// Stand-in for the Windows service host: ServiceController.Start runs this program with the
// service's name and its start arguments. Like Mono's mono-service, it takes over ServiceBase.Run
// through ServiceBase.RunService and runs the service exe's own Main; then it calls OnStart and
// takes control codes on a loopback port, one line each: a number calls OnCustomCommand, "stop"
// calls OnStop and ends the host. Each is answered "ok" once it returns.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace ServiceManager
{
    public static class Program
    {
        private static string serviceName;

        private static string[] startArgs;

        public static int Main(string[] args)
        {
            serviceName = args[0];
            startArgs = args.Skip(1).ToArray();
            string exe = ServiceRecords.Load(serviceName)?["Path"];
            if (exe == null)
            {
                Console.Error.WriteLine("No service " + serviceName + " is installed.");
                return 1;
            }
            Type serviceBase = Type.GetType("System.ServiceProcess.ServiceBase, System.ServiceProcess, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", true);
            FieldInfo runService = serviceBase.GetField("RunService", BindingFlags.Static | BindingFlags.NonPublic);
            runService.SetValue(null, Delegate.CreateDelegate(runService.FieldType, typeof(Program).GetMethod(nameof(Run), BindingFlags.Static | BindingFlags.NonPublic)));
            return AppDomain.CurrentDomain.ExecuteAssembly(exe);
        }

        private static void Run(object[] services)
        {
            object service = services[0];
            Invoke(service, "OnStart", (object)startArgs);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            File.WriteAllText(ServiceRecords.PortFile(serviceName), ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            bool running = true;
            while (running)
            {
                using TcpClient client = listener.AcceptTcpClient();
                using NetworkStream stream = client.GetStream();
                using StreamReader reader = new StreamReader(stream);
                using StreamWriter writer = new StreamWriter(stream) { AutoFlush = true };
                string control = reader.ReadLine();
                if (control == null) continue;
                if (control == "stop")
                {
                    File.Delete(ServiceRecords.PortFile(serviceName));
                    Invoke(service, "OnStop");
                    running = false;
                }
                else
                {
                    Invoke(service, "OnCustomCommand", int.Parse(control));
                }
                writer.WriteLine("ok");
            }
            listener.Stop();
        }

        private static void Invoke(object service, string method, params object[] args)
        {
            service.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }
    }
}
