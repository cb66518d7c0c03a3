/*
 * Turns ASCII strings into encrypted byte arrays and back. The work is handed to DCFAModule, with
 * the ASCII bytes of KeySeed as the key. Encrypt and Decrypt are the only entry points: they check
 * input with the isNotBlancCheck overloads, plus isAsciiCheck for text, and only then call
 * cryptoData or decryptData. Every method logs its start and end through LogWriter, tagged with
 * the shared static contextId, userId and clientHostId and the process id. Failed checks and
 * DCFAModule failures give null, while exceptions are logged and rethrown.
 */
using DravoNor.ZENTENIA.SmartBusinessProvider.Properties;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using DravoNor.ZENTENIA.Util;

namespace DravoNor.ZENTENIA.Util
{
	/// <summary>
	/// 暗号化を行うクラスです。
	/// </summary>
	internal static class EncryptionManager
	{
		/// <summary>
		/// Log context shared by every method here; these fields are only read in this class, so
		/// log entries carry empty values until a caller assigns them.
		/// </summary>
		internal static string contextId = "";
		internal static string userId = "";
		internal static string clientHostId = "";

		/// <summary>
		/// Both cryptoData and decryptData read this at call time, so changing it between Encrypt
		/// and Decrypt hands DataDC a different key than DataEC was given.
		/// </summary>
		internal static string KeySeed = "YOUR_KEY_SEED";

		/// <summary>
		/// Read once when the class is first initialized and put into every log message.
		/// </summary>
		private static int pid = Process.GetCurrentProcess().Id;

		/// <summary>
		/// 文字列を暗号化し、byte配列で返却します。
		/// </summary>
		/// <param name="plainText">暗号化対象の文字列</param>
		/// <returns>暗号化後のbyte配列</returns>
		private static byte[] cryptoData(String plainText)
		{
			// デバッグログ出力(メソッド開始)
			LogWriter.Debug(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						   string.Format(Resources.M0010, pid));

			byte[] result;
			try
			{
				byte[] kBuf = System.Text.Encoding.ASCII.GetBytes(KeySeed);

				// The output buffer length is whatever DCFAModule.CSize returns for the character
				// count, and DataEC must later report exactly this length.
				int size = DCFAModule.CSize(plainText.Length);

				byte[] backBuf = System.Text.Encoding.ASCII.GetBytes(plainText);

				result = new byte[size];

				// DataEC fills result; a negative return counts as failure.
				int iRet = DCFAModule.DataEC(kBuf, backBuf, result);
				if (iRet < 0)
				{
					// 暗号化処理が失敗しました。 size = _ret : $1 
					LogWriter.Error(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
								   string.Format(Resources.M0013
								   , pid, Resources.M1005, iRet));
					return null;
				}

				// Any other count also fails, e.g. size 32 with iRet 24 logs both values and
				// returns null instead of the buffer.
				if (size != iRet)
				{
					// 【$1 ： $2】暗号化処理が失敗しました。 size = $3 ： retbinlen = $4
					LogWriter.Error(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
								   string.Format(Resources.M0015, new object[] { pid, Resources.M7001, size, iRet }));
					return null;
				}
			}
			catch(System.Exception ex)
			{
				// 【$1 ： $2】暗号化処理失敗した。
				LogWriter.Error(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
							   string.Format(Resources.M0015, pid, Resources.M7002), ex);
					// The exception goes back to the caller unchanged, so Encrypt does not turn it
					// into null; the finally block still writes the end log.
					throw;
			}
			finally
			{
				// デバッグログ出力(メソッド終了)
				LogWriter.Debug(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
							   string.Format(Resources.M0011, pid));
			}

			return result;
		}

		/// <summary>
		/// byte配列を複合し、文字列で返却します。
		/// </summary>
		/// <param name="crypto">複合対象のbyte配列</param>
		/// <returns>複合後の文字列</returns>
		private static String decryptData(byte[] crypto)
		{
			// デバッグログ出力(メソッド開始)
			LogWriter.Debug(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						   string.Format(Resources.M0010, pid));

			byte[] bufOutDt;
			String result = "";
			try
			{
				byte[] kBuf = Encoding.ASCII.GetBytes(KeySeed);

				// PSize gives the output buffer length for these encrypted bytes. A negative value
				// signals failure and is checked before allocation, because a negative array size
				// would throw.
				int iLen = DCFAModule.PSize(crypto);
				if(iLen < 0)
				{
					// 復号化処理が失敗しました。 size = _ret : $3 
					LogWriter.Error(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
								   string.Format(Resources.M0015
								   , pid, Resources.M7003, iLen));
					return null;
				}
				bufOutDt = new byte[iLen];

				// DataDC writes into bufOutDt; only a negative return fails, and the count is not
				// compared with iLen.
				int iRet = DCFAModule.DataDC(kBuf, crypto, bufOutDt);
				if(iRet < 0)
				{
					// 【$1 ： $2】復号化処理が失敗しました。 size = _ret : $3 
					LogWriter.Error(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
								   string.Format(Resources.M0015
								   , pid, Resources.M7004, iRet));
					return null;
				}

				// Trailing NUL characters left in the buffer are stripped, e.g. bytes 'a','b',0,0
				// become "ab"; NULs inside the text are kept.
				result = Encoding.ASCII.GetString(bufOutDt).TrimEnd(new char[] {'\0'});
			}
			catch(Exception ex)
			{
				// 【$1 ： $2】復号化処理失敗した。
				LogWriter.Error(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
							   string.Format(Resources.M0015, pid, Resources.M7005), ex);
				throw;
			}
			finally
			{
				// デバッグログ出力(メソッド終了)
				LogWriter.Debug(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
							   string.Format(Resources.M0011, pid));
			}

			return result;
		}

