/*
 * Tests the ODBC helper: how connection strings are built and which arguments are refused, and how
 * data sources are listed from a registry redirected to a fresh temporary folder.
 */
using System;
using System.IO;
using Microsoft.Win32;
using OBDAVIO.SQL;
using Xunit;

namespace OBDAVIO.Tests
{
    public class ODBCConnectionTests
    {
        [Fact]
        public void GetConnectionStringBuildsTheStringAndRefusesMissingValues()
        {
            // A null password yields a PWD key with no value, and the keys come in the order dsn,
            // UID, PWD, DataBase.
            Assert.Equal("dsn=GP;UID=sa;PWD=;DataBase=DYNAMICS", obdavioODBCConnection.GetConnectionString("GP", "sa", null, "DYNAMICS"));
            Assert.Equal("dsn=GP;UID=sa;PWD=pw;DataBase=TWO", obdavioODBCConnection.GetConnectionString("GP", "sa", "pw", "TWO"));
            Assert.Throws<ArgumentNullException>(() => obdavioODBCConnection.GetConnectionString(null, "sa", "", "DYNAMICS"));
            // Assert.Throws requires the exact exception type, so an empty user ID must give
            // ArgumentException, while the null data source and null database give
            // ArgumentNullException.
            Assert.Throws<ArgumentException>(() => obdavioODBCConnection.GetConnectionString("GP", "", "", "DYNAMICS"));
            Assert.Throws<ArgumentNullException>(() => obdavioODBCConnection.GetConnectionString("GP", "sa", "", null));
        }

        [Fact]
        public void GetODBCDriversListsOnlySQLServerDataSources()
        {
            // Mono reads MONO_REGISTRY_PATH once, at the first registry access, and nothing else here touches the registry
            string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // A new GUID folder means each run starts with an empty registry; the folder is
            // deleted at the end.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Folder);
            using (RegistryKey Key = Registry.LocalMachine.CreateSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources"))
            {
                Key.SetValue("GP", "SQL Server");
                Key.SetValue("Access", "Microsoft Access Driver (*.mdb)");
                // Only values whose data is "SQL Server" are returned, by value name, so the
                // Access entry is left out.
                Assert.Equal(new[] { "GP" }, obdavioODBCConnection.GetODBCDrivers());

                Key.DeleteValue("GP");
                // With no matching entry the result is null, not an empty array.
                Assert.Null(obdavioODBCConnection.GetODBCDrivers());
            }
            Directory.Delete(Folder, true);
        }
    }
}
