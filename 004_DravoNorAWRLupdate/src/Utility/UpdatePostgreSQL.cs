/*
 * Runs each .exe in the upgrade folder in name order, waiting for each installer to finish before
 * starting the next. If the upgrade folder is missing, Run does nothing. Each installer runs in
 * the update folder when that folder exists, and otherwise in the upgrade folder. The first
 * installer that exits with a nonzero code throws, and the remaining installers are not run.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DravoNor.Properties;

namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// PostgreSQL をアップグレードするクラス
    /// アップグレードフォルダのインストーラ（*.exe）を名前順に実行する
    /// </summary>
    public class UpdatePostgreSQL
    {
        /// <summary>スレッドID</summary>
        static int threadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>インストーラの検索パターン</summary>
        private const string INSTALLER_PATTERN = "*.exe";

        /// <summary>PostgreSQL の更新ファイルのフォルダ</summary>
        private readonly string updatePath;
        /// <summary>アップグレード用ファイルのフォルダ</summary>
        private readonly string upgradePath;

        /// <summary>
        /// UpdatePostgreSQL の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="updatePath">PostgreSQL の更新ファイルのフォルダ</param>
        /// <param name="upgradePath">アップグレード用ファイルのフォルダ</param>
        public UpdatePostgreSQL(string updatePath, string upgradePath)
        {
            this.updatePath = updatePath;
            this.upgradePath = upgradePath;
        }

        /// <summary>
        /// アップグレードを実行する（インストーラが失敗したら例外）
        /// </summary>
        public void Run()
        {
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));
            try
            {
                if (!Directory.Exists(upgradePath))
                {
                    return;
                }
                // Only the top folder is searched, not its subfolders. Ordinal order compares
                // character codes, so "10.exe" comes before "9.exe" and upper case sorts before
                // lower case.
                foreach (string installer in Directory.GetFiles(upgradePath, INSTALLER_PATTERN).OrderBy(f => f, StringComparer.Ordinal))
                {
                    // The working folder is chosen again for each installer. An update folder
                    // created by an earlier installer is therefore used for every installer after
                    // it.
                    ProcessRunner.Run(installer, workingDirectory: Directory.Exists(updatePath) ? updatePath : upgradePath);
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }
    }
}
