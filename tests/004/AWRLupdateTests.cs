/*
 * Runs the updater form's start-up check and install handlers through reflection without showing
 * it, inside a per-test sandbox. The constructor writes app settings and marks Record Designer
 * 3.1.0 as installed in the registry. It places update files beside the executable and creates
 * service state files marked Running. Install calls Load and then DoWork, closing message boxes as
 * they open, and tests read the status label, installed files, registry version and service files
 * afterwards. Cleanup runs before setup and in Dispose, so leftovers from an aborted run are
 * removed.
 */
extern alias awrl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using awrl::DravoNor.AWRLupdate;
using awrl::DravoNor.AWRLupdate.Utility;
using Microsoft.Win32;
using Xunit;

namespace DravoNor.Tests.AWRLupdate
{
    /// <summary>
    /// FormAWRLupdater を画面を出さずに動かす（Load と DoWork をリフレクションで呼ぶ）。
    /// 更新ファイルと SQL は実行ファイル（テストランナー）の隣の UpdateFile・SQL に置き、終了時に消す。
    /// レジストリ（MONO_REGISTRY_PATH）、インストール先、サービスは一時フォルダの中。
    /// </summary>
    [Collection("services")]
    public class AWRLupdateTests : IDisposable
    {
        /// <summary>
        /// Lets reflection reach the form's private handlers and fields as well as static members.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Three levels above the output folder, where the stubs folder used for cmd and sc is
        /// found.
        /// </summary>
        private static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
        private static readonly string ExeDir = Path.GetDirectoryName(Application.ExecutablePath);
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own sandbox folder.
        /// </summary>
        private readonly string sb = Path.Combine(Path.GetTempPath(), "awrl-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Titles of the message boxes closed during Install, in the order they appeared.
        /// </summary>
        private readonly List<string> captions = new List<string>();
        private static readonly string DbConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DRAVONOR", "Record Link", "RecordDesigner", "settings", "dbconfig.xml");
        private static readonly string PgHost = Environment.GetEnvironmentVariable("PGHOST") ?? "127.0.0.1";
        private static readonly string PgUser = Environment.GetEnvironmentVariable("PGUSER") ?? "postgres";

        static AWRLupdateTests()
        {
            // Mono のレジストリはプロセスで最初に使う前に場所が決まる
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "awrl-registry-" + Process.GetCurrentProcess().Id));
        }

        public AWRLupdateTests()
        {
            Directory.CreateDirectory(Path.Combine(sb, "services"));
            // Service state is kept in one file per service in this folder: the first line is the
            // state, and later lines hold dependencies.
            Environment.SetEnvironmentVariable(ServiceController.FolderVariable, Path.Combine(sb, "services"));
            Environment.SetEnvironmentVariable("ComSpec", Path.Combine(Repo, "stubs", "ComSpec", "cmd"));
            // The colon separator puts the sc folder first on a Unix-style PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Repo, "stubs", "Sc") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("PGPASSWORD", Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres");
            // App.config の appSettings（テストの設定ファイルに書く）
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The patch pattern matches the installed 3.1.0, and DSVersion is the version the
            // registry should hold after a successful install.
            foreach (var setting in new[] { ("PatchApplyVersion", @"^3\.1\."), ("DSVersion", "3.1.1") })
            {
                // Removing the key first leaves it with only this value, whatever an earlier run
                // saved.
                config.AppSettings.Settings.Remove(setting.Item1);
                config.AppSettings.Settings.Add(setting.Item1, setting.Item2);
            }
            config.Save();
            // Without the refresh, ConfigurationManager.AppSettings would keep the values it had
            // already cached.
            ConfigurationManager.RefreshSection("appSettings");
            // Runs before any state is written, so registry keys and folders left by an aborted
            // test are cleared first.
            Cleanup();

            // Record Designer 3.1.0 がインストール済み、サービスは起動中
            var key = Registry.LocalMachine.CreateSubKey(RegistryManager.REG_KEY_RECORD_DESIGNER);
            key.SetValue("ProductVersion", "3.1.0");
            key.SetValue("InstallPath", Path.Combine(sb, "install"));
            key.Close();
            Write(Path.Combine(sb, "install", "RecordDesigner", "bin", "readme.txt"), "old");
            // The path under UpdateFile/RecordDesigner/ProgramFiles maps onto
            // install/RecordDesigner, so this file replaces the old readme and added.txt is new.
            Write(Path.Combine(ExeDir, "UpdateFile", "RecordDesigner", "ProgramFiles", "bin", "readme.txt"), "new");
            Write(Path.Combine(ExeDir, "UpdateFile", "RecordDesigner", "ProgramFiles", "bin", "added.txt"), "added");
            foreach (var name in new[] { "FBJobManager", "postgresql-x64-17" })
            {
                Write(Path.Combine(sb, "services", name), "Running");
            }
        }

