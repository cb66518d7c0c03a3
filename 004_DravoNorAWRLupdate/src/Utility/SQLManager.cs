/*
 * Runs psql as a child process to apply an update SQL file and to count matching tables, columns
 * or indexes. Every call goes through RunPsql, which adds the host, user, -X, -q and
 * ON_ERROR_STOP=1 options before handing off to ProcessRunner. Any psql failure therefore comes
 * back as InvalidOperationException. The existence checks pass schema, table and object names as
 * psql variables, which the queries insert as quoted literals.
 */
using System;
using System.Reflection;
using System.Threading;
using DravoNor.Properties;

namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// PostgreSQL のクライアント（psql）で SQL を実行するクラス
    /// パスワードは環境変数 PGPASSWORD、ポートとデータベースは psql の既定（PGPORT、PGDATABASE）に従う
    /// </summary>
    public static class SQLManager
    {
        /// <summary>スレッドID</summary>
        static int threadId = Thread.CurrentThread.ManagedThreadId;

        /// <summary>psql の実行ファイル名</summary>
        private const string PSQL = "psql";

        // 存在確認のSQL（値は psql 変数で渡す）
        private const string SQL_EXIST_TABLE = "SELECT count(*) FROM information_schema.tables WHERE table_schema = :'schema' AND table_name = :'tbl';";
        /// <summary>
        /// information_schema lists only objects the connected user holds some privilege on, so a
        /// column the user cannot see counts as absent.
        /// </summary>
        private const string SQL_EXIST_COLUMN = "SELECT count(*) FROM information_schema.columns WHERE table_schema = :'schema' AND table_name = :'tbl' AND column_name = :'name';";
        /// <summary>
        /// Names are compared exactly. PostgreSQL folds unquoted identifiers to lower case, so such
        /// names must be passed in lower case.
        /// </summary>
        private const string SQL_EXIST_INDEX = "SELECT count(*) FROM pg_indexes WHERE schemaname = :'schema' AND tablename = :'tbl' AND indexname = :'name';";

        /// <summary>
        /// 更新用のSQLファイルを実行する（エラーで中断し、例外を投げる）
        /// </summary>
        /// <param name="serverName">サーバー名</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="sqlFile">SQLファイル</param>
        public static void RunSqlFileforUpdate(string serverName, string userName, string sqlFile)
        {
            LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0010, threadId));
            try
            {
                // -f makes psql run the file. With ON_ERROR_STOP=1, the first failing statement
                // ends psql with a nonzero exit, which ProcessRunner turns into an exception. No
                // input is passed, so standard input is just closed.
                RunPsql(serverName, userName, $"-f {Quote(sqlFile)}", null);
            }
            finally
            {
                LogWriter.Debug(MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format(Resources.M0011, threadId));
            }
        }

        /// <summary>
        /// テーブルの存在を確認する
        /// </summary>
        /// <param name="exist">true：存在すれば真、false：存在しなければ真</param>
        /// <returns>テーブルの有無が exist と一致すれば true</returns>
        public static bool ExistTables(string serverName, string userName, string schema, string table, bool exist)
        {
            // Precedence makes this (count > 0) == exist. With exist = false, a count of 0 gives
            // true and a count of 1 gives false. The name variable is set to "" because the table
            // query does not use it.
            return Count(serverName, userName, SQL_EXIST_TABLE, schema, table, "") > 0 == exist;
        }

        /// <summary>
        /// 列の存在を確認する
        /// </summary>
        /// <param name="exist">true：存在すれば真、false：存在しなければ真</param>
        /// <returns>列の有無が exist と一致すれば true</returns>
        public static bool ExistColums(string serverName, string userName, string schema, string table, string column, bool exist)
        {
            // Works the same way as ExistTables, but also matches the column name.
            return Count(serverName, userName, SQL_EXIST_COLUMN, schema, table, column) > 0 == exist;
        }

        /// <summary>
        /// インデックスの存在を確認する
        /// </summary>
        /// <param name="exist">true：存在すれば真、false：存在しなければ真</param>
        /// <returns>インデックスの有無が exist と一致すれば true</returns>
        public static bool ExistIndexs(string serverName, string userName, string schema, string table, string index, bool exist)
        {
            return Count(serverName, userName, SQL_EXIST_INDEX, schema, table, index) > 0 == exist;
        }

        /// <summary>
        /// 件数を返すSQLを実行する
        /// </summary>
        private static int Count(string serverName, string userName, string sql, string schema, string table, string name)
        {
            // -t drops headers and footers, and -A turns off alignment, so the output is just the
            // number and a newline. For example, "1\n" is trimmed and parsed as 1. Each -v sets a
            // psql variable, which :'...' in the query inserts as a quoted literal.
            string args = $"-t -A -v schema={Quote(schema)} -v tbl={Quote(table)} -v name={Quote(name)}";
            // Output that is not a number, such as an empty string, makes int.Parse throw
            // FormatException.
            return int.Parse(RunPsql(serverName, userName, args, sql).Trim());
        }

        /// <summary>
        /// psql を実行し、標準出力を返す（終了コードが 0 以外なら例外）
        /// </summary>
        private static string RunPsql(string serverName, string userName, string args, string input)
        {
            // -X skips the user's psqlrc file, so its settings cannot change the output. -q
            // suppresses informational messages that would otherwise mix into the count.
            return ProcessRunner.Run(PSQL, $"-X -q -v ON_ERROR_STOP=1 -h {Quote(serverName)} -U {Quote(userName)} {args}", input);
        }

        /// <summary>
        /// コマンドライン引数として引用符で囲む
        /// </summary>
        private static string Quote(string value)
        {
            // Wraps the value in double quotes and escapes inner quotes with a backslash. For
            // example, ab"c becomes "ab\"c", which Windows argument parsing reads back as one
            // argument. A null value throws NullReferenceException.
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }
    }
}
