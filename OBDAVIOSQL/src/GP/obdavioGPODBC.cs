using System;
using System.Data.Odbc;
using System.Linq;

namespace OBDAVIO.SQL.GP
{
    /// <summary>
    /// DYNAMICS Databases Collection
    /// </summary>
    public class GPCompanyDatabases
    {
        // Field Defintions
        private static string _command = "select INTERID, CMPANYID, CMPNYNAM from DYNAMICS..SY01500 inner join master..sysdatabases on INTERID = name";
        /// <summary>
        /// Holds only GPCompanyDB instances; the indexer and the name lookup cast every element to
        /// that type.
        /// </summary>
        private System.Collections.ArrayList _companies;


        /// <summary>
        /// Constructor
        /// </summary>
        public GPCompanyDatabases()
        {
            this._companies = new System.Collections.ArrayList();
        }


        /// <summary>
        /// Return an interid
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public GPCompanyDB this[int i]
        {
            get
            {
                // Count and this guard treat a null list as empty, but Add and GetInterIDFromName
                // do not check for null.
                if (this._companies == null)
                {
                    return null;
                }

                // The bounds check throws before the ArrayList would, so the caller gets the
                // message given here; valid indexes run from 0 to Count - 1, and an empty
                // collection rejects every index.
                if (i < 0 || i > this._companies.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("The indexer is outside the range of companies");
                }

                return (GPCompanyDB)this._companies[i];
            }
            set
            {
                if (i < 0 || i > this._companies.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("The indexer is outside the range of companies");
                }

                this._companies[i] = value;
            }
        }

        /// <summary>
        /// Resets the companies database collection
        /// </summary>
        public void Clear()
        {
            // Clear swaps in a new list instead of emptying the old one, so the collection keeps a
            // usable list afterwards.
            this._companies = new System.Collections.ArrayList();
        }


        /// <summary>
        /// Retrieve a count property
        /// </summary>
        public int Count
        {
            get
            {
                if (this._companies == null)
                {
                    return 0;
                }

                return this._companies.Count;
            }
        }

        /// <summary>
        /// Append a company to the collection
        /// </summary>
        /// <param name="Company">GPCompanyDB</param>
        public void Add(GPCompanyDB Company)
        {
            if (Company == null)
            {
                throw new ArgumentNullException("GPCompanyDatabases.Add encountered parameter Company that has a null value");
            }

            // Add it everybody
            _companies.Add(Company);
        }


        /// <summary>
        /// Within a GPCompanyDatabases collection - Return the Interid from the companyname
        /// 
        /// Note that this makes an assumption that you have called the RetrieveAllCompanies method
        /// 
        /// </summary>
        /// <param name="CompanyName">Company Name Property</param>
        /// <returns>Interid of it is located or </returns>
        public string GetInterIDFromName(string CompanyName)
        {
            // The search is linear and exact and case-sensitive; with duplicate names the first
            // one added wins, and null means no match.
            for (int i = 0; i < this._companies.Count; i++)
            {
                if (((GPCompanyDB)this._companies[i]).CompanyName == CompanyName)
                {
                    return ((GPCompanyDB)this._companies[i]).InterCompanyID;
                }
            }

            return null;
        }


        /// <summary>
        /// Query the GP database for the SQL Databases and Fill the GPCompanyDatabases collection
        /// </summary>
        /// <param name="ODBCConnection">the connection - this is not opened nor is it closed</param>
        /// <returns>GPCompanyDatabases</returns>
        public static GPCompanyDatabases RetrieveAllCompanies(OdbcConnection ODBCConnection)
        {
            // The connection is required; its open or closed state is left as the caller had it,
            // because only a connection found closed is opened here.
            if (ODBCConnection == null)
            {
                throw new ArgumentNullException( "Call to GPCompanyDatabases.RetrieveAllCompanies encountered parameter ODBCConnection that had a null value. This parameter is mandatory");
            }

            // Instantiate the class
            GPCompanyDatabases Retval = new GPCompanyDatabases();

            // Declare this here to ensure that we do not explode out with an unhandled exception
            OdbcCommand IDbCmd = null;
            OdbcDataReader IDataReader = null;

            // Who opened
            bool bOpen = false;

            try
            {
                // Instantiate / Open
                IDbCmd = new OdbcCommand(GPCompanyDatabases._command, ODBCConnection);
                // bOpen records that this method opened the connection, so only then is it closed
                // in either the success path or the finally block.
                if (ODBCConnection.State == System.Data.ConnectionState.Closed)
                {
                    bOpen = true;
                    ODBCConnection.Open();
                }

                // Fill the datareader
                IDataReader = IDbCmd.ExecuteReader();

                // Loop and instantiate members
                while (IDataReader.Read())
                {
                    // Build a GPCompanyDB
                    GPCompanyDB IGP = new GPCompanyDB(IDataReader["INTERID"].ToString().Trim(), Convert.ToInt16(IDataReader["CMPANYID"]), IDataReader["CMPNYNAM"].ToString().Trim());

                    // Add to the GPCompanyDatabases collection
                    Retval.Add(IGP);
                }

                // Clean-up
                if (bOpen)
                {
                    // After this Close the state is no longer Open, so the matching check in
                    // finally skips a second close.
                    ODBCConnection.Close();
                }

                // Return it
                return Retval;
            }
            catch (Exception ex)
            {
                // Every failure, including an open failure or a bad CMPANYID conversion, is
                // wrapped with only the inner message kept; the original exception and stack are
                // not attached.
                throw new ApplicationException(string.Format("GPCompanyDatabases.RetrieveAllCompanies encountered the following exception: {0}", ex.Message));
            }
            finally
            {
                // Cleanup the IDataReader
                if (IDataReader != null)
                {
                    // The reader is disposed before the command that created it, and both before
                    // the connection may be closed.
                    IDataReader.Dispose();
                    IDataReader = null;
                }

                // Cleanup the IDbCommand
                if (IDbCmd != null)
                {
                    IDbCmd.Dispose();
                    IDbCmd = null;
                }

                // Close the connection if we opened it
                if (ODBCConnection != null)
                {
                    // This close runs only when an exception escaped before the close in the try
                    // block, leaving a connection this method opened still open.
                    if (bOpen && ODBCConnection.State == System.Data.ConnectionState.Open)
                    {
                        ODBCConnection.Close();
                    }
                }
            }
        }
    }


    /// <summary>
    /// GPCompanyDB
    /// 
    /// Will contain the databases that reside beneath the DYNAMICS database. This class suggests that
    /// It is the companies attached to the Dynamics database but will actually contain the databases that 
    /// reside on the destination server. In this case, the DYNAMICS..SY01500 beneath which lies the list of 
    /// companies contained in SQL is how it is retrieved.
    /// 
    /// NOTE that InterIDs need to be caps when used as the physical database name. 
    /// 
    /// </summary>
    public class GPCompanyDB
    {
        /// <summary>
        /// Fields
        /// </summary>
        public string InterCompanyID;
        public int CompanyID;
        public string CompanyName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="InterCompanyID"></param>
        /// <param name="CompanyID"></param>
        /// <param name="CompanyName"></param>
        public GPCompanyDB(string InterCompanyID, int CompanyID, string CompanyName)
        {
            this.InterCompanyID = InterCompanyID;
            this.CompanyName = CompanyName;
            this.CompanyID = CompanyID;
        }
    }

}
