/*
 * Holds the draft bills awaiting approval for the logged-in staff member and turns actions on a
 * row into server calls. LoadData fetches the list once per instance. On the first successful
 * fetch while customData is null, it hands the same reply to LoadCustomData, which copies colours
 * and formats into Timesheets and fills the static column lists that every instance shares.
 * GetColumn returns either raw row values or computed strings such as a row colour or confirmation
 * prompts. The approve, pass-back and PDF methods read DraftBillID and the other row keys through
 * it, addressing rows by their position in the loaded table.
 */
using System;
using System.Data;
using GarraLix.Services;

namespace GarraLix.ViewModels
{
    public class BillListView
    {

        /// <summary>
        /// Second table of the first reply, shared by every instance. While it is null, each
        /// successful LoadData calls LoadCustomData; once it is set, later loads skip that step.
        /// </summary>
        public static DataTable customData = null;
        /// <summary>
        /// Entries of BillingApprovalDetails split on commas only, so each keeps any surrounding
        /// spaces. It stays null when that column is absent.
        /// </summary>
        static public string[] customBillingDetails = null;
        /// <summary>
        /// Comma-separated column-name lists. LoadCustomData makes each one end with a comma, so
        /// "DUE,PAID" is stored as "DUE,PAID,".
        /// </summary>
        static public string customDecimalColumns = null;
        static public string customDateColumns = null;
        /// <summary>
        /// Default used when the reply has no DetailsDateTimeColumns column; it is already in the
        /// trailing-comma form.
        /// </summary>
        static public string customDateTimeColumns = "LAST EDIT DATE,";

        public BillListView()
        {
            LoadData();
        }

        private int tableNumber = -1;
        private int billNo = -1;

        public BillListView(int tableID)
        {
            tableNumber = tableID;
            LoadData();
        }

        public BillListView(int tableID, int BillNo)
        {
            tableNumber = tableID;
            billNo = BillNo;
            LoadData();
        }

