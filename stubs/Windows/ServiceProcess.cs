// Stand-in for the Windows service control manager: System.ServiceProcess.ServiceController, and (as
// ServiceManager) the advapi32 calls CreateService, ChangeServiceConfig and DeleteService.
// The installed services (name, display name, command line, state, process id) are kept in an XML file whose
// path is the appSetting "ServiceManagerStateFile" (default: <temp>/windows-host/services.xml). As the real
// service control manager does, creating or changing a service also writes its command line as "ImagePath"
// under HKLM\SYSTEM\CurrentControlSet\Services\{name}, and deleting it removes that key.
// Starting, pausing, continuing and stopping only change the recorded state: no process is run, so the
// recorded process id stays 0.
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    /// <summary>Thrown by <see cref="ServiceController.WaitForStatus(ServiceControllerStatus, TimeSpan)"/>.</summary>
    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController : IDisposable
    {
        private readonly string name;

        private ServiceManager.ServiceRecord record;

        public ServiceController(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Invalid value '" + name + "' for parameter 'name'.");
            this.name = name;
        }

        public string ServiceName => Record().Name;

        public ServiceControllerStatus Status => Record().Status;

        /// <summary>
        /// Lists only the services recorded in the state file, whereas the real GetServices lists
        /// every service installed on the machine.
        /// </summary>
        public static ServiceController[] GetServices()
        {
            return ServiceManager.Services().Select(s => new ServiceController(s.Name)).ToArray();
        }

        /// <summary>
        /// The state goes straight from Stopped to Running here, with no StartPending step as on
        /// Windows.
        /// </summary>
        public void Start()
        {
            Control("Cannot start service {0} on computer '.'.", status =>
                status == ServiceControllerStatus.Stopped ? ServiceControllerStatus.Running : Fail(1056));
        }

        /// <summary>
        /// The state goes straight to Stopped, and no dependent services are stopped first as the
        /// real Stop does.
        /// </summary>
        public void Stop()
        {
            Control("Cannot stop {0} service on computer '.'.", status =>
                status == ServiceControllerStatus.Stopped ? Fail(1062) : ServiceControllerStatus.Stopped);
        }

        /// <summary>
        /// Any service that is not stopped can be paused here, while Windows refuses a pause for a
        /// service that does not accept it.
        /// </summary>
        public void Pause()
        {
            Control("Cannot pause {0} service on computer '.'.", status =>
                status == ServiceControllerStatus.Stopped ? Fail(1062) : ServiceControllerStatus.Paused);
        }

        public void Continue()
        {
            Control("Cannot resume {0} service on computer '.'.", status =>
                status == ServiceControllerStatus.Stopped ? Fail(1062) : ServiceControllerStatus.Running);
        }

        public void Refresh()
        {
            record = null;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            Refresh();
            while (Status != desiredStatus)
            {
                if (watch.Elapsed > timeout)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
                Refresh();
            }
        }

        /// <summary>
        /// Does nothing here; the real Dispose closes the service handles it holds.
        /// </summary>
        public void Dispose()
        {
        }

        private ServiceManager.ServiceRecord Record()
        {
            if (record == null)
            {
                record = ServiceManager.Find(ServiceManager.Services(), name)
                    ?? throw new InvalidOperationException($"Service {name} was not found on computer '.'.", new Win32Exception(1060));
            }
            return record;
        }

        private void Control(string failure, Func<ServiceControllerStatus, ServiceControllerStatus> change)
        {
            try
            {
                ServiceManager.SetStatus(name, change);
            }
            catch (Win32Exception exception)
            {
                throw new InvalidOperationException(string.Format(failure, name), exception);
            }
            finally
            {
                Refresh();
            }
        }

        private static ServiceControllerStatus Fail(int win32Error)
        {
            throw new Win32Exception(win32Error);
        }
    }

    /// <summary>
    /// The service control manager's own calls (advapi32 CreateService, ChangeServiceConfig, DeleteService),
    /// answering with the Win32 error code those calls leave (0 when they succeed).
    /// </summary>
    public static class ServiceManager
    {
        private const int ErrorServiceDoesNotExist = 1060;

        private const int ErrorServiceExists = 1073;

        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

        private static readonly object Sync = new object();

        /// <summary>
        /// The service type, start type and account that advapi32 CreateService takes are not
        /// recorded, and success gives 0 instead of a service handle.
        /// </summary>
        public static int CreateService(string serviceName, string displayName, string binaryPathName)
        {
            lock (Sync)
            {
                var services = Services();
                if (Find(services, serviceName) != null)
                    return ErrorServiceExists;

                services.Add(new ServiceRecord
                {
                    Name = serviceName,
                    DisplayName = string.IsNullOrEmpty(displayName) ? serviceName : displayName,
                    ImagePath = binaryPathName,
                    Status = ServiceControllerStatus.Stopped
                });
                Save(services);
                WriteRegistry(serviceName, services.Last());
                return 0;
            }
        }

        /// <summary>Changes the command line and display name; a null argument leaves that value as it is.</summary>
        public static int ChangeServiceConfig(string serviceName, string displayName, string binaryPathName)
        {
            lock (Sync)
            {
                var services = Services();
                var service = Find(services, serviceName);
                if (service == null)
                    return ErrorServiceDoesNotExist;

                service.DisplayName = displayName ?? service.DisplayName;
                service.ImagePath = binaryPathName ?? service.ImagePath;
                Save(services);
                WriteRegistry(service.Name, service);
                return 0;
            }
        }

        /// <summary>
        /// The record and registry key go at once, even for a running service, while Windows only
        /// marks a service for deletion until it stops and its handles close.
        /// </summary>
        public static int DeleteService(string serviceName)
        {
            lock (Sync)
            {
                var services = Services();
                var service = Find(services, serviceName);
                if (service == null)
                    return ErrorServiceDoesNotExist;

                services.Remove(service);
                Save(services);
                Registry.LocalMachine.DeleteSubKeyTree(ServicesKey + service.Name, false);
                return 0;
            }
        }

        internal static List<ServiceRecord> Services()
        {
            lock (Sync)
            {
                var file = StateFile();
                if (!File.Exists(file))
                    return new List<ServiceRecord>();

                return XDocument.Load(file).Root.Elements("service").Select(e => new ServiceRecord
                {
                    Name = (string)e.Attribute("name"),
                    DisplayName = (string)e.Attribute("displayName"),
                    ImagePath = (string)e.Attribute("imagePath"),
                    Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), (string)e.Attribute("state")),
                    ProcessId = (uint?)e.Attribute("processId") ?? 0
                }).ToList();
            }
        }

        /// <summary>Finds a service by its name or, as Windows does, by its display name.</summary>
        internal static ServiceRecord Find(IEnumerable<ServiceRecord> services, string name)
        {
            return services.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? services.FirstOrDefault(s => string.Equals(s.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static void SetStatus(string serviceName, Func<ServiceControllerStatus, ServiceControllerStatus> change)
        {
            lock (Sync)
            {
                var services = Services();
                var service = Find(services, serviceName) ?? throw new Win32Exception(ErrorServiceDoesNotExist);
                service.Status = change(service.Status);
                if (service.Status == ServiceControllerStatus.Stopped)
                    service.ProcessId = 0;
                Save(services);
            }
        }

        private static void Save(List<ServiceRecord> services)
        {
            var file = StateFile();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var document = new XDocument(new XElement("services", services.Select(s => new XElement("service",
                new XAttribute("name", s.Name),
                new XAttribute("displayName", s.DisplayName ?? s.Name),
                new XAttribute("imagePath", s.ImagePath ?? string.Empty),
                new XAttribute("state", s.Status),
                new XAttribute("processId", s.ProcessId)))));
            var temporary = file + ".tmp";
            document.Save(temporary);
            if (File.Exists(file))
                File.Replace(temporary, file, null);
            else
                File.Move(temporary, file);
        }

        private static string StateFile()
        {
            var configured = ConfigurationManager.AppSettings["ServiceManagerStateFile"];
            return string.IsNullOrWhiteSpace(configured)
                ? Path.Combine(Path.GetTempPath(), "windows-host", "services.xml")
                : Environment.ExpandEnvironmentVariables(configured);
        }

        /// <summary>
        /// Only ImagePath and DisplayName are written, not the Type, Start and ErrorControl values
        /// Windows also keeps under the key.
        /// </summary>
        private static void WriteRegistry(string serviceName, ServiceRecord service)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(ServicesKey + serviceName))
            {
                key.SetValue("ImagePath", service.ImagePath ?? string.Empty, RegistryValueKind.ExpandString);
                key.SetValue("DisplayName", service.DisplayName);
            }
        }

        internal class ServiceRecord
        {
            public string Name { get; set; }

            public string DisplayName { get; set; }

            public string ImagePath { get; set; }

            public ServiceControllerStatus Status { get; set; }

            public uint ProcessId { get; set; }
        }
    }
}
