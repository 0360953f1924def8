/*
 * Lists one staff member's time and expense rows from the local database for a date range. It
 * works in one of two modes: rows for one client, job and charge account, or, in day view, every
 * charge type 24 and 4 row of a single timesheet day. The constructors only store parameters, and
 * Count or Total load the table lazily. GetColumn and DeleteDataRow read that table directly, so
 * one of those two must be called first. Deleting a row marks it locally and then starts a
 * timesheet sync.
 */
#region "Imports"
using System;
using System.Data;
using System.Linq;
using static GarraLix.Services.Timesheets;
#endregion

namespace GarraLix.ViewModels
{
	public class JobDetailsView
	{
		private DataTable dt = null;
		private DateTime startDate;
		private DateTime endDate;
		private int staffID;
		private string jobID, clientID, chargeAcID;
		private DateTime currentDate;
		private bool dayView = false;

		/// <summary>
		/// Parameters in order are staff, start, end, client, job and charge account. Type 24 rows
		/// must match client and job, with the client compared through LIKE so a pattern can match
		/// several. Type 4 rows match only the charge account. Rows with status 20 are left out,
		/// which hides rows that DeleteDataRow has marked.
		/// </summary>
		private string dataT4 = "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,ifnull(tt_ClientID,'0') as [tt_ClientID],tt_JobID,tt_ChargeAcID,tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted,tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID, Description as TaskDescription from PELNELINTimeTrans left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID where tt_StaffID = ? and tt_status <> 20 and tt_date between ? and ? and ((tt_ChargeTypeID = 24 and ifnull(tt_clientID,'0') like ? and tt_jobID = ?) or (tt_ChargeTypeID = 4 and tt_ChargeAcID = ?)) order by tt_TSDay, Description ";
		/// <summary>
		/// The day view variant uses a fourth parameter to restrict rows to one tt_TSDay. Its joins
		/// add client, job and stage names plus the start time that GetColumn falls back from.
		/// </summary>
		private string dataT4DayView = "select tt_WIPID,tt_StaffID,tt_Date,tt_TSDay,ifnull(tt_ClientID,'0') as [tt_ClientID],tt_JobID,tt_ChargeAcID,tt_StageID, tt_Rate,tt_Units,tt_Amount,tt_NonChargeable,tt_Detail,tt_RateType,tt_Approved,tt_ChargeTypeID, tt_Status,tt_CreatedOffline,tt_ModifiedOffline,tt_ParentWIPID,tt_PostingDate,tt_StateID, tt_CCImportID,tt_Submitted,tt_SubmittedByID,tt_WIPStatusID,tt_WIPLastStatusProcessedByID, tt_WIPStatusAssignedToID,tt_WIPRejectionID, PELNELINChargeAccs.Description as TaskDescription ,cl_ClientName,job_JobName ,datetime(tt_StartDateTime) as tt_StartDateTime ,PELNELINStage.Description as StageDescription from PELNELINTimeTrans left join PELNELINChargeAccs on ChargeAcID = tt_ChargeAcID left join PELNELINJobs on job_jobID = tt_jobID left join PELNELINClients on cl_clientID = ifnull(tt_ClientID,'0') left join PELNELINStage on StageID = ifnull(tt_StageID,0) where tt_StaffID = ? and tt_status <> 20 and tt_date between ? and ? and tt_TSDay = ?and (tt_ChargeTypeID = 24 or tt_ChargeTypeID = 4) order by tt_TSDay, tt_StartDateTime, tt_ClientID, tt_JobID, PELNELINChargeAccs.Description ";

		/// <summary>
		/// Only unapproved rows are marked, so an approved row affects zero rows and DeleteDataRow
		/// leaves the table untouched.
		/// </summary>
		private string deletePELNELINTimeTransStatus = "UPDATE PELNELINTimeTrans SET tt_ModifiedOffline = 3, tt_Status = 20 WHERE tt_WIPID = ? AND tt_Approved <> 1 ";

		private string totalColumn = "tt_units";

		public JobDetailsView(int StaffID, DateTime StartDate, DateTime EndDate, string ClientID, string JobID, string ChargeAcID)
		{
			startDate = StartDate;
			endDate = EndDate;
			staffID = StaffID;
			jobID = JobID;
			clientID = ClientID;
			chargeAcID = ChargeAcID;

		}

		/// <summary>
		/// Client, job and charge account stay null here because dataT4DayView does not use them.
		/// </summary>
		public JobDetailsView(int StaffID, DateTime StartDate, DateTime EndDate, DateTime CurrentDate)
		{
			startDate = StartDate;
			endDate = EndDate;
			staffID = StaffID;
			currentDate = CurrentDate;
			dayView = true;
		}

