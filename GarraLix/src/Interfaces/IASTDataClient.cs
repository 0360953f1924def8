/*
 * Contract for a SQL data client: parameterised selects, scalar and non-query commands,
 * transactions, per-table next numbers and error status queries.
 */
using System;
using System.Data;

namespace GarraLix.Interfaces
{
    public interface IASTDataClient
    {
        DataSet SelectDataSet(string selectStatement, params object[] list);

        DataSet SelectNamedDataSet(string datasetName, string selectStatement, params object[] list);
        object SelectScalar(string selectStatement, params object[] list);

        int ExecuteNonQuery(string updateCommand, params object[] list);
        int StartTransaction();
        int EndTransaction(bool rollBack);
        int GetNextnum(string tablename);

        int GetTshdetailNextnum(int uniqueRef, int batchNumber);

        int ErrorCode();
        string ErrorMessage();

        Exception ErrorException();
        void ErrorStatusReset();
        /// <summary>
        /// Set-only, so callers cannot read back the current handler state.
        /// </summary>
        bool ErrorHandlerEnabled { set; }
    }
}
