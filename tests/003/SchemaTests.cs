/*
 * Applies the schema script to a new, uniquely named PostgreSQL database through the psql client.
 * It inserts one business, one record and two identical confirm rows, then reads the confirm table
 * over dblink and deletes the business. Every psql call fails the test on a nonzero exit, and the
 * database is dropped whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DravoNor.Tests.SmartBusinessProvider
{
    // 003_DravoNor/sql/schema.sql on the local PostgreSQL (PGHOST, PGUSER, PGPASSWORD).
    public class SchemaTests
    {
        private static string Psql(string args)
        {
            // -X skips psqlrc and -t -A print bare values. ON_ERROR_STOP turns any SQL error into
            // a nonzero exit, which the assert below reports together with stderr.
            var info = new ProcessStartInfo("psql", "-X -q -t -A -v ON_ERROR_STOP=1 " + args)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, error);
                return output.Trim();
            }
        }

        [Fact]
        public void SchemaAppliesAndDeletesCascade()
        {
            string schema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "schema.sql");
            // The N format gives 32 hex digits without hyphens, so the name works as an unquoted
            // identifier.
            string db = "sbp_" + Guid.NewGuid().ToString("N");
            Psql("-d postgres -c \"CREATE DATABASE " + db + "\"");
            try
            {
                Psql("-d " + db + " -f \"" + schema + "\"");
                Psql("-d " + db + " -c \"" +
                    "INSERT INTO m_business (business_name) VALUES ('b');" +
                    "INSERT INTO t_business_record (business_id) VALUES (1);" +
                    "INSERT INTO business_record_confirm VALUES (1, 1), (1, 1);\"");
                // GetBusinessList's dblink query (another session: it sees committed rows)
                string result = Psql("-d " + db + " -c \"" +
                    "SELECT count(*) FROM dblink('zentenia_confirm', 'SELECT tbrf.business_id, tbrf.record_id FROM business_record_confirm tbrf') AS tbrf (business_id INTEGER, record_id INTEGER);" +
                    "DELETE FROM m_business;" +
                    "SELECT count(*) FROM t_business_record;\"");
                // -q hides the DELETE tag, so only the two counts print: 2 confirm rows,
                // duplicates kept, and 0 records left after the business delete.
                Assert.Equal("2\n0", result.Replace("\r", ""));
            }
            finally
            {
                Psql("-d postgres -c \"DROP DATABASE " + db + "\"");
            }
        }
    }
}
