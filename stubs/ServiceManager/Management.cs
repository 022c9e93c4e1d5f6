// Stand-in for the System.Management (WMI) members that ProjectInstaller calls, which Mono does not
// implement. Only Win32_Service.Change is served: it records its parameters on the service's
// record in ServiceRecords.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ServiceManager;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Impersonate = 3
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
        }

        /// <summary>
        /// This does nothing here, whereas System.Management's Connect opens the WMI namespace.
        /// </summary>
        public void Connect()
        {
        }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            this.Path = path;
        }

        public string Path { get; }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            set => this.Properties[propertyName] = value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly ManagementPath path;

        public ManagementObject(ManagementPath path)
        {
            this.path = path;
        }

        public ManagementBaseObject GetMethodParameters(string methodName) => new ManagementBaseObject();

        public void InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            Match service = Regex.Match(this.path.Path, @"^Win32_Service\.Name='(.*)'$");
            // Any path but a service's and any method but Change throw here; System.Management's
            // InvokeMethod calls any WMI method and returns its out parameters.
            if (!service.Success || methodName != "Change") throw new NotSupportedException(this.path.Path + "." + methodName);
            Dictionary<string, string> record = ServiceRecords.Load(service.Groups[1].Value) ?? throw new InvalidOperationException("Not found: " + this.path.Path);
            foreach (KeyValuePair<string, object> parameter in inParameters.Properties) record[parameter.Key] = $"{parameter.Value}";
            ServiceRecords.Save(service.Groups[1].Value, record);
        }
    }
}
