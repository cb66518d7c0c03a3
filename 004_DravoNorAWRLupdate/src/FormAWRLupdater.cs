/*
 * Checks that the host has the product suite installed and that the update folder beside the
 * executable matches the configured versions, lists each product with its installed and new
 * version, and on request replaces the files of every product marked for update. Load fills the
 * state the rest reads: lProducts, the oldVersion and newVersion dictionaries, currentVersion,
 * updateVersion, isServer and postgreSQLUpdateInfo. The install runs on bgWorker in a fixed order:
 * stop services, optional database upgrade, dependency setup, file swap, registry version write,
 * service start and SQL scripts. A failure in the stop, file, registry or start step calls
 * Rollback, which undoes the steps done so far.
 */
using DravoNor.AWRLupdate.Utility;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Configuration;
using System.ServiceProcess;

namespace DravoNor.AWRLupdate
{
    using Properties = DravoNor.Properties.Resources;
    public partial class FormAWRLupdater : Form
    {
        // 削除対象外ファイル
        private string[] notDeleteFiles;

        /// <summary>
        /// Set once when the class is initialized, so every log line, including those written from
        /// the worker thread, prints this same id rather than the id of the thread that logs.
        /// </summary>
        private static int threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        /// <summary>
        /// Install stages in the order DoWork runs them. Rollback tests the stage with &gt;=, so
        /// this declaration order must match the run order: a later stage also undoes everything an
        /// earlier stage changed.
        /// </summary>
        enum procList
        {
            /// <summary>
            /// Lowest value; no rollback branch applies to it.
            /// </summary>
            processing,
            /// <summary>
            /// Passed when stopping services fails; no undo branch matches it, so Rollback only
            /// deletes the backup folder and starts the services again.
            /// </summary>
            stopService,
            /// <summary>
            /// Passed when the file swap fails; Rollback copies back every file recorded in
            /// backupFiles up to the failure.
            /// </summary>
            updateFile,
            /// <summary>
            /// Passed when writing the registry versions fails; Rollback writes the oldVersion
            /// values back and then restores the files.
            /// </summary>
            updateReg,
            /// <summary>
            /// Passed when starting services fails; Rollback first stops the services, then undoes
            /// the registry and the files.
            /// </summary>
            startService,
            /// <summary>
            /// Not passed to Rollback by DoWork; a failing SQL script ends the run with files,
            /// registry and services already updated.
            /// </summary>
            doSql
        }

        /// <summary>
        /// リストボックスに表示する製品名を格納するリスト
        /// </summary>
        private List<string> lProducts = new List<string>();

        /// <summary>
        /// SQLファイル有無のチェック
        /// </summary>
        private bool isSqlFile = false;

        // バージョンフォーマット格納変数
        private const string REGEX_VERSION_XY = @"^\d+\.\d+$";
        /// <summary>
        /// Three dot-separated numbers such as 3.1.2; ComplementVersion pads this shape to 3.1.2.0.
        /// </summary>
        private const string REGEX_VERSION_XYR = @"^\d+\.\d+\.\d+$";
        /// <summary>
        /// Two numbers then a hyphen part, such as 3.1-2. Only for PostgreSQL does CompareVersion
        /// turn the hyphen into a dot before parsing.
        /// </summary>
        private const string REGEX_VERSION_XYRL = @"^\d+\.\d+\-\d+$";
        private const string REGEX_VERSION_XYRP = @"^\d+\.\d+\.\d+\.\d+$";
        /// <summary>
        /// Three numbers then a hyphen part, such as 3.1.2-4; accepted as a format here but never
        /// padded by ComplementVersion.
        /// </summary>
        private const string REGEX_VERSION_XYRPL = @"^\d+\.\d+\.\d+\-\d+$";

        // SQLファイル保存場所
        private const string DB_CONFIG_FILE = @"DRAVONOR\Record Link\RecordDesigner\settings\dbconfig.xml";

        // パスワード環境変数名
        private const string SQL_PASSWORD = "PGPASSWORD";

        // フォルダ名
        private const string DIR_NAME_SQL = @"SQL";
        /// <summary>
        /// Folder beside the executable with one subfolder per product, each named like the
        /// product's RegKey; Load exits when it holds no file at any depth.
        /// </summary>
        private const string DIR_NAME_UPDATE = @"UpdateFile";

        // 正規表現格納変数
        private const string FILE_EXTENSION_SQL = @"\.sql";

        //テーブルビューに表示する文字
        private const string VIEW_TARGET = "○";
        /// <summary>
        /// Last-column text for a row that will not be updated; a row showing VIEW_TARGET instead
        /// has its RegKey added to lProducts.
        /// </summary>
        private const string VIEW_NOT_TARGET = "×";
        /// <summary>
        /// Shown in both version columns of a product that is not installed, and by ViewVersion for
        /// an empty version string.
        /// </summary>
        private const string VIEW_NOT_VERSION = "-";


        /// <summary>
        /// Name of the alternate data stream Windows attaches to downloaded files; DoWork stops the
        /// install when the cmd dir listing of the update folder mentions it.
        /// </summary>
        private const string ZONE_IDENTIFER = @"Zone.Identifier";

        /// <summary>レジストリのバージョン格納用</summary>
        private Dictionary<string, string> newVersion = new Dictionary<string, string>();
        /// <summary>レジストリのバージョン格納用</summary>
        private Dictionary<string, string> oldVersion = new Dictionary<string, string>();

        /// <summary>DB接続文字格納変数</summary>
        private string connectString = "";
        /// <summary>DB接続パスワード格納変数</summary>
        private string postgrePassword = "";

        /// <summary>
        /// New designer version from the DSVersion setting, set by CheckRegistryVersion;
        /// bInstall_Click uses it in the name of the backup folder.
        /// </summary>
        private string updateVersion = "";
        /// <summary>
        /// Installed designer version read from the registry. Load exits when it is still empty,
        /// and CheckPatchApply tests it against the PatchApplyVersion pattern.
        /// </summary>
        private string currentVersion = "";

        /// <summary>
        /// File names look like "01-zentenia-create-orders.sql" for a table,
        /// "02-zentenia_tran-update-orders-c-note.sql" for a column and
        /// "03-zentenia-create-orders-i-idx1.sql" for an index. Table, column and index names cannot
        /// contain '-', because CheckDBSchema splits the name on '-' and reads the parts by
        /// position.
        /// </summary>
        private const string REGEX_SQL_NAME_TABLE = @"^(\d\d)-(zentenia|zentenia_tran)-(create|update|delete)-([^-]+)\.sql$";
        /// <summary>
        /// A column name has two more parts than a table name, '-c-' and the column, so it cannot
        /// also match the table pattern, whose last group stops at the first '-'.
        /// </summary>
        private const string REGEX_SQL_NAME_COLUMN = @"^(\d\d)-(zentenia|zentenia_tran)-(create|update|delete)-([^-]+)-c-([^-]+)\.sql$";
        /// <summary>
        /// Same shape as the column pattern with '-i-' and an index name; '-c-' and '-i-' keep the
        /// two patterns from matching the same file.
        /// </summary>
        private const string REGEX_SQL_NAME_INDEX = @"^(\d\d)-(zentenia|zentenia_tran)-(create|update|delete)-([^-]+)-i-([^-]+)\.sql$";

        /// <summary>backupPath格納変数</summary>
        private string backupPath = "";

        /// <summary>サービス検索格納変数</summary>
        private List<string> serviceList = new List<string>();

        ///<summart>PostgreSQLのViewManager情報を格納</summary>
        private const string DB_SCHEMA_CHANGE_CREATE = "create";
        /// <summary>
        /// Set by ViewProductItemList to the PostgreSQL row whether or not that product is
        /// installed; DoWork reads its UpgradeFlag and OldVersion to decide on the database
        /// upgrade.
        /// </summary>
        private ViewManager postgreSQLUpdateInfo;

        /// <summary>リビジョンパッチインストーラのインストールモード</summary>
        private bool isServer = false;

        /// <summary>
        /// False only while a run is in progress; FormAWRLupdater_FormClosing cancels every close
        /// request while it is false.
        /// </summary>
        private bool isClose = true;

