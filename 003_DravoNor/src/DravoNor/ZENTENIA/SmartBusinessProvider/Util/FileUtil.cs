/*
 * File name and path helpers. GetValidFileName replaces characters that cannot appear in a file
 * name, and GetFullPath resolves a path against App.StartupCurrent.
 */
using System.IO;
using System.Linq;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Util
{
    /// <summary>
    /// ファイル名・パスのユーティリティ
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// ファイル名に使用できない文字 (Windows の禁止文字と実行環境の禁止文字)
        /// </summary>
        private static readonly char[] InvalidFileNameChars =
            new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }.Union(Path.GetInvalidFileNameChars()).ToArray();

        /// <summary>
        /// ファイル名に使用できない文字を '_' に置き換える
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>使用できるファイル名</returns>
        public static string GetValidFileName(string fileName)
        {
            // Null and empty input is returned as it is, not replaced with "_".
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            // Each control character below space and each forbidden character becomes '_', one for
            // one, so the length never changes. For example, "a:b?.csv" becomes "a_b_.csv".
            return new string(fileName.Select(c => (c < ' ' || InvalidFileNameChars.Contains(c)) ? '_' : c).ToArray());
        }

        /// <summary>
        /// 相対パスをプログラムのフォルダからの絶対パスにする
        /// </summary>
        /// <param name="path">パス</param>
        /// <returns>絶対パス</returns>
        public static string GetFullPath(string path)
        {
            // If path is already absolute, Path.Combine ignores the first part, so absolute paths
            // pass through. GetFullPath then normalizes segments such as "..".
            return Path.GetFullPath(Path.Combine(App.StartupCurrent, path));
        }
    }
}
