/*
 * Runs the InstallContentsBridge.exe module from the folder of the running executable, but only
 * when the module is present there. A failure of the module comes out of Run as an exception.
 * Debug entries are logged at the start and end of each call.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DravoNor.Properties;

namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// InstallContentsBridge モジュールで、システム環境の実施内容の定義ファイルを更新するクラス
    /// モジュール（InstallContentsBridge.exe）はパッチと同じフォルダに置かれたときだけ実行する
    /// </summary>
    public class InstallContentsBridge
    {
        /// <summary>スレッドID</summary>
        static int threadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>モジュールのファイル名</summary>
        private const string MODULE_NAME = "InstallContentsBridge.exe";

        /// <summary>
        /// 定義ファイルを更新する（モジュールが失敗したら例外）
        /// </summary>
        public void Run()
        {
            // The start entry is written before the try block. The end entry in finally is then
            // always written, whether the method returns early, finishes or throws.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));
            try
            {
                // Application.ExecutablePath is the running program's path, so the module is
                // looked for beside the program and not in the current working folder.
                string module = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), MODULE_NAME);
                if (!File.Exists(module))
                {
                    // A missing module is not an error here: only the end log entry follows.
                    return;
                }
                // ProcessRunner.Run waits for the module to exit. A nonzero exit code throws
                // InvalidOperationException, which passes out of Run after finally has logged the
                // end.
                ProcessRunner.Run(module);
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }
    }
}
