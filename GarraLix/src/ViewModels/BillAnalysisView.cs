/*
 * Builds a table of rows for one draft bill taken from a BillListView row, in one of three modes
 * chosen by ViewType. For "details" the constructor copies labelled header fields into a
 * Description/Value table; for "analysis" and "approvers" it picks a server stored-procedure call
 * and loads it at once. Count, Total, GetColumnTotal and GetColumn reload on demand while the
 * table is null. GetColumn returns real columns directly and otherwise computes colours, labels
 * and header values. ApplyLocalFilter swaps the table for a filtered copy, keeping the unfiltered
 * one in dtSaved until an empty filter restores it.
 */
using System;
using System.Data;

using GarraLix.Services;
using static GarraLix.Services.Timesheets;

namespace GarraLix.ViewModels
{
    /// <summary>
    /// Backs the analysis, approvers and details tabs of one draft bill. The tab is picked by
    /// ViewType, and the header row supplies the bill's fields.
    /// </summary>
    public class BillAnalysisView
    {
        /// <summary>
        /// Stored lower-cased by the constructor, so it matches the lower-case switch labels in
        /// LoadData and ApplyLocalFilter whatever case the caller used.
        /// </summary>
        string viewType = "";
        int tableNumber = -1;
        /// <summary>
        /// Header list and the row within it that describe this bill; several computed GetColumn
        /// values read from it rather than from dt.
        /// </summary>
        BillListView header;
        int headerIndex;
        int draftBillID;
        int billNo = -1;

        DataTable dt;
        DataTable dtSaved;
        string dataFilter;

        /// <summary>
        /// Pairs of display label then header column name, so the length must stay even. The loops
        /// below step by 2 and read i + 1.
        /// </summary>
        string[] BillingDetails = {"CLIENT REF", "ClientRef", "DRAFT BILL ID", "DraftBillID", "CLIENT GROUP", "ClientGroup", 
									"CLIENT MGR", "ClientManager",  "CLIENT PTNR", "ClientPartner", 
									"CREATED BY", "Created By", "CREATED DATE", "Created Date", "ENTITY", "Entity",  
									"LAST EDIT BY", "Prepared By", "LAST EDIT DATE", "Prepared", "MARGIN", "Margin", 
									"PARENT CLIENT", "Parent ClientName", "BILL REF", "Bill No", 
									"WIP RELIEVED", "WipWriteOut", "PROFIT/LOSS", "Profit", "MAIN JOB", "Main Job"};
        /// <summary>
        /// Columns added together by Total; both must exist in the analysis result for the sum to
        /// include them.
        /// </summary>
        string[] totalColumn = { "Time Net Bill", "Exp Net Bill" };
        /// <summary>
        /// Procedure text chosen in the constructor; it stays null for "details" and for any
        /// unrecognised view type.
        /// </summary>
        string data;

        /// <summary>
        /// Each ? is bound in order to the arguments passed to SelectDataSet: option, login staff,
        /// draft bill ID, plus client and ledger ID for approvers.
        /// </summary>
        const string dataAnalysis = "tsp_PELNELINMobileBillApprove ?@option@?@LoginStaffID@?@DraftBillID@ ";
        /// <summary>
        /// Same procedure as the analysis call, with the header's client and ledger IDs appended as
        /// two more parameters.
        /// </summary>
        const string dataApprovers = "tsp_PELNELINMobileBillApprove ?@option@?@LoginStaffID@?@DraftBillID@?@ClientID@?@LedgerID@ ";

        DateTime startDate;
        DateTime endDate;
        int staffID;
        string jobID;
        string clientID;
        string chargeAcID;
        DateTime currentDate;
        bool dayView;

