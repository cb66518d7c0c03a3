/*
 * Wraps the form data entry SDK's scenario API and reports every outcome as a Code value. Each
 * public method first requires a PostgreSQL 14 or 17 Windows service to be installed and then
 * running, then calls the shared api object. SDK ApiExceptions are translated through
 * convertExceptionCode, any other exception becomes FDEM_FATAL_FAILURE, and both kinds are written
 * to standard error. Scenario listings are converted to ScenarioInfo objects and ordered by
 * registration time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNor.FormDataEntry.SDK.PublicClasses;
using System.ServiceProcess;
using DravoNor.FdemScenario.Utility;

namespace DravoNor.FdemScenario
{
    public class FdemScenario
    {
        /// <summary>
        /// Static, so it is shared by all instances; each constructor call reassigns it from
        /// ApiFactory.Instance().
        /// </summary>
        protected static IApi api;

        public FdemScenario()
        {
            api = ApiFactory.Instance();
        }

        /// <summary>
        /// Appends to the caller's list rather than replacing it, creating one when null, so
        /// entries already present are kept and are sorted together with the new ones in ascending
        /// Registered order; List.Sort is unstable, so equal timestamps may swap. If an exception
        /// occurs part-way through conversion, the entries added so far stay in the list.
        /// </summary>
        public Code FDEM_GetScenarioList(ref List<ScenarioInfo> list)
        {
            try
            {
                if (list == null)
                {
                    list = new List<ScenarioInfo>();
                }
                // Either version is enough; FDEM_NOT_EXIST_POSTGRESQL means neither service name
                // was found.
                if (!ServiceManager.IsServiceExists(ServiceManager.SERVICE_POSTGRESQL14) && !ServiceManager.IsServiceExists(ServiceManager.SERVICE_POSTGRESQL17))
                {
                    return Code.FDEM_NOT_EXIST_POSTGRESQL;
                }

                // Checked after existence so an installed but stopped server yields
                // FDEM_STOP_POSTGRESQL; a service in a pending or paused state counts as stopped.
                if (!ServiceManager.IsServiceStarted(ServiceManager.SERVICE_POSTGRESQL14) && !ServiceManager.IsServiceStarted(ServiceManager.SERVICE_POSTGRESQL17))
                {
                    return Code.FDEM_STOP_POSTGRESQL;
                }

                // FDEMSDKをコール
                IList<Scenario> scenarios = api.GetScenarioList();

                // 戻り値の件数が0件の場合（正常終了）
                if (scenarios.Count == 0)
                {
                    // Returning here skips the sort, so a caller-supplied list keeps its original
                    // order.
                    return Code.FDEM_SUCCESS;
                }

                // FDEMSDKの情報をシナリオ管理の情報に変換
                // シナリオ管理の情報
                // さくせすハンターNEW for FDEMのScenarioInfoに変換
                foreach (Scenario scenario in scenarios)
                {
                    ScenarioInfo info = new ScenarioInfo();
                    info.ScenarioId = scenario.ScenarioId;
                    info.ScenarioName = scenario.ScenarioName;
                    // ToList gives ScenarioInfo its own List instance of form IDs; a null
                    // FormIdList throws here and ends as FDEM_FATAL_FAILURE.
                    info.FormIdList = scenario.FormIdList.ToList();
                    info.InputFolder = scenario.InputFolder;
                    info.OutputFolderList = scenario.OutputFolderList;
                    // The SDK status enum is stored as its underlying integer value.
                    info.Status = (int)scenario.Status;
                    info.Registered = scenario.Registered;
                    info.Updated = scenario.Updated;

                    list.Add(info);
                }

                // さくせすハンターNEW for FDEMのScenarioInfoを登録順にソート
                list.Sort((x, y) => DateTime.Compare(x.Registered, y.Registered));
            }
            catch (ApiException ex)
            {
                Console.Error.Write(ex);
                // Flushed, not closed, so a later failure in this process can still write to the
                // error stream.
                Console.Error.Flush();
                // SDK failures keep their specific meaning through the mapping.
                return convertExceptionCode(ex);
            }
            catch (Exception ex)
            {
                Console.Error.Write(ex);
                Console.Error.Flush();
                // Anything other than an ApiException, such as a null member during conversion, is
                // reported as FDEM_FATAL_FAILURE.
                return Code.FDEM_FATAL_FAILURE;
            }

            return Code.FDEM_SUCCESS;
        }

        /// <summary>
        /// Plain data holder filled from the SDK's Scenario; Status holds the numeric enum value
        /// and Registered is the sort key.
        /// </summary>
        public class ScenarioInfo
        {
            public String ScenarioId { get; set; }
            public String ScenarioName { get; set; }
            public List<String> FormIdList { get; set; }
            public String InputFolder { get; set; }
            public List<String> OutputFolderList { get; set; }
            public Int32 Status { get; set; }
            public DateTime Registered { get; set; }
            public DateTime Updated { get; set; }
        }

        /// <summary>
        /// Runs the same PostgreSQL checks as FDEM_GetScenarioList before exporting; a false return
        /// from the SDK, without an exception, is reported as FDEM_UNEXPECTED_ERROR.
        /// </summary>
        public Code FDEM_ExportScenario(string scenarioId, string filePath)
        {
            try
            {
                if (!ServiceManager.IsServiceExists(ServiceManager.SERVICE_POSTGRESQL14) && !ServiceManager.IsServiceExists(ServiceManager.SERVICE_POSTGRESQL17))
                {
                    return Code.FDEM_NOT_EXIST_POSTGRESQL;
                }

                if (!ServiceManager.IsServiceStarted(ServiceManager.SERVICE_POSTGRESQL14) && !ServiceManager.IsServiceStarted(ServiceManager.SERVICE_POSTGRESQL17))
                {
                    return Code.FDEM_STOP_POSTGRESQL;
                }

                // FDEMシナリオエクスポートAPIをコール
                if (api.ExportScenario(scenarioId, filePath))
                    return Code.FDEM_SUCCESS;
                else
                    return Code.FDEM_UNEXPECTED_ERROR;
            }
            catch (ApiException ex)
            {
                // Error.
                Console.Error.Write(ex);
                Console.Error.Flush();
                return convertExceptionCode(ex);
            }
            catch (Exception ex)
            {
                // Error.
                Console.Error.Write(ex);
                Console.Error.Flush();
                return Code.FDEM_FATAL_FAILURE;
            }
        }

        /// <summary>
        /// Non-negative values report SDK outcomes and match ApiExceptionCode names; negative
        /// values come only from this class: -1 for unmapped or non-SDK failures, -2 and -3 from
        /// the PostgreSQL checks.
        /// </summary>
        public enum Code
        {
            FDEM_SUCCESS = 0,
            FDEM_INVALID_ARGUMENT = 1,
            FDEM_RELATIVE_PATH_NOT_ALLOWED = 5,
            FDEM_TOO_LONG_FILE_PATH = 11,
            FDEM_IO_EXCEPTION = 19,
            FDEM_UNEXPECTED_ERROR = 21,
            FDEM_SCENARIO_NOT_EXIST = 23,
            FDEM_UNKNOWN_STATUS = 29,
            FDEM_FATAL_FAILURE = -1,
            FDEM_NOT_EXIST_POSTGRESQL = -2,
            FDEM_STOP_POSTGRESQL = -3,
        }

        /// <summary>
        /// Maps by name one to one; any ApiExceptionCode without a case falls to
        /// FDEM_FATAL_FAILURE, the same code used for non-SDK exceptions, so callers cannot tell
        /// the two apart.
        /// </summary>
        private Code convertExceptionCode(ApiException ex)
        {
            switch (ex.Code)
            {
                case ApiExceptionCode.FDEM_INVALID_ARGUMENT:
                    return Code.FDEM_INVALID_ARGUMENT;
                case ApiExceptionCode.FDEM_RELATIVE_PATH_NOT_ALLOWED:
                    return Code.FDEM_RELATIVE_PATH_NOT_ALLOWED;
                case ApiExceptionCode.FDEM_TOO_LONG_FILE_PATH:
                    return Code.FDEM_TOO_LONG_FILE_PATH;
                case ApiExceptionCode.FDEM_IO_EXCEPTION:
                    return Code.FDEM_IO_EXCEPTION;
                case ApiExceptionCode.FDEM_UNEXPECTED_ERROR:
                    return Code.FDEM_UNEXPECTED_ERROR;
                case ApiExceptionCode.FDEM_SCENARIO_NOT_EXIST:
                    return Code.FDEM_SCENARIO_NOT_EXIST;
                case ApiExceptionCode.FDEM_UNKNOWN_STATUS:
                    return Code.FDEM_UNKNOWN_STATUS;
                default:
                    return Code.FDEM_FATAL_FAILURE;
            }
        }
    }
}
