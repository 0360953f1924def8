using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Tests
{
    // The timesheet jobs (week by day and by job, period, totals, entries, add, edit, delete, refresh) on the device,
    // against the web-service stand-in. The TSC user's week: this Monday 3:30 on a job and 1:00 non-chargeable.
    public class TimesheetJobTests : DeviceSession
    {
        [Fact]
        public void WeekByDayOpensAfterARestartWithTheStoredAccount()
        {
            // This run only signs in and quits. The next run reloads the app, so the week screen
            // it reaches comes from the account that run stored.
            SignIn("jane.smith@example.com", "jane2026");
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap timeSheetsButton"));
            Assert.StartsWith("== DayTotalViewActivity", screen);
            Assert.Contains("[6] timesheetDayCode", screen);
            // The week total is the user's two entries added up: 3:30 + 1:00 = 4:30.
            Assert.Contains("timesheetTotalValue Button \"04:30\"", screen);
        }

        [Fact]
        public void LongPressOnThePeriodTogglesJobAndDayViewAlsoAfterAPeriodChange()
        {
            // The whole script is one run, so the transcript holds every screen printed on the way
            // and not only the last one.
            string transcript = DeviceRun.Run(device, "type \"Server Url\" " + server.BaseAddress, "back", "type emailName jane.smith@example.com",
                "type emailPassword jane2026", "tap registerOrSignIn", "tap timeSheetsButton", "tap pickTimesheetWeek", "pick 3", "button \"Done\"",
                "longtap pickTimesheetWeek", "longtap timesheetPeriodPanel");
            // The job view is printed somewhere between the two long presses; the second long
            // press turns it back into the day view that the last screen shows.
            Assert.Contains("textView1 TextView \"ACME MANUFACTURING LTD\", textView2 TextView \"Corporate tax return 2026\", textView3 TextView \"03:30\"", transcript);
            Assert.StartsWith("== DayTotalViewActivity", DeviceRun.LastScreen(transcript));
        }

        [Fact]
        public void PeriodPickerClosedWithBackOpensAgain()
        {
            string screen = SignIn("jane.smith@example.com", "jane2026", "tap timeSheetsButton", "tap pickTimesheetWeek", "back", "tap pickTimesheetWeek");
            Assert.Contains("-- dialog \"Select Timesheet Period\"", screen);
        }

        [Fact]
        public void PickedPeriodIsShown()
        {
            string screen = SignIn("jane.smith@example.com", "jane2026", "tap timeSheetsButton", "tap pickTimesheetWeek", "pick 2", "button \"Done\"");
            Assert.Contains("timesheetTotalValue Button \"37:30\"", screen);
        }

        [Fact]
        public void TotalsSplitChargeableTimeAndCountEveryDayOfTheMinimum()
        {
            string screen = SignIn("jane.smith@example.com", "jane2026", "tap timeSheetsButton", "tap timesheetTotalValue");
            Assert.Contains("chgtime TextView \"03:30\"", screen);
            Assert.Contains("nonchgtime TextView \"01:00\"", screen);
            Assert.DoesNotContain("mintime TextView \"00:00\"", screen);
        }

        [Fact]
        public void DayAndJobEntriesAreListed()
        {
            // The day row is opened and left with back before the long press on the period
            // switches to job view, so both entry lists appear in one transcript.
            string transcript = DeviceRun.Run(device, "type \"Server Url\" " + server.BaseAddress, "back", "type emailName jane.smith@example.com",
                "type emailPassword jane2026", "tap registerOrSignIn", "tap timeSheetsButton", "row resultsCenterView 0", "back",
                "longtap pickTimesheetWeek", "row list 1");
            Assert.Contains("detailTaskDescription TextView \"Administration\", detailDescription TextView \"Team meeting\"", transcript);
            Assert.StartsWith("== JobDetailsViewActivity", DeviceRun.LastScreen(transcript));
            Assert.Contains("textView2 TextView \"Tax compliance\", textView3 TextView \"03:30\"", DeviceRun.LastScreen(transcript));
        }

        [Fact]
        public void AddedEntryIsInTheWeek()
        {
            // The 2.5 typed as Time adds 2:30 to the 4:30 week, which gives the 07:00 checked
            // below.
            string screen = SignIn("jane.smith@example.com", "jane2026", "tap timeSheetsButton", "tap ActionBar_Right", "tap \"Client\"", "button \"Search\"",
                "type searchBar cedar", "tap btnSearch", "row SearchListview 0", "tap \"Time\"", "type text_ValueField 2.5", "button \"OK\"", "tap tvRight");
            Assert.StartsWith("== DayTotalViewActivity", screen);
            Assert.Contains("timesheetTotalValue Button \"07:00\"", screen);
        }

        [Fact]
        public void EditedEntryShowsItsNewTime()
        {
            // This replaces the 03:30 job entry with 04:15, so the total becomes 4:15 + 1:00 =
            // 5:15.
            string screen = SignIn("jane.smith@example.com", "jane2026", "tap timeSheetsButton", "row resultsCenterView 0", "row jobDetailsList 0",
                "tap \"03:30\"", "type text_ValueField 04:15", "button \"OK\"", "tap tvRight");
            Assert.Contains("detailUnits TextView \"04:15\"", screen);
            Assert.Contains("totalsButton Button \"05:15\"", screen);
        }

        [Fact]
        public void LongPressedEntryIsDeleted()
        {
            // Row 1 is the one-hour team meeting, so 03:30 is left.
            string screen = SignIn("jane.smith@example.com", "jane2026", "tap timeSheetsButton", "row resultsCenterView 0", "longrow jobDetailsList 1",
                "tap deleteButton");
            Assert.DoesNotContain("Team meeting", screen);
            Assert.Contains("totalsButton Button \"03:30\"", screen);
        }

        [Fact]
        public void EntryLongPressedTwiceIsDeletedOnce()
        {
            // Row 0 is long-pressed twice and deleted once. Only the 03:30 job entry goes, which
            // leaves the meeting's 01:00.
            string screen = SignIn("jane.smith@example.com", "jane2026", "tap timeSheetsButton", "row resultsCenterView 0", "longrow jobDetailsList 0",
                "longrow jobDetailsList 0", "tap deleteButton");
            Assert.Contains("Team meeting", screen);
            Assert.Contains("totalsButton Button \"01:00\"", screen);
        }

        [Fact]
        public void RefreshedMasterDataBringsANewClient()
        {
            SignIn("jane.smith@example.com", "jane2026");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "server", "server.sqlite3")))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "insert into PELNELINClients values (0, 5, 'C5', 'OAK05', 'Oakridge Partners', 1, 1, 0)";
                command.ExecuteNonQuery();
            }
            // The device still holds the master data from the earlier sign-in. The new client only
            // shows in the client list after Refresh Master Data asks the server again.
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "up", "tap \"Refresh Master Data\"", "tap timeSheetsButton", "tap ActionBar_Right", "tap \"Client\""));
            Assert.Contains("Oakridge Partners", screen);
        }
    }
}
