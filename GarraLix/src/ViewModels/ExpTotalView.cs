/*
 * Loads one staff member's expense lines from the local database into a single DataTable and lets
 * a grid read rows, totals and flags from it. Charge type 25 lines are summed per job and client,
 * and charge type 5 lines per charge account. The constructor fixes the mode, dates and options.
 * The first read of Count or Total runs LoadData, which picks one query string and adds in-memory
 * flag columns for that mode. Toggle methods change those flags, and SubmitSelectedItems or
 * ApproveSelectedItems turns the selected rows into per-WIP updates or one approval string, then
 * asks CurrentUser to sync the timesheet.
 */
using System;
using System.Data;
using GarraLix;
using GarraLix.Services;
using GarraLix.Interfaces;
using static GarraLix.Services.Timesheets;

namespace GarraLix.ViewModels
{
    /// <summary>
    /// Each instance fills its table at most once, so database changes made elsewhere only show up
    /// in a new instance. Members that take a row index need the table loaded first, through Count
    /// or Total, and a non-negative index.
    /// </summary>
    public class ExpTotalView
    {
        /// <summary>
        /// Cached result of LoadData. It is null until a load succeeds, and it stays null when a
        /// load returns anything other than exactly one table, so the next Count or Total read
        /// tries again.
        /// </summary>
        private DataTable dt = null;
        /// <summary>
        /// Bound to the date placeholders of the non-claim-period queries. When claim periods are
        /// on, those queries filter on ClaimPeriodID instead and these dates are not passed.
        /// </summary>
        private DateTime startDate;
        private DateTime endDate;
        /// <summary>
        /// Bound to every tt_StaffID = ? placeholder. The data queries repeat that placeholder once
        /// per UNION part, so a four-part query receives it four times.
        /// </summary>
        private int staffID;

        /// <summary>
        /// Taken in the constructor from the USE_NCH_JOB_FLAGS_FOR_TOTALS custom option, with the
        /// text false as its default.
        /// </summary>
        private bool useNonChargeFlagsForTotals = false;

        /// <summary>
        /// Amount-column preference. The constructor overrides it with 2, which moves the totals to
        /// ordinal 7.
        /// </summary>
        private int expenseAmountsToShow = 0;
        /// <summary>
        /// True when the system detail NoClaimApproval is false. It selects the WithClaimPeriods
        /// query variants, which drop the date range and keep only lines whose expense has a null
        /// or 0 ClaimPeriodID.
        /// </summary>
        private bool claimPeriods = false;
        /// <summary>
        /// Screen mode that picks the query family in LoadData and the columns added after loading.
        /// With 1, submitType chooses the submit, recall or approved view. With 2, submitted
        /// unapproved rows load with approve flags. Any other value loads the plain totals.
        /// </summary>
        private int expenseSubmitApprove = 0;
        /// <summary>
        /// Sub-mode used with expenseSubmitApprove 1. 0 loads unsubmitted rows for submitting, 2
        /// loads approved rows, and other values load submitted unapproved rows. SubmittedCount,
        /// JobSubmitUpdate and JobErrorCount treat 1 as the recall view.
        /// </summary>
        private int submitType;
        public int SubmitType { get { return submitType; } }
        /// <summary>
        /// Text put into the client-name column of charge type 5 rows through the '{0}'
        /// placeholder. The constructor maps it through captions and doubles its single quotes
        /// before any query is formatted with it.
        /// </summary>
        private string nonChargeLabel = "Non-Chg";

