/*
 * Checks the result codes of FdemScenario against fake PostgreSQL services and scenario files.
 * Both live in one temporary folder: the services variable points to its services subfolder and
 * DRAVONOR_FDEM_SCENARIO_DIR points to its scenarios subfolder. Console.Error is swapped for a
 * StringWriter while each test runs, and Dispose puts back the writer saved in the field, clears
 * both variables and deletes the folder. The class shares the "services" collection with
 * ServiceManagerTests so that the two never change the services variable at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using Xunit;
using Fdem = DravoNor.FdemScenario.FdemScenario;

namespace DravoNor.Tests.FdemScenario
{
    [Collection("services")]
    public class FdemScenarioTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "fdem-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The writer is captured before the constructor replaces it, so Dispose can restore the
        /// real error stream.
        /// </summary>
        private readonly TextWriter stderr = Console.Error;

        public FdemScenarioTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "services"));
            Directory.CreateDirectory(Path.Combine(dir, "scenarios"));
            Environment.SetEnvironmentVariable(ServiceController.FolderVariable, Path.Combine(dir, "services"));
            Environment.SetEnvironmentVariable("DRAVONOR_FDEM_SCENARIO_DIR", Path.Combine(dir, "scenarios"));
            // FdemScenario は例外を Console.Error に書くため、テスト中は差し替える
            Console.SetError(new StringWriter());
        }

        public void Dispose()
        {
            Console.SetError(stderr);
            Environment.SetEnvironmentVariable(ServiceController.FolderVariable, null);
            Environment.SetEnvironmentVariable("DRAVONOR_FDEM_SCENARIO_DIR", null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Each status string becomes the first line of an entry file, which is how the
        /// ServiceController stub registers a service.
        /// </summary>
        private void Service(string name, string status) => File.WriteAllText(Path.Combine(dir, "services", name), status);

        /// <summary>
        /// Writes the scenario file as key=value lines, with two form ids separated by "|" and the
        /// status Disabled. A later test expects Disabled to read back as status 1.
        /// </summary>
        private void Scenario(string id, string name, string registered) =>
            File.WriteAllText(Path.Combine(dir, "scenarios", id + ".scenario"),
                "ScenarioName=" + name + "\nFormIdList=F1|F2\nStatus=Disabled\nRegistered=" + registered + "\n");

        [Fact]
        public void WithoutPostgreSqlServiceGivesMinus2()
        {
            List<Fdem.ScenarioInfo> list = null;
            // No service entries exist at all, so no PostgreSQL service can be found.
            Assert.Equal(Fdem.Code.FDEM_NOT_EXIST_POSTGRESQL, new Fdem().FDEM_GetScenarioList(ref list));
        }

        [Fact]
        public void StoppedPostgreSqlServicesGiveMinus3()
        {
            // Two registered PostgreSQL versions that are both Stopped give the stopped code
            // rather than the not-found code.
            Service("postgresql-x64-14", "Stopped");
            Service("postgresql-x64-17", "Stopped");
            List<Fdem.ScenarioInfo> list = null;
            Assert.Equal(Fdem.Code.FDEM_STOP_POSTGRESQL, new Fdem().FDEM_GetScenarioList(ref list));
        }

        [Fact]
        public void ScenarioListIsAppendedToTheCallersListAndSortedByRegistered()
        {
            Service("postgresql-x64-17", "Running");
            Scenario("A", "late", "2024-03-01T00:00:00");
            Scenario("B", "early", "2024-01-01T00:00:00");
            // The caller's own item has a Registered value that falls between the two scenarios'
            // values. The expected order B, mine, A shows that new items are appended and the
            // whole list, including the caller's item, is then sorted by Registered.
            var list = new List<Fdem.ScenarioInfo> { new Fdem.ScenarioInfo { ScenarioId = "mine", Registered = new DateTime(2024, 2, 1) } };

            Assert.Equal(Fdem.Code.FDEM_SUCCESS, new Fdem().FDEM_GetScenarioList(ref list));

            Assert.Equal(new[] { "B", "mine", "A" }, list.ConvertAll(s => s.ScenarioId));
            Assert.Equal("early", list[0].ScenarioName);
            Assert.Equal(new List<string> { "F1", "F2" }, list[0].FormIdList);
            Assert.Equal(1, list[0].Status);
        }

        [Fact]
        public void ExportWritesTheScenarioToTheFile()
        {
            // Only version 14 is registered here, which shows that a running postgresql-x64
            // service of either version is accepted.
            Service("postgresql-x64-14", "Running");
            Scenario("A", "orders", "2024-03-01T00:00:00");
            var path = Path.Combine(dir, "export.txt");

            Assert.Equal(Fdem.Code.FDEM_SUCCESS, new Fdem().FDEM_ExportScenario("A", path));
            Assert.Contains("ScenarioName=orders", File.ReadAllText(path));
        }

        [Fact]
        public void ExportErrorsKeepTheSdkCodes()
        {
            Service("postgresql-x64-17", "Running");
            Scenario("A", "orders", "2024-03-01T00:00:00");
            var fdem = new Fdem();

            Assert.Equal(Fdem.Code.FDEM_SCENARIO_NOT_EXIST, fdem.FDEM_ExportScenario("Z", Path.Combine(dir, "z.txt")));
            // 2 度目の失敗も Console.Error に書けてコードを返す
            Assert.Equal(Fdem.Code.FDEM_RELATIVE_PATH_NOT_ALLOWED, fdem.FDEM_ExportScenario("A", "export.txt"));
        }
    }
}
