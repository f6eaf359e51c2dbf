using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace OBDAVIO.MGP14.Objects
{
    /// <summary>
    /// The header of one sales document, read from SOP10100 or, when historical, SOP30200.
    /// </summary>
    public class SalesDocumentHeader
    {
        /// <summary>
        /// Fields
        /// </summary>
        public int SOPType;
        public string SOPNumber;
        public DateTime DocumentDate;
        public string CustomerNumber;
        public string CustomerName;
        public decimal DocumentAmount;

        /// <summary>
        /// Read the header of the given document
        /// </summary>
        /// <param name="Company">InterID of the company database; null uses the connection's database</param>
        /// <returns>The header, or null when there is no such document</returns>
        public static SalesDocumentHeader RetrieveHeader(int SOPType, string SOPNumber, System.Data.SqlClient.SqlConnection SqlConn, string Company, bool Historical)
        {
            SalesDocumentHeader Retval = null;

            Read(SqlConn, "select SOPTYPE, SOPNUMBE, DOCDATE, CUSTNMBR, CUSTNAME, DOCAMNT from {0} where SOPTYPE = @SOPTYPE and SOPNUMBE = @SOPNUMBE", Historical ? "SOP30200" : "SOP10100", SOPType, SOPNumber, Company, delegate(SqlDataReader IDataReader)
            {
                Retval = new SalesDocumentHeader();
                Retval.SOPType = Convert.ToInt32(IDataReader["SOPTYPE"]);
                Retval.SOPNumber = IDataReader["SOPNUMBE"].ToString().Trim();
                Retval.DocumentDate = Convert.ToDateTime(IDataReader["DOCDATE"]);
                Retval.CustomerNumber = IDataReader["CUSTNMBR"].ToString().Trim();
                Retval.CustomerName = IDataReader["CUSTNAME"].ToString().Trim();
                Retval.DocumentAmount = Convert.ToDecimal(IDataReader["DOCAMNT"]);
            });

            return Retval;
        }

        /// <summary>
        /// Read the lines of the given document in line sequence order
        /// </summary>
        /// <param name="Company">InterID of the company database; null uses the connection's database</param>
        /// <returns>The lines, empty when there are none</returns>
        public static SalesDocumentLine[] RetrieveLinesForHeader(System.Data.SqlClient.SqlConnection SqlConn, int SOPType, string SOPNumber, string Company, bool Historical)
        {
            List<SalesDocumentLine> Lines = new List<SalesDocumentLine>();

            Read(SqlConn, "select LNITMSEQ, ITEMNMBR, ITEMDESC, QUANTITY, UNITPRCE, XTNDPRCE from {0} where SOPTYPE = @SOPTYPE and SOPNUMBE = @SOPNUMBE order by LNITMSEQ", Historical ? "SOP30300" : "SOP10200", SOPType, SOPNumber, Company, delegate(SqlDataReader IDataReader)
            {
                SalesDocumentLine Line = new SalesDocumentLine();
                Line.LineItemSequence = Convert.ToInt32(IDataReader["LNITMSEQ"]);
                Line.ItemNumber = IDataReader["ITEMNMBR"].ToString().Trim();
                Line.ItemDescription = IDataReader["ITEMDESC"].ToString().Trim();
                Line.Quantity = Convert.ToDecimal(IDataReader["QUANTITY"]);
                Line.UnitPrice = Convert.ToDecimal(IDataReader["UNITPRCE"]);
                Line.ExtendedPrice = Convert.ToDecimal(IDataReader["XTNDPRCE"]);
                Lines.Add(Line);
            });

            return Lines.ToArray();
        }

        /// <summary>
        /// Run the command for one document against the table, qualified by the company database
        /// when one is given, and hand each row to ReadRow
        /// </summary>
        private static void Read(System.Data.SqlClient.SqlConnection SqlConn, string Command, string Table, int SOPType, string SOPNumber, string Company, Action<SqlDataReader> ReadRow)
        {
            if (SqlConn == null)
            {
                throw new ArgumentNullException("Call to SalesDocumentHeader encountered parameter SqlConn that had a null value. This parameter is mandatory");
            }

            SqlCommand IDbCmd = null;
            SqlDataReader IDataReader = null;

            // Who opened
            bool bOpen = false;

            try
            {
                // InterIDs need to be caps when used as the physical database name
                if (Company != null)
                {
                    Table = string.Format("[{0}]..{1}", Company.ToUpper(), Table);
                }

                IDbCmd = new SqlCommand(string.Format(Command, Table), SqlConn);
                IDbCmd.Parameters.AddWithValue("@SOPTYPE", SOPType);
                IDbCmd.Parameters.AddWithValue("@SOPNUMBE", SOPNumber);

                if (SqlConn.State == System.Data.ConnectionState.Closed)
                {
                    bOpen = true;
                    SqlConn.Open();
                }

                IDataReader = IDbCmd.ExecuteReader();

                while (IDataReader.Read())
                {
                    ReadRow(IDataReader);
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format("SalesDocumentHeader encountered the following exception: {0}", ex.Message));
            }
            finally
            {
                if (IDataReader != null)
                {
                    IDataReader.Dispose();
                }

                if (IDbCmd != null)
                {
                    IDbCmd.Dispose();
                }

                // Close the connection if we opened it
                if (bOpen && SqlConn.State == System.Data.ConnectionState.Open)
                {
                    SqlConn.Close();
                }
            }
        }
    }


    /// <summary>
    /// One line of a sales document, read from SOP10200 or, when historical, SOP30300.
    /// </summary>
    public class SalesDocumentLine
    {
        /// <summary>
        /// Fields
        /// </summary>
        public int LineItemSequence;
        public string ItemNumber;
        public string ItemDescription;
        public decimal Quantity;
        public decimal UnitPrice;
        public decimal ExtendedPrice;
    }

}
