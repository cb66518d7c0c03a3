/*
 * Drives ServiceManager against ServiceController entries kept as files in a per-test temporary
 * folder. The constructor points the process-wide services variable at that folder and Dispose
 * clears it and deletes the folder. That variable is shared by the whole process, so the class
 * sits in the "services" xUnit collection, whose tests never run in parallel with each other. One
 * test checks the start-then-stop round trip; the other checks that an unknown service produces
 * warnings in the log rather than an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using DravoNor.ZENTENIA.ConfigurationTool.Utility;
using Xunit;

namespace DravoNor.Tests.ConfigurationTool
{
    [Collection("services")]
    public class ServiceManagerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N"));

        public ServiceManagerTests()
        {
            Directory.CreateDirectory(dir);
            // ServiceController.Folder reads this variable on every access, so each controller
            // created afterwards looks only inside this test's folder.
            Environment.SetEnvironmentVariable(ServiceController.FolderVariable, dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(ServiceController.FolderVariable, null);
            Directory.Delete(dir, true);
        }

        private ServiceControllerStatus StatusOf(string name)
        {
            // A fresh controller reads the entry file on its first Status access, so this always
            // sees the current file contents rather than a cached value.
            using (var sc = new ServiceController(name)) return sc.Status;
        }

        [Fact]
        public void StartThenStopMovesTheServiceBetweenRunningAndStopped()
        {
            // Creating the file registers W3SVC with the status Stopped, which StartService needs
            // because Start throws when the service is already Running.
            File.WriteAllText(Path.Combine(dir, "W3SVC"), "Stopped");

            ServiceManager.StartService("W3SVC");
            Assert.Equal(ServiceControllerStatus.Running, StatusOf("W3SVC"));

            ServiceManager.StopService("W3SVC");
            Assert.Equal(ServiceControllerStatus.Stopped, StatusOf("W3SVC"));
        }

        [Fact]
        public void UnknownServiceIsLoggedAsWarningAndNotThrown()
        {
            // The random name keeps warnings left by earlier runs in the same log files from being
            // counted.
            var name = "NoSuchService-" + Guid.NewGuid().ToString("N");
            ServiceManager.StartService(name);
            ServiceManager.StopService(name);

            // LogWriter はテストのプロセス名の .log を実行フォルダの Log に書く
            var logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            var warnings = Directory.GetFiles(logDir, "*.log").SelectMany(File.ReadAllLines)
                .Where(l => l.Contains("\tWARN\t") && l.Contains(name));
            // One WARN line is expected for each of the two calls, and both lines must contain
            // this run's service name.
            Assert.Equal(2, warnings.Count());
        }
    }
}