        /// <summary>
        /// Reads every setting from row 0 of ds.Tables[1], so ds must hold at least two tables and
        /// that table at least one row. Each setting is applied only when its column exists. Most
        /// sit in their own try, so a failing setting does not stop the ones after it.
        /// </summary>
        public void LoadCustomData(DataSet ds)
        {
            customData = ds.Tables[1];

            if (customData.Columns.Contains("BillingApprovalColours"))
            {
                // Expects alternating name,value pairs, lower-cased before matching. For example,
                // "Loss,12,Profit,34" sets ColorBALoss to 12 and ColorBAProfit to 34.
                string[] s = Convert.ToString(customData.Rows[0]["BillingApprovalColours"]).ToLower().Split(",".ToCharArray());
                for (int i = 0; i < s.Length; i += 2)
                {
                    // Each pair has its own try: the switch ignores an unknown name, and a
                    // non-numeric value or a final name with no value throws and skips only that
                    // pair.
                    try
                    {
                        switch (s[i])
                        {
                            case "loss": Timesheets.ColorBALoss = Convert.ToInt32(s[i + 1]); break;
                            case "profit": Timesheets.ColorBAProfit = Convert.ToInt32(s[i + 1]); break;
                            case "progress": Timesheets.ColorBAProgress = Convert.ToInt32(s[i + 1]); break;
                            case "subheadingblue": Timesheets.ColorBASubheadingBlue = Convert.ToInt32(s[i + 1]); break;
                            case "starorange": Timesheets.ColorStarOrange = Convert.ToInt32(s[i + 1]); break;
                            case "greybutton": Timesheets.ColorGreyButton = Convert.ToInt32(s[i + 1]); break;
                            case "greenbutton": Timesheets.ColorGreenButton = Convert.ToInt32(s[i + 1]); break;
                        }
                    }
                    catch { }
                }
            }

            if (customData.Columns.Contains("BillingApprovalDetails"))
            {
                try
                {
                    customBillingDetails = Convert.ToString(customData.Rows[0]["BillingApprovalDetails"]).Split(",".ToCharArray());
                }
                catch { }
            }

            if (customData.Columns.Contains("DetailsDateColumns"))
            {
                try
                {
                    customDateColumns = Convert.ToString(customData.Rows[0]["DetailsDateColumns"]);
                    // Adds the trailing comma only when it is missing. A zero-length value makes
                    // Substring throw; the exception is caught with that value already stored.
                    if (customDateColumns.Substring(customDateColumns.Length - 1, 1) != ",")
                    {
                        customDateColumns += ",";
                    }
                }
                catch { }
            }

            if (customData.Columns.Contains("DetailsDateTimeColumns"))
            {
                try
                {
                    customDateTimeColumns = Convert.ToString(customData.Rows[0]["DetailsDateTimeColumns"]);
                    // Same trailing-comma rule as DetailsDateColumns.
                    if (customDateTimeColumns.Substring(customDateTimeColumns.Length - 1, 1) != ",")
                    {
                        customDateTimeColumns += ",";
                    }
                }
                catch { }
            }

            if (customData.Columns.Contains("DetailsDecimalColumns"))
            {
                try
                {
                    customDecimalColumns = Convert.ToString(customData.Rows[0]["DetailsDecimalColumns"]);
                    // Same trailing-comma rule as DetailsDateColumns.
                    if (customDecimalColumns.Substring(customDecimalColumns.Length - 1, 1) != ",")
                    {
                        customDecimalColumns += ",";
                    }
                }
                catch { }
            }

            if (customData.Columns.Contains("DetailsDateFormat"))
            {
                try
                {
                    // The format strings are copied unchanged into Timesheets.Settings. The
                    // confirmation prompts in GetColumn format the Prepared date with
                    // BillingPreparedDateFormat.
                    Timesheets.Settings.BillingDateFormat = Convert.ToString(customData.Rows[0]["DetailsDateFormat"]);
                }
                catch { }
            }

            if (customData.Columns.Contains("DetailsPreparedDateFormat"))
            {
                try
                {
                    Timesheets.Settings.BillingPreparedDateFormat = Convert.ToString(customData.Rows[0]["DetailsPreparedDateFormat"]);
                }
                catch { }
            }

            if (customData.Columns.Contains("DetailsAmountFormat"))
            {
                try
                {
                    Timesheets.Settings.BillingAmountFormat = Convert.ToString(customData.Rows[0]["DetailsAmountFormat"]);
                }
                catch { }
            }

            if (customData.Columns.Contains("DetailsSignedAmountFormat"))
            {
                try
                {
                    Timesheets.Settings.BillingSignedAmountFormat = Convert.ToString(customData.Rows[0]["DetailsSignedAmountFormat"]);
                }
                catch { }
            }
            if (customData.Columns.Contains("DetailsCurrencyFormat"))
            {
                try
                {
                    Timesheets.Settings.BillingCurrencyFormat = Convert.ToString(customData.Rows[0]["DetailsCurrencyFormat"]);
                }
                catch { }
            }
        }

        /// <summary>
        /// Bill rows for this instance. It is null until LoadData succeeds and is not reloaded once
        /// set.
        /// </summary>
        private DataTable dt;
        private DateTime startDate;
        private DateTime endDate;
        private int staffID;
        private string jobID;
        private string clientID;
        private string chargeAcID;
        private DateTime currentDate;
        private bool dayView;
        /// <summary>
        /// Procedure call text; LoadData passes "BillsToApprove" and the login staff ID as its
        /// arguments.
        /// </summary>
        private string billsWaitingForApproval = @"tsp_PELNELINMobileBillApprove ?@option@?@loginStaffID@ ";
        /// <summary>
        /// Column summed by Total. GetColumn and the prompts read "Total" by its literal name
        /// instead.
        /// </summary>
        private string totalColumn = "Total";

