/*
 * Backs up, updates and rolls back the installed files of several products from an update folder
 * whose tree has ProgramData and ProgramFiles branches. GetUpdateFiles lists that tree, and
 * CheckVersionFiles maps each file back to the installed file it replaces to block downgrades. A
 * product's Backup* method copies those installed files aside and returns a dictionary of
 * installed path to backup path, with an empty value for files the update adds. The matching
 * Update* method then copies the new files in, and RollbackFiles restores from that dictionary, so
 * backup must run before the update for rollback to restore anything. Paths are mapped by cutting
 * each update path at its last UpdateFile, ProgramData or ProgramFiles segment and joining the
 * rest onto a data folder or registry install path. The class is static; its only shared state is
 * the logged thread id and the public filesToDelete list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.Threading;
using System.Text.RegularExpressions;
using DravoNor.Properties;

namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// アップデート管理クラス
    /// </summary>
    public class UpdateManager
    {

        /// <summary>
        /// スレッドID
        /// </summary>
        static int threadId = Thread.CurrentThread.ManagedThreadId;
        
        #region フィールド
        
        // Designer/Operator 共通設定ファイルパス
        private const string PRODUCT_DIR_PATH_DESIGNER = @"DRAVONOR\Record Link\RecordDesigner\";

        // Operator 共通設定ファイルパス
        private const string PRODUCT_DIR_PATH = @"DRAVONOR\Record Link\";

        // InputService 共通設定ファイルパス
        private const string PRODUCT_DIR_PATH_INPUT_SERVICE = @"DRAVONOR\Record Link\InputService\";

        // WebRegistrationService 共通設定ファイルパス
        private const string PRODUCT_DIR_PATH_WEB_REGISTRATION_SERVICE = @"DRAVONOR\Record Link\WebRegistrationService\";

        // PATH_BASE_COMMON PATH
        private const string PATH_BASE_COMMON = @"ProgramData";

        // PATH_BASE_PROGRAM PATH
        private const string PATH_BASE_PROGRAM = @"ProgramFiles";

        // アップデートファイル配置フォルダパス
        private const string PATH_BASE_UPDATE_FOLDER = @"UpdateFile";

        // バックアップファイル除外
        private const string FDEM_SCENARIO_DLL = @"FdemScenario.dll";

        // XUX フォント復元対象ファイル正規表現
        private const string XUX_NBFONT_PATTERN = @"NBFont.*\.ttf$";

        // 接続文字列 旧
        private const string ConnectionleLifetime_Old = "ConnectionLifeTime";
        
        // 接続文字列 新
        private const string ConnectionIdleLifetime_New = "ConnectionIdleLifetime";
        
        // 接続文字列
        private const string connectionNodeName = "connectionStrings";

        // RecordLinkMonitor定数
        private const string RECORDLINKMONITOR_CONFIG = "RecordLinkMonitor.exe.config";
        /// <summary>
        /// Key of the &lt;add&gt; element in the monitor config whose value attribute
        /// UpdateProgramFile rewrites after installing that file.
        /// </summary>
        private const string APPLICATIONPATH = "ApplicationPath";

        /// <summary>
        /// XUXモジュールフォルダ
        /// </summary>
        public const string PATH_WEBREGISTRATIONSERVICE_DEVICE_XUX = @"Device\xux";
        /// <summary>
        /// Relative fragments in the form BackupProgramFileXUX expects for xuxPartPath: each is
        /// joined both under the update's ProgramFiles folder and under the product install path.
        /// </summary>
        public const string PATH_WEBREGISTRATIONSERVICE_WEB_XUX = @"Web\xux";
        public const string PATH_RECORDOPERATOR_XUX = @"RecordOperator\xux";

        /// <summary>
        /// 削除対象のファイルを指定
        /// </summary>
        public static List<string> filesToDelete = new List<string>()
        {
            @"Mono.Security.dll",
            @"Npgsql.resources.dll",
            @"Npgsql.xml",
            @"Npgsql.EntityFrameworkLegacy.xml",
            @"Npgsql.EntityFrameworkLegacy.dll",
            @"Npgsql.EntityFramework.xml",
            @"Npgsql.EntityFramework.dll",
            @"EntityFramework.xml",
            @"System.Windows.Interactivity.xml",
            @"Microsoft.WindowsAPICodePack.xml",
            @"Microsoft.WindowsAPICodePack.Shell.xml"
        };

        #endregion

        #region アップデート対象ファイル取得

        /// <summary>
        /// 更新対象ファイルの取得
        /// </summary>
        /// <param name="dir">対象フォルダ</param>
        /// <returns></returns>
        public static List<string> GetUpdateFiles(string dir)
        {
            // Each method brackets its work with a Debug entry message (M0010) and, in finally, an
            // exit message (M0011) carrying threadId. That field is read once when the class is
            // initialized, so it holds the id of the thread that first used the class, not
            // necessarily the caller's.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                // リストオブジェクト
                List<string> ret = new List<string>();

                // Lists every file beneath dir recursively and returns the full paths. An empty
                // tree gives an empty list, and a missing dir makes Directory.GetFiles throw
                // through the finally. The Backup*, Update* and CheckVersionFiles methods expect
                // these full paths, because each one locates the UpdateFile, ProgramData or
                // ProgramFiles segment inside them.
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    ret.Add(file);
                }

                return ret;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        #endregion

        #region バックアップ

        /// <summary>
        /// アップデートバックアップファイルコピー
        /// </summary>
        /// <param name="srcFile">バックアップ元ファイルのパス</param>
        /// <param name="destFile">バックアップ先ファイルのパス</param>
        private static void BackupFile(string srcFile, string destFile)
        {
            // Copies srcFile to destFile, creating destFile's folder first. File.Copy without
            // overwrite throws when the target exists, so any earlier backup at the same path is
            // deleted beforehand and the newest copy wins. Failures from any step, such as a
            // missing srcFile, propagate to the caller.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                // パス取得
                string destDir = Path.GetDirectoryName(destFile);

                // バックアップ先フォルダの生成
                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }

                // バックアップ先ファイルチェック(同名ファイル存在 削除)
                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }

                // バックアップ処理
                File.Copy(srcFile, destFile);
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデート対象ファイルのバージョンチェック
        /// </summary>
        /// <param name="oldFile">既存ファイルのパス</param>
        /// <param name="newFile">更新ファイルのパス</param>
        /// <returns></returns>
        private static bool CheckVersion(string oldFile, string newFile)
        {
            // Returns false only when the installed file's version is strictly greater than the
            // update's, or when the update file carries no version; equal versions pass. The
            // checks run in order. A missing installed file returns true, which covers the null or
            // empty path the mapping helpers can produce, since File.Exists is false for those. An
            // installed file without FileVersion also returns true.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {

                // 既存ファイル存在チェック
                if (!File.Exists(oldFile))
                {
                    // 既存ファイルが存在しない場合はアップデート可
                    return true;
                }

                // ファイルバージョン情報取得
                FileVersionInfo oldFileVersionInfo = FileVersionInfo.GetVersionInfo(oldFile);
                // From here on only newFile still has to exist, because oldFile was checked above;
                // GetVersionInfo throws for a missing file.
                FileVersionInfo newFileVersionInfo = FileVersionInfo.GetVersionInfo(newFile);

                // ファイルバージョンが取得出来ない場合はアップデート可
                if (oldFileVersionInfo.FileVersion == null)
                {
                    return true;
                }

                // ファイルバージョンが取得出来ない場合はアップデート不可
                if (newFileVersionInfo.FileVersion == null)
                {
                    LogWriter.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, Resources.M1018);
                    return false;
                }

                // バージョンチェック
                try
                {
                    LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2005, oldFile));

                    Version oldVersion = new Version(oldFileVersionInfo.FileMajorPart.ToString() + "." + oldFileVersionInfo.FileMinorPart.ToString() + "." + oldFileVersionInfo.FileBuildPart.ToString() + "." + oldFileVersionInfo.FilePrivatePart.ToString());
                    Version newVersion = new Version(newFileVersionInfo.FileMajorPart.ToString() + "." + newFileVersionInfo.FileMinorPart.ToString() + "." + newFileVersionInfo.FileBuildPart.ToString() + "." + newFileVersionInfo.FilePrivatePart.ToString());

                    LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Old Version : " + oldVersion);
                    LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "New Version : " + newVersion);

                    if (oldVersion > newVersion)
                    {
                        return false;
                    }
                }
                catch (FormatException ex)
                {
                    // A FormatException while building either Version is logged as a warning and
                    // treated as updatable, like the other permissive cases above.
                    LogWriter.Warn(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, Resources.M1017, ex);
                    return true;
                }
                return true;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// Maps each update file to the installed file it would replace and returns false at the
        /// first one whose CheckVersion fails; an empty list returns true. A file under neither
        /// base name leaves oldFile empty, and an unknown productName makes the helpers return
        /// null. CheckVersion treats both as a missing installed file, so they count as updatable.
        /// </summary>
        public static bool CheckVersionFiles(string productName, List<string> updateFiles)
        {
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                foreach (string newFile in updateFiles)
                {
                    string oldFile = "";
                    // The base-name test runs on the whole path, and ProgramData is tested first,
                    // so a path containing both names is treated as a data file. The Backup* and
                    // Update* methods look only below the last UpdateFile segment.
                    if (newFile.Contains(PATH_BASE_COMMON))
                    {
                        oldFile = makeOldFilePathBaseCommon(productName, newFile);
                    }
                    else if (newFile.Contains(PATH_BASE_PROGRAM))
                    {
                        oldFile = makeOldFilePathBaseProgramFiles(productName, newFile);
                    }
                    if (!CheckVersion(oldFile, newFile))
                    {
                        return false;
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }

            return true;
        }

        /// <summary>
        /// 更新ファイル一覧はベースパスがProgramDataのファイル。
        /// 更新ファイルからその配置場所も含めた既存ファイルパスを返します。
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="newFile"></param>
        /// <returns></returns>
        static string makeOldFilePathBaseCommon(string productName, string newFile)
        {
            // Takes everything after the last "ProgramData" plus one separator character and joins
            // it onto the product's data root. Example for the Designer product:
            // ...\UpdateFile\ProgramData\conf\a.xml yields conf\a.xml, which is joined under
            // CommonApplicationData and PRODUCT_DIR_PATH_DESIGNER.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                // Only the four product names tested here have a data root, and any other name
                // falls through to return null. An exception in any branch is logged with M7015
                // and also yields null, so it never reaches the caller.
                if (productName == Resources.DirName_FormDataEntry)
                {
                    return Path.Combine(RegistryManager.GetFormDataEntryDataFolderPath(), newFile.Substring(newFile.LastIndexOf(PATH_BASE_COMMON) + PATH_BASE_COMMON.Length + 1));
                }
                else if (productName == Resources.DirName_Designer)
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PRODUCT_DIR_PATH_DESIGNER, newFile.Substring(newFile.LastIndexOf(PATH_BASE_COMMON) + PATH_BASE_COMMON.Length + 1));
                }
                else if (productName == Resources.DirName_Operator)
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PRODUCT_DIR_PATH, newFile.Substring(newFile.LastIndexOf(PATH_BASE_COMMON) + PATH_BASE_COMMON.Length + 1));
                }
                else if (productName == Resources.DirName_InputService)
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PRODUCT_DIR_PATH_INPUT_SERVICE, newFile.Substring(newFile.LastIndexOf(PATH_BASE_COMMON) + PATH_BASE_COMMON.Length + 1));
                }
            }
            catch (Exception e)
            {
                LogWriter.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, Resources.M7015, e);
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }

            return null;
        }

        /// <summary>
        /// 更新ファイル一覧はベースパスがProgramFilesのファイル。
        /// 更新ファイルからその配置場所も含めた既存ファイルパスを返します。
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="newFile"></param>
        /// <returns></returns>
        static string makeOldFilePathBaseProgramFiles(string productName, string newFile)
        {
            // Same cut as the ProgramData variant, but after the last "ProgramFiles". Designer and
            // Operator add their DirName folder under the registry install path, the same root
            // their Backup and Update methods use, so all three refer to the same installed file.
            // Unlisted products and any logged exception yield null.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                if (productName == Resources.DirName_FormDataEntry)
                {
                    return Path.Combine(RegistryManager.GetFormDataEntryInstallPath(), newFile.Substring(newFile.LastIndexOf(PATH_BASE_PROGRAM) + PATH_BASE_PROGRAM.Length + 1));
                }
                else if (productName == Resources.DirName_Designer)
                {
                    return Path.Combine(RegistryManager.GetRecordDesignerInstallPath(), Resources.DirName_Designer, newFile.Substring(newFile.LastIndexOf(PATH_BASE_PROGRAM) + PATH_BASE_PROGRAM.Length + 1));
                }
                else if (productName == Resources.DirName_Operator)
                {
                    return Path.Combine(RegistryManager.GetRecordOperatorInstallPath(), Resources.DirName_Operator, newFile.Substring(newFile.LastIndexOf(PATH_BASE_PROGRAM) + PATH_BASE_PROGRAM.Length + 1));
                }
                else if (productName == Resources.DirName_PostgreSQL)
                {
                    // The PostgreSQL 17 key is tried first, and a null or empty result falls back
                    // to the 14 key. Example: ...\UpdateFile\ProgramFiles\bin\x.dll with a 17 path
                    // P gives P\bin\x.dll.
                    string uninstallPath = RegistryManager.GetPostgreSQLInstallPath(RegistryManager.REG_KEY_POSTGRESQL17);
                    if (!string.IsNullOrEmpty(uninstallPath))
                    {
                        return Path.Combine(uninstallPath, newFile.Substring(newFile.LastIndexOf(PATH_BASE_PROGRAM) + PATH_BASE_PROGRAM.Length + 1));
                    }
                    return Path.Combine(RegistryManager.GetPostgreSQLInstallPath(RegistryManager.REG_KEY_POSTGRESQL14), newFile.Substring(newFile.LastIndexOf(PATH_BASE_PROGRAM) + PATH_BASE_PROGRAM.Length + 1));
                }
                else if (productName == Resources.DirName_InputService)
                {
                    return Path.Combine(RegistryManager.GetInputServiceInstallPath(), newFile.Substring(newFile.LastIndexOf(PATH_BASE_PROGRAM) + PATH_BASE_PROGRAM.Length + 1));
                }
                else if (productName == Resources.DirName_ConfigurationTool)
                {
                    return Path.Combine(RegistryManager.GetConfigurationToolInstallPath(), newFile.Substring(newFile.LastIndexOf(PATH_BASE_PROGRAM) + PATH_BASE_PROGRAM.Length + 1));
                }
                else if (productName == Resources.DirName_DiagnosisTool)
                {
                    return Path.Combine(RegistryManager.GetDiagnosisToolInstallPath(), newFile.Substring(newFile.LastIndexOf(PATH_BASE_PROGRAM) + PATH_BASE_PROGRAM.Length + 1));
                }
            }
            catch (Exception e)
            {
                LogWriter.Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, Resources.M7015, e);
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }

            return null;
        }

        /// <summary>
        /// アップデートバックアップ(ProgramData)
        /// バージョン情報等バックアップ
        /// </summary>
        /// <param name="file">対象ファイル</param>
        /// <param name="dataPath">アップデート対象フォルダ</param>
        /// <param name="basePath">バックアップパス</param>
        /// <param name="backupFiles">バックアップファイルリスト</param>
        private static void BackupDataFile(string file, string dataPath, string basePath, ref Dictionary<string, string> backupFiles)
        {
            // Finds the installed data file that an update file replaces, copies it aside and
            // records the pair in backupFiles. Example: file ...\UpdateFile\ProgramData\conf\a.xml
            // with dataPath D and basePath B gives sourcePath D\conf\a.xml and backup
            // B\ProgramData\conf\a.xml.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                //ファイルの相対パスを取得
                string filePath = file.Substring(file.LastIndexOf(PATH_BASE_COMMON)).Replace(PATH_BASE_COMMON + Path.DirectorySeparatorChar, "");
                //アップデート対象のファイルパスを取得
                string sourcePath = Path.Combine(dataPath, filePath);

                //アップデート対象のファイルが存在しない場合は新規ファイル
                if (!File.Exists(sourcePath))
                {
                    // An update file with no installed counterpart is recorded with an empty
                    // backup path, which RollbackFiles reads as a file the update adds and
                    // deletes. Dictionary.Add throws ArgumentException if the same installed path
                    // is recorded twice.
                    LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2002, sourcePath));
                    LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2003, ""));
                    backupFiles.Add(sourcePath, "");
                    return;
                }

                //バックアップファイルパスを取得
                string destPath = Path.Combine(basePath, PATH_BASE_COMMON, filePath);

                // The pair is recorded before BackupFile attempts the copy.
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2002, sourcePath));
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2003, destPath));

                //バックアップファイルリストに追加
                backupFiles.Add(sourcePath, destPath);
                //バックアップファイル処理
                BackupFile(sourcePath, destPath);
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデートバックアップ(ProgramFiles)
        /// バージョン情報等バックアップ
        /// </summary>
        /// <param name="file">対象ファイル</param>
        /// <param name="installPath">アップデート対象フォルダ</param>
        /// <param name="backupPath">バックアップパス</param>
        /// <param name="backupFiles">バックアップファイルリスト</param>
        private static void BackupProgramFile(string file, string installPath, string backupPath, ref Dictionary<string, string> backupFiles)
        {
            // Mirrors BackupDataFile for the ProgramFiles branch. The part after ProgramFiles is
            // joined to installPath to find the installed file, and its backup goes under
            // backupPath\ProgramFiles, so a product's data and program backups never share a
            // folder.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                //ファイルの相対パスを取得
                string filePath = file.Substring(file.LastIndexOf(PATH_BASE_PROGRAM)).Replace(PATH_BASE_PROGRAM + Path.DirectorySeparatorChar, "");
                //アップデート対象のファイルパスを取得
                string sourcePath = Path.Combine(installPath, filePath);

                //アップデート対象のファイルが存在しない場合は新規ファイル
                if (!File.Exists(sourcePath))
                {
                    // Uses the same empty-value convention and the same duplicate-key behaviour as
                    // BackupDataFile.
                    LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2002, sourcePath));
                    LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2003, ""));
                    backupFiles.Add(sourcePath, "");
                    return;
                }

                //バックアップファイルパスを取得
                string destPath = Path.Combine(backupPath, PATH_BASE_PROGRAM, filePath);

                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2002, sourcePath));
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2003, destPath));

                //バックアップファイルリストに追加
                backupFiles.Add(sourcePath, destPath);
                //バックアップファイル処理
                BackupFile(sourcePath, destPath);
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// XUXファイルのバックアップ
        /// </summary>
        /// <param name="updatePath"></param>
        /// <param name="installPath"></param>
        /// <param name="backupPath"></param>
        /// <param name="xuxPartPath"></param>
        /// <param name="backupFiles"></param>
        public static void BackupProgramFileXUX(string updatePath, string installPath, string backupPath, string xuxPartPath, ref Dictionary<string, string> backupFiles)
        {
            // Clears the installed xux module folder before an update that ships one: each
            // installed file is copied under backupPath\ProgramFiles and then deleted, so the
            // update's files land in an emptied folder. Nothing happens unless the update has a
            // non-empty updatePath\ProgramFiles\xuxPartPath folder and installPath\xuxPartPath
            // exists.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2002, installPath));
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2003, backupPath));

                // アップデート対象xuxフォルダ
                string updateXUXPath = Path.Combine(updatePath, PATH_BASE_PROGRAM, xuxPartPath);

                // アップデート対象xuxフォルダが存在しない場合は終了
                if (!Directory.Exists(updateXUXPath))
                {
                    return;
                }

                // 対象ファイル数チェック
                if (Directory.GetFiles(updateXUXPath, "*", SearchOption.AllDirectories).Length == 0)
                {
                    return;
                }

                // インストール済みxuxフォルダ
                string installedXUXPath = Path.Combine(installPath, xuxPartPath);

                // インストール済みxuxフォルダが存在しない場合は終了
                if (!Directory.Exists(installedXUXPath))
                {
                    return;
                }

                // Handles every file under the installed folder, not only those the update
                // replaces. The relative path comes from cutting installPath's length off the full
                // path, so backups keep the layout below the install root. Example:
                // installPath\RecordOperator\xux\f\a.ttf backs up to
                // backupPath\ProgramFiles\RecordOperator\xux\f\a.ttf.
                foreach (string filePath in Directory.GetFiles(installedXUXPath, "*", SearchOption.AllDirectories))
                {

                    // The listing is a snapshot taken before any deletes, so each file's existence
                    // is checked again before it is touched.
                    if (File.Exists(filePath))
                    {
                        // ファイルの相対パスを取得
                        string filePartPath = filePath.Substring(installPath.Length).TrimStart(Path.DirectorySeparatorChar);
                        // バックアップファイルパスを取得
                        string destPath = Path.Combine(backupPath, PATH_BASE_PROGRAM, filePartPath);

                        // バックアップ先が未指定か、別パスに変更された場合（同名ファイルが複数存在するケース）
                        if (!backupFiles.TryGetValue(filePath, out string prevDest) || !prevDest.Equals(destPath, StringComparison.OrdinalIgnoreCase))
                        {
                            //バックアップファイル処理
                            BackupFile(filePath, destPath);

                            // A file already recorded with this same backup path, compared
                            // ignoring case, is skipped, so a repeat call with the same dictionary
                            // copies nothing twice. Otherwise the indexer stores or replaces the
                            // entry, where the Add used elsewhere would throw on an existing key.
                            backupFiles[filePath] = destPath;

                            // 上書きインストール対策。
                            // XUXファイルがインストール済みの環境に誤って上書きインストールしたケースで
                            // インストール済のXUXファイルを削除しておかないと、
                            // XUXフォントファイルは version 管理されていないので、version異常のエラーダイアログを表示して更新を中断してしまう。
                            try
                            {
                                // Deleting after the backup leaves the folder holding only what
                                // the update copies in, and the entry recorded above lets
                                // RollbackFiles copy the file back.
                                File.Delete(filePath);
                            }

                            // XUXフォントはアプリの起動状況によって削除に失敗するケースがあるので握りつぶす。
                            // ※更新に失敗しても大勢に影響がないし、それでエラーダイアログが出る方が混乱する
                            catch (UnauthorizedAccessException ex) when (Regex.IsMatch(filePath, XUX_NBFONT_PATTERN, RegexOptions.IgnoreCase))
                            {
                                // If deleting a path that matches XUX_NBFONT_PATTERN (NBFont, then
                                // .ttf at the end, ignoring case) fails with
                                // UnauthorizedAccessException, the file stays installed. Its
                                // dictionary entry and backup copy are then dropped so
                                // RollbackFiles leaves it alone. Any other exception type, or a
                                // failure on any other file, propagates.
                                LogWriter.Warn(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M7032, filePath), ex);

                                backupFiles.Remove(filePath);
                                File.Delete(destPath);
                            }
                        }
                    }
                }

                // 空ファイルディレクトリの掃除
                DirectoryInfo installedDirInfo = new DirectoryInfo(installedXUXPath);

                // Removes only the direct subfolders of the installed xux folder that are now
                // completely empty. A subfolder that still holds an empty folder of its own is
                // kept, and the xux folder itself is never deleted here.
                if (installedDirInfo.Exists)
                {
                    foreach (var subdir in installedDirInfo.GetDirectories())
                    {
                        if (subdir.GetFileSystemInfos().Length == 0)
                        {
                            subdir.Delete();
                        }
                    }
                }

            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデートバックアップ(Form Data Entry)
        /// </summary>
        /// <param name="updateFiles">対象ファイルリスト</param>
        /// <param name="backupPath">バックアップパス</param>
        /// <returns>バックアップファイルリスト</returns>
        public static Dictionary<string, string> BackupFormDataEntry(List<string> updateFiles, String backupPath)
        {
            // Builds the rollback dictionary for the FormDataEntry product. Each update file goes
            // to BackupDataFile or BackupProgramFile depending on which base name appears below
            // its last UpdateFile segment. Backups go under backupPath\ProductName_FormDataEntry,
            // and files under neither base are skipped.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                String basePath = Path.Combine(backupPath, Resources.ProductName_FormDataEntry);

                Dictionary<string, string> backupFiles = new Dictionary<string, string>();

                foreach (String file in updateFiles)
                {
                    // Cutting at the last UpdateFile segment limits the ProgramData/ProgramFiles
                    // test to the part inside the update folder. Every path must contain
                    // UpdateFile; otherwise LastIndexOf returns -1 and Substring throws
                    // ArgumentOutOfRangeException.
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_COMMON))
                    {
                        // For this product the data root comes from the registry; the other
                        // products use a fixed folder under CommonApplicationData.
                        string dataPath = RegistryManager.GetFormDataEntryDataFolderPath();

                        BackupDataFile(file, dataPath, basePath, ref backupFiles);
                    }
                    else if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetFormDataEntryInstallPath();

                        BackupProgramFile(file, installPath, basePath, ref backupFiles);
                    }
                }

                return backupFiles;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデートバックアップ(WebRegistration Service)
        /// </summary>
        /// <param name="updateFiles">対象ファイルリスト</param>
        /// <param name="backupPath">バックアップパス</param>
        /// <returns>バックアップファイルリスト</returns>
        public static Dictionary<string, string> BackupWebRegistrationService(List<string> updateFiles, string backupPath)
        {
            // Same routing as BackupFormDataEntry. Data files resolve under CommonApplicationData
            // plus PRODUCT_DIR_PATH_WEB_REGISTRATION_SERVICE, and Path.Combine accepts that
            // constant's trailing separator. Program files resolve under the registry install
            // path.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                string basePath = Path.Combine(backupPath, Resources.ProductName_WebRegistrationService);

                Dictionary<string, string> backupFiles = new Dictionary<string, string>();

                foreach (string file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_COMMON))
                    {
                        string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PRODUCT_DIR_PATH_WEB_REGISTRATION_SERVICE;

                        BackupDataFile(file, dataPath, basePath, ref backupFiles);
                    }
                    else if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetWebRegistrationServiceInstallPath();

                        BackupProgramFile(file, installPath, basePath, ref backupFiles);
                    }
                }

                return backupFiles;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデートバックアップ(Record Designer)
        /// </summary>
        /// <param name="updateFiles">対象ファイルリスト</param>
        /// <param name="backupPath">バックアップパス</param>
        /// <returns>バックアップファイルリスト</returns>
        public static Dictionary<string, string> BackupRecordDesigner(List<string> updateFiles, String backupPath)
        {
            // Program files resolve under the registry install path plus the DirName_Designer
            // folder, the same root that makeOldFilePathBaseProgramFiles and UpdateRecordDesigner
            // use. Backup, version check and update therefore all refer to one installed file.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                String basePath = Path.Combine(backupPath, Resources.ProductName_Designer);

                Dictionary<string, string> backupFiles = new Dictionary<string, string>();

                foreach (String file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_COMMON))
                    {
                        string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PRODUCT_DIR_PATH_DESIGNER;

                        BackupDataFile(file, dataPath, basePath, ref backupFiles);
                    }
                    else if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = Path.Combine(RegistryManager.GetRecordDesignerInstallPath(), Resources.DirName_Designer);

                        BackupProgramFile(file, installPath, basePath, ref backupFiles);
                    }
                }

                return backupFiles;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデートバックアップ(Record Operator)
        /// </summary>
        /// <param name="updateFiles">対象ファイルリスト</param>
        /// <param name="backupPath">バックアップパス</param>
        /// <returns>バックアップファイルリスト</returns>
        public static Dictionary<string, string> BackupRecordOperator(List<string> updateFiles, String backupPath)
        {
            // Works like the Designer backup, with PRODUCT_DIR_PATH as the data root and
            // DirName_Operator below the registry install path.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                String basePath = Path.Combine(backupPath, Resources.ProductName_Operator);

                Dictionary<string, string> backupFiles = new Dictionary<string, string>();

                foreach (String file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_COMMON))
                    {
                        string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PRODUCT_DIR_PATH;

                        BackupDataFile(file, dataPath, basePath, ref backupFiles);
                    }
                    else if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = Path.Combine(RegistryManager.GetRecordOperatorInstallPath(), Resources.DirName_Operator);

                        BackupProgramFile(file, installPath, basePath, ref backupFiles);
                    }
                }

                return backupFiles;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデートバックアップ(PostgreSQL)
        /// </summary>
        /// <param name="updateFiles">対象ファイルリスト</param>
        /// <param name="backupPath">バックアップパス</param>
        /// <returns>バックアップファイルリスト</returns>
        public static Dictionary<string, string> BackupPostgreSQL(List<string> updateFiles, String backupPath)
        {
            // Backs up only ProgramFiles entries; UpdatePostgreSQL likewise ignores any
            // ProgramData entries in the update.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                String basePath = Path.Combine(backupPath, Resources.ProductName_PostgreSQL);

                Dictionary<string, string> backupFiles = new Dictionary<string, string>();

                foreach (String file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        // Like the version check, backup and update take the PostgreSQL 17 install
                        // path and fall back to 14.
                        string installPath = RegistryManager.GetPostgreSQLInstallPath(RegistryManager.REG_KEY_POSTGRESQL17) ?? RegistryManager.GetPostgreSQLInstallPath(RegistryManager.REG_KEY_POSTGRESQL14);

                        BackupProgramFile(file, installPath, basePath, ref backupFiles);
                    }
                }

                return backupFiles;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデートバックアップ(InputService)
        /// </summary>
        /// <param name="updateFiles">対象ファイルリスト</param>
        /// <param name="backupPath">バックアップパス</param>
        /// <returns>バックアップファイルリスト</returns>
        public static Dictionary<string, string> BackupInputService(List<string> updateFiles, String backupPath)
        {
            // Backups go under backupPath\DirName_InputService, a DirName resource, where the four
            // products above use ProductName resources. Both the data branch and the program
            // branch are handled.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                String basePath = Path.Combine(backupPath, Resources.DirName_InputService);

                Dictionary<string, string> backupFiles = new Dictionary<string, string>();

                foreach (String file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_COMMON))
                    {
                        string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PRODUCT_DIR_PATH_INPUT_SERVICE;

                        BackupDataFile(file, dataPath, basePath, ref backupFiles);
                    }
                    else if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetInputServiceInstallPath();

                        BackupProgramFile(file, installPath, basePath, ref backupFiles);
                    }
                }

                return backupFiles;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }


        /// <summary>
        /// アップデートバックアップ(ConfigurationTool)
        /// </summary>
        /// <param name="updateFiles">対象ファイルリスト</param>
        /// <param name="backupPath">バックアップパス</param>
        /// <returns>バックアップファイルリスト</returns>
        public static Dictionary<string, string> BackupConfigurationTool(List<string> updateFiles, String backupPath)
        {
            // Handles ProgramFiles entries only, like PostgreSQL; backups go under
            // backupPath\DirName_ConfigurationTool.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                String basePath = Path.Combine(backupPath, Resources.DirName_ConfigurationTool);

                Dictionary<string, string> backupFiles = new Dictionary<string, string>();

                foreach (String file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetConfigurationToolInstallPath();

                        BackupProgramFile(file, installPath, basePath, ref backupFiles);
                    }
                }

                return backupFiles;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデートバックアップ(DiagnosisTool)
        /// </summary>
        /// <param name="updateFiles">対象ファイルリスト</param>
        /// <param name="backupPath">バックアップパス</param>
        /// <returns>バックアップファイルリスト</returns>
        public static Dictionary<string, string> BackupDiagnosisTool(List<string> updateFiles, String backupPath)
        {
            // Handles ProgramFiles entries only; backups go under
            // backupPath\DirName_DiagnosisTool.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                String basePath = Path.Combine(backupPath, Resources.DirName_DiagnosisTool);

                Dictionary<string, string> backupFiles = new Dictionary<string, string>();

                foreach (String file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetDiagnosisToolInstallPath();

                        BackupProgramFile(file, installPath, basePath, ref backupFiles);
                    }
                }

                return backupFiles;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデートバックアップファイルのロールバック
        /// </summary>
        /// <param name="backupFiles">バックアップファイルリスト</param>
        public static void RollbackFiles(Dictionary<string, string> backupFiles)
        {
            // Undoes an update using a dictionary filled by the Backup* methods,
            // BackupProgramFileXUX or DeleteOldFiles. An empty value marks a file the update
            // added, which is deleted if present. Otherwise the backup is copied back over the
            // installed path and then removed, so each rollback uses up its backups. The first
            // exception stops the loop and leaves later entries untouched.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                // ファイルパスの編集
                foreach (KeyValuePair<string, string> backupFile in backupFiles)
                {
                    //バックアップファイルが無い場合は新規ファイル
                    if (string.IsNullOrEmpty(backupFile.Value))
                    {
                        //対象ファイルが存在する場合は削除
                        if (File.Exists(backupFile.Key))
                        {
                            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2007, backupFile.Key));
                            File.Delete(backupFile.Key);
                        }
                    }
                    else
                    {
                        LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2002, backupFile.Value));
                        LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2003, backupFile.Key));

                        //バックアップファイルからの復元
                        string dir = Path.GetDirectoryName(backupFile.Key);
                        if (!Directory.Exists(dir))
                        {
                            // The installed folder may be gone, for instance after the xux cleanup
                            // of empty subfolders, so it is recreated before the copy.
                            Directory.CreateDirectory(dir);
                        }

                        // Overwrite is needed because the updated file normally sits at the key
                        // path by now.
                        File.Copy(backupFile.Value, backupFile.Key, true);
                        File.Delete(backupFile.Value);
                    }

                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        #endregion

        #region ファイルコピー

        /// <summary>
        /// ファイルアップデート(ProgramData)
        /// </summary>
        /// <param name="file">対象ファイル</param>
        /// <param name="datapath">アップデート対象フォルダ</param>
        private static void UpdateDataFile(string file, string datapath)
        {
            // Maps the update file to datapath the same way BackupDataFile does, so the file
            // written here is the one backed up there, then passes the copy to SafeFileCopy.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                //ファイルの相対パスを取得
                string filePath = file.Substring(file.LastIndexOf(PATH_BASE_COMMON)).Replace(PATH_BASE_COMMON + Path.DirectorySeparatorChar, "");
                //アップデート対象のファイルパスを取得
                string destPath = Path.Combine(datapath, filePath);

                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2002, file));
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2003, destPath));

                //ファイルアップデート
                SafeFileCopy(file, destPath);

            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// ファイルアップデート(ProgramFiles)
        /// </summary>
        /// <param name="file">対象ファイル</param>
        /// <param name="installPath">アップデート対象フォルダ</param>
        private static void UpdateProgramFile(string file, string installPath)
        {
            // Installs one ProgramFiles update file under installPath. If EditConfig.CheckFileName
            // accepts the destination, the copy source is the file EditConfig.RepaleConfig returns
            // instead of the raw update file, and that intermediate file is deleted after the
            // copy.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                //ファイルの相対パスを取得
                string filePath = file.Substring(file.LastIndexOf(PATH_BASE_PROGRAM)).Replace(PATH_BASE_PROGRAM + Path.DirectorySeparatorChar, "");
                //アップデート対象のファイルパスを取得
                string destPath = Path.Combine(installPath, filePath);

                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2002, file));
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M2003, destPath));

                EditConfig editConfig = new EditConfig();
                if (editConfig.CheckFileName(destPath))
                {
                    // The installed destination is passed in together with the update file, so
                    // this step runs before the installed file is replaced.
                    string editedFileName = editConfig.RepaleConfig(destPath, file);
                    SafeFileCopy(editedFileName, destPath);
                    if (File.Exists(editedFileName))
                    {
                        File.Delete(editedFileName);
                    }
                }
                else
                {
                    //ファイルアップデート
                    SafeFileCopy(file, destPath);
                }

                // RecordLinkMonitor.exe.configファイルの編集
                if (String.Equals(Path.GetFileName(destPath), RECORDLINKMONITOR_CONFIG, StringComparison.OrdinalIgnoreCase))
                {
                    // After the copy, the monitor config's ApplicationPath entry is pointed at
                    // this install; the file name test ignores case. Example: installPath C:\P
                    // gives C:\P\CooperationMain\CooperationMain.exe.
                    string relativePath = "CooperationMain\\CooperationMain.exe";
                    string installPathValue = Path.Combine(installPath, relativePath);
                    UpdateRecordLinkMonitorConfigFile(destPath, APPLICATIONPATH, installPathValue);
                }

            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// RecordLinkMonitor.exe.configファイルの編集
        /// </summary>
        /// <param name="file"></param>
        /// <param name="target"></param>
        /// <param name="installPathValue"></param>
        private static void UpdateRecordLinkMonitorConfigFile(string file, string target, string installPathValue)
        {
            // RecordLinkMonitor.exe.configファイルの取得
            XmlDocument doc = new XmlDocument();
            // With no resolver, Load fetches no external DTDs or entities, and PreserveWhitespace
            // keeps the file's layout when it is written back.
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            doc.Load(file);
            // Searches every <add> element in the document whatever its parent section; with none,
            // the file is left unwritten.
            XmlNodeList nodeList = doc.GetElementsByTagName("add");
            if (nodeList.Count == 0)
            {
                return;
            }
            for (int i = 0; i < nodeList.Count; i++)
            {
                // The key match is exact and case-sensitive, and only the first matching element
                // changes. If no key matches, nothing is changed but the document is still saved
                // below.
                XmlElement element = (XmlElement)nodeList.Item(i);
                // <add>タグのkey属性=target
                if (element.GetAttribute("key").Equals(target))
                {
                    // <add>タグのvalue属性にinstallPathValueをセット
                    element.SetAttribute("value", installPathValue);
                    break;
                }
            }
            // RecordLinkMonitor.exe.configに保存
            using (StreamWriter sw = new StreamWriter(file, false, new System.Text.UTF8Encoding(false)))
            {
                // Writing through a StreamWriter with append off and UTF8Encoding(false) truncates
                // the old content and saves UTF-8 without a byte-order mark.
                doc.Save(sw);
            }
        }


        /// <summary>
        /// アップデート処理(FormDataEntry)
        /// </summary>
        /// <param name="updateFiles">対象ファイル</param>
        public static void UpdateFormDataEntry(List<string> updateFiles)
        {
            // Applies the FormDataEntry update after its backup. ProgramData files go to the
            // registry data folder and ProgramFiles files to the registry install path. For
            // program files the destination is also computed here, only to clear a read-only flag,
            // because File.Copy with overwrite fails on a read-only target.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                foreach (string file in updateFiles)
                {
                    // Uses the same UpdateFile cut as the Backup methods, with the same
                    // requirement that every path contains that segment.
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_COMMON))
                    {
                        string dataPath = RegistryManager.GetFormDataEntryDataFolderPath();
                        UpdateDataFile(file, dataPath);
                    }
                    else if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetFormDataEntryInstallPath();
                        //ファイルの相対パスを取得
                        string partPath = file.Substring(file.LastIndexOf(PATH_BASE_PROGRAM)).Replace(PATH_BASE_PROGRAM + Path.DirectorySeparatorChar, "");
                        //アップデート対象のファイルパスを取得
                        string destPath = Path.Combine(installPath, partPath);
                        // The destination repeats UpdateProgramFile's mapping so that exactly the
                        // file about to be overwritten is made writable; data files get no such
                        // treatment.
                        if (File.Exists(destPath))
                        {
                            FileInfo formDataEntryFileInfo = new FileInfo(destPath);
                            formDataEntryFileInfo.IsReadOnly = false;
                        }
                        UpdateProgramFile(file, installPath);
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデート処理(WebRegistration Service)
        /// </summary>
        /// <param name="updateFiles">対象ファイル</param>
        public static void UpdateWebRegistrationService(List<string> updateFiles)
        {
            // Same flow as UpdateFormDataEntry, using the fixed WebRegistrationService data folder
            // and its registry install path. These roots match BackupWebRegistrationService.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                foreach (string file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_COMMON))
                    {
                        string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PRODUCT_DIR_PATH_WEB_REGISTRATION_SERVICE;
                        UpdateDataFile(file, dataPath);
                    }
                    else if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetWebRegistrationServiceInstallPath();

                        //ファイルの相対パスを取得
                        string partPath = file.Substring(file.LastIndexOf(PATH_BASE_PROGRAM)).Replace(PATH_BASE_PROGRAM + Path.DirectorySeparatorChar, "");
                        //アップデート対象のファイルパスを取得
                        string destPath = Path.Combine(installPath, partPath);
                        if (File.Exists(destPath))
                        {
                            FileInfo fileInfo = new FileInfo(destPath);
                            fileInfo.IsReadOnly = false;
                        }

                        UpdateProgramFile(file, installPath);
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデート処理(Record Designer)
        /// </summary>
        /// <param name="updateFiles">対象ファイル</param>
        public static void UpdateRecordDesigner(List<string> updateFiles)
        {
            // Same flow, with the Designer data folder and the install path plus DirName_Designer,
            // matching BackupRecordDesigner.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                foreach (string file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_COMMON))
                    {
                        string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PRODUCT_DIR_PATH_DESIGNER;
                        UpdateDataFile(file, dataPath);
                    }
                    else if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = Path.Combine(RegistryManager.GetRecordDesignerInstallPath(), Resources.DirName_Designer);
                        //ファイルの相対パスを取得
                        string partPath = file.Substring(file.LastIndexOf(PATH_BASE_PROGRAM)).Replace(PATH_BASE_PROGRAM + Path.DirectorySeparatorChar, "");
                        //アップデート対象のファイルパスを取得
                        string destPath = Path.Combine(installPath, partPath);
                        if (File.Exists(destPath))
                        {
                            FileInfo fileInfo = new FileInfo(destPath);
                            fileInfo.IsReadOnly = false;
                        }

                        UpdateProgramFile(file, installPath);
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデート処理(Record Operator)
        /// </summary>
        /// <param name="updateFiles">対象ファイル</param>
        public static void UpdateRecordOperator(List<string> updateFiles)
        {
            // Same flow, with PRODUCT_DIR_PATH and the install path plus DirName_Operator,
            // matching BackupRecordOperator.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                foreach (string file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_COMMON))
                    {
                        string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PRODUCT_DIR_PATH;
                        UpdateDataFile(file, dataPath);
                    }
                    else if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = Path.Combine(RegistryManager.GetRecordOperatorInstallPath(), Resources.DirName_Operator);
                        //ファイルの相対パスを取得
                        string partPath = file.Substring(file.LastIndexOf(PATH_BASE_PROGRAM)).Replace(PATH_BASE_PROGRAM + Path.DirectorySeparatorChar, "");
                        //アップデート対象のファイルパスを取得
                        string destPath = Path.Combine(installPath, partPath);
                        if (File.Exists(destPath))
                        {
                            FileInfo fileInfo = new FileInfo(destPath);
                            fileInfo.IsReadOnly = false;
                        }

                        UpdateProgramFile(file, installPath);
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデート処理(PostgreSQL)
        /// </summary>
        /// <param name="updateFiles">対象ファイル</param>
        public static void UpdatePostgreSQL(List<string> updateFiles)
        {
            // Applies only ProgramFiles entries, and looks up the install root again for every
            // file.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                foreach (string file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetPostgreSQLInstallPath(RegistryManager.REG_KEY_POSTGRESQL17) ?? RegistryManager.GetPostgreSQLInstallPath(RegistryManager.REG_KEY_POSTGRESQL14);
                        //ファイルの相対パスを取得
                        string partPath = file.Substring(file.LastIndexOf(PATH_BASE_PROGRAM)).Replace(PATH_BASE_PROGRAM + Path.DirectorySeparatorChar, "");
                        //アップデート対象のファイルパスを取得
                        string destPath = Path.Combine(installPath, partPath);
                        if (File.Exists(destPath))
                        {
                            FileInfo fileInfo = new FileInfo(destPath);
                            fileInfo.IsReadOnly = false;
                        }

                        UpdateProgramFile(file, installPath);
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデート処理(InputService)
        /// </summary>
        /// <param name="updateFiles">対象ファイル</param>
        public static void UpdateInputService(List<string> updateFiles)
        {
            // Same flow, with the InputService data folder and registry install path, matching
            // BackupInputService.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                foreach (string file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_COMMON))
                    {
                        string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PRODUCT_DIR_PATH_INPUT_SERVICE;
                        UpdateDataFile(file, dataPath);
                    }
                    else if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetInputServiceInstallPath();

                        //ファイルの相対パスを取得
                        string partPath = file.Substring(file.LastIndexOf(PATH_BASE_PROGRAM)).Replace(PATH_BASE_PROGRAM + Path.DirectorySeparatorChar, "");
                        //アップデート対象のファイルパスを取得
                        string destPath = Path.Combine(installPath, partPath);
                        if (File.Exists(destPath))
                        {
                            FileInfo fileInfo = new FileInfo(destPath);
                            fileInfo.IsReadOnly = false;
                        }

                        UpdateProgramFile(file, installPath);
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデート処理(ConfigurationTool)
        /// </summary>
        /// <param name="updateFiles">対象ファイル</param>
        public static void UpdateConfigurationTool(List<string> updateFiles)
        {
            // Applies ProgramFiles entries only, into the registry install path, matching
            // BackupConfigurationTool.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                foreach (string file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetConfigurationToolInstallPath();
                        //ファイルの相対パスを取得
                        string partPath = file.Substring(file.LastIndexOf(PATH_BASE_PROGRAM)).Replace(PATH_BASE_PROGRAM + Path.DirectorySeparatorChar, "");
                        //アップデート対象のファイルパスを取得
                        string destPath = Path.Combine(installPath, partPath);
                        if (File.Exists(destPath))
                        {
                            FileInfo fileInfo = new FileInfo(destPath);
                            fileInfo.IsReadOnly = false;
                        }

                        UpdateProgramFile(file, installPath);
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// アップデート処理(DiagnosisTool)
        /// </summary>
        /// <param name="updateFiles">対象ファイル</param>
        public static void UpdateDiagnosisTool(List<string> updateFiles)
        {
            // Applies ProgramFiles entries only, into the registry install path, matching
            // BackupDiagnosisTool.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                foreach (string file in updateFiles)
                {
                    string filePath = file.Substring(file.LastIndexOf(PATH_BASE_UPDATE_FOLDER));

                    if (filePath.Contains(PATH_BASE_PROGRAM))
                    {
                        string installPath = RegistryManager.GetDiagnosisToolInstallPath();
                        //ファイルの相対パスを取得
                        string partPath = file.Substring(file.LastIndexOf(PATH_BASE_PROGRAM)).Replace(PATH_BASE_PROGRAM + Path.DirectorySeparatorChar, "");
                        //アップデート対象のファイルパスを取得
                        string destPath = Path.Combine(installPath, partPath);
                        if (File.Exists(destPath))
                        {
                            FileInfo fileInfo = new FileInfo(destPath);
                            fileInfo.IsReadOnly = false;
                        }

                        UpdateProgramFile(file, installPath);
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// ファイルコピー処理
        /// </summary>
        /// <param name="srcPath">ファイルパス</param>
        /// <param name="destPath">ファイルパス</param>
        private static void SafeFileCopy(string srcPath, string destPath)
        {
            // Makes sure the destination's folder exists, then copies with overwrite unless
            // RepaleDBConfigXml says to keep the destination. That check reads the installed file,
            // so an existing XML file with a connection-strings node is edited in place rather
            // than replaced by the update's copy. A destination that does not exist yet fails to
            // load and gets copied.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                // インストールフォルダが存在しない場合は作成する
                SafeCreateDirectory(destPath);

                // Worked cases: destination a.dll returns true and is copied. An existing
                // settings.xml whose connection-strings node holds ConnectionLifeTime is rewritten
                // in place, returns false and is not copied. The same file without that key also
                // returns false and is not copied. An xml without the node returns true and is
                // copied.
                if (RepaleDBConfigXml(destPath))
                {
                    // XUXフォントはアプリの起動状況によって削除に失敗するケースがあるので握りつぶす。
                    // ※更新に失敗しても大勢に影響がないし、それでエラーダイアログが出る方が混乱する
                    try
                    {
                        // ファイルコピー
                        File.Copy(srcPath, destPath, true);
                    }
                    catch (IOException ex) when (Regex.IsMatch(Path.GetFileName(destPath), XUX_NBFONT_PATTERN, RegexOptions.IgnoreCase))
                    {
                        // Only an IOException on a destination whose file name matches
                        // XUX_NBFONT_PATTERN is logged and ignored, leaving the old font
                        // installed. Any other failure propagates to the Update* caller.
                        LogWriter.Warn(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, Resources.M1002, ex);
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// フォルダを作る
        /// </summary>
        /// <param name="folderPath">フォルダのフルパス</param>
        /// <returns>作成したかどうか</returns>
        private static bool SafeCreateDirectory(string folderPath)
        {
            // The argument is a file path, and its parent folder is created if missing. Both paths
            // return true, and errors from CreateDirectory propagate.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                string dir = Path.GetDirectoryName(folderPath);
                if (Directory.Exists(dir))
                {
                    return true;
                }

                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0015, threadId, "create folder:" + dir));
                Directory.CreateDirectory(dir);
                return true;
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// バックアップフォルダのファイルを削除
        /// </summary>
        /// <param name="backupDirPath">バックアップフォルダのパス</param>
        /// <param name="notDeleteFiles">削除しないファイルの配列</param>
        public static void DeleteFiles(string backupDirPath, string[] notDeleteFiles)
        {
            // Clears a backup tree depth-first, keeping files whose exact, case-sensitive name is
            // in notDeleteFiles; null keeps nothing. A folder is removed only if it is empty after
            // its children are done, so a kept file preserves its folder and every ancestor.
            // Example: with {"a.dll"}, B\x\a.dll and B\x\b.txt leave B\x\a.dll plus folders B and
            // B\x. A missing folder returns quietly.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                if (!Directory.Exists(backupDirPath))
                {
                    return;
                }

                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, backupDirPath + "を削除します。");

                // Subfolders go first so each can be emptied and removed before the parent's
                // emptiness test.
                foreach (string folder in Directory.GetDirectories(backupDirPath))
                {
                    DeleteFiles(folder, notDeleteFiles);
                }

                foreach (string file in Directory.GetFiles(backupDirPath))
                {
                    if (notDeleteFiles == null || Array.IndexOf(notDeleteFiles, Path.GetFileName(file)) == -1)
                    {
                        File.Delete(file);
                    }
                }

                if (Directory.GetFileSystemEntries(backupDirPath).Length == 0)
                {
                    Directory.Delete(backupDirPath);
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// レジストリ設定処理
        /// </summary>
        /// <param name="dictVersion">バージョン</param>
        public static void UpdateRegistry(Dictionary<string, string> dictVersion)
        {
            // Writes each version string to the registry under its key. The two FormDataEntry
            // uninstall keys get SetDisplayVersion, keys containing PRODUCT_POSTGRESQL are
            // skipped, and every other key gets SetProductVersion. The FormDataEntry test runs
            // first, so it takes precedence for those keys.
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));

            try
            {
                foreach (KeyValuePair<string, string> version in dictVersion)
                {
                    if (version.Key == RegistryManager.REG_KEY_FORMDATAENTRY_UNINSTALL || version.Key == RegistryManager.REG_KEY_FORMDATAENTRY_UNINSTALL_NEW)
                    {
                        RegistryManager.SetDisplayVersion(version.Key, version.Value);
                    }
                    else if (!version.Key.Contains(RegistryManager.PRODUCT_POSTGRESQL))
                    {
                        RegistryManager.SetProductVersion(version.Key, version.Value);
                    }
                }
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// XMLファイルの接続文字列にConnectionLifeTimeキーがあれば、ConnectionIdleLifetimeに置換して保存する。
        /// </summary>
        /// <param name="sourcePath">対象ファイルパス</param>
        /// <returns>ファイルコピーが必要かどうか</returns>
        static private bool RepaleDBConfigXml(string sourcePath)
        {
            // Returns whether SafeFileCopy should still copy over sourcePath, which SafeFileCopy
            // passes as the installed destination. The extension test lower-cases and looks for
            // ".xml" anywhere in it; any other file returns true at once.
            if (Path.GetExtension(sourcePath).ToLower().Contains(".xml"))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                try
                {
                    // A file that cannot be loaded, including one that does not exist yet, returns
                    // true so the update's copy gets written.
                    doc.Load(sourcePath);
                }
                catch (Exception)
                {
                    return true;
                }

                // The node comes from EditConfig.GetNode for the connectionStrings name; without
                // it the method falls through to true.
                XmlNode node = EditConfig.GetNode(connectionNodeName, doc);

                if (node != null)
                {
                    string sourceString = node.InnerXml;

                    // The presence test ignores case. If the old key is absent, false keeps the
                    // installed file unchanged and uncopied.
                    if (sourceString.IndexOf(ConnectionleLifetime_Old, 0, StringComparison.CurrentCultureIgnoreCase) == -1)
                    {
                        return false;
                    }

                    // The pattern has no regex metacharacters, so this is a case-insensitive
                    // literal replace of every occurrence in the node's inner XML. Example:
                    // ";ConnectionLifeTime=30;" becomes ";ConnectionIdleLifetime=30;", and the
                    // value is kept.
                    string repaledString = Regex.Replace(sourceString, ConnectionleLifetime_Old, ConnectionIdleLifetime_New, RegexOptions.IgnoreCase);

                    node.InnerXml = repaledString;

                    // The file is saved back in place, and false tells SafeFileCopy not to
                    // overwrite it.
                    doc.Save(sourcePath);

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 削除対象のファイルを削除
        /// </summary>
        /// <param name="installPath"></param>
        /// <param name="backupPath"></param>
        /// <param name="filesToDelete"></param>
        /// <param name="backupFiles"></param>
        public static void DeleteOldFiles(string installPath, string backupPath, List<string> filesToDelete, ref Dictionary<string, string> backupFiles)
        {
            // Removes named files from an install, backing each one up first and recording it so
            // RollbackFiles can restore it. The parameter hides the static filesToDelete field.
            // Each name is a search pattern across all subfolders of installPath, so a name found
            // in several folders is handled in each. Unlike the other methods it logs no entry or
            // exit.
            foreach (string fileToDelete in filesToDelete)
            {
                foreach (string filePath in Directory.GetFiles(installPath, fileToDelete, SearchOption.AllDirectories))
                {
                    // バックアップ先のファイルパスを取得
                    string filePartPath = filePath.Substring(installPath.Length).TrimStart(Path.DirectorySeparatorChar);
                    // Uses the same backup layout as BackupProgramFileXUX. Example:
                    // installPath\bin\Npgsql.xml backs up to
                    // backupPath\ProgramFiles\bin\Npgsql.xml.
                    string destPath = Path.Combine(backupPath, PATH_BASE_PROGRAM, filePartPath);

                    //バックアップファイル処理
                    BackupFile(filePath, destPath);

                    // バックアップファイルリストに追加してから削除
                    backupFiles[filePath] = destPath;
                    // The entry is stored through the indexer before the delete, so a repeated
                    // path replaces the entry rather than throwing. A failed delete only logs a
                    // warning; the file stays in place, and its entry still lets RollbackFiles
                    // copy the backup over it.
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception e)
                    {
                        LogWriter.Warn(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M7032, filePath), e);
                    }
                }
            }
        }

        #endregion

    }

}
