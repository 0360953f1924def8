/*
 * Lists the current staff member's local timesheets in period-start order. It maps each row to a
 * key and a display title, and finds the row whose period contains a given date.
 */
using System;
using System.Linq;
using System.Data;
using GarraLix.Services;
using GarraLix.ViewModels;

namespace GarraLix.ViewModels
{
	public class TimesheetPickerView
	{
		private DataTable pickerData = null;
		private int pickerKey = 0;
		
		public TimesheetPickerView()
		{
			DataSet ds = Timesheets.PELNELINLocalSQL.SelectDataSet("select tsh_unique_ref, tsh_period_start, tsh_period_end from PELNELINTimesheet  where tsh_emp_no = ? order by tsh_period_start", new object[] { Timesheets.CurrentUser.TSStaffID });

			if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
			{
				pickerData = ds.Tables[0];
			}

		}

		
		public string GetTitle(int RowIndex)
		{
			string ret = null;

			// Formats the start without a year and the end with one, as "ddd dd MMM - ddd dd MMM
			// yyyy".
			if (pickerData != null && RowIndex < pickerData.Rows.Count)
				ret = String.Format("{0} - {1}", Convert.ToDateTime(pickerData.Rows[RowIndex][1]).ToString("ddd dd MMM"), Convert.ToDateTime(pickerData.Rows[RowIndex][2]).ToString("ddd dd MMM yyyy"));
				
			return ret;
		}

		public int GetKey(int RowIndex)
		{
			int ret = -1;

			if (pickerData != null && RowIndex < pickerData.Rows.Count)
				ret = Convert.ToInt32(pickerData.Rows[RowIndex][pickerKey]);

			return ret;
		}

		/// <summary>
		/// Returns the first row, in start-date order, whose start and end include the date at both
		/// ends, or -1 when none does. The comparison includes the time of day.
		/// </summary>
		public int GetRowindexContainingDate(DateTime date)
		{
			int ret = -1;

			if (pickerData != null && pickerData.Rows.Count > 0)
			{
				for (int i = 0; i < pickerData.Rows.Count; i++)
				{
					DateTime tsStart = Convert.ToDateTime(pickerData.Rows[i][1]);
					DateTime tsEnd = Convert.ToDateTime(pickerData.Rows[i][2]);
					if (date >= tsStart && date <= tsEnd)
					{
						ret = i;
						break;
					}

				}

			}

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