		/// <summary>
		/// 文字列がアスキー文字の範囲内であることを確認します。
		/// </summary>
		/// <param name="plainText">確認対象の文字列</param>
		/// <returns>処理結果</returns>
		private static bool isAsciiCheck(String plainText)
		{
			// デバッグログ出力(メソッド開始)
			LogWriter.Debug(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						   string.Format(Resources.M0010, pid));

			bool result = true;

			// The loop stops at the first character above U+007F, so only that one is logged; e.g.
			// "aé" fails on 'é' (U+00E9).
			for(int i = 0; i < plainText.Length; i++)
			{
				if(('\u0000' > plainText[i]) || (plainText[i] > '\u007f'))
				{
					// アスキー文字ではない文字が含まれています。入力文字:$2<文字列>
					LogWriter.Warn(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
								   string.Format(Resources.M0015, pid, Resources.M6001, plainText[i]));
					result = false;
					break;
				}
			}
			// デバッグログ出力(メソッド終了)
			LogWriter.Debug(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						   string.Format(Resources.M0011, pid));

			return result;
		}

		/// <summary>
		/// 文字列が空(ブランク)でないことを確認します。
		/// </summary>
		/// <param name="plainText">確認対象の文字列</param>
		/// <returns>処理結果</returns>
		private static bool isNotBlancCheck(String plainText)
		{
			// デバッグログ出力(メソッド開始)
			LogWriter.Debug(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						   string.Format(Resources.M0010, pid));
			bool result = true;
			// Null and zero length both count as blank; this path returns false before the end
			// debug log is written.
			if(plainText == null || plainText.Length.Equals(0))
			{
				// 処理対象データが確保できません。<クラス名>.<メソッド名>:$2
				LogWriter.Warn(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
							   string.Format(Resources.M0015, pid, Resources.M6002));
				return false;
			}
			// デバッグログ出力(メソッド終了)
			LogWriter.Debug(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						   string.Format(Resources.M0011, pid));

			return result;
		}

		/// <summary>
		/// byte配列が空(ブランク)でないことを確認します。
		/// </summary>
		/// <param name="plainText">確認対象のbyte配列</param>
		/// <returns>処理結果</returns>
		private static bool isNotBlancCheck(byte[] plainText)
		{
			// デバッグログ出力(メソッド開始)
			LogWriter.Debug(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						   string.Format(Resources.M0010, pid));
			bool result = true;
			// Same rule for the byte array given to Decrypt: null or zero length is rejected.
			if(plainText == null || plainText.Length.Equals(0))
			{
				// 処理対象データが確保できません。<クラス名>.<メソッド名>:$1
				LogWriter.Warn(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
							   string.Format(Resources.M0015, pid, Resources.M6002));
				return false;
			}
			// デバッグログ出力(メソッド終了)
			LogWriter.Debug(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						   string.Format(Resources.M0011, pid));
			return result;
		}

		/// <summary>
		/// 文字列を暗号化し、byte配列で返却します。
		/// </summary>
		/// <param name="plainText">暗号化対象の文字列</param>
		/// <returns>暗号化後のbyte配列</returns>
		internal static byte[] Encrypt(String plainText)
		{
			// 情報ログ出力(メソッド開始)
			LogWriter.Info(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						  string.Format(Resources.M0010, pid));
			byte[] result = null;
			// 空文字もしくはnullではない場合
			if(isNotBlancCheck(plainText) && isAsciiCheck(plainText))
			{
				result = cryptoData(plainText);
			}
			// 情報ログ出力(メソッド終了)
			LogWriter.Info(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						  string.Format(Resources.M0011, pid));

			// Null here means blank input, non-ASCII input or a failed encryption, and only the
			// log tells them apart.
			return result;
		}

		/// <summary>
		/// byte配列を複合し、文字列で返却します。
		/// </summary>
		/// <param name="cryptoText">複合対象のbyte配列</param>
		/// <returns>複合後の文字列</returns>
		internal static String Decrypt(byte[] cryptoText)
		{
			// 情報ログ出力(メソッド開始)
			LogWriter.Info(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						  string.Format(Resources.M0010, pid));
			String result = null;
			// 空文字もしくはnullではない場合
			if (isNotBlancCheck(cryptoText))
			{
				result = decryptData(cryptoText);
			}
			// 情報ログ出力(メソッド終了)
			LogWriter.Info(contextId, MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, userId, clientHostId,
						  string.Format(Resources.M0011, pid));
			// Null means blank input or a DCFAModule failure; an empty string comes back if every
			// decrypted byte was NUL.
			return result;
		}
	}
}
