// Stand-in for the form data-entry SDK (DravoNor.FormDataEntry.SDK.PublicClasses), the maker's
// outside code that 002 FdemScenario calls. Only the members FdemScenario calls. Each scenario is a
// file "<ScenarioId>.scenario" in the folder named by the environment variable
// DRAVONOR_FDEM_SCENARIO_DIR, one "key=value" per line (ScenarioName, InputFolder, FormIdList,
// OutputFolderList, Status, Registered, Updated; list items separated by '|').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DravoNor.FormDataEntry.SDK.PublicClasses
{
    public interface IApi
    {
        IList<Scenario> GetScenarioList();

        bool ExportScenario(string scenarioId, string filePath);
    }

    public static class ApiFactory
    {
        private static readonly IApi instance = new FileApi();

        public static IApi Instance()
        {
            return instance;
        }
    }

    public enum ScenarioStatus
    {
        Enabled = 0,
        Disabled = 1
    }

    public class Scenario
    {
        public string ScenarioId { get; set; }
        public string ScenarioName { get; set; }
        public string InputFolder { get; set; }
        public IEnumerable<string> FormIdList { get; set; }
        public List<string> OutputFolderList { get; set; }
        public ScenarioStatus Status { get; set; }
        public DateTime Registered { get; set; }
        public DateTime Updated { get; set; }
    }

    public enum ApiExceptionCode
    {
        FDEM_INVALID_ARGUMENT = 1,
        FDEM_RELATIVE_PATH_NOT_ALLOWED = 5,
        FDEM_TOO_LONG_FILE_PATH = 11,
        FDEM_IO_EXCEPTION = 19,
        FDEM_UNEXPECTED_ERROR = 21,
        FDEM_SCENARIO_NOT_EXIST = 23,
        FDEM_UNKNOWN_STATUS = 29
    }

    public class ApiException : Exception
    {
        public ApiException(ApiExceptionCode code, string message, Exception inner = null) : base(message, inner)
        {
            Code = code;
        }

        public ApiExceptionCode Code { get; }
    }

    internal class FileApi : IApi
    {
        private const string FolderVariable = "DRAVONOR_FDEM_SCENARIO_DIR";
        private const string Extension = ".scenario";
        // Windows MAX_PATH (260 characters including the terminating null)
        private const int MaxPath = 260;

        private static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable(FolderVariable);
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "dravonor-fdem-scenarios") : dir;
            }
        }

        public IList<Scenario> GetScenarioList()
        {
            try
            {
                if (!Directory.Exists(Folder))
                {
                    return new List<Scenario>();
                }
                return Directory.GetFiles(Folder, "*" + Extension).OrderBy(f => f, StringComparer.Ordinal).Select(Read).ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ApiException(ApiExceptionCode.FDEM_IO_EXCEPTION, ex.Message, ex);
            }
        }

        public bool ExportScenario(string scenarioId, string filePath)
        {
            if (string.IsNullOrEmpty(scenarioId) || string.IsNullOrEmpty(filePath))
            {
                throw new ApiException(ApiExceptionCode.FDEM_INVALID_ARGUMENT, "scenarioId and filePath are required.");
            }
            if (!Path.IsPathRooted(filePath))
            {
                throw new ApiException(ApiExceptionCode.FDEM_RELATIVE_PATH_NOT_ALLOWED, "Relative path is not allowed: " + filePath);
            }
            if (filePath.Length >= MaxPath)
            {
                throw new ApiException(ApiExceptionCode.FDEM_TOO_LONG_FILE_PATH, "File path is too long: " + filePath);
            }
            var source = Path.Combine(Folder, scenarioId + Extension);
            if (!File.Exists(source))
            {
                throw new ApiException(ApiExceptionCode.FDEM_SCENARIO_NOT_EXIST, "Scenario does not exist: " + scenarioId);
            }
            try
            {
                File.Copy(source, filePath, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ApiException(ApiExceptionCode.FDEM_IO_EXCEPTION, ex.Message, ex);
            }
            return true;
        }

        private static Scenario Read(string file)
        {
            var values = new Dictionary<string, string>();
            foreach (var pair in File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
            {
                values[pair[0].Trim()] = pair[1].Trim();
            }
            Func<string, string> get = key => values.TryGetValue(key, out var v) ? v : "";
            Func<string, List<string>> list = key => get(key).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            Func<string, DateTime> date = key => get(key) == "" ? DateTime.MinValue : DateTime.Parse(get(key), CultureInfo.InvariantCulture);

            if (!Enum.TryParse(get("Status"), true, out ScenarioStatus status) || !Enum.IsDefined(typeof(ScenarioStatus), status))
            {
                throw new ApiException(ApiExceptionCode.FDEM_UNKNOWN_STATUS, "Unknown status '" + get("Status") + "' in " + file);
            }
            return new Scenario
            {
                ScenarioId = Path.GetFileNameWithoutExtension(file),
                ScenarioName = get("ScenarioName"),
                InputFolder = get("InputFolder"),
                FormIdList = list("FormIdList"),
                OutputFolderList = list("OutputFolderList"),
                Status = status,
                Registered = date("Registered"),
                Updated = date("Updated")
            };
        }
    }
}
