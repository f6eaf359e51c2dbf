/*
 * Loads a sales document as one header plus its lines, both fetched through static methods on
 * SalesDocumentHeader with the same type, number, connection, company and historical flag. The
 * constructors chain so that leaving out the flag passes false, and the overloads without a
 * company pass null to both lookups.
 */
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using Dynamics;
using Dyn = Dynamics;
using OBDAVIO.SQL;

namespace OBDAVIO.MGP14.Objects
{
    public class SalesDocument
    {
        #region " Variables "

        public SalesDocumentHeader SalesDocHeader;
        /// <summary>
        /// Filled from the same type and number key as the header, so both describe one document.
        /// </summary>
        public SalesDocumentLine[] SalesDocLines;

        #endregion

        #region " Constructors "

        #region " SalesDocument() "

        /// <summary>
        /// Both fields stay null until assigned.
        /// </summary>
        public SalesDocument()
        {
        }

        #endregion

        #region " SalesDocument(System.Data.SqlClient.SqlConnection SqlConn, int SOPType, string SOPNumber) "

        public SalesDocument(System.Data.SqlClient.SqlConnection SqlConn, int SOPType, string SOPNumber)
            : this(SqlConn, SOPType, SOPNumber, false)
        {
        }

        #endregion


        #region " SalesDocument(System.Data.SqlClient.SqlConnection SqlConn, int SOPType, string SOPNumber, string Company) "

        public SalesDocument(System.Data.SqlClient.SqlConnection SqlConn, int SOPType, string SOPNumber, string Company)
            : this(SqlConn, SOPType, SOPNumber, Company, false)
        {
        }

        #endregion

        #region " SalesDocument(System.Data.SqlClient.SqlConnection SqlConn, int SOPType, string SOPNumber, bool Historical) "

        public SalesDocument(System.Data.SqlClient.SqlConnection SqlConn, int SOPType, string SOPNumber, bool Historical)
        {
            // The header is read before the lines, over the same connection; company is passed as
            // null to both.
            SalesDocHeader = SalesDocumentHeader.RetrieveHeader(SOPType, SOPNumber, SqlConn, null, Historical);
            SalesDocLines = SalesDocumentHeader.RetrieveLinesForHeader(SqlConn, SOPType, SOPNumber, null, Historical);
        }

        #endregion

        #region " SalesDocument(System.Data.SqlClient.SqlConnection SqlConn, int SOPType, string SOPNumber, string Company, bool Historical) "

        /// <summary>
        /// The same two reads as the null-company constructor, with Company passed to each.
        /// </summary>
        public SalesDocument(System.Data.SqlClient.SqlConnection SqlConn, int SOPType, string SOPNumber, string Company, bool Historical)
        {
            SalesDocHeader = SalesDocumentHeader.RetrieveHeader(SOPType, SOPNumber, SqlConn, Company, Historical);
            SalesDocLines = SalesDocumentHeader.RetrieveLinesForHeader(SqlConn, SOPType, SOPNumber, Company, Historical);
        }

        #endregion

        #endregion

    }

}
