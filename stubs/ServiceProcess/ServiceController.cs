// Stand-in for the Windows service control manager (System.ServiceProcess), which Mono on Linux
// does not implement. Only the members the parts call. Each service is a file in the folder named
// by the environment variable DRAVONOR_SERVICES_DIR; the file's first line is its status
// (Stopped, Running, ...). Creating such a file registers a service.
using System;
using System.IO;
using System.Linq;
using System.Threading;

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

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController : IDisposable
    {
        public const string FolderVariable = "DRAVONOR_SERVICES_DIR";

        private ServiceControllerStatus? status;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable(FolderVariable);
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "dravonor-services") : dir;
            }
        }

        private string EntryPath => Path.Combine(Folder, ServiceName ?? "");

        /// <summary>Status as last read; read from the entry on first use and by WaitForStatus.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (status == null)
                {
                    status = Read();
                }
                return status.Value;
            }
        }

        /// <summary>
        /// CanStop here is true exactly when the status reads Running, whereas the Windows class
        /// reports whether the service accepts the stop control, which a running service may
        /// refuse.
        /// </summary>
        public bool CanStop => Status == ServiceControllerStatus.Running;

        /// <summary>
        /// Start here writes Running to the entry at once, whereas the Windows class only asks the
        /// service control manager to start the service, which usually passes through StartPending
        /// first, so callers there wait with WaitForStatus.
        /// </summary>
        public void Start()
        {
            if (Read() == ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException("An instance of the service is already running: " + ServiceName);
            }
            Write(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            if (Read() != ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException("The service has not been started: " + ServiceName);
            }
            Write(ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while ((status = Read()) != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(50);
            }
        }

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(Folder))
            {
                return new ServiceController[0];
            }
            return Directory.GetFiles(Folder).Select(f => new ServiceController(Path.GetFileName(f))).ToArray();
        }

        public void Dispose()
        {
        }

        private ServiceControllerStatus Read()
        {
            if (string.IsNullOrEmpty(ServiceName) || !File.Exists(EntryPath))
            {
                throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
            }
            var line = File.ReadAllLines(EntryPath).FirstOrDefault() ?? "";
            return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), line.Trim(), true);
        }

        private void Write(ServiceControllerStatus value)
        {
            var lines = File.ReadAllLines(EntryPath).ToList();
            if (lines.Count == 0) lines.Add("");
            lines[0] = value.ToString();
            File.WriteAllLines(EntryPath, lines);
        }
    }
}
