// Stand-in for System.ServiceProcess.ServiceController, which Mono does not implement: it finds
// the services in ServiceRecords, starts one in the host of Program.cs, and sends it control
// codes on the loopback port that the host records.
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ServiceManager;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        private ServiceController(string serviceName, string displayName)
        {
            this.ServiceName = serviceName;
            this.DisplayName = displayName;
        }

        public string ServiceName { get; }

        public string DisplayName { get; }

        private ServiceControllerStatus? status;

        /// <summary>
        /// Read on first use and kept until Refresh, as Windows' is.
        /// </summary>
        public ServiceControllerStatus Status => this.status ?? (this.status = this.Query()).Value;

        public void Refresh() => this.status = null;

        /// <summary>
        /// Running while the host answers on its port.
        /// </summary>
        private ServiceControllerStatus Query()
        {
            try
            {
                this.Send(null);
                return ServiceControllerStatus.Running;
            }
            catch (InvalidOperationException)
            {
                return ServiceControllerStatus.Stopped;
            }
        }

        public static ServiceController[] GetServices()
        {
            return ServiceRecords.Names()
                .Select(x => new ServiceController(x, ServiceRecords.Load(x).TryGetValue("DisplayName", out string d) ? d : x))
                .ToArray();
        }

        /// <summary>
        /// Launches the host with the service's name and the arguments, and waits until it answers.
        /// </summary>
        public void Start(string[] args)
        {
            if (this.Query() == ServiceControllerStatus.Running) throw new InvalidOperationException("The service is already running.");
            string arguments = string.Join(" ", new[] { this.ServiceName }.Concat(args).Select(x => "\"" + x + "\""));
            using Process host = Process.Start(new ProcessStartInfo(typeof(ServiceController).Assembly.Location, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            for (int i = 0; i < 300 && !host.HasExited; i++)
            {
                if (this.Query() == ServiceControllerStatus.Running) return;
                Thread.Sleep(100);
            }
            throw new InvalidOperationException("The service did not start.");
        }

        public void Stop() => this.Send("stop");

        public void ExecuteCommand(int command) => this.Send(command.ToString());

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Sends one control code and waits for the host's answer; null only checks that it answers.
        /// </summary>
        private void Send(string control)
        {
            string portFile = ServiceRecords.PortFile(this.ServiceName);
            try
            {
                using TcpClient client = new TcpClient("127.0.0.1", int.Parse(File.ReadAllText(portFile)));
                if (control == null) return;
                using NetworkStream stream = client.GetStream();
                using StreamWriter writer = new StreamWriter(stream) { AutoFlush = true };
                using StreamReader reader = new StreamReader(stream);
                writer.WriteLine(control);
                if (reader.ReadLine() != "ok") throw new InvalidOperationException("The service failed to run control code " + control + ".");
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is FormatException)
            {
                throw new InvalidOperationException("The service is not running.", e);
            }
        }
    }
}
