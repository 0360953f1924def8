/*
 * Summarises one staff member's timesheet over a date range from the local database. It provides a
 * per-job and per-charge-account list of units, per-day totals split by chargeability and compared
 * with expected minimum times, and counts of rows with errors or pending approval. It also works
 * out the state code for the submit, recall and approve control. The constructor may sync the
 * selected timesheet and validate the time line entry before anything is read. The list and totals
 * tables load lazily and are cached per instance, so values reflect the database as it stood on
 * first use.
 */
#region "Imports"
using System;
using System.Data;
using System.Linq;
using static GarraLix.Services.Timesheets;
using GarraLix.Interfaces;

#endregion

namespace GarraLix.ViewModels
{
	public class JobTotalView
	{
		private DataTable dt = null;
		private DataTable dtTotals = null;
		private DataTable dtExpected = null;
		private DateTime startDate;
		private DateTime endDate;
		private int staffID;
		/// <summary>
		/// This is shared by all instances. A sync is considered only when the selected timesheet
		/// differs from the last one seen, or when validation has been reset to -1.
		/// </summary>
		private static int lastTimesheetIdLoaded = -2;

		/// <summary>
		/// ifnull makes a header without a status read as 0, which RTAButtonStatus treats as not
		/// submitted.
		/// </summary>
		private string headerStatus = "select ifnull(tsh_status,0) from PELNELINTimesheet where tsh_unique_ref = ? ";
		private string nonChargeLabel = "Non-Chg";
		/// <summary>
		/// Two halves are joined with UNION ALL, so the six parameters are staff, start and end,
		/// repeated. Type 24 rows are grouped by job and client. Type 4 rows are grouped by charge
		/// account, with the {0} label as client name and the account description as job name.
		/// Column 6 is the summed units that Total reads.
		/// </summary>
		private string dataT5 = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, sum(tt_units) as tt_units from PELNELINTimeTrans, PELNELINJobs, PELNELINClients where tt_StaffID = ?  and tt_status <> 20 and tt_date between ? and ? and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (24) group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 UNION ALL select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], sum(tt_units) as tt_units from PELNELINTimeTrans, PELNELINChargeAccs where tt_StaffID = ?  and tt_status <> 20 and tt_date between ? and ? and tt_ChargeTypeID in (4) and ChargeAcID = tt_ChargeAcID group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

		/// <summary>
		/// Units are summed per job and day. The inner join to PELNELINJobs drops any row whose
		/// tt_jobID has no job record, and column 3 holds the sum.
		/// </summary>
		private string totals = "select tt_jobID, tt_TSDay,  job_NonChargeable, sum(tt_units) as tt_units from PELNELINTimeTrans, PELNELINJobs where tt_StaffID = ?  and tt_status <> 20 and tt_date between ? and ? and job_jobID = tt_jobID and tt_ChargeTypeID in (4,24) group by tt_jobID, tt_TSDay,  job_NonChargeable ";

		/// <summary>
		/// Counts rows with a negative WIPID, or a positive WIPID changed offline with status below
		/// 3. GetRTAStatus treats any such row as blocking.
		/// </summary>
		private string rtaErrorCheck = "select count(*) from PELNELINTimeTrans where tt_StaffID = ?  and tt_status <> 20 and tt_date between ? and ? and tt_ChargeTypeID in (4,24) and (tt_WIPID < 0 or (tt_WIPID > 0 and tt_ModifiedOffline > 0 and tt_status < 3)) ";
		private string jobErrorCheckT4 = "select count(*) from PELNELINTimeTrans where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and tt_date between ? and ? and (tt_WIPID < 0 or (tt_WIPID > 0 and tt_ModifiedOffline > 0 and tt_status < 3)) and (tt_ChargeTypeID = 24 OR (tt_ChargeTypeID = 4 and tt_ChargeAcID = ?)) ";
		private string dayErrorCheckT4 = "select count(*) from PELNELINTimeTrans where tt_StaffID = ? and tt_status <> 20 and tt_TSDay = ? and tt_date between ? and ? and (tt_WIPID < 0 or (tt_WIPID > 0 and tt_ModifiedOffline > 0 and tt_status < 3)) and (tt_ChargeTypeID = 24 OR tt_ChargeTypeID = 4) ";
		/// <summary>
		/// Uses the same filters as jobErrorCheckT4 but counts rows whose approved flag is not 1,
		/// with null counting as not approved.
		/// </summary>
		private string jobNotApprovedCheckT4 = "select count(*) from PELNELINTimeTrans where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and tt_date between ? and ? and ifnull(tt_approved,0) <> 1 and (tt_ChargeTypeID = 24 OR (tt_ChargeTypeID = 4 and tt_ChargeAcID = ?)) ";