        ///<summary>画像フォルダ名格納変数</summary>
        private string folderName = "Images";

        /// <summary>
        /// WithoutMessageID cuts this many characters from the front of a resource message before
        /// showing it; the log receives the full text.
        /// </summary>
        private const int MESSAGE_BODY_START = 6;
        /// <summary>
        /// Set by DoWork on success and after a failed SQL step, which makes RunWorkerCompleted
        /// close the form. Every other early return leaves it false so the buttons come back.
        /// </summary>
        private bool isCompleted;

        /// <summary>
        /// Used with the Win32 EnableMenuItem on the window's system menu: bInstall_Click disables
        /// the close item and RunWorkerCompleted enables it again after a run that did not
        /// complete.
        /// </summary>
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x0;
        private const uint MF_ENABLED = 0x0;
        private const uint MF_DISABLED = 0x2;
        #region コンストラクタ

        /// <summary>
        /// FormAWRLupdater の新しいインスタンスを初期化します。
        /// </summary>
        public FormAWRLupdater()
        {
            // Only the designer-made controls and their handlers are set up here; the worker's
            // three handlers are added at the end of Load.
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            InitializeComponent();
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
        }
        #endregion

        #region イベントプロシージャ

        /// <summary>
        /// フォームがロードされたときに発生するイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生状態</param>
        private void FormAWRLupdater_Load(object sender, EventArgs e)
        {
            // Each failed check below shows an error and ends the process with exit code 1, so the
            // form never appears for an unusable host or package. Order matters: the product list
            // must be built before currentVersion is tested and before CheckFileVersion reads
            // lProducts.
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // Recoed Linkがインストールされていないときは終了
                //レジストリのチェック
                if (!RegistryManager.IsInstalledProduct(Properties.DirName_Designer))
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M0002}");
                    MessageBox.Show(WithoutMessageID(Properties.M0002), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Ends the process at once; everything after this branch assumes the designer
                    // product is installed.
                    Environment.Exit(1);
                }

                // Configに記載している削除対象外ファイルリスト
                string notDeleteFiles = ConfigurationManager.AppSettings["NotDeleteFiles"];
                if (!string.IsNullOrEmpty(notDeleteFiles))
                {
                    // Split on commas with no trimming, so 'a.ini, b.ini' yields ' b.ini' with a
                    // leading space. When the setting is missing or empty the field stays null and
                    // is passed to DeleteFiles as it is.
                    this.notDeleteFiles = notDeleteFiles.Split(',');
                }