        /// <summary>
        /// The header row must hold a DraftBillID that converts to an int; a DBNull there throws. A
        /// null ViewType throws at ToLower before anything is stored.
        /// </summary>
        public BillAnalysisView(BillListView Header, int RowIndex, string ViewType)
        {
            header = Header;
            headerIndex = RowIndex;
            viewType = ViewType.ToLower();

            draftBillID = Convert.ToInt32(header.GetColumn(headerIndex, "DraftBillID"));
            // An unrecognised view type matches no case here or in LoadData. LoadData then keeps
            // its empty DataSet with zero tables, so dt stays null and Count and Total return 0.
            switch (viewType.ToLower())
            {
                case "analysis":
                    data = dataAnalysis;
                    break;
                case "approvers":
                    data = dataApprovers;
                    break;
                case "details":
                    dt = new DataTable();
                    dt.Columns.Add("Description");
                    dt.Columns.Add("Value");
                    // A custom label/column list, when present, replaces the built-in
                    // BillingDetails entirely. The three custom column-type strings are
                    // lower-cased without a null check, so they must be set whenever this list is.
                    if (BillListView.customBillingDetails != null)
                    {
                        // Steps through label/column pairs, so this list also needs an even
                        // length.
                        for (int i = 0; i < BillListView.customBillingDetails.Length; i = i + 2)
                        {
                            // The custom column lists are matched by label followed by a comma, so
                            // each label in those lists needs a trailing comma to be found.
                            if (BillListView.customDateTimeColumns.ToLower().Contains(BillListView.customBillingDetails[i].ToLower() + ","))
                            {
                                // A DBNull or unparseable header value makes Convert.ToDateTime
                                // throw, and the exception escapes the constructor.
                                dt.Rows.Add(BillListView.customBillingDetails[i], Convert.ToDateTime(header.GetColumn(headerIndex, BillListView.customBillingDetails[i + 1])).ToString(Settings.BillingPreparedDateFormat));
                            }
                            else if (BillListView.customDateColumns.ToLower().Contains(BillListView.customBillingDetails[i].ToLower() + ","))
                            {
                                dt.Rows.Add(BillListView.customBillingDetails[i], Convert.ToDateTime(header.GetColumn(headerIndex, BillListView.customBillingDetails[i + 1])).ToString(Settings.BillingDateFormat));
                            }
                            else if (BillListView.customDecimalColumns.ToLower().Contains(BillListView.customBillingDetails[i].ToLower() + ","))
                            {
                                dt.Rows.Add(BillListView.customBillingDetails[i], Timesheets.FormatBillingAmount(header.GetColumn(headerIndex, BillListView.customBillingDetails[i + 1])));
                            }
                            else 
                            {
                                // Values in none of the three type lists go through ToString, so a
                                // null header value throws here.
                                dt.Rows.Add(BillListView.customBillingDetails[i], header.GetColumn(headerIndex, BillListView.customBillingDetails[i + 1]).ToString());
                            }
                        }
                    }
                    else
                    {
                        // Formatting is chosen by substring tests on the label, so renaming a
                        // label changes its format. "CREATED DATE" gets the date format, and "WIP
                        // RELIEVED" matches "WIP REL" and is formatted as an amount.
                        for (int i = 0; i < BillingDetails.Length; i = i + 2)
                        {
                            // Checked before the plain "DATE" test because "LAST EDIT DATE" also
                            // contains "DATE" and needs the prepared-date format.
                            if (BillingDetails[i].Contains("EDIT DATE"))
                            {
                                dt.Rows.Add(BillingDetails[i], Convert.ToDateTime(header.GetColumn(headerIndex, BillingDetails[i + 1])).ToString(Settings.BillingPreparedDateFormat));
                            }
                            else if (BillingDetails[i].Contains("DATE"))
                            {
                                dt.Rows.Add(BillingDetails[i], Convert.ToDateTime(header.GetColumn(headerIndex, BillingDetails[i + 1])).ToString(Settings.BillingDateFormat));
                            }
                            else if (BillingDetails[i].Contains("MARGIN") || BillingDetails[i].Contains("WIP REL") || BillingDetails[i].Contains("PROFIT"))
                            {
                                dt.Rows.Add(BillingDetails[i], Timesheets.FormatBillingAmount(header.GetColumn(headerIndex, BillingDetails[i + 1])));
                            }
                            else
                            {
                                // Calls ToString on the header value, so a null value here throws
                                // and the constructor fails.
                                dt.Rows.Add(BillingDetails[i], header.GetColumn(headerIndex, BillingDetails[i + 1]).ToString());
                            }
                        }
                    }
                    break;
            }

            // For the server views this blocks on the query during construction. For details dt is
            // already filled, so nothing is fetched.
            LoadData();
        }