		private int totalColumn = 6;
		private int dtTotalsTotalColumn = 3;

		private bool useNonChargeFlagsForTotals;

		/// <summary>
		/// The last three members are aliases with the same underlying values. CalendarTime is
		/// therefore handled exactly as Minimum, ChargedTime as All and TargetTime as Difference.
		/// </summary>
		public enum TotalType
		{
			NonChargeable,
			Chargeable,
			Minimum,
			Difference,
			All,
			// The day view's names for the totals above.
			CalendarTime = Minimum,
			ChargedTime = All,
			TargetTime = Difference
		}

		public JobTotalView(int StaffID, DateTime StartDate, DateTime EndDate)
		{
			startDate = StartDate;
			endDate = EndDate;
			staffID = StaffID;
			// default to false, maintain backwards compat. If true, will use nonchargeable flags on jobs to calculate total chg vs total non-chg
			useNonChargeFlagsForTotals = Convert.ToBoolean(CurrentUser.CustomOption("OPTIONS", "USE_NCH_JOB_FLAGS_FOR_TOTALS", "false"));
			// Make sure we are synced
			if (CurrentUser.ConnectedOnline)
			{
				CurrentUser.TimesheetRefreshRequired = true;
				// TimesheetRefreshRequired is set whenever the user is online. TimesheetSync runs
				// only when there is no time line entry or the disable-sync-before-load preference
				// is true, and only once per timesheet change.
				if (lastTimesheetIdLoaded != CurrentUser.SelectedTimesheet || Services.Timesheets.lastTimesheetFullyValidated == -1)
				{
					lastTimesheetIdLoaded = CurrentUser.SelectedTimesheet;
					bool disableSyncBeforeLoad = Convert.ToBoolean(CurrentUser.GetEmpprefOption(Convert.ToInt32(Interfaces.EmployeePreference.DisableTimesheetSyncBeforeLoad)));
					// Do if moving from view to view
					if (Services.Timesheets.TimeLineEntry == null || disableSyncBeforeLoad)
					{
						CurrentUser.TimesheetSync(CurrentUser.SelectedTimesheet);
					}
				}
			}
			if (Services.Timesheets.TimeLineEntry != null)
			{

				// Perform validation...
				Services.Timesheets.TimeLineEntry.ValidateDataRow(null);
			}
			// A mapped caption replaces the default label. This must happen before LoadData
			// formats the label into dataT5.
			string captionText = PELNELINCaptions.MapCaption(nonChargeLabel);
			if (captionText != null)
			{
				nonChargeLabel = captionText;
			}
		}

		private void LoadData()
		{
			if (dt == null)
			{
				// Single quotes in the label are doubled so it stays a valid SQL string literal,
				// for example Client's becomes Client''s.
				DataSet ds = PELNELINLocalSQL.SelectDataSet(String.Format(dataT5, nonChargeLabel.Replace("'", "''")), new object[] {
					staffID,
					startDate,
					endDate,
					staffID,
					startDate,
					endDate
				});


				if (ds != null && ds.Tables.Count == 1)
				{
					dt = ds.Tables[0];
				}
			}
		}



		/// <summary>
		/// GetColumn and GetDataRow read dt directly, so Count or Total must have loaded it first.
		/// </summary>
		public object GetColumn(int Index, string Name)
		{
			object result = null;
			if (Index < dt.Rows.Count && dt.Columns.Contains(Name))
			{
				result = dt.Rows[Index][Name];
			}