		private void LoadData()
		{
			// The table loads at most once per instance. If the query fails, dt stays null and the
			// next Count or Total call retries.
			if (dt == null)
			{
				DataSet ds;
				if (!dayView)
				{
					ds = PELNELINLocalSQL.SelectDataSet(dataT4, new object[] {
						staffID,
						startDate,
						endDate,
						clientID,
						jobID,
						chargeAcID
					});
				}
				else
				{
					ds = PELNELINLocalSQL.SelectDataSet(dataT4DayView, new object[] {
						staffID,
						startDate,
						endDate,
						currentDate
					});
				}

				// Status values are rewritten in memory only and never saved. Approved rows become
				// 19, and unapproved rows with status 0, a positive WIPID and no offline change
				// become 3. A row whose fields fail to convert, for example a DBNull, keeps its
				// status.
				if (ds != null && ds.Tables.Count == 1)
				{
					dt = ds.Tables[0];
					foreach (DataRow dr in dt.Rows)
					{
						try
						{
							if (Convert.ToInt32(dr["tt_Approved"]) == 1)
							{
								dr["tt_status"] = 19;
							}
							else if (Convert.ToInt32(dr["tt_status"]) == 0 && Convert.ToInt32(dr["tt_WIPID"]) > 0 && Convert.ToInt32(dr["tt_ModifiedOffline"]) == 0)
							{
								dr["tt_status"] = 3;
							}
						}
						catch
						{
						}
					}
				}
			}
		}


		public object GetColumn(int Index, string Name)
		{
			object result = null;
			if (Index < dt.Rows.Count && dt.Columns.Contains(Name))
			{
				result = dt.Rows[Index][Name];
				// A missing start time falls back to the row's timesheet day, so callers get a
				// date for that column whenever the day is set.
				if (Name.ToLower() == "tt_startdatetime")
				{
					if (result == null || result == DBNull.Value)
					{
						result = dt.Rows[Index]["tt_TSDay"];
					}
				}
				else if (dayView && Name.ToLower() == "stagedescription")
				{
					// if stageid not enabled for user or task is exp then hide it
					if (!Convert.ToBoolean(CurrentUser.GetEmpprefOption((int)Interfaces.EmployeePreference.JobstageIdIsMandatory)) || Convert.ToInt32(GetColumn(Index, "tt_ChargeTypeID")) == 4)
					{
						// The literal marker replaces the stage text when the mandatory stage
						// preference is off or the row has charge type 4.
						result = "<hide>";
					}
				}
			}
			return result;
		}
		public object DeleteDataRow(int Index)
		{
			object result = null;
			// The row object is returned even when the update fails. The table only changes when
			// exactly one database row was marked.
			if (Index < dt.Rows.Count)
			{
				// default
				result = dt.Rows[Index];
				// local and remote
				if (PELNELINLocalSQL.ExecuteNonQuery(deletePELNELINTimeTransStatus, new object[] {
					dt.Rows[Index]["tt_WIPID"]
				}) == 1)
				{
					// The database update is mirrored on the row before Delete. AcceptChanges then
					// removes the row, so later indices shift down and Count drops by one.
					dt.Rows[Index]["tt_ModifiedOffline"] = 3;
					dt.Rows[Index]["tt_Status"] = 20;
					dt.Rows[Index].Delete();
					dt.AcceptChanges();

					try
					{
						// Sync errors are swallowed, so the local deletion stands even if the
						// server cannot be reached. The finally block always withdraws the
						// temporary connection permission.
						CurrentUser.AllowTemporaryConnect(true);
						CurrentUser.TimesheetRefreshRequired = true;
						CurrentUser.TimesheetSync(CurrentUser.SelectedTimesheet);
					}
					catch (Exception)
					{
					}
					finally
					{
						// done to ensure it can never be true accidently
						CurrentUser.AllowTemporaryConnect(false);

					}
				}
			}
			return result;
		}

		public int Count
		{
			get
			{
				int result = 0;
				if (dt == null)
				{
					LoadData();
				}
				if (dt != null)
				{
					result = dt.Rows.Count;
				}
				return result;
			}
		}

		public decimal Total
		{
			get
			{
				decimal result = default(decimal);
				if (dt == null)
				{
					LoadData();
				}
				if (dt != null)
				{
					// Sums tt_units, and rows whose value fails to convert, such as DBNull, add
					// nothing. For example, units of 1.5, null and 2 total 3.5.
					foreach (DataRow dr in dt.Rows)
					{
						try
						{
							decimal newValue = Convert.ToDecimal(dr[totalColumn]);
							result += newValue;
						}
						catch
						{
						}

					}
				}
				return result;
			}
		}

		public bool StartTimeRequired
		{
			get
			{
				bool result = false;
				try
				{
					// A missing or non-boolean preference yields false.
					result = Convert.ToBoolean(CurrentUser.GetEmpprefOption((int)Interfaces.EmployeePreference.ShowStartTime));
				}
				catch
				{
					result = false;
				}
				return result;
			}
		}
	}
}
