/*
 * Appends tab-separated log lines to "<process name>.log" under LogDirectory. All public methods
 * funnel into Write. The four-ID overloads carry a context, user and host id; the short overloads
 * leave those empty and put the method name where the component goes. A process-wide lock
 * serializes appends. IO and access failures are swallowed so that logging does not stop the
 * caller.
 */
using System;
using System.IO;
using System.Text;

namespace DravoNor.ZENTENIA.Util
{
	/// <summary>
	/// ログファイルへ 1 行ずつ書き出すクラスです。
	/// 001・003・004 が同じファイルをコンパイルします。
	/// </summary>
	internal static class LogWriter
	{
		/// <summary>
		/// ログの出力先フォルダ (既定: 実行ファイルと同じフォルダの Log)
		/// </summary>
		internal static string LogDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

		/// <summary>
		/// Shared by every Write call in the process, so lines from different threads are not
		/// interleaved.
		/// </summary>
		private static readonly object lockObject = new object();

		/// <summary>
		/// ログファイルのパス (プロセス名.log)
		/// </summary>
		internal static string LogFilePath
		{
			// Computed on each call, so a changed LogDirectory takes effect at once. For the
			// default domain, FriendlyName is the executable's file name, so "App.exe" writes to
			// "App.exe.log".
			get { return Path.Combine(LogDirectory, AppDomain.CurrentDomain.FriendlyName + ".log"); }
		}

		/// <summary>
		/// Full form, used when the caller knows the context, user and client host ids.
		/// </summary>
		internal static void Debug(string contextId, string component, string userId, string clientHostId, string message, Exception ex = null)
		{
			Write("DEBUG", contextId, component, userId, clientHostId, message, ex);
		}

		internal static void Info(string contextId, string component, string userId, string clientHostId, string message, Exception ex = null)
		{
			Write("INFO", contextId, component, userId, clientHostId, message, ex);
		}

		internal static void Warn(string contextId, string component, string userId, string clientHostId, string message, Exception ex = null)
		{
			Write("WARN", contextId, component, userId, clientHostId, message, ex);
		}

		internal static void Error(string contextId, string component, string userId, string clientHostId, string message, Exception ex = null)
		{
			Write("ERROR", contextId, component, userId, clientHostId, message, ex);
		}

		/// <summary>
		/// Short form: the method name goes into the component column and the three id columns stay
		/// empty.
		/// </summary>
		internal static void Debug(string method, string message, Exception ex = null)
		{
			Write("DEBUG", "", method, "", "", message, ex);
		}

		internal static void Info(string method, string message, Exception ex = null)
		{
			Write("INFO", "", method, "", "", message, ex);
		}

		internal static void Warn(string method, string message, Exception ex = null)
		{
			Write("WARN", "", method, "", "", message, ex);
		}

		internal static void Error(string method, string message, Exception ex = null)
		{
			Write("ERROR", "", method, "", "", message, ex);
		}

		/// <summary>
		/// 日時・レベル・各 ID・コンポーネント・メッセージ・例外を 1 行で追記します。
		/// ログの失敗は呼び出し元の処理を止めません。
		/// </summary>
		private static void Write(string level, string contextId, string component, string userId, string clientHostId, string message, Exception ex)
		{
			// Columns run date, level, context, user, host, component, message, so component comes
			// after the ids even though it comes earlier in the parameter list. A null string
			// appends nothing, leaving an empty column.
			var line = new StringBuilder()
				.Append(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff")).Append('\t')
				.Append(level).Append('\t')
				.Append(contextId).Append('\t')
				.Append(userId).Append('\t')
				.Append(clientHostId).Append('\t')
				.Append(component).Append('\t')
				.Append(message);
			if (ex != null)
			{
				// Newlines in the exception text become " | ", so each entry stays on one line.
				line.Append('\t').Append(ex.ToString().Replace(Environment.NewLine, " | "));
			}
			// Only IOException and UnauthorizedAccessException are swallowed. Other exceptions,
			// such as one for an invalid path, reach the caller.
			try
			{
				lock (lockObject)
				{
					// Recreated on each write in case the folder was deleted; this is a no-op when
					// it already exists.
					Directory.CreateDirectory(LogDirectory);
					File.AppendAllText(LogFilePath, line.ToString() + Environment.NewLine, Encoding.UTF8);
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}
	}
}
