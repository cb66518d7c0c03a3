/*
 * Filters log calls against a minimum level held on the instance and forwards the ones that pass
 * to `LogWriter`. Each written entry is stamped with the instance's current `UserId` and
 * `ClientHostIp`, which every call reads at that moment. Those properties and `OutputLevel` should
 * therefore be set before messages are logged.
 */
using System;
using System.Reflection;
using DravoNor.ZENTENIA.Util;

namespace Dalvoria.Util
{
    /// <summary>
    /// アプリケーションのロガー (LogWriter へ出力する)
    /// </summary>
    public class MyLogger
    {
        /// <summary>
        /// 出力レベル (指定以上を出力する)
        /// </summary>
        public enum Level
        {
            /// <summary>
            /// Every method writes only when `OutputLevel &lt;= its level`, so `All` (0) lets every
            /// call through.
            /// </summary>
            All = 0,
            Debug = 1,
            Info = 2,
            Error = 3,
            Fatal = 4,
        }

        /// <summary>出力レベル</summary>
        public Level OutputLevel { get; set; } = Level.Info;

        /// <summary>クライアントのIPアドレス</summary>
        public string ClientHostIp { get; set; } = string.Empty;

        /// <summary>ログインユーザID</summary>
        public string UserId { get; set; } = string.Empty;

        /// <summary>
        /// メソッドからコンポーネント名 (クラス名.メソッド名) を作る
        /// </summary>
        public static string GetComponent(MethodBase method)
        {
            // A null method gives an empty string. A method with no declaring type gives just
            // `.Name`, because the null type name concatenates as empty.
            return method == null ? string.Empty : method.DeclaringType?.Name + "." + method.Name;
        }

        /// <summary>デバッグ</summary>
        public void D(string msg, string component)
        {
            // With the default `OutputLevel` of `Info`, debug messages are dropped.
            if (OutputLevel <= Level.Debug) LogWriter.Debug("", component, UserId, ClientHostIp, msg);
        }

        /// <summary>情報</summary>
        public void I(string msg, string component)
        {
            if (OutputLevel <= Level.Info) LogWriter.Info("", component, UserId, ClientHostIp, msg);
        }

        /// <summary>エラー</summary>
        public void E(string msg, string component, Exception ex)
        {
            if (OutputLevel <= Level.Error) LogWriter.Error("", component, UserId, ClientHostIp, msg, ex);
        }

        /// <summary>致命的エラー</summary>
        public void F(string msg, string component, Exception ex)
        {
            // Fatal entries go through `LogWriter.Error` just like `E`. The two differ only in
            // their threshold, so with `OutputLevel` set to `Fatal` only `F` calls are written.
            if (OutputLevel <= Level.Fatal) LogWriter.Error("", component, UserId, ClientHostIp, msg, ex);
        }
    }
}
