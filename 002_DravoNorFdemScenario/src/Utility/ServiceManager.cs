/*
 * Queries the Windows service control manager to tell whether a named service is installed or
 * running, turning every failure into false.
 */
using System;
using System.ServiceProcess;

namespace DravoNor.FdemScenario.Utility
{
    internal static class ServiceManager
    {

        /// <summary>
        /// 指定のサービスが開始状態であるか確認する
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        internal static bool IsServiceStarted(string serviceName)
        {
            try
            {
                // Disposed by using; only Running counts, so Stopped, StartPending or Paused give
                // false, and querying a name that is not installed throws and is caught below.
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 指定のサービスが存在しているか確認する
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        internal static bool IsServiceExists(string serviceName)
        {
            try
            {
                // サービスの一覧を取得し、検索文字列が含まれているか確認
                foreach (var service in ServiceController.GetServices())
                {
                    // Compares against ServiceName, not the display name, using case-sensitive
                    // ordinal string equality.
                    if (service.ServiceName.Equals(serviceName))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                // A failure to enumerate services is reported the same way as the service being
                // absent.
                return false;
            }
        }

        /// <summary>
        /// Service names checked by FdemScenario; either one being installed and running satisfies
        /// its checks.
        /// </summary>
        internal const string SERVICE_POSTGRESQL14 = "postgresql-x64-14";
        internal const string SERVICE_POSTGRESQL17 = "postgresql-x64-17";
    }
}
