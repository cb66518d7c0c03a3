/*
 * Wraps EncryptionManager so that stored secrets are kept as Base64 text, and moves text into and
 * out of SecureString. EncryptString and DecryptString form a pair: DecryptString expects exactly
 * the Base64 that EncryptString produced.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using DravoNor.ZENTENIA.Util;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Util
{
    /// <summary>
    /// 保存する文字列 (パスワード等) の暗号化・復号と SecureString の変換
    /// </summary>
    internal static class SecureUtil
    {
        /// <summary>
        /// 文字列を暗号化し、Base64 文字列で返す (空・ASCII 以外は null)
        /// </summary>
        public static string EncryptString(string plainText)
        {
            // A null result from EncryptionManager is passed on as null instead of being
            // Base64-encoded.
            byte[] encrypted = EncryptionManager.Encrypt(plainText);
            return encrypted == null ? null : Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// EncryptString で暗号化した文字列を復号する (復号できない場合は null)
        /// </summary>
        public static string DecryptString(string encryptedText)
        {
            // Only null is screened here. Text that is not valid Base64 makes
            // Convert.FromBase64String throw FormatException.
            return encryptedText == null ? null : EncryptionManager.Decrypt(Convert.FromBase64String(encryptedText));
        }

        /// <summary>
        /// 文字列を SecureString に変換する
        /// </summary>
        public static SecureString ConvertSecureString(string text)
        {
            var secure = new SecureString();
            // A null text yields an empty SecureString.
            foreach (char c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        /// <summary>
        /// SecureString の内容を文字列で取得する
        /// </summary>
        public static string GetSecureString(SecureString secure)
        {
            if (secure == null) return null;
            // Copies the secret into unmanaged memory as UTF-16 so it can be read back as a
            // managed string.
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                // The length comes from the SecureString, so the read does not depend on a
                // terminator.
                return Marshal.PtrToStringUni(ptr, secure.Length);
            }
            finally
            {
                // Runs in finally, so the unmanaged copy is zeroed and freed even if the
                // conversion throws.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