			return result;
		}
		public object GetDataRow(int Index)
		{
			object result = null;
			if (Index < dt.Rows.Count)
			{
				result = dt.Rows[Index];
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
		public int DayCount
		{
			get
			{
				int result = 0;
				// Counts days inclusively by stepping from startDate. A start on a Monday at
				// midnight and an end on the following Sunday at midnight give 7, and an end
				// before the start gives 0.
				for (; startDate.AddDays(result) <= endDate; result++) { }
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



		public decimal TotalForPeriod(TotalType requiredTotalType)
		{
			// The current time becomes tsDay but selects nothing here. With filterByDay false, the
			// minimum branch resets the index and the row loop skips the day filter.
			return TotalTime(requiredTotalType, Services.Timesheets.GetLocalTimezoneTime(), false);
		}

		public decimal TotalForDay(TotalType requiredTotalType, DateTime Day)
		{
			return TotalTime(requiredTotalType, Day, true);
		}
		private decimal TotalTime(TotalType requiredTotalType, DateTime tsDay, bool filterByDay)
		{
			decimal result = default(decimal);

			// Every total, Minimum included, is 0 if the totals table failed to load. Difference
			// recurses as All minus Minimum, so it is negative when logged units fall short of the
			// expected time.
			if (dtTotals == null)
			{
				LoadTotalsData();
			}
            if (dtTotals != null)
            {
                // Required totals is minimum - hence get we hours from minimum times...
                if (requiredTotalType == TotalType.Minimum)
                {
                    if (dtExpected != null)
                    {
                        try
                        {
                            // dtExpected holds one row with one column per day from startDate, so
                            // a tsDay two days after startDate reads column 2. Any failure, such
                            // as a day past the last column or a DBNull, makes the whole result 0.
                            Int32 dayIndex = Convert.ToInt32(tsDay.Subtract(startDate).Days);
                            if (filterByDay)
                            {
                                result = Convert.ToDecimal(dtExpected.Rows[0][dayIndex]);
                            }
                            else
                            {
                                dayIndex = 0;
                                // Sums one column for each day in the range, matching DayCount.
                                while (startDate.AddDays(dayIndex) <= endDate)
                                {
                                    result += Convert.ToDecimal(dtExpected.Rows[0][dayIndex++]);
                                }
                            }
                        }
                        catch
                        {
                            result = default(decimal);
                        }
                    }
                }
                // Difference
                else if (requiredTotalType == TotalType.Difference)
                {
                    // Difference
                    result = TotalTime(TotalType.All, tsDay, filterByDay) - TotalTime(TotalType.Minimum, tsDay, filterByDay);
                }
                else
                {
                    // Loop for all...
                    foreach (DataRow dr in dtTotals.Rows)
                    {
                        // Rows whose fields fail to convert are skipped instead of ending the sum.
                        try
                        {
                            // Day filtering
                            if (filterByDay)
                            {

                                // Only the date parts are compared, so time of day is ignored.
                                if (Convert.ToDateTime(dr["tt_TSDay"]).Date != tsDay.Date)
                                {
                                    continue;
                                }
                            }
                            // account for a job being either chargeable or nonchargeable along with link of defined timesheet expenses to jobs not the tasks
                            if (Convert.ToInt32(dr["tt_JobID"]) == 0 || (Convert.ToInt32(dr["job_NonChargeable"]) == 1 && useNonChargeFlagsForTotals))
                            {
                                // Job 0, or a non-chargeable job when the option is on, counts as
                                // non-chargeable and is skipped for Chargeable. Every other row is
                                // skipped for NonChargeable, and All keeps both. For example, job
                                // 0 with 2 units and chargeable job 5 with 3 units give
                                // NonChargeable 2, Chargeable 3 and All 5.
                                if (requiredTotalType == TotalType.Chargeable)
                                {
                                    continue;
                                }
                            }
                            else if (requiredTotalType == TotalType.NonChargeable)
                            {
                                continue;
                            }
                            decimal newValue = Convert.ToDecimal(dr[dtTotalsTotalColumn]);
                            result += newValue;
                        }
                        catch
                        {
                        }
                    }
                }
            }


			return result;
		}

		private void LoadTotalsData()
		{
			// Loading is guarded by dtTotals alone, so if that query fails, both queries repeat on
			// the next call. dtExpected can stay null even when dtTotals loads.
			if (dtTotals == null)
			{
				DataSet ds;
				// Create dataset using the totals column to save time when trying to display totals repeatedly
				ds = PELNELINLocalSQL.SelectDataSet(totals, new object[] {
					staffID,
					startDate,
					endDate
				});

				if (ds != null && ds.Tables.Count == 1)
				{
					dtTotals = ds.Tables[0];
				}
				// Also gets the minimum hours applicable
				ds = CurrentUser.GetMinimumTimes(startDate, endDate);
				if (ds != null && ds.Tables.Count == 1)
				{
					dtExpected = ds.Tables[0];
				}
			}
		}

		public string SubmitTimesheet()
		{
			// Sends the period's expected minimum, not the logged units, as text with the action
			// name. The returned string comes straight from TimesheetApproval.
			return CurrentUser.TimesheetApproval("submit", Convert.ToString(TotalForPeriod(TotalType.Minimum)), "");
		}

		public string RecallTimesheet()
		{
			return CurrentUser.TimesheetApproval("recall", Convert.ToString(TotalForPeriod(TotalType.Minimum)), "");
		}
		public string ApproveTimesheet()
		{
			return CurrentUser.TimesheetApproval("approve", Convert.ToString(TotalForPeriod(TotalType.Minimum)), "");
		}


		public int JobErrorCount(object jobID, object chargeAcID)
		{
			int result = 0;
			try
			{
				int jid;
				try
				{
					// Ids that cannot be converted become 0. A null or DBNull id skips the query
					// entirely and leaves the count at 0.
					jid = Convert.ToInt32(jobID);
				}
				catch
				{
					jid = 0;
				}
				int caid;
				try
				{
					caid = Convert.ToInt32(chargeAcID);
				}
				catch
				{
					caid = 0;
				}

				if (jobID != null && jobID != DBNull.Value && chargeAcID != null && chargeAcID != DBNull.Value)
				{
					// Type 24 rows match on job alone, while type 4 rows also need the charge
					// account. A null job matches jid 0 through ifnull.
					result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(jobErrorCheckT4, new object[] {
						staffID,
						jid,
						startDate,
						endDate,
						caid
					}));
				}
			}
			catch
			{
				// A failing query reports 1, so the job shows an error instead of none.
				result = 1;
			}

			return result;
		}

		public bool JobApproveStatus(object jobID, object chargeAcID)
		{
			int result = 0;
			try
			{
				int jid;
				try
				{
					jid = Convert.ToInt32(jobID);
				}
				catch
				{
					jid = 0;
				}
				int caid;
				try
				{
					caid = Convert.ToInt32(chargeAcID);
				}
				catch
				{
					caid = 0;
				}

				if (jobID != null && jobID != DBNull.Value && chargeAcID != null && chargeAcID != DBNull.Value)
				{
					result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(jobNotApprovedCheckT4, new object[] {
						staffID,
						jid,
						startDate,
						endDate,
						caid
					}));
				}
			}
			catch
			{
				result = 1;
			}

			// True only when no unapproved row was found. A failed query sets 1 and so reports
			// false, while null ids skip the query and report true.
			return result == 0;
		}

		public int DayErrorCount(DateTime tsDay)
		{
			int result = 0;
			try
			{
				result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(dayErrorCheckT4, new object[] {
					staffID,
					tsDay,
					startDate,
					endDate
				}));
			}
			catch
			{
				// As in JobErrorCount, a failure counts as one error.
				result = 1;
			}

			return result;
		}


