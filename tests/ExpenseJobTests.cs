/*
 * Runs the device program's expense screens for two accounts. The first account's list starts with
 * a single expense of 51.24; the second approves and files on the V2 form. Most tests act in one
 * run and check in a second run over the same device folder. That run loads the app afresh, so its
 * asserts see only what was saved. Approve and submit buttons show how many rows are ticked, which
 * reads zero once the action has run.
 */
using Xunit;

namespace Tests
{
    // The expense jobs of the standard forms (list, entry, delete, per diem, repaid, multi-level type, submit,
    // approve) on the device, against the web-service stand-in.
    public class ExpenseJobTests : DeviceSession
    {
        const string Jane = "jane.smith@example.com", Alan = "alan.brooks@example.com";

        [Fact]
        public void ExpensesListOpensAJobsExpenses()
        {
            string screen = SignIn(Jane, "jane2026", "tap expensesButton", "row expListView 0");
            Assert.StartsWith("== ExpDetailsViewActivity", screen);
            Assert.Contains("jobNameView TextView \"Annual audit 2026\"", screen);
            Assert.Contains("ExpEntryListEntryType TextView \"Mileage\", ExpEntryListValue TextView \"51.24\"", screen);
        }

        [Fact]
        public void StandardExpenseIsAddedAndEdited()
        {
            // Type row 1 is the hotel type. An amount of 20 stays under its receipt threshold, so
            // the save goes through and returns to the list.
            string screen = SignIn(Jane, "jane2026", "tap expensesButton", "tap abRight", "tap tbtnField", "tap \"Client\"", "pick 0",
                "tap \"Job\"", "pick 0", "tap \"Type\"", "pick 1", "tap \"Amount\"", "type text_ValueField 20", "button \"OK\"", "tap expDone");
            // The list total adds the new amount to the existing one: 51.24 + 20.00 = 71.24.
            Assert.Contains("showTotalButton Button \"71.24\"", screen);
            // The amount is entered as 24.5 and shown back with two decimals as 24.50, still under
            // the threshold.
            screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap expensesButton", "row expListView 0", "wait 2000", "row list 0",
                "tap \"Amount\"", "type text_ValueField 24.5", "button \"OK\"", "tap expDone"));
            Assert.Contains("ExpEntryListEntryType TextView \"Hotel\", ExpEntryListValue TextView \"24.50\"", screen);
        }

        // Above its type's receipt threshold (25.00 for a hotel) an expense is not saved without a receipt.
        [Fact]
        public void ExpenseAboveTheReceiptThresholdNeedsAReceipt()
        {
            // 120 is over the hotel threshold and no receipt is attached, so tapping expDone
            // leaves the entry screen open with the error dialog.
            string screen = SignIn(Jane, "jane2026", "tap expensesButton", "tap abRight", "tap tbtnField", "tap \"Client\"", "pick 0",
                "tap \"Job\"", "pick 0", "tap \"Type\"", "pick 1", "tap \"Amount\"", "type text_ValueField 120", "button \"OK\"", "tap expDone");
            Assert.StartsWith("== ExpEntryViewActivity", screen);
            Assert.Contains("-- dialog \"Expense Entry Errors\" No expense receipts have been attached", screen);
        }

        [Fact]
        public void LongPressedExpenseIsDeleted()
        {
            SignIn(Jane, "jane2026", "tap expensesButton", "row expListView 0", "longrow list 0", "tap btnDelete");
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap expensesButton"));
            // With its only expense gone, the total falls from 51.24 to 0.00 and the job leaves
            // the list.
            Assert.Contains("showTotalButton Button \"0.00\"", screen);
            Assert.DoesNotContain("Annual audit 2026", screen);
        }

        [Fact]
        public void RepaidShowsTheExpensesBreakdown()
        {
            string screen = SignIn(Jane, "jane2026", "tap expensesButton", "row expListView 0", "wait 2000", "row list 0", "wait 1000", "tap \"Repaid\"");
            Assert.StartsWith("== ExpEntryViewActivity / ExpRepaidViewFragment", screen);
            // Each value is printed three lines below its label, so the pattern allows exactly
            // three line breaks in between. Gross and net are both the full 51.24.
            Assert.Matches("\"Gross:\"(\n.*){3}\"\\$51.24\"", screen);
            Assert.Matches("\"Net:\"(\n.*){3}\"\\$51.24\"", screen);
        }

        [Fact]
        public void ExpensesAreSubmittedAndRecalled()
        {
            // In this list approveButton acts on the ticked rows. After the submit, the submitted
            // segment lists the job and the button offers Recall.
            string screen = SignIn(Jane, "jane2026", "tap expensesButton", "tap recallButton", "row expListView 0", "tap approveButton",
                "tap recallButton", "tap submittedSegment");
            Assert.Contains("approveButton Button \"Recall (0)\"", screen);
            Assert.Contains("jobTitleText TextView \"Annual audit 2026\"", screen);
            // Recalling the job from the submitted segment puts it back where approveButton offers
            // Submit.
            screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap expensesButton", "tap recallButton", "tap submittedSegment", "row expListView 0",
                "tap approveButton", "tap recallButton"));
            Assert.Contains("approveButton Button \"Submit (0)\"", screen);
            Assert.Contains("jobTitleText TextView \"Annual audit 2026\"", screen);
        }

        [Fact]
        public void SubmittedExpenseIsApproved()
        {
            // The approver's first approveButton tap opens the rows awaiting approval; the second
            // approves the ticked row.
            string screen = SignIn(Alan, "alan2026", "tap expensesButton", "tap approveButton", "row expListView 0", "tap approveButton");
            Assert.Contains("jobTitleText TextView \"Acquisition advisory\"", screen);
            // After a fresh load the approval list no longer holds that job and nothing is ticked.
            screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap expensesButton", "tap approveButton"));
            Assert.Contains("approveButton Button \"Approve (0)\"", screen);
            Assert.DoesNotContain("Acquisition advisory", screen);
        }

        // The approver's form is the V2 one: the type through its analysis levels, the type's analysis item, a GL dimension.
        [Fact]
        public void ExpenseV2IsSavedWithItsAnalysis()
        {
            // Type picks 1, 0 and 0 walk down its levels and titleBarButtonRight confirms. The
            // ExpAnalysis pick 0 and the GL Dimension1 pick 1 give the values asserted later, and
            // textRight saves.
            SignIn(Alan, "alan2026", "tap expensesButton", "tap abRight", "tap tbtnField", "tap \"Client\"", "pick 0", "tap \"Job\"", "pick 0",
                "wait 1000", "tap \"Type\"", "pick 1", "pick 0", "pick 0", "tap titleBarButtonRight", "tap \"Amount\"", "type text_ValueField 22",
                "button \"OK\"", "tap \"ExpAnalysis\"", "pick 0", "tap \"GL Dimension1\"", "pick 1", "tap textRight");
            // Reopened after a fresh load, the saved entry comes back on the V2 form with all
            // three choices.
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap expensesButton", "row expListView 0", "wait 2000", "row list 0"));
            Assert.StartsWith("== ExpEntryV2ViewActivity", screen);
            Assert.Contains("txtFieldValue TextView \"Hotel\"", screen);
            Assert.Contains("txtFieldValue TextView \"Client project (102)\"", screen);
            Assert.Contains("txtFieldValue TextView \"Montreal branch\"", screen);
        }

        // The type picker of a saved expense opens on the type's levels; another last level gives another type.
        [Fact]
        public void MultiLevelTypeOfASavedExpenseIsChanged()
        {
            // Signs in by hand instead of through SignIn because the whole transcript is needed:
            // the level screens shown on the way are checked, not only the last screen.
            string transcript = DeviceRun.Run(device, "type \"Server Url\" " + server.BaseAddress, "back", "type emailName " + Alan,
                "type emailPassword alan2026", "tap registerOrSignIn", "tap expensesButton", "row expListView 0", "wait 2000", "row list 0",
                "wait 1000", "tap \"Type\"", "tap \"Level 3\"", "pick 0", "tap titleBarButtonRight");
            // The saved type's levels are listed in order, the second within one to four lines of
            // the first.
            Assert.Matches("\"Travel>>\"(\n.*){1,4}\"Domestic>>\"", transcript);
            string screen = DeviceRun.LastScreen(transcript);
            // Picking row 0 at level 3 changes the type to Mileage, whose form then asks for
            // units.
            Assert.Matches("\"Type\"(\n.*){3}\"Mileage\"", screen);
            Assert.Contains("txtFieldName TextView \"Units\"", screen);
        }

        // A per diem type's amount is the total of the allowances ticked; they are kept with the expense.
        [Fact]
        public void PerDiemAllowancesMakeTheAmount()
        {
            // Type picks 1 then 1 reach a per diem type. On its amount screen switches 0 and 2 are
            // ticked, and textRight saves the entry.
            string list = SignIn(Alan, "alan2026", "tap expensesButton", "tap abRight", "tap tbtnField", "tap \"Client\"", "pick 0", "tap \"Job\"",
                "pick 0", "wait 1000", "tap \"Type\"", "pick 1", "pick 1", "tap titleBarButtonRight", "tap \"Amount\"", "tap switchField#0",
                "tap switchField#2", "tap titleBarButtonRight", "tap textRight");
            // 15.00 for breakfast plus 35.00 for dinner gives 50.00, which is carried to the job's
            // total in the list.
            Assert.Contains("\"ACME MANUFACTURING LTD\", jobTitleText TextView \"Annual audit 2026\", totalHoursText TextView \"50.00\"", list);
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap expensesButton", "row expListView 0", "wait 2000", "row list 0", "tap \"Amount\""));
            Assert.Contains("ExpPerDiemViewFragment", screen);
            // Reopened after a fresh load, both ticked allowances are still on.
            Assert.Contains("txtFieldName TextView \"Breakfast\"\n       txtFieldValue TextView \"$15.00\"\n       switchField Switch on", screen);
            Assert.Contains("txtFieldName TextView \"Dinner\"\n       txtFieldValue TextView \"$35.00\"\n       switchField Switch on", screen);
            Assert.Contains("txtFieldName TextView \"Total\"\n       txtFieldValue TextView \"$50.00\"", screen);
        }
    }
}