        /// <summary>
        /// Plain totals query, used when claim periods are off and expenseSubmitApprove is neither
        /// 1 nor 2. The first half sums charge type 25 lines per job and client, with tt_ChargeAcID
        /// forced to 0. The UNION ALL half sums charge type 5 lines per account, with job 0, client
        /// '0', the label as client name and the account Description as job name. Unapproved lines
        /// count at any date; approved lines count only between the two dates. Its six parameters
        /// are staff, start and end, twice.
        /// </summary>
        private string dataWithNoClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and (ifnull(tt_approved,0) = 0 or tt_date between ? and ?) and WIPID = tt_wipid and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and (ifnull(tt_approved,0) = 0 or tt_date between ? and ?) and tt_ChargeTypeID in (5) and WIPID = tt_wipid and ChargeAcID = tt_ChargeAcID " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Same shape as the plain totals query but with no approval or date condition. Every line
        /// whose expense has a null or 0 ClaimPeriodID is summed. It takes one staff ID per half.
        /// </summary>
        private string dataWithClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and tt_ChargeTypeID in (5) and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and ChargeAcID = tt_ChargeAcID " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Covers only lines that are submitted but not approved: tt_submitted 1, tt_approved null
        /// or 0, a positive tt_wipid and tt_modifiedoffline 0. Lines changed offline or without a
        /// WIP id are therefore left out. It is used for expenseSubmitApprove 2, and for the recall
        /// view when CanadianExpensesStyle is 0. It takes two staff parameters.
        /// </summary>
        private string unapprovedSubmittedDataWithNoClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) and ifnull(tt_submitted,0) = 1 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and tt_ChargeTypeID in (5) and WIPID = tt_wipid and ChargeAcID = tt_ChargeAcID and ifnull(tt_submitted,0) = 1 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Claim-period form of the submitted-unapproved query. Both halves also require a null or
        /// 0 ClaimPeriodID on the joined expense.
        /// </summary>
        private string unapprovedSubmittedDataWithClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) and ifnull(tt_submitted,0) = 1 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID,tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and tt_ChargeTypeID in (5) and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and ChargeAcID = tt_ChargeAcID and ifnull(tt_submitted,0) = 1 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Submit-view query made of four UNION ALL parts with a HasErrors column. The HasErrors 0
        /// parts take unsubmitted, unrejected lines that have a WIP id and no offline change. The
        /// HasErrors 1 parts take offline-changed lines with tt_wipid at or below 0, or unsubmitted
        /// lines with a WIP id and a rejection ID. A job can therefore appear twice, once per flag.
        /// It takes four staff parameters.
        /// </summary>
        private string unapprovedAndErrorsDataWithNoClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 0 as HasErrors " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) " +
            "and ifnull(tt_submitted,0) = 0 and ifnull(tt_WIPRejectionID,0) = 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 0 as HasErrors from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and tt_ChargeTypeID in (5) and WIPID = tt_wipid and ChargeAcID = tt_ChargeAcID and ifnull(tt_submitted,0) = 0 " +
            "and ifnull(tt_WIPRejectionID,0) = 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 1 as HasErrors " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 " +
            "and WIPID = tt_wipid and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) " +
            "and ((tt_wipid <= 0 and tt_modifiedoffline > 0) or (tt_wipid > 0 and ifnull(tt_submitted,0) = 0 and ifnull(tt_WIPRejectionID,0) > 0)) " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t2 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 1 as HasErrors from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_ChargeTypeID in (5) "+
            "and WIPID = tt_wipid and ChargeAcID = tt_ChargeAcID " +
            "and ((tt_wipid <= 0 and tt_modifiedoffline > 0) or (tt_wipid > 0 and ifnull(tt_submitted,0) = 0 and ifnull(tt_WIPRejectionID,0) > 0)) " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Claim-period form of the four-part submit query. Every part also requires a null or 0
        /// ClaimPeriodID.
        /// </summary>
        private string unapprovedAndErrorsDataWithClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 0 as HasErrors " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) " +
            "and ifnull(tt_submitted,0) = 0 and ifnull(tt_WIPRejectionID,0) = 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 0 as HasErrors from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and tt_ChargeTypeID in (5) and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and ChargeAcID = tt_ChargeAcID and ifnull(tt_submitted,0) = 0 " +
            "and ifnull(tt_WIPRejectionID,0) = 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 1 as HasErrors " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 " +
            "and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) " +
            "and ((tt_wipid <= 0 and tt_modifiedoffline > 0) or (tt_wipid > 0 and ifnull(tt_submitted,0) = 0 and ifnull(tt_WIPRejectionID,0) > 0)) " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t2 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 1 as HasErrors from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and tt_ChargeTypeID in (5) and ifnull(tt_approved,0) = 0 " +
            "and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and ChargeAcID = tt_ChargeAcID " +
            "and ((tt_wipid <= 0 and tt_modifiedoffline > 0) or (tt_wipid > 0 and ifnull(tt_submitted,0) = 0 and ifnull(tt_WIPRejectionID,0) > 0)) " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Recall-view query used when CanadianExpensesStyle is above 0. Lines whose tt_WIPStatusID
        /// equals {1} get CanRecall 1, and all others get CanRecall 0. String.Format fills {1} with
        /// CurrentUser.CanadianApprovalStatus(1) as literal SQL text rather than a bound parameter.
        /// It takes four staff parameters, and JobErrorCount turns CanRecall 0 into an error count
        /// of 1.
        /// </summary>
        private string canadianUnapprovedSubmittedDataWithNoClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 1 as CanRecall " +
            " FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and ifnull(tt_Submitted,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) and ifnull(tt_WIPStatusID, 0) = {1} " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 1 as CanRecall  from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and ifnull(tt_Submitted,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and tt_ChargeTypeID in (5) and WIPID = tt_wipid and ChargeAcID = tt_ChargeAcID and ifnull(tt_WIPStatusID, 0) = {1} " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 0 as CanRecall " +
            " FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName,  " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and ifnull(tt_Submitted,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) and ifnull(tt_WIPStatusID, 0) <> {1} " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t2 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 0 as CanRecall  from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and ifnull(tt_Submitted,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and tt_ChargeTypeID in (5) and WIPID = tt_wipid and ChargeAcID = tt_ChargeAcID and ifnull(tt_WIPStatusID, 0) <> {1} " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Claim-period form of the CanRecall query. Every part also requires a null or 0
        /// ClaimPeriodID.
        /// </summary>
        private string canadianUnapprovedSubmittedDataWithClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 1 as CanRecall " +
            " FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and ifnull(tt_Submitted,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) and ifnull(tt_WIPStatusID, 0) = {1} " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 1 as CanRecall from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and tt_ChargeTypeID in (5) and ifnull(tt_approved,0) = 0 and ifnull(tt_Submitted,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and ChargeAcID = tt_ChargeAcID and ifnull(tt_WIPStatusID, 0) = {1} " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 0 as CanRecall " +
            " FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and ifnull(tt_Submitted,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) and ifnull(tt_WIPStatusID, 0) <> {1} " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t2 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 0 as CanRecall  from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and tt_ChargeTypeID in (5) and ifnull(tt_approved,0) = 0 and ifnull(tt_Submitted,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and ChargeAcID = tt_ChargeAcID and ifnull(tt_WIPStatusID, 0) <> {1} " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Approved lines only (tt_approved 1) that still have a WIP id and no offline change. It
        /// is used for expenseSubmitApprove 1 with submitType 2, after which LoadData marks every
        /// row approved. It takes two staff parameters.
        /// </summary>
        private string approvedDataWithNoClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and tt_ChargeTypeID in (5) and WIPID = tt_wipid and ChargeAcID = tt_ChargeAcID " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Claim-period form of the approved-lines query.
        /// </summary>
        private string approvedDataWithClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and tt_ChargeTypeID in (5) and ifnull(tt_approved,0) = 1 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and ChargeAcID = tt_ChargeAcID " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Error checks for one display row. Each counts the staff member's unapproved lines on the
        /// given job (a null job counts as 0) that have a negative WIP id, or a positive one with
        /// an offline change and tt_status below 3. The line must also be charge type 25, or charge
        /// type 5 on the given account. For example, a charge type 5 row has job 0 and, say,
        /// account 12, so the count covers charge type 25 lines with no job plus charge type 5
        /// lines on account 12.
        /// </summary>
        private string jobErrorCheckNoClaimPeriods = "select count(*) from PELNELINTimeTrans where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and ifnull(tt_approved,0) <> 1 and (ifnull(tt_approved,0) = 0 or tt_date between ? and ?) and (tt_WIPID < 0 or (tt_WIPID > 0 and tt_ModifiedOffline > 0 and tt_status < 3)) and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) ";
        private string jobErrorCheckWithClaimPeriods = "select count(*) from PELNELINTimeTrans, astwipexpenses where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and ifnull(tt_approved,0) <> 1 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and (tt_WIPID < 0 or (tt_WIPID > 0 and tt_ModifiedOffline > 0 and tt_status < 3)) and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) ";
        /// <summary>
        /// Reject forms also count lines whose tt_WIPRejectionID is positive. The date forms take
        /// staff, job, start, end and account; the claim forms take staff, job and account.
        /// </summary>
        private string jobErrorRejectCheckNoClaimPeriods =  "select count(*) from PELNELINTimeTrans where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and ifnull(tt_approved,0) <> 1 and (ifnull(tt_approved,0) = 0 or tt_date between ? and ?) and (ifnull(tt_WIPRejectionID,0) > 0 or tt_WIPID < 0 or (tt_WIPID > 0 and tt_ModifiedOffline > 0 and tt_status < 3)) and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) ";
        private string jobErrorRejectCheckWithClaimPeriods = "select count(*) from PELNELINTimeTrans, astwipexpenses where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and ifnull(tt_approved,0) <> 1 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and (ifnull(tt_WIPRejectionID,0) > 0 or tt_WIPID < 0 or (tt_WIPID > 0 and tt_ModifiedOffline > 0 and tt_status < 3)) and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) ";
        /// <summary>
        /// JobErrorCount runs this first when CanadianExpensesStyle is 1. Its conditions match the
        /// plain error checks, so rejected lines only show up in the reject form that runs next.
        /// </summary>
        private string canadianJobErrorRejectCheckNoClaimPeriods = "select count(*) from PELNELINTimeTrans where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and ifnull(tt_approved,0) <> 1 and (ifnull(tt_approved,0) = 0 or tt_date between ? and ?) and (tt_WIPID < 0 or (tt_WIPID > 0 and tt_ModifiedOffline > 0 and tt_status < 3)) and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) ";
        private string canadianJobErrorRejectCheckWithClaimPeriods = "select count(*) from PELNELINTimeTrans, astwipexpenses where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and ifnull(tt_approved,0) <> 1 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and (tt_WIPID < 0 or (tt_WIPID > 0 and tt_ModifiedOffline > 0 and tt_status < 3)) and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) ";

        /// <summary>
        /// Counts a job's lines that have a WIP id, no offline change, no approval, and a
        /// tt_submitted equal to the last parameter. SetSubmitted calls it with 1 and with 0, and a
        /// null tt_submitted matches neither.
        /// </summary>
        private string jobSubmitCheckNoClaimPeriods = "select count(*) from PELNELINTimeTrans where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and (ifnull(tt_approved,0) = 0 or tt_date between ? and ?) and tt_WIPID > 0 and tt_ModifiedOffline = 0 and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) and tt_submitted = ? and ifnull(tt_approved,0) = 0 ";
        private string jobSubmitCheckWithClaimPeriods = "select count(*) from PELNELINTimeTrans, astwipexpenses where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and tt_WIPID > 0 and tt_ModifiedOffline = 0 and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) and tt_submitted = ? and ifnull(tt_approved,0) = 0 ";
        /// <summary>
        /// Lists WIP id, status and rejection for a job's lines whose tt_submitted differs from the
        /// last parameter, meaning lines not yet in the target state. Offline-changed lines pass
        /// only when tt_status is 3, which is what the update strings write. A line already
        /// switched locally can therefore be switched again. The claim form drops the two dates
        /// from the parameter list.
        /// </summary>
        private string jobSubmitListNoClaimPeriods = "select tt_WipID, ifnull(tt_WIPStatusID,0) as tt_WIPStatusID, ifnull(tt_WIPRejectionID,0) as tt_WIPRejectionID  from PELNELINTimeTrans where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and (ifnull(tt_approved,0) = 0 or tt_date between ? and ?) and ((tt_WIPID > 0 and tt_ModifiedOffline = 0) or (tt_ModifiedOffline > 0 and tt_status = 3)) and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) and tt_submitted <> ? ";
        private string jobSubmitListWithClaimPeriods = "select tt_WipID, ifnull(tt_WIPStatusID,0) as tt_WIPStatusID, ifnull(tt_WIPRejectionID,0) as tt_WIPRejectionID from PELNELINTimeTrans, astwipexpenses where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and ((tt_WIPID > 0 and tt_ModifiedOffline = 0) or (tt_ModifiedOffline > 0 and tt_status = 3)) and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) and tt_submitted <> ? ";

        /// <summary>
        /// Unapproved lines of one job, with tsx_value computed as units times rate.
        /// JobApproveUpdate turns each returned line into one approval record. Parameters are
        /// staff, job and account.
        /// </summary>
        private string jobUnapprovedListNoClaimPeriods = "select tt_WipID, tt_ChargeTypeID,tt_PostingDate,tt_ChargeAcID,tt_StageID,tt_RateType,(tt_units * tt_rate) as tsx_value,tt_Amount,tt_NonChargeable from PELNELINTimeTrans where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_WIPID > 0 and tt_ModifiedOffline = 0 and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) ";
        private string jobUnapprovedListWithClaimPeriods = "select tt_WipID, tt_ChargeTypeID,tt_PostingDate,tt_ChargeAcID,tt_StageID,tt_RateType,(tt_units * tt_rate) as tsx_value,tt_Amount,tt_NonChargeable from PELNELINTimeTrans, astwipexpenses where tt_StaffID = ? and ifnull(tt_JobID,0) = ? and tt_status <> 20 and ifnull(tt_approved,0) = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and tt_WIPID > 0 and tt_ModifiedOffline = 0 and (tt_ChargeTypeID = 25 OR (tt_ChargeTypeID = 5 and tt_ChargeAcID = ?)) ";

        /// <summary>
        /// Sets the submitted flag on one WIP id and marks it as changed offline with status 3. The
        /// tt_submitted &lt;&gt; ? guard is bound to the new flag, so only lines that really change
        /// are touched, and the affected-row count summed by JobSubmitUpdate matches. Approved
        /// lines are excluded. Parameters are new flag, WIP id, new flag.
        /// </summary>
        private string updateSubmitted = "update PELNELINTimeTrans set tt_submitted = ?, tt_ModifiedOffline = 3, tt_Status = 3 where tt_WipID = ? and ifnull(tt_approved,0) <> 1 and tt_submitted <> ? and ((tt_WIPID > 0 and tt_ModifiedOffline = 0) or (tt_ModifiedOffline > 0 and tt_status = 3)) ";
        /// <summary>
        /// Form for CanadianExpensesStyle above 0 that also writes status, assignee, rejection and
        /// last-processed-by. Its seven parameters are submitted, status, assignee, rejection,
        /// processed-by, WIP id, and submitted again.
        /// </summary>
        private string updateCanadianSubmitted = "update PELNELINTimeTrans set tt_submitted = ?, tt_WIPStatusID = ?, tt_WIPStatusAssignedToID = ?,  tt_WIPRejectionID = ?,  tt_WIPLastStatusProcessedByID = ?, " +
            "tt_ModifiedOffline = 3, tt_Status = 3 where tt_WipID = ? and ifnull(tt_approved,0) <> 1 and tt_submitted <> ? and ((tt_WIPID > 0 and tt_ModifiedOffline = 0) or (tt_ModifiedOffline > 0 and tt_status = 3)) ";

        /// <summary>
        /// Ordinal of the column that Total sums and GetTotallingColumn reads. The data queries
        /// return tt_ChargeTypeID, tt_ChargeAcID, tt_jobID, tt_clientID, cl_ClientName,
        /// job_JobName, tt_units, GrossAmount in that order. So 6 is tt_units (summed units times
        /// rate), and 7, set by the constructor, is GrossAmount.
        /// </summary>
        int totalColumn = 6;
        /// <summary>
        /// Collects semicolon-separated approval records across JobApproveUpdate calls.
        /// ApproveSelectedItems clears it before each run and sends it as one string.
        /// </summary>
        private string approvals = "";

        /// <summary>
        /// Submit-view query used when CanadianExpensesStyle is exactly 1. The HasErrors 0 parts
        /// take unsubmitted lines with a WIP id and no offline change, whatever their rejection ID.
        /// The HasErrors 1 parts take only offline-changed lines with tt_wipid at or below 0, so
        /// rejected lines are not flagged here. It takes four staff parameters.
        /// </summary>
        private string NordaVoUnapprovedAndErrorsDataWithNoClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 0 as HasErrors " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) " +
            "and ifnull(tt_submitted,0) = 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 0 as HasErrors from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and tt_ChargeTypeID in (5) and WIPID = tt_wipid and ChargeAcID = tt_ChargeAcID and ifnull(tt_submitted,0) = 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 1 as HasErrors " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 " +
            "and WIPID = tt_wipid and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) and tt_wipid <= 0 and tt_modifiedoffline > 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t2 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 1 as HasErrors from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid <= 0 and tt_ChargeTypeID in (5) "+
            "and WIPID = tt_wipid and ChargeAcID = tt_ChargeAcID " +
            "and tt_wipid <= 0 and tt_modifiedoffline > 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Claim-period form of the query above. Every part also requires a null or 0
        /// ClaimPeriodID.
        /// </summary>
        private string NordaVoUnapprovedAndErrorsDataWithClaimPeriods = "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 0 as HasErrors " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) " +
            "and ifnull(tt_submitted,0) = 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t1 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 0 as HasErrors from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 and tt_wipid > 0 and tt_modifiedoffline = 0 and tt_ChargeTypeID in (5) and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and ChargeAcID = tt_ChargeAcID and ifnull(tt_submitted,0) = 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID_1 as tt_ChargeAcID, tt_jobID, tt_clientID_1 as tt_clientID,  cl_ClientName,job_JobName, tt_units, GrossAmount, 1 as HasErrors " +
            "FROM (select tt_ChargeTypeID, 0 as [tt_ChargeAcID_1], tt_jobID, ifnull(tt_clientID,'0') as [tt_clientID_1],  cl_ClientName,job_JobName, " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount from PELNELINTimeTrans, astwipexpenses, PELNELINJobs, PELNELINClients " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and ifnull(tt_approved,0) = 0 " +
            "and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and job_jobID = tt_jobID and cl_clientID = ifnull(tt_ClientID,'0') and tt_ChargeTypeID in (25) and tt_wipid <= 0 and tt_modifiedoffline > 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID_1,tt_jobID, tt_clientID_1,cl_ClientName,job_JobName) t2 " +
            "UNION ALL " +
            "select tt_ChargeTypeID, tt_ChargeAcID, 0 as [tt_jobID_x], '0' as [tt_clientID_x], '{0}' as [cl_ClientName_x],Description as [job_JobName_x], " +
            "sum(tt_units * tt_rate) as tt_units, sum(GrossAmount) as GrossAmount, 1 as HasErrors from PELNELINTimeTrans, astwipexpenses, PELNELINChargeAccs " +
            "where tt_StaffID = ? " +
            "and tt_status <> 20 and tt_ChargeTypeID in (5) and ifnull(tt_approved,0) = 0 and tt_wipid <= 0 " +
            "and WIPID = tt_wipid and ifnull(ClaimPeriodID,0) = 0 and ChargeAcID = tt_ChargeAcID " +
            "and tt_wipid <= 0 and tt_modifiedoffline > 0 " +
            "group by tt_ChargeTypeID,tt_ChargeAcID,tt_jobID_x, tt_clientID_x,cl_ClientName_x,job_JobName_x " +
            "order by tt_ChargeTypeID,cl_ClientName, job_JobName ";

        /// <summary>
        /// Comma-separated WIP ids built by JobSubmitWipidList. SubmittedWipidList clears it at the
        /// start of each call and returns it.
        /// </summary>
        string wipIdList = "";
        
        /// <summary>
        /// Records the mode and options and settles any pending entry. The table is not loaded
        /// here; that happens on the first Count or Total read.
        /// </summary>
        public ExpTotalView(int StaffID, DateTime StartDate, DateTime EndDate, int submitApprove, int SubmitType)
        {
            // Holds the validation text of a pending entry. The value donesync suppresses the
            // extra sync at the end of the constructor.
            String result = "";
            expenseSubmitApprove = submitApprove;
            submitType = SubmitType;
            
            // A missing or non-numeric preference falls back to 0. The following line overrides
            // the value in either case.
            try { expenseAmountsToShow = Convert.ToInt32(CurrentUser.GetEmpprefOption((int)EmployeePreference.ExpenseAmountsInGrid)); } 
            catch
            { expenseAmountsToShow = 0; }
            
            expenseAmountsToShow = 2;  /* always populate both fields to save having to refresh all or work out which value to update on return from UpdateExpense */
            if (expenseAmountsToShow == 2) { totalColumn = 7; }

            startDate = StartDate;
            endDate = EndDate;
            staffID = StaffID;

            // Convert.ToBoolean accepts only true or false text, ignoring case. Any other option
            // text throws out of the constructor.
            useNonChargeFlagsForTotals = Convert.ToBoolean(CurrentUser.CustomOption("OPTIONS", "USE_NCH_JOB_FLAGS_FOR_TOTALS", "false"));

            // When a line entry is still open, its row is validated and a background receipt save
            // is queued before any totals are read. The validation text is kept for the sync check
            // below.
            if(Timesheets.TimeLineEntry != null)
            {
                result = Timesheets.TimeLineEntry.ValidateDataRow(null, true);
                ViewModels.ExpNewEntryView.QueueBackgroundSaveReceiptToServer();
            }

            // A null mapping keeps the default label.
            var labelMapping = PELNELINCaptions.MapCaption(nonChargeLabel);
            if (labelMapping != null) { nonChargeLabel = labelMapping; }
            // Doubling quotes keeps the label a valid SQL literal once String.Format puts it
            // inside '{0}'. For example, Non'Chg becomes Non''Chg.
            nonChargeLabel = nonChargeLabel.Replace("'", "''");

            // Claim periods are on when NoClaimApproval converts to false. If reading or
            // converting the detail throws, they stay off and the date-range queries are used.
            try { claimPeriods = !Convert.ToBoolean((CurrentUser.SystemDetails["NoClaimApproval"])); }
            catch
            {
                claimPeriods = false;
            }

            // In submit mode with CanadianExpensesStyle above 0, the selected timesheet is synced
            // before the lazy load runs. The sync is skipped when validation already answered
            // donesync.
            if (expenseSubmitApprove == 1 && CurrentUser.CanadianExpensesStyle > 0 && result != "donesync")
            {
                CurrentUser.TimesheetSync(CurrentUser.SelectedTimesheet);
            }
        }

        /// <summary>
        /// Fills dt once. It picks a query from claimPeriods, expenseSubmitApprove, submitType and
        /// CanadianExpensesStyle, then adds the in-memory flag columns that the toggle and count
        /// members rely on. The ? placeholders are bound by position, so an edit that adds or
        /// removes one must change the argument list as well.
        /// </summary>
        private void LoadData()
        {
            if (dt == null)
            {
                DataSet ds = null;
                // Date-range branch. Plain totals here pass staff, start and end twice, once for
                // each half of the query.
                if (!claimPeriods)
                {
                    if (expenseSubmitApprove == 1)
                    {
                        // Approved view, with two parts and two staff parameters.
                        if (submitType == 2) { ds = PELNELINLocalSQL.SelectDataSet(String.Format(approvedDataWithNoClaimPeriods, nonChargeLabel), staffID, staffID); }
                        else if (submitType == 0) 
                        {
                            // Style 1 uses the NordaVo variant, which flags only offline-changed
                            // lines without a WIP id. Other styles also flag rejected lines.
                            if(CurrentUser.CanadianExpensesStyle == 1)
                            {
                                ds = PELNELINLocalSQL.SelectDataSet(String.Format(NordaVoUnapprovedAndErrorsDataWithNoClaimPeriods, nonChargeLabel), staffID, staffID, staffID, staffID); 
                            }
                            else
                            { 
                                ds = PELNELINLocalSQL.SelectDataSet(String.Format(unapprovedAndErrorsDataWithNoClaimPeriods, nonChargeLabel), staffID, staffID, staffID, staffID); 
                            }
                        }
                        else
                        {
                            // CanadianExpensesStyle above 0 gets the CanRecall split, with the
                            // approval status formatted into {1}. Its four parts need four staff
                            // IDs, against two for the plain submitted query.
                            if (CurrentUser.CanadianExpensesStyle > 0) { ds = PELNELINLocalSQL.SelectDataSet(String.Format(canadianUnapprovedSubmittedDataWithNoClaimPeriods, nonChargeLabel, CurrentUser.CanadianApprovalStatus(1)), staffID, staffID, staffID, staffID); }
                            else { ds = PELNELINLocalSQL.SelectDataSet(String.Format(unapprovedSubmittedDataWithNoClaimPeriods, nonChargeLabel), staffID, staffID); }
                        }
                    }
                    else if (expenseSubmitApprove == 2)
                    {
                        // Approve view reuses the submitted-unapproved query; LoadData then adds
                        // the approve and selection flags.
                        ds = PELNELINLocalSQL.SelectDataSet(String.Format(unapprovedSubmittedDataWithNoClaimPeriods, nonChargeLabel), staffID, staffID); 
                    }
                    else { ds = PELNELINLocalSQL.SelectDataSet(String.Format(dataWithNoClaimPeriods, nonChargeLabel), staffID, startDate, endDate, staffID, startDate, endDate); }
                }
                else
                {
                    // Claim-period branch. It makes the same choices as above, but no query here
                    // takes dates.
                    if (expenseSubmitApprove == 1)
                    {
                        if (submitType == 2) { ds = PELNELINLocalSQL.SelectDataSet(String.Format(approvedDataWithClaimPeriods, nonChargeLabel), staffID, staffID); }
                        else if (submitType == 0) 
                        { 
                            if (CurrentUser.CanadianExpensesStyle == 1)
                            {
                                ds = PELNELINLocalSQL.SelectDataSet(String.Format(NordaVoUnapprovedAndErrorsDataWithClaimPeriods, nonChargeLabel), staffID, staffID, staffID, staffID); 
                            }
                            else
                            {
                                ds = PELNELINLocalSQL.SelectDataSet(String.Format(unapprovedAndErrorsDataWithClaimPeriods, nonChargeLabel), staffID, staffID, staffID, staffID); 
                            }
                        }
                        else
                        {
                            if (CurrentUser.CanadianExpensesStyle > 0) { ds = PELNELINLocalSQL.SelectDataSet(String.Format(canadianUnapprovedSubmittedDataWithClaimPeriods, nonChargeLabel, CurrentUser.CanadianApprovalStatus(1)), staffID, staffID, staffID, staffID); }
                            else { ds = PELNELINLocalSQL.SelectDataSet(String.Format(unapprovedSubmittedDataWithClaimPeriods, nonChargeLabel), staffID, staffID); }
                        }
                    }
                    else if (expenseSubmitApprove == 2)
                    {
                        ds = PELNELINLocalSQL.SelectDataSet(String.Format(unapprovedSubmittedDataWithClaimPeriods, nonChargeLabel), staffID, staffID); 
                    }
                    else { ds = PELNELINLocalSQL.SelectDataSet(String.Format(dataWithClaimPeriods, nonChargeLabel), staffID, staffID); }
                }
                // Only a single-table result is kept. Otherwise dt stays null, and Count and Total
                // report 0 until a later read retries the load.
                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                    // Column name lookups on a DataTable fall back to a case-insensitive match.
                    // That is how tt_submitted and tt_approved reach the tt_Submitted and
                    // tt_Approved columns added here, and how tt_JobID reaches the tt_jobID column
                    // from SQL.
                    switch (expenseSubmitApprove)
                    {
                        default:
                            break;

                        case 0:
                            // Plain view: tt_Approved is set to 0 when IsJobSubmittable finds a
                            // line for the row's job and account, and to 1 otherwise. This runs
                            // one query per row, so a 40-row table issues 40 lookups.
                            dt.Columns.Add("tt_Approved", typeof(System.Int32));
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                if(IsJobSubmittable(GetColumn(i, "tt_JobID"), GetColumn(i, "tt_ChargeAcID")))
                                {
                                    dt.Rows[i]["tt_Approved"] = 0;
                                }
                                else
                                {
                                    dt.Rows[i]["tt_Approved"] = 1;
                                }
                            }
                            break;

                        case 1:
                            // Approved view: every row shows as approved. No ItemSelected column
                            // is added, so ItemSelected writes in the toggles fail for this view.
                            if (submitType == 2)
                            {
                                dt.Columns.Add("tt_Approved", typeof(System.Int32));
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    dt.Rows[i]["tt_Approved"] = 1;
                                }
                            }
                            else
                            {
                                // Submit or recall view: tt_Submitted starts at 0 for submitting
                                // and 1 otherwise, and a toggle records a change from that start.
                                // ItemSelected stays DBNull until a toggle sets it to 1.
                                // SubmitSelectedItems skips DBNull rows because converting them
                                // throws inside its try.
                                dt.Columns.Add("tt_Submitted", typeof(System.Int32));
                                dt.Columns.Add("ItemSelected", typeof(System.Int32));
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    if (submitType == 0)
                                    {
                                        dt.Rows[i]["tt_submitted"] = 0;
                                    }
                                    else
                                    {
                                        dt.Rows[i]["tt_submitted"] = 1;
                                    }
                                }
                            }
                            break;

                        case 2:
                            // Approve view: every row starts unapproved and unselected.
                            dt.Columns.Add("tt_Approved", typeof(System.Int32));
                            dt.Columns.Add("ItemSelected", typeof(System.Int32));
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                dt.Rows[i]["tt_Approved"] = 0;
                                dt.Rows[i]["ItemSelected"] = 0;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the index is past the end or the column is missing. Callers convert
        /// the result with Convert.ToInt32, which gives 0 for null. dt must already be loaded, and
        /// a negative index makes the row indexer throw.
        /// </summary>
        public object GetColumn(int Index, String Name)
        {
            object result = null;
            if (Index < dt.Rows.Count && dt.Columns.Contains(Name))
            {
                result = dt.Rows[Index][Name];
            }
            return result;
        }

        /// <summary>
        /// Reads the totals column by ordinal, and returns null when the index is past the end.
        /// </summary>
        public object GetTotallingColumn(int Index)
        {
            object result = null;
            if (Index < dt.Rows.Count)
            {
                result = dt.Rows[Index][totalColumn];
            }
            return result;
        }


        /// <summary>
        /// Returns the DataRow itself, so edits made through it change the cached table.
        /// </summary>
        public object GetDataRow(int Index)
        {
            object result = null;
            if (Index < dt.Rows.Count)
            {
                result = dt.Rows[Index];
            }
            return result;
        }

        /// <summary>
        /// Reading this triggers the lazy load, and it returns 0 when the load produced no table.
        /// </summary>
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

        /// <summary>
        /// Sums the totals column over every row after the lazy load. Values that Convert.ToDecimal
        /// rejects, such as DBNull, are skipped: rows of 12.50, 30 and DBNull give 42.50.
        /// </summary>
        public Decimal Total
        {
            get
            {
                Decimal result = 0;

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
                            Decimal value = Convert.ToDecimal(dr[totalColumn]);
                            result += value;
                        }
                        catch { }
                    }
                }
                return result;
            }
        }
        
        /// <summary>
        /// Returns a count of problem lines for a row, used as an error flag. The submit view reads
        /// the HasErrors column loaded with the data. The recall view under CanadianExpensesStyle
        /// turns CanRecall 0 into 1. Otherwise it runs the error query that fits the style and
        /// claim setting. Style 1 returns -2 when only the reject form finds lines, so callers can
        /// tell the cases apart.
        /// </summary>
        public int JobErrorCount(int index)
        {
            int result = 0;
            object job = null;
            object acid = null;

            try
            {
                // A conversion failure in the fast paths falls through to the query checks below
                // instead of ending the method.
                try
                {
                    if (expenseSubmitApprove == 1 && submitType == 0)
                    { 
                        result = Convert.ToInt32(GetColumn(index, "HasErrors"));
                        return result;
                    }
                    if (expenseSubmitApprove == 1 && submitType == 1 && CurrentUser.CanadianExpensesStyle > 0)
                    {
                        if (Convert.ToInt32(GetColumn(index, "CanRecall")) == 0)
                        {
                            result = 1;
                        }
                        return result;
                    }
                }
                catch { }

                // Convert.ToInt32 gives 0 for null and throws for DBNull, which the catch also
                // turns into 0. Either way, the guard below then skips every query and the method
                // returns 0.
                int jobID;
                try
                {
                    job = GetColumn(index, "tt_jobID");
                    jobID = Convert.ToInt32(job);
                }
                catch { jobID = 0; }

                int chargeacID;
                try
                {
                    acid = GetColumn(index, "tt_ChargeAcID");
                    chargeacID = Convert.ToInt32(acid);
                }
                catch { chargeacID = 0; }


                if (job != null && job != DBNull.Value && acid != null && acid != DBNull.Value)
                {
                    String extraWhere = "";
                    // The recall view limits the count to lines with a WIP id, which removes the
                    // negative-WIP branch of the error condition. Both the query strings and
                    // extraWhere carry spaces, so the extra condition joins the same where clause.
                    if(expenseSubmitApprove == 1 && submitType == 1)
                    {
                        extraWhere = " and tt_WIPID > 0 ";
                    }

                    if (CurrentUser.CanadianExpensesStyle > 0)
                    {
                        if (CurrentUser.CanadianExpensesStyle == 1)
                        {
                            // Style 1 runs the plain check first and returns its count as soon as
                            // that count is positive.
                            if (!claimPeriods)
                            { result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(canadianJobErrorRejectCheckNoClaimPeriods + extraWhere, staffID, jobID, startDate, endDate, chargeacID)); }
                            else
                            { result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(canadianJobErrorRejectCheckWithClaimPeriods + extraWhere, staffID, jobID, chargeacID)); }
                            if (result > 0)
                            {
                                return result;
                            } 
                        }

                        if (!claimPeriods)
                        { result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(jobErrorRejectCheckNoClaimPeriods + extraWhere, staffID, jobID, startDate, endDate, chargeacID)); }
                        else
                        { result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(jobErrorRejectCheckWithClaimPeriods + extraWhere, staffID, jobID, chargeacID)); }
                        // A positive reject count under style 1, reached only when the plain check
                        // found nothing, becomes -2. Other styles above 0 return the raw reject
                        // count.
                        if (result > 0 && CurrentUser.CanadianExpensesStyle == 1)
                        {
                            result = -2;
                        }
                    }
                    else
                    {
                        // Style 0 uses the checks without the rejection condition, so rejected
                        // lines do not count here.
                        if (!claimPeriods)
                        { result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(jobErrorCheckNoClaimPeriods + extraWhere, staffID, jobID, startDate, endDate, chargeacID)); }
                        else
                        { result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(jobErrorCheckWithClaimPeriods + extraWhere, staffID, jobID, chargeacID)); }
                    }
                }
            }
            catch
            {
                // Any unexpected failure reports one error, so the row stays flagged.
                result = 1;
            }
            return result;
        }


        /// <summary>
        /// True only when the row's tt_Submitted converts to 1. A missing column or a past-the-end
        /// index gives null, which converts to 0, and DBNull throws into the catch; both cases give
        /// false.
        /// </summary>
        public bool Submitted(int Index)
        {
            bool result = false;
                      
            try
            {
                if (Convert.ToInt32(GetColumn(Index, "tt_Submitted")) == 1)
                {
                    result = true;
                }
            }
            catch
            {
                result = false;
            }

            return result;

        }

        /// <summary>
        /// Flips the row's submitted flag and marks the row selected, but only when
        /// IsJobSubmittable finds a line for its job and account; otherwise the row is unchanged.
        /// It returns the flag after the change. The row writes sit outside the try, so a bad
        /// index, or a table without tt_Submitted and ItemSelected, throws.
        /// </summary>
        public bool ToggleSubmitted(int Index)
        {
            bool canSubmit = true;                       

            try
            {
                canSubmit = ( IsJobSubmittable(GetColumn(Index, "tt_JobID"), GetColumn(Index, "tt_ChargeAcID")));
            }
            catch
            {
                canSubmit = false;
            }

            if (canSubmit)
            {
                if (Submitted(Index))
                {
                    dt.Rows[Index]["tt_submitted"] = 0;
                }
                else
                {
                    dt.Rows[Index]["tt_submitted"] = 1;
                }
                dt.Rows[Index]["ItemSelected"] = 1;
            }
            
            return Submitted(Index);
        }

        /// <summary>
        /// True when the job has at least one submitted line and no unsubmitted ones. For example,
        /// 3 submitted and 0 unsubmitted give true, while 3 and 1 give false. A failing query makes
        /// JobSubmitCount return 1 for both calls, which gives false.
        /// </summary>
        public bool SetSubmitted(int Index)
        {
            bool result = false;
            try
            {
                int submitCount = JobSubmitCount(GetColumn(Index, "tt_JobID"), GetColumn(Index, "tt_ChargeAcID"), 1);
                int unsubmitCount = JobSubmitCount(GetColumn(Index, "tt_JobID"), GetColumn(Index, "tt_ChargeAcID"), 0);
                if (submitCount > 0 && unsubmitCount == 0)
                {
                    result = true;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Counts the job's lines whose tt_submitted equals submitStatus. Null or DBNull ids skip
        /// the query and give 0. Any exception gives 1, so callers see a failure as a match.
        /// </summary>
        public int JobSubmitCount(object jobID, object chargeAcID, int submitStatus)
        {
            int result = 0;
            try
            {
                int job;
                try
                {
                    job = Convert.ToInt32(jobID);
                }
                catch
                {
                    job = 0;
                }

                int acid;
                try
                {
                    acid = Convert.ToInt32(chargeAcID);
                }
                catch
                {
                    acid = 0;
                }
                if (jobID != null && jobID != DBNull.Value && chargeAcID != null && chargeAcID != DBNull.Value)
                {
                    if (!claimPeriods)
                    { result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(jobSubmitCheckNoClaimPeriods, staffID, job, startDate, endDate, acid, submitStatus)); }
                    else
                    { result = Convert.ToInt32(PELNELINLocalSQL.SelectScalar(jobSubmitCheckWithClaimPeriods, staffID, job, acid, submitStatus)); }
                }
            }
            catch
            {
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Applies the target state submitStatus to each WIP line of the job and account that is
        /// not yet in that state, and returns the number of rows the updates changed. Without
        /// CanadianExpensesStyle, every listed line gets the plain update. With it, only submitting
        /// from the submit view and recalling from the recall view write anything; any other
        /// combination skips every line.
        /// </summary>
        public int JobSubmitUpdate(object jobID, object chargeAcID, int submitStatus)
        {
            int result = 0;
            try
            {
                int job;
                try
                {
                    job = Convert.ToInt32(jobID);
                }
                catch
                {
                    job = 0;
                }

                int acid;
                try
                {
                    acid = Convert.ToInt32(chargeAcID);
                }
                catch
                {
                    acid = 0;
                }
                DataSet ds = null;
                if (jobID != null && jobID != DBNull.Value && chargeAcID != null && chargeAcID != DBNull.Value)
                {
                    if (!claimPeriods)
                    { ds = PELNELINLocalSQL.SelectDataSet(jobSubmitListNoClaimPeriods, staffID, job, startDate, endDate, acid, submitStatus); }
                    else
                    { ds = PELNELINLocalSQL.SelectDataSet(jobSubmitListWithClaimPeriods, staffID, job, acid, submitStatus); }

                    if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            try
                            {
                                if (CurrentUser.CanadianExpensesStyle > 0)
                                {
                                    // When ExpenseStatusApprovals is below 1, the rejection ID
                                    // written back is 0. Otherwise the line's existing ID is
                                    // written back unchanged.
                                    int rejection = Convert.ToInt32(dr["tt_WIPRejectionID"]);
                                    if(CurrentUser.ExpenseStatusApprovals < 1)
                                    {
                                        rejection = 0;
                                    }

                                    // Submitting skips rejected lines while status approvals are
                                    // on, and skips lines whose status
                                    // CanadianExpenseIsSubmittable refuses. The remaining lines
                                    // move to the approval status with the selected approver,
                                    // stamped with the login staff ID.
                                    if (submitStatus == 1 && submitType == 0)
                                    {
                                        if (CurrentUser.ExpenseStatusApprovals > 0 && Convert.ToInt32(dr["tt_WIPRejectionID"]) > 0) { continue; }
                                        if (!CurrentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(dr["tt_WIPStatusID"]))) { continue; }
                                        result += PELNELINLocalSQL.ExecuteNonQuery(updateCanadianSubmitted, submitStatus, CurrentUser.CanadianApprovalStatus(1), CurrentUser.SelectedApprover, rejection,
                                                                                CurrentUser.LoginStaffID, dr["tt_WIPID"], submitStatus);
                                    }
                                    else if (submitStatus == 0 && submitType == 1)
                                    {
                                        // Recalling applies only to lines still at the approval
                                        // status. They go back to the draft status with assignee
                                        // 0.
                                        if (Convert.ToInt32(dr["tt_WIPStatusID"]) != CurrentUser.CanadianApprovalStatus(1)) { continue; }
                                        result += PELNELINLocalSQL.ExecuteNonQuery(updateCanadianSubmitted, submitStatus, CurrentUser.CanadianStatusDraft, 0, rejection,
                                                                                CurrentUser.LoginStaffID, dr["tt_WIPID"], submitStatus);
                                    }
                                }
                                else
                                {
                                    // Plain update. The affected-row count is 0 when the line
                                    // already holds the target flag or is approved.
                                    result += PELNELINLocalSQL.ExecuteNonQuery(updateSubmitted, submitStatus, dr["tt_WIPID"], submitStatus);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch
            {
                // A failure outside the per-line handling reports 0 changes.
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// True when the job and account still have at least one unapproved line that the submit
        /// list admits. Passing 99 as the compare value means tt_submitted &lt;&gt; 99 keeps lines
        /// with any other non-null flag, so submitted and unsubmitted lines both count. The
        /// appended tt_Approved &lt;&gt; 1 drops approved lines. Null or DBNull ids, and any
        /// failure, give false.
        /// </summary>
        public bool IsJobSubmittable(object jobID, object chargeAcID)
        {
            bool result = false;
            try
            {
                int job;
                try
                {
                    job = Convert.ToInt32(jobID);
                }
                catch
                {
                    job = 0;
                }

                int acid;
                try
                {
                    acid = Convert.ToInt32(chargeAcID);
                }
                catch
                {
                    acid = 0;
                }
                DataSet ds = null;
                if (jobID != null && jobID != DBNull.Value && chargeAcID != null && chargeAcID != DBNull.Value)
                {
                    if (!claimPeriods)
                    { ds = PELNELINLocalSQL.SelectDataSet(jobSubmitListNoClaimPeriods + " and tt_Approved <> 1 ", staffID, job, startDate, endDate, acid, 99); }
                    else
                    { ds = PELNELINLocalSQL.SelectDataSet(jobSubmitListWithClaimPeriods + " and tt_Approved <> 1 ", staffID, job, acid, 99); }

                    if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
                    {
                        result = true;
                    }
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sends each selected row's current tt_submitted value to JobSubmitUpdate as the target
        /// state, so a toggled row pushes its new state onto the job's lines. Rows whose
        /// ItemSelected is DBNull, or which fail another conversion, are skipped by the catch. The
        /// timesheet is flagged for refresh and synced only when some line changed and an entry is
        /// open.
        /// </summary>
        public String SubmitSelectedItems()
        {
            String result = "";
            int updates = 0;

            if(dt != null && dt.Columns.Contains("tt_Submitted") && dt.Columns.Contains("ItemSelected"))
            {
                foreach(DataRow dr in dt.Rows)
                {
                    try
                    {
                        if (Convert.ToInt32(dr["ItemSelected"]) > 0)
                        {
                            updates += JobSubmitUpdate(dr["tt_JobID"], dr["tt_ChargeAcID"], Convert.ToInt32(dr["tt_submitted"]));
                        }
                    }
                    catch
                    { }
                }
            }
            if (Timesheets.TimeLineEntry != null && updates > 0)
            {
                Timesheets.CurrentUser.TimesheetRefreshRequired = true;
                Timesheets.CurrentUser.TimesheetSync(Timesheets.CurrentUser.SelectedTimesheet);
            }
            return result;
        }

        /// <summary>
        /// Gathers the WIP ids that pass the same list query and skip rules as the submit branch of
        /// JobSubmitUpdate, for example 101,102,205, without updating anything. Other views and
        /// styles add no ids, so the result is the empty string.
        /// </summary>
        public String SubmittedWipidList()
        {
            wipIdList = "";
            if (dt != null && dt.Columns.Contains("tt_Submitted") && dt.Columns.Contains("ItemSelected"))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        if (Convert.ToInt32(dr["ItemSelected"]) > 0)
                        {
                            JobSubmitWipidList(dr["tt_JobID"], dr["tt_ChargeAcID"], Convert.ToInt32(dr["tt_submitted"]));
                        }
                    }
                    catch
                    { }
                }
            }
            return wipIdList;
        }

        /// <summary>
        /// Appends matching WIP ids to wipIdList, with a comma before every id after the first. The
        /// output is the field; the returned int stays 0.
        /// </summary>
        public int JobSubmitWipidList(object jobID, object chargeAcID, int submitStatus)
        {
            int result = 0;
            try
            {
                int job;
                try
                {
                    job = Convert.ToInt32(jobID);
                }
                catch
                {
                    job = 0;
                }

                int acid;
                try
                {
                    acid = Convert.ToInt32(chargeAcID);
                }
                catch
                {
                    acid = 0;
                }
                DataSet ds = null;
                if (jobID != null && jobID != DBNull.Value && chargeAcID != null && chargeAcID != DBNull.Value)
                {
                    if (!claimPeriods)
                    { ds = PELNELINLocalSQL.SelectDataSet(jobSubmitListNoClaimPeriods, staffID, job, startDate, endDate, acid, submitStatus); }
                    else
                    { ds = PELNELINLocalSQL.SelectDataSet(jobSubmitListWithClaimPeriods, staffID, job, acid, submitStatus); }

                    if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            try
                            {
                                if (CurrentUser.CanadianExpensesStyle > 0 && submitStatus == 1 && submitType == 0)
                                {
                                    if (CurrentUser.ExpenseStatusApprovals > 0 && Convert.ToInt32(dr["tt_WIPRejectionID"]) > 0) { continue; }
                                    if (!CurrentUser.CanadianExpenseIsSubmittable(Convert.ToInt32(dr["tt_WIPStatusID"]))) { continue; }
                                    if (wipIdList.Length > 0) { wipIdList += ","; }
                                    wipIdList += dr["tt_WIPID"].ToString();
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Counts rows that will change. In the submit view (submitType 0) it counts rows flagged
        /// 1; in the recall view (submitType 1) it counts rows flagged anything else. Flags 1, 0, 1
        /// give 2 when submitting and 1 when recalling. Other submit types count nothing.
        /// </summary>
        public int SubmittedCount
        {
            get
            {
                int result = 0;

                if (dt != null && dt.Columns.Contains("tt_Submitted"))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            if (Convert.ToInt32(dr["tt_Submitted"]) == 1)
                            {
                                if(submitType == 0)
                                { 
                                    result += 1;
                                }
                            }
                            else if (submitType == 1)
                            {
                                result += 1;
                            }
                        }
                        catch { }
                    }
                }
                return result;

            }
        }

        /// <summary>
        /// Applies the same conversion rules as Submitted to tt_Approved.
        /// </summary>
        public bool Approved(int Index)
        {
            bool result = false;

            try
            {
                if (Convert.ToInt32(GetColumn(Index, "tt_Approved")) == 1)
                {
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Flips the approve flag and marks the row selected without checking the database, then
        /// returns the new state. ItemSelected is added only for expenseSubmitApprove 2 and for
        /// mode 1 with submitType other than 2; in other modes the ItemSelected write throws
        /// ArgumentException.
        /// </summary>
        public bool ToggleApproved(int Index)
        {
            if (Approved(Index))
            {
                dt.Rows[Index]["tt_approved"] = 0;
            }
            else
            {
                dt.Rows[Index]["tt_approved"] = 1;
            }
            dt.Rows[Index]["ItemSelected"] = 1;
            return Approved(Index);
        }

        /// <summary>
        /// Builds one approval record per unapproved WIP line of the job and account, and appends
        /// each to approvals. Nothing is written to the database here, and the returned count stays
        /// 0.
        /// </summary>
        public int JobApproveUpdate(object jobID, object chargeAcID)
        {
            int result = 0;
            try
            {
                int job;
                try
                {
                    job = Convert.ToInt32(jobID);
                }
                catch
                {
                    job = 0;
                }

                int acid;
                try
                {
                    acid = Convert.ToInt32(chargeAcID);
                }
                catch
                {
                    acid = 0;
                }
                DataSet ds = null;
                if (jobID != null && jobID != DBNull.Value && chargeAcID != null && chargeAcID != DBNull.Value)
                {
                    if (!claimPeriods)
                    { ds = PELNELINLocalSQL.SelectDataSet(jobUnapprovedListNoClaimPeriods, staffID, job, acid); }
                    else
                    { ds = PELNELINLocalSQL.SelectDataSet(jobUnapprovedListWithClaimPeriods, staffID, job, acid); }

                    if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            try
                            {
                                // Each record is isTime;1;posting date;job;stage;account;rate
                                // type;value;WIP id; followed by CRLF. The value is tsx_value when
                                // tt_Amount is 0 or the line is non-chargeable, and tt_Amount
                                // otherwise. For example, amount 0 with 2 units at rate 15 sends
                                // 30.
                                int isTime = 1;
                                if (Convert.ToInt32(dr["tt_chargetypeid"]) == NON_CHARGEABLE) { isTime = 0; }
                                /* approval can be time (1) or nontime (0) */
                                approvals = String.Format("{0}{1};1;{2};{3};{4};{5};{6};{7};{8};\r\n", approvals, isTime, ValidateEntry.DBDate(Convert.ToDateTime(dr["tt_PostingDate"])), jobID, dr["tt_StageID"].ToString(), dr["tt_ChargeAcID"].ToString(),
                                    dr["tt_RateType"].ToString(), ((Convert.ToDecimal(dr["tt_Amount"]) == 0 || Convert.ToInt32(dr["tt_NonChargeable"]) == 1) ? dr["tsx_value"].ToString() : dr["tt_Amount"].ToString()), dr["tt_WIPID"].ToString());
                            }
                            catch { }
                        }
                    }
                }
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Gathers records for every row that is both selected and flagged approved, then sends
        /// them in one TimesheetApproval call. An empty reply counts as success and triggers
        /// refresh, sync and DataUpdated. Any other reply is shown through InfoMessage and
        /// returned. When no record was built, nothing is sent and an empty string comes back, the
        /// same as success.
        /// </summary>
        public String ApproveSelectedItems()
        {
            String result = "";
            // Cleared first so records left from an earlier run are not sent again.
            approvals = "";
            int updates = 0;

            if (dt != null && dt.Columns.Contains("tt_Approved") && dt.Columns.Contains("ItemSelected"))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        // A row needs both flags. Selecting a row and then toggling it back to
                        // unapproved sends nothing for it.
                        if (Convert.ToInt32(dr["ItemSelected"]) > 0 && Convert.ToInt32(dr["tt_Approved"]) == 1)
                        {
                            updates += JobApproveUpdate(dr["tt_JobID"], dr["tt_ChargeAcID"]);
                        }
                    }
                    catch
                    { }
                }
            }

            if(approvals != "") 
            {
                result = CurrentUser.TimesheetApproval("approveNonTSC", "0", approvals);
                if (result == "")
                {
                    CurrentUser.TimesheetRefreshRequired = true;     
                    CurrentUser.TimesheetSync(CurrentUser.SelectedTimesheet);
                    Timesheets.DataUpdated = true;
                }
                else
                {
                    PELNELINGlobal.InfoMessage(result);
                }
            }
            return result;
        }

        /// <summary>
        /// Counts rows whose tt_Approved converts to 1. In the plain view that column marks rows
        /// with no submittable lines, so the count covers those rows there.
        /// </summary>
        public int ApprovedCount
        {
            get
            {
                int result = 0;

                if (dt != null && dt.Columns.Contains("tt_Approved"))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            if (Convert.ToInt32(dr["tt_Approved"]) == 1)
                            {
                                result += 1;
                            }
                        }
                        catch { }
                    }
                }
                return result;

            }
        }
        
    }
}