		public bool GetRTAStatus()
		{
			bool result = true;
			// The first check fails when logged time falls below the expected minimum. The error
			// query then runs only if that check passed.
			if (TotalForPeriod(TotalType.Difference) < 0)
			{
				result = false;
			}
			if (result && Convert.ToInt32(PELNELINLocalSQL.SelectScalar(rtaErrorCheck, new object[] {
				staffID,
				startDate,
				endDate
			})) > 0)
			{
				result = false;
			}
			return result;
		}

		public int RTAButtonStatus
		{
			get
			{
				// Returns 0 when CurrentUser.TSTSCapplies is false, and 16 once the last approval
				// date reaches the period end. A submitted header gives 5, or 13 with the approve
				// privilege (4 + 8 + 1). Otherwise the result is 2, or 3 when GetRTAStatus passes.
				int result = 0;
				if (CurrentUser.TSTSCapplies)
				{
					if (CurrentUser.TSLastApproved >= endDate)
					{
						result = 16;
					}
					else if (Convert.ToInt32(PELNELINLocalSQL.SelectScalar(headerStatus, new object[] {
						CurrentUser.SelectedTimesheet
					})) == 1)
					{
						// submitted
						result = 4;
						if (CurrentUser.PrivApproveCurrentTimesheet)
						{
							result += 8;
						}
						result++;
					}
					else
					{
						result = 2;
						if (GetRTAStatus())
						{
							result = 3;
						}
					}
				}
				return result;
			}
		}
	}
}
