/*
 * Builds a picker over either expense analysis items or GL dimension entries from the local
 * database, chosen by the table name given to the constructor. The constructor runs one query and
 * keeps its first table only when it has rows. It also records a display name and whether titles
 * carry the item code. GetTitle, GetKey and Count then read that table by row position.
 */
using System;
using System.Data;
using GarraLix.Services;

namespace GarraLix.ViewModels
{
    public class ExpAnalysisPickerView
    {
        private DataTable pickerData;

        int pickerKey;
        int pickerDescription = 1;
        /// <summary>
        /// Column 2 exists only in the expense analysis query.
        /// </summary>
        int pickerCode = 2;
        int analysisID = -1;    // ID of entry in PELNELINExpenseAnalysis or the TSP number for a gl dimension
        string analysisName = "";
        string analysisType = "";
        bool appendCodeToTitle = false;


        public ExpAnalysisPickerView(string analysisTable, int AnalysisID)
        {
            analysisType = analysisTable.ToLower();
            DataSet ds  = null;
            // The match ignores case. Any other table name runs no query and leaves an empty
            // picker with an empty AnalysisName.
            switch (analysisType)
            {
                case "expenseanalysis":
                    {
                        analysisID = AnalysisID;
                        // An ID of zero or below runs no query, yet titles are still set to
                        // include the code.
                        if (analysisID > 0)
                        {
                            analysisName = Convert.ToString(Services.Timesheets.PELNELINLocalSQL.SelectScalar(@"select AnalysisName from PELNELINExpenseAnalysis where AnalysisID = ?", analysisID));
                            ds = Services.Timesheets.PELNELINLocalSQL.SelectDataSet(@"select AnalysisItemID,AnalysisItemName,AnalysisItemCode from PELNELINExpenseAnalysisItem where AnalysisID = ? AND ifnull(Hide,0) = 0 ORDER BY [AnalysisItemName] ASC",AnalysisID);
                        }
                        appendCodeToTitle = true;
                    }
                    break;

                case "gldimension":
                    {
                        analysisID = AnalysisID;// Bespoke TSP number
                        // No space is inserted, so ID 3 gives "GL Dimension3".
                        analysisName = string.Format("GL Dimension{0}", analysisID);
                        // This query has no code column, so appendCodeToTitle stays false and
                        // GetTitle does not read column 2 for it.
                        ds = Services.Timesheets.PELNELINLocalSQL.SelectDataSet(@"select GLDimensionID,GLDimensionName from ASTGLDimension where GLDimension = ? ORDER BY [GLDimensionName] ASC ", AnalysisID);
                    }
                    break;
            }

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                pickerData = ds.Tables[0];
            }
        }

        public string GetTitle(int RowIndex)
        {
            string result = null;

            if (pickerData != null && RowIndex < pickerData.Rows.Count)
            {
                if (appendCodeToTitle)
                {
                    // For example, name Mileage with code M01 shows as "Mileage (M01)".
                    result = pickerData.Rows[RowIndex][pickerDescription].ToString() + " (" + pickerData.Rows[RowIndex][pickerCode].ToString() + ")";
                }
                else
                {
                    result = pickerData.Rows[RowIndex][pickerDescription].ToString();
                }
            }

            return result;

        }

        public int GetKey(int RowIndex)
        {
            int result = -1;

            if (pickerData != null && RowIndex < pickerData.Rows.Count)
            {
                result = Convert.ToInt32(pickerData.Rows[RowIndex][pickerKey]);
            }

            return result;
        }

        public int Count
        {
            get
            {
                int result = 0;
                if (pickerData != null)
                {
                    result = pickerData.Rows.Count;
                }

                return result;
            }
        }

        public string AnalysisName
        {
            get { return analysisName; }
        }

    }
}
