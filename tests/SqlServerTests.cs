/*
 * Runs the object readers against a local server process that a class fixture starts once for all
 * tests in the class and kills afterwards. The company list is read over ODBC through the GP data
 * source defined in stubs/odbc.ini, and sales documents are read over SqlClient. The tests check
 * the values read, that lines come back in sequence order, that the historical tables are used
 * when asked for, that an unknown document gives a null header and no lines, and that connections
 * are closed again after use.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using OBDAVIO.MGP14.Objects;
using OBDAVIO.SQL;
using OBDAVIO.SQL.GP;
using Xunit;

namespace OBDAVIO.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/sqlserver.py) on the port of stubs/odbc.ini and ends it afterwards
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        /// <summary>
        /// SqlClient's "host,port" form; the port must match the one passed to the script below and
        /// the one in odbc.ini.
        /// </summary>
        public const string Address = "127.0.0.1,14330";
        private Process _server;

        public SqlServerFixture()
        {
            // Goes four levels up from the test build output to reach the stubs folder, so this
            // path depends on how deep that output folder sits.
            string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            // Must be set before any ODBC connection is made, so that the GP data source used by
            // the first test can be resolved.
            Environment.SetEnvironmentVariable("ODBCINI", Path.Combine(Stubs, "odbc.ini"));
            _server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs, "sqlserver.py") + "\" 14330") { UseShellExecute = false });
            // Polls until the server accepts a TCP connection, sleeping 100 ms after each of up to
            // 100 failures (about 10 s); the exception filter lets the 101st SocketException
            // escape and fail the fixture.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 14330)) return;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // WaitForExit makes sure the process has ended before Dispose returns.
            _server.Kill();
            _server.WaitForExit();
        }
    }

    public class SqlServerTests : IClassFixture<SqlServerFixture>
    {
        private static SqlConnection Connect(string Database)
        {
            // The catalog given here is the database used for unqualified table names, which the
            // calls that pass no company rely on.
            return new SqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID=sa;Password=sa", SqlServerFixture.Address, Database));
        }

        [Fact]
        public void RetrieveAllCompaniesReadsTheCompaniesThatHaveADatabase()
        {
            using (OdbcConnection Conn = new OdbcConnection(obdavioODBCConnection.GetConnectionString("GP", "sa", null, "DYNAMICS")))
            {
                GPCompanyDatabases Companies = GPCompanyDatabases.RetrieveAllCompanies(Conn);

                // The connection was closed on entry, so the call has to close again what it
                // opened itself.
                Assert.Equal(ConnectionState.Closed, Conn.State);
                Assert.Equal(new[] { "TWO 2 Fabrikam, Inc." }, Enumerable.Range(0, Companies.Count).Select(i => Companies[i].InterCompanyID + " " + Companies[i].CompanyID + " " + Companies[i].CompanyName));
                Assert.Equal("TWO", Companies.GetInterIDFromName("Fabrikam, Inc."));
            }

            // A connection failure comes out as ApplicationException rather than as the driver's
            // own exception.
            Assert.Throws<ApplicationException>(() => GPCompanyDatabases.RetrieveAllCompanies(new OdbcConnection("dsn=NoSuchDataSource;UID=sa")));
        }

        [Fact]
        public void SalesDocumentReadsTheCurrentDocumentAndItsLinesInOrder()
        {
            using (SqlConnection Conn = Connect("DYNAMICS"))
            {
                // The InterID is given in lower case on a DYNAMICS connection, so this case checks
                // that the company's data is still found.
                SalesDocument Document = new SalesDocument(Conn, 3, "INV0001", "two");

                Assert.Equal(ConnectionState.Closed, Conn.State);
                Assert.Equal("INV0001 2026-11-02 AARONFIT0001 Aaron Fitz Electrical 161.5", string.Format("{0} {1:yyyy-MM-dd} {2} {3} {4}", Document.SalesDocHeader.SOPNumber, Document.SalesDocHeader.DocumentDate, Document.SalesDocHeader.CustomerNumber, Document.SalesDocHeader.CustomerName, Document.SalesDocHeader.DocumentAmount));
                // Sequence 16384 comes before 32768, which matches the ordering by LNITMSEQ.
                Assert.Equal(new[] { "16384 100XLG Green Phone 1 90 90", "32768 128 SDRAM 128 meg SDRAM 2 35.75 71.5" }, Document.SalesDocLines.Select(l => string.Format("{0} {1} {2} {3} {4} {5}", l.LineItemSequence, l.ItemNumber, l.ItemDescription, l.Quantity, l.UnitPrice, l.ExtendedPrice)));
            }

            using (SqlConnection Conn = Connect("TWO"))
            {
                // No company is given, so the tables are read from the connection's own TWO
                // catalog.
                SalesDocument Document = new SalesDocument(Conn, 3, "INV0001");

                Assert.Equal(161.5m, Document.SalesDocHeader.DocumentAmount);
                Assert.Equal(2, Document.SalesDocLines.Length);
            }
        }

        [Fact]
        public void SalesDocumentReadsHistoryAndFindsNoUnknownDocument()
        {
            using (SqlConnection Conn = Connect("TWO"))
            {
                // The bool overload with no company reads the historical tables.
                SalesDocument Document = new SalesDocument(Conn, 3, "INV0000", true);

                Assert.Equal("ADVANCED0001", Document.SalesDocHeader.CustomerNumber);
                Assert.Equal("ACCS-CRD-12WH", Document.SalesDocLines.Single().ItemNumber);

                // The same type and number in the current tables finds nothing: the header is null
                // and the line array is empty rather than null.
                Document = new SalesDocument(Conn, 3, "INV0000", "TWO");

                Assert.Null(Document.SalesDocHeader);
                Assert.Empty(Document.SalesDocLines);
            }
        }
    }
}
