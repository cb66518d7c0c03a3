/*
 * Starts or stops a named Windows service through ServiceController and blocks until the service
 * reaches Running or Stopped, retrying when a wait times out. Both public methods follow the same
 * shape: log entry, open a controller, loop on the status with a bounded number of timed waits,
 * then log exit in a finally block. They share the static retry count, timeout, host id and thread
 * id used in every log call. An InvalidOperationException is logged as a warning and swallowed.
 * Any other failure, including the final timeout, is logged as an error and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

using DravoNor.ZENTENIA.Util;

namespace DravoNor.ZENTENIA.ConfigurationTool.Utility
{
    /// <summary>
    /// Handles starting and stopping Windows services.
    /// Failure to do so could be because the service is disabled or unavailable,
    /// in which case, an exception is handled.
    /// </summary>
    static class ServiceManager
    {
        /// <summary>
        /// Five service names, built from the constants below. The constants are compile-time
        /// values, so declaring them after this initializer is fine. Nothing in this class reads
        /// the list itself.
        /// </summary>
        public static List<String> ServiceList = new List<String>
        {
            SERVICE_INPUT_SERVICE,
            SERVICE_W3SVC,
            SERVICE_FBJOBMANAGER,
            SERVICE_RECORDLINK_MONITOR,
            SERVICE_POSTGRESQL17
        };

        private const String SERVICE_INPUT_SERVICE = "ApeosWare Record Link Input Service";
        private const String SERVICE_FBJOBMANAGER = "FBJobManager";
        private const String SERVICE_POSTGRESQL17 = "postgresql-x64-17";
        private const String SERVICE_W3SVC = "W3SVC";
        private const String SERVICE_RECORDLINK_MONITOR = "Web Registration Service Record Link Monitor";

        /// <summary>
        /// Number of timed waits allowed per call. With the 10-second timeout, a service that never
        /// settles fails after three timeouts, roughly 30 seconds of waiting.
        /// </summary>
        private static int retryCount = 3;
        /// <summary>
        /// A 10-second wait on each attempt.
        /// </summary>
        private static double timeoutMilliseconds = 10000;
        /// <summary>
        /// Passed into every log entry; it stays empty until assigned.
        /// </summary>
        internal static string clientHostId = "";
        /// <summary>
        /// Captured once, when the class is first initialized, so every log entry reports that
        /// thread's id rather than the id of the thread making the call.
        /// </summary>
        private static int threadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>
        /// Starts a specific service and waits for it to start, given that it is not already running.
        /// </summary>
        /// <param name="serviceName">The name of the service to start.</param>
        /// <exception cref="System.ServiceProcess.TimeoutException">When service controller failed to start</exception>
        public static void StartService(String serviceName)
        {
            /* Debug Log */
            LogWriter.Debug(
                    "",
                    MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "",
                    clientHostId,
                    string.Format(Properties.Resources.M0010, threadId));

            try
            {
                /* Debug Log */
                LogWriter.Debug(
                        "",
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "",
                        clientHostId,
                        string.Format(Properties.Resources.M1046, serviceName));

                // The controller is disposed on every path, including when a timeout escapes the
                // loop.
                using (var service = new ServiceController(serviceName))
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                    // Counts only timed-out waits. Any other exception leaves the loop at once
                    // through the outer handlers.
                    int i = 0;
                    // Example: a service stuck while starting times out on passes 1, 2 and 3, so i
                    // becomes 1, 2, then 3. That equals retryCount, so the third TimeoutException
                    // is rethrown. A service that is already running skips the loop entirely.
                    while (service.Status != ServiceControllerStatus.Running)
                    {
                        try
                        {
                            // A start already in progress is only waited on, so no second start
                            // request is issued.
                            if (service.Status == ServiceControllerStatus.StartPending)
                            {
                                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                            }
                            else
                            {
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                            }
                        }
                        catch (System.ServiceProcess.TimeoutException)
                        {
                            if (++i >= retryCount)
                                throw;
                        }
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // ServiceController raises InvalidOperationException when, for example, the named
                // service does not exist. It is logged as a warning and not rethrown, so the
                // caller returns normally even though the service is not running.
                LogWriter.Warn(
                        "",
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "",
                        clientHostId,
                        string.Format(Properties.Resources.M6009, serviceName),
                        ex);
            }
            catch (Exception ex)
            {
                // System.ServiceProcess.TimeoutException is not an InvalidOperationException, so a
                // rethrown final timeout lands here. It reaches the caller after being logged as
                // an error.
                LogWriter.Error(
                        "",
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "",
                        clientHostId,
                        string.Format(Properties.Resources.M7056, serviceName),
                        ex);
                throw;
            }
            finally
            {
                /* Debug Log */
                LogWriter.Debug(
                        "",
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "",
                        clientHostId,
                        string.Format(Properties.Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// Stops a specific service and waits for it to stop.
        /// </summary>
        /// <param name="serviceName">The name of the service to stop.</param>
        /// <exception cref="System.ServiceProcess.TimeoutException">When service controller failed to stop</exception>
        public static void StopService(String serviceName)
        {
            /* Debug Log */
            LogWriter.Debug(
                        "",
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "",
                        clientHostId,
                        string.Format(Properties.Resources.M0010, threadId));

            try
            {
                /* Debug Log */
                LogWriter.Debug(
                        "",
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "",
                        clientHostId,
                        string.Format(Properties.Resources.M1046, serviceName));

                using (var service = new ServiceController(serviceName))
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                    int i = 0;
                    // Mirrors the start loop: each timed-out wait counts toward retryCount, and
                    // the third one is rethrown. A service that is already stopped skips the loop.
                    while (service.Status != ServiceControllerStatus.Stopped)
                    {
                        try
                        {
                            // Stop is requested only when the service accepts it. Otherwise the
                            // loop just waits for Stopped, so a service that never stops uses up
                            // the retries and ends in a TimeoutException.
                            if (service.CanStop)
                            {
                                service.Stop();
                                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                            }
                            else
                            {
                                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                            }
                        }
                        catch (System.ServiceProcess.TimeoutException)
                        {
                            if (++i >= retryCount)
                                throw;
                        }
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // As in StartService, the exception is logged as a warning and swallowed, and the
                // method returns normally.
                LogWriter.Warn(
                        "",
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "",
                        clientHostId,
                        string.Format(Properties.Resources.M6009, serviceName),
                        ex);
            }
            catch (Exception ex)
            {
                // Uses a different message resource from the start path. Final timeouts end here
                // and are rethrown after logging, while the finally block still writes the exit
                // entry.
                LogWriter.Error(
                        "",
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "",
                        clientHostId,
                        string.Format(Properties.Resources.M7055, serviceName),
                        ex);
                throw;
            }
            finally
            {
                /* Debug Log */
                LogWriter.Debug(
                        "",
                        MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "",
                        clientHostId,
                        string.Format(Properties.Resources.M0011, threadId));
            }
        }
    }
}
