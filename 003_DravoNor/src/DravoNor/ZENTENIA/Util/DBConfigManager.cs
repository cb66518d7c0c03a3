/*
 * Loads the DBConnectionString entry from a given .config file, validates and decrypts it, and can
 * rewrite its Server value. GetConnectString runs parseXML, then isRequiredErrorChack on the
 * stored string, then decryptConnectString, which decodes and decrypts User Id and Password; the
 * getters pull single values from the result through getParamValue. UpdateServerValue hands a
 * one-entry dictionary to updateXML, which rebuilds the stored string and saves the file. The
 * static contextId, userId and clientHostId and the cached process id go into every log line here;
 * validation problems return null or false, and exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using DravoNor.ZENTENIA.SmartBusinessProvider.Properties;

namespace DravoNor.ZENTENIA.Util
{
    /// <summary>
    /// DB接続情報の取得を行うクラスです。
    /// </summary>
    internal static class DBConfigManager
    {
        #region  定数
        /// <summary>接続文字列区切り文字</summary>
        private const char SEPARATOR = ';';
        /// <summary>サーバーに接続するためのキーワード</summary>
        private const string PARAM_SERVER = "Server";
        /// <summary>データベースにログオンするために使用する PostgreSQL アカウントのユーザー名</summary>
        private const string PARAM_USER = "User Id";
        /// <summary>データベースにログオンするために使用する PostgreSQL アカウントのパスワード</summary>
        private const string PARAM_PASSWORD = "Password";
        /// <summary>PostgreSQLのポート番号</summary>
        private const string PARAM_PORT = "Port";
        /// <summary>接続するデータベース名</summary>
        private const string PARAM_DATABASE = "Database";
        /// <summary>アイドルタイムアウトまでの経過時間</summary>
        private const string PARAM_LIFE_TIME = "ConnectionIdleLifetime";
        /// <summary>コマンドタイムアウトまでの経過時間</summary>
        private const string PARAM_TIME_OUT = "CommandTimeout";
        /// <summary>接続プールの最小サイズ</summary>
        private const string PARAM_MIN_POOL_SIZE = "MinPoolSize";
        /// <summary>接続プールの最大サイズ</summary>
        private const string PARAM_MAX_POOL_SIZE = "MaxPoolSize";
        /// <summary>
        /// Name of the connectionStrings entry that parseXML reads and updateXML rewrites.
        /// </summary>
        private const string DB_CONNECTION_STRING = "DBConnectionString";
        #endregion

        #region 外部参照用
        /// <summary>コンテキストID</summary>
        internal static string contextId = "";
        /// <summary>ログインユーザーログインID</summary>
        internal static string userId = "";
        /// <summary>PC名</summary>
        internal static string clientHostId = "";
        /// <summary>キー文字列</summary>
        internal static string KeySeed = "<KEY_SEED>";
        #endregion

        #region メンバ

        /// <summary>プロセスID</summary>
        private static int pid = Process.GetCurrentProcess().Id;

        /// <summary>接続文字列で入力値の変更が必要なパラメータ(Serverは必須)</summary>
        private static string[] updateList = { PARAM_SERVER };

        /// <summary>接続文字列で入力必須のパラメータ</summary>
        private static string[] requiredList = { PARAM_SERVER, PARAM_USER, PARAM_PASSWORD, PARAM_PORT, PARAM_DATABASE };

        /// <summary>接続文字列で値の暗号化が必要なパラメータ</summary>
        private static string[] encryptoList = { PARAM_USER, PARAM_PASSWORD };
        #endregion

        /// <summary>
        /// 接続文字列をapp.configから取得する。
        /// </summary>
        /// <param name="xmlFilePath">ファイルパス</param>
        /// <returns>接続文字列</returns>
        internal static string GetConnectString(string xmlFilePath)
        {
            LogWriter.Info(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0010, pid));

            string encryptedConnectString = "";
            string connectString = "";

            // Returns null when the path is empty, when a required keyword is empty, or when a
            // protected value fails to decrypt; any exception is logged and rethrown.
            try
            {
                //app.configから指定した接続名の取得
                encryptedConnectString = parseXML(xmlFilePath);
                // parseXML returns null only for an empty path. A file without the entry throws a
                // NullReferenceException instead, and that exception reaches the catch below.
                if (encryptedConnectString == null)
                {
                    return null;
                }

                //入力必須チェック
                if (isRequiredErrorChack(encryptedConnectString))
                {
                    // The check runs on the still-encrypted string, so a protected value only has
                    // to be non-empty here.
                    return null;
                }

                //復号化
                connectString = decryptConnectString(encryptedConnectString);

            }
            catch (Exception ex)
            {
                LogWriter.Error(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                    string.Format(Resources.M0015, pid, Resources.M7011), ex);
                throw;
            }
            finally
            {
                // Placed in finally, so the exit line is also logged on the early null returns and
                // on a rethrow.
                LogWriter.Info(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0011, pid));
            }

            return connectString;
        }

        /// <summary>
        /// 接続文字列からパスワードを取得する
        /// </summary>
        /// <param name="connectString">復号化された接続文字列</param>
        /// <returns>パスワード(無い場合はnull)</returns>
        internal static string GetConnectPassword(string connectString)
        {
            // Expects the decrypted string from GetConnectString. On the stored form this returns
            // the Base64 ciphertext, and a null argument throws inside getParamValue's Split.
            return getParamValue(connectString, PARAM_PASSWORD);
        }

        /// <summary>
        /// 接続文字列からユーザー名を取得する
        /// </summary>
        /// <param name="connectString">復号化された接続文字列</param>
        /// <returns>ユーザー名(無い場合はnull)</returns>
        internal static string GetConnectUserName(string connectString)
        {
            // Same lookup as GetConnectPassword, keyed on "User Id" exactly as written, including
            // the space.
            return getParamValue(connectString, PARAM_USER);
        }

        /// <summary>
        /// 接続文字列からサーバー名を取得する
        /// </summary>
        /// <param name="connectString">復号化された接続文字列</param>
        /// <returns>サーバー名(無い場合はnull)</returns>
        internal static string GetServerName(string connectString)
        {
            // Server is not encrypted, so this gives the same value on the stored string as on the
            // decrypted one.
            return getParamValue(connectString, PARAM_SERVER);
        }

        /// <summary>
        /// 接続文字列のサーバー値を更新する
        /// </summary>
        /// <param name="xmlFilePath">ファイルパス</param>
        /// <param name="newServerValue">新しいサーバー値</param>
        /// <returns>更新結果</returns>
        internal static bool UpdateServerValue(string xmlFilePath, string newServerValue)
        {
            LogWriter.Info(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0010, pid));

            bool returnCode = false;

            //サーバー指定なしの場合
            if (newServerValue == null || newServerValue == "")
            {
                LogWriter.Error(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                    string.Format(Resources.M0015, pid, Resources.M7013));
                // A null or empty server is rejected with an error log before the file is opened.
                return returnCode;
            }

            //サーバー指定あり
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Server is the only keyword in updateList, and updateXML indexes dic by each matched
            // updateList keyword, so this one entry is all it needs.
            dic.Add(PARAM_SERVER, newServerValue);

            // The new value is written in plain text because Server is not in encryptoList.
            // updateXML returns false only for an empty path and rethrows other failures, so this
            // method can throw.
            returnCode = updateXML(xmlFilePath, dic);

            LogWriter.Info(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0011, pid));


            return returnCode;
        }

        /// <summary>
        /// XMLファイルを指定して接続文字列を取得
        /// </summary>
        /// <param name="xmlFilePath">XMLファイルパス</param>
        /// <returns>XMLから取得した接続文字列</returns>
        private static string parseXML(string xmlFilePath)
        {
            LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0010, pid));

            string connectionString = "";

            try
            {

                //指定のパスが見つからない場合は処理を中止
                if (xmlFilePath == null || xmlFilePath == "")
                {
                    LogWriter.Warn(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                        string.Format(Resources.M0015, pid, Resources.M7010));
                    // Null is what tells GetConnectString that no path was given.
                    return null;
                }
                //指定したファイルを使用してロード
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = xmlFilePath;
                // ConfigurationUserLevel.None opens the given file as an application config with
                // no per-user files layered on top.
                var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                //接続文字列を取得
                connectionString = config.ConnectionStrings.ConnectionStrings[DB_CONNECTION_STRING].ConnectionString;

            }
            catch (Exception e)
            {
                LogWriter.Error(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                    string.Format(Resources.M0015, pid, Resources.M7006), e);
                throw;
            }
            finally
            {
                LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0011, pid));
            }

            // Returned as stored, still encrypted; decryption is left to the caller.
            return connectionString;
        }

        /// <summary>
        /// 接続文字列から指定したキーワードの値を取得
        /// </summary>
        /// <param name="connectString">接続文字列</param>
        /// <param name="keyName">キーワード</param>
        /// <returns>値(無い場合はnull)</returns>
        private static string getParamValue(string connectString, string keyName)
        {
            LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0010, pid));

            try
            {
                // Example: for "Server=h;Port=5432;Password=a=b" and key "Password", the split
                // gives three entries, and the first '=' in the third one separates key from
                // value, which gives "a=b".
                string[] keywords = connectString.Split(SEPARATOR);
                for (int j = 0; j < keywords.Length; j++)
                {
                    int index = keywords[j].IndexOf('=');
                    // Keys are compared exactly and case-sensitively, so "password", or "
                    // Password" with a leading space, does not match. Entries without '=', such as
                    // the empty one after a trailing ';', are skipped.
                    if (!index.Equals(-1) && keywords[j].Substring(0, index) == keyName)
                    {
                        // If a keyword appears twice, the first matching entry wins.
                        return keywords[j].Substring(index + 1);
                    }
                }
                return null;
            }
            finally
            {
                // Exit is logged from finally, so it is written for both the match and the
                // no-match return.
                LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0011, pid));
            }
        }

        /// <summary>
        /// 接続文字列の必須入力チェック
        /// </summary>
        /// <param name="connectString">接続文字列</param>
        /// <returns>チェック結果</returns>
        private static bool isRequiredErrorChack(string connectString)
        {
            LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0010, pid));

            // True means an error was found, and GetConnectString treats true as failure.
            bool returnCode = false;

            try
            {

                //接続文字列で必須のパラメータをチェックする
                string[] keywords = connectString.Split(SEPARATOR);
                // For each required keyword, the first entry with that keyword decides. A
                // non-empty value moves on to the next keyword; an empty one is logged and sets
                // the result. The scan still continues, so every empty keyword gets its own error
                // line.
                for (int i = 0; i < requiredList.Length; i++)
                {
                    for (int j = 0; j < keywords.Length; j++)
                    {
                        int index = keywords[j].IndexOf('=');
                        if (!index.Equals(-1))
                        {
                            //キーワード取得
                            string keyName = keywords[j].Substring(0, index);

                            //入力チェック：入力必須箇所が空の場合はエラー
                            if (requiredList[i] == keyName)
                            {
                                // Example: in "Server=;Port=5432" the entry "Server=" has an empty
                                // value, so Server is logged and the method returns true.
                                if (keywords[j].Substring(index + 1) != "")
                                {
                                    break;
                                }
                                LogWriter.Error(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                                    string.Format(Resources.M0015, pid, Resources.M7007, keyName));

                                returnCode = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only an unexpected exception lands here, such as a null connectString failing in
                // Split.
                LogWriter.Error(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                    string.Format(Resources.M0015, pid, Resources.M7009), e);
                throw;
            }
            finally
            {
                LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0011, pid));

            }

            return returnCode;
        }

        /// <summary>
        /// 接続文字列を復号化
        /// </summary>
        /// <param name="connectString">暗号化された接続文字列</param>
        /// <returns>復号化された接続文字列</returns>
        private static string decryptConnectString(string connectString)
        {
            LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0010, pid));

            string decryptedValue = "";
            // The split happens before the try, so a null argument throws without the M7008 error
            // log.
            string[] connStrArray = connectString.Split(SEPARATOR);

            string tmpConectStr = "";
            try
            {
                StringBuilder sb = new StringBuilder();

                for (int j = 0; j < connStrArray.Length; j++)
                {
                    // Set when this entry was emitted in decrypted form, so the pass-through
                    // branch below skips it.
                    bool decrypted = false;
                    int index = connStrArray[j].IndexOf('=');
                    string keyName = null;

                    if (index.Equals(-1))
                    {
                        // An entry without '=' ends the whole scan, so it and every later entry
                        // are left out. The empty entry after a trailing ';' stops here without
                        // losing anything, since it is last.
                        break;
                    }

                    //キーワード取得
                    keyName = connStrArray[j].Substring(0, index);
                    // Everything after the first '=' is the value, so Base64 '=' padding at the
                    // end stays whole.
                    tmpConectStr = connStrArray[j].Substring(index + 1);

                    for (int k = 0; k < encryptoList.Length; k++)
                    {
                        // Only User Id and Password are decrypted, and only when non-empty. An
                        // empty value falls through and, being empty, is dropped below.
                        if (encryptoList[k] == keyName && tmpConectStr != "")
                        {
                            // Values are stored as Base64 of the ciphertext. Bad Base64 throws a
                            // FormatException, which the catch logs and rethrows.
                            decryptedValue = EncryptionManager.Decrypt(Convert.FromBase64String(tmpConectStr));
                            if (decryptedValue == null)
                            {
                                LogWriter.Warn(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                                    string.Format(Resources.M0015, pid, Resources.M7014, keyName));
                                // One failed decryption discards the whole string, which
                                // GetConnectString then returns as null.
                                return null;
                            }
                            else
                            {
                                LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                                    string.Format(Resources.M1027, pid, keyName));

                                // A decrypted entry is always followed by ';', even when it is the
                                // last one, so the result can end with a separator; getParamValue
                                // skips the empty entry this leaves.
                                sb.Append(keyName + "=" + decryptedValue);
                                sb.Append(SEPARATOR);
                                decrypted = true;
                                break;
                            }
                        }
                    }

                    //暗号化対象で無い場合はスルー 
                    if (decrypted == false && tmpConectStr != "")
                    {
                        //そのまま使用
                        sb.Append(connStrArray[j]);
                        // Other non-empty entries are copied verbatim, with ';' added only when
                        // more elements follow. Entries with an empty value are dropped entirely.
                        if (connStrArray.Length > j + 1)
                        {
                            sb.Append(SEPARATOR);
                        }
                    }
                }
                // Example: "Server=h;User Id=<base64>;Password=<base64>;Port=5432" becomes
                // "Server=h;User Id=<plain>;Password=<plain>;Port=5432".
                decryptedValue = sb.ToString();
            }
            catch (Exception e)
            {
                LogWriter.Error(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                    string.Format(Resources.M0015, pid, Resources.M7008), e);
                throw;
            }
            finally
            {
                LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0011, pid));
            }

            return decryptedValue;
        }

        /// <summary>
        /// 指定したXMLファイルを編集する。
        /// </summary>
        /// <param name="xmlFilePath">ファイルパス</param>
        /// <param name="dic">キー、値の辞書</param>
        /// <returns>更新結果</returns>
        private static bool updateXML(string xmlFilePath, Dictionary<string, string> dic)
        {
            LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0010, pid));

            string encryptedConnectString = "";
            bool returnCode = false;
            try
            {

                //指定のパスが見つからない場合は処理を中止
                if (xmlFilePath == null || xmlFilePath == "")
                {
                    LogWriter.Warn(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                        string.Format(Resources.M0015, pid, Resources.M7010));
                    // An empty path returns false without touching any file.
                    return returnCode;
                }

                //指定したファイルを使用してロード
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = xmlFilePath;
                // Opened the same way as in parseXML, so the file that is read and the file that
                // is saved are the same one.
                var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                //接続文字列を取得
                string[] keywords = config.ConnectionStrings.ConnectionStrings[DB_CONNECTION_STRING].ConnectionString.Split(SEPARATOR);
                StringBuilder sb = new StringBuilder();
                // Rebuilds the stored string entry by entry. Entries whose keyword is in
                // updateList take their value from dic. All others, including the encrypted User
                // Id and Password and any entry without '=', are copied unchanged.
                for (int j = 0; j < keywords.Length; j++)
                {
                    bool replaced = false;

                    for (int i = 0; i < updateList.Length; i++)
                    {
                        int index = keywords[j].IndexOf('=');
                        if (!index.Equals(-1))
                        {
                            //キーワード取得
                            string keyName = keywords[j].Substring(0, index);
                            if (updateList[i] == keyName)
                            {
                                // dic must hold a value for every updateList keyword found in the
                                // file, or the indexer throws KeyNotFoundException. A replaced
                                // entry is always followed by ';'.
                                sb.Append(keyName + "=" + dic[keyName]);
                                sb.Append(SEPARATOR);
                                replaced = true;
                                break;
                            }
                        }
                    }

                    if (replaced == false)
                    {
                        //変更対象で無い場合はそのまま入力で使用
                        sb.Append(keywords[j]);
                        // Separators are added only between elements, so a trailing ';' in the
                        // file survives: "a;b;" splits into "a", "b" and an empty last element,
                        // and is rebuilt as "a;b;".
                        if (keywords.Length > j + 1)
                        {
                            sb.Append(SEPARATOR);
                        }
                    }
                }
                // Example: with dic Server=new, "Server=old;User Id=<base64>;Port=5432" becomes
                // "Server=new;User Id=<base64>;Port=5432".
                encryptedConnectString = sb.ToString();

                config.ConnectionStrings.ConnectionStrings[DB_CONNECTION_STRING].ConnectionString = encryptedConnectString;

                // Writes the modified configuration back to the file at xmlFilePath; true is
                // returned only after this succeeds.
                config.Save();

                returnCode = true;

            }
            catch (Exception e)
            {
                LogWriter.Error(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                    string.Format(Resources.M0015, pid, Resources.M7012), e);
                throw;
            }
            finally
            {
                LogWriter.Debug(contextId, MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, userId, clientHostId,
                 string.Format(Resources.M0011, pid));
            }

            return returnCode;
        }
    }
}
