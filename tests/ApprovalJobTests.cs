/*
 * Drives the device program through timesheet approval jobs and reads the text screens it prints.
 * Each test signs in on a fresh device and server. A later DeviceRun.Run on the same device folder
 * loads the app afresh, so it sees only what an earlier run stored locally or on the service. That
 * is how a submit or an approval is shown to last. The week's state shows in button labels: the
 * same recall button reads Submit Time Sheet, Recall or Approved.
 */
using Xunit;

namespace Tests
{
    // Submitting, recalling and approving a week on the total screens, and approving entries of a day.
    public class ApprovalJobTests : DeviceSession
    {
        [Fact]
        public void SubmitShowsRecallAlsoAfterARefreshAndRecallInTheJobViewShowsSubmit()
        {
            // Last week is the third period offered, after two approved ones.
            string[] lastWeek = { "tap timeSheetsButton", "tap pickTimesheetWeek", "pick 2", "button \"Done\"" };
            // On an unsubmitted week this button reads Submit Time Sheet, so tapping it submits
            // the week and the label turns to Recall.
            string submitted = SignIn("jane.smith@example.com", "jane2026", lastWeek[0], lastWeek[1], lastWeek[2], lastWeek[3], "tap recallTimesheetButton");
            Assert.Contains("recallTimesheetButton Button \"Recall\"", submitted);
            // Up, then the drawer's row 3, leads back to the timesheets button for a second visit.
            // The long tap on the week picker opens the job total view, where recallButton is then
            // tapped.
            string transcript = DeviceRun.Run(device, "up", "row left_drawer 3", lastWeek[0], lastWeek[1], lastWeek[2], lastWeek[3], "longtap pickTimesheetWeek", "tap recallButton");
            Assert.Contains("recallButton Button \"Recall\"", transcript);
            Assert.StartsWith("== JobTotalViewActivity", DeviceRun.LastScreen(transcript));
            // Recalling in the job total view turns the label back to Submit Time Sheet.
            Assert.Contains("recallButton Button \"Submit Time Sheet\"", DeviceRun.LastScreen(transcript));
        }

        [Fact]
        public void AWeekUnderItsMinimumTimeCannotBeSubmitted()
        {
            string screen = SignIn("jane.smith@example.com", "jane2026", "tap timeSheetsButton", "tap recallTimesheetButton");
            Assert.Contains("recallTimesheetButton Button \"Submit Time Sheet\" (disabled)", screen);
        }

        [Fact]
        public void ApproveTheSubmittedWeekShowsApprovedAfterARefresh()
        {
            string screen = SignIn("alan.brooks@example.com", "alan2026", "tap timeSheetsButton", "tap pickTimesheetWeek", "pick 0", "button \"Done\"",
                "tap approveTimesheetButton", "back", "up", "row left_drawer 3", "tap timeSheetsButton");
            Assert.Contains("recallTimesheetButton Button \"Approved\" (disabled)", screen);
            Assert.DoesNotContain("approveTimesheetButton", screen);
        }

        [Fact]
        public void ApprovedEntryLeavesTheDaysApprovalList()
        {
            string ticked = SignIn("chloe.tremblay@example.com", "chloe2026", "tap timeSheetsButton", "row resultsCenterView 0", "tap jobDetailsRecallButton",
                "row ApproveDayItemsListView 0");
            Assert.Contains("ApproveButton Button \"Approve (1)\"", ticked);
            string after = DeviceRun.LastScreen(DeviceRun.Run(device, "tap timeSheetsButton", "row resultsCenterView 0", "tap jobDetailsRecallButton",
                "row ApproveDayItemsListView 0", "tap ApproveButton", "tap jobDetailsRecallButton"));
            Assert.StartsWith("== ApproveNonTSCViewActivity", after);
            Assert.DoesNotContain("ApproveClientLine", after);
        }
    }
}
