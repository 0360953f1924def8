/*
 * Builds the timesheet periods for the current timesheet user and, with a local database, stores
 * one PELNELINTimesheet row for each period not yet held; it also reloads local master data and
 * preferences from the server and answers job, rate, task and minimum-time lookups from either the
 * server or the local tables. Most members share the instance state of the partial class:
 * currentTSStaffID, the timesheetUserDr and systemDetailsDr rows, the onlineOnly and
 * connectedOnline flags, and the cached userRatesDs and rateTable. LoadTimesheetPeriods takes the
 * start of its window from OldestHistoryPeriod and uses TimesheetPeriodsChanged to decide which
 * stored timesheets to drop. RefreshMasterData and RefreshEmpprefsData call UpdateZeroStageID
 * after their reloads, and RefreshMasterData clears the rate cache that LoadEmployeeRates and
 * GetValidRatesForJob read. Server queries that depend on replication switch the active connection
 * around the call and reset it afterwards.
 */
using System;
using System.Data;
using GarraLix.Database;
using GarraLix.Interfaces;

namespace GarraLix.Services
{
    /// <summary>
    /// keep ITimesheetUser interface clean by putting helper methods into the concretion
    /// </summary>
    public partial class PELNELINUser : ITimesheetUser
    {
        #region Interface Impl