        private void LoadData()
        {
            // Details rows are built in the constructor, so dt is already set and no server call
            // is made. A non-null dataFilter also blocks a reload after a failed filter left dt
            // null.
            if ((dt == null) && (dataFilter == null))
            {
                DataSet ds = new DataSet();
                switch (viewType)
                {
                    case "analysis":
                        // "BillAnalysis" fills the first placeholder, followed by the login staff
                        // and draft bill ID.
                        ds = PELNELINServerSQL.SelectDataSet(data,"BillAnalysis", CurrentUser.LoginStaffID, draftBillID);
                        break;
                    case "approvers":
                        // Client and ledger IDs come from the header row and are converted to int.
                        // A DBNull in either throws out of LoadData.
                        ds = PELNELINServerSQL.SelectDataSet(data, "BillApprovers", CurrentUser.LoginStaffID, draftBillID, Convert.ToInt32(header.GetColumn(headerIndex, "ClientID")), 
                                                                        Convert.ToInt32(header.GetColumn(headerIndex, "LedgerID")));
                        break;
                }
                // Only the first table is kept. A null result or one with no tables leaves dt
                // null, so the next lazy read queries again.
                if ((ds != null) && (ds.Tables.Count > 0))
                {
                    dt = ds.Tables[0];
                }
            }
        }