        /// <summary>
        /// Queries only while dt is null, so calls from Count or Total cost nothing once the table
        /// is loaded. A null or tableless reply leaves dt null, and the next Count or Total tries
        /// again.
        /// </summary>
        private void LoadData()
        {
            if (dt == null)
            {
                DataSet ds = new DataSet();
                ds = Timesheets.PELNELINServerSQL.SelectDataSet(billsWaitingForApproval, "BillsToApprove", Timesheets.CurrentUser.LoginStaffID);
                if (ds != null && ds.Tables.Count > 0)
                {
                    dt = ds.Tables[0];
                    // Passes the same reply on, so the settings must arrive as the second table of
                    // the bill query.
                    if (customData == null)
                    {
                        LoadCustomData(ds);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw cell when Index is inside the table and Name is a real column. Otherwise
        /// Name is matched case-insensitively against computed values, and an unknown name gives an
        /// empty string. A real column name with Index past the end also reaches the switch and
        /// returns an empty string. The computed cases index the row directly, so an out-of-range
        /// Index throws there, except in the colour case.
        /// </summary>
        public object GetColumn(int Index, string Name)
        {
            object result = null;

            if (Index < dt.Rows.Count && dt.Columns.Contains(Name))
            {
                result = dt.Rows[Index][Name];
            }
            else
            {
                switch (Name.ToLower())
                {
                    // A negative Total gives red. With no WIP allocated, the result is red when
                    // WIP Bill is zero and blue otherwise. When WIP is allocated, the sign of
                    // Profit picks red, green or black; for example, Total 150, HasWIPAllocated 1
                    // and Profit -20 give red. A missing column or an unconvertible value falls to
                    // black.
                    case "colour":
                        {
                            try
                            {
                                if (Convert.ToDecimal(dt.Rows[Index]["Total"]) < 0)
                                {
                                    result = "red";
                                }
                                else
                                {
                                    if (Convert.ToDecimal(dt.Rows[Index]["HasWIPAllocated"]) == 0)
                                    {
                                        if (Convert.ToDecimal(dt.Rows[Index]["WIP Bill"]) == 0)
                                        {
                                            result = "red";
                                        }
                                        else
                                        {
                                            result = "blue";
                                        }
                                    }
                                    else
                                    {
                                        if (Convert.ToDecimal(dt.Rows[Index]["Profit"]) < 0)
                                        {
                                            result = "red";
                                        }
                                        else if (Convert.ToDecimal(dt.Rows[Index]["Profit"]) > 0)
                                        {
                                            result = "green";
                                        }
                                        else
                                        {
                                            result = "black";
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                result = "black";
                            }
                        }
                        break;

                    case "confirm_primary_approval":
                        {
                            result = "";
                            // The nested GetColumn calls use real column names, so they take the
                            // raw-value branch. The result stays empty when the next stage belongs
                            // to the login user, so only a non-empty result carries the warning
                            // and prompt.
                            if (Convert.ToInt32(GetColumn(Index, "NextStageForStaffID")) != Timesheets.CurrentUser.LoginStaffID)
                            {
                                result += String.Format("WARNING\nThis bill ({0}) has been set for approval by {1}\n\n", GetColumn(Index, "DraftBillID").ToString(), GetColumn(Index, "Next Stage For").ToString());
                                if (Convert.ToDecimal(dt.Rows[Index]["Total"]) < 0)
                                {
                                    result += @"Please confirm that you wish to select a final approver for this CREDIT NOTE";
                                }
                                else
                                {
                                    result += "Please confirm that you wish to select a final approver for this bill";
                                }
                            }
                        }
                        break;

                    case "confirm_final_approval":
                        {
                            // The header shows the prepared date, client name and formatted Total.
                            // The warning is added only when another staff member holds the next
                            // stage, but the closing prompt is always appended.
                            result = String.Format("\n{0}\n{1}\n{2}\n\n", Convert.ToDateTime(GetColumn(Index, "Prepared")).ToString(Timesheets.Settings.BillingPreparedDateFormat)
                                ,GetColumn(Index, "ClientName").ToString(), Timesheets.FormatBillingAmount(GetColumn(Index, "Total")));
                            if (Convert.ToInt32(GetColumn(Index, "NextStageForStaffID")) != Timesheets.CurrentUser.LoginStaffID)
                            {
                                result += String.Format("WARNING\nThis bill ({0}) has been set for approval by {1}\n\n", GetColumn(Index, "DraftBillID").ToString(), GetColumn(Index, "Next Stage For").ToString());
                            }
                            if (Convert.ToDecimal(dt.Rows[Index]["Total"]) < 0)
                            {
                                result += @"Please confirm that you wish to Approve this CREDIT NOTE";
                            }
                            else
                            {
                                result += "Please confirm that you wish to Approve this bill";
                            }
                        }
                        break;

                    case "confirmed_final_approval":
                        {
                            // A negative Total selects the credit-note wording, as in the other
                            // prompts.
                            if (Convert.ToDecimal(dt.Rows[Index]["Total"]) < 0)
                            {
                                result = @"CREDIT NOTE has been approved.";
                            }
                            else
                            {
                                result = "Bill has been approved.";
                            }
                        }
                        break;

                    case "confirm_approver":
                        {
                            {
                                // The appended prompt keeps a literal {0}, which this method does
                                // not fill in.
                                result = String.Format("\n{0}\n{1}\n{2}\n\n", Convert.ToDateTime(GetColumn(Index, "Prepared")).ToString(Timesheets.Settings.BillingPreparedDateFormat)
                                    , GetColumn(Index, "ClientName").ToString(), Timesheets.FormatBillingAmount(GetColumn(Index, "Total")));
                                if (Convert.ToDecimal(dt.Rows[Index]["Total"]) < 0)
                                {
                                    result += @"Please confirm that you wish to send this CREDIT NOTE to {0} for Approval";
                                }
                                else
                                {
                                    result += "Please confirm that you wish to send this bill to {0} for Approval";
                                }
                            }
                        }
                        break;

                    case "confirmed_approver":
                        {
                            if (Convert.ToDecimal(dt.Rows[Index]["Total"]) < 0)
                            {
                                // As above, {0} is returned unformatted.
                                result = @"CREDIT NOTE has been sent to {0} for Approval";
                            }
                            else
                            {
                                result = "Bill has been sent to {0} for Approval";
                            }
                        }
                        break;

                    default:
                        result = "";
                        break;
                }

            }

            return result;
        }

        /// <summary>
        /// Returns the DataRow at Index, or null when Index is past the end. The table itself is
        /// not changed here.
        /// </summary>
        public object DeleteDataRow(int Index)
        {
            object result = null;

            if (Index < dt.Rows.Count)
            {
                result = dt.Rows[Index];
            }

            return result;
        }

        /// <summary>
        /// Retries LoadData when nothing is loaded and reports 0 if it still fails.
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
        /// Sums the Total column and skips rows whose value cannot convert, such as DBNull. For
        /// example, 100, DBNull and -40 give 60.
        /// </summary>
        public decimal Total
        {
            get
            {
                decimal result = 0; ;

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
                            decimal val = Convert.ToDecimal(dr[totalColumn]);
                            result += val;
                        }
                        catch { }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Downloads the bill PDF as Base64, writes it to DraftBill.pdf in the expenses folder
        /// (replacing any earlier copy) and returns that path. It returns an empty string when the
        /// reply lacks exactly one row, when the content decodes to no bytes, or when any step
        /// throws.
        /// </summary>
        public string LoadPDFFromServer(int index)
        {
            int draftBillID = Convert.ToInt32(GetColumn(index, "DraftBillID"));
            string receiptFileToOpen = "";

            try
            {
                string expensesFolder = Timesheets.ExpensesFolder;
                receiptFileToOpen = System.IO.Path.Combine(expensesFolder, "DraftBill.pdf");

                if (System.IO.Directory.Exists(expensesFolder))
                {
                    // The draft bill ID is sent negated, so 512 is sent as -512.
                    DataSet ds = Timesheets.PELNELINServerSQL.ReceiptsHTTPClient("GETRECEIPT", draftBillID * -1);

                    // Only a reply of exactly one table with one row is used; anything else
                    // returns an empty string without writing a file.
                    if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1)
                    {
                        // The old file is deleted first, so a reply with no bytes cannot leave a
                        // previous bill's PDF in place; the Exists check that follows then returns
                        // an empty string.
                        if (System.IO.File.Exists(receiptFileToOpen))
                        {
                            System.IO.File.Delete(receiptFileToOpen);
                        }

                        // Invalid Base64 throws FormatException, which the outer catch turns into
                        // an empty result.
                        byte[] buffer = Convert.FromBase64String(ds.Tables[0].Rows[0]["FileContent"].ToString());
                        if (buffer.Length > 0)
                        {
                            System.IO.FileStream receiptFile = new System.IO.FileStream(receiptFileToOpen, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                            receiptFile.Write(buffer, 0, buffer.Length);
                            receiptFile.Close();
                        }

                        if (!System.IO.File.Exists(receiptFileToOpen))
                        {
                            receiptFileToOpen = "";
                        }
                    }
                    else
                    {
                        receiptFileToOpen = "";
                    }
                }
            }
            catch
            {
                receiptFileToOpen = "";
            }

            return receiptFileToOpen;
        }

        /// <summary>
        /// Sends the bill back with the row's PreparedByStaffID as the next-stage staff and reason
        /// as the detail. A server message counts only when the last table has one row whose first
        /// column is -1; that message comes from the second column. Any other reply gives an empty
        /// string, and an exception returns its message.
        /// </summary>
        public string PassBack(int index, string reason)
        {
            string r = "";
            try
            {
                DataSet ds = Timesheets.PELNELINServerSQL.SelectDataSet("tsp_PELNELINMobileBillApprove ?@option@?@LoginStaffID@?@DraftBillID@?@NextStageForStaffID@?@Detail@ "
                    , "PassBack", Timesheets.CurrentUser.LoginStaffID, Convert.ToInt32(GetColumn(index, "DraftBillID")), Convert.ToInt32(GetColumn(index, "PreparedByStaffID")), reason);

                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[ds.Tables.Count - 1].Rows.Count == 1 && Convert.ToInt32(ds.Tables[ds.Tables.Count - 1].Rows[0][0]) == -1)
                    {
                        r = Convert.ToString(ds.Tables[ds.Tables.Count - 1].Rows[0][1]);
                    }
                }

            }
            catch (System.Exception ex)
            {
                r = ex.Message;
            }

            return r;
        }

        /// <summary>
        /// Returns the server's message when the first column of the last table is non-zero,
        /// otherwise an empty string; an exception returns its message.
        /// </summary>
        public string ApproveBill(int index)
        {
            string r = "";
            try
            {
                // Sends the row's current StageID, NextStageForStaffID and LedgerID unchanged.
                DataSet ds = Timesheets.PELNELINServerSQL.SelectDataSet("tsp_PELNELINMobileBillApprove ?@option@?@LoginStaffID@?@DraftBillID@?@Stage@?@NextStageForStaffID@?@LedgerID@ "
                                                                  , "ApproveBill", Timesheets.CurrentUser.LoginStaffID, Convert.ToInt32(GetColumn(index, "DraftBillID")), Convert.ToInt32(GetColumn(index, "StageID")), Convert.ToInt32(GetColumn(index, "NextStageForStaffID")), Convert.ToInt32(GetColumn(index, "LedgerID")));
                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[ds.Tables.Count - 1].Rows.Count == 1 && Convert.ToInt32(ds.Tables[ds.Tables.Count - 1].Rows[0][0]) != 0)
                    {
                        r = Convert.ToString(ds.Tables[ds.Tables.Count - 1].Rows[0][1]);
                    }
                }
            }
            catch (System.Exception ex)
            {
                r = ex.Message;
            }
            return r;
        }

        /// <summary>
        /// Moves the bill to the stage after the row's StageID (StageID 2 sends 3) and assigns it
        /// to selectedApprover. The reply is read as in ApproveBill: a non-zero first column
        /// returns the second column's message, otherwise the result is an empty string.
        /// </summary>
        public string ApproveNextStage(int index, int selectedApprover)
        {
            string r = "";
            try
            {
                DataSet ds = Timesheets.PELNELINServerSQL.SelectDataSet("tsp_PELNELINMobileBillApprove ?@option@?@LoginStaffID@?@DraftBillID@?@Stage@?@NextStageForStaffID@ "
                                                                  , "ApproveNextStage", Timesheets.CurrentUser.LoginStaffID, Convert.ToInt32(GetColumn(index, "DraftBillID")), Convert.ToInt32(Convert.ToInt32(GetColumn(index, "StageID")) + 1), selectedApprover);
                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[ds.Tables.Count - 1].Rows.Count == 1 && Convert.ToInt32(ds.Tables[ds.Tables.Count - 1].Rows[0][0]) != 0)
                    {
                        r = Convert.ToString(ds.Tables[ds.Tables.Count - 1].Rows[0][1]);
                    }
                }
            }
            catch (System.Exception ex)
            {
                r = ex.Message;
            }
            return r;
        }


    }// end of BillList
}// end of namespace
