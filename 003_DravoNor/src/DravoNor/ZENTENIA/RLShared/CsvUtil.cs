/*
 * Reads and writes UTF-8 CSV files as lists of rows of string fields. `ReadCsv` walks the text
 * once, character by character, with a single in-quotes flag deciding how commas, quotes and line
 * breaks are treated. `WriteCsv` joins fields with commas and ends each row with CRLF. It wraps a
 * field in quotes, doubling inner quotes, when the caller asks for that or when the field contains
 * a comma, quote or line break.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DravoNor.ZENTENIA.RLShared
{
    /// <summary>
    /// CSV ファイルの読み書き (UTF-8、"…" で囲んだ値は区切り・改行・"" を含められる)
    /// </summary>
    internal static class CsvUtil
    {
        /// <summary>
        /// CSV ファイルを行・列のリストで読み込む
        /// </summary>
        /// <param name="path">ファイルパス</param>
        public static List<List<string>> ReadCsv(string path)
        {
            var lines = new List<List<string>>();
            string text = File.ReadAllText(path, Encoding.UTF8);
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Inside quotes, commas and line breaks are kept as text. A doubled quote adds one
                // quote character, and a single quote ends the quoted part.
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\r' || c == '\n')
                {
                    // CRLF counts as one break, and a lone CR or LF also ends the row. So
                    // `"a,b\r\n\r\n"` reads as `[["a","b"],[""]]`: a blank line becomes a row with
                    // one empty field.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    lines.Add(row); row = new List<string>();
                }
                else field.Append(c);
            }
            // 最終行 (改行で終わらない場合)
            if (field.Length > 0 || row.Count > 0)
            {
                // Reached only when the text does not end with a line break, for example `"a,b"`
                // gives `[["a","b"]]`. A trailing break adds no extra row, and empty text returns
                // an empty list.
                row.Add(field.ToString());
                lines.Add(row);
            }
            return lines;
        }

        /// <summary>
        /// 行・列のリストを CSV ファイルに書き出す
        /// </summary>
        /// <param name="path">ファイルパス</param>
        /// <param name="lines">内容</param>
        /// <param name="quote">すべての値を "…" で囲む</param>
        public static void WriteCsv(string path, List<List<string>> lines, bool quote)
        {
            var sb = new StringBuilder();
            foreach (var line in lines)
            {
                // Null values are written as empty fields.
                sb.Append(string.Join(",", line.Select(v => Escape(v ?? string.Empty, quote)))).Append("\r\n");
            }
            // `UTF8Encoding(true)` writes a byte-order mark. `ReadAllText` with UTF-8 skips it
            // when the file is read back.
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
        }

        private static string Escape(string value, bool quote)
        {
            // For example, `say "hi"` becomes `"say ""hi"""`. `abc` stays unquoted unless `quote`
            // is true.
            if (quote || value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }
    }
}
