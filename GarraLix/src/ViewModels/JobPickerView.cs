#region "Imports"
using System;
using System.Data;
using System.Linq;
using static GarraLix.Services.Timesheets;
#endregion

namespace GarraLix.ViewModels
{
	public class JobPickerView
	{
		private DataTable pickerData;
		private int pickerKey;
		private int pickerDescription = 1; // 1 is the column in the dataset being the description used in the picker

		public JobPickerView(string ClientID)
		{
			DataSet jobs = null;
			if (ClientID != null && ClientID != "" && Convert.ToInt32(ClientID) > 0)
			{
				// no jobid = 0 for specific clientID
				jobs = PELNELINLocalSQL.SelectDataSet("select job_JobID ,job_JobName from PELNELINJobs where job_JobID <> 0 AND ifnull(job_suspended,0) = 0 and job_ClientID = ? order by job_JobName", new object[] {
					ClientID
				});

			}
			else
			{
				jobs = PELNELINLocalSQL.SelectDataSet("select job_JobID ,job_JobName from PELNELINJobs where job_JobID <> 0 AND ifnull(job_suspended,0) = 0 order by job_JobName");
			}
			if (jobs != null && jobs.Tables.Count > 0 && jobs.Tables[0].Rows.Count > 0)
			{
				pickerData = jobs.Tables[0];
			}
		}

		// return the title at the given index
		public string GetTitle(int RowIndex)
		{
			string result = null;
			if (pickerData != null && RowIndex < pickerData.Rows.Count)
			{
				result = pickerData.Rows[RowIndex][pickerDescription].ToString();
			}
			return result;
		}
		// return the key at the given index
		public int GetKey(int RowIndex)
		{
			int result = -1;
			if (pickerData != null && RowIndex < pickerData.Rows.Count)
			{
				result = Convert.ToInt32(pickerData.Rows[RowIndex][pickerKey]);
			}
			return result;
		}

		// return number of (visible and invisible) rows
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
	}
}