        /// <summary>
        /// Loads the timesheet periods.
        /// </summary>
        /// <returns>The timesheet periods.</returns>
        public DataTable LoadTimesheetPeriods()
        {
            // Without a local database this stays null when the server gives no table with a
            // PeriodEnd column, and that null is what the caller receives.
            DataTable periodDt = null;
            // In the tblTSCPeriods branch this counts only the periods ending after
            // TSLastApproved; in the stepping branch it is reused as the loop counter.
            int periodCount = 0;
            #region Setup variables
            DateTime periodEndDate;
            DateTime tscProposedEndDate;

            DateTime rowPeriodEnd;
            // Set once a period reaching the leave date has been added (or the advance count is
            // met), so the loop stops after that row.
            bool endOfStaff = false;
            bool localDbExists = PELNELINGlobal.HasLocalDatabase();
            #endregion

            #region If no local DB
            if (!localDbExists)
            {
                // With no local database the server procedure builds the periods itself, and
                // nothing is written locally.
                DataSet periodDs = PELNELINServerSQL.SelectDataSet("tsp_PELNELINTimesheetPeriods ?@StaffID@?@LoginStaffID@", currentTSStaffID, currentLoginStaffID);
                if (periodDs != null && periodDs.Tables.Count > 0 && periodDs.Tables[0].Columns.Contains("PeriodEnd"))
                {
                    periodDt = periodDs.Tables[0];
                }
            }
            #endregion

            #region If local DB
            else
            {
                try
                {
                    #region Reset changed periods
                    // When the period type or day has changed since the last login, every stored
                    // timesheet for the user is removed so the periods are rebuilt on the new
                    // pattern. Otherwise, under TSC, only the periods ending after the last
                    // approved one are removed, and the approved ones are kept.
                    if (TimesheetPeriodsChanged())
                    {
                        PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimesheet where tsh_emp_no = ?", currentTSStaffID);
                    }
                    else
                    {
                        if (TSTSCapplies)
                        {
                            PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimesheet where tsh_emp_no = ? and tsh_period_end > ?", currentTSStaffID, TSLastApproved);
                        }
                    }
                    #endregion

                    if (periodDt == null)
                    {
                        // periodEnd is unique, so a second row with the same end throws a
                        // ConstraintException. The outer catch then ends the build, and only the
                        // rows added so far are stored and returned.
                        periodDt = new DataTable("timesheetPeriods");
                        periodDt.Columns.Add("periodStart", typeof(DateTime)).AllowDBNull = false;
                        var col = periodDt.Columns.Add("periodEnd", typeof(DateTime));
                        col.AllowDBNull = false;
                        col.Unique = true;
                    }
                    else
                    {
                        periodDt.Clear();
                    }

                    // Without TSC the periods are fixed seven-day blocks, running from the week
                    // holding OldestHistoryPeriod until SystemAdvancePeriod weeks past today.
                    if (!TSTSCapplies)
                    {
                        tscProposedEndDate = OldestHistoryPeriod;
                        periodEndDate = DateTime.Now.AddDays(SystemAdvancePeriod * 7);

                        int startOfWeek = SystemPeriodDay;
                        // Here the day follows DayOfWeek, 0 to 6 with 0 as Sunday, and any value
                        // out of range is treated as Sunday. The loop below steps the start back
                        // to that weekday: with a day of 1, a Wednesday goes back two days to the
                        // Monday.
                        if (startOfWeek < 0 || startOfWeek > 6) startOfWeek = 0; 

                        while (Convert.ToInt32((int)tscProposedEndDate.DayOfWeek) != startOfWeek) tscProposedEndDate = tscProposedEndDate.AddDays(-1);

                        // Each row runs from the start to start plus 6, for example Monday to
                        // Sunday, and the next row starts the following day, so the periods leave
                        // no gaps.
                        while (tscProposedEndDate <= periodEndDate)
                        {
                            rowPeriodEnd = tscProposedEndDate.AddDays(6);

                            // Periods that end before the user's start date are skipped, and the
                            // start moves on to the day after that period.
                            if (timesheetUserDr["StartDate"] != DBNull.Value && Convert.ToDateTime(timesheetUserDr["StartDate"]) > rowPeriodEnd)
                            {
                                tscProposedEndDate = rowPeriodEnd.AddDays(1); // row End date should equal Start date of next iteration
                                continue;
                            }

                            // A leave date counts only when it is later than 1 Jan 1801. A leave
                            // date inside this period cuts the period short at that date, and it
                            // becomes the last row.
                            if (timesheetUserDr["LeaveDate"] != DBNull.Value && Convert.ToDateTime(timesheetUserDr["LeaveDate"]) > DateTime.Parse("01-JAN-1801") && Convert.ToDateTime(timesheetUserDr["LeaveDate"]) <= rowPeriodEnd)
                            {
                                rowPeriodEnd = Convert.ToDateTime(timesheetUserDr["LeaveDate"]);
                                endOfStaff = true;
                            }

                            periodDt.Rows.Add(tscProposedEndDate, rowPeriodEnd);
                            if (endOfStaff)
                                break;

                            tscProposedEndDate = rowPeriodEnd.AddDays(1);
                        }
                    }

                    else
                    {
                        // Under TSC the first proposed start is the day after the last approved
                        // period. It is replaced when past periods are found below.
                        tscProposedEndDate = TSLastApproved.AddDays(1);

                        string selectSql = null;
                        // Past period ends are read from tblWip rows of charge types 4 and 24,
                        // grouped by date in ascending order, together with their earliest TSDay
                        // as FirstDate. For period type 6 the procedure supplies them instead,
                        // unless the EnableOldTSCPeriodSelect preference turns the tblWip query
                        // back on.
                        if ((SystemPeriodID != 6) || Convert.ToBoolean(GetEmpprefOption((int)EmployeePreference.EnableOldTSCPeriodSelect)))
                        {
                            selectSql = "select distinct [Date],min(ISNULL(TSDay,[Date])) as FirstDate from tblWip where StaffId = ? and ChargeTypeID in (4,24) and [Date] between ? and ? group by [Date] order by [Date] ASC";
                        }
                        else
                        {
                            // Here we call a procedure to get the possible TSC dates
                            selectSql = "tsp_PELNELINPeriods ?@StaffID@?@StartDate@?@EndDate@";
                        }

                        // The search window runs from 35 days before OldestHistoryPeriod up to
                        // TSLastApproved, so it can hold the period that straddles the oldest
                        // history date.
                        var tsDs = PELNELINServerSQL.SelectDataSet(selectSql, currentTSStaffID, OldestHistoryPeriod.AddDays(-35), TSLastApproved);

                        // Rows are used only when exactly one table comes back and it is not
                        // empty; otherwise the start stays at the day after the last approved
                        // period.
                        if (tsDs.Tables.Count == 1 && tsDs.Tables[0].Rows.Count > 0)
                        {
                            var first = true;

                            foreach (DataRow? tsRow in tsDs.Tables[0].Rows)
                            {
                                rowPeriodEnd = Convert.ToDateTime(tsRow[0]);

                                if (first)
                                {
                                    // When several past ends are found and the first of them lies
                                    // before TSLastApproved, the stored timesheet for the last
                                    // approved period is dropped. It is then inserted again by the
                                    // loop at the end if it is among the rows built here.
                                    if ((tsDs.Tables[0].Rows.Count > 1) && (rowPeriodEnd < TSLastApproved))
                                    {
                                        PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimesheet where tsh_emp_no = ? and tsh_period_end = ?", currentTSStaffID, TSLastApproved);
                                    }

                                    // The start of the first kept period is derived from its end
                                    // according to the period type. For example, a weekly end on a
                                    // Sunday gives the Monday six days earlier, and a monthly end
                                    // on the 31st subtracts 30 days to reach the 1st.
                                    if (rowPeriodEnd >= OldestHistoryPeriod)
                                    {
                                        // FirstDate is the fallback start. It is kept when the
                                        // period type matches no case or when the lookup below
                                        // throws.
                                        tscProposedEndDate = Convert.ToDateTime(tsRow[1]); // store row end date
                                        try
                                        {
                                            switch (SystemPeriodID)
                                            {
                                                case 1:
                                                    tscProposedEndDate = rowPeriodEnd; // daily
                                                    break;
                                                case 2:
                                                    tscProposedEndDate = rowPeriodEnd.AddDays(-6); // weekly
                                                    break;
                                                case 3:
                                                    tscProposedEndDate = rowPeriodEnd.AddDays(-13); // two-weekly
                                                    break;
                                                case 4:
                                                    tscProposedEndDate = rowPeriodEnd.AddDays(-27); // four-weekly
                                                    break;
                                                case 5:
                                                    tscProposedEndDate = rowPeriodEnd.AddDays(-(rowPeriodEnd.Day - 1)); // monthly
                                                    break;
                                                case 6:
                                                    // With replication, the tblTSCPeriods lookup runs on
                                                    // another server connection, which is reset straight
                                                    // after the call.
                                                    if (PELNELINGlobal.UsingReplication())
                                                    {
                                                        PELNELINGlobal.SetActiveServerConnection(1);
                                                    }

                                                    // For type 6 the period starts the day after the
                                                    // latest tblTSCPeriods date that lies before this
                                                    // end.
                                                    object obj = PELNELINServerSQL.SelectScalar("select max([Date]) from tblTSCPeriods WHERE [Date] < ?", rowPeriodEnd);

                                                    if (PELNELINGlobal.UsingReplication())
                                                    {
                                                        PELNELINGlobal.ResetActiveServerConnection();
                                                    }

                                                    if (obj != null)
                                                    {
                                                        tscProposedEndDate = Convert.ToDateTime(obj);
                                                        tscProposedEndDate = tscProposedEndDate.AddDays(1);
                                                    }
                                                    else
                                                    {
                                                        tscProposedEndDate = Convert.ToDateTime(tsRow[1]);
                                                    }
                                                    break;
                                            }
                                        }
                                        catch // otherwise quietly continue with start date of prev period as end date
                                        {
                                        }

                                        // The first period never starts earlier than
                                        // OldestHistoryPeriod.
                                        if (tscProposedEndDate < OldestHistoryPeriod)
                                        {
                                            tscProposedEndDate = OldestHistoryPeriod;
                                        }
                                    }
                                    first = false; // only do this for the first(latest) one
                                }

                                // Ends before OldestHistoryPeriod are not stored, but the next
                                // start still moves on, so every following row begins the day
                                // after the previous end.
                                if (rowPeriodEnd >= OldestHistoryPeriod)
                                    periodDt.Rows.Add(tscProposedEndDate, rowPeriodEnd);
                                tscProposedEndDate = rowPeriodEnd.AddDays(1);
                            }
                        }

                        // For type 6 the future periods come from tblTSCPeriods: the next
                        // SystemAdvancePeriod + 1 dates on or after the proposed start. The count
                        // is written into the SQL text as an integer.
                        if (SystemPeriodID == 6)
                        {
                            if (PELNELINGlobal.UsingReplication())
                            {
                                PELNELINGlobal.SetActiveServerConnection(1);
                            }

                            tsDs = PELNELINServerSQL.SelectDataSet("select Top (" + Convert.ToString(SystemAdvancePeriod + 1) + ") [Date] from tblTSCPeriods WHERE [Date] >= ? order by [Date] ASC", tscProposedEndDate);

                            if (PELNELINGlobal.UsingReplication())
                            {
                                PELNELINGlobal.ResetActiveServerConnection();
                            }

                            if (tsDs.Tables.Count == 1)
                            {
                                foreach (DataRow? tsRow in tsDs.Tables[0].Rows)
                                {
                                    rowPeriodEnd = Convert.ToDateTime(tsRow[0]);
                                    // Dates before the proposed start are passed over, but the
                                    // start still moves to the day after each of them.
                                    if (rowPeriodEnd >= tscProposedEndDate)
                                    {
                                        // Periods ending before the user's start date are skipped.
                                        if (timesheetUserDr["StartDate"] != DBNull.Value && Convert.ToDateTime(timesheetUserDr["StartDate"]) > rowPeriodEnd)
                                        {
                                            tscProposedEndDate = rowPeriodEnd.AddDays(1); // row End date should equal Start date of next iteration
                                            continue;
                                        }

                                        // Unlike the other loops, this one keeps the full period
                                        // when the leave date falls inside it; it only makes that
                                        // period the last one.
                                        if (timesheetUserDr["LeaveDate"] != DBNull.Value && Convert.ToDateTime(timesheetUserDr["LeaveDate"]) > DateTime.Parse("01-JAN-1801") && Convert.ToDateTime(timesheetUserDr["LeaveDate"]) <= rowPeriodEnd)
                                        {
                                            endOfStaff = true;
                                        }

                                        periodDt.Rows.Add(tscProposedEndDate, rowPeriodEnd);
                                        // Only periods after the last approved one count toward
                                        // the advance limit. With SystemAdvancePeriod 2, three
                                        // dates are fetched and the loop stops once two new
                                        // periods have been added.
                                        if (rowPeriodEnd > TSLastApproved)
                                        {
                                            periodCount += 1;
                                        }

                                        if (periodCount >= SystemAdvancePeriod)
                                        {
                                            endOfStaff = true;
                                        }

                                        if (endOfStaff)
                                            break;
                                    }
                                    // The next period starts the day after this end, which keeps
                                    // the rows contiguous.
                                    tscProposedEndDate = rowPeriodEnd.AddDays(1);
                                }
                            }
                        }
                        else
                        {
                            // Other period types step forward from TSLastApproved
                            // SystemAdvancePeriod times. The first start is whatever the
                            // past-period loop left: the day after its last end, or the day after
                            // TSLastApproved.
                            rowPeriodEnd = TSLastApproved;

                            for (periodCount = 1; periodCount <= SystemAdvancePeriod; periodCount++)
                            {
                                switch (SystemPeriodID)
                                {
                                    case 1:
                                        rowPeriodEnd = rowPeriodEnd.AddDays(1);
                                        break;
                                    case 2:
                                        rowPeriodEnd = rowPeriodEnd.AddDays(7);
                                        break;
                                    case 3:
                                        rowPeriodEnd = rowPeriodEnd.AddDays(14);
                                        break;
                                    case 4:
                                        rowPeriodEnd = rowPeriodEnd.AddDays(28);
                                        break;
                                    case 5:
                                        // Monthly: an end on the last day of a month first moves
                                        // into the next month, then walks to that month's last
                                        // day. A last day of January therefore becomes the last
                                        // day of February, and the 15th of a month becomes the
                                        // last day of the same month.
                                        if (rowPeriodEnd.Month != rowPeriodEnd.AddDays(1).Month) rowPeriodEnd = rowPeriodEnd.AddDays(1);
                                        while (rowPeriodEnd.Month == rowPeriodEnd.AddDays(1).Month) rowPeriodEnd = rowPeriodEnd.AddDays(1);
                                        break;
                                }
                                // Weekly to four-weekly periods are lined up once, on the first
                                // step. The end date is moved back until DayOfWeek + 1 equals
                                // SystemPeriodDay, so here the day is numbered 1..7; a day of 0
                                // (not set) leaves the end where it is.
                                if (periodCount == 1 && SystemPeriodDay > 0 && SystemPeriodID >= 2 && SystemPeriodID <= 4 && SystemPeriodDay != Convert.ToInt32((int)rowPeriodEnd.DayOfWeek) + 1)
                                {
                                    // this is where the added alighment to work in conjunction with weekly and multi weekly periods
                                    while (SystemPeriodDay != Convert.ToInt32((int)rowPeriodEnd.DayOfWeek) + 1)
                                    {
                                        // For example, a weekly step that lands on a Sunday
                                        // (DayOfWeek 0, so 1 in this count) with a period day of 6
                                        // walks back two days to the Friday (5 + 1). Only the
                                        // first period is moved this way; later steps keep the new
                                        // weekday.
                                        rowPeriodEnd = rowPeriodEnd.AddDays(-1);
                                    }
                                }

                                // Periods ending before the user's start date are skipped, and the
                                // counter still advances.
                                if (timesheetUserDr["StartDate"] != DBNull.Value && Convert.ToDateTime(timesheetUserDr["StartDate"]) > rowPeriodEnd)
                                {
                                    tscProposedEndDate = rowPeriodEnd.AddDays(1); // row End date should equal Start date of next iteration
                                    continue;
                                }

                                // A leave date inside the period shortens it to that date and
                                // stops the loop after the row is added.
                                if (timesheetUserDr["LeaveDate"] != DBNull.Value && Convert.ToDateTime(timesheetUserDr["LeaveDate"]) > DateTime.Parse("01-JAN-1801") && Convert.ToDateTime(timesheetUserDr["LeaveDate"]) <= rowPeriodEnd)
                                {
                                    rowPeriodEnd = Convert.ToDateTime(timesheetUserDr["LeaveDate"]);
                                    endOfStaff = true;
                                }
                                // periodStart is the day after the previous end, so a first period
                                // moved back by the weekday step can be shorter than a full
                                // period.
                                periodDt.Rows.Add(tscProposedEndDate, rowPeriodEnd);
                                if (endOfStaff)
                                    break;
                                // The next start is the day after this end.
                                tscProposedEndDate = rowPeriodEnd.AddDays(1);
                            }
                        }
                    }
                }
                catch { }

                // This runs even when the build above threw. It drops stored timesheets that start
                // more than 35 days before the oldest history date, the same margin used by the
                // past-period query.
                PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimesheet where tsh_emp_no = ? and tsh_period_start < ?", currentTSStaffID, OldestHistoryPeriod.AddDays(-35));

                if (timesheetUserDr["LeaveDate"] != DBNull.Value && Convert.ToDateTime(timesheetUserDr["LeaveDate"]) > DateTime.Parse("01-JAN-1801"))
                {
                    // Timesheets starting after a set leave date are dropped as well.
                    PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimesheet where tsh_emp_no = ? and tsh_period_start > ?", currentTSStaffID, Convert.ToDateTime(timesheetUserDr["LeaveDate"]));
                }

                // Period numbers and references continue from the highest values in the whole
                // local table, across every user, not only the current one.
                int periodNo = 1;
                int uniqueRef = (currentTSStaffID * 1000);

                if (Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimesheet")) > 0)
                {
                    periodNo = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select max(tsh_period_no) from PELNELINTimesheet")) + 1;
                    uniqueRef = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select max(tsh_unique_ref) from PELNELINTimesheet")) + 1;
                }

                foreach (DataRow? periodRow in periodDt.Rows)
                {
                    // With daily timesheets every row covers a single day, so the start is set
                    // equal to the end.
                    if (HasDailyTimesheets)
                    {
                        periodRow[0] = periodRow[1];
                    }
                    // Only periods not already stored with the same start and end are inserted.
                    // Existing timesheets, and any entries they hold, are left as they are.
                    if (Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimesheet where tsh_emp_no = ? and tsh_period_start = ? and tsh_period_end = ?", currentTSStaffID, periodRow[0], periodRow[1])) == 0)
                    {
                        if (timesheetUserDr["LeaveDate"] != DBNull.Value && Convert.ToDateTime(timesheetUserDr["LeaveDate"]) > DateTime.Parse("01-JAN-1801") && Convert.ToDateTime(timesheetUserDr["LeaveDate"]) < Convert.ToDateTime(periodRow[0]))
                        {
                            // Periods that start after the leave date are never inserted.
                            continue; // don't add stuff after leave date (timesheet loaded if leave date is in an edited weekly-sat-fri-post TS)
                        }

                        // The reference is built from the end date as two-digit year × 10,000,000
                        // + day of year × 10,000 + staff ID. A year ending in 24, day of year 14
                        // and staff 25 give 240,000,000 + 140,000 + 25 = 240,140,025.
                        uniqueRef = (Convert.ToDateTime(periodRow[1]).Year % 100 * 10000000) + (Convert.ToDateTime(periodRow[1]).DayOfYear * 10000) + currentTSStaffID;

                        // A stored row that already has this reference is removed first, so the
                        // insert below does not meet it.
                        if (Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimesheet where tsh_unique_ref = ?", uniqueRef)) == 1)
                        {
                            PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimesheet where tsh_unique_ref = ?", uniqueRef);
                        }

                        // Group, category, status, batch and both times start at 0. The
                        // post-increments pass the current reference and period number and then
                        // raise them for the next insert.
                        if (PELNELINLocalSQL.ExecuteNonQuery("insert into PELNELINTimesheet (tsh_unique_ref,tsh_emp_no,tsh_group_dept,tsh_group_no,tsh_period_no,tsh_staff_cat,tsh_period_start,tsh_period_end,tsh_status,tsh_next_batch,tsh_minimum_time,tsh_entered_time) values (?,?,?,?,?,?,?,?,?,?,?,?)",
                            uniqueRef++, currentTSStaffID, 0, 0, periodNo++, 0, periodRow[0], periodRow[1], 0, 0, 0, 0) > 0)
                        {
                            // extraTSLoaded is set when a newly inserted timesheet ends before the
                            // last approved period.
                            if (Convert.ToDateTime(periodRow[1]) < TSLastApproved)
                            {
                                extraTSLoaded = true;
                            }
                        }
                    }
                }
            }
            #endregion
            return periodDt;
        }
        /// <summary>
        /// The start of the history kept on the device: the number of past timesheets in
        /// preference 179 (4 when it is not a number), counted back in whole periods from the last
        /// approved period under TSC, or from today.
        /// </summary>
        public DateTime OldestHistoryPeriod
        {
            // Example: with the preference unset (4 periods), weekly periods and no TSC, the
            // result is 28 days before today. Period type 2, type 6 and any unlisted type fall to
            // the seven-day default.
            get
            {
                int historyPeriods;
                if (!int.TryParse(GetEmpprefOption(179), out historyPeriods))
                {
                    historyPeriods = 4;
                }
                // Under TSC the count runs from the last approved period, not from today.
                DateTime basis = TSTSCapplies ? TSLastApproved.Date : DateTime.Now.Date;
                switch (SystemPeriodID)
                {
                    case 1:
                        return basis.AddDays(-historyPeriods);
                    case 3:
                        return basis.AddDays(-14 * historyPeriods);
                    case 4:
                        return basis.AddDays(-28 * historyPeriods);
                    case 5:
                        return basis.AddMonths(-historyPeriods);
                    default:
                        return basis.AddDays(-7 * historyPeriods);
                }
            }
        }

        /// <summary>
        /// The end of the latest timesheet period held for the timesheet user, or today when none
        /// is held.
        /// </summary>
        public DateTime LatestHistoryPeriod
        {
            get
            {
                object latest;
                // Users without a local database read the server's table; all others read the
                // local one.
                if (onlineOnly)
                    latest = PELNELINServerSQL.SelectScalar("select max(tsh_period_end) from tblPELNELINTimesheet where tsh_emp_no = ?", currentTSStaffID);
                else
                    latest = PELNELINLocalSQL.SelectScalar("select max(tsh_period_end) from PELNELINTimesheet where tsh_emp_no = ?", currentTSStaffID);
                // When no timesheet is held, max() gives no value, and today's date is returned.
                if (latest == null || latest == DBNull.Value)
                {
                    return DateTime.Now.Date;
                }
                return Convert.ToDateTime(latest).Date;
            }
        }

        /// <summary>
        /// True when the period settings (period type or day) differ from those kept in the local
        /// database at the last login.
        /// </summary>
        private bool TimesheetPeriodsChanged()
        {
            // The values stored at the last login are read from the first row of PELNELINSystem.
            DataSet ds = PELNELINLocalSQL.SelectDataSet("select PeriodID, PeriodDay from PELNELINSystem");
            if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
            {
                // The stored PeriodDay is compared with systemDetailsDr["PeriodDay"] directly, not
                // with SystemPeriodDay.
                return Convert.ToInt32(ds.Tables[0].Rows[0]["PeriodID"]) != SystemPeriodID || Convert.ToInt32(ds.Tables[0].Rows[0]["PeriodDay"]) != Convert.ToInt32(systemDetailsDr["PeriodDay"]);
            }
            // With no stored row, nothing counts as changed, so no timesheets are reset.
            return false;
        }

        /// <summary>
        /// Without a local database the server keeps the user's data; this asks it to take in
        /// the current master data for the timesheet user before the preferences are refreshed.
        /// </summary>
        private void ProcessNoLocalDBImport()
        {
            // Offline this does nothing. The server procedure is called with the "import" option
            // for the timesheet user, office and login user.
            if (connectedOnline)
            {
                PELNELINServerSQL.ExecuteNonQuery("tsp_PELNELINRefreshLocalData ?@StaffID@?@Office@?@Option@?@LoginStaffID@", currentTSStaffID, OfficeNumber, "import", currentLoginStaffID);
            }
        }

        /// <summary>
        /// Stage 0 (no stage) is kept in the local stage table with the description from the
        /// StageDecriptionForZeroID preference.
        /// </summary>
        private void UpdateZeroStageID()
        {
            // An empty preference leaves the stage table untouched.
            string description = GetEmpprefOption((int)EmployeePreference.StageDecriptionForZeroID);
            if (!onlineOnly && !string.IsNullOrEmpty(description))
            {
                // The update is tried first, and the insert runs only when no row was updated.
                // This leaves a stage 0 row whether or not the reloaded table held one.
                if (PELNELINLocalSQL.ExecuteNonQuery("update PELNELINStage set Description = ? where StageID = 0", description) == 0)
                {
                    PELNELINLocalSQL.ExecuteNonQuery("insert into PELNELINStage (StageID, JobID, Description) values (?,?,?)", 0, 0, description);
                }
            }
        }

        /// <summary>
        /// Reloads the local master data tables from the server (tsp_PELNELINLoadMasterData gives
        /// the rows of the local table it is named after). On startup (onStartup true) this runs
        /// only when it has never run for the timesheet user or the RefreshMasterDataOnLoad
        /// preference is on. "NewAllClientsAndJobs" also reloads the clients and jobs and the
        /// user's client and job history. A table the server gives no answer for is left as it
        /// is.
        /// </summary>
        public void RefreshMasterData(bool onStartup, string refreshOption)
        {
            // This is skipped when offline or when there is no local database to fill.
            if (!connectedOnline || onlineOnly)
            {
                return;
            }
            // A PELNELINRefresh row with the key MasterData marks an earlier load for this user.
            // On startup that row is enough to skip the reload, unless the preference asks for one
            // on every load.
            if (onStartup
                && Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINRefresh where StaffID = ? and [Key] = ?", currentTSStaffID, "MasterData")) > 0
                && !Convert.ToBoolean(GetEmpprefOption((int)EmployeePreference.RefreshMasterDataOnLoad)))
            {
                return;
            }

            // The tables are reloaded in this order, one server call each.
            System.Collections.Generic.List<string> tables = new System.Collections.Generic.List<string> {
                "PELNELINChargeAccs", "PELNELINChargeAcJobType", "PELNELINPartner", "PELNELINManager", "PELNELINSupervisor",
                "PELNELINStage", "PELNELINState", "PELNELINJobState", "PELNELINNominalAccs", "PELNELINAuthority", "PELNELINUserRates",
                "PELNELINPublicHolidays", "PELNELINLoginRestrictions" };
            // The expense tables are added only when expenses are enabled.
            if (ExpensesEnabled)
            {
                tables.AddRange(new string[] {
                    "PELNELINExpenses", "PELNELINCurrency", "PELNELINCountries", "PELNELINCountryCurrencies", "PELNELINExpensesVAT",
                    "ASTVAT", "PELNELINProvince", "PELNELINExpensesRejectionReasons", "PELNELINExpensesVATDeductible",
                    "PELNELINExpensesRecaptureRate", "ASTVATRates", "ASTGLCodes", "PELNELINExpensesStatuses", "PELNELINExpenseLvl",
                    "PELNELINExpensePerDiem", "PELNELINExpenseAnalysis", "PELNELINExpenseAnalysisItem", "ASTGLDimension" });
            }
            // Clients, jobs and the history tables are reloaded only for this option. They come
            // last, after the tables they refer to are already gone.
            if (refreshOption == "NewAllClientsAndJobs")
            {
                tables.AddRange(new string[] { "PELNELINClients", "PELNELINJobs", "PELNELINClientHistory", "PELNELINJobHistory" });
            }

            try
            {
                // All deletes and inserts run in one local transaction, which is ended in the
                // finally block on both success and failure.
                PmsSqliteDB.UserSqliteBeginTransaction();
                // The history rows refer to the clients and jobs deleted before them: the keys are checked at the commit.
                PELNELINLocalSQL.ExecuteNonQuery("pragma defer_foreign_keys = on");
                foreach (string table in tables)
                {
                    // The procedure takes the name of the local table and returns rows in that
                    // table's shape.
                    DataSet ds = PELNELINServerSQL.SelectDataSet("tsp_PELNELINLoadMasterData ?@PELNELINTable@?@StaffID@", table, currentTSStaffID);
                    if (ds != null && ds.Tables.Count == 1)
                    {
                        // The old rows are deleted only after the server has answered with one
                        // table, so a failed call keeps the previous data.
                        PELNELINLocalSQL.ExecuteNonQuery("delete from " + table);
                        SaveLocalRows(table, ds.Tables[0]);
                    }
                }
                // The timestamp is stored as text, and insert or replace keeps a single MasterData
                // row per user, which the startup check above looks for.
                PELNELINLocalSQL.ExecuteNonQuery("insert or replace into PELNELINRefresh (StaffID, [Key], RefreshedTimeStamp) values (?,?,?)", currentTSStaffID, "MasterData", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch { }
            finally
            {
                PmsSqliteDB.UserSqliteEndTransaction(false);
            }

            // Cached rows read from the reloaded tables are read again when next needed.
            userRatesDs = null;
            expensesStatusesDS = null;
            expensesRejectReasonsDS = null;
            e2LoginStaffID = -1;
            // The reload may have replaced PELNELINStage without a stage 0 row, so the stage 0
            // description is written again.
            UpdateZeroStageID();
        }

        /// <summary>
        /// Adds clients and jobs found on the server to the local tables and to the timesheet
        /// user's history of the given type ("H"). With "SINGLE" as jobIDs the client is added with
        /// all of its jobs; otherwise the given job is added with its client.
        /// </summary>
        public void AddHistoryPortfolioData(string clientIDs, string jobIDs, string historyType)
        {
            // Offline, or without a local database, nothing is added.
            if (!connectedOnline || onlineOnly)
            {
                return;
            }
            // Table 0 holds the clients and table 1 the jobs, shaped like the local tables.
            DataSet ds = PELNELINServerSQL.SelectDataSet("tsp_PELNELINPortfolioData ?@StaffID@?@ClientIDs@?@JobIDs@", currentTSStaffID, clientIDs, jobIDs);
            // Rows are stored only when the server returns exactly two tables.
            if (ds != null && ds.Tables.Count == 2)
            {
                SaveLocalRows("PELNELINClients", ds.Tables[0]);
                SaveLocalRows("PELNELINJobs", ds.Tables[1]);
                foreach (DataRow client in ds.Tables[0].Rows)
                {
                    // Each client gets a history row of the given type. Insert or replace lets a
                    // repeated call overwrite a row that the table's keys already hold, instead of
                    // failing.
                    PELNELINLocalSQL.ExecuteNonQuery("insert or replace into PELNELINClientHistory (ch_StaffID, ch_OfficeID, ch_ClientID, ch_Type) values (?,?,?,?)", currentTSStaffID, client["cl_OfficeID"], client["cl_ClientID"], historyType);
                }
                foreach (DataRow job in ds.Tables[1].Rows)
                {
                    // New job history rows have jh_UseJSR 0, so GetValidRatesForJob leaves out
                    // rate 7 for these jobs until that flag is set.
                    PELNELINLocalSQL.ExecuteNonQuery("insert or replace into PELNELINJobHistory (jh_StaffID, jh_OfficeID, jh_JobID, jh_Type, jh_UseJSR) values (?,?,?,?,?)", currentTSStaffID, job["job_OfficeID"], job["job_JobID"], historyType, 0);
                }
            }
        }

        /// <summary>
        /// The client of a job in the local jobs table, or "" when the job is not held.
        /// </summary>
        public string GetJobClient(string jobID)
        {
            // Convert.ToString turns a missing row (null) or a DBNull value into "".
            return Convert.ToString(PELNELINLocalSQL.SelectScalar("select job_ClientID from PELNELINJobs where job_JobID = ?", jobID));
        }

        /// <summary>
        /// The job's default state, or "" when it has none or job default states are turned off
        /// by the DisableJobDefaultState preference.
        /// </summary>
        public string GetJobDefaultState(string jobID, bool LocalAccess)
        {
            // When the preference disables default states, no lookup is made.
            if (Convert.ToBoolean(GetEmpprefOption((int)EmployeePreference.DisableJobDefaultState)))
            {
                return "";
            }
            object state;
            // The server's job table is used when connected and local access is not requested;
            // otherwise the local copy is read.
            if (ConnectedOnline && !LocalAccess)
            {
                state = PELNELINServerSQL.SelectScalar("select DefaultStateID from tblJob where JobID = ?", jobID);
            }
            else
            {
                state = PELNELINLocalSQL.SelectScalar("select job_DefaultStateID from PELNELINJobs where job_JobID = ?", jobID);
            }
            // A state of 0 is treated the same as no state.
            if (state == null || state == DBNull.Value || Convert.ToInt32(state) == 0)
            {
                return "";
            }
            return Convert.ToString(state);
        }

        /// <summary>
        /// With defaultChargeAccount true, the job's default charge account. Otherwise the rate
        /// (1..7) for time on the job and charge account: the account's rate where it overrides
        /// the job's, else the job's default rate, else the account's, else rate 1.
        /// </summary>
        public int GetChargeRate(int jobID, int chargeAcID, bool defaultChargeAccount)
        {
            // Example: an account with rate 3 and OverrideJobRate set gives 3. Without the
            // override, a job rate of 5 gives 5. A job rate of 0 with account rate 3 gives 3. If
            // all of these are 0 or missing, the result is 1.
            DataSet job = PELNELINLocalSQL.SelectDataSet("select job_DefaultRate, job_DefaultChargeAcID from PELNELINJobs where job_JobID = ?", jobID);
            bool jobFound = job != null && job.Tables.Count == 1 && job.Tables[0].Rows.Count > 0;
            if (defaultChargeAccount)
            {
                // A job not held locally gives charge account 0.
                return jobFound ? Convert.ToInt32(job.Tables[0].Rows[0]["job_DefaultChargeAcID"]) : 0;
            }

            int chargeAcRate = 0;
            bool overrideJobRate = false;
            // ifnull turns an unset rate or override flag into 0, so such accounts fall through to
            // the job's rate.
            DataSet chargeAc = PELNELINLocalSQL.SelectDataSet("select ifnull(DefaultRate,0) as DefaultRate, ifnull(OverrideJobRate,0) as OverrideJobRate from PELNELINChargeAccs where ChargeAcID = ?", chargeAcID);
            if (chargeAc != null && chargeAc.Tables.Count == 1 && chargeAc.Tables[0].Rows.Count > 0)
            {
                chargeAcRate = Convert.ToInt32(chargeAc.Tables[0].Rows[0]["DefaultRate"]);
                overrideJobRate = Convert.ToInt32(chargeAc.Tables[0].Rows[0]["OverrideJobRate"]) != 0;
            }
            if (overrideJobRate && chargeAcRate > 0)
            {
                return chargeAcRate;
            }
            if (jobFound && Convert.ToInt32(job.Tables[0].Rows[0]["job_DefaultRate"]) > 0)
            {
                return Convert.ToInt32(job.Tables[0].Rows[0]["job_DefaultRate"]);
            }
            if (chargeAcRate > 0)
            {
                return chargeAcRate;
            }
            return 1;
        }

        /// <summary>
        /// The employee rates (see LoadEmployeeRates) that may be used on the job with the charge
        /// account: only the account's rate when the account enforces it, and the job specific
        /// rate (7) only on jobs that the timesheet user has marked to use it.
        /// </summary>
        public DataTable GetValidRatesForJob(int jobID, int chargeAcID, bool LocalAccess)
        {
            // The rates follow the selected timesheet's dates. LoadEmployeeRates returns its
            // shared cached table, so it is copied before rows are removed.
            DataTable rates = LoadEmployeeRates(SelectedTimesheetStartDate, SelectedTimesheetEndDate);
            if (rates == null)
            {
                return null;
            }
            DataTable validRates = rates.Copy();
            // When the account does not enforce a rate, no row matches, the scalar converts to 0,
            // and every rate stays allowed.
            int enforcedRate = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select DefaultRate from PELNELINChargeAccs where ChargeAcID = ? and EnforceRate <> 0", chargeAcID));
            bool jobUsesJSR = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINJobHistory where jh_StaffID = ? and jh_JobID = ? and jh_UseJSR <> 0", currentTSStaffID, jobID)) > 0;
            // Select() returns a snapshot array, so rows can be marked deleted while looping over
            // it.
            foreach (DataRow rate in validRates.Select())
            {
                int rateType = Convert.ToInt32(rate["tsd_bill_ind"]);
                if ((enforcedRate > 0 && rateType != enforcedRate) || (rateType == 7 && !jobUsesJSR))
                {
                    rate.Delete();
                }
            }
            // AcceptChanges removes the rows marked deleted, so they are gone from the returned
            // table.
            validRates.AcceptChanges();
            return validRates;
        }

        /// <summary>
        /// The tasks (charge accounts, as sa_no and sa_desc) for time of the charge type on the
        /// job: visible accounts of that charge type that are open to every job type or to the
        /// job's type.
        /// </summary>
        public DataSet GetTaskData(int jobID, int chargeTypeID, int stageID, bool LocalAccess)
        {
            // The server procedure is used when connected and local access is not requested; the
            // local query below does not filter on stageID.
            if (ConnectedOnline && !LocalAccess)
            {
                return PELNELINServerSQL.SelectDataSet("tsp_PELNELINTaskData ?@StaffID@?@JobID@?@ChargeTypeID@?@StageID@", currentTSStaffID, jobID, chargeTypeID, stageID);
            }
            // An account qualifies when it matches the charge type, its Hide flag is 0 or unset,
            // and it either has no job-type rows at all or has one for the job's type.
            return PELNELINLocalSQL.SelectDataSet("select ChargeAcID as sa_no, Description as sa_desc from PELNELINChargeAccs where ChargeTypeID = ? and ifnull(Hide,0) = 0 " +
                "and (not exists (select * from PELNELINChargeAcJobType where PELNELINChargeAcJobType.ChargeAcID = PELNELINChargeAccs.ChargeAcID) " +
                "or ChargeAcID in (select ChargeAcID from PELNELINChargeAcJobType where JobTypeID = (select job_TypeID from PELNELINJobs where job_JobID = ?)))", chargeTypeID, jobID);
        }

        /// <summary>
        /// The minimum time expected on each day from startDate to endDate: one row, one column
        /// per day. Null when not connected.
        /// </summary>
        public DataSet GetMinimumTimes(DateTime startDate, DateTime endDate)
        {
            DataSet ds = null;
            if (connectedOnline)
            {
                if (PELNELINGlobal.UsingReplication())
                {
                    PELNELINGlobal.SetActiveServerConnection(1);
                }
                // The procedure receives the start and end dates. With replication, the connection
                // is switched only for this call.
                ds = PELNELINServerSQL.SelectDataSet("tsp_PELNELINGetPeriodMinimumTime ?@StaffID@?@currentDay@?@DateSelected@", new object[] { TSStaffID, startDate, endDate });
                if (PELNELINGlobal.UsingReplication())
                {
                    PELNELINGlobal.ResetActiveServerConnection();
                }
            }
            return ds;
        }

        /// <summary>
        /// Loads the employee rates.
        /// </summary>
        /// <returns>The employee rates.</returns>
        /// <param name="startDate">Start date.</param>
        /// <param name="endDate">End date.</param>
        public DataTable LoadEmployeeRates(DateTime startDate, DateTime endDate)
        {
            // When maximum hours are processed and the server is reachable, the user's MaxHours,
            // or 0 when unset, is stored in mdecMaxHours.
            if (processMaxHours && connectedOnline)
            {
                DataRow? maxHoursDr = PELNELINServerSQL.SelectDataSet("select isnull(MaxHours,0) from tblstaff where staffid = ?", currentTSStaffID).Tables[0].Rows[0];
                if (maxHoursDr[0] != null)
                    mdecMaxHours = Convert.ToDecimal(maxHoursDr[0]);
            }

            // The table is built once and then reused. Rows 1 to 6 take their labels from the
            // Rate1Alias to Rate6Alias columns of systemDetailsDr, and row 7 is labelled "JSR";
            // each row's Rate value equals its index.
            if (rateTable == null) // not used after first initial creation... you must decide if you want changing language to add appropriately
            {
                rateTable = new DataTable("Rates");
                var col = rateTable.Columns.Add("tsd_bill_ind", typeof(int));
                col.AllowDBNull = false;
                col.Unique = true;
                rateTable.Columns.Add("Charge", typeof(string));
                rateTable.Columns.Add("Rate", typeof(decimal));

                rateTable.Rows.Add(1, Convert.ToString(systemDetailsDr["Rate1Alias"]), 1);
                rateTable.Rows.Add(2, Convert.ToString(systemDetailsDr["Rate2Alias"]), 2);
                rateTable.Rows.Add(3, Convert.ToString(systemDetailsDr["Rate3Alias"]), 3);
                rateTable.Rows.Add(4, Convert.ToString(systemDetailsDr["Rate4Alias"]), 4);
                rateTable.Rows.Add(5, Convert.ToString(systemDetailsDr["Rate5Alias"]), 5);
                rateTable.Rows.Add(6, Convert.ToString(systemDetailsDr["Rate6Alias"]), 6);
                rateTable.Rows.Add(7, "JSR", 7);
            }

            // The "Rates" text column is added and filled only when either preference reads
            // "true", in any letter case.
            if ((GetEmpprefOption((int)EmployeePreference.AlwaysShowRateValue)).ToLower() == "true" || (GetEmpprefOption((int)EmployeePreference.EnforceHighestRate)).ToLower() == "true")
            {
                if (!rateTable.Columns.Contains("Rates"))
                {
                    rateTable.Columns.Add("Rates", typeof(string));
                }

                // The rate texts are rebuilt only when the staff ID or start date changes, or
                // after RefreshMasterData has cleared userRatesDs.
                if (userRatesDs == null || currentTSStaffID != rateStaffID || startDate != rateDate)
                {
                    rateStaffID = currentTSStaffID;
                    rateDate = startDate;

                    // Local rate rows are read in date order. If there are none and the server is
                    // reachable, the server's master data for the same table is used instead.
                    userRatesDs = PELNELINLocalSQL.SelectDataSet("select * from PELNELINUserRates where StaffID = ? order by RateDate", rateStaffID);

                    if (userRatesDs == null || userRatesDs.Tables.Count != 1 || userRatesDs.Tables[0].Rows.Count < 1)
                    {
                        if (ConnectedOnline)
                        {
                            userRatesDs = PELNELINServerSQL.SelectDataSet("tsp_PELNELINLoadMasterData ?@PELNELINTable@?@StaffID@", "PELNELINUserRates", rateStaffID);

                            if (userRatesDs == null || userRatesDs.Tables.Count != 1 || userRatesDs.Tables[0].Rows.Count < 1)
                            {
                                userRatesDs = null;
                            }
                        }
                    }

                    // Old texts are cleared first so that no values remain from a previous user or
                    // date.
                    foreach (DataRow? rateRow in rateTable.Rows)
                    {
                        rateRow["Rates"] = "";
                    }

                    if (userRatesDs != null)
                    {
                        // This finds the row in force at startDate. With rate dates d1 < d2 < d3
                        // and a start between d2 and d3, the loop stops at i = 1. When every date
                        // is after the start, the first row is used.
                        int i = 0;
                        for (; i + 1 < userRatesDs.Tables[0].Rows.Count; i++)
                        {
                            if (Convert.ToDateTime(userRatesDs.Tables[0].Rows[i + 1]["RateDate"]) > startDate)
                            {
                                break;
                            }
                        }

                        // Every row in force up to endDate is appended. The first value appears as
                        // "12.50", and each later one is added as " : 13.00 from <long date>". The
                        // loop stops when the next row's date is after endDate.
                        for (; i < userRatesDs.Tables[0].Rows.Count; i++)
                        {
                            DataRow? userRatesRow = userRatesDs.Tables[0].Rows[i];
                            foreach (DataRow? rateRow in rateTable.Rows)
                            {
                                string rateField = string.Format("Rate{0}", rateRow[0].ToString());

                                // Only rate columns named Rate plus the row number and present in
                                // the data are used; other rows stay empty until the step below.
                                if (userRatesRow.Table.Columns.Contains(rateField))
                                {
                                    if (rateRow["Rates"].ToString().Length > 0)
                                    {
                                        rateRow["Rates"] = string.Format("{0} : {1:f} from {2}", rateRow["Rates"].ToString(), userRatesRow[rateField], Convert.ToDateTime(userRatesRow["RateDate"]).ToLongDateString());
                                    }
                                    else
                                    {
                                        rateRow["Rates"] = string.Format("{0:f}", userRatesRow[rateField]);
                                    }
                                }
                            }
                            if (i + 1 < userRatesDs.Tables[0].Rows.Count && Convert.ToDateTime(userRatesDs.Tables[0].Rows[i + 1]["RateDate"]) > endDate)
                            {
                                break;
                            }
                        }
                        // Rows still empty get 0 in the "f" format, except row 7, which shows
                        // "JSR".
                        foreach (DataRow? rateRow in rateTable.Rows)
                        {
                            if (rateRow["Rates"].ToString().Length == 0)
                            {
                                if (rateRow["tsd_bill_ind"].ToString() == "7") // "JSR"
                                {
                                    rateRow["Rates"] = "JSR";
                                }
                                else
                                {
                                    rateRow["Rates"] = string.Format("{0:f}", 0);
                                }
                            }
                        }
                    }
                }
            }

            return rateTable;
        }
        /// <summary>
        /// Initialises the timesheets.
        /// </summary>
        private void InitialiseTimesheets()
        {
        }
        /// <summary>
        /// Creates the new timesheet.
        /// </summary>
        /// <param name="period">Period.</param>
        /// <param name="periodStartDate">Period start date.</param>
        /// <param name="periodEndDate">Period end date.</param>
        private void CreateNewTimesheet(int period, DateTime periodStartDate, DateTime periodEndDate)
        {
        }
        /// <summary>
        /// Loads the standard timesheet entries
        /// from mastopts and ts table (and ts_images table) and temp* table
        /// or server on demand for the timesheet.
        /// </summary>
        /// <param name="timesheetID">Timesheet I.</param>
        /// <param name="bypassDateCheck">If set to <c>true</c> bypass date check.</param>
        /// <param name="options">Options.</param>
        public void LoadStandardEntries(int timesheetID, bool bypassDateCheck, int options)
        {
        }
        /// <summary>
        /// Refreshes the emppref data.
        /// </summary>
        public void RefreshEmpprefsData()
        {
            // Master preference definitions and options are copied from the server only when
            // connected and a local database exists.
            if (connectedOnline && !onlineOnly)
            {

                #region base reference (master)opt data

                // Each server row updates the local row with the same ID, or is inserted when that
                // ID is missing; local rows absent from the server are kept.
                const string updateMastPrefSql = "UPDATE mastpref SET msp_validation = ?, msp_control_type = ?, msp_required = ?, msp_default = ?, msp_entry_desc = ? WHERE msp_id = ?";
                const string insertMastPrefSql = "INSERT INTO mastpref (msp_id,msp_validation,msp_control_type,msp_required,msp_default,msp_entry_desc) values (?,?,?,?,?,?)";
                const string mastPrefExistsSql = "SELECT count(*) FROM mastpref WHERE msp_id = ?";

                // With replication, the server reads below use another connection, which is reset
                // after the block.
                if (PELNELINGlobal.UsingReplication())
                    PELNELINGlobal.SetActiveServerConnection(1);

                foreach (DataRow? pref in PELNELINServerSQL.SelectDataSet("select * from tblASTmastpref").Tables[0].Rows)
                {
                    if (Convert.ToInt32(PELNELINLocalSQL.SelectScalar(mastPrefExistsSql, pref["msp_id"])) > 0)
                    {
                        PELNELINLocalSQL.ExecuteNonQuery(updateMastPrefSql, pref["msp_validation"], pref["msp_control_type"], pref["msp_required"], pref["msp_default"], pref["msp_entry_desc"], pref["msp_id"]);
                    }
                    else
                    {
                        PELNELINLocalSQL.ExecuteNonQuery(insertMastPrefSql, pref["msp_id"], pref["msp_validation"], pref["msp_control_type"], pref["msp_required"], pref["msp_default"], pref["msp_entry_desc"]);
                    }

                    // For a preference marked "<hide>" with control type MASTER, the login user's
                    // stored value is deleted when it differs from the default. The loop further
                    // down then inserts it again with the default value.
                    if (pref["msp_validation"].ToString() == "<hide>" && pref["msp_control_type"].ToString() == "MASTER")
                    {
                        PELNELINLocalSQL.ExecuteNonQuery("DELETE FROM empprefs WHERE epp_emp_no = ? AND epp_off_no = ? AND epp_msp_id = ? AND epp_value <> ?", LoginStaffID, OfficeNumber, pref["msp_id"], pref["msp_default"]);
                    }
                }

                const string updateMastOptSql = "UPDATE mastopts SET mso_disp_seq = ?, mso_option_desc = ?, mso_value = ? WHERE mso_msp_id = ? AND mso_id = ?";
                const string insertMastOptSql = "INSERT INTO mastopts (mso_msp_id,mso_id,mso_disp_seq,mso_option_desc,mso_value) values (?,?,?,?,?)";
                const string mastOptExistsSql = "SELECT count(*) FROM mastopts WHERE mso_msp_id = ? AND mso_id = ?";

                // Options are matched on the pair of preference ID and option ID.
                foreach (DataRow? opt in PELNELINServerSQL.SelectDataSet("select * from tblASTmastopts").Tables[0].Rows)
                {
                    if (Convert.ToInt32(PELNELINLocalSQL.SelectScalar(mastOptExistsSql, opt["mso_msp_id"], opt["mso_id"])) > 0)
                    {
                        PELNELINLocalSQL.ExecuteNonQuery(updateMastOptSql, opt["mso_disp_seq"], opt["mso_option_desc"], opt["mso_value"], opt["mso_msp_id"], opt["mso_id"]);
                    }
                    else
                    {
                        PELNELINLocalSQL.ExecuteNonQuery(insertMastOptSql, opt["mso_msp_id"], opt["mso_id"], opt["mso_disp_seq"], opt["mso_option_desc"], opt["mso_value"]);
                    }
                }

                #endregion

            }

            if (PELNELINGlobal.UsingReplication())
                PELNELINGlobal.ResetActiveServerConnection();

            const string insertEmpPrefSql = "INSERT INTO empprefs (epp_emp_no,epp_off_no,epp_msp_id,epp_value,epp_label) values (?,?,?,?,?)";
            const string prefExistsSql = "SELECT count(*) FROM empprefs WHERE epp_emp_no = ? AND epp_off_no = ? AND epp_msp_id = ?";

            // With a local database, every master preference that has no row for the login user
            // and office gets one holding its default value and a single-space label.
            if (!onlineOnly)
            {
                foreach (DataRow? pref in PELNELINLocalSQL.SelectDataSet("select * from mastpref").Tables[0].Rows)
                {
                    if (Convert.ToInt32(PELNELINLocalSQL.SelectScalar(prefExistsSql, LoginStaffID, OfficeNumber, pref["msp_id"])) == 0)
                    {
                        PELNELINLocalSQL.ExecuteNonQuery(insertEmpPrefSql, LoginStaffID, OfficeNumber, pref["msp_id"], pref["msp_default"], " ");
                    }
                }
            }
            else
            {
                // Without a local database, the server takes in the master data and then refreshes
                // the user's preferences. serverEmpPrefsDS is cleared so the next read loads the
                // new values.
                ProcessNoLocalDBImport();
                PELNELINServerSQL.ExecuteNonQuery("tsp_PELNELINRefreshLocalData ?@StaffID@?@Office@?@Option@?@LoginStaffID@", currentTSStaffID, OfficeNumber, "empprefs", currentLoginStaffID);
                serverEmpPrefsDS = null;
            }

            // The stage 0 row is rewritten here as well, because its description comes from a
            // preference that may have just changed.
            UpdateZeroStageID();
        }
        #endregion


    }
}
