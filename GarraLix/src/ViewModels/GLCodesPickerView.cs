#region "Imports"
using System;
using System.Data;
using System.Linq;
using static GarraLix.Services.Timesheets;
#endregion

namespace GarraLix.ViewModels
{
	public class GLCodesPickerView
	{
		/// <summary>
		/// pickerData and lastJob are static, so every instance shares one list; a new instance for
		/// the same job reuses it without querying.
		/// </summary>
		private static DataTable pickerData = null;
		private int pickerKey;
		private int pickerDescription = 1; // 1 is the column in the dataset being the description used in the picker

		/// <summary>
		/// Starts at a value no parsed job id is expected to match, so the first construction
		/// always loads.
		/// </summary>
		private static int lastJob = -123;
		private int jobID;

		public GLCodesPickerView(string JobID, bool LocalAccess)
		{

			// Overriding the argument means the server is always tried first when online; the
			// local queries run only when offline or when the server returns null.
			LocalAccess = false; // make sure we get from the server since the Canada Expense amounts are hard coded (no argument)... otherwise if the job does not have any expenses it will not display and crash when used
			DataSet glCodes = null;

			try
			{
				// A null, empty or non-numeric JobID becomes 0, which selects the non-chargeable
				// codes with no nominal.
				jobID = Convert.ToInt32(JobID);
			}
			catch
			{
				jobID = 0;
			}
			if (lastJob != jobID)
			{
				// get it from the server
				if (!LocalAccess && CurrentUser.ConnectedOnline)
				{
					glCodes = PELNELINServerSQL.SelectDataSet("tsp_astexpenseutil ?@function@?@staffid@?@jobid@?@loginid@?@version@", new object[] {
						"GetCanadianGLCodes",
						CurrentUser.TSStaffID,
						jobID,
						CurrentUser.LoginStaffID,
						1
					});
				}
				if (LocalAccess || glCodes == null)
				{
					// get it locally
					if (jobID == 0)
					{
						glCodes = PELNELINLocalSQL.SelectDataSet("select [GLCodeID],[Description],[Code],[IsChargeableExp],[IsNonChargeableExp] FROM ASTGLCodes WHERE IsNonChargeableExp = 1 AND NominalID = 0 order by [Description]");
					}
					else
					{
						glCodes = PELNELINLocalSQL.SelectDataSet("select [GLCodeID],[Description],[Code],[IsChargeableExp],[IsNonChargeableExp] FROM ASTGLCodes gl1 WHERE EXISTS (SELECT * FROM PELNELINJobs WHERE job_JobID = ? AND ((gl1.IsChargeableExp = 1 AND job_NonChargeable = 0 AND gl1.NominalID > 0 AND gl1.NominalID = job_ContNominalID) OR (gl1.IsNonChargeableExp = 1 AND job_NonChargeable = 1 AND (gl1.NominalID = 0 OR (gl1.NominalID > 0 AND gl1.NominalID = job_ContNominalID))))) order by [Description]", new object[] {
							jobID
						});
					}
				}
				// An empty result clears pickerData, so no previous job's codes stay
				// visible.
				if (glCodes != null && glCodes.Tables.Count > 0 && glCodes.Tables[0].Rows.Count > 0)
				{
					pickerData = glCodes.Tables[0];
					// Set only when codes loaded, so a later instance for the same job will
					// retry the query otherwise.
					lastJob = jobID;
				}
				else
				{
					pickerData = null;
					lastJob = -123;
				}
			}
		}

		// return the title at the given index
		public string GetTitle(int RowIndex)
		{
			string result = null;
			// RowIndex is only checked against the upper bound; a negative index is not guarded.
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
				// pickerKey is never assigned, so the key always comes from column 0, the first
				// selected column.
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
