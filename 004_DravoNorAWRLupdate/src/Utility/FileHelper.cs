/*
 * Finds files in a folder tree and removes a leading UTF-8 byte order mark from files in place.
 * GetAllFiles gives a path list that can be passed to UpdateAllFile, which reads each file and
 * writes it back without the mark.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// ファイル操作の補助クラス
    /// </summary>
    public static class FileHelper
    {
        /// <summary>UTF-8 の BOM</summary>
        private static readonly byte[] BOM = { 0xEF, 0xBB, 0xBF };

        /// <summary>
        /// フォルダ以下（サブフォルダを含む）のファイルを取得する
        /// </summary>
        /// <param name="dir">フォルダ</param>
        /// <param name="pattern">検索パターン</param>
        /// <returns>ファイルのパスのリスト</returns>
        public static List<string> GetAllFiles(string dir, string pattern)
        {
            // SearchOption.AllDirectories searches every subfolder level, so a pattern such as
            // "*.sql" also finds files in nested folders. A folder that does not exist makes
            // Directory.GetFiles throw DirectoryNotFoundException.
            return Directory.GetFiles(dir, pattern, SearchOption.AllDirectories).ToList();
        }

        /// <summary>
        /// ファイルの先頭の BOM を削除する（BOM の無いファイルはそのまま）
        /// </summary>
        /// <param name="filePaths">ファイルのパスのリスト</param>
        public static void UpdateAllFile(List<string> filePaths)
        {
            foreach (string file in filePaths)
            {
                byte[] data = File.ReadAllBytes(file);
                // A file is rewritten only when its first three bytes are exactly EF BB BF. Other
                // files are left untouched, so a second pass over the same files changes nothing.
                if (data.Length >= BOM.Length && data.Take(BOM.Length).SequenceEqual(BOM))
                {
                    // The whole file is held in memory, and only the three mark bytes are dropped.
                    // For example, a 10-byte file that starts with the mark is written back as its
                    // last 7 bytes.
                    File.WriteAllBytes(file, data.Skip(BOM.Length).ToArray());
                }
            }
        }
    }
}