        /// <summary>
        /// If loading still leaves dt null, the dt.Rows access below throws, so callers should
        /// check Count first.
        /// </summary>
        public object GetColumn(int Index, string Name)
        {
            object ret = null;
            if (dt == null)
            {
                LoadData();
            }
            // A name that is not a real column in range falls through to computed values, such as
            // colours, realisation and header fields.
            if (Index < dt.Rows.Count && dt.Columns.Contains(Name))
            {
                ret = dt.Rows[Index][Name];
            }
            else
            {
                switch (Name.ToLower())
                {
                    // Colour rule: a negative net bill (time plus expenses) gives red. With any
                    // allocation, negative markup gives red, positive gives green and zero gives
                    // black. With no allocation the result is blue, and any read failure gives
                    // black.
                    case "expensecolour":
                        try
                        {
                            // Worked case: Time Net Bill 200, Exp Net Bill 50, HasTimeAlloc 1, Exp
                            // Markup 0 gives a sum of 250, which is not negative, and an
                            // allocation with zero markup, so the result is "black".
                            if (Convert.ToDecimal(Convert.ToDecimal(dt.Rows[Index]["Time Net Bill"]) +
                                                            Convert.ToDecimal(dt.Rows[Index]["Exp Net Bill"])) < 0)
                            {
                                ret = "red";
                            }
                            else if (Convert.ToDecimal(dt.Rows[Index]["HasTimeAlloc"]) == 1 ||
                                        Convert.ToDecimal(dt.Rows[Index]["HasExpenseAlloc"]) == 1)
                            {
                                if (Convert.ToDecimal(dt.Rows[Index]["Exp Markup"]) < 0)
                                {
                                    ret = "red";
                                }
                                else if (Convert.ToDecimal(dt.Rows[Index]["Exp Markup"]) > 0)
                                {
                                    ret = "green";
                                }
                                else
                                {
                                    ret = "black";
                                }
                            }
                            else
                            {
                                ret = "blue";
                            }
                        }
                        catch
                        {
                            ret = "black";
                        }
                        break;
                    // Same rule as expensecolour but reads Time Markup. Allocation flags are
                    // compared with 1, so a flag of 2 counts as no allocation and gives "blue".
                    case "timecolour":
                        try
                        {
                            if (Convert.ToDecimal(Convert.ToDecimal(dt.Rows[Index]["Time Net Bill"]) + 
                                                            Convert.ToDecimal(dt.Rows[Index]["Exp Net Bill"])) < 0 )
                            {
                                ret = "red";
                            }
                            else if (Convert.ToDecimal(dt.Rows[Index]["HasTimeAlloc"]) == 1 ||
                                        Convert.ToDecimal(dt.Rows[Index]["HasExpenseAlloc"]) == 1)
                            {
                                if (Convert.ToDecimal(dt.Rows[Index]["Time Markup"]) < 0)
                                {
                                    ret = "red";
                                }
                                else if (Convert.ToDecimal(dt.Rows[Index]["Time Markup"]) > 0)
                                {
                                    ret = "green";
                                }
                                else
                                {
                                    ret = "black";
                                }
                            }
                            else
                            {
                                ret = "blue";
                            }
                        }
                        catch
                        {
                            ret = "black";
                        }
                        break;
                    // Colour is taken from the header list's own "colour" value for this bill, not
                    // from the analysis rows.
                    case "billamountcolourinlist":
                        ret = header.GetColumn(headerIndex, "colour");
                        break;
                    // No try here, so a missing "Time Markup %" column, DBNull or out-of-range
                    // index throws to the caller. jobrealization and markupcolour call this inside
                    // a try and fall back.
                    case "markuppercentage":
                        // Rounds to 2 places, so 12.345 becomes 12.35 with banker's rounding
                        // (12.345 rounds to 12.34).
                        ret = decimal.Round(Convert.ToDecimal(dt.Rows[Index]["Time Markup %"]), 2);
                        break;
                    // "Cn" means a negative net bill, "W" means a row with any allocation, and "P"
                    // means no allocation or a read failure.
                    case "wiporprogress":
                        ret = "W";
                        try
                        {
                            if (Convert.ToDecimal(Convert.ToDecimal(dt.Rows[Index]["Time Net Bill"]) +
                                                        Convert.ToDecimal(dt.Rows[Index]["Exp Net Bill"])) < 0)
                            {
                                ret = "Cn";
                            }
                            else if (Convert.ToDecimal(dt.Rows[Index]["HasTimeAlloc"]) == 1 ||
                                        Convert.ToDecimal(dt.Rows[Index]["HasExpenseAlloc"]) == 1)
                            {
                                ret = "W";
                            }
                            else
                            {
                                ret = "P";
                            }
                        }
                        catch
                        {
                            ret = "P";
                        }
                        
                        break;
                    // Resolves through two recursive GetColumn calls. It depends on
                    // "wiporprogress" and "markuppercentage" not existing as real columns,
                    // otherwise those raw values would be used instead.
                    case "jobrealization":
                        string jrealization = "";
                        try
                        {
                            // Combines the two values above; "W" and 12.5 give "W 12.5%". If
                            // either part fails, the result is an empty string.
                            jrealization = string.Format("{0} {1}%", GetColumn(Index, "wiporprogress"), Convert.ToDecimal(GetColumn(Index, "markuppercentage")));
                        }
                        catch { jrealization = ""; }
                        ret = jrealization;
                        break;
                    // Unlike timecolour this tests the rounded markup percentage, not the markup
                    // amount. A non-zero percentage gives red or green even without an allocation.
                    // A value of 0.004 rounds to 0.00 and falls through to the allocation test:
                    // blue with no allocation, black otherwise.
                    case "markupcolour":
                        try
                        {
                            decimal markup = Convert.ToDecimal(GetColumn(Index, "markuppercentage"));
                            if (Convert.ToDecimal(Convert.ToDecimal(dt.Rows[Index]["Time Net Bill"]) +
                                                        Convert.ToDecimal(dt.Rows[Index]["Exp Net Bill"])) < 0)
                            {
                                ret = "red";
                            }
                            else if (markup < 0)
                            {
                                ret = "red";
                            }
                            else if (markup > 0)
                            {
                                ret = "green";
                            }
                            else if (Convert.ToDecimal(dt.Rows[Index]["HasTimeAlloc"]) == 0 &&
                                        Convert.ToDecimal(dt.Rows[Index]["HasExpenseAlloc"]) == 0)
                            {
                                ret = "blue";
                            }
                            else
                            {
                                ret = "black";
                            }
                        }
                        catch
                        {
                            ret = "black";
                        }
                        
                        break;
                    // Read from the header row, so it works even when dt has no rows.
                    case "bill date":
                        ret = header.GetColumn(headerIndex, "Bill Date");
                        break;
                    // Convert.ToInt32 rounds halves to even, so 86.5 gives "86%". A null Recovery
                    // converts to 0 and gives "0%", while a DBNull throws and gives "".
                    case "realization":
                        string realization = "";
                        try
                        {
                            // The recovery value is rounded to a whole percent; 87.6 gives "88%".
                            realization = string.Format("{0}%", Convert.ToInt32(Convert.ToDecimal(header.GetColumn(headerIndex, "Recovery"))));
                        }
                        catch { realization = ""; }
                        ret = realization;
                        break;
                    // Not guarded, so a DBNull header "Total" throws to the caller.
                    case "total":
                        ret = Convert.ToDecimal(header.GetColumn(headerIndex, "Total"));
                        break;
                    // Not guarded, so a null ClientName throws.
                    case "clientname":
                        ret = header.GetColumn(headerIndex, "ClientName").ToString();
                        break;
                    // Unknown names return an empty string rather than null, so callers can
                    // display the result directly.
                    default:
                        ret = "";
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Only returns the row; nothing is deleted locally or on the server.
        /// </summary>
        public object DeleteDataRow(int Index)
        {
            // An index at or past the row count returns null. A null dt throws.
            object ret = null;
            if (Index < dt.Rows.Count)
            {
                ret = dt.Rows[Index];
            }

            return ret;
        }

        /// <summary>
        /// Loads on first read and reports 0 when the load produced no table.
        /// </summary>
        public int Count
        {
            get
            {
                int ret = 0;
                if (dt == null)
                {
                    LoadData();
                }
                if (dt != null)
                {
                    ret = dt.Rows.Count;
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns 0 for a name that is not a real column, so computed GetColumn names such as
        /// "total" cannot be summed here. Values that fail to convert are skipped.
        /// </summary>
        public decimal GetColumnTotal(string Name)
        {
            decimal ret = 0;
            if (dt == null)
            {
                LoadData();
            }
            if (dt != null && dt.Columns.Contains(Name))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        decimal value = Convert.ToDecimal(dr[Name]);
                        ret += value;
                    }
                    catch { }
                }
            }
            return ret;
        }

        public decimal Total
        {
            get
            {
                // Worked case: rows with (Time 100, Exp 20) and (Time 50, Exp -10) give 100 + 50 +
                // 20 - 10 = 160.
                decimal ret = 0;
                if (dt == null)
                {
                    LoadData();
                }
                if (dt != null)
                {
                    // Sums "Time Net Bill" and then "Exp Net Bill" across all rows, skipping
                    // values that cannot convert.
                    for (int i = 0; i < totalColumn.Length; i++)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                decimal value = Convert.ToDecimal(dr[totalColumn[i]]);
                                ret += value;
                            }
                            catch { }
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// dtSaved keeps the unfiltered table while a filter is active. An empty or null filter
        /// restores it and clears dtSaved.
        /// </summary>
        public void ApplyLocalFilter(string filter)
        {
            // If the load leaves dt null, dtSaved stays null and the call does nothing.
            if (dt == null)
            {
                LoadData();
            }
            if (dtSaved == null)
            {
                // Captured only on the first call while dtSaved is empty, so it keeps the full
                // table across successive filters.
                dtSaved = dt;
            }
            if (dtSaved != null)
            {
                if (filter == null || filter.Length == 0)
                {
                    dataFilter = null;
                    dt = dtSaved;
                    dtSaved = null;
                    return;
                }

                // Only the approvers view filters. For the other views a non-empty filter leaves
                // dt as the full table while dtSaved holds the same reference until an empty
                // filter clears it.
                switch (viewType)
                {
                    case "approvers":
                        // Doubling single quotes keeps the input inside the RowFilter string
                        // literal. A filter expression that fails leaves dt null.
                        string escapedFilter = filter.Replace("'", "''");
                        // Each filter is applied to dtSaved, the full table, not to the previous
                        // result, so typing "jo" after "smi" searches all rows again. The text
                        // matches anywhere within StaffRef, Forename or Surname.
                        string newFilter = string.Format(" (StaffRef like '%{0}%' or Forename like '%{0}%' or Surname like '%{0}%') ", escapedFilter);
                        try
                        {
                            // ToTable builds a new table of the matching rows, so later changes to
                            // dt do not reach the rows held in dtSaved.
                            DataView dv = new DataView(dtSaved);
                            dv.RowFilter = newFilter;
                            dt = dv.ToTable();
                        }
                        catch { dt = null; }
                        break;
                }
            }
        }
    }
}
