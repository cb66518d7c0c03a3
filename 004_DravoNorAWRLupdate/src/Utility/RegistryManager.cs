/*
 * Maps product folder names to HKLM registry keys and reads or writes the version and install-path
 * values stored under them. IsInstalledProduct tries each key that GetProductKeys lists for a
 * product. Every getter goes through GetValue, which yields null for a missing key or value.
 * GetRequiredValue and SetValue instead throw InvalidOperationException naming the missing
 * registry path. The product path getters turn null into an empty string, but
 * GetPostgreSQLInstallPath passes null through.
 */
using System;
using Microsoft.Win32;
using DravoNor.Properties;

namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// 製品のインストール情報（HKLM のレジストリ）を読み書きするクラス
    /// </summary>
    public static class RegistryManager
    {
        #region 定数

        /// <summary>Record Designer のキー</summary>
        public const string REG_KEY_RECORD_DESIGNER = @"SOFTWARE\DRAVONOR\Record Link\Record Designer";
        /// <summary>Record Operator のキー</summary>
        public const string REG_KEY_RECORD_OPERATOR = @"SOFTWARE\DRAVONOR\Record Link\Record Operator";
        /// <summary>インプットサービスのキー</summary>
        public const string REG_KEY_INPUT_SERVICE = @"SOFTWARE\DRAVONOR\Record Link\Input Service";
        /// <summary>設定ツールのキー</summary>
        public const string REG_KEY_CONFIGURATION_TOOL = @"SOFTWARE\DRAVONOR\Record Link\Configuration Tool";
        /// <summary>診断ツールのキー</summary>
        public const string REG_KEY_DIAGNOSIS_TOOL = @"SOFTWARE\DRAVONOR\Record Link\Diagnosis Tool";
        /// <summary>Web Registration Service のキー</summary>
        private const string REG_KEY_WEB_REGISTRATION_SERVICE = @"SOFTWARE\DRAVONOR\Record Link\Web Registration Service";
        /// <summary>Form Data Entry（履歴なし）のアンインストールキー</summary>
        public const string REG_KEY_FORMDATAENTRY_UNINSTALL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\DRAVONOR Form Data Entry";
        /// <summary>Form Data Entry（履歴あり）のアンインストールキー</summary>
        public const string REG_KEY_FORMDATAENTRY_UNINSTALL_NEW = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\DRAVONOR Form Data Entry Manager";
        /// <summary>PostgreSQL の製品名（レジストリキーに含まれる）</summary>
        public const string PRODUCT_POSTGRESQL = "PostgreSQL";
        /// <summary>PostgreSQL 14 のインストールキー</summary>
        public const string REG_KEY_POSTGRESQL14 = @"SOFTWARE\" + PRODUCT_POSTGRESQL + @"\Installations\postgresql-x64-14";
        /// <summary>PostgreSQL 17 のインストールキー</summary>
        public const string REG_KEY_POSTGRESQL17 = @"SOFTWARE\" + PRODUCT_POSTGRESQL + @"\Installations\postgresql-x64-17";

        // 値の名前
        private const string VALUE_PRODUCT_VERSION = "ProductVersion";
        /// <summary>
        /// Windows compares value names without regard to case, so these names match however the
        /// installer capitalised them.
        /// </summary>
        private const string VALUE_DISPLAY_VERSION = "DisplayVersion";
        private const string VALUE_VERSION = "Version";
        /// <summary>
        /// InstallPath is read only under the product keys in the DRAVONOR tree.
        /// </summary>
        private const string VALUE_INSTALL_PATH = "InstallPath";
        /// <summary>
        /// InstallLocation and DataFolder are read only under the two Form Data Entry uninstall
        /// keys.
        /// </summary>
        private const string VALUE_INSTALL_LOCATION = "InstallLocation";
        private const string VALUE_DATA_FOLDER = "DataFolder";
        /// <summary>
        /// This name contains a space and is read from the PostgreSQL installation keys.
        /// </summary>
        private const string VALUE_BASE_DIRECTORY = "Base Directory";

        #endregion

        #region インストール確認

        /// <summary>
        /// 製品がインストールされているか（製品のキーがあるか）を確認する
        /// </summary>
        /// <param name="dirName">製品のディレクトリ名（Resources.DirName_*）</param>
        /// <returns>インストール済みなら true</returns>
        public static bool IsInstalledProduct(string dirName)
        {
            // Keys are tried in the order GetProductKeys gives them, and the first key that opens
            // ends the search. An unknown name yields no keys, so the result is false.
            foreach (string key in GetProductKeys(dirName))
            {
                // OpenSubKey opens the key read-only and returns null for an absent key. The using
                // block closes the handle before the next key is tried.
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
                {
                    if (rk != null)
                    {
                        // The key existing is enough: no value inside it is checked.
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 製品のディレクトリ名に対応するレジストリキー（新しいものから順）
        /// </summary>
        private static string[] GetProductKeys(string dirName)
        {
            // Names are compared with == against the resource strings, so a match must be exact
            // and is case-sensitive.
            if (dirName == Resources.DirName_Designer) return new[] { REG_KEY_RECORD_DESIGNER };
            if (dirName == Resources.DirName_Operator) return new[] { REG_KEY_RECORD_OPERATOR };
            if (dirName == Resources.DirName_InputService) return new[] { REG_KEY_INPUT_SERVICE };
            if (dirName == Resources.DirName_ConfigurationTool) return new[] { REG_KEY_CONFIGURATION_TOOL };
            if (dirName == Resources.DirName_DiagnosisTool) return new[] { REG_KEY_DIAGNOSIS_TOOL };
            if (dirName == Resources.DirName_WebRegistrationService) return new[] { REG_KEY_WEB_REGISTRATION_SERVICE };
            // The Form Data Entry Manager key is listed first, so it is checked before the older
            // key.
            if (dirName == Resources.DirName_FormDataEntry) return new[] { REG_KEY_FORMDATAENTRY_UNINSTALL_NEW, REG_KEY_FORMDATAENTRY_UNINSTALL };
            // PostgreSQL 17 is checked before 14, so a machine with both versions is found through
            // the 17 key.
            if (dirName == Resources.DirName_PostgreSQL) return new[] { REG_KEY_POSTGRESQL17, REG_KEY_POSTGRESQL14 };
            // An empty array instead of null lets IsInstalledProduct loop without a null check.
            return new string[0];
        }

        #endregion

        #region バージョン

        /// <summary>DisplayVersion を取得する（キーか値が無いときは例外）</summary>
        public static string GetDisplayVersion(string key)
        {
            // key is a full subkey path under HKLM, such as one of the public constants above.
            return GetRequiredValue(key, VALUE_DISPLAY_VERSION);
        }

        /// <summary>Version を取得する（キーか値が無いときは例外）</summary>
        public static string GetVersion(string key)
        {
            return GetRequiredValue(key, VALUE_VERSION);
        }

        /// <summary>ProductVersion を取得する（キーか値が無いときは例外）</summary>
        public static string GetProductVersion(string key)
        {
            return GetRequiredValue(key, VALUE_PRODUCT_VERSION);
        }

        /// <summary>DisplayVersion を設定する</summary>
        public static void SetDisplayVersion(string key, string version)
        {
            SetValue(key, VALUE_DISPLAY_VERSION, version);
        }

        /// <summary>ProductVersion を設定する</summary>
        public static void SetProductVersion(string key, string version)
        {
            SetValue(key, VALUE_PRODUCT_VERSION, version);
        }

        #endregion

        #region インストールパス

        /// <summary>PostgreSQL のインストールフォルダ（無いときは null）</summary>
        public static string GetPostgreSQLInstallPath(string key)
        {
            // A missing key or value stays null here, so callers must check for null rather than
            // for an empty string.
            return GetValue(key, VALUE_BASE_DIRECTORY);
        }

        /// <summary>Form Data Entry のインストールフォルダ</summary>
        public static string GetFormDataEntryInstallPath()
        {
            // The Manager key is used when it has InstallLocation, and the older key only when
            // that lookup yields null. If neither key has the value, the result is "". For
            // example, a machine with only the older key gets that key's folder.
            return GetValue(REG_KEY_FORMDATAENTRY_UNINSTALL_NEW, VALUE_INSTALL_LOCATION) ?? GetValue(REG_KEY_FORMDATAENTRY_UNINSTALL, VALUE_INSTALL_LOCATION) ?? "";
        }

        /// <summary>Form Data Entry のデータフォルダ</summary>
        public static string GetFormDataEntryDataFolderPath()
        {
            // DataFolder uses the same fallback order as the install folder: the Manager key
            // first, then the older key, then "".
            return GetValue(REG_KEY_FORMDATAENTRY_UNINSTALL_NEW, VALUE_DATA_FOLDER) ?? GetValue(REG_KEY_FORMDATAENTRY_UNINSTALL, VALUE_DATA_FOLDER) ?? "";
        }

        /// <summary>Record Designer のインストールフォルダ（製品フォルダの親）</summary>
        public static string GetRecordDesignerInstallPath()
        {
            // A missing key or value becomes "", which callers cannot tell apart from an empty
            // stored value. The same holds for the getters below.
            return GetValue(REG_KEY_RECORD_DESIGNER, VALUE_INSTALL_PATH) ?? "";
        }

        /// <summary>Record Operator のインストールフォルダ（製品フォルダの親）</summary>
        public static string GetRecordOperatorInstallPath()
        {
            return GetValue(REG_KEY_RECORD_OPERATOR, VALUE_INSTALL_PATH) ?? "";
        }

        /// <summary>インプットサービスのインストールフォルダ</summary>
        public static string GetInputServiceInstallPath()
        {
            return GetValue(REG_KEY_INPUT_SERVICE, VALUE_INSTALL_PATH) ?? "";
        }

        /// <summary>設定ツールのインストールフォルダ</summary>
        public static string GetConfigurationToolInstallPath()
        {
            return GetValue(REG_KEY_CONFIGURATION_TOOL, VALUE_INSTALL_PATH) ?? "";
        }

        /// <summary>診断ツールのインストールフォルダ</summary>
        public static string GetDiagnosisToolInstallPath()
        {
            return GetValue(REG_KEY_DIAGNOSIS_TOOL, VALUE_INSTALL_PATH) ?? "";
        }

        /// <summary>Web Registration Service のインストールフォルダ</summary>
        public static string GetWebRegistrationServiceInstallPath()
        {
            return GetValue(REG_KEY_WEB_REGISTRATION_SERVICE, VALUE_INSTALL_PATH) ?? "";
        }

        #endregion

        #region 読み書き

        /// <summary>値を取得する（キーか値が無いときは null）</summary>
        private static string GetValue(string key, string name)
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
            {
                // ToString turns any stored type into text, so a DWORD of 14 comes back as "14". A
                // missing key or a missing value yields null through the ?. chain.
                return rk?.GetValue(name)?.ToString();
            }
        }

        /// <summary>値を取得する（キーか値が無いときは例外）</summary>
        private static string GetRequiredValue(string key, string name)
        {
            string value = GetValue(key, name);
            if (value == null)
            {
                // The message is the full registry path down to the value name, so the log shows
                // exactly which entry was missing.
                throw new InvalidOperationException($@"HKEY_LOCAL_MACHINE\{key}\{name}");
            }
            return value;
        }

        /// <summary>値を書き込む（キーが無いときは例外）</summary>
        private static void SetValue(string key, string name, string value)
        {
            // The second argument opens the key for writing, which needs write access to HKLM.
            // Without that access, OpenSubKey throws rather than returning null.
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key, true))
            {
                if (rk == null)
                {
                    throw new InvalidOperationException($@"HKEY_LOCAL_MACHINE\{key}");
                }
                // A string argument is stored as REG_SZ, and a value that does not exist yet is
                // created.
                rk.SetValue(name, value);
            }
        }

        #endregion
    }
}
