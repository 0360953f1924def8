/*
 * Checks the dashboard, a saved server setting and the first screen after sign-in, each by running
 * the device program and reading the last screen it printed.
 */
using Xunit;

namespace Tests
{
    // The jobs the device program runs from the app's start, against the web-service stand-in: typed touches in,
    // the text screen out.
    public class DeviceTests : DeviceSession
    {
        [Fact]
        public void StartShowsTheDashboard()
        {
            // A single back from the screen the app opens on reaches the dashboard.
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "back"));
            Assert.StartsWith("== HomeView / HomeViewFragment", screen);
            Assert.Contains("timeSheetsButton ImageButton", screen);
        }

        [Fact]
        public void SettingsKeepTheServerAcrossARestart()
        {
            // This first run only stores the server address. The second run loads the app afresh
            // over the same folder, so the setting must have been written there.
            DeviceRun.Run(device, "type \"Server Url\" " + server.BaseAddress, "back");
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "back", "up", "tap \"Settings\""));
            Assert.Contains("MTDSettingsFragment", screen);
            Assert.Contains("setting \"Server Url\" \"" + server.BaseAddress + "\"", screen);
        }

        [Fact]
        public void SignInOpensTheWeeksTimesheet()
        {
            string screen = SignIn("jane.smith@example.com", "jane2026", "tap timeSheetsButton");
            Assert.StartsWith("== DayTotalViewActivity", screen);
        }
    }
}
