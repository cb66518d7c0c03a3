/*
 * Carries installed settings into an updated *.exe.config. CheckFileName decides whether a
 * destination needs merging. RepaleConfig then takes appSettings values by key from the installed
 * file, replaces the whole connectionStrings content with the installed one, and writes the result
 * to a temp file whose path it returns. Only the first appSettings and connectionStrings elements
 * found in each document take part.
 */
using System;
using System.IO;
using System.Xml;

namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// 設定ファイル（*.exe.config）の更新時に、インストール済みの設定値を引き継ぐクラス
    /// </summary>
    public class EditConfig
    {
        /// <summary>対象の設定ファイルの拡張子</summary>
        private const string CONFIG_EXTENSION = ".exe.config";
        /// <summary>設定値のノード名</summary>
        private const string APP_SETTINGS = "appSettings";
        /// <summary>接続文字列のノード名</summary>
        private const string CONNECTION_STRINGS = "connectionStrings";

        /// <summary>
        /// 設定値を引き継ぐファイルか（インストール済みの *.exe.config か）を確認する
        /// </summary>
        /// <param name="destPath">更新先のファイルパス</param>
        /// <returns>引き継ぐ場合 true</returns>
        public bool CheckFileName(string destPath)
        {
            // The match is case-insensitive, so "App.EXE.CONFIG" qualifies. A file that is not
            // installed yet has nothing to carry over and gives false. A null destPath throws.
            return destPath.EndsWith(CONFIG_EXTENSION, StringComparison.OrdinalIgnoreCase) && File.Exists(destPath);
        }

        /// <summary>
        /// 新しい設定ファイルに、インストール済みの appSettings の値と connectionStrings を反映した一時ファイルを作る
        /// </summary>
        /// <param name="destPath">インストール済みの設定ファイル</param>
        /// <param name="newFile">新しい設定ファイル</param>
        /// <returns>一時ファイルのパス</returns>
        public string RepaleConfig(string destPath, string newFile)
        {
            XmlDocument oldDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            oldDoc.XmlResolver = null;
            oldDoc.Load(destPath);
            XmlDocument newDoc = new XmlDocument();
            newDoc.XmlResolver = null;
            // Keeps the new file's layout in the saved output. The old file only supplies values,
            // so its whitespace is not kept.
            newDoc.PreserveWhitespace = true;
            newDoc.Load(newFile);

            // 同じキーの設定値はインストール済みの値を使う
            XmlNode oldSettings = GetNode(APP_SETTINGS, oldDoc);
            XmlNode newSettings = GetNode(APP_SETTINGS, newDoc);
            if (oldSettings != null && newSettings != null)
            {
                // SelectNodes("add") takes only direct add children, so remove and clear entries
                // are ignored. Each new key scans every old entry. If the old file repeats a key,
                // the last match wins. Keys missing from the old file keep their new values, and
                // keys only in the old file are dropped. For example, old A=1 merged with new A=2
                // and B=3 gives A=1, B=3. Entries without a key attribute compare as empty strings
                // and so match each other.
                foreach (XmlElement add in newSettings.SelectNodes("add"))
                {
                    foreach (XmlElement old in oldSettings.SelectNodes("add"))
                    {
                        if (old.GetAttribute("key") == add.GetAttribute("key"))
                        {
                            add.SetAttribute("value", old.GetAttribute("value"));
                        }
                    }
                }
            }

            // 接続文字列はインストール済みのものを使う
            XmlNode oldConnection = GetNode(CONNECTION_STRINGS, oldDoc);
            XmlNode newConnection = GetNode(CONNECTION_STRINGS, newDoc);
            if (oldConnection != null && newConnection != null)
            {
                // Replaces all children of the new section. If the installed file has no such
                // section, the new content stays.
                newConnection.InnerXml = oldConnection.InnerXml;
            }

            // GetTempFileName creates an empty file, and Save then overwrites it. Nothing here
            // deletes that file.
            string tempFile = Path.GetTempFileName();
            newDoc.Save(tempFile);
            return tempFile;
        }

        /// <summary>
        /// 指定した名前の最初の要素を取得する
        /// </summary>
        /// <param name="name">要素名</param>
        /// <param name="doc">XMLドキュメント</param>
        /// <returns>要素（無いときは null）</returns>
        public static XmlNode GetNode(string name, XmlDocument doc)
        {
            // Searches the whole document in document order, so the first element of that name at
            // any depth is returned. Item(0) returns null when there is none.
            return doc.GetElementsByTagName(name).Item(0);
        }
    }
}
