/*
 * Uploads timesheet entries that were changed offline to the server, then reloads the local copies
 * from it. TimesheetSyncTrace takes one of two paths. The first is a single server procedure call,
 * used when there is no local database and the locking bit is clear. The second pushes each marked
 * row through insert, update or delete procedures and then syncs the period's note. Both paths end
 * by reading the staff's LastApproved date and calling CreateTimesheetDetails and
 * RefreshExpensesApprovalStatus to refresh local tables. Shared fields tie the calls together:
 * timesheetRefreshRequired, the HasCreatedByApplicationID cache, newExpensesSelectedForApproval
 * and timesheetUserDr.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using GarraLix.Interfaces;
using GarraLix.Database;
using Newtonsoft.Json;

namespace GarraLix.Services
{
	// Represents an PELNELINUser
	public partial class PELNELINUser : ITimesheetUser
	{
		// Upload any outstanding timesheet changes
		public string TimesheetSyncTrace(int timesheetID, bool traceit)
		{
			Timesheets.debugCheck(10);
			// Trace text is appended here only when traceit is true, so callers that pass false
			// always get an empty string back. The result is also empty when the user is offline.
			string s = "";
			if (ConnectedOnline)
			{
				// Synchronise current selected timesheet
				try
				{
					// Every step below runs inside this transaction. The finally block ends it
					// even when a server or local call throws. The empty catch swallows the
					// exception, so the method still returns whatever trace text was gathered
					// before the failure.
					PmsSqliteDB.UserSqliteBeginTransaction();
					// The bypass preference is read as an integer bit set. Only its 512 bit is
					// tested, at the usesTimesheetLocking line below.
					int bypassProcessingOptions = Convert.ToInt32(GetEmpprefOption((int)EmployeePreference.BypassProcessingOptions));
					bool currentExpenseSubmitRequired = Convert.ToBoolean(CustomOption("OPTIONS", "EXPENSE_SUBMIT_REQUIRED_INTERNAL", "false"));
					int recordsUpdated = 0;
					// Seeding from timesheetRefreshRequired means a refresh that was requested
					// earlier still triggers the detail reload at the end, even when this call
					// uploads nothing.
					bool recordsSubmitted = timesheetRefreshRequired;
					bool supportLocalSQL = PELNELINGlobal.HasLocalDatabase();
					// BEGIN TIMESHEET
					DateTime tsPeriodStart = DateTime.Now.Date;
					// Both period dates default to today. They are replaced from the server result
					// row or from the local timesheet row, and they are used only by the non-TSC
					// reload near the end.
					DateTime tsPeriodEnd = DateTime.Now.Date;
					// Worked example: an option value of 512 gives 512 & 512 = 512, which is not
					// zero, so locking is false and the row-by-row path runs. An option value of 0
					// gives true.
					bool usesTimesheetLocking = (bypassProcessingOptions & 512) == 0;
					if (!supportLocalSQL && usesTimesheetLocking) // Using Procedures
					{
						int attempt = 0;
						// The post-increment caps this loop at two calls. The first check compares
						// 0 with 2 and the second compares 1 with 2. Setting attempt to 2 after a
						// clean result makes the next check (2 < 2) fail, so success ends the
						// loop. A nonzero UpdateableCheckError leaves attempt alone, so the
						// procedure is tried once more.
						while (attempt++ < 2)
						{
							// Values bind to the placeholders strictly in order. The boolean
							// options travel as 0 or 1 integers, and localDBID identifies this
							// client's rows on the server.
							DataSet syncResults = PELNELINServerSQL.SelectDataSet("tsp_PELNELINServerTimesheetSync ?@TSStaffID@?@LoginStaffID@?@TimesheetID@?@BypassUpdateableStatusCheck@?@CurrentExpenseSubmitRequired@?@ExpensesEnabled@?@ShowStateColumns@?@ReverseIandE@?@LocalDBID@",
							new object[] { currentTSStaffID, currentLoginStaffID, timesheetID, 0, Convert.ToInt32(currentExpenseSubmitRequired), Convert.ToInt32(ExpensesEnabled), Convert.ToInt32(ShowStateColumns), Convert.ToInt32(ReverseIandE), localDBID });// Don't bypass Updateable Status Check
							// A result is used only when it has exactly one table with at least
							// one row. Anything else breaks out at once, leaving the period dates
							// at today and the expense list unchanged.
							if (syncResults != null && syncResults.Tables.Count == 1 && syncResults.Tables[0].Rows.Count > 0)
							{
								// The server's list of new expense WIP IDs replaces any list kept
								// from an earlier sync. It is taken even on a pass that reports an
								// updateable error.
								newExpensesSelectedForApproval = syncResults.Tables[0].Rows[0]["NewExpenseWIPIDList"].ToString();
								int timesheetUpdateableCheckError = Convert.ToInt32(syncResults.Tables[0].Rows[0]["UpdateableCheckError"]);
								recordsUpdated = Convert.ToInt32(syncResults.Tables[0].Rows[0]["RecordsUpdated"]);
								tsPeriodStart = Convert.ToDateTime(syncResults.Tables[0].Rows[0]["PeriodStart"]).Date;
								tsPeriodEnd = Convert.ToDateTime(syncResults.Tables[0].Rows[0]["PeriodEnd"]).Date;
								if (timesheetUpdateableCheckError == 0) // No errors - time added/updated - now refresh the timesheet
								{
									attempt = 2;
									DateTime newLastApproved = Convert.ToDateTime(syncResults.Tables[0].Rows[0]["LastApproved"]);
									// The new date is written into the cached user row before
									// LoadTimesheetPeriods runs, because the period list is built
									// from that row. SetTSCCurrentTimesheet then re-selects the
									// current period from the reloaded list.
									if (newLastApproved != TSLastApproved)
									{
										timesheetUserDr["LastApproved"] = newLastApproved;
										LoadTimesheetPeriods();
										SetTSCCurrentTimesheet();
									}
								}
							}
							else
							{
								break;
							}
						}
					}
					else
					{
						// A value of -1 means the probe has not run yet. The probe caches the
						// count of matching procedure parameters, either 0 or 1, so later rows
						// pick the matching insert and update variants. The error code is cleared
						// first so that a stale 401 from an earlier call is not read as this
						// query's result. A 401 puts the cache back to -1, so the next sync probes
						// again.
						if (HasCreatedByApplicationID == -1)
						{
							PmsServerIO.httpErrorCode = 0;
							HasCreatedByApplicationID = Convert.ToInt32(PELNELINServerSQL.SelectScalar("select count(*) from INFORMATION_SCHEMA.PARAMETERS where SPECIFIC_NAME = 'tsp_PELNELINInsertTimeLine' AND PARAMETER_NAME = '@CreatedByApplicationID'"));
							if (PmsServerIO.httpErrorCode == 401)
								HasCreatedByApplicationID = -1;
						}

						// This path rebuilds the list from empty, appending one "wipid;" entry for
						// each expense row that is inserted below.
						newExpensesSelectedForApproval = "";
						// Get local timesheet
						DataSet LocalSQLDataSet;
						string tablePrefix = "";
						if (supportLocalSQL)
						{
							LocalSQLDataSet = PELNELINLocalSQL.SelectNamedDataSet("timesheet", "select * from PELNELINTimesheet where tsh_unique_ref = ?", new object[] { timesheetID });
						}
						else
						{
							// With the "tbl" prefix the same select text reads the server tables
							// instead of the local ones. The server-side updates and deletes below
							// also filter on tt_LocalDBID, so they touch only this client's rows.
							tablePrefix = "tbl";
							LocalSQLDataSet = PELNELINServerSQL.SelectNamedDataSet("timesheet", "select * from tblPELNELINTimesheet where tsh_unique_ref = ?", new object[] { timesheetID });
						}

						bool recordUpdateApplied = false;
						bool updateErrorExists = false;
						bool expenseUpdateErrorExists = false;
						// By default only rows with tt_Status above 2 are picked up. With expense
						// submit required, status-2 expenses that already have a server WIPID are
						// also sent. For example, a status-2 row of charge type 5 with WIPID 17 is
						// selected only when that option is on.
						string submittedTimeRule = " and tt_Status > 2 ";
						if (currentExpenseSubmitRequired == true)
						{
							submittedTimeRule = " and (tt_Status > 2 or (tt_status = 2 and tt_WIPID > 0 and tt_ChargeTypeID in (5,25))) ";
						}

						// This prefix sits in front of the date test inside the expense clause.
						// With expenses enabled the clause reads (tt_Approved = 0 OR tt_Date
						// between start and end), so unapproved expenses from any date are also
						// sent.
						string expenseApprovedRule = "";
						if (ExpensesEnabled == true)
						{
							expenseApprovedRule = " tt_Approved = 0 OR ";
						}

						// Nothing is pushed unless exactly one timesheet row matched the ID.
						// Otherwise the code skips straight to the server refresh below.
						if (LocalSQLDataSet != null && LocalSQLDataSet.Tables[0].Rows.Count == 1)
						{
							tsPeriodStart = Convert.ToDateTime(LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"]).Date;
							tsPeriodEnd = Convert.ToDateTime(LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"]).Date;

							// This query is the TSC form. It takes work entries (charge types 4
							// and 24) only on the period's end date, and expenses across the
							// period. Its parameters are staff, end date, start, end and the
							// offline marker, five in all.
							string sqlTimeTrans = "select tt_ClientID,tt_JobID,tt_StageID,tt_Approved,tt_Date,tt_TSDay,tt_PostingDate,tt_ChargeAcID,tt_Units,tt_RateType,tt_Detail,tt_WIPID,tt_Rate,tt_ChargeTypeID,tt_Status,tt_ParentWIPID,tt_Amount,tt_CreatedOffline, tt_StateID, tt_Submitted, datetime(tt_StartDateTime) as tt_StartDateTime, tt_WIPStatusID,tt_WIPLastStatusProcessedByID,tt_WIPStatusAssignedToID,tt_WIPRejectionID " +
								"from " + tablePrefix + "PELNELINTimeTrans " +
								"WHERE tt_StaffID = ? " +
								" AND ((tt_ChargeTypeID in (4,24) and tt_Date = ?) OR (tt_ChargeTypeID in (5,25) and (" + expenseApprovedRule + " tt_Date between ? AND ?))) " +
								" AND tt_ModifiedOffline = ? " + submittedTimeRule;

							// This query is the non-TSC form. It takes work entries from the whole
							// period, so it needs six parameters: staff, start, end, start, end
							// and the offline marker.
							string sqlTimeTransThreaded = "select tt_ClientID,tt_JobID,tt_StageID,tt_Approved,tt_Date,tt_TSDay,tt_PostingDate,tt_ChargeAcID,tt_Units,tt_RateType,tt_Detail,tt_WIPID,tt_Rate,tt_ChargeTypeID,tt_Status,tt_ParentWIPID,tt_Amount,tt_CreatedOffline, tt_StateID, tt_Submitted, datetime(tt_StartDateTime) as tt_StartDateTime, tt_WIPStatusID,tt_WIPLastStatusProcessedByID,tt_WIPStatusAssignedToID,tt_WIPRejectionID " +
								"from " + tablePrefix + "PELNELINTimeTrans " +
								"WHERE tt_StaffID = ? " +
								" AND ((tt_ChargeTypeID in (4,24) and tt_Date between ? AND ?) OR (tt_ChargeTypeID in (5,25) and (" + expenseApprovedRule + "tt_Date between ? AND ?)))  " +
								" AND tt_ModifiedOffline = ? " + submittedTimeRule;

							// The insert and update variants append StateID and
							// CreatedByApplicationID placeholders to these base texts. Each
							// argument array below must therefore add the matching values at its
							// end, in the same order.
							string sqlInsertDB = "tsp_PELNELINInsertTimeLine?@ClientID@?@JobID@?@ChargeAcID@?@ChargeTypeID@?@StageID@?@Units@?@ChargeControlID@?@PostedByStaffID@?@StaffID@?@Date@?@TSDay@?@PostingDate@?@Detail@?@RateType@?@Rate@?@CostRate@?@ParentWIPID@?@Imported@?@StartDateTime@";
							string sqlUpdateDB = "tsp_PELNELINUpdateTimeLine?@WIPID@?@WIPIDs@?@ClientID@?@JobID@?@ChargeAcID@?@ChargeTypeID@?@StageID@?@Units@?@PostedByStaffID@?@StaffID@?@Date@?@TSDay@?@PostingDate@?@Detail@?@RateType@?@Rate@?@CostRate@?@ParentWIPID@?@StartDateTime@";
							string sqlDeleteDB = "tsp_PELNELINDeleteTimeLine?@WIPID@";

							Timesheets.debugCheck(20);
							// loop now as above updates may process records after they have been read below
							for (int intTimesThroughLoop = 1; intTimesThroughLoop < 4 && !updateErrorExists; intTimesThroughLoop++)
							{
								// The previous pass's "updates" table is dropped first. Otherwise
								// Merge would combine its rows with this pass's result and resend
								// them.
								if (LocalSQLDataSet.Tables.IndexOf("updates") != -1)
								{
									LocalSQLDataSet.Tables.Remove("updates");
								}
								// Under TSC the shorter query is used, so the period end is bound
								// where the work-date equality expects it.
								if (TSTSCapplies == true)
								{
									if (supportLocalSQL)
									{
										LocalSQLDataSet.Merge(PELNELINLocalSQL.SelectNamedDataSet("updates", sqlTimeTrans, new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], intTimesThroughLoop }));
									}
									else
									{
										LocalSQLDataSet.Merge(PELNELINServerSQL.SelectNamedDataSet("updates", sqlTimeTrans, new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], intTimesThroughLoop }));
									}
								}
								else
								{
									if (supportLocalSQL)
									{
										LocalSQLDataSet.Merge(PELNELINLocalSQL.SelectNamedDataSet("updates", sqlTimeTransThreaded, new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], intTimesThroughLoop }));
									}
									else
									{
										LocalSQLDataSet.Merge(PELNELINServerSQL.SelectNamedDataSet("updates", sqlTimeTransThreaded, new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], intTimesThroughLoop }));
									}
								}
								// Rows are handled in the order the query returned them. Each one
								// is routed by its tt_CreatedOffline, tt_Status and tt_WIPID
								// values.
								foreach (DataRow dr in LocalSQLDataSet.Tables["updates"].Rows)
								{
									// recordUpdateApplied is never reset, so the updateable check
									// below runs once per call, on the first selected row of any
									// pass.
									if (recordUpdateApplied == false)
									{
										recordUpdateApplied = true;
										// The count starts at 1, so with expenses disabled the
										// lock check always runs. With expenses enabled it runs
										// only when changed work entries exist, so a sync that
										// carries only expenses skips the lock check.
										int expensesSelectedForApprovalCount = 1;
										if (ExpensesEnabled == true)
										{
											if (TSTSCapplies == false)
											{
												if (supportLocalSQL)
												{
													expensesSelectedForApprovalCount = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 and tt_ChargeTypeID in (4,24) AND tt_Date between ? and ?", new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"]
											, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], intTimesThroughLoop }));
												}
												else
												{
													expensesSelectedForApprovalCount = Convert.ToInt32(PELNELINServerSQL.SelectScalar("select count(*) from tblPELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 and tt_ChargeTypeID in (4,24) AND tt_Date between ? and ? AND tt_LocalDBID = ?", new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"]
											, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], localDBID }));
												}
											}
											else
											{
												if (supportLocalSQL)
												{
													expensesSelectedForApprovalCount = Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 and tt_ChargeTypeID in (4,24) AND tt_Date = ?", new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"]
											, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], intTimesThroughLoop }));
												}
												else
												{
													expensesSelectedForApprovalCount = Convert.ToInt32(PELNELINServerSQL.SelectScalar("select count(*) from tblPELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 and tt_ChargeTypeID in (4,24) AND tt_Date = ? AND tt_LocalDBID = ?", new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"]
											, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], localDBID }));
												}
											}
										}
										// When the period can no longer be changed on the server,
										// pending offline rows are deleted locally instead of
										// being uploaded. The server copies are reloaded later
										// because recordsSubmitted is set.
										if (expensesSelectedForApprovalCount > 0 && CheckUpdateableStatus(timesheetID, Convert.ToDateTime(LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"])) == false)
										{
											// With expenses enabled, only work rows are discarded
											// and the sync continues for expenses, with work rows
											// skipped from then on. With expenses disabled, every
											// pending row is discarded and updateErrorExists ends
											// the loops.
											string withWipAndExpenses = "";
											if (ExpensesEnabled == true)
											{
												expenseUpdateErrorExists = true;
												withWipAndExpenses = " and tt_ChargeTypeID in (4,24) "; // we only delete work records
											}
											else
											{
												updateErrorExists = true;
											}
											recordsSubmitted = true;
											if (TSTSCapplies == false)
											{
												if (supportLocalSQL)
												{
													PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 " + withWipAndExpenses + " AND tt_Date between ? and ?", new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"]
										, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], intTimesThroughLoop });
												}
												else
												{
													PELNELINServerSQL.ExecuteNonQuery("delete from tblPELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 " + withWipAndExpenses + " AND tt_Date between ? and ? AND tt_LocalDBID = ?", new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"]
										, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], localDBID });
												}
											}
											else
											{
												if (supportLocalSQL)
												{
													PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 " + withWipAndExpenses + " AND tt_Date = ?", new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"]
										, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_start"], LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], intTimesThroughLoop });
												}
												else
												{
													PELNELINServerSQL.ExecuteNonQuery("delete from tblPELNELINTimeTrans where tt_StaffID = ? AND tt_ModifiedOffline <> 0 " + withWipAndExpenses + " AND tt_Date = ? AND tt_LocalDBID = ?", new object[] { LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_emp_no"]
										, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], localDBID });
												}
											}
											if (updateErrorExists == true) // break out if timesheet error or only wips were deleted
											{
												break;
											}
										}
									}
									// Because && binds tighter than ||, this reads as "no expense
									// error, or the row is not charge type 4 or 24". After an
									// expense error, work rows are skipped, since their local
									// copies were just deleted, while expenses still go through.
									if ((expenseUpdateErrorExists == false || Convert.ToInt32(dr["tt_ChargeTypeID"]) != 4 && Convert.ToInt32(dr["tt_ChargeTypeID"]) != 24))
									{
										if (traceit)
											s = string.Format("{0}{1}\n", s, "Record selected");
										if (traceit)
											s = string.Format("{0}starttime{1}\n", s, dr["tt_StartDateTime"].ToString());

										if (traceit)
											s = string.Format("{0}starttime type{1}\n", s, dr.Table.Columns["tt_StartDateTime"].DataType.ToString());
										// Branch choice works as follows. Created offline and not
										// status 20 means insert. Otherwise, not status 20 means
										// update. Status 20 with a positive WIPID means delete on
										// the server and then locally. Status 20 with a negative
										// WIPID means delete locally only. A status-20 row with
										// WIPID 0 matches no branch.
										if (Convert.ToInt32(dr["tt_CreatedOffline"]) > 0 && Convert.ToInt32(dr["tt_Status"]) != 20)
										{
											if (traceit)
												s = string.Format("{0}{1}\n", s, "Will be inserted");
											object execResult;
											// Argument order for the insert procedure:
											// ChargeControlID is fixed at 1, LoginStaffID is the
											// poster and TSStaffID is the staff. Rate and CostRate
											// go as DBNull, so the row's own tt_Rate is not sent.
											// The state variant is used only for work rows when
											// state columns are shown.
											if (ShowStateColumns == true
												&& (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 4 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 24))
											{
												// The value 1 means the probe found the parameter. A
												// value of 0, or -1 after a 401, falls back to the
												// call without CreatedByApplicationID.
												if (HasCreatedByApplicationID == 1)
												{
													execResult = PELNELINServerSQL.SelectScalar(sqlInsertDB + "?@StateID@?@CreatedByApplicationID@",
													new object[] { dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], 1, LoginStaffID
													, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], imported, dr["tt_StartDateTime"], dr["tt_StateID"], CreatedByApplicationID });
													if (traceit)
														s = string.Format("{0}{1}\n", s, "Has State and createdbyapplicationid columns");
												}
												else
												{
													execResult = PELNELINServerSQL.SelectScalar(sqlInsertDB + "?@StateID@",
													new object[] { dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], 1, LoginStaffID
													, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], imported, dr["tt_StartDateTime"], dr["tt_StateID"] });
													if (traceit)
														s = string.Format("{0}{1}\n", s, "Has State columns");
												}
											}
											else
											{
												if (ExpensesEnabled == true)
												{
													if (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 5 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 25)
													{ // Expense
														// Expense inserts go through PELNELINFxExpense rather
														// than the time-line procedure.
														execResult = PELNELINFxExpense.UpdateServerWipExpense("insert", dr, PELNELINLocalSQL, PELNELINServerSQL, this);
													}
													else if (HasCreatedByApplicationID == 1)
													{
														if (traceit)
															s = string.Format("{0}BeforeSelect ErrorMessage{1}\n", s, PELNELINServerSQL.ErrorMessage());
														execResult = PELNELINServerSQL.SelectScalar(sqlInsertDB + "?@CreatedByApplicationID@",
														new object[] { dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], 1, LoginStaffID
													, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], imported, dr["tt_StartDateTime"], CreatedByApplicationID });
														if (traceit)
															s = string.Format("{0}{1}\n", s, "Has createdbyapplicationid columns");
														if (traceit)
															s = string.Format("{0}ChargeAcID{1}\n", s, dr["tt_ChargeAcID"].ToString());
														if (traceit)
															s = string.Format("{0}ChargeTypeID{1}\n", s, dr["tt_ChargeTypeID"].ToString());
														if (traceit)
															s = string.Format("{0}Units{1}\n", s, dr["tt_Units"].ToString());
														if (traceit)
															s = string.Format("{0}text{1}\n", s, dr["tt_Detail"].ToString());
														if (traceit)
															s = string.Format("{0}PostingDate{1}\n", s, dr["tt_PostingDate"].ToString());
														if (traceit)
															s = string.Format("{0}ParentWIPID{1}\n", s, dr["tt_ParentWIPID"].ToString());
														if (traceit)
															s = string.Format("{0}StageID{1}\n", s, dr["tt_StageID"].ToString());
														if (traceit)
															s = string.Format("{0}starttime{1}\n", s, dr["tt_StartDateTime"].ToString());

														if (traceit)
															s = string.Format("{0}starttime type{1}\n", s, dr.Table.Columns["tt_StartDateTime"].DataType.ToString());

														if (traceit)
															s = string.Format("{0}tsday type{1}\n", s, dr.Table.Columns["tt_TSDay"].DataType.ToString());
														if (traceit)
															s = string.Format("{0}postingdate type{1}\n", s, dr.Table.Columns["tt_PostingDate"].DataType.ToString());
														if (traceit)
															s = string.Format("{0}ErrorMessage{1}\n", s, PELNELINServerSQL.ErrorMessage());
													}
													else
													{
														execResult = PELNELINServerSQL.SelectScalar(sqlInsertDB,
														new object[] { dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], 1, LoginStaffID
													, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], imported, dr["tt_StartDateTime"] });
														if (traceit)
															s = string.Format("{0}{1}\n", s, "Has NO State and createdbyapplicationid columns");
													}
												}
												else if (HasCreatedByApplicationID == 1)
												{
													execResult = PELNELINServerSQL.SelectScalar(sqlInsertDB + "?@CreatedByApplicationID@",
													new object[] { dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], 1, LoginStaffID
													, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], imported, dr["tt_StartDateTime"], CreatedByApplicationID });
													if (traceit)
														s = string.Format("{0}{1}\n", s, "Has createdbyapplicationid columns");
													if (traceit)
														s = string.Format("{0}ChargeAcID{1}\n", s, dr["tt_ChargeAcID"].ToString());
													if (traceit)
														s = string.Format("{0}ChargeTypeID{1}\n", s, dr["tt_ChargeTypeID"].ToString());
													if (traceit)
														s = string.Format("{0}Units{1}\n", s, dr["tt_Units"].ToString());
													if (traceit)
														s = string.Format("{0}text{1}\n", s, dr["tt_Detail"].ToString());
													if (traceit)
														s = string.Format("{0}PostingDate{1}\n", s, dr["tt_PostingDate"].ToString());
													if (traceit)
														s = string.Format("{0}ParentWIPID{1}\n", s, dr["tt_ParentWIPID"].ToString());
													if (traceit)
														s = string.Format("{0}StageID{1}\n", s, dr["tt_StageID"].ToString());
													if (traceit)
														s = string.Format("{0}starttime{1}\n", s, dr["tt_StartDateTime"].ToString());

													if (traceit)
														s = string.Format("{0}starttime type{1}\n", s, dr.Table.Columns["tt_StartDateTime"].DataType.ToString());

													if (traceit)
														s = string.Format("{0}tsday type{1}\n", s, dr.Table.Columns["tt_TSDay"].DataType.ToString());
													if (traceit)
														s = string.Format("{0}postingdate type{1}\n", s, dr.Table.Columns["tt_PostingDate"].DataType.ToString());
													if (traceit)
														s = string.Format("{0}ErrorMessage{1}\n", s, PELNELINServerSQL.ErrorMessage());
												}
												else
												{
													execResult = PELNELINServerSQL.SelectScalar(sqlInsertDB,
													new object[] { dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"], 1, LoginStaffID
													, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], imported, dr["tt_StartDateTime"] });
													if (traceit)
														s = string.Format("{0}{1}\n", s, "Has NO State and createdbyapplicationid columns");
												}
											}
											// A null result leaves the local row unchanged with
											// its offline flags set, so the next sync selects and
											// sends it again.
											if (execResult != null)
											{
												// The procedure's scalar result is taken as the new
												// server WIPID. Only a positive value re-keys the
												// local row.
												int result = Convert.ToInt32(execResult);
												if (traceit)
													s = string.Format("{0}Insert status wipid={1}\n", s, result);
												if (result > 0)
												{
													if (supportLocalSQL)
													{
														// The row's temporary WIPID is swapped for the
														// server's and its flags are cleared. Worked
														// example: a local row with WIPID -3 comes back as
														// 1045, so it becomes 1045, and any row whose
														// tt_ParentWIPID was -3 then points at 1045. The
														// child update runs only when exactly one row was
														// re-keyed.
														recordsUpdated = PELNELINLocalSQL.ExecuteNonQuery("UPDATE PELNELINTimeTrans SET tt_ModifiedOffline = 0, tt_CreatedOffline = 0, tt_WIPID = ? WHERE tt_WIPID = ?", new object[] { result, dr["tt_WIPID"] });
														if (recordsUpdated == 1)
														{
															if (Convert.ToInt32(dr["tt_CreatedOffline"]) == 2) // expense
																newExpensesSelectedForApproval = newExpensesSelectedForApproval + result.ToString() + ";";
															// also need to update parentwipids in localdb (if a claim expense is created with note that we have to match childid)
															recordsUpdated = PELNELINLocalSQL.ExecuteNonQuery("UPDATE PELNELINTimeTrans SET tt_ParentWIPID = ? WHERE tt_ParentWIPID = ?", new object[] { result, dr["tt_WIPID"] });
														}
													}
													else
													{
														// The server-table form re-keys the same way,
														// limited by tt_LocalDBID to this client's rows.
														// recordsUpdated ends up holding the child-row
														// count, and that count is what the trace line
														// reports.
														recordsUpdated = PELNELINServerSQL.ExecuteNonQuery("UPDATE tblPELNELINTimeTrans SET tt_ModifiedOffline = 0, tt_CreatedOffline = 0, tt_WIPID = ? WHERE tt_WIPID = ? AND tt_LocalDBID = ?", new object[] { result, dr["tt_WIPID"], localDBID });
														if (recordsUpdated == 1)
														{
															if (Convert.ToInt32(dr["tt_CreatedOffline"]) == 2) // expense
																newExpensesSelectedForApproval = newExpensesSelectedForApproval + result.ToString() + ";";
															// also need to update parentwipids in localdb (if a claim expense is created with note that we have to match childid)
															recordsUpdated = PELNELINServerSQL.ExecuteNonQuery("UPDATE tblPELNELINTimeTrans SET tt_ParentWIPID = ? WHERE tt_ParentWIPID = ? AND tt_LocalDBID = ?", new object[] { result, dr["tt_WIPID"], localDBID });
														}
													}
													if (traceit)
														s = string.Format("{0}Updating WIPID in Localdb rows={1}\n", s, recordsUpdated);
												}
												// This flag is set for any non-null result,
												// including a WIPID of zero or below, so the reload
												// at the end still runs.
												recordsSubmitted = true;
											}
											else
											{
												if (traceit)
													s = string.Format("{0}Insert status wipid={1}\n", s, "NULL - Failed");
											}
										}
										else if (Convert.ToInt32(dr["tt_Status"]) != 20)
										{
											Timesheets.debugCheck(40);
											if (traceit)
												s = string.Format("{0}{1}\n", s, "Will be updated");
											// This starts as null because the recall branch may
											// assign nothing. A status-2 work row gets no update
											// call there, so its flags stay set.
											object execResult = null;
											if (ShowStateColumns == true
											&& (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 4 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 24))
											{
												// The update argument array begins with the row's
												// WIPID and an empty WIPIDs string. Its remaining
												// values mirror the insert layout, without
												// ChargeControlID or imported.
												if (HasCreatedByApplicationID == 1)
													execResult = PELNELINServerSQL.SelectScalar(sqlUpdateDB + "?@StateID@?@CreatedByApplicationID@",
													new object[] { dr["tt_WIPID"], "", dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"]
													, LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], dr["tt_StartDateTime"], dr["tt_StateID"], CreatedByApplicationID });
												else
													execResult = PELNELINServerSQL.SelectScalar(sqlUpdateDB + "?@StateID@",
													new object[] { dr["tt_WIPID"], "", dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"]
													, LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], dr["tt_StartDateTime"], dr["tt_StateID"] });
											}
											else
											{
												if (Convert.ToInt32(dr["tt_status"]) == 2) // do tt_tss calls otherwise PCS (and tt_submitted) may get out ov sync
												{
													// The recall procedure is treated as successful only
													// when it returns an empty string. Only then is the
													// local tt_Submitted flag cleared and, for expenses,
													// the expense sent again.
													object execResultUnsubmitTime = PELNELINServerSQL.SelectScalar("tsp_PELNELIN_EXP_RecallSubmit ?@WIPID@?@StaffID@?@UserID@",
													new object[] { dr["tt_WIPID"], TSStaffID, LoginStaffID });// if successful
													// Any exception in the recall handling is swallowed
													// here, so one bad row does not abort the remaining
													// rows or the outer transaction.
													try
													{
														if (Convert.ToString(execResultUnsubmitTime) == "")
														{
															// update local tt_Submitted flag - we have "force a Unsubmit" - even if no Server submit was done
															if (supportLocalSQL)
															{
																PELNELINLocalSQL.ExecuteNonQuery("UPDATE PELNELINTimeTrans SET tt_Submitted = 0, tt_SubmittedByID = ? WHERE tt_WIPID = ?", new object[] { LoginStaffID, dr["tt_WIPID"] });
															}
															else
															{
																PELNELINServerSQL.ExecuteNonQuery("UPDATE tblPELNELINTimeTrans SET tt_Submitted = 0, tt_SubmittedByID = ? WHERE tt_WIPID = ? AND tt_LocalDBID = ?", new object[] { LoginStaffID, dr["tt_WIPID"], localDBID });
															}

															// fetch new latest MobileApprovalStatus etc for current expense
															if (currentExpenseSubmitRequired == true & ExpensesEnabled == true)
															{
																if (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 5 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 25) // Expense
																{
																	execResult = PELNELINFxExpense.UpdateServerWipExpense("update", dr, PELNELINLocalSQL, PELNELINServerSQL, this);
																	if (Convert.ToString(execResult) == "OK")
																	{ // we dont want the remainder code to do the standard update (as we do a delete and insert via the updateserverwipexpense function
																		// After an "OK" from the expense update, execResult
																		// is nulled so the generic flag-clearing below is
																		// skipped. recordsSubmitted is still set so the
																		// reload runs.
																		execResult = null;
																		recordsSubmitted = true;
																	}
																}
															}
														}
													}
													catch
													{
													}
												}
												else if (ExpensesEnabled == true)
												{
													if (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 5 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 25) // Expense
													{
														execResult = PELNELINFxExpense.UpdateServerWipExpense("update", dr, PELNELINLocalSQL, PELNELINServerSQL, this);
													}
													else if (HasCreatedByApplicationID == 1)
														execResult = PELNELINServerSQL.SelectScalar(sqlUpdateDB + "?@CreatedByApplicationID@",// normal standard update
													new object[] { dr["tt_WIPID"], "", dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"]
													, LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], dr["tt_StartDateTime"], CreatedByApplicationID });
													else
														execResult = PELNELINServerSQL.SelectScalar(sqlUpdateDB,
													new object[] { dr["tt_WIPID"], "", dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"]
													, LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], dr["tt_StartDateTime"] });
												}
												else if (HasCreatedByApplicationID == 1)
												{
													execResult = PELNELINServerSQL.SelectScalar(sqlUpdateDB + "?@CreatedByApplicationID@",
													new object[] { dr["tt_WIPID"], "", dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"]
													, LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], dr["tt_StartDateTime"], CreatedByApplicationID });
												}
												else
												{
													execResult = PELNELINServerSQL.SelectScalar(sqlUpdateDB,
													new object[] { dr["tt_WIPID"], "", dr["tt_ClientID"], dr["tt_JobID"], dr["tt_ChargeAcID"], dr["tt_ChargeTypeID"], dr["tt_StageID"], dr["tt_Units"]
													, LoginStaffID, TSStaffID, dr["tt_Date"], dr["tt_TSDay"], dr["tt_PostingDate"], dr["tt_Detail"], dr["tt_RateType"], DBNull.Value, DBNull.Value, dr["tt_ParentWIPID"], dr["tt_StartDateTime"] });
												}
											}
											// Only an "OK" result clears the offline flags. Any
											// other non-null text keeps the row pending for the
											// next sync but still marks the sync as having
											// submitted something.
											if (execResult != null)
											{
												String result = Convert.ToString(execResult);
												if (traceit)
													s = string.Format("{0}Update status wipid={1}\n", s, result);
												if (result == "OK")
												{
													if (supportLocalSQL)
													{
														PELNELINLocalSQL.ExecuteNonQuery("UPDATE PELNELINTimeTrans SET tt_ModifiedOffline = 0, tt_CreatedOffline = 0 WHERE tt_WIPID = ?", new object[] { dr["tt_WIPID"] });
													}
													else
													{
														PELNELINServerSQL.ExecuteNonQuery("UPDATE tblPELNELINTimeTrans SET tt_ModifiedOffline = 0, tt_CreatedOffline = 0 WHERE tt_WIPID = ? AND tt_LocalDBID = ?", new object[] { dr["tt_WIPID"], localDBID });
													}
												}
												recordsSubmitted = true;
											}
											Timesheets.debugCheck(60);
										}
										else if (Convert.ToInt32(dr["tt_Status"]) == 20 && Convert.ToInt32(dr["tt_WIPID"]) > 0)
										{
											// Deletes route expenses through the expense helper
											// when expenses are enabled. Every other row uses the
											// delete procedure.
											object execResult;
											if (ExpensesEnabled == true)
											{
												if (Convert.ToInt32(dr["tt_ChargeTypeID"]) == 5 || Convert.ToInt32(dr["tt_ChargeTypeID"]) == 25) // Expense
												{
													execResult = PELNELINFxExpense.DeleteServerWipExpense(Convert.ToInt32(dr["tt_WIPID"]), PELNELINServerSQL);
												}
												else
												{
													execResult = PELNELINServerSQL.SelectScalar(sqlDeleteDB,
													new object[] { dr["tt_WIPID"] });
												}
											}
											else
											{
												execResult = PELNELINServerSQL.SelectScalar(sqlDeleteDB,
												new object[] { dr["tt_WIPID"] });
											}
											if (execResult != null)
											{
												// The local row is removed only after the server
												// confirms with "OK". With a local database, its
												// expense detail rows are removed first.
												if (Convert.ToString(execResult) == "OK")
												{
													if (supportLocalSQL)
													{
														if (ExpensesEnabled == true && Convert.ToInt32(dr["tt_WIPID"]) > 0)
														{
															PELNELINFxExpense.DeleteLocalWipExpenses(Convert.ToInt32(dr["tt_WIPID"]), PELNELINLocalSQL, currentTSStaffID, localDBID);
														}
														PELNELINLocalSQL.ExecuteNonQuery("DELETE FROM PELNELINTimeTrans WHERE tt_WIPID = ?", new object[] { dr["tt_WIPID"] });
													}
													else
													{
														PELNELINServerSQL.ExecuteNonQuery("DELETE FROM tblPELNELINTimeTrans WHERE tt_WIPID = ? AND tt_LocalDBID = ?", new object[] { dr["tt_WIPID"], localDBID });
													}
												}
												recordsSubmitted = true;
											}
										}
										else if (Convert.ToInt32(dr["tt_Status"]) == 20 && Convert.ToInt32(dr["tt_WIPID"]) < 0)
										{
											// A negative WIPID was never created on the server, so
											// the row and, with expenses enabled, its expense
											// details are removed only from the local store.
											if (supportLocalSQL)
											{
												if (ExpensesEnabled == true)
												{
													PELNELINFxExpense.DeleteLocalWipExpenses(Convert.ToInt32(dr["tt_WIPID"]), PELNELINLocalSQL, currentTSStaffID, localDBID);
												}
												PELNELINLocalSQL.ExecuteNonQuery("DELETE FROM PELNELINTimeTrans WHERE tt_WIPID = ?", new object[] { dr["tt_WIPID"] });
											}
											else
											{
												PELNELINServerSQL.ExecuteNonQuery("DELETE FROM tblPELNELINTimeTrans WHERE tt_WIPID = ? AND tt_LocalDBID = ?", new object[] { dr["tt_WIPID"], localDBID });
											}
											recordsSubmitted = true;
										}
									}
								}
							}
							Timesheets.debugCheck(70);
							// timesheet notes too
							if (supportLocalSQL && Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimesheetNote where StaffID = ? AND [Date] = ? AND ModifiedOffline = 1", new object[] { currentTSStaffID, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"] })) > 0)
							{
								int rowsUpdated = 0;
								String notes = Convert.ToString(PELNELINLocalSQL.SelectScalar("select Notes from PELNELINTimesheetNote where StaffID = ? AND [Date] = ?", new object[] { currentTSStaffID, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"] }));
								// An existing server note is overwritten. With no server note, one
								// is inserted only when the text is neither empty nor a single
								// space. Otherwise rowsUpdated is forced to 1, so a blank note
								// still has its local flag cleared without a server row being
								// created.
								if (Convert.ToInt32(PELNELINServerSQL.SelectScalar("select count(*) from tblPELNELINTimesheetNote where StaffID = ? AND [Date] = ?", new object[] { currentTSStaffID, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"] })) > 0)
								{
									rowsUpdated = PELNELINServerSQL.ExecuteNonQuery("update tblPELNELINTimesheetNote set Notes = ? where StaffID = ? AND [Date] = ?", new object[] { notes, currentTSStaffID, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"] });
								}
								else
								{
									if (notes != null && notes.Length > 0 && notes != " ")
										rowsUpdated = PELNELINServerSQL.ExecuteNonQuery("insert into tblPELNELINTimesheetNote (StaffID,[Date],Notes) values (?,?,?)", new object[] { currentTSStaffID, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"], notes });
									else
										rowsUpdated = 1;
								}
								// The local flag is cleared only when exactly one server row was
								// written. Otherwise the note stays marked and is retried on the
								// next sync.
								if (rowsUpdated == 1)
								{
									rowsUpdated = PELNELINLocalSQL.ExecuteNonQuery("UPDATE PELNELINTimesheetNote SET ModifiedOffline = 0 where StaffID = ? AND [Date] = ? AND ModifiedOffline = 1", new object[] { currentTSStaffID, LocalSQLDataSet.Tables["timesheet"].Rows[0]["tsh_period_end"] });
								}
							}
						}
						// Refresh Timesheet after sync - Ok to call in thread as this refesh process (without clearing against a localsql)
						// only updates master timesheet if no changes to server and Master is different

						Timesheets.debugCheck(75);
						// LastApproved always calculated on the server!
						DataSet syncServerResults = null;
						// The refresh needs exactly one staff row that has both columns and a
						// non-null LastApproved. Without that, it falls to the else branch, which
						// reloads only when something was submitted.
						syncServerResults = PELNELINServerSQL.SelectDataSet("tsp_PELNELINStaffDetails ?@StaffID@", new object[] { currentTSStaffID });
						if (syncServerResults != null && syncServerResults.Tables.Count == 1 && syncServerResults.Tables[0].Rows.Count == 1
							&& syncServerResults.Tables[0].Columns.Contains("ReadyToApproveDate") && syncServerResults.Tables[0].Columns.Contains("LastApproved")
							&& syncServerResults.Tables[0].Rows[0]["LastApproved"] != DBNull.Value)
						{
							DateTime serverLastApproved = Convert.ToDateTime(syncServerResults.Tables[0].Rows[0]["LastApproved"]);
							// Defaulting to LastApproved means that a null ReadyToApproveDate
							// makes the comparison below false, which sends the code down the
							// reset branch.
							DateTime myReadyToApproveDate = serverLastApproved;
							if (timesheetUserDr.Table.Columns.Contains("ReadyToApproveDate"))
							{
								timesheetUserDr["ReadyToApproveDate"] = syncServerResults.Tables[0].Rows[0]["ReadyToApproveDate"];
								if (timesheetUserDr["ReadyToApproveDate"] != DBNull.Value)
									myReadyToApproveDate = Convert.ToDateTime(timesheetUserDr["ReadyToApproveDate"]).Date;
								// Example: with LastApproved on day D and ready-to-approve on
								// D+14, timesheets in status 0 ending on D+7 and D+14 are set to
								// status 1, while one ending on D+21 is untouched. onlineOnly
								// picks whether the local or the server timesheet table is
								// changed.
								if (myReadyToApproveDate > serverLastApproved)
								{
									if (onlineOnly == false)
										PELNELINLocalSQL.ExecuteNonQuery("update PELNELINTimesheet set tsh_status = 1 where tsh_emp_no = ? and tsh_status = 0 and tsh_period_end > ? and tsh_period_end <= ?", new object[] { currentTSStaffID, serverLastApproved, myReadyToApproveDate });
									else
										PELNELINServerSQL.ExecuteNonQuery("update tblPELNELINTimesheet set tsh_status = 1 where tsh_emp_no = ? and tsh_status = 0 and tsh_period_end > ? and tsh_period_end <= ?", new object[] { currentTSStaffID, serverLastApproved, myReadyToApproveDate });
								}
								else
								{
									if (onlineOnly == false)
										PELNELINLocalSQL.ExecuteNonQuery("update PELNELINTimesheet set tsh_status = 0 where tsh_emp_no = ? and tsh_status = 1 and tsh_period_end > ? and tsh_period_end >= ?", new object[] { currentTSStaffID, serverLastApproved, myReadyToApproveDate });
									else
										PELNELINServerSQL.ExecuteNonQuery("update tblPELNELINTimesheet set tsh_status = 0 where tsh_emp_no = ? and tsh_status = 1 and tsh_period_end > ? and tsh_period_end >= ?", new object[] { currentTSStaffID, serverLastApproved, myReadyToApproveDate });
								}
							}
							// Without TSC, the processed timesheet's own period is always
							// reloaded. With TSC, the reload runs from LastApproved to
							// LatestHistoryPeriod, and only when LastApproved moved or something
							// was submitted.
							if (TSTSCapplies == false) // nontscaseintegrated
							{
								CreateTimesheetDetails(tsPeriodStart, tsPeriodEnd);
								RefreshExpensesApprovalStatus();
							}
							else if (serverLastApproved != TSLastApproved)
							{
								timesheetUserDr["LastApproved"] = serverLastApproved;
								LoadTimesheetPeriods(); // must update first variable LastApproved
								CreateTimesheetDetails(serverLastApproved, LatestHistoryPeriod);
								RefreshExpensesApprovalStatus();
								SetTSCCurrentTimesheet();
								// If the selected timesheet no longer exists locally after the
								// periods were rebuilt, selection falls back to the current week's
								// timesheet.
								if (timesheetID == SelectedTimesheet && Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimesheet where tsh_emp_no = ? and tsh_unique_ref = ?", new object[] { currentTSStaffID, timesheetID })) == 0)
									SelectedTimesheet = CurrentWeeksTimesheetID;
							}
							else if (recordsSubmitted == true)
							{
								Timesheets.debugCheck(81);
								CreateTimesheetDetails(TSLastApproved, LatestHistoryPeriod);
								Timesheets.debugCheck(82);
								RefreshExpensesApprovalStatus();
							}
						}
						else if (recordsSubmitted == true)
						{
							Timesheets.debugCheck(90);
							// This path is taken when the staff details could not be read. It
							// still reloads from the cached LastApproved so the local copies
							// reflect what was just sent.
							CreateTimesheetDetails(TSLastApproved, LatestHistoryPeriod); // these synchronised changes may alter wipstatus (eg create timer wip or update time)
							RefreshExpensesApprovalStatus();
							Timesheets.debugCheck(95);
						}
					}
				}
				catch
				{
				}
				finally
				{
					PmsSqliteDB.UserSqliteEndTransaction(false);
				}
			}
			return s;
		}

		// Upload any outstanding timesheet changes, then refresh the timesheet from the server
		public string TimesheetSync(int timesheetID)
		{
			// Tracing is off, so the returned string is empty. The pending-refresh flag is cleared
			// whenever the connection is up, including when the sync ended early in its swallowed
			// catch.
			string s = TimesheetSyncTrace(timesheetID, false);
			// A pending refresh has been done once the sync could reach the server.
			if (ConnectedOnline)
			{
				timesheetRefreshRequired = false;
			}
			return s;
		}

		// Download the timesheet user's time and expense entries dated from dateFrom to dateTo
		// into the local tables. Entries with changes not yet sent are kept as they are.
		// staffID 0 means the timesheet user.
		public void CreateTimesheetDetails(DateTime dateFrom, DateTime dateTo, int staffID = 0)
		{
			// There is nothing to refresh offline, or in online-only mode, where no local tables
			// are filled from here.
			if (!ConnectedOnline || onlineOnly)
			{
				return;
			}
			if (staffID == 0)
			{
				staffID = currentTSStaffID;
			}
			// Table 0 holds time and expense entries shaped like PELNELINTimeTrans: those dated in
			// the range and, with expenses on, expenses not yet approved. Table 1, with expenses
			// on, holds their expense details shaped like ASTWIPExpenses.
			DataSet details = PELNELINServerSQL.SelectDataSet("tsp_PELNELINTimesheetDetails ?@StaffID@?@LoginStaffID@?@StartDate@?@EndDate@?@ExpensesEnabled@",
				new object[] { staffID, currentLoginStaffID, dateFrom.Date, dateTo.Date, Convert.ToInt32(ExpensesEnabled) });
			// The server is queried before anything is deleted, so an unanswered request leaves
			// the local entries as they were.
			if (details == null || details.Tables.Count < 1)
			{
				return;
			}
			try
			{
				PmsSqliteDB.UserSqliteBeginTransaction();
				// Entries in the range that have no changes to send are replaced by the server's.
				PELNELINLocalSQL.ExecuteNonQuery("delete from PELNELINTimeTrans where tt_StaffID = ? and tt_Date between ? and ? and tt_WIPID > 0 and tt_ModifiedOffline = 0 and tt_CreatedOffline = 0",
					new object[] { staffID, dateFrom.Date, dateTo.Date.AddDays(1).AddSeconds(-1) });
				// Clone copies only the schema. Rows are then imported one by one, skipping server
				// entries whose local copy has unsent changes, so offline edits are not
				// overwritten. The delete above covers the whole last day: dateTo.Date plus one
				// day minus one second ends at 23:59:59 of that day.
				DataTable entries = details.Tables[0].Clone();
				foreach (DataRow dr in details.Tables[0].Rows)
				{
					if (Convert.ToInt32(PELNELINLocalSQL.SelectScalar("select count(*) from PELNELINTimeTrans where tt_WIPID = ? and (tt_ModifiedOffline <> 0 or tt_CreatedOffline <> 0)", new object[] { dr["tt_WIPID"] })) == 0)
					{
						entries.ImportRow(dr);
					}
				}
				SaveLocalRows("PELNELINTimeTrans", entries);
				if (details.Tables.Count > 1)
				{
					DataTable expenses = details.Tables[1].Clone();
					foreach (DataRow dr in details.Tables[1].Rows)
					{
						// The filter is built from an integer, so the Select expression is always
						// a plain number comparison. Expense details are kept only for entries
						// that were actually imported.
						if (entries.Select(string.Format("tt_WIPID = {0}", Convert.ToInt32(dr["WIPID"]))).Length > 0)
						{
							expenses.ImportRow(dr);
						}
					}
					SaveLocalRows("ASTWIPExpenses", expenses);
					// After saving, detail rows with a positive WIPID and no matching entry are
					// removed. Rows with negative, local-only IDs are kept.
					PELNELINLocalSQL.ExecuteNonQuery("delete from ASTWIPExpenses where WIPID > 0 and WIPID not in (select tt_WIPID from PELNELINTimeTrans)");
				}
			}
			catch
			{
			}
			finally
			{
				PmsSqliteDB.UserSqliteEndTransaction(false);
			}
		}

		// True while the timesheet ending periodEnd may still be changed on the server: under TSC
		// it must end after the last approved period and must not be waiting for approval.
		public bool CheckUpdateableStatus(int timesheetID, DateTime periodEnd)
		{
			// The default of true means that offline or non-TSC users can always update. Only the
			// two server checks below can turn it false.
			bool updateable = true;
			if (ConnectedOnline && TSTSCapplies)
			{
				DataSet staffDetails = PELNELINServerSQL.SelectDataSet("tsp_PELNELINStaffDetails ?@StaffID@", new object[] { currentTSStaffID });
				if (staffDetails != null && staffDetails.Tables.Count == 1 && staffDetails.Tables[0].Rows.Count == 1
					&& staffDetails.Tables[0].Columns.Contains("LastApproved") && staffDetails.Tables[0].Rows[0]["LastApproved"] != DBNull.Value)
				{
					// The comparison is strict. A period ending on D with LastApproved D is not
					// updateable, while a period ending on D+7 is. If the staff row or its
					// LastApproved is missing, this check is skipped.
					updateable = periodEnd.Date > Convert.ToDateTime(staffDetails.Tables[0].Rows[0]["LastApproved"]).Date;
				}
				if (updateable)
				{
					// Any tblReadyToApprove row for this staff member and period end marks the
					// timesheet as locked.
					updateable = Convert.ToInt32(PELNELINServerSQL.SelectScalar("select count(*) from tblReadyToApprove where StaffID = ? and TimeSheetDate = ?", new object[] { currentTSStaffID, periodEnd })) == 0;
				}
			}
			return updateable;
		}

		// Read the current approval state of the timesheet user's unapproved expenses from the
		// server into the local entries that have no changes to send.
		public void RefreshExpensesApprovalStatus()
		{
			// With expenses disabled there are no expense statuses to read, and without a local
			// store there is nothing to update.
			if (!ConnectedOnline || onlineOnly || !ExpensesEnabled)
			{
				return;
			}
			DataSet statuses = PELNELINServerSQL.SelectDataSet("tsp_PELNELINExpenseApprovalStatus ?@StaffID@?@LoginStaffID@", new object[] { currentTSStaffID, currentLoginStaffID });
			if (statuses != null && statuses.Tables.Count == 1)
			{
				foreach (DataRow dr in statuses.Tables[0].Rows)
				{
					// Rows with pending edits are skipped through tt_ModifiedOffline = 0, so
					// unsent changes keep their local state. A server WIPID with no local row
					// updates nothing.
					PELNELINLocalSQL.ExecuteNonQuery("update PELNELINTimeTrans set tt_Approved = ?, tt_Submitted = ?, tt_WIPStatusID = ?, tt_WIPLastStatusProcessedByID = ?, tt_WIPStatusAssignedToID = ?, tt_WIPRejectionID = ? where tt_WIPID = ? and tt_ModifiedOffline = 0",
						new object[] { dr["Approved"], dr["Submitted"], dr["WIPStatusID"], dr["WIPLastStatusProcessedByID"], dr["WIPStatusAssignedToID"], dr["WIPRejectionID"], dr["WIPID"] });
				}
			}
		}

		// Submit, recall or approve the selected timesheet ("submit", "recall", "approve"; minTime
		// is the period's minimum time), or approve the entries listed in wipList
		// ("approveNonTSC"). Returns "" when the server accepted it, else the errors to show.
		public string TimesheetApproval(string action, string minTime, string wipList)
		{
			if (!ConnectedOnline)
			{
				return "Not connected to the server";
			}
			DataSet result = PELNELINServerSQL.SelectDataSet("tsp_PELNELINTimesheetApproval ?@Action@?@StaffID@?@LoginStaffID@?@PeriodStart@?@PeriodEnd@?@MinimumTime@?@WIPList@",
				new object[] { action, currentTSStaffID, currentLoginStaffID, SelectedTimesheetStartDate, SelectedTimesheetEndDate, minTime, wipList });
			// Any reply other than exactly one row carrying an Errors column is reported as no
			// answer. An empty Errors value means the server accepted the request.
			if (result == null || result.Tables.Count != 1 || result.Tables[0].Rows.Count != 1 || !result.Tables[0].Columns.Contains("Errors"))
			{
				return "The server did not answer the request";
			}
			string errors = Convert.ToString(result.Tables[0].Rows[0]["Errors"]);
			// A submitted timesheet shows status 1 until it is recalled (0); the buttons read it locally.
			if (errors.Length == 0 && (action == "submit" || action == "recall"))
			{
				// Only submit and recall change the local status, to 1 and 0 respectively. The
				// approve actions leave local rows untouched.
				PELNELINLocalSQL.ExecuteNonQuery("update PELNELINTimesheet set tsh_status = ? where tsh_unique_ref = ?", new object[] { action == "submit" ? 1 : 0, SelectedTimesheet });
			}
			return errors;
		}
	}
}
