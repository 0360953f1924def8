/*
 * Works out, for a signed-in login acting on one staff member's timesheets, which timesheet period
 * to open, what the two people may post, edit or approve, and how expense statuses are looked up.
 * Nearly every value is read on demand from three cached data rows: loginsDr for the signed-in
 * login, timesheetUserDr for the staff member whose timesheets are shown, and systemDetailsDr for
 * system-wide settings. Those rows must be loaded before any property is read. Queries go either
 * to the server tables (tbl prefix) or to the local copy, chosen by onlineOnly or connectedOnline.
 * Privilege checks first honour a value stored on the staff record, then fall back to the login's
 * numeric level compared against both staff and workgroup IDs. Expense statuses, rejection
 * reasons, the job executable path and the entity restriction are fetched once and kept in fields.
 */
using Newtonsoft.Json;
using GarraLix.Database;
using GarraLix.Interfaces;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace GarraLix.Services
{
    public partial class PELNELINUser : ITimesheetUser
    {
        #region Check Password and set system variables from staff record

        #region "Set Timesheet Controller Values"

        /// <summary>
        /// Sets currentWeeksTimesheetID to the first timesheet for the staff member that ends after
        /// a chosen date. When online it first corrects the status flags around the
        /// ready-to-approve date. For daily timesheets it may then move the selection past leading
        /// days that have no hours. The daily step runs last and can replace the choice made from
        /// initialTimesheetPeriod.
        /// </summary>
        private void SetTSCCurrentTimesheet(int initialTimesheetPeriod = 0)
        {
            //initialTimesheetPeriod 0 is current saved period
            //initialTimesheetPeriod 1 is the latest period in the system or oldest with items pending approval
            //initialTimesheetPeriod 2 is the period containing yesterday

            //First get the current timesheets
            //Find latest ID greater than last approved
            if (onlineOnly)
                currentWeeksTimesheetID = Convert.ToInt32(PELNELINServerSQL.SelectScalar("select tsh_unique_ref from tblPELNELINTimesheet where tsh_emp_no = ? and tsh_period_end > ? order by tsh_period_end ASC", new object[] { currentTSStaffID, TSLastApproved }));
            else
                currentWeeksTimesheetID = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select tsh_unique_ref from PELNELINTimesheet where tsh_emp_no = ? and tsh_period_end > ? order by tsh_period_end ASC", new object[] { currentTSStaffID, TSLastApproved }));

            // The opening lookup above runs outside this try, so a failure there reaches the
            // caller. Everything below is caught and ends quietly, with the ID left at whatever
            // was last assigned.
            try
            {
                // Kept so that a failed or empty re-selection below can fall back to the first
                // period after the last approval.
                int savedTimesheet = currentWeeksTimesheetID;

                // Status corrections and re-selection share one try, so an error in either
                // restores savedTimesheet in the catch below.
                try
                {
                    //Ensure the current timesheets allow for a "ready to approve" period, 
                    //if we are in the ready to approve period then update and read again.

                    //Need to set to current period now but make sure there is an entry for the current period
                    //IMPORTANT Do not change the timesheet details - just the weeks ending
                    DateTime prevPeriod = TSLastApproved;
                    // recheckPeriod starts at the last approval date. It then moves to the
                    // ready-to-approve date when online, or to the latest period that already has
                    // a status when offline. After the clamp below it is never earlier than
                    // prevPeriod.
                    DateTime recheckPeriod = prevPeriod;

                    // Status corrections only run against a live connection. Offline, the local
                    // copy is only read to find recheckPeriod.
                    if (ConnectedOnline)
                    {
                        //IF OFFLINE DONT NEED TO DO ANY OF THIS WAS ALREADY DONE ON SYNC
                        if (timesheetUserDr.Table.Columns.Contains("ReadyToApproveDate"))
                        {
                            // A null ReadyToApproveDate leaves recheckPeriod at the last approval,
                            // which sends the code to the reset branch below.
                            if (timesheetUserDr["ReadyToApproveDate"] != System.DBNull.Value)
                            {
                                recheckPeriod = Convert.ToDateTime(timesheetUserDr["ReadyToApproveDate"]);
                                // The time of day is dropped so the range comparisons in the
                                // updates work on whole days.
                                recheckPeriod = recheckPeriod.Date;
                            }

                            // Example: last approved is day D and ready-to-approve is D+14. Every
                            // status-0 period ending after D, up to and including D+14, is marked
                            // status 1.
                            if (recheckPeriod > prevPeriod)
                            {
                                //Ready to approve but it was behind.. so update!
                                if (!onlineOnly)
                                    PELNELINLocalSQL.ExecuteNonQuery("update PELNELINTimesheet set tsh_status = 1 where tsh_emp_no = ? and tsh_status = 0 and tsh_period_end > ? and tsh_period_end <= ?", new object[] { currentTSStaffID, prevPeriod, recheckPeriod });
                                else
                                    PELNELINServerSQL.ExecuteNonQuery("update tblPELNELINTimesheet set tsh_status = 1 where tsh_emp_no = ? and tsh_status = 0 and tsh_period_end > ? and tsh_period_end <= ?", new object[] { currentTSStaffID, prevPeriod, recheckPeriod });
                            }
                            else
                            {   //Just in case it was accidentally switched back
                                // Reached when the ready date is not later than the last approval.
                                // Status-1 periods ending after the last approval are set back to
                                // 0.
                                if (!onlineOnly)
                                    PELNELINLocalSQL.ExecuteNonQuery("update PELNELINTimesheet set tsh_status = 0 where tsh_emp_no = ? and tsh_status = 1 and tsh_period_end > ? and tsh_period_end >= ?", new object[] { currentTSStaffID, prevPeriod, recheckPeriod });
                                else
                                    PELNELINServerSQL.ExecuteNonQuery("update tblPELNELINTimesheet set tsh_status = 0 where tsh_emp_no = ? and tsh_status = 1 and tsh_period_end > ? and tsh_period_end >= ?", new object[] { currentTSStaffID, prevPeriod, recheckPeriod });
                            }
                        }
                    }
                    else
                    {
                        //Only reset the current period if it has any items in
                        if (Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select Count(*) from PELNELINTimesheet where tsh_emp_no = ? and tsh_status > 0 and tsh_period_end > ?", new object[] { currentTSStaffID, prevPeriod })) > 0)
                        {
                            //The recheckperiod has now been set in the past
                            recheckPeriod = Convert.ToDateTime(PELNELINLocalSQL.SelectScalar("select max(tsh_period_end) from PELNELINTimesheet where tsh_emp_no = ? and tsh_status > 0 and tsh_period_end > ?", new object[] { currentTSStaffID, prevPeriod }));
                            // In this offline branch recheckPeriod becomes the latest end date
                            // among this staff member's periods after the last approval that carry
                            // a nonzero status. With none, the count check above keeps it at the
                            // last approval.
                            recheckPeriod = recheckPeriod.Date;
                        }
                    }

                    // Guards against a ready date earlier than the last approval, so option 1
                    // below can never move the selection back before an approved period.
                    if (recheckPeriod < prevPeriod)
                    {
                        recheckPeriod = prevPeriod;
                    }

                    //We don't want to be limited to show only the last approved period
                    if (initialTimesheetPeriod == 1)
                    {
                        // Option 1 starts after the ready-to-approve, or latest flagged, period,
                        // so the first period ending after it is chosen.
                        prevPeriod = recheckPeriod;
                    }
                    else if (initialTimesheetPeriod == 2)
                    {
                        // Option 2 uses midnight of yesterday on the device clock, so the first
                        // period whose end falls after yesterday is chosen. Option 0 keeps the
                        // last approval date and repeats the opening lookup.
                        prevPeriod = DateTime.Now;
                        prevPeriod = prevPeriod.AddDays(-1);
                        prevPeriod = prevPeriod.Date;
                    }

                    //And now set the new ID
                    if (!onlineOnly)
                        currentWeeksTimesheetID = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select tsh_unique_ref from PELNELINTimesheet where tsh_emp_no = ? and tsh_period_end > ? order by tsh_period_end ASC", new object[] { currentTSStaffID, prevPeriod }));
                    else
                        currentWeeksTimesheetID = Convert.ToInt32(PELNELINServerSQL.SelectScalar("select tsh_unique_ref from tblPELNELINTimesheet where tsh_emp_no = ? and tsh_period_end > ? order by tsh_period_end ASC", new object[] { currentTSStaffID, prevPeriod }));

                    // A result below 1 means no period was found, and the saved ID is restored
                    // rather than leaving 0 selected.
                    if (currentWeeksTimesheetID < 1)
                    {
                        //For some reason there are no timesheets - reset to previous
                        currentWeeksTimesheetID = savedTimesheet;
                    }
                }
                catch (Exception)
                {
                    // Any error during the status updates or the re-selection also restores the
                    // saved ID.
                    currentWeeksTimesheetID = savedTimesheet;
                }

                // Runs only for daily timesheets with a live connection. The server reports
                // minimum time for the days after the last approval, and the selection can jump
                // past days without hours.
                if (HasDailyTimesheets && connectedOnline)
                {
                    //Set minimum time if hasdaily - if all entries equal min time then move on
                    if (PELNELINGlobal.UsingReplication())
                    {
                        // Under replication the procedure runs against connection 1, and the
                        // default connection is restored right after the call.
                        PELNELINGlobal.SetActiveServerConnection(1);
                    }

                    // The arguments are the staff ID and the days one and eight after the last
                    // approval. A single row is expected, and its columns are scanned in order
                    // below.
                    DataSet minimumTimeSet = PELNELINServerSQL.SelectDataSet("tsp_PELNELINGetPeriodMinimumTime ?@StaffID@?@currentDay@?@DateSelected@", new object[] { TSStaffID, TSLastApproved.AddDays(1), TSLastApproved.AddDays(8) });

                    if (PELNELINGlobal.UsingReplication())
                    {
                        PELNELINGlobal.ResetActiveServerConnection();
                    }

                    // Any other shape, such as no data set or several tables or rows, leaves the
                    // selection from above unchanged.
                    if ((minimumTimeSet != null) && (minimumTimeSet.Tables.Count == 1) && (minimumTimeSet.Tables[0].Rows.Count == 1))
                    {
                        int j;
                        // j stops at the first column holding a positive value, or at the column
                        // count if none does. It is then used as a day offset from the last
                        // approval.
                        for (j = 0; j < minimumTimeSet.Tables[0].Columns.Count; j++)
                        {
                            // Each cell must convert to an integer. A DBNull cell throws, and the
                            // outer catch keeps the current selection.
                            if (System.Convert.ToInt32(minimumTimeSet.Tables[0].Rows[0][j]) > 0)
                            {
                                //At least one has hours
                                break;
                            }
                        }
                        //If all days added are greater than this point then move forward
                        if (j < minimumTimeSet.Tables[0].Columns.Count)
                        {
                            // Example: last approved on day D and the row reads 0, 0, 4 and so on,
                            // so j is 2. The first period ending after D+2 is chosen, but only if
                            // such a period exists. When every column is zero nothing moves.
                            if (!onlineOnly)
                            {
                                //Make sure this timesheet has items
                                if (System.Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimesheet where tsh_emp_no = ? and tsh_period_end > ?", new object[] { currentTSStaffID, TSLastApproved.AddDays(j) })) > 0)
                                {
                                    // Same ordered lookup as earlier, with the later start date.
                                    // The count check before it stops a missing period from
                                    // yielding 0.
                                    currentWeeksTimesheetID = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select tsh_unique_ref from PELNELINTimesheet where tsh_emp_no = ? and tsh_period_end > ? order by tsh_period_end ASC", new object[] { currentTSStaffID, TSLastApproved.AddDays(j) }));
                                }
                            }
                            else
                            {
                                // The server-only path repeats the same count check and lookup
                                // against the server table.
                                if (Convert.ToInt32(PELNELINServerSQL.SelectScalar("select count(*) from tblPELNELINTimesheet where tsh_emp_no = ? and tsh_period_end > ?", new object[] { currentTSStaffID, TSLastApproved.AddDays(j) })) > 0)
                                {
                                    currentWeeksTimesheetID = Convert.ToInt32(PELNELINServerSQL.SelectScalar("select tsh_unique_ref from tblPELNELINTimesheet where tsh_emp_no = ? and tsh_period_end > ? order by tsh_period_end ASC", new object[] { currentTSStaffID, TSLastApproved.AddDays(j) }));
                                }
                            }
                        }
                    }

                }
            }
            catch
            {
            }
        }

        #endregion

        

        //This should now only DECODE!!!
        public static string DecodePassword(string strCoded)
        {
			// Reverses the stored password encoding. The last character is a digit n, and that
			// digit together with the n characters before it are trailing padding that is dropped.
			// Each remaining character's code is written in decimal, its first two digits are
			// swapped, a one-digit code is multiplied by 10, and 11 is added to give the output
			// character.
			int i;
			int decInt;
			string strDecode = "";

            // A failure inside, such as padding longer than the string itself, makes the method
            // return null instead of throwing.
            try
            {
            	// An empty input skips decoding and returns a fixed marker word.
            	if (strCoded == "")
            	{
            		strDecode = "blankpassword";
            	}
            	else
            	{
					strDecode = "";
                    string buildInt;
                    int numberToLeave = 0;
                    int strLen = strCoded.Length;
                    // Example: for a 10-character input ending in 2, the last three characters are
                    // removed and the remaining seven are decoded.
                    numberToLeave = System.Convert.ToInt32(Char.GetNumericValue(strCoded, strLen - 1));
                    //Account for any 1 count reductions that might need to be applied
                    strCoded = strCoded.Substring(0, strCoded.Length - (numberToLeave + 1));

                    // Example of one step: code 65 gives "65", swapped to 56, plus 11 is 67. Code
                    // 5 gives 50 and then 61. Codes of three digits keep only their first two
                    // digits, swapped.
                    for (i = 0; i < strCoded.Length; i++)
					{
                        buildInt = System.Convert.ToString(System.Convert.ToInt32(strCoded[i]));
                        if (buildInt.Length < 2)
                        {
                            decInt = System.Convert.ToInt32(buildInt);
                        }
                        else
                        {
                            decInt = System.Convert.ToInt32(System.Convert.ToString(buildInt[1]) + System.Convert.ToString(buildInt[0]));
                        }
                        if (decInt < 10)
                        {
                            decInt = decInt * 10;
                        }
                        strDecode = strDecode + System.Convert.ToChar(decInt + 11);
					}
            	}

            }
            catch
            {
                // Null marks a decoding failure, which callers can tell apart from the marker
                // returned for empty input.
                strDecode = null;
            }

            return strDecode;
        }



        /// <summary>
        /// ID of the signed-in login. TSStaffID below can differ when the login opens another staff
        /// member's timesheets, and the privilege checks compare the two.
        /// </summary>
        public int LoginStaffID
        {
            get
            {
                return currentLoginStaffID;
            }
        }

        public int TSStaffID
        {
            get
            {
                return currentTSStaffID;
            }
        }

        /// <summary>
        /// The staff member whose timesheets are loaded at the next login; 0 or less means the
        /// login staff member's own.
        /// </summary>
        public int SetTimesheetUserID
        {
            // Only stores the ID. TSStaffID and the timesheet rows are not changed by this setter.
            set
            {
                currentTimesheetUserID = value;
            }
        }

        /// <summary>
        /// Returns the same value as TSStaffID, while EmpprefsEmployee below returns the login ID.
        /// </summary>
        public int EmployeeID
        {
            get
            {
                return currentTSStaffID;
            }
        }

        public int EmpprefsEmployee
        {
            get
            {
                return currentLoginStaffID;
            }
        }

        /// <summary>
        /// currentTSOfficeID belongs to the timesheet staff member, not to the login.
        /// </summary>
        public int OfficeNumber
        {
            get
            {
                return currentTSOfficeID;
            }
        }

        public bool UserAuthenticated
        {
            get
            {
                return authenticated;
            }
        }

        /// <summary>
        /// Mirrors connectedOnline, which picks server or local queries for the status corrections
        /// and expense lookups. onlineOnly separately routes the timesheet table queries.
        /// </summary>
        public bool ConnectedOnline
        {
            get
            {
                return connectedOnline;
            }
        }

        /// <summary>
        /// The timesheet staff member's row. Every TS property and every staff-level privilege
        /// override reads from it.
        /// </summary>
        public DataRow TimesheetUserDetails
        {
            get
            {
                return timesheetUserDr;
            }
        }

        public DataRow SystemDetails
        {
            get
            {
                return systemDetailsDr;
            }
        }

        /// <summary>
        /// Set by SetTSCCurrentTimesheet. After a failed selection it keeps the earlier ID, or 0 if
        /// even the opening lookup found nothing.
        /// </summary>
        public int CurrentWeeksTimesheetID
        {
            get
            {
                return currentWeeksTimesheetID;
            }
        }

        /// <summary>
        /// Selecting a timesheet also reads its period dates.
        /// </summary>
        public int SelectedTimesheet
        {
            get
            {
                return selectedTimesheet;
            }
            // The ID is stored before querying, so the getter returns the new ID even if the
            // period dates cannot be read.
            set
            {
                selectedTimesheet = value;
                DataSet ds;
                if (onlineOnly)
                    ds = PELNELINServerSQL.SelectDataSet("select tsh_period_start, tsh_period_end from tblPELNELINTimesheet where tsh_unique_ref = ?", new object[] { selectedTimesheet });
                else
                    ds = PELNELINLocalSQL.SelectDataSet("select tsh_period_start, tsh_period_end from PELNELINTimesheet where tsh_unique_ref = ?", new object[] { selectedTimesheet });
                // The dates change only when exactly one row comes back. An unknown ID keeps the
                // previous selection's start and end dates.
                if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1)
                {
                    // .Date strips any time part so later comparisons work on whole days.
                    selectedTimesheetStartDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["tsh_period_start"]).Date;
                    selectedTimesheetEndDate = Convert.ToDateTime(ds.Tables[0].Rows[0]["tsh_period_end"]).Date;
                }
            }
        }

        public DateTime SelectedTimesheetStartDate
        {
            get
            {
                return selectedTimesheetStartDate;
            }
        }

        public DateTime SelectedTimesheetEndDate
        {
            get
            {
                return selectedTimesheetEndDate;
            }
        }

        public bool TimesheetRefreshRequired
        {
            get
            {
                return timesheetRefreshRequired;
            }
            // A plain flag; setting it runs no query and has no side effects.
            set
            {
                timesheetRefreshRequired = value;
            }
        }

        public int SelectedApprover
        {
            get
            {
                return selectedApprover;
            }
            // A plain stored value; setting it runs no query.
            set
            {
                selectedApprover = value;
            }
        }

        public int TimeEntryStyle
        {
            get
            {
                return timeEntryStyle;
            }
        }

        /// <summary>
        /// Read fresh from the system row on every call. A DBNull there throws rather than falling
        /// back to a default.
        /// </summary>
        public int TimeUnitInMinutes
        {
            get
            {
                return Convert.ToInt32(systemDetailsDr["SpecifiedUnits"]);
            }
        }

        /// <summary>
        /// The Login properties read the logins row on every call, with no caching or defaults.
        /// Convert.ToString turns DBNull into an empty string, while the Int32, Boolean and
        /// DateTime conversions throw on DBNull.
        /// </summary>
        public string LoginPassword
        {
            get
            {
                return Convert.ToString(loginsDr["Password"]);
            }
        }

        /// <summary>
        /// A numeric level that the switch statements in PrivPostTime interpret.
        /// </summary>
        public int LoginPrivPostTime
        {
            get
            {
                return Convert.ToInt32(loginsDr["PrivPostTime"]);
            }
        }

        /// <summary>
        /// Bit 2 of BespokeOption3 selects 554, otherwise 130, and PrivPostTime uses 554 to switch
        /// to the staff-record-first rules. Example: a BespokeOption3 of 6 has bit 2 set and gives
        /// 554, while 5 does not and gives 130.
        /// </summary>
        public int TimesheetPrivKey
        {
            get
            {
                if ((Convert.ToInt32(systemDetailsDr["BespokeOption3"]) & 2) == 2)
                {
                    return 554;
                }
                return 130;
            }
        }

        public bool LoginPrivNoLimit
        {
            get
            {
                return Convert.ToBoolean(loginsDr["PrivNoLimit"]);
            }
        }

        /// <summary>
        /// A level that PrivApproveCurrentTimesheet interprets: 1 own sheet, 2 others in the same
        /// workgroup, 3 anyone in the workgroup, 4 anyone.
        /// </summary>
        public int LoginPrivApproveTime
        {
            get
            {
                return Convert.ToInt32(loginsDr["PrivApproveTime"]);
            }
        }

        public bool LoginPrivHideRate
        {
            get
            {
                return Convert.ToBoolean(loginsDr["PrivHideRate"]);
            }
        }

        public bool LoginPrivHideAmount
        {
            get
            {
                return Convert.ToBoolean(loginsDr["PrivHideAmount"]);
            }
        }

        public string LoginForename
        {
            get
            {
                return Convert.ToString(loginsDr["Forename"]);
            }
        }

        public string LoginSurname
        {
            get
            {
                return Convert.ToString(loginsDr["Surname"]);
            }
        }

        public DateTime LoginLastApproved
        {
            get
            {
                return Convert.ToDateTime(loginsDr["LastApproved"]);
            }
        }

        public bool LoginTSCapplies
        {
            get
            {
                return Convert.ToBoolean(loginsDr["TSCapplies"]);
            }
        }

        public int LoginWorkgroupID
        {
            get
            {
                return Convert.ToInt32(loginsDr["WorkgroupID"]);
            }
        }

        public bool LoginClientIDSelect
        {
            get
            {
                return Convert.ToBoolean(loginsDr["ClientIDSelect"]);
            }
        }

        public bool LoginJobIDSelect
        {
            get
            {
                return Convert.ToBoolean(loginsDr["JobIDSelect"]);
            }
        }

        public bool LoginStaffIDSelect
        {
            get
            {
                return Convert.ToBoolean(loginsDr["StaffIDSelect"]);
            }
        }

        public int LoginClientBasis
        {
            get
            {
                return Convert.ToInt32(loginsDr["ClientBasis"]);
            }
        }

        public int LoginClientPattern
        {
            get
            {
                return Convert.ToInt32(loginsDr["ClientPattern"]);
            }
        }

        public int LoginJobBasis
        {
            get
            {
                return Convert.ToInt32(loginsDr["JobBasis"]);
            }
        }

        public int LoginJobPattern
        {
            get
            {
                return Convert.ToInt32(loginsDr["JobPattern"]);
            }
        }

        public int LoginStaffBasis
        {
            get
            {
                return Convert.ToInt32(loginsDr["StaffBasis"]);
            }
        }

        public int LoginStaffPattern
        {
            get
            {
                return Convert.ToInt32(loginsDr["StaffPattern"]);
            }
        }

        public int LoginClientView
        {
            get
            {
                return Convert.ToInt32(loginsDr["ClientView"]);
            }
        }

        public int LoginJobView
        {
            get
            {
                return Convert.ToInt32(loginsDr["JobView"]);
            }
        }

        public bool LoginHideTSToolbarButton
        {
            get
            {
                return Convert.ToBoolean(loginsDr["HideTSToolbarButton"]);
            }
        }


        public bool LoginShowSummaryGrid
        {
            get
            {
                return Convert.ToBoolean(loginsDr["ShowSummaryGrid"]);
            }
        }

        public int LoginCurrentUserPartnerID
        {
            get
            {
                return Convert.ToInt32(loginsDr["CurrentUserPartnerID"]);
            }
        }

        public int LoginCurrentUserManagerID
        {
            get
            {
                return Convert.ToInt32(loginsDr["CurrentUserManagerID"]);
            }
        }

        public int LoginCurrentUserSupervisorID
        {
            get
            {
                return Convert.ToInt32(loginsDr["CurrentUserSupervisorID"]);
            }
        }

        public int LoginCurrentUserEntityID
        {
            get
            {
                return Convert.ToInt32(loginsDr["CurrentUserEntityID"]);
            }
        }

        public bool LoginPDFPreview
        {
            get
            {
                return Convert.ToBoolean(loginsDr["PDFPreview"]);
            }
        }


        public DateTime LoginStartDate
        {
            get
            {
                return Convert.ToDateTime(loginsDr["StartDate"]);
            }
        }

        /// <summary>
        /// LeaveDate must hold a date. An empty value throws, like the other conversions.
        /// </summary>
        public DateTime LoginLeaveDate
        {
            get
            {
                return Convert.ToDateTime(loginsDr["LeaveDate"]);
            }
        }

        public bool LoginGreyOffline
        {
            get
            {
                return Convert.ToBoolean(loginsDr["GreyOffline"]);
            }
        }

        public bool LoginSkipSyncPrompt
        {
            get
            {
                return Convert.ToBoolean(loginsDr["SkipSyncPrompt"]);
            }
        }

        public bool LoginPrivRemoteTS
        {
            get
            {
                return Convert.ToBoolean(loginsDr["PrivRemoteTS"]);
            }
        }

        public int LoginAutoOpenOnline
        {
            get
            {
                return Convert.ToInt32(loginsDr["AutoOpenOnline"]);
            }
        }

        public int LoginExitOnlineDflt
        {
            get
            {
                return Convert.ToInt32(loginsDr["ExitOnlineDflt"]);
            }
        }

        public string LoginLastTS
        {
            get
            {
                return Convert.ToString(loginsDr["LastTS"]);
            }
        }

        public bool LoginDayFormat
        {
            get
            {
                return Convert.ToBoolean(loginsDr["DayFormat"]);
            }
        }

        public bool LoginPostDirectToJob
        {
            get
            {
                return Convert.ToBoolean(loginsDr["PostDirectToJob"]);
            }
        }

        /// <summary>
        /// A level read by PrivUpdateExpenses, both with expenses enabled and disabled.
        /// </summary>
        public int LoginPrivPostExpense
        {
            get
            {
                return Convert.ToInt32(loginsDr["PrivPostExpense"]);
            }
        }

        /// <summary>
        /// A level read by PrivApproveCurrentExpenses and ShowGLDimensionsInExpenseApproval.
        /// </summary>
        public int LoginPrivApproveExpense
        {
            get
            {
                return Convert.ToInt32(loginsDr["PrivApproveExpense"]);
            }
        }

        /// <summary>
        /// The TS properties read the timesheet staff row, not the login row, so they follow
        /// whichever staff member is loaded.
        /// </summary>
        public string TSStaffRef
        {
            get
            {
                return Convert.ToString(timesheetUserDr["StaffRef"]);
            }
        }

        public string EmployeeName
        {
            get
            {
                // Trim drops the spare space when either name part is empty. A DBNull part formats
                // as an empty string.
                return string.Format("{0} {1}", timesheetUserDr["Forename"], timesheetUserDr["Surname"]).Trim();
            }
        }

        /// <summary>
        /// SetTSCCurrentTimesheet uses this as the lower bound when selecting periods and as the
        /// base for its day offsets.
        /// </summary>
        public DateTime TSLastApproved
        {
            get
            {
                return Convert.ToDateTime(timesheetUserDr["LastApproved"]);
            }
        }

        public bool TSTSCapplies
        {
            get
            {
                return Convert.ToBoolean(timesheetUserDr["TSCapplies"]);
            }
        }

        public int TSWorkgroupID
        {
            get
            {
                return Convert.ToInt32(timesheetUserDr["WorkgroupID"]);
            }
        }

        public int HomeCountryID
        {
            get
            {
                return Convert.ToInt32(timesheetUserDr["HomeCountryID"]);
            }
        }

        public int GL_Dimension1ID
        {
            get
            {
                return Convert.ToInt32(timesheetUserDr["GL_Dimension1ID"]);
            }
        }

        public int GL_Dimension2ID
        {
            get
            {
                return Convert.ToInt32(timesheetUserDr["GL_Dimension2ID"]);
            }
        }

        /// <summary>
        /// Returns the stored state ID without any lookup.
        /// </summary>
        public int GetEmpDefaultStateID()
        {
            return currentEmpDefaultStateID;
        }

        /// <summary>
        /// Rates are hidden by the login privilege or by the employee preference.
        /// </summary>
        public bool TSHideRates
        {
            get
            {
                // Short-circuit evaluation means the employee preference is only read when the
                // login privilege does not already hide rates.
                return LoginPrivHideRate || Convert.ToBoolean(GetEmpprefOption((int)EmployeePreference.HideRateDisplay));
            }
        }

        public bool TSEditRates
        {
            get
            {
                // Any nonzero DisableTSRateEdit turns rate editing off; only 0 allows it.
                return Convert.ToInt32(systemDetailsDr["DisableTSRateEdit"]) == 0;
            }
        }

        /// <summary>
        /// Restriction 2 on the login's entity restrictions makes the timesheet staff member's
        /// timesheets read-only. The restriction is looked up again when either staff member
        /// changes.
        /// </summary>
        public bool EntityRestrictions2ReadOnlyTimesheet
        {
            get
            {
                // The cached restriction ID is reused until either staff ID changes, so repeated
                // reads cost one query per staff pair. The query always goes to the local table,
                // whatever the connection state.
                if (e2LoginStaffID != LoginStaffID || e2TSStaffID != TSStaffID)
                {
                    e2LoginStaffID = LoginStaffID;
                    e2TSStaffID = TSStaffID;
                    e2RestrictionID = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select RestrictionID from PELNELINLoginRestrictions where LoginStaffID = ? and TimesheetStaffID = ?", new object[] { e2LoginStaffID, e2TSStaffID }));
                }
                // Only restriction ID 2 counts; every other ID gives false.
                return e2RestrictionID == 2;
            }
        }

        /// <summary>
        /// Starts from allowed and only ever switches to denied, so any level or staff value not
        /// matched below leaves posting allowed.
        /// </summary>
        public bool PrivPostTime
        {
            get
            {
                //Set as true
                bool privPost = true;

                // A read-only database denies posting before any privilege is looked at.
                if (databaseReadOnly)
                {
                    return false;
                }

                // With key 554, a PostTime value on the staff record overrides the login level.
                // Otherwise only the older three-level login scheme applies.
                if (TimesheetPrivKey == 554)
                {
                    //Check if there is any chance the system has stored a privilidge in the staff record
                    bool foundInStaff = false;
                    // The column may be absent or null. Both cases, and negative values, fall
                    // through to the login level.
                    if ((timesheetUserDr.Table.Columns.IndexOf("PostTime") >= 0) && (timesheetUserDr["PostTime"] != System.DBNull.Value))
                    {
                        int val = Convert.ToInt32(timesheetUserDr["PostTime"]);
                        if (val >= 0)
                        {
                            //This is now looking good, now figure what to do with it
                            foundInStaff = true;
                            // A value of 0 denies posting, and any positive value keeps the
                            // default of true.
                            if (val == 0)
                            {
                                //PostTime flag is false... user can't post time!!!
                                privPost = false;
                            }
                        }
                    }

                    if (foundInStaff)
                    {
                        //Privilidge set in staff record no need for user login check
                    }
                    else
                    {
                        //Nothing set at staff level, use login privilidge
                        switch (LoginPrivPostTime)
                        {
                            // Level 1 allows only the login's own sheet. Levels 2 and 4 allow only
                            // other staff in the same workgroup. Levels 3 and 5 allow anyone in
                            // the same workgroup, self included. Levels outside 0 to 5 leave
                            // posting allowed.
                            case 0:
                                privPost = false;
                                break;
                            case 1:
                                if (LoginStaffID != TSStaffID)
                                {
                                    privPost = false;
                                }
                                break;
                            case 2:
                                if (LoginStaffID == TSStaffID | LoginWorkgroupID != TSWorkgroupID)
                                {
                                    privPost = false;
                                }
                                break;
                            case 3:
                                if (LoginWorkgroupID != TSWorkgroupID)
                                {
                                    privPost = false;
                                }
                                break;
                            case 4:
                                if (LoginStaffID == TSStaffID | LoginWorkgroupID != TSWorkgroupID)
                                {
                                    privPost = false;
                                }
                                break;
                            case 5:
                                if (LoginWorkgroupID != TSWorkgroupID)
                                {
                                    privPost = false;
                                }
                                break;
                        }
                    }
                }
                else
                {
                    //Old PostTime Privilidge!
                    switch (LoginPrivPostTime)
                    {
                        // Older scheme: 0 denies, 1 allows the own sheet only, 2 allows the same
                        // workgroup only, and any other level allows posting.
                        case 0:
                            privPost = false;
                            break;
                        case 1:
                            if (LoginStaffID != TSStaffID)
                            {
                                privPost = false;
                            }
                            break;
                        case 2:
                            if (LoginWorkgroupID != TSWorkgroupID)
                            {
                                privPost = false;
                            }
                            break;
                    }
                }

                return privPost;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: Canadian style, then the expenses switch, then the staff
        /// record, then the login level. With expenses disabled the answer is always true.
        /// </summary>
        public bool PrivApproveCurrentExpenses
        {
            get
            {
                // Any positive CanadianExpensesStyle, including the 999 that CanadianExpensesStyle
                // reports for status approvals, returns false before anything else is checked.
                if (CanadianExpensesStyle > 0)
                {
                    return false;   //The canadian STYLE is using its own approval privilidge method check
                }

                //First check for Expenses Enabled
                if (ExpensesEnabled)
                {
                    bool privApprove;

                    // A non-negative ApproveExpense on the staff record decides on its own:
                    // positive allows and zero denies. An absent, null or negative value falls
                    // through to the login level.
                    if ((timesheetUserDr.Table.Columns.IndexOf("ApproveExpense") >= 0) && (timesheetUserDr["ApproveExpense"] != System.DBNull.Value))
                    {
                        int val = Convert.ToInt32(timesheetUserDr["ApproveExpense"]);
                        if (val >= 0)
                        {
                            //This is now looking good, now figure what to do with it
                            if (val > 0)
                            {
                                //Approve Flag set for user in service fee system return true
                                return true;
                            }
                            else
                            {
                                //Approve Flag set for user in service fee system return false
                                return false;
                            }
                        }
                    }

                    privApprove = false;

                    // Level 1 allows only self. Levels 2 and 4 allow only other staff in the
                    // login's workgroup. Levels 3 and 5 allow anyone in the workgroup, self
                    // included. Level 6 allows anyone. Level 0 and unknown levels deny.
                    switch (LoginPrivApproveExpense)
                    {
                        case 0:
                            break;
                        case 1:
                            if (LoginStaffID == TSStaffID)
                            {
                                privApprove = true;
                            }
                            break;
                        case 2:
                            if (LoginStaffID == TSStaffID)
                            {
                                privApprove = false;
                            }
                            else if (LoginWorkgroupID != TSWorkgroupID)
                            {
                                privApprove = false;
                            }
                            else
                            {
                                privApprove = true;
                            }
                            break;
                        case 3:
                            if (LoginWorkgroupID != TSWorkgroupID)
                            {
                                privApprove = false;
                            }
                            else
                            {
                                privApprove = true;
                            }
                            break;
                        case 4:
                            if (LoginStaffID == TSStaffID)
                            {
                                privApprove = false;
                            }
                            else if (LoginWorkgroupID != TSWorkgroupID)
                            {
                                privApprove = false;
                            }
                            else
                            {
                                privApprove = true;
                            }
                            break;
                        case 5:
                            if (LoginWorkgroupID != TSWorkgroupID)
                            {
                                privApprove = false;
                            }
                            else
                            {
                                privApprove = true;
                            }
                            break;
                        case 6:
                            privApprove = true;
                            break;
                        default:
                            break;
                    }

                    return privApprove;
                }
                else
                {
                    //Return default they are upto date :-)
                    return true;
                }
            }
        }

        /// <summary>
        /// Decides whether expenses on the shown timesheet may be edited. The entity restriction is
        /// checked first, then the staff record and the seven-level login table when expenses are
        /// enabled, or a two-level table when they are not.
        /// </summary>
        public bool PrivUpdateExpenses
        {
            get
            {
                // Entity restriction 2 blocks expense editing before the expenses setting or any
                // privilege is looked at.
                if (this.EntityRestrictions2ReadOnlyTimesheet)
                {
                    return false;
                }

                if (ExpensesEnabled)
                {
                    bool privEditExp;

                    // The same staff-record override as for approval, reading PostExpense instead:
                    // a positive value allows, zero denies, and anything else falls through.
                    if ((timesheetUserDr.Table.Columns.IndexOf("PostExpense") >= 0) && (timesheetUserDr["PostExpense"] != System.DBNull.Value))
                    {
                        int val = Convert.ToInt32(timesheetUserDr["PostExpense"]);
                        if (val >= 0)
                        {
                            //This is now looking good, now figure what to do with it
                            if (val > 0)
                            {
                                //Approve Flag set for user in service fee system return true
                                return true;
                            }
                            else
                            {
                                //Approve Flag set for user in service fee system return false
                                return false;
                            }
                        }
                    }

                    privEditExp = false;

                    // Uses the same level table as expense approval: 1 self, 2 and 4 others in the
                    // workgroup, 3 and 5 the workgroup including self, 6 anyone.
                    switch (LoginPrivPostExpense)
                    {
                        case 0:
                            break;
                        case 1:
                            if (LoginStaffID == TSStaffID)
                            {
                                privEditExp = true;
                            }
                            break;
                        case 2:
                            if (LoginStaffID == TSStaffID)
                            {
                                privEditExp = false;
                            }
                            else if (LoginWorkgroupID != TSWorkgroupID)
                            {
                                privEditExp = false;
                            }
                            else
                            {
                                privEditExp = true;
                            }
                            break;
                        case 3:
                            if (LoginWorkgroupID != TSWorkgroupID)
                            {
                                privEditExp = false;
                            }
                            else
                            {
                                privEditExp = true;
                            }
                            break;
                        case 4:
                            if (LoginStaffID == TSStaffID)
                            {
                                privEditExp = false;
                            }
                            else if (LoginWorkgroupID != TSWorkgroupID)
                            {
                                privEditExp = false;
                            }
                            else
                            {
                                privEditExp = true;
                            }
                            break;
                        case 5:
                            if (LoginWorkgroupID != TSWorkgroupID)
                            {
                                privEditExp = false;
                            }
                            else
                            {
                                privEditExp = true;
                            }
                            break;
                        case 6:
                            privEditExp = true;
                            break;
                        default:
                            break;
                    }

                    return privEditExp;
                }
                else
                {
                    // With expenses disabled only a two-level scheme applies: 1 allows own
                    // expenses, 2 allows anyone, and everything else is false.
                    switch (LoginPrivPostExpense)
                    {
                        case 0:
                            break;
                        case 1:
                            if (LoginStaffID == TSStaffID)
                            {
                                return true;
                            }
                            break;
                        case 2:
                            return true;
                        default:
                            break;
                    }

                    return false;
                }
            }
        }

        public bool PrivApproveCurrentTimesheet
        {
            get
            {
                // ApproveTimesheet on the staff record decides when it is present and
                // non-negative. This check ignores workgroups and staff IDs entirely.
                if ((timesheetUserDr.Table.Columns.IndexOf("ApproveTimesheet") >= 0) && (timesheetUserDr["ApproveTimesheet"] != System.DBNull.Value))
                {
                    int val = Convert.ToInt32(timesheetUserDr["ApproveTimesheet"]);
                    if (val >= 0)
                    {
                        //This is now looking good, now figure what to do with it
                        if (val > 0)
                        {
                            //Approve Flag set for user in timesheet return true
                            return true;
                        }
                        else
                        {
                            //Approve Flag set for user in timesheet return false - they can definatly not approve!!!!
                            return false;
                        }
                    }
                }

                // Example: a login at level 2 viewing its own timesheet gets false even within its
                // own workgroup, while at level 3 it gets true.
                switch (this.LoginPrivApproveTime)
                {
                    case 0:
                        break;  //Return False
                    case 1:
                        if (LoginStaffID == TSStaffID)
                        {
                            return true;
                        }
                        break;
                    case 2:
                        if (LoginWorkgroupID == TSWorkgroupID && LoginStaffID != TSStaffID)
                        {
                            return true;
                        }
                        break;
                    case 3:
                        if (LoginWorkgroupID == TSWorkgroupID)
                        {
                            return true;
                        }
                        break;
                    case 4:
                        return true;
                    default:
                        break;
                }

                return false;
            }
        }

        public bool ValidJobExecutable
        {
            get
            {
                // jobExecutable doubles as the already-searched marker. Null means the path has
                // not been looked up yet, so the search and File.Exists run once per instance.
                if (jobExecutable == null)
                {
                    try
                    {
                        string JobMaintEXEFileName = "NewJob.exe";
                        string GarreDexPath = "";

                        //Check JobMaintEXE in Logins Table.
                        if (loginsDr.Table.Columns.Contains("JobMaintExe"))
                        {
                            // A blank JobMaintExe value falls back to the default file name.
                            JobMaintEXEFileName = loginsDr["JobMaintExe"].ToString();
                            if (JobMaintEXEFileName == null || JobMaintEXEFileName == "")
                            {
                                JobMaintEXEFileName = "NewJob.exe";
                            }
                        }

                        if (loginsDr.Table.Columns.Contains("GarreDexPath"))
                        {
                            GarreDexPath = loginsDr["GarreDexPath"].ToString();
                            // A configured folder that does not exist is treated as unset.
                            if (!Directory.Exists(GarreDexPath))
                            {
                                GarreDexPath = "";
                            }
                        }
                        // Fallback search tries two vendor folder names in turn. It looks first in
                        // the parent of the running assembly's folder, then under
                        // ProgramFiles(x86), then under ProgramFiles. The first folder that exists
                        // wins.
                        if (GarreDexPath == "")
                        {
                            GarreDexPath = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\Contoso Software\\GarreDex";
                            if (!Directory.Exists(GarreDexPath))
                            {
                                GarreDexPath = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\Fabrikam Systems\\GarreDex";
                                if (!Directory.Exists(GarreDexPath))
                                {
                                    GarreDexPath = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\Contoso Software\\GarreDex";
                                    if (!Directory.Exists(GarreDexPath))
                                    {
                                        GarreDexPath = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\Fabrikam Systems\\GarreDex";
                                        if (!Directory.Exists(GarreDexPath))
                                        {
                                            GarreDexPath = System.Environment.GetEnvironmentVariable("ProgramFiles") + "\\Contoso Software\\GarreDex";
                                            if (!Directory.Exists(GarreDexPath))
                                            {
                                                GarreDexPath = System.Environment.GetEnvironmentVariable("ProgramFiles") + "\\Fabrikam Systems\\GarreDex";
                                                if (!Directory.Exists(GarreDexPath))
                                                {
                                                    // When no folder is found, the path below becomes
                                                    // just a separator and the file name, and
                                                    // File.Exists decides validity.
                                                    GarreDexPath = "";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // validJobExecutable is only assigned here. JobExecutable reaches it
                        // through this getter while the path is still null.
                        jobExecutable = GarreDexPath + @"\" + JobMaintEXEFileName;
                        if (jobExecutable != null)
                        {
                            validJobExecutable = File.Exists(jobExecutable);
                        }
                        else
                        {
                            jobExecutable = "";
                        }
                    }
                    catch
                    {
                        // On an exception the path becomes empty, so the search is not retried,
                        // and validJobExecutable keeps whatever value it had.
                        jobExecutable = "";
                    }
                }

                return validJobExecutable;
            }
        }

        public bool AllowJobCreate
        {
            get
            {
                bool retVal = false;
                // Job creation also requires the job executable to exist on disk. A missing column
                // or an unconvertible value gives false.
                if (ValidJobExecutable)
                {
                    try
                    {
                        if (loginsDr.Table.Columns.Contains("AllowJobCreate"))
                        {
                            retVal = Convert.ToBoolean(loginsDr["AllowJobCreate"]);
                        }
                    }
                    catch
                    {
                        retVal = false;
                    }
                }
                return retVal;
            }
        }

        public bool AllowViewJobDetails
        {
            get
            {
                // Viewing is implied by create permission. Otherwise the AllowViewJobDetails
                // column decides, again only when the executable exists.
                bool retVal = AllowJobCreate;
                if (!retVal && ValidJobExecutable)
                {
                    try
                    {
                        if (loginsDr.Table.Columns.Contains("AllowViewJobDetails"))
                        {
                            retVal = Convert.ToBoolean(loginsDr["AllowViewJobDetails"]);
                        }
                    }
                    catch
                    {
                        retVal = false;
                    }
                }
                return retVal;
            }
        }

        public string JobExecutable
        {
            get
            {
                // Forces the search on first use, so callers get a built path, or an empty string
                // after a failure.
                if (jobExecutable == null)
                {
                    validJobExecutable = ValidJobExecutable;
                }
                return jobExecutable;
            }
        }

        public bool AllowQRCodeGeneration
        {
            get
            {
                bool retVal = false;
                try
                {
                    // A missing column or a value that fails to convert gives false rather than
                    // throwing.
                    if (loginsDr.Table.Columns.Contains("AllowQRCodeGeneration"))
                    {
                        retVal = Convert.ToBoolean(loginsDr["AllowQRCodeGeneration"]);
                    }
                }
                catch
                {
                    retVal = false;
                }
                return retVal;
            }
        }

        public bool DisableNonChargeable
        {
            get
            {
                // Values 1 or 2 give true here. The column variant below also accepts 4, so a
                // value of 4 sets only DisableNonChargeableColumn.
                if (loginsDr.Table.Columns.IndexOf("DisableNonChargeable") != -1)
                {
                    if (System.Convert.ToInt32(loginsDr["DisableNonChargeable"].ToString()) == 1 || System.Convert.ToInt32(loginsDr["DisableNonChargeable"].ToString()) == 2)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool DisableNonChargeableColumn
        {
            get
            {
                if (loginsDr.Table.Columns.IndexOf("DisableNonChargeable") != -1)
                {
                    if (System.Convert.ToInt32(loginsDr["DisableNonChargeable"].ToString()) == 1 || System.Convert.ToInt32(loginsDr["DisableNonChargeable"].ToString()) == 2 || System.Convert.ToInt32(loginsDr["DisableNonChargeable"].ToString()) == 4)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// HasDailyTimesheets treats a PeriodID of 1 as daily, and that in turn enables the
        /// minimum-time step in SetTSCCurrentTimesheet.
        /// </summary>
        public int SystemPeriodID
        {
            get
            {
                return Convert.ToInt32(systemDetailsDr["PeriodID"]);
            }
        }

        public int SystemPeriodDay
        {
            get
            {
                try
                {
                    // Clamps PeriodDay to the range 0 to 7, so 9 gives 7 and -3 gives 0. A null or
                    // unconvertible value gives 0.
                    if (Convert.ToInt32(systemDetailsDr["PeriodDay"]) < 0)
                    {
                        return 0;
                    }
                    else if (Convert.ToInt32(systemDetailsDr["PeriodDay"]) > 7)
                    {
                        return 7;
                    }
                    return Convert.ToInt32(systemDetailsDr["PeriodDay"]);
                }
                catch
                {
                    return 0;
                }
            }
        }

        public int SystemAdvancePeriod
        {
            get
            {
                return Convert.ToInt32(systemDetailsDr["AdvancePeriod"]);
            }
        }

        public string SystemFirmName
        {
            get
            {
                return Convert.ToString(systemDetailsDr["Name"]);
            }
        }

        /// <summary>
        /// Daily timesheets apply only under TSC with a daily period.
        /// </summary>
        public bool HasDailyTimesheets
        {
            get
            {
                return TSTSCapplies && SystemPeriodID == 1;
            }
        }

        public bool ExpensesEnabled
        {
            get
            {
                // Gates the expense privilege checks above. A DBNull here throws.
                return Convert.ToBoolean(systemDetailsDr["EnableExpenses"]);
            }
        }

        public bool ShowStateColumns
        {
            get
            {
                return Convert.ToBoolean(systemDetailsDr["ShowStateColumns"]);
            }
        }

        public bool UseTasRules
        {
            get
            {
                return Convert.ToBoolean(systemDetailsDr["TASRules"]);
            }
        }

        public bool ReverseIandE
        {
            get
            {
                // A missing column or null value gives false, unlike the plain system flags above,
                // which throw on null.
                if (systemDetailsDr.Table.Columns.Contains("ReverseIandE") && systemDetailsDr["ReverseIandE"] != System.DBNull.Value)
                {
                    return Convert.ToBoolean(systemDetailsDr["ReverseIandE"]);
                }
                return false;
            }
        }

        public int ExpenseStatusApprovals
        {
            get
            {
                int retVal = 0;
                // Returns 0 when the column is missing or null. A positive value makes
                // CanadianExpensesStyle report 999, and a value of exactly 1 makes
                // LoadCanadianExpensesStatuses also fetch RejectToID.
                if (systemDetailsDr.Table.Columns.Contains("ExpenseStatusApprovals") && systemDetailsDr["ExpenseStatusApprovals"] != System.DBNull.Value)
                {
                    retVal = Convert.ToInt32(systemDetailsDr["ExpenseStatusApprovals"]);
                }
                return retVal;
            }
        }

        public bool UseMultiLevelExpenseAnalysis
        {
            get
            {
                // Only an exact 1 enables it; any other number gives false.
                if (systemDetailsDr.Table.Columns.Contains("UseMultiLevelExpenseAnalysis") && systemDetailsDr["UseMultiLevelExpenseAnalysis"] != System.DBNull.Value)
                {
                    if (Convert.ToInt32(systemDetailsDr["UseMultiLevelExpenseAnalysis"]) == 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public bool ShowGLDimensionsInExpenseApproval
        {
            get
            {
                bool privApprove = false;

                // Returns false unless the system setting is exactly 1. After that, a non-negative
                // staff ApproveExpense value decides, just as in PrivApproveCurrentExpenses.
                if (systemDetailsDr.Table.Columns.Contains("ShowGLDimensionsInExpenseApproval") && systemDetailsDr["ShowGLDimensionsInExpenseApproval"] != System.DBNull.Value)
                {
                    //Test systemDetailsDr["ShowGLDimensionsInExpenseApproval"] for a value of 1
                    if (Convert.ToInt32(systemDetailsDr["ShowGLDimensionsInExpenseApproval"]) == 1)
                    {
                        if ((timesheetUserDr.Table.Columns.IndexOf("ApproveExpense") >= 0) && (timesheetUserDr["ApproveExpense"] != System.DBNull.Value))
                        {
                            var val = Convert.ToInt32(timesheetUserDr["ApproveExpense"]);
                            if (val >= 0)
                            {
                                //This is now looking good, now figure what to do with it
                                if (val > 0)
                                {
                                    //Approve Flag set for user in service fee system return true
                                    return true;
                                }
                                else
                                {
                                    //Approve Flag set for user in service fee system return false
                                    return false;
                                }
                            }
                        }
                        // With no staff-level value, any positive login expense-approval level
                        // shows the dimensions.
                        if (LoginPrivApproveExpense > 0)
                        {
                            privApprove = true;
                        }
                        else
                        {
                            switch (LoginPrivApproveExpense)
                            {
                                case 0:
                                    break;
                                case 1:
                                    if (LoginStaffID == TSStaffID)
                                    {
                                        privApprove = true;
                                    }
                                    break;
                                case 2:
                                    if (LoginStaffID == TSStaffID)
                                    {
                                        privApprove = false;
                                    }
                                    else if (LoginWorkgroupID != TSWorkgroupID)
                                    {
                                        privApprove = false;
                                    }
                                    break;
                                case 3:
                                    if (LoginWorkgroupID != TSWorkgroupID)
                                    {
                                        privApprove = false;
                                    }
                                    break;
                                case 4:
                                    if (LoginStaffID == TSStaffID)
                                    {
                                        privApprove = false;
                                    }
                                    else if (LoginWorkgroupID != TSWorkgroupID)
                                    {
                                        privApprove = false;
                                    }
                                    break;
                                case 5:
                                    if (LoginWorkgroupID != TSWorkgroupID)
                                    {
                                        privApprove = false;
                                    }
                                    break;
                                case 6:
                                    privApprove = true;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                return privApprove;
            }
        }

        public int CanadianExpensesStyle
        {
            get
            {
                int retVal = 0;
                // A missing column gives 0, while a DBNull value throws.
                if (systemDetailsDr.Table.Columns.Contains("CanadianExpensesStyle"))
                {
                    retVal = Convert.ToInt32(systemDetailsDr["CanadianExpensesStyle"]);
                }

                // Example: a CanadianExpensesStyle of 0 with ExpenseStatusApprovals of 2 returns
                // 999. Checks for a positive style, such as the one in PrivApproveCurrentExpenses,
                // then treat it as the Canadian style.
                if (retVal == 0 && this.ExpenseStatusApprovals > 0)
                {
                    //This implements the expense status approval but uses the canadian expenses form
                    retVal = 999;
                }
                return retVal;
            }
        }

        private void LoadCanadianExpensesStatuses()
        {
            // Loads the status table once per instance. Every status helper below calls this first
            // and then reads expensesStatusesDS.
            if (expensesStatusesDS == null)
            {
                //Load collections

                try
                {
                    if (connectedOnline)
                    {
                        // RejectToID is only fetched when ExpenseStatusApprovals is exactly 1. The
                        // server queries use ISNULL to turn null flags into 0.
                        if (this.ExpenseStatusApprovals == 1)
                        {
                            expensesStatusesDS = PELNELINServerSQL.SelectDataSet("SELECT [ExpenseStatusID],[Description],[Status],[Submitted]=CAST(ISNULL([Submitted],0) as int),[WIPApproved]=CAST(ISNULL([WIPApproved],0) as int),[ClaimApproved]=CAST(ISNULL([ClaimApproved],0) as int),[Rejection]=CAST(ISNULL([Rejection],0) as int),[RejectToID]=CAST(ISNULL([RejectToID],0) as int) FROM tblExpensesStatuses ORDER BY Status ASC", new object[] { });
                        }
                        else
                        {
                            expensesStatusesDS = PELNELINServerSQL.SelectDataSet("SELECT [ExpenseStatusID],[Description],[Status],[Submitted]=CAST(ISNULL([Submitted],0) as int),[WIPApproved]=CAST(ISNULL([WIPApproved],0) as int),[ClaimApproved]=CAST(ISNULL([ClaimApproved],0) as int),[Rejection]=CAST(ISNULL([Rejection],0) as int) FROM tblExpensesStatuses ORDER BY Status ASC", new object[] { });
                        }
                    }
                    else
                    {
                        // The local table is read without ISNULL, so nulls are replaced with 0 in
                        // the loop below.
                        expensesStatusesDS = PELNELINLocalSQL.SelectDataSet("SELECT [ExpenseStatusID],[Description],[Status],[Submitted],[WIPApproved],[ClaimApproved],[Rejection] FROM PELNELINExpensesStatuses ORDER BY Status ASC", new object[] { });
                    }

                    // Rows arrive in ascending Status order, and CanadianApprovalStatus depends on
                    // that order for its level count.
                    foreach (DataRow dr in expensesStatusesDS.Tables[0].Rows)
                    {
                        for (int i = 0; i < dr.Table.Columns.Count; i++)
                        {
                            if (dr[i] == System.DBNull.Value)
                            {
                                try
                                {
                                    // An assignment that fails, for instance on a column that
                                    // cannot hold 0, is ignored, and that cell stays DBNull.
                                    dr[i] = 0;
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Clearing the cache on failure makes the next helper call try the load again.
                    // Until then the helpers return their defaults.
                    expensesStatusesDS = null;
                }
            }
        }

        public int CanadianStatusDraft
        {
            get
            {
                int retVal = 0;

                // Draft is the first status, in Status order, with no submitted, approved or
                // rejection flag. The result is 0 when no such status exists or the load failed.
                LoadCanadianExpensesStatuses();

                if (expensesStatusesDS != null && expensesStatusesDS.Tables.Count == 1 && expensesStatusesDS.Tables[0].Rows.Count > 0)
                {
                    //Check if we can find the approved status already, if not return 0
                    foreach (DataRow dr in expensesStatusesDS.Tables[0].Rows)
                    {
                        if (Convert.ToInt32(dr["Submitted"]) == 0 && Convert.ToInt32(dr["WipApproved"]) == 0 && Convert.ToInt32(dr["ClaimApproved"]) == 0 && Convert.ToInt32(dr["Rejection"]) == 0)
                        {
                            retVal = Convert.ToInt32(dr["ExpenseStatusID"]);
                            break;
                        }
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// The status an expense takes when it is submitted for approval at the given level: the
        /// level-th submitted status that is neither approved nor a rejection, in Status order.
        /// 0 when there is none.
        /// </summary>
        public int CanadianApprovalStatus(int approvalLevel)
        {
            int retVal = 0;

            LoadCanadianExpensesStatuses();

            if (expensesStatusesDS != null && expensesStatusesDS.Tables.Count == 1 && expensesStatusesDS.Tables[0].Rows.Count > 0)
            {
                int level = 0;
                // Example: rows in order are A (draft), B and C (submitted only) and D (approved).
                // Level 1 gives B's ID, level 2 gives C's, and level 3 or 0 gives 0.
                foreach (DataRow dr in expensesStatusesDS.Tables[0].Rows)
                {
                    if (Convert.ToInt32(dr["Submitted"]) == 1 && Convert.ToInt32(dr["WipApproved"]) == 0 && Convert.ToInt32(dr["ClaimApproved"]) == 0 && Convert.ToInt32(dr["Rejection"]) == 0)
                    {
                        level++;
                        if (level == approvalLevel)
                        {
                            retVal = Convert.ToInt32(dr["ExpenseStatusID"]);
                            break;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// An expense can be submitted while it has no status, or a status that is neither
        /// submitted nor approved (draft or rejected).
        /// </summary>
        public bool CanadianExpenseIsSubmittable(int expenseStatusID)
        {
            // 0 means the expense has no status yet, so it is submittable without loading the
            // table.
            if (expenseStatusID == 0)
            {
                return true;
            }

            LoadCanadianExpensesStatuses();

            if (expensesStatusesDS != null && expensesStatusesDS.Tables.Count == 1)
            {
                foreach (DataRow dr in expensesStatusesDS.Tables[0].Rows)
                {
                    if (Convert.ToInt32(dr["ExpenseStatusID"]) == expenseStatusID)
                    {
                        // Rejection is not tested, so a rejection status with Submitted 0 counts
                        // as submittable. An ID that is not in the table returns false.
                        return Convert.ToInt32(dr["Submitted"]) == 0 && Convert.ToInt32(dr["WipApproved"]) == 0 && Convert.ToInt32(dr["ClaimApproved"]) == 0;
                    }
                }
            }
            return false;
        }

        public string WIPStatusDescription(int expenseStatusID)
        {
            // Returns an empty string when the ID is not in the table or the load failed.
            string retVal = "";

            LoadCanadianExpensesStatuses();

            if (expensesStatusesDS != null && expensesStatusesDS.Tables.Count == 1)
            {
                foreach (DataRow dr in expensesStatusesDS.Tables[0].Rows)
                {
                    if (Convert.ToInt32(dr["ExpenseStatusID"]) == expenseStatusID)
                    {
                        retVal = Convert.ToString(dr["Description"]);
                        break;
                    }
                }
            }
            return retVal;
        }

        public string WIPRejectionDescription(int expenseRejectionID)
        {
            string retVal = "";

            // Rejection reasons are cached like the statuses, but with no try here, so any
            // exception from the query is not caught. A null result is fetched again on the next
            // call.
            if (expensesRejectReasonsDS == null)
            {
                if (connectedOnline)
                {
                    expensesRejectReasonsDS = PELNELINServerSQL.SelectDataSet("SELECT [ExpenseRejectionID],[RejectionReason] FROM tblExpensesRejectionReasons", new object[] { });
                }
                else
                {
                    expensesRejectReasonsDS = PELNELINLocalSQL.SelectDataSet("SELECT [ExpenseRejectionID],[RejectionReason] FROM PELNELINExpensesRejectionReasons", new object[] { });
                }
            }

            if (expensesRejectReasonsDS != null && expensesRejectReasonsDS.Tables.Count == 1)
            {
                foreach (DataRow dr in expensesRejectReasonsDS.Tables[0].Rows)
                {
                    if (Convert.ToInt32(dr["ExpenseRejectionID"]) == expenseRejectionID)
                    {
                        retVal = Convert.ToString(dr["RejectionReason"]);
                        break;
                    }
                }
            }
            // Returns an empty string for an unknown rejection ID.
            return retVal;
        }

        #endregion
    }
}
