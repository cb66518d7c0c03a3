/*
 * Starts an external program with no window and with standard input, output and error redirected.
 * It writes optional text to the program's input, collects its output and waits for it to exit. A
 * nonzero exit code becomes an exception carrying both the error output and the standard output.
 * SQLManager, SetDependencies, UpdatePostgreSQL and InstallContentsBridge all launch their
 * programs through this method.
 */
using System;
using System.Diagnostics;

namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// 外部プログラム（psql、sc、インストーラ）を実行するクラス
    /// </summary>
    internal static class ProcessRunner
    {
        /// <summary>
        /// プログラムを実行して終了を待つ（終了コードが 0 以外なら例外を投げる）
        /// </summary>
        /// <param name="fileName">実行ファイル</param>
        /// <param name="arguments">引数</param>
        /// <param name="input">標準入力へ書く文字列（null なら何も書かない）</param>
        /// <param name="workingDirectory">作業フォルダ（null なら現在のフォルダ）</param>
        /// <returns>標準出力</returns>
        internal static string Run(string fileName, string arguments = "", string input = null, string workingDirectory = null)
        {
            using (Process p = new Process())
            {
                p.StartInfo.FileName = fileName;
                p.StartInfo.Arguments = arguments;
                // Redirecting the streams requires UseShellExecute to be false. Without the shell,
                // a bare name such as "psql" is found by the Windows process search, which
                // includes PATH.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                if (workingDirectory != null)
                {
                    p.StartInfo.WorkingDirectory = workingDirectory;
                }
                p.Start();

                // 標準エラーは別スレッドで読む（パイプの詰まり防止）
                var stderr = p.StandardError.ReadToEndAsync();
                if (input != null)
                {
                    p.StandardInput.Write(input);
                }
                // Input is closed even when nothing was written, so the child sees end-of-file. A
                // program that reads commands from its input, such as psql without -f, then does
                // not wait forever.
                p.StandardInput.Close();
                // Standard output is read to the end before WaitForExit, so the child never blocks
                // on a full output pipe.
                string stdout = p.StandardOutput.ReadToEnd();
                p.WaitForExit();

                if (p.ExitCode != 0)
                {
                    // For exit code 2 the message is the file name, then "(2): ", then the error
                    // text and the output. stderr.Result waits for the background read to
                    // complete.
                    throw new InvalidOperationException($"{fileName} ({p.ExitCode}): {stderr.Result}{stdout}");
                }
                return stdout;
            }
        }
    }
}
