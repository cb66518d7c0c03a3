/*
 * Reads the database connection string from dbconfig.xml under the common application data folder,
 * and writes back only the server. LoadSettings must run before ConnectionString is used; it also
 * fills Server from the string. SaveSettings writes Server alone through DBConfigManager. Both
 * methods report failure by throwing InvalidOperationException with the config path as the
 * message.
 */
using System;
using System.Data.Common;
using System.IO;
using DravoNor.ZENTENIA.Util;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Util
{
    /// <summary>
    /// データベース接続設定 (dbconfig.xml の接続文字列)
    /// </summary>
    internal class DatabaseSettings
    {
        /// <summary>
        /// 設定ファイル (共通アプリケーションデータ\DRAVONOR\Record Link\RecordDesigner\settings\dbconfig.xml)
        /// </summary>
        internal static string ConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "DRAVONOR", "Record Link", "RecordDesigner", "settings", "dbconfig.xml");

        /// <summary>接続先サーバー</summary>
        public string Server { get; set; }

        /// <summary>復号済みの接続文字列</summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// 設定ファイルから接続文字列とサーバーを読み込む
        /// </summary>
        public void LoadSettings()
        {
            // A null result is turned into an exception instead of leaving ConnectionString null.
            ConnectionString = DBConfigManager.GetConnectString(ConfigFilePath);
            if (ConnectionString == null)
            {
                throw new InvalidOperationException(ConfigFilePath);
            }
            // DbConnectionStringBuilder parses the key=value pairs. Its keys are case-insensitive,
            // so "server=" also matches "Server".
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            // If the string has no Server key, Server is set to null.
            Server = builder.ContainsKey("Server") ? (string)builder["Server"] : null;
        }

        /// <summary>
        /// サーバーを設定ファイルへ保存する
        /// </summary>
        public void SaveSettings()
        {
            // Only Server is written. ConnectionString in memory keeps the old server until
            // LoadSettings runs again.
            if (!DBConfigManager.UpdateServerValue(ConfigFilePath, Server))
            {
                throw new InvalidOperationException(ConfigFilePath);
            }
        }
    }
}
