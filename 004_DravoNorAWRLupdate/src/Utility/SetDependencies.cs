/*
 * Sets a Windows service's dependencies with sc config, limited to the service names in the list
 * given to the constructor. Run does nothing when the service itself is not in that list or when
 * none of its dependencies are. Otherwise it passes the listed dependencies joined by slashes. A
 * failing sc call throws through ProcessRunner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DravoNor.Properties;

namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// サービスの依存関係をサービス コントロール マネージャ（sc config）に設定するクラス
    /// </summary>
    public class SetDependencies
    {
        /// <summary>スレッドID</summary>
        static int threadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>サービス コントロール マネージャのコマンド</summary>
        private const string SC = "sc";

        /// <summary>インストール済みのサービス名</summary>
        private readonly List<string> services;

        /// <summary>
        /// SetDependencies の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="services">インストール済みのサービス名のリスト</param>
        public SetDependencies(List<string> services)
        {
            // Only the list reference is stored, so later changes the caller makes to the list are
            // seen by Run.
            this.services = services;
        }

        /// <summary>
        /// サービスを、インストール済みの依存先サービスに依存させる（サービスか依存先が無いときは何もしない）
        /// </summary>
        /// <param name="service">サービス名</param>
        /// <param name="dependsOn">依存先のサービス名</param>
        public void Run(string service, string[] dependsOn)
        {
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));
            try
            {
                // Contains compares names exactly and is case-sensitive.
                if (!services.Contains(service))
                {
                    return;
                }
                // Only dependencies found in the list are kept, in their given order. With
                // services {A, B, C} and dependsOn {B, X, C}, the result is "B/C".
                string depend = string.Join("/", dependsOn.Where(d => services.Contains(d)));
                if (depend == "")
                {
                    return;
                }
                // For that example the arguments are config "A" depend= "B/C". sc requires the
                // space after "depend=". The value replaces the service's whole dependency list
                // rather than adding to it.
                ProcessRunner.Run(SC, $"config \"{service}\" depend= \"{depend}\"");
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }
    }
}
