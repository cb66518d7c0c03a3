/*
 * Application-scoped settings read from App.config. Each value falls back to its
 * DefaultSettingValue when the config does not contain it.
 */
using System.Configuration;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Properties
{
    /// <summary>
    /// アプリケーション設定 (App.config の applicationSettings)
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so property access is locked, which makes the one shared
        /// Default usable from several threads.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// CSV 標準化ツールのパス (相対パスはプログラムのフォルダから)
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("OcrCsvTool.exe")]
        public string OcrCsvTool
        {
            // There is no setter: application-scoped values are read-only at run time.
            get { return (string)this["OcrCsvTool"]; }
        }

        /// <summary>
        /// プリンタリストファイルのパス
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("PrinterList.txt")]
        public string PrinterListFile
        {
            // The default is the file name alone.
            get { return (string)this["PrinterListFile"]; }
        }
    }
}