        public void Dispose()
        {
            Cleanup();
            // The recursive delete also removes the install folder and the service files.
            Directory.Delete(sb, true);
            Environment.SetEnvironmentVariable(ServiceController.FolderVariable, null);
        }

        private static void Cleanup()
        {
            if (File.Exists(DbConfig)) File.Delete(DbConfig);
            foreach (var dir in new[] { "UpdateFile", "SQL" }.Select(d => Path.Combine(ExeDir, d)).Where(Directory.Exists))
            {
                Directory.Delete(dir, true);
            }
            // Passing false means a missing key is not an error, so Cleanup can run when nothing
            // was created.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\DRAVONOR", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\PostgreSQL", false);
        }

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private string Installed(string name) => Path.Combine(sb, "install", "RecordDesigner", "bin", name);

        /// <summary>
        /// Only the first line, the state; a dependency written by sc config sits on the second
        /// line.
        /// </summary>
        private string Service(string name) => File.ReadAllLines(Path.Combine(sb, "services", name))[0];

        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, Any).Invoke(target, args);

        private static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, Any).GetValue(target);

        /// <summary>
        /// Unlike the schema tests' helper, this one ignores the exit code and stderr. It returns
        /// trimmed stdout, and the password comes from PGPASSWORD as set in the constructor.
        /// </summary>
        private static string Psql(string sql)
        {
            using (var p = Process.Start(new ProcessStartInfo("psql", $"-X -q -t -A -h {PgHost} -U {PgUser} -c \"{sql}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                var output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// 起動時の確認（Load）の後、インストール（DoWork）を呼ぶ。メッセージボックスは閉じて、その題名を記録する。
        /// </summary>
        private FormAWRLupdater Install(Action<FormAWRLupdater> afterLoad, ProgressChangedEventHandler onProgress)
        {
            var form = new FormAWRLupdater();
            using (var timer = new Timer { Interval = 100 })
            {
                // A message box runs its own message loop, so this timer still ticks while the box
                // is open. Each tick closes every modal form and records its title, which lets
                // Load and DoWork return.
                timer.Tick += (s, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        captions.Add(box.Text);
                        box.Close();
                    }
                };
                timer.Start();
                // Load takes a null sender.
                Call(form, "FormAWRLupdater_Load", null, EventArgs.Empty);
                afterLoad?.Invoke(form);
                var worker = Field<BackgroundWorker>(form, "bgWorker");
                // ReportProgress throws unless this is set, and RunWorkerAsync is never called
                // here, so the flag has to be set by hand.
                worker.WorkerReportsProgress = true;
                if (onProgress != null) worker.ProgressChanged += onProgress;
                // DoWork runs on the test thread and returns when the install or its rollback has
                // finished. The progress handlers act on each report while it runs.
                Call(form, "bgWorker_DoWork", worker, new DoWorkEventArgs(null));
            }
            return form;
        }

        private static string Status(FormAWRLupdater form) => Field<ToolStripStatusLabel>(form, "toolStripStatusLabel1").Text;

        [Fact]
        public void InstallReplacesFilesRaisesTheVersionAndRestartsTheServices()
        {
            string stoppedDuringUpdate = null;
            // A report of 1 with no message is taken as the point where files are being replaced,
            // and the service should be stopped by then.
            var form = Install(null, (s, e) => { if (e.UserState == null && e.ProgressPercentage == 1) stoppedDuringUpdate = Service("FBJobManager"); });

            Assert.Equal("インストールが完了しました。", Status(form));
            Assert.Equal("new", File.ReadAllText(Installed("readme.txt")));
            Assert.Equal("added", File.ReadAllText(Installed("added.txt")));
            Assert.Equal("3.1.1", RegistryManager.GetProductVersion(RegistryManager.REG_KEY_RECORD_DESIGNER));
            Assert.Equal("Stopped", stoppedDuringUpdate);
            Assert.Equal("Running", Service("FBJobManager"));
            // FBJobManager は postgresql-x64-17 に依存する（sc config）
            Assert.Equal(new[] { "Running", "postgresql-x64-17" }, File.ReadAllLines(Path.Combine(sb, "services", "FBJobManager")));
        }
    

        [Fact]
        public void WithOnlyPostgreSql14InstalledItsServiceRunsAgainAfterTheInstall()
        {
            // With the version 17 service gone, the install has to find and restart the version 14
            // service instead.
            File.Delete(Path.Combine(sb, "services", "postgresql-x64-17"));
            Write(Path.Combine(sb, "services", "postgresql-x64-14"), "Running");

            var form = Install(null, null);

            Assert.Equal("インストールが完了しました。", Status(form));
            Assert.Equal("Running", Service("postgresql-x64-14"));
        }

        [Fact]
        public void FailedServiceStartRollsBackFilesAndVersions()
        {
            var form = Install(null, (s, e) =>
            {
                // レジストリを書いた後は FBJobManager が起動できず、ロールバックが始まると停止状態に戻る
                if (e.UserState == null && e.ProgressPercentage == 3) Write(Path.Combine(sb, "services", "FBJobManager"), "Broken");
                // The rollback can start FBJobManager again only because it was put back to
                // Stopped here.
                if ("元の状態に戻しています。".Equals(e.UserState)) Write(Path.Combine(sb, "services", "FBJobManager"), "Stopped");
            });

            Assert.Equal("インストールを中止し、元の状態に戻しました。", Status(form));
            // An error box for the failed start comes first, then an information box for the
            // rollback.
            Assert.Equal(new[] { "エラー", "情報" }, captions);
            Assert.Equal("old", File.ReadAllText(Installed("readme.txt")));
            Assert.False(File.Exists(Installed("added.txt")));
            Assert.Equal("3.1.0", RegistryManager.GetProductVersion(RegistryManager.REG_KEY_RECORD_DESIGNER));
            Assert.Equal("Running", Service("FBJobManager"));
        }

        [Fact]
        public void SqlStepRunsNumberedFilesAndSkipsACreateWhoseTableExists()
        {
            // awrl_t1 is dropped so its create file really runs, and awrl_t2 is created so its
            // file has to be skipped.
            Psql("CREATE SCHEMA IF NOT EXISTS zentenia; DROP TABLE IF EXISTS zentenia.awrl_t1; CREATE TABLE IF NOT EXISTS zentenia.awrl_t2 (id integer);");
            Write(Path.Combine(ExeDir, "SQL", "01-zentenia-create-awrl_t1.sql"), "CREATE TABLE zentenia.awrl_t1 (id integer);");
            // 実行されれば「既に存在する」エラーで SQL の手順が失敗する
            Write(Path.Combine(ExeDir, "SQL", "02-zentenia-create-awrl_t2.sql"), "CREATE TABLE zentenia.awrl_t2 (id integer);");
            // The type is taken from the updater's own assembly, loaded through the alias. User Id
            // and password in dbconfig.xml are stored as Base64 of its Encrypt output.
            var encrypt = typeof(FormAWRLupdater).Assembly.GetType("DravoNor.ZENTENIA.Util.EncryptionManager").GetMethod("Encrypt", Any);
            Func<string, string> enc = v => Convert.ToBase64String((byte[])encrypt.Invoke(null, new object[] { v }));
            Write(DbConfig, $"<configuration><connectionStrings><add name=\"DBConnectionString\" connectionString=\"Server={PgHost};Port=5432;User Id={enc(PgUser)};Password={enc(Environment.GetEnvironmentVariable("PGPASSWORD"))};Database=postgres\" /></connectionStrings></configuration>");
            try
            {
                var form = Install(null, null);

                Assert.Equal("インストールが完了しました。", Status(form));
                // to_regclass returns the qualified name only if the table exists, so this shows
                // the 01 file ran.
                Assert.Equal("zentenia.awrl_t1", Psql("SELECT to_regclass('zentenia.awrl_t1')"));
            }
            finally
            {
                // The tables are shared with the local server rather than the sandbox, so they are
                // dropped even when an assert fails.
                Psql("DROP TABLE IF EXISTS zentenia.awrl_t1; DROP TABLE IF EXISTS zentenia.awrl_t2;");
            }
        }

        [Fact]
        public void PostgreSqlFilesAreBackedUpAndReplacedInTheVersion14InstallWhenOnlyItsKeyExists()
        {
            // Only the version 14 key exists, so the PostgreSQL files must resolve against its
            // Base Directory.
            var key = Registry.LocalMachine.CreateSubKey(RegistryManager.REG_KEY_POSTGRESQL14);
            key.SetValue("Base Directory", Path.Combine(sb, "pg14"));
            key.Close();
            string installed = Path.Combine(sb, "pg14", "bin", "pg.conf.txt");
            Write(installed, "old");
            string file = Path.Combine(ExeDir, "UpdateFile", "PostgreSQL", "ProgramFiles", "bin", "pg.conf.txt");
            Write(file, "new");

            // The returned map goes from each installed path to its backup copy. That is why
            // backup[installed] holds the old text.
            var backup = UpdateManager.BackupPostgreSQL(new List<string> { file }, Path.Combine(sb, "backup"));
            UpdateManager.UpdatePostgreSQL(new List<string> { file });

            Assert.Equal("old", File.ReadAllText(backup[installed]));
            Assert.Equal("new", File.ReadAllText(installed));
        }

        [Fact]
        public void NewVersionFormatsAndTheirComplement()
        {
            var form = new FormAWRLupdater();
            Func<string, bool> valid = v => (bool)Call(form, "IsVaridateNewVersion", new ViewManager { NewVersion = v });
            Func<string, string> complement = v => (string)Call(form, "ComplementVersion", v);

            // Valid forms have two to four numeric parts, and the last one may carry a -number
            // suffix, as in 17.2-1.
            Assert.True(valid("3.1") && valid("3.1.2") && valid("17.2-1") && valid("3.1.2.3") && valid("3.1.2-4"));
            Assert.False(valid("3") || valid("3.1.a") || valid("v3.1"));
            // Missing parts are padded with zeros to four, so 3.1 becomes 3.1.0.0.
            Assert.Equal("3.1.0.0", complement("3.1"));
            Assert.Equal("3.1.2.0", complement("3.1.2"));
            Assert.Equal("3.1.2.3", complement("3.1.2.3"));
        }

        [Fact]
        public void UpdateAllowedOnlyFromAnOlderOrEqualVersionAndAMatchingPatchBase()
        {
            var form = new FormAWRLupdater();
            Func<ViewManager, bool> compare = v => (bool)Call(form, "CompareVersion", v);
            var postgres = new ViewManager { ProductName = "PostgreSQL", OldVersion = "14.5-1", NewVersion = "17.2-1" };
            var samePostgres = new ViewManager { ProductName = "PostgreSQL", OldVersion = "17.2-1", NewVersion = "17.2-1" };

            Assert.True(compare(new ViewManager { ProductName = "Record Designer", OldVersion = "3.1.0", NewVersion = "3.1" }));
            Assert.False(compare(new ViewManager { ProductName = "Record Designer", OldVersion = "3.2", NewVersion = "3.1.9" }));
            // Going from PostgreSQL 14.5-1 to 17.2-1 sets UpgradeFlag, while the same version
            // passes without setting it.
            Assert.True(compare(postgres) && postgres.UpgradeFlag);
            Assert.True(compare(samePostgres));
            Assert.False(samePostgres.UpgradeFlag);

            // CheckPatchApply matches the pattern against this field, so it is set here instead of
            // being read from the registry by Load.
            form.GetType().GetField("currentVersion", Any).SetValue(form, "3.1.0");
            Assert.True((bool)Call(form, "CheckPatchApply", @"^3\.1\."));
            Assert.False((bool)Call(form, "CheckPatchApply", @"^3\.2\."));
        }
    }
}
