/*
 * Builds a task picker list from either the local charge accounts or GetTaskData for a job, stage
 * and charge type. The list is sorted by description when an sa_desc column exists. Rows are read
 * by index, with column 0 as the key and column 1 as the title.
 */
using System;
using System.Linq;
using System.Data;
using GarraLix.Services;
using GarraLix.ViewModels;

namespace GarraLix.ViewModels
{
	public class TaskPickerView
	{
		private DataTable pickerData = null;
		private int pickerKey = 0;
		private int pickerDescription = 1;
		
		public TaskPickerView()
		{
			// Aliased to sa_no and sa_desc so the same sa_desc sort check applies as in the other
			// constructor.
			DataSet ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select ChargeAcID as sa_no,Description as sa_desc from PELNELINChargeAccs order by Description");

			if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				if (ds.Tables[0].Columns.Contains("sa_desc"))
					pickerData = SortData(ds.Tables[0], "sa_desc ASC");
				else			
					pickerData = ds.Tables[0];
			}

		}

		public TaskPickerView(string ChargeTypeID, string JobID, string StageID, bool LocalAccess)
		{
			int jobIDInt = 0, stageIDInt = 0, chargeTypeID = 0;

			try { jobIDInt = Convert.ToInt32(JobID); } catch { jobIDInt = 0; }
			try { stageIDInt = Convert.ToInt32(StageID); } catch { stageIDInt = 0; }
			// Only charge types 4 and 24 pass through unchanged. Any other number becomes 24 when
			// a job is given and 4 otherwise, and unparseable text becomes 4. For example, "7"
			// with JobID "15" gives 24.
			try
			{
				chargeTypeID = Convert.ToInt32(ChargeTypeID);
				switch (chargeTypeID)
				{
					case 4: break;
					case 24: break;
					default:
					
						if (jobIDInt > 0)
							chargeTypeID = 24;		// default to chargeable
						else
							chargeTypeID = 4;		// default to non-chargeable

						break;
				}
			}
			catch
			{
				chargeTypeID = 4;		// default to non-chargeable
			}

			DataSet ds = Timesheets.CurrentUser.GetTaskData(jobIDInt, chargeTypeID, stageIDInt, LocalAccess);

			if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				if (ds.Tables[0].Columns.Contains("sa_desc"))
					pickerData = SortData(ds.Tables[0], "sa_desc ASC");
				else
					pickerData = ds.Tables[0];
			}
		}

		
		public string GetTitle(int RowIndex)
		{
			string ret = null;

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
	
		/// <summary>
		/// Sets the sort on the source table's DefaultView and copies the sorted rows into a new
		/// table, which is what the picker keeps.
		/// </summary>
		DataTable SortData(DataTable table, string sortExpression)
		{
			DataView dataView = table.DefaultView; //get the dataview from the table.

			//sort the dataview.
			dataView.Sort = sortExpression;

			//apply the sorted dataview to a new table.
			DataTable dtSorted = dataView.ToTable();

			return dtSorted;
		}
	}
		
}
