/*
 * Checks how DBConfigManager reads and rewrites the connection string in a small dbconfig XML
 * file, and how PrinterListUtil reads a printer list file. Every test writes to the same temporary
 * path, which Dispose deletes.
 */
using System;
using System.IO;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using DravoNor.ZENTENIA.Util;
using Xunit;

namespace DravoNor.Tests.SmartBusinessProvider
{
    // The connection settings (dbconfig.xml) that DatabaseSettings loads and saves, and the printer list file.
    public class DBConfigManagerTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "dbconfig-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose() => File.Delete(path);

        private void WriteConfig(string connectionString)
        {
            // Holds only the configuration, connectionStrings and add nodes, with the name
            // DBConnectionString.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><connectionStrings>" +
                "<add name=\"DBConnectionString\" connectionString=\"" + connectionString + "\" /></connectionStrings></configuration>");
        }

        [Fact]
        public void ConnectionStringIsDecryptedAndServerRewritten()
        {
            // User Id and Password are stored encrypted with SecureUtil.EncryptString, and
            // GetConnectString is expected to return them decrypted inside the same string.
            WriteConfig("Server=dbhost;User Id=" + SecureUtil.EncryptString("zentenia") + ";Password=" + SecureUtil.EncryptString("secret") +
                ";Port=5432;Database=zentenia");

            Assert.Equal("Server=dbhost;User Id=zentenia;Password=secret;Port=5432;Database=zentenia", DBConfigManager.GetConnectString(path));

            // A true result means the new Server value was saved, and the following read shows it
            // in place of dbhost.
            Assert.True(DBConfigManager.UpdateServerValue(path, "127.0.0.1"));
            Assert.StartsWith("Server=127.0.0.1;User Id=zentenia;Password=secret;", DBConfigManager.GetConnectString(path));
        }

        [Fact]
        public void MissingRequiredValueOrServerIsRefused()
        {
            WriteConfig("Server=dbhost;User Id=;Password=;Port=5432;Database=zentenia");

            // Empty User Id and Password make the whole string unusable, so the read gives null
            // rather than a partial string.
            Assert.Null(DBConfigManager.GetConnectString(path));
            Assert.False(DBConfigManager.UpdateServerValue(path, ""));
        }

        [Fact]
        public void PrinterListHasOneNamePerLine()
        {
            File.WriteAllText(path, "プリンタA\r\nPrinter B\r\n");

            Assert.Equal(new[] { "プリンタA", "Printer B" }, PrinterListUtil.GetPrinterlist(path));
            // A file that does not exist yields an empty list rather than an exception.
            Assert.Empty(PrinterListUtil.GetPrinterlist(path + ".none"));
        }
    }
}
