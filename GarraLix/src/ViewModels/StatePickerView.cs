/*
 * Loads the state rows returned by the current user's GetStatesForJob, either for one job or
 * locally for job 0. It serves their titles, keys and count by row index.
 */
using System;
using System.Linq;
using System.Data;
using GarraLix.Services;
using GarraLix.ViewModels;

namespace GarraLix.ViewModels
{
	public class StatePickerView
	{
		private DataTable pickerData = null;
		private int pickerKey = 0;
		private int pickerDescription = 1;
		
		public StatePickerView()
		{
			LoadStates();
		}

		public StatePickerView(string JobID, bool LocalAccess)
		{
			int jobID = 0;

			// Text that does not parse becomes job 0. A negative ID loads nothing, leaving Count
			// at 0 and lookups returning null or -1.
			try { jobID = Convert.ToInt32(JobID); } catch { jobID = 0; }

			if (jobID >= 0)
				pickerData = Timesheets.CurrentUser.GetStatesForJob(jobID, LocalAccess);
		}
		
		private void LoadStates()
		{
			if (pickerData == null)
				pickerData = Timesheets.CurrentUser.GetStatesForJob(0, true);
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
	
	
	}
		
}
