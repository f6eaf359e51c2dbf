using System;
using System.Data.Odbc;
using Microsoft.Win32;

namespace OBDAVIO.SQL
{
    /// <summary>
    /// ODBC Connection class
    /// </summary>
    public static class obdavioODBCConnection
    {
        /// <summary>
        /// Return a connection string from the parameters supplied. Allows for complete portability
        /// </summary>
        /// <param name="ODBCDataSource">Datasource to which to connect</param>
        /// <param name="UserID">UserID with which to conect</param>
        /// <param name="Password">The Password for this account</param>
        /// <param name="Database">The initial database to which we will connect</param>
        /// <returns>ODBC connection string</returns>
        public static string GetConnectionString(string ODBCDataSource, string UserID, string Password, string Database)
        {
            // Validation runs in the order data source, user, database, so a call with several bad
            // arguments reports the first of these; the password is checked last because it is the
            // only optional value.
            if (ODBCDataSource == null)
            {
                throw new ArgumentNullException("Call to GetConnectionString null reference for ODBCDataSource: The datasource must be specified");
            }

            if (ODBCDataSource.Length == 0)
            {
                throw new ArgumentException("Call to GetConnectionString: Datasource has not been specified");
            }

            if (UserID == null)
            {
                throw new ArgumentNullException("Call to GetConnectionString null reference for UserID: The UserID must be specified");
            }

            if (UserID.Length == 0)
            {
                throw new ArgumentException("Call to GetConnectionString: The UserID must be specified");
            }

            if (Database == null)
            {
                throw new ArgumentNullException("Call to GetConnectionString null reference for Database: The initial Database must be specified");
            }

            if (Database.Length == 0)
            {
                throw new ArgumentException("Call to GetConnectionString: The initial database must be specified");
            }

            // A null password becomes an empty string so the string holds "PWD=;" rather than
            // relying on how string.Format renders null.
            if (Password == null)
            {
                Password = "";
            }

            // Build the connection string
            return string.Format("dsn={0};UID={1};PWD={2};DataBase={3}", ODBCDataSource, UserID, Password, Database);
        }

        /// <summary>
        /// Return a list of the valid ODBC databases. Note that this is only returning those with the expression SQL in the value
        /// </summary>
        /// <returns></returns>
        public static string[] GetODBCDrivers()
        {
            // Get the LOCAL_MACHINE section of the registry databases
            using (RegistryKey Key = Registry.LocalMachine.OpenSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources"))
            {
                // Callers get null, not an empty array, when the key is missing, when it has no values,
                // or when nothing matches, so they must check for null before using the result.
                if (Key == null)
                {
                    // No keyus
                    return null;
                }

                // Is there anything in there?
                if (Key.ValueCount == 0)
                {
                    // No keys are not important 
                    return null;
                }

                // Get all value names
                string[] Values = Key.GetValueNames();
                // ArrayList is used because the number of matches is not known until every value has
                // been read; it is converted to a typed array on return.
                System.Collections.ArrayList Names = new System.Collections.ArrayList();

                // Loop through and get them all
                for (int i = 0; i < Key.ValueCount; i++)
                {
                    // Get the corresponding name 
                    if (Key.GetValue(Values[i]).ToString().Contains("SQL"))
                    {
                        // Only names whose driver description contains "SQL" (case-sensitive) are
                        // kept; the match is on the value text, but the value name, which is the
                        // DSN, is what is returned.
                        Names.Add(Values[i]);
                    }
                }

                if (Names.Count == 0)
                {
                    return null;
                }

                // The cast is valid because only strings are ever added to Names.
                return (string[])Names.ToArray(typeof(string));
            }
        }
    }
}