                // すでに入っているファイルチェック
                string updatePath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), DIR_NAME_UPDATE);
                // A missing folder leaves dis null and fileCount zero, and the check below exits
                // on zero, so later code never receives a null dis.
                DirectoryInfo di = new DirectoryInfo(updatePath);
                DirectoryInfo[] dis = null;
                int fileCount = 0;
                if (di.Exists)
                {
                    dis = di.GetDirectories();
                    // Counts files at every depth; a folder holding only empty subfolders counts
                    // as empty.
                    fileCount = Directory.GetFiles(updatePath, "*", SearchOption.AllDirectories).Count();
                }

                if (fileCount == 0)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M0009}");
                    MessageBox.Show(WithoutMessageID(Properties.M0009), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(1);
                }

                //チェックボックス追加
                var viewItem = new ViewManager[8];
                // Eight slots, one per product, which MakeProductNameList fills by fixed index;
                // the array size and those indexes must change together.
                for (int i = 0; i < viewItem.Count(); i++)
                    viewItem[i] = new ViewManager();

                //製品名リストの追加
                MakeProductNameList(dis, viewItem);

                //製品名、インストール済み確認、バージョンのの確認
                ViewProductItemList(dis, viewItem);

                // currentVersion is written only when CheckRegistryVersion read the installed
                // designer version; an empty value here means that read failed.
                if (string.IsNullOrEmpty(currentVersion))
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1015}");
                    MessageBox.Show(WithoutMessageID(Properties.M1015), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(1);
                }

                // パッチ適用バージョンチェック
                string patchApplyVersion = ConfigurationManager.AppSettings["PatchApplyVersion"];

                // 含まれないバージョンの場合は終了

                if (string.IsNullOrEmpty(patchApplyVersion))
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1014}");
                    MessageBox.Show(WithoutMessageID(Properties.M1014), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(1);
                }

                // CheckPatchApply builds a Regex from the setting, so a malformed pattern throws
                // and reaches the catch below with its own message.
                try
                {
                    if (!CheckPatchApply(patchApplyVersion))
                    {
                        LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M0022}");
                        MessageBox.Show(WithoutMessageID(Properties.M0022), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Environment.Exit(1);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1016}", ex);
                    MessageBox.Show(WithoutMessageID(Properties.M1016), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(1);
                }

                // 製品ファイルの製品名とバージョンが正しいことの確認
                bool checkFileVersion = false;
                try
                {
                    // Checks only the products in lProducts; with no product marked for update the
                    // loop is empty and the check passes.
                    checkFileVersion = CheckFileVersion(updatePath);
                }
                catch (Exception ex)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M7015}", ex);
                    MessageBox.Show(WithoutMessageID(Properties.M7015), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(1);
                }

                if (!checkFileVersion)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M0003}");
                    MessageBox.Show(WithoutMessageID(Properties.M0003), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Environment.Exit(1);
                }

                // isSqlFile ends true only when the SQL folder holds a .sql file and the database
                // config file exists; a missing config file turns the SQL step off without a
                // message.
                if (IsSqlFile())
                {
                    // DBのSQLを修正するかの判定
                    isSqlFile = true;
                    // The config file is looked up under the common application data folder, not
                    // beside the executable.
                    string pathConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DB_CONFIG_FILE);
                    if (!File.Exists(pathConfigFile))
                    {
                        isSqlFile = false;
                    }
                    else
                    {
                        try
                        {
                            // 環境変数を設定する
                            this.connectString = DBConfigManager.GetConnectString(pathConfigFile);
                            this.postgrePassword = DBConfigManager.GetConnectPassword(this.connectString);
                            // Stored as PGPASSWORD for this process, the variable PostgreSQL
                            // client tools read; processes started later by this program inherit
                            // it.
                            Environment.SetEnvironmentVariable(SQL_PASSWORD, this.postgrePassword);
                        }
                        catch
                        {
                            LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M0020}");
                            MessageBox.Show(WithoutMessageID(Properties.M0020), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Environment.Exit(1);
                        }
                    }
                }

                // Added once, at the end of a load that passed every check; the worker does
                // nothing useful before this.
                bgWorker.DoWork += new DoWorkEventHandler(this.bgWorker_DoWork);
                bgWorker.ProgressChanged += new ProgressChangedEventHandler(this.bgWorker_ProgressChanged);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            }
            catch (Exception ex)
            {
                LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M7015}", ex);
                MessageBox.Show(WithoutMessageID(Properties.M7015), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(1);
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// フォームが表示されたときに発生するイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生状態</param>
        private void FormAWRLupdater_Shown(object sender, EventArgs e)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            // Warns after the form first appears when Load found SQL scripts and a database config
            // to run them against.
            if (isSqlFile)
            {
                LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M0004}");
                MessageBox.Show(WithoutMessageID(Properties.M0004), WithoutMessageID(Properties.M0006), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
        }

        /// <summary>
        /// [インストール]ボタンが押されたときのイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生状態</param>
        private void bInstall_Click(object sender, EventArgs e)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // Ignores a second click while a run is still in progress.
                if (bgWorker.IsBusy)
                {
                    return;
                }

                // 閉じるのを無効にする
                NativeMethods.EnableMenuItem(NativeMethods.GetSystemMenu(this.Handle, 0), SC_CLOSE, MF_DISABLED);

                // インストール最中の×ボタン無効化
                isClose = false;

                // backupファイルの場所を指定
                backupPath = Path.Combine(Path.GetTempPath(), string.Format("Record Link {0}_{1}", updateVersion, DateTime.Now.ToString("yyyyMMddHHmmss")));

                // backGroundWorkerの実行
                this.progressBar.Minimum = 0;
                // Five bar steps: 1 after stopping services, 2 after the file swap, 3 after the
                // registry write, 4 after starting services and 5 at the end, matching the integer
                // ReportProgress calls in DoWork.
                this.progressBar.Maximum = 5;
                this.progressBar.Value = 0;
                bgWorker.WorkerReportsProgress = true;
                // Starts DoWork on a pool thread and returns at once. backupPath, set just above
                // from updateVersion and a 14-digit local timestamp, gives each run its own folder
                // under the temp path.
                bgWorker.RunWorkerAsync();

                // Disabled after the start returns; RunWorkerCompleted enables both again unless
                // the run completed.
                this.bInstall.Enabled = false;
                this.bClose.Enabled = false;
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// ワーカースレッド内のイベント（インストールイベント）
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生状態</param>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // ReportProgress with a message only changes the status text, while an integer alone
            // moves the bar. The stop, file, registry and start steps each catch their own error,
            // call Rollback with their stage and return; other failures reach the outer catch,
            // which shows a message without any rollback.
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                BackgroundWorker worker = (BackgroundWorker)sender;

                // ファイルバックアップ用
                Dictionary<string, string> backupFiles = new Dictionary<string, string>();

                // アップデートファイル格納場所
                string curPath = Path.GetDirectoryName(Application.ExecutablePath);
                string updatePath = Path.Combine(curPath, DIR_NAME_UPDATE);

                // ファイル名が「:Zone.Identifier」が含まれているファイルの存在チェック
                // ※「-Directory、-File」属性が「Powershell」は扱えない為、「cmd」の「dir」コマンドを 使用する
                string stdoutCmd = null;
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardInput = false;
                    p.StartInfo.CreateNoWindow = true;
                    // /r lists alternate data streams with each file, /s walks every subfolder and
                    // /a-d leaves directories out of the listing.
                    p.StartInfo.Arguments = "/c dir \"" + updatePath + "\" /r /s /a-d";

                    p.Start();

                    // The whole output is read before WaitForExit; waiting first could block once
                    // the listing fills the pipe buffer.
                    stdoutCmd = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                }

                // A hit anywhere in the listing, case ignored, stops the install before any
                // service is touched, so nothing needs undoing; isCompleted stays false and the
                // buttons come back.
                if (stdoutCmd.IndexOf(ZONE_IDENTIFER, StringComparison.OrdinalIgnoreCase) != -1)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M0023}");
                    MessageBox.Show(WithoutMessageID(Properties.M0023), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // UpgradeFlag is set by CompareVersion only when the configured PostgreSQL version
                // is newer than the installed one; Cancel here ends the run before anything has
                // changed.
                if (postgreSQLUpdateInfo.UpgradeFlag)
                    if (MessageBox.Show(WithoutMessageID(Properties.M1020), WithoutMessageID(Properties.M0008), MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.Cancel)
                    {
                        LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1021}");
                        return;
                    }

                // Fills serviceList with the services present now; StopService and StartService
                // act only on names found in it.
                GetServiceList();

                // サービスを停止させる
                LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M3003}");
                try
                {
                    worker.ReportProgress(0, WithoutMessageID(Properties.M4000));
                    StopService();
                }
                catch (Exception ex)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1006}", ex);
                    MessageBox.Show(WithoutMessageID(Properties.M1006), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Rollback(procList.stopService, backupFiles);
                    return;
                }
                // Bar step 1 of 5.
                worker.ReportProgress(1);

                // PostgreSQLをアップグレードするかチェック
                if (!string.IsNullOrEmpty(postgreSQLUpdateInfo.OldVersion) && postgreSQLUpdateInfo.UpgradeFlag)
                {
                    worker.ReportProgress(0, WithoutMessageID(Properties.M4010));

                    // Runs only when an installed PostgreSQL version was read and a newer one is
                    // configured. Neither this step nor the bridge step below has a catch of its
                    // own, so an exception goes to the outer catch.
                    string pgUpdatePath = Path.Combine(updatePath, Properties.DirName_PostgreSQL);
                    // アップグレードフォルダ
                    string pgUpgradePath = Path.Combine(updatePath, Properties.DirName_PostgreSQLUpgrade);

                    UpdatePostgreSQL UpgradePostgreSQL = new UpdatePostgreSQL(pgUpdatePath, pgUpgradePath);
                    UpgradePostgreSQL.Run();
                }

                // InstallContentsBridgeモジュールシステム環境の実施内容の定義ファイルを更新する
                worker.ReportProgress(0, WithoutMessageID(Properties.M4017));
                // Runs while the services are stopped and before the file swap.
                InstallContentsBridge installContentsBridge = new InstallContentsBridge();
                installContentsBridge.Run();

                //サービスの依存関係を設定する
                GetServiceList();
                // serviceList was rebuilt just before this, after the upgrade and bridge steps, so
                // the dependency setup and the later StartService see the services that exist at
                // this point.
                var setD = new SetDependencies(serviceList);
                // FBJobManagerのサービスに、postgresql-x64-17を依存させる
                setD.Run("FBJobManager", new string[] { "postgresql-x64-17" });
                // ApeosWare Record Link インプットサービスのサービスにFBJobManagerとpostgresql-x64-17を依存させる
                if (serviceList.Contains("Web Registration Service Record Link Monitor"))
                {
                    // The input service gets its three dependencies only when the monitor service
                    // exists; otherwise its dependencies are not set here.
                    setD.Run("ApeosWare Record Link Input Service", new string[] { "FBJobManager", "postgresql-x64-17", "Web Registration Service Record Link Monitor" });
                }
                setD = null;

                // ファイルを入れ替える
                LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M3001}");
                try
                {
                    worker.ReportProgress(0, WithoutMessageID(Properties.M4001));
                    // backupFiles goes by ref because UpdateFile replaces it with a merged
                    // dictionary after each product; the catch below then holds every backup made
                    // before the failure and hands it to Rollback.
                    UpdateFile(updatePath, ref backupFiles);
                }
                catch (Exception ex)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1004}", ex);
                    MessageBox.Show(WithoutMessageID(Properties.M1004), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Rollback(procList.updateFile, backupFiles);
                    return;
                }

                // Bar step 2 of 5.
                worker.ReportProgress(2);

                // レジストリのバージョンを書き換える
                LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M3002}");
                try
                {
                    worker.ReportProgress(0, WithoutMessageID(Properties.M4002));
                    // Writes every entry of newVersion, keyed by the registry key each version was
                    // read from in CheckRegistryVersion.
                    UpdateManager.UpdateRegistry(newVersion);
                }
                catch (Exception ex)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1007}", ex);
                    MessageBox.Show(WithoutMessageID(Properties.M1007), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Rollback(procList.updateReg, backupFiles);
                    return;
                }

                // Bar step 3 of 5.
                worker.ReportProgress(3);

                // サービスを起動させる
                LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M3000}");
                try
                {
                    worker.ReportProgress(0, WithoutMessageID(Properties.M4003));
                    StartService();
                }
                catch (Exception ex)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1005}", ex);
                    MessageBox.Show(WithoutMessageID(Properties.M1005), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Rollback(procList.startService, backupFiles);
                    return;
                }

                // Bar step 4 of 5.
                worker.ReportProgress(4);

                // SQL修正処理
                if (isSqlFile)
                {
                    // sqlの実行
                    LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M3004}");
                    try
                    {
                        worker.ReportProgress(0, WithoutMessageID(Properties.M4004));
                        // User and server come from the connection string read in Load; the
                        // password reaches the database tools through PGPASSWORD.
                        string postgreUser = DBConfigManager.GetConnectUserName(connectString);
                        string postgreServer = DBConfigManager.GetServerName(connectString);

                        // After the sort the scripts run in order of their two-digit prefix, so
                        // '01-...' runs before '02-...' and '10-...' after both.
                        List<string> sqlFiles = UpdateManager.GetUpdateFiles(Path.Combine(curPath, DIR_NAME_SQL));
                        // SQLは順番が大切なため並び替えを行う。
                        sqlFiles.Sort();
                        foreach (string sqlFile in sqlFiles)
                        {
                            // CheckDBSchema decides per file; a file it rejects is skipped with a
                            // warning and the loop goes on with the next file.
                            if (CheckDBSchema(postgreServer, postgreUser, sqlFile))
                            {
                                SQLManager.RunSqlFileforUpdate(postgreServer, postgreUser, sqlFile);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing script ends the run without rollback, leaving files, registry
                        // and services updated; isCompleted is set so the form closes after the
                        // message.
                        worker.ReportProgress(0, WithoutMessageID(Properties.M1008));
                        LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1008}", ex);
                        MessageBox.Show(WithoutMessageID(Properties.M1008), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        isCompleted = true;
                        return;
                    }
                }

                // バックアップフォルダ削除
                try
                {
                    // After success the backup folder is deleted, keeping the NotDeleteFiles
                    // names; a failure here is only logged and does not change the result.
                    UpdateManager.DeleteFiles(backupPath, notDeleteFiles);
                }
                catch (Exception exDelete)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1012}", exDelete);
                }

                // 終了メッセージ
                worker.ReportProgress(0, WithoutMessageID(Properties.M4006));
                // Bar step 5 of 5.
                worker.ReportProgress(5);
                LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M4006}");
                MessageBox.Show(WithoutMessageID(Properties.M4006), WithoutMessageID(Properties.M0008), MessageBoxButtons.OK, MessageBoxIcon.Information);
                isCompleted = true;
            }
            catch (Exception ex)
            {
                // Reached by exceptions with no own catch, such as those from GetServiceList, the
                // upgrade, the bridge step or the dependency setup; no rollback runs and
                // isCompleted stays false, so the form is reset.
                LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M7015}", ex);
                bgWorker.ReportProgress(0, WithoutMessageID(Properties.M7015));
                MessageBox.Show(WithoutMessageID(Properties.M7015), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// 進捗変更中のイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生状態</param>
        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread. A call carrying a message updates only the status label and
            // leaves the bar as it was; a call with no message sets the bar to the given step, so
            // ReportProgress(0) alone resets it.
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                if (e.UserState != null)
                {
                    this.toolStripStatusLabel1.Text = e.UserState.ToString();
                    this.statusStrip.Refresh();
                }
                else
                {
                    this.progressBar.Value = e.ProgressPercentage;
                    this.progressBar.Refresh();
                }
            }
            finally
            {
                this.statusStrip.Invalidate();
                this.progressBar.Invalidate();
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// ワーカースレッドが完了時に発生するイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生状態</param>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After success or a failed SQL step the form closes; isClose is set first because
            // FormAWRLupdater_FormClosing would cancel the close otherwise. Any other ending
            // returns the form to its state before the click.
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                if (isCompleted)
                {
                    isClose = true;
                    Close();
                }
                else
                {
                    // 閉じるを有効にする
                    NativeMethods.EnableMenuItem(NativeMethods.GetSystemMenu(this.Handle, 0), SC_CLOSE, MF_ENABLED);
                    isClose = true;
                    this.bInstall.Enabled = true;
                    this.bClose.Enabled = true;
                    // Bar back to 0 so a retry starts from empty.
                    this.progressBar.Value = 0;
                    this.progressBar.Refresh();
                    this.statusStrip.Invalidate();
                }
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// [閉じる]ボタンが押されたときのイベント
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト</param>
        /// <param name="e">イベント発生状態</param>
        private void bClose_Click(object sender, EventArgs e)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            // Goes through FormAWRLupdater_FormClosing; the button is disabled during a run, so
            // isClose is true whenever it can be clicked.
            Close();
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
        }

        /// <summary>
        /// SQLファイルが存在するかの確認
        /// </summary>
        /// <returns>結果</returns>
        private bool IsSqlFile()
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // Throws when the SQL folder is missing; the catch below logs that and returns
                // false, so a missing folder means no SQL step.
                IEnumerable<string> files = Directory.EnumerateFiles(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), DIR_NAME_SQL));
                if (files.Count() == 0)
                {
                    return false;
                }

                // 正規表現作成
                Regex regSql = new Regex(FILE_EXTENSION_SQL, RegexOptions.IgnoreCase);

                // sqlのチェック
                foreach (string file in files)
                {
                    // The pattern is not anchored and ignores case, so any path containing '.sql'
                    // counts; 'x.SQL' and 'x.sql.txt' both match.
                    if (regSql.Match(file).Success)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M7015}", ex);
                return false;
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }

            return false;
        }

        /// <summary>
        /// バージョン確認
        /// </summary>
        /// <param name="patchVer"></param>
        /// <returns></returns>
        private bool CheckPatchApply(string patchVer)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M2009, patchVer));

                // The setting is used as a regular expression on currentVersion with no anchors
                // added: '3\.1' also matches '13.1.0', while '^3\.1\.' matches only 3.1.x
                // versions.
                var reg = new Regex(patchVer);
                if (reg.Match(currentVersion).Success)
                {
                    return true;
                }
                return false;
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// 更新ファイルの名前、バージョンのチェック
        /// </summary>
        /// <returns>結果</returns>
        private bool CheckFileVersion(string updatePath)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // lProducts holds RegKeys, which are also the names of the product subfolders
                // under the update folder.
                foreach (string product in lProducts)
                {
                    List<string> productFiles = UpdateManager.GetUpdateFiles(Path.Combine(updatePath, product));
                    // The first product that fails makes the whole result false; later products
                    // are not checked.
                    if (!UpdateManager.CheckVersionFiles(product, productFiles))
                    {
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// レジストリから取得した値を画面に表示する値を格納する
        /// </summary>
        /// <param name="dis"></param>
        /// <param name="viewItem"></param>
        private void MakeProductNameList(DirectoryInfo[] dis, ViewManager[] viewItem)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));

            // Fixed row order of the list view; a product is offered only when its RegKey equals
            // the name of a subfolder under the update folder.
            viewItem[0].ProductName = Properties.ProductName_FormDataEntry;
            viewItem[0].RegKey = Properties.DirName_FormDataEntry;

            viewItem[1].ProductName = Properties.ProductName_Operator;
            viewItem[1].RegKey = Properties.DirName_Operator;

            viewItem[2].ProductName = Properties.ProductName_Designer;
            viewItem[2].RegKey = Properties.DirName_Designer;

            viewItem[3].ProductName = Properties.ProductName_PostgreSQL;
            viewItem[3].RegKey = Properties.DirName_PostgreSQL;

            viewItem[4].ProductName = Properties.ProductName_InputService;
            viewItem[4].RegKey = Properties.DirName_InputService;

            viewItem[5].ProductName = Properties.ProductName_ConfigurationTool;
            viewItem[5].RegKey = Properties.DirName_ConfigurationTool;

            viewItem[6].ProductName = Properties.ProductName_DiagnosisTool;
            viewItem[6].RegKey = Properties.DirName_DiagnosisTool;

            viewItem[7].ProductName = Properties.ProductName_WebRegistrationService;
            viewItem[7].RegKey = Properties.DirName_WebRegistrationService;

            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
        }
        /// <summary>
        /// 製品のインストール状態とバージョン情報を画面表示する
        /// </summary>
        /// <param name="dis">ディレクトリ情報</param>
        private void ViewProductItemList(DirectoryInfo[] dis, ViewManager[] viewItem)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));

            // This loop sets the flags of every product and isServer; the display loop below runs
            // afterwards because whether a row is shown depends on isServer, which any later
            // product may still set.
            for (int i = 0; i < viewItem.Count(); i++)
            {

                // レジストリに登録がある場合、画面にテーブル表示する
                if (RegistryManager.IsInstalledProduct(viewItem[i].RegKey))
                {
                    // 製品製品フラグ設定（デザイナー、ツール以外がインストールされている場合はサーバーとする
                    if (viewItem[i].RegKey != Properties.DirName_Designer && viewItem[i].RegKey != Properties.DirName_ConfigurationTool && viewItem[i].RegKey != Properties.DirName_DiagnosisTool)
                        isServer = true;

                    // インストールにチェク
                    viewItem[i].InstallFlag = true;

                    // バージョンチェック
                    bool existNewVersion = CheckRegistryVersion(viewItem[i]);

                    //ディレクトリ名と登録キーが同じ場合、チェックボックスを表示する
                    foreach (DirectoryInfo di in dis)
                    {
                        // False is written for each folder before the match and the product's
                        // result on the match, so the end value is existNewVersion when a folder
                        // named like RegKey exists and false otherwise; with no subfolders at all
                        // UpdateFlag is left untouched.
                        if (di.Name == viewItem[i].RegKey)
                        {
                            viewItem[i].UpdateFlag = existNewVersion;
                            break;
                        }
                        else
                        {
                            viewItem[i].UpdateFlag = false;
                        }
                    }
                }
                else
                {
                    viewItem[i].UpdateFlag = false;
                    viewItem[i].InstallFlag = false;
                }

                // PostgreSQLバージョンチェック（インストール済みの場合格納する）
                if (viewItem[i].ProductName == Properties.ProductName_PostgreSQL)
                    this.postgreSQLUpdateInfo = viewItem[i];

            }

            // 画面に表示と更新製品リストに追加
            for (int i = 0; i < viewItem.Count(); i++)
            {
                // クライアント側はデザイナー、ツール以外の製品はスキップする
                if (!isServer && viewItem[i].ProductName != Properties.ProductName_Designer && viewItem[i].ProductName != Properties.ProductName_ConfigurationTool && viewItem[i].ProductName != Properties.ProductName_DiagnosisTool)
                    continue;

                // On a client, where no product beyond the designer and the two tools is
                // installed, only those three rows appear.
                ListViewItem item = new ListViewItem(viewItem[i].ProductName);
                if (viewItem[i].InstallFlag)
                {
                    item.SubItems.Add(Properties.UI_Installed);
                    item.SubItems.Add(ViewVersion(viewItem[i].OldVersion));
                    item.SubItems.Add(ViewVersion(viewItem[i].NewVersion));
                    if (viewItem[i].UpdateFlag)
                    {
                        item.SubItems.Add(VIEW_TARGET);
                        // Only rows shown and marked here enter lProducts, which UpdateFile and
                        // CheckFileVersion walk.
                        lProducts.Add(viewItem[i].RegKey);
                    }
                    else
                    {
                        item.SubItems.Add(VIEW_NOT_TARGET);
                    }
                }
                else
                {
                    item.SubItems.Add(Properties.UI_NotInstalled);
                    item.SubItems.Add(VIEW_NOT_VERSION);
                    item.SubItems.Add(VIEW_NOT_VERSION);
                    item.SubItems.Add(VIEW_NOT_TARGET);
                }
                lvUpdateProducts.Items.Add(item);
            }

            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
        }

        /// <summary>
        /// バージョンが空の場合、-を表示する
        /// </summary>
        /// <param name="version">バージョン文字列</param>
        /// <returns>結果</returns>
        private string ViewVersion(string version)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // An empty string shows as '-'; a null version is returned unchanged.
                if (version == "")
                {
                    return VIEW_NOT_VERSION;
                }
                return version;

            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// バージョンチェック
        /// </summary>
        /// <param name="viewItem"></param>
        /// <returns></returns>
        private bool CheckRegistryVersion(ViewManager viewItem)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // レジストリのキー変数
                string regKey = "";
                if (viewItem.RegKey == Properties.DirName_Designer)
                {
                    // Each product takes its new version from its own appSettings key and its
                    // registry key from RegistryManager; the designer branch also sets
                    // updateVersion for the backup folder name.
                    viewItem.NewVersion = ConfigurationManager.AppSettings["DSVersion"];
                    regKey = RegistryManager.REG_KEY_RECORD_DESIGNER;
                    updateVersion = viewItem.NewVersion;
                }
                else if (viewItem.RegKey == Properties.DirName_Operator)
                {
                    viewItem.NewVersion = ConfigurationManager.AppSettings["OPVersion"];
                    regKey = RegistryManager.REG_KEY_RECORD_OPERATOR;
                }
                else if (viewItem.RegKey == Properties.DirName_FormDataEntry)
                {
                    viewItem.NewVersion = ConfigurationManager.AppSettings["F-DEMVersion"];
                    regKey = RegistryManager.REG_KEY_FORMDATAENTRY_UNINSTALL_NEW;
                }
                else if (viewItem.RegKey == Properties.DirName_InputService)
                {
                    viewItem.NewVersion = ConfigurationManager.AppSettings["ISVersion"];
                    regKey = RegistryManager.REG_KEY_INPUT_SERVICE;
                }
                else if (viewItem.RegKey == Properties.DirName_ConfigurationTool)
                {
                    viewItem.NewVersion = ConfigurationManager.AppSettings["ConfVersion"];
                    regKey = RegistryManager.REG_KEY_CONFIGURATION_TOOL;
                }
                else if (viewItem.RegKey == Properties.DirName_DiagnosisTool)
                {
                    viewItem.NewVersion = ConfigurationManager.AppSettings["DiagVersion"];
                    regKey = RegistryManager.REG_KEY_DIAGNOSIS_TOOL;
                }
                else if (viewItem.RegKey == Properties.DirName_PostgreSQL)
                {
                    viewItem.NewVersion = ConfigurationManager.AppSettings["PostgreSQLVersion"];
                    regKey = RegistryManager.REG_KEY_POSTGRESQL14;
                }
                else if (viewItem.RegKey == Properties.DirName_WebRegistrationService)
                {
                    // サーバーのバージョンファイル上に無しの為設定
                    viewItem.NewVersion = ConfigurationManager.AppSettings["WRSVersion"];
                    regKey = @"SOFTWARE\DRAVONOR\Record Link\Web Registration Service";
                }
                else
                {
                    // Reached only for a RegKey not listed above; such a product counts as
                    // updatable without any version being read or recorded.
                    return true;
                }

                try
                {
                    // 製品バージョン取得
                    if (viewItem.RegKey == Properties.DirName_FormDataEntry)
                    {
                        try
                        {
                            // F-DEMは履歴あり、なしの部分を後で切り分けるため、レジストリキー変更
                            viewItem.OldVersion = RegistryManager.GetDisplayVersion(regKey);
                        }
                        catch
                        {
                            regKey = RegistryManager.REG_KEY_FORMDATAENTRY_UNINSTALL;
                            viewItem.OldVersion = RegistryManager.GetDisplayVersion(regKey);
                        }
                    }
                    else if (viewItem.RegKey == Properties.DirName_PostgreSQL)
                    {
                        // PostgreSQLのレジストリはPostgreSQLのバージョン情報が入っていないのでサービスから取得
                        try
                        {
                            // The 17 key is tried first with the key set above as fallback; regKey
                            // keeps the fallback key even when the version came from the 17 key.
                            viewItem.OldVersion = RegistryManager.GetVersion(RegistryManager.REG_KEY_POSTGRESQL17);
                        }
                        catch
                        {
                            viewItem.OldVersion = RegistryManager.GetVersion(regKey);
                        }

                    }
                    else
                    {
                        viewItem.OldVersion = RegistryManager.GetProductVersion(regKey);
                    }

                    // カレントバージョンを取得（インターフェースのバージョンに使用）
                    if (regKey == RegistryManager.REG_KEY_RECORD_DESIGNER)
                    {
                        // Set as soon as the installed designer version is read, before the checks
                        // below can reject the product.
                        currentVersion = viewItem.OldVersion;
                    }
                }
                catch (Exception)
                {

                    // A read failure is not logged here; the product is shown installed but not
                    // targeted.
                    return false;
                }

                try
                {
                    // バージョンフォーマットチェック
                    if (!IsVaridateNewVersion(viewItem))
                    {
                        // A new version of unknown shape makes the product not targeted and leaves
                        // its versions unrecorded.
                        return false;
                    }

                    // 製品バージョン比較
                    if (!CompareVersion(viewItem))
                    {
                        // An installed version newer than the configured one also makes the
                        // product not targeted.
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M7015}", ex);
                    return false;
                }

                // Only products passing every check get here. Dictionary.Add throws on a repeated
                // key, so two products resolving to the same registry key would fail this call.
                oldVersion.Add(regKey, viewItem.OldVersion);
                newVersion.Add(regKey, viewItem.NewVersion);

                return true;
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// 新しいバージョンの確認
        /// </summary>
        /// <param name="viewItem">製品情報</param>
        /// <returns>結果</returns>
        private bool IsVaridateNewVersion(ViewManager viewItem)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // X.Y
                Regex regXY = new Regex(REGEX_VERSION_XY);
                // Patterns are tried from fewest parts upward and the first match returns true. A
                // null NewVersion, from a missing setting, makes IsMatch throw, which
                // CheckRegistryVersion catches and treats as not targeted.
                if (regXY.IsMatch(viewItem.NewVersion))
                {
                    return true;
                }

                // X.Y.R
                Regex regXYR = new Regex(REGEX_VERSION_XYR);
                if (regXYR.IsMatch(viewItem.NewVersion))
                {
                    return true;
                }

                // X.Y-Ra
                Regex regXYRL = new Regex(REGEX_VERSION_XYRL);
                if (regXYRL.IsMatch(viewItem.NewVersion))
                {
                    return true;
                }

                // X.Y.R.P
                Regex regXYRP = new Regex(REGEX_VERSION_XYRP);
                if (regXYRP.IsMatch(viewItem.NewVersion))
                {
                    return true;
                }

                // X.Y.R.P-La
                Regex regXYRPL = new Regex(REGEX_VERSION_XYRPL);
                if (regXYRPL.IsMatch(viewItem.NewVersion))
                {
                    return true;
                }

                //製品（{0}）の新しいバージョン番号の形式が異常です。
                LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1010,viewItem.ProductName)}");
                return false;
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// 新旧のバージョン比較
        /// </summary>
        /// <param name="viewItem">製品情報</param>
        /// <returns>結果</returns>
        private bool CompareVersion(ViewManager viewItem)
        {

            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // 比較するバージョンをログに出力
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M2005, viewItem.ProductName));
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M2008, viewItem.OldVersion));
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M2001, viewItem.NewVersion));

                // バージョンの文字列型変換（比較可能にするために）
                string newVer = viewItem.NewVersion;
                string oldVer = viewItem.OldVersion;

                // For PostgreSQL only, hyphens become dots, so '17.2-1' compares as 17.2.1.0.
                // Other products keep a hyphen, the Version constructor throws on it, and
                // CheckRegistryVersion catches that as not targeted.
                if (viewItem.ProductName == Properties.ProductName_PostgreSQL)
                {
                    newVer = newVer.Replace('-', '.');
                    oldVer = oldVer.Replace('-', '.');
                }

                Version nv = new Version(ComplementVersion(newVer));
                Version ov = new Version(ComplementVersion(oldVer));

                // PostgreSQLのときアップグレードで処理するか判定
                if (viewItem.ProductName == Properties.ProductName_PostgreSQL)
                {
                    if (nv > ov)
                    {
                        viewItem.UpgradeFlag = true;
                    }
                }

                // 新バージョンが現行バージョン以上なら更新可能
                if (nv >= ov)
                {
                    // Equal versions pass too, so a product already at the new version is still
                    // offered for update.
                    return true;
                }

                // バージョンが異なっていたことのログ
                LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M0021, viewItem.ProductName)}");
                return false;
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// バージョンの比較用にX.Y.R.Pに変換する
        /// </summary>
        /// <param name="version">バージョン文字</param>
        /// <returns>結果</returns>
        private string ComplementVersion(string version)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // X.Y
                Regex regXY = new Regex(REGEX_VERSION_XY);
                if (regXY.IsMatch(version))
                {
                    return $"{version}.0.0";
                }

                // X.Y.R
                Regex regXYR = new Regex(REGEX_VERSION_XYR);
                if (regXYR.IsMatch(version))
                {
                    return $"{version}.0";
                }
                return version;
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// サービスを停止させる
        /// </summary>
        private void StopService()
        {
            // Stops in dependency order, the input service first and the monitor last, each only
            // if its name was in serviceList when last built. An exception from ServiceManager
            // goes to the caller and the remaining stops are skipped.
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {

                //入力サービスを停止する
                if (serviceList.Contains("ApeosWare Record Link Input Service"))
                {
                    ServiceManager.StopService("ApeosWare Record Link Input Service");
                }

                // ジョブ実行サービスを停止する
                if (serviceList.Contains("FBJobManager"))
                {
                    ServiceManager.StopService("FBJobManager");
                }

                // postgres停止
                if (serviceList.Contains("postgresql-x64-14"))
                {
                    // Both PostgreSQL services are stopped when present, while StartService starts
                    // only one of them.
                    ServiceManager.StopService("postgresql-x64-14");
                }

                if (serviceList.Contains("postgresql-x64-17"))
                {
                    ServiceManager.StopService("postgresql-x64-17");
                }
                // IIS停止
                if (serviceList.Contains("W3SVC"))
                {
                    ServiceManager.StopService("W3SVC");
                }
                // WRSMセービス停止
                if (serviceList.Contains("Web Registration Service Record Link Monitor"))
                {
                    ServiceManager.StopService("Web Registration Service Record Link Monitor");
                }
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// サービスを起動させる
        /// </summary>
        private void StartService()
        {
            // Starts services in the order of the dependencies set in DoWork: database, job
            // manager, web server, monitor, and last the input service, which depends on the
            // others. The 17 database service is started, or the 14 one where 17 is not installed.
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // postgre起動
                if (serviceList.Contains("postgresql-x64-17"))
                {
                    // When both PostgreSQL services exist, only the 17 one is started again.
                    ServiceManager.StartService("postgresql-x64-17");
                }
                else if (serviceList.Contains("postgresql-x64-14"))
                {
                    // 14 だけの環境では停止した 14 を起動し直す
                    ServiceManager.StartService("postgresql-x64-14");
                }


                // ジョブ実行サービスを起動
                if (serviceList.Contains("FBJobManager"))
                {
                    ServiceManager.StartService("FBJobManager");
                }

                // IIS起動
                if (serviceList.Contains("W3SVC"))
                {
                    ServiceManager.StartService("W3SVC");
                }

                // WRSMセービス起動
                if (serviceList.Contains("Web Registration Service Record Link Monitor"))
                {
                    ServiceManager.StartService("Web Registration Service Record Link Monitor");
                }

                //入力サービスを起動する
                if (serviceList.Contains("ApeosWare Record Link Input Service"))
                {
                    ServiceManager.StartService("ApeosWare Record Link Input Service");
                }
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// ファイルの入れ替え
        /// </summary>
        /// <param name="updateFilesPath">アップデートファイルのパス</param>
        private void UpdateFile(string updateFilesPath, ref Dictionary<string, string> backupFiles)
        {
            // Works product by product in a fixed order: back up the files the update replaces,
            // merge that list into backupFiles, call DeleteOldFiles with the product's backup
            // subfolder, then copy the new files. An exception stops at the product in progress;
            // entries merged before it stay in backupFiles for Rollback.
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                // OCRテンプレート定義ファイルのBOM削除
                // 事前にBackup処理を行う必要がある。
                if (OcrTemplateDeleteBom() == false)
                    throw new Exception();

                // F-DEM
                if (lProducts.Contains(Properties.DirName_FormDataEntry))
                {
                    List<string> fdemFiles = UpdateManager.GetUpdateFiles(Path.Combine(updateFilesPath, Properties.DirName_FormDataEntry));
                    Dictionary<string, string> backupFilesWork = UpdateManager.BackupFormDataEntry(fdemFiles, backupPath);

                    // Concat then ToDictionary builds a new dictionary, which is why backupFiles
                    // is a ref parameter; a key already present from an earlier product makes
                    // ToDictionary throw an ArgumentException.
                    backupFiles = backupFiles.Concat(backupFilesWork).ToDictionary(x => x.Key, x => x.Value);
                    backupFilesWork.Clear();
                    // 新規追加ファイルの削除
                    UpdateManager.DeleteOldFiles(RegistryManager.GetFormDataEntryInstallPath(), Path.Combine(backupPath, Properties.ProductName_FormDataEntry), UpdateManager.filesToDelete, ref backupFiles);

                    UpdateManager.UpdateFormDataEntry(fdemFiles);
                }

                // WRS
                if (lProducts.Contains(Properties.DirName_WebRegistrationService))
                {
                    string wrsPath = Path.Combine(updateFilesPath, Properties.DirName_WebRegistrationService);

                    List<string> wrsFiles = UpdateManager.GetUpdateFiles(wrsPath);
                    Dictionary<string, string> backupFilesWork = UpdateManager.BackupWebRegistrationService(wrsFiles, backupPath);

                    backupFiles = backupFiles.Concat(backupFilesWork).ToDictionary(x => x.Key, x => x.Value);
                    backupFilesWork.Clear();

                    // アップデートファイルのプログラムファイルを探し回って、プログラムファイル以下の*.xuxを保存する（バージョンアップ前にWRSのプログラムを全て帰る必要がある）
                    string xuxPath = RegistryManager.GetWebRegistrationServiceInstallPath();
                    string xuxBakPath = Path.Combine(backupPath, Properties.ProductName_WebRegistrationService);
                    // Called once for the device path and once for the web path; each call gets
                    // backupFiles by ref and can add entries to it.
                    UpdateManager.BackupProgramFileXUX(wrsPath, xuxPath, xuxBakPath, UpdateManager.PATH_WEBREGISTRATIONSERVICE_DEVICE_XUX, ref backupFiles);
                    UpdateManager.BackupProgramFileXUX(wrsPath, xuxPath, xuxBakPath, UpdateManager.PATH_WEBREGISTRATIONSERVICE_WEB_XUX, ref backupFiles);

                    // 新規追加ファイルの削除
                    UpdateManager.DeleteOldFiles(xuxPath, xuxBakPath, UpdateManager.filesToDelete, ref backupFiles);

                    UpdateManager.UpdateWebRegistrationService(wrsFiles);
                }

                // RecordDesgner
                if (lProducts.Contains(Properties.DirName_Designer))
                {
                    List<string> designerFiles = UpdateManager.GetUpdateFiles(Path.Combine(updateFilesPath, Properties.DirName_Designer));
                    Dictionary<string, string> backupFilesWork = UpdateManager.BackupRecordDesigner(designerFiles, backupPath);
                    backupFiles = backupFiles.Concat(backupFilesWork).ToDictionary(x => x.Key, x => x.Value);
                    backupFilesWork.Clear();

                    // 新規追加ファイルの削除
                    UpdateManager.DeleteOldFiles(Path.Combine(RegistryManager.GetRecordDesignerInstallPath(), Properties.DirName_Designer), Path.Combine(backupPath, Properties.ProductName_Designer), UpdateManager.filesToDelete, ref backupFiles);

                    UpdateManager.UpdateRecordDesigner(designerFiles);
                }

                // RecordOperator
                if (lProducts.Contains(Properties.DirName_Operator))
                {
                    string opUpdatePath = Path.Combine(updateFilesPath, Properties.DirName_Operator);

                    List<string> operaterFiles = UpdateManager.GetUpdateFiles(opUpdatePath);
                    Dictionary<string, string> backupFilesWork = UpdateManager.BackupRecordOperator(operaterFiles, backupPath);

                    backupFiles = backupFiles.Concat(backupFilesWork).ToDictionary(x => x.Key, x => x.Value);
                    backupFilesWork.Clear();

                    // 新規追加ファイルの削除
                    string opBakPath = Path.Combine(backupPath, Properties.ProductName_Operator);
                    // Registry install path plus the Operator folder name, used both for the XUX
                    // backup and for DeleteOldFiles.
                    string opInstallPath = Path.Combine(RegistryManager.GetRecordOperatorInstallPath(), Properties.DirName_Operator);

                    // アップデートファイルのプログラムファイルを探し回って、プログラムファイル以下の*.xuxを保存する（バージョンアップ前にWRRのプログラムを全て帰る必要がある）
                    UpdateManager.BackupProgramFileXUX(opUpdatePath, opInstallPath, opBakPath, UpdateManager.PATH_RECORDOPERATOR_XUX, ref backupFiles);

                    UpdateManager.DeleteOldFiles(opInstallPath, opBakPath, UpdateManager.filesToDelete, ref backupFiles);

                    UpdateManager.UpdateRecordOperator(operaterFiles);
                }

                // PostgreSQL
                if (lProducts.Contains(Properties.DirName_PostgreSQL))
                {
                    List<string> postgreSQLFiles = UpdateManager.GetUpdateFiles(Path.Combine(updateFilesPath, Properties.DirName_PostgreSQL));
                    Dictionary<string, string> backupFilesWork = UpdateManager.BackupPostgreSQL(postgreSQLFiles, backupPath);
                    backupFiles = backupFiles.Concat(backupFilesWork).ToDictionary(x => x.Key, x => x.Value);
                    backupFilesWork.Clear();

                    // PostgreSQL files get a backup but no DeleteOldFiles call, unlike the other
                    // products.
                    UpdateManager.UpdatePostgreSQL(postgreSQLFiles);
                }

                // InputService
                if (lProducts.Contains(Properties.DirName_InputService))
                {
                    List<string> isFiles = UpdateManager.GetUpdateFiles(Path.Combine(updateFilesPath, Properties.DirName_InputService));
                    Dictionary<string, string> backupFilesWork = UpdateManager.BackupInputService(isFiles, backupPath);
                    backupFiles = backupFiles.Concat(backupFilesWork).ToDictionary(x => x.Key, x => x.Value);
                    backupFilesWork.Clear();

                    // 新規追加ファイルの削除
                    UpdateManager.DeleteOldFiles(RegistryManager.GetInputServiceInstallPath(), Path.Combine(backupPath, Properties.DirName_InputService), UpdateManager.filesToDelete, ref backupFiles);

                    UpdateManager.UpdateInputService(isFiles);
                }

                // ConfigurationTool
                if (lProducts.Contains(Properties.DirName_ConfigurationTool))
                {
                    List<string> ctFiles = UpdateManager.GetUpdateFiles(Path.Combine(updateFilesPath, Properties.DirName_ConfigurationTool));
                    Dictionary<string, string> backupFilesWork = UpdateManager.BackupConfigurationTool(ctFiles, backupPath);
                    backupFiles = backupFiles.Concat(backupFilesWork).ToDictionary(x => x.Key, x => x.Value);
                    backupFilesWork.Clear();

                    // 新規追加ファイルの削除
                    UpdateManager.DeleteOldFiles(RegistryManager.GetConfigurationToolInstallPath(), Path.Combine(backupPath, Properties.DirName_ConfigurationTool), UpdateManager.filesToDelete, ref backupFiles);

                    UpdateManager.UpdateConfigurationTool(ctFiles);
                }

                // DiagnosisTool
                if (lProducts.Contains(Properties.DirName_DiagnosisTool))
                {
                    List<string> dtFiles = UpdateManager.GetUpdateFiles(Path.Combine(updateFilesPath, Properties.DirName_DiagnosisTool));
                    Dictionary<string, string> backupFilesWork = UpdateManager.BackupDiagnosisTool(dtFiles, backupPath);
                    backupFiles = backupFiles.Concat(backupFilesWork).ToDictionary(x => x.Key, x => x.Value);
                    backupFilesWork.Clear();

                    // 新規追加ファイルの削除
                    UpdateManager.DeleteOldFiles(RegistryManager.GetDiagnosisToolInstallPath(), Path.Combine(backupPath, Properties.DirName_DiagnosisTool), UpdateManager.filesToDelete, ref backupFiles);

                    UpdateManager.UpdateDiagnosisTool(dtFiles);
                }
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// OCRテンプレート定義ファイルのBOM削除
        /// </summary>
        /// <returns></returns>
        public bool OcrTemplateDeleteBom()
        {
            // Runs on every install, whether or not the form data entry product is in lProducts,
            // and before any backup. Every return is true, so a failure reaches UpdateFile only as
            // an exception.
            string datafolder = Path.Combine(RegistryManager.GetFormDataEntryDataFolderPath(), folderName);

            // 該当データが何もないときはスキップ
            if (!Directory.Exists(datafolder))
            {
                return true;
            }

            // Calls FileHelper.UpdateAllFile once with every csv path found; an empty result is
            // logged and changes nothing.
            List<String> filePaths = FileHelper.GetAllFiles(datafolder, "*.csv");

            if (filePaths.Count == 0)
            {
                LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M7033, datafolder));
                return true;
            }

            // BOM削除
            FileHelper.UpdateAllFile(filePaths);
            LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M7034}");

            return true;
        }

        /// <summary>
        /// Returns true when the SQL file should run. The name selects the object kind; a create
        /// file is checked with false, an update or delete file with true, and the file runs only
        /// when SQLManager returns true. Names matching no pattern, failed checks and any exception
        /// all return false, so the file is skipped and the others still run.
        /// </summary>
        private bool CheckDBSchema(string serverName, string posgreUser, string sqlFile)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            try
            {
                string fileName = Path.GetFileName(sqlFile);
                // For "02-zentenia_tran-update-orders-c-note.sql" the parts are [02, zentenia_tran,
                // update, orders, c, note]. Index 1 is the schema, 2 the action, 3 the table and 5
                // the column or index name. The parts are read only after a pattern has matched
                // the full name.
                string[] nameParts = Path.GetFileNameWithoutExtension(sqlFile).Split('-');
                // The regex test ignores case and so does the 'create' test below, so 'CREATE' in
                // a name also selects the create check.
                if (Regex.IsMatch(fileName, REGEX_SQL_NAME_TABLE, RegexOptions.IgnoreCase))
                {
                    try
                    {

                        if (nameParts[2].Equals(DB_SCHEMA_CHANGE_CREATE, StringComparison.OrdinalIgnoreCase))
                        {
                            // For a table name like the one in the field comment, part 1 is the
                            // schema and part 3 the table; a false answer logs M1031 and skips the
                            // file.
                            if (!SQLManager.ExistTables(serverName, posgreUser, nameParts[1], nameParts[3], false))
                            {
                                LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1031, WithoutMessageID(Properties.M1037), nameParts[3], sqlFile)}");
                                return false;
                            }
                        }
                        // 存在確認と状態比較bool(false：存在する、true：存在しない)
                        else if (!SQLManager.ExistTables(serverName, posgreUser, nameParts[1], nameParts[3], true))
                        {
                            LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1032, WithoutMessageID(Properties.M1037), nameParts[3], sqlFile)}");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1035, WithoutMessageID(Properties.M1037), sqlFile)}", ex);
                        return false;
                    }

                }
                else if (Regex.IsMatch(fileName, REGEX_SQL_NAME_COLUMN, RegexOptions.IgnoreCase))
                {
                    try
                    {
                        if (nameParts[2].Equals(DB_SCHEMA_CHANGE_CREATE, StringComparison.OrdinalIgnoreCase))
                        {
                            // For the column example in the field comment the action is 'update',
                            // so table 'orders' and column 'note' are checked with true.
                            if (!SQLManager.ExistColums(serverName, posgreUser, nameParts[1], nameParts[3], nameParts[5], false))
                            {
                                LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1033, nameParts[3], $"{WithoutMessageID(Properties.M1038)}", nameParts[5], sqlFile)}");
                                return false;
                            }
                        }
                        else if (!SQLManager.ExistColums(serverName, posgreUser, nameParts[1], nameParts[3], nameParts[5], true))
                        {
                            LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1034, nameParts[3], $"{WithoutMessageID(Properties.M1038)}", nameParts[5], sqlFile)}");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1036, nameParts[3], $"{WithoutMessageID(Properties.M1038)}", sqlFile)}", ex);
                        return false;
                    }

                }
                else if (Regex.IsMatch(fileName, REGEX_SQL_NAME_INDEX, RegexOptions.IgnoreCase))
                {
                    try
                    {
                        if (nameParts[2].Equals(DB_SCHEMA_CHANGE_CREATE, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!SQLManager.ExistIndexs(serverName, posgreUser, nameParts[1], nameParts[3], nameParts[5], false))
                            {
                                LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1033, nameParts[3], $"{WithoutMessageID(Properties.M1039)}", nameParts[5], sqlFile)}");
                                return false;
                            }
                        }
                        else if (!SQLManager.ExistIndexs(serverName, posgreUser, nameParts[1], nameParts[3], nameParts[5], true))
                        {
                            LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1034, nameParts[3], $"{WithoutMessageID(Properties.M1039)}", nameParts[5], sqlFile)}");
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1036, nameParts[3], $"{WithoutMessageID(Properties.M1039)}", sqlFile)}", ex);
                        return false;
                    }
                }
                else
                {
                    LogWriter.Warn($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M1030, sqlFile)}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // An exception outside the inner blocks is logged as an error and the file is
                // skipped through the final return.
                LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{string.Format(Properties.M5000, sqlFile)}", ex);
            }
            finally
            {
                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
            return false;
        }

        /// <summary>
        /// ファイル入れ替え失敗もしくは中断の場合、バックアップからファイルをコピー、PostgreSqlを戻す
        /// </summary>
        private void Rollback(procList proc, Dictionary<string, string> backupFiles)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            // Undoes in reverse order of DoWork: services, then registry, then files, each undone
            // step asking for the bar's current value minus one.
            bgWorker.ReportProgress(0, WithoutMessageID(Properties.M4005));
            try
            {
                // サービスを停止
                if (proc >= procList.startService)
                {
                    StopService();
                    bgWorker.ReportProgress(this.progressBar.Value - 1);
                }
                // レジストリを戻す
                if (proc >= procList.updateReg)
                {
                    // oldVersion holds the installed versions recorded in CheckRegistryVersion,
                    // keyed like newVersion.
                    UpdateManager.UpdateRegistry(oldVersion);
                    bgWorker.ReportProgress(this.progressBar.Value - 1);
                }
                // ファイルを戻す
                if (proc >= procList.updateFile)
                {
                    if (backupFiles.Count > 0)
                    {
                        // Skipped when nothing was backed up, as when the failure came before the
                        // first product's backup.
                        UpdateManager.RollbackFiles(backupFiles);
                    }
                    bgWorker.ReportProgress(this.progressBar.Value - 1);
                }

                // バックアップフォルダ削除
                try
                {
                    // Removed only after the files were restored from it; StartService then runs
                    // whatever the stage was.
                    UpdateManager.DeleteFiles(backupPath, notDeleteFiles);
                }
                catch (Exception ex)
                {
                    LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1012}", ex);
                }

                // サービスを起動
                StartService();

                bgWorker.ReportProgress(0, WithoutMessageID(Properties.M1011));
                LogWriter.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1011}");
                MessageBox.Show(WithoutMessageID(Properties.M1011), WithoutMessageID(Properties.M0008), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                LogWriter.Error($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", $"{Properties.M1003}", ex);
                bgWorker.ReportProgress(0, WithoutMessageID(Properties.M1003));
                MessageBox.Show(WithoutMessageID(Properties.M1003), WithoutMessageID(Properties.M0005), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Resets the bar to 0 at the end, whether or not the rollback succeeded.
                bgWorker.ReportProgress(0);

                LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
            }
        }

        /// <summary>
        /// メッセージIDを除いたメッセージ本文を取得する
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private string WithoutMessageID(string message)
        {
            // Returns null for null or empty input; otherwise drops the first MESSAGE_BODY_START
            // characters, so dialogs show the text without the prefix the log keeps.
            if (string.IsNullOrEmpty(message))
            {
                return null;
            }
            return message.Substring(MESSAGE_BODY_START);
        }

        /// <summary>
        /// インストール中の×ボタンの無効化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormAWRLupdater_FormClosing(object sender, FormClosingEventArgs e)
        {
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0010, threadId));
            // Cancels every close while isClose is false, whether from the title bar, the keyboard
            // or a Close call.
            if (!isClose)
            {
                e.Cancel = true; // 画面クローズ処理を無効化する
            }
            LogWriter.Debug($"{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", string.Format(Properties.M0011, threadId));
        }

        #endregion

        #region サービス検索メソッド

        /// <summary>
        /// サービスリストの作成
        /// </summary>
        private void GetServiceList()
        {
            // Cleared first so repeated calls from DoWork leave no duplicates or names of services
            // that no longer exist.
            serviceList.Clear();		// リストの初期化

            // サービスリストの作成
            Action<ServiceController> action = (sr) =>
            {
                serviceList.Add(sr.ServiceName);
                // Only the name is kept, so each controller is disposed right after its name is
                // copied.
                sr.Dispose();
            };

            ServiceController[] services = ServiceController.GetServices();
            Array.ForEach(services, action);
        }

        #endregion
    }
}
