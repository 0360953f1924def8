/*
 * Each test drives the device through DeviceRun.Run with a script of steps (tap, pick, type,
 * button, row, wait, back, file, screen), signs in first, and checks the text of the whole
 * transcript or only of its last screen. Run and Join build the scripts: Run puts the sign-in
 * steps ahead of a test's own steps, and Join chains the shared opening arrays onto the steps that
 * follow them. The device, server and folder come from DeviceSession.
 */
using Xunit;

namespace Tests
{
    // The Canadian expense jobs (the Canadian forms, tax details, mileage by map route, receipts, the approver of a
    // submit) on the device, against the web-service stand-in.
    public class CanadianExpenseJobTests : DeviceSession
    {
        const string Marc = "marc.gagnon@example.com", Chloe = "chloe.tremblay@example.com";

        // Marc's Canadian form: a chargeable expense of the type at the row given, on Northwind's audit.
        static readonly string[] NewChargeable = { "tap expensesButton", "tap abRight", "tap \"Client\"", "pick 3", "tap tbtnField", "tap \"Type\"" };

        // Chloe's Canadian form with the map forms: a type picked by its analysis levels, then the levels' Done.
        static string[] NewByLevels(string level1)
        {
            // level1 picks the row at the first analysis level, and the two "pick 0" steps take
            // the first entry at the next levels. For example, "pick 1" ends as the type "Hotel"
            // in CanadianExpenseV2IsAddedWithItsTypeByLevels.
            return new[] { "tap expensesButton", "tap abRight", "tap \"Client\"", "pick 3", "wait 1000", "tap \"Type\"", level1, "pick 0", "pick 0",
                "tap titleBarButtonRight", "wait 1000" };
        }

