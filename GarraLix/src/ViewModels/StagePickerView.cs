/*
 * Lists the stages of a job that are still open on or after the selected timesheet start date,
 * read from the local database, for a picker to read by row. When there are none, it falls back to
 * the StageID 0 row.
 */
using System;
using System.Linq;
using System.Data;
using GarraLix.Services;
using GarraLix.ViewModels;

namespace GarraLix.ViewModels
{
	public class StagePickerView
	{
		private DataTable pickerData = null;
		private int pickerKey = 0;
		private int pickerDescription = 1;
		
		public StagePickerView(string JobID)
		{
			DataSet ds = null;
			
			// A non-empty JobID must be numeric, because Convert.ToInt32 throws on other text. A
			// value of 0 or less goes straight to the fallback.
			if (JobID != null && JobID != "" && Convert.ToInt32(JobID) > 0)
			{
				ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select StageID,Description from PELNELINStage where JobID = ? AND (DateComplete IS NULL OR date(DateComplete) >= date(?))", new object[] { JobID, Timesheets.CurrentUser.SelectedTimesheetStartDate });
			}	
			
			if (ds == null || (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 0))
				ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select StageID,Description from PELNELINStage where StageID = 0");

			if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				pickerData = ds.Tables[0];
			}

		}

		
		public string GetTitle(int RowIndex)
		{
			string ret = null;

			// Column 1 is Description, and column 0, which GetKey reads, is StageID. Out-of-range
			// rows give null here and -1 in GetKey.
			if (pickerData != null && RowIndex < pickerData.Rows.Count)
				ret = pickerData.Rows[RowIndex][pickerDescription].ToString();
				
			return ret;
		}

		public int GetKey(int RowIndex)
		{
			int ret = -1;

			if (pickerData != null && RowIndex < pickerData.Rows.Count)
				ret = Convert.ToInt32(pickerData.Rows[RowIndex][pickerKey]);

			return ret;
		}

		public int Count
		{
			get
			{
				int result = 0;

				if (pickerData != null)
					result = pickerData.Rows.Count;

				return result;
			}
		}
	
	
	}
		
}
