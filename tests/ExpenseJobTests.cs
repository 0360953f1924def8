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
            string screen = SignIn(Jane, "jane2026", "tap expensesButton", "tap abRight", "tap tbtnField", "tap \"Client\"", "pick 0",
                "tap \"Job\"", "pick 0", "tap \"Type\"", "pick 1", "tap \"Amount\"", "type text_ValueField 20", "button \"OK\"", "tap expDone");
            Assert.Contains("showTotalButton Button \"71.24\"", screen);
            screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap expensesButton", "row expListView 0", "wait 2000", "row list 0",
                "tap \"Amount\"", "type text_ValueField 24.5", "button \"OK\"", "tap expDone"));
            Assert.Contains("ExpEntryListEntryType TextView \"Hotel\", ExpEntryListValue TextView \"24.50\"", screen);
        }
    }
}
