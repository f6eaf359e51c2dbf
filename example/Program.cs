/*
 * Lists the SQL Server ODBC data sources and the company databases found through the first of
 * them, then reads one sales document of the company named on the command line and prints its
 * header and lines. The company list travels over ODBC; the document is read over SqlClient from
 * the server given as the first argument, with the company's InterID telling it which database to
 * use. It stops early when no data source, no matching company or no such document is found.
 */
using System;
using System.Data.Odbc;
using System.Data.SqlClient;
using OBDAVIO.MGP14.Objects;
using OBDAVIO.SQL;
using OBDAVIO.SQL.GP;

namespace OBDAVIO.Example
{
    /// <summary>
    /// Lists the SQL Server data sources and GP's companies, then prints one sales document of the named company.
    /// Usage: example.exe SQLSERVER COMPANYNAME SOPTYPE SOPNUMBER [history]
    /// </summary>
    public static class Program
    {
        private const string UserID = "sa";
        private const string Password = "";

        public static void Main(string[] args)
        {
            string[] DataSources = obdavioODBCConnection.GetODBCDrivers();
            // Per the tests, a null result means no SQL Server data source is registered, so this
            // check also keeps DataSources[0] below in range.
            if (DataSources == null)
            {
                Console.WriteLine("No SQL Server ODBC data source found");
                return;
            }

            Console.WriteLine("SQL Server data sources: " + string.Join(", ", DataSources));

            GPCompanyDatabases Companies;
            // Only the first data source is used, on the DYNAMICS database; the ODBC connection is
            // disposed as soon as the company list is read.
            using (OdbcConnection ODBCConnection = new OdbcConnection(obdavioODBCConnection.GetConnectionString(DataSources[0], UserID, Password, "DYNAMICS")))
            {
                Companies = GPCompanyDatabases.RetrieveAllCompanies(ODBCConnection);
            }

            for (int i = 0; i < Companies.Count; i++)
            {
                Console.WriteLine("Company {0}: {1} ({2})", Companies[i].CompanyID, Companies[i].CompanyName, Companies[i].InterCompanyID);
            }

            // The lookup is an exact, case-sensitive name match that returns the first company of
            // that name, or null when there is none.
            string InterID = Companies.GetInterIDFromName(args[1]);
            if (InterID == null)
            {
                Console.WriteLine("Unknown company: " + args[1]);
                return;
            }

            SalesDocument Document;
            // The catalog stays DYNAMICS; the InterID passed below is what selects the company's
            // data.
            using (SqlConnection SqlConn = new SqlConnection(string.Format("Data Source={0};Initial Catalog=DYNAMICS;User ID={1};Password={2}", args[0], UserID, Password)))
            {
                // The history flag is set only when a fifth argument equals "history" exactly, and
                // int.Parse throws when the document type is not a number.
                Document = new SalesDocument(SqlConn, int.Parse(args[2]), args[3], InterID, args.Length > 4 && args[4] == "history");
            }

            SalesDocumentHeader Header = Document.SalesDocHeader;
            if (Header == null)
            {
                Console.WriteLine("No sales document {0} of type {1} in {2}", args[3], args[2], InterID);
                return;
            }

            Console.WriteLine("Document {0} {1} of {2:yyyy-MM-dd}: {3} {4}, amount {5}", Header.SOPType, Header.SOPNumber, Header.DocumentDate, Header.CustomerNumber, Header.CustomerName, Header.DocumentAmount);
            foreach (SalesDocumentLine Line in Document.SalesDocLines)
            {
                Console.WriteLine("  {0}: {1} {2}, {3} at {4} = {5}", Line.LineItemSequence, Line.ItemNumber, Line.ItemDescription, Line.Quantity, Line.UnitPrice, Line.ExtendedPrice);
            }
        }
    }
}