        [Fact]
        public void CanadianExpenseIsAddedAndEdited()
        {
            string screen = SignIn(Marc, "marc2026", Join(NewChargeable, "pick 5", "tap \"Amount\"", "type text_ValueField 22.99", "button \"OK\"",
                "tap \"Sales Tax Paid\"", "type text_ValueField 2.99", "button \"OK\"", "tap rightButtonId"));
            // The sales tax of 2.99 does not change the total: the expense row shows the amount
            // alone, 22.99.
            Assert.Contains("expTitleText TextView \"NORTHWIND FOODS LTD\", jobTitleText TextView \"Year-end audit\", totalHoursText TextView \"22.99\"", screen);
            // This second script runs on the same device without signing in again, so it starts
            // from the screen the first script left. The amount 24.5 comes back with two decimals
            // as "24.50".
            screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap expensesButton", "row expListView 0", "wait 2000", "row list 0",
                "tap \"Amount\"", "type text_ValueField 24.5", "button \"OK\"", "tap rightButtonId", "back"));
            Assert.Contains("totalHoursText TextView \"24.50\"", screen);
        }

        [Fact]
        public void CanadianExpenseV2IsAddedWithItsTypeByLevels()
        {
            // The "screen" step puts the entry form into the transcript before editing, so the
            // first assertion below can check the Type field there rather than on the last screen.
            string transcript = Run(Chloe, "chloe2026", Join(NewByLevels("pick 1"), "tap \"Amount\"", "type text_ValueField 20", "button \"OK\"", "screen",
                "tap edit", "row expListView 0"));
            Assert.Contains("txtFieldName TextView \"Type\"\n       entryTextLabel TextView\n       expReceiptText TextView\n       txtFieldValue TextView \"Hotel\"", transcript);
            Assert.Contains("ExpEntryListEntryType TextView \"Hotel\", ExpEntryListValue TextView \"20.00\"", DeviceRun.LastScreen(transcript));
        }

        [Fact]
        public void TaxDetailsShowTheHstAndItsRecapture()
        {
            // This script uses no client row and takes the first type and the first province. An
            // amount of 113 with 13 sales tax paid shows as HST $13.00 and Net $100.00 (113 - 13),
            // and the assertions below also expect a Recapture of $8.00.
            string screen = SignIn(Marc, "marc2026", "tap expensesButton", "tap abRight", "tap \"Type\"", "pick 0", "tap \"Province\"", "pick 0",
                "tap \"Amount\"", "type text_ValueField 113", "button \"OK\"", "tap \"Sales Tax Paid\"", "type text_ValueField 13", "button \"OK\"", "tap rightImage");
            Assert.Contains("titleBarText TextView \"Tax Details\"", screen);
            Assert.Contains("\"HST\"\n       entryTextLabel TextView\n       expReceiptText TextView\n       txtFieldValue TextView \"$13.00\"", screen);
            Assert.Contains("\"Net\"\n       entryTextLabel TextView\n       expReceiptText TextView\n       txtFieldValue TextView \"$100.00\"", screen);
            Assert.Contains("\"Recapture\"\n       entryTextLabel TextView\n       expReceiptText TextView\n       txtFieldValue TextView \"$8.00\"", screen);
        }

        [Fact]
        public void MileageComesFromTheMapRoute()
        {
            // The route runs from the first address to the first search result for "Dixie". The
            // map line lands in the transcript, and the route distance of 35.04 km becomes the
            // entry's Units.
            string transcript = Run(Chloe, "chloe2026", Join(NewByLevels("pick 2"), "tap expLaunchMulti", "wait 1000", "row list 1",
                "type searchViewSearchDetail Dixie", "row listViewSearchDetail 0", "tap roundTrip", "tap distanceButton", "tap showMapButton",
                "tap timesheet_info_actionBar_closeCamera", "tap miRightButton"));
            Assert.Contains("distance TextView \"Distance: 35.04 km\"", transcript);
            Assert.Contains("-- map: A \"100 King St W, Toronto, ON M5X 1A9, Canada\", B \"2500 Dixie Rd, Mississauga, ON L4Y 2A1, Canada\"", transcript);
            Assert.Contains("txtFieldName TextView \"Units\"\n           entryTextLabel TextView\n           expReceiptText TextView\n           txtFieldValue TextView \"35.04\"",
                DeviceRun.LastScreen(transcript));
        }

        [Fact]
        public void ReceiptIsNeededAttachedViewedAndUploaded()
        {
            // This file is what the later "file" step attaches.
            string receipt = System.IO.Path.Combine(folder, "hotel.jpg");
            System.IO.File.WriteAllText(receipt, "Hotel receipt");
            // The first save without a receipt raises the error dialog, and "button OK" closes it.
            // rmImageButton1 then attaches the file, and the second save uploads it.
            string transcript = Run(Marc, "marc2026", Join(NewChargeable, "pick 1", "tap \"Amount\"", "type text_ValueField 113", "button \"OK\"",
                "tap rightButtonId", "button \"OK\"", "tap rmImageButton1", "file " + receipt, "back", "tap rightButtonId"));
            Assert.Contains("-- dialog \"Expense Entry Errors\" No expense receipts have been attached", transcript);
            Assert.Contains("-- sent to another app: android.intent.action.VIEW image/jpeg \"\" \"\" content://", transcript);
            Assert.Contains("-- toast: Completed Uploading Receipt Files", DeviceRun.LastScreen(transcript));
            // The entry is reopened on the same device, and the assertion below expects no
            // rmImageButton4 on the screen reached after tapping rmImageButton3.
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap expensesButton", "row expListView 0", "wait 2000", "row list 0", "tap rmImageButton3"));
            Assert.DoesNotContain("rmImageButton4", screen);
        }

        [Fact]
        public void CanadianSubmitGoesToTheApproverChosen()
        {
            // "row list 0" picks the first approver offered, ABROOKS, before the submit. The
            // script then shows the submitted segment, whose button should read "Recall (0)".
            string transcript = Run(Marc, "marc2026", Join(NewChargeable, "pick 5", "tap \"Amount\"", "type text_ValueField 20", "button \"OK\"",
                "tap rightButtonId", "tap recallButton", "row expListView 0", "tap approveButton", "row list 0", "tap activityTimesheets_Submit",
                "tap recallButton", "tap submittedSegment"));
            Assert.Contains("== ExpSelectApproverViewActivity", transcript);
            Assert.Contains("[0] selectApprover_StaffRef TextView \"ABROOKS\", selectApprover_Forename TextView \"Alan\"", transcript);
            string screen = DeviceRun.LastScreen(transcript);
            Assert.Contains("approveButton Button \"Recall (0)\"", screen);
            Assert.Contains("totalHoursText TextView \"20.00\"", screen);
        }

        // Signs in as SignIn does and gives back the whole transcript.
        string Run(string email, string password, string[] then)
        {
            // The "back" step follows the server URL, and only then are the email and password
            // typed.
            return DeviceRun.Run(device, Join(new[] { "type \"Server Url\" " + server.BaseAddress, "back", "type emailName " + email,
                "type emailPassword " + password, "tap registerOrSignIn" }, then));
        }

        /// <summary>
        /// Join keeps the order, with first ahead of then. For example, NewChargeable's 6 steps
        /// joined with 9 more steps give 15 steps.
        /// </summary>
        static string[] Join(string[] first, params string[] then)
        {
            string[] all = new string[first.Length + then.Length];
            first.CopyTo(all, 0);
            then.CopyTo(all, first.Length);
            return all;
        }
    }
}
