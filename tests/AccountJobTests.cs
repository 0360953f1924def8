/*
 * Runs the account and settings jobs on the device by handing scripted steps to DeviceRun.Run,
 * then checks the returned transcript, or its last screen from DeviceRun.LastScreen, for expected
 * lines. Every test shares the device and server fields of DeviceSession. Tests that need a
 * signed-in account call SignIn with an email, a password and further steps, and some use its
 * result as the last screen.
 */
using GarraLix.Services;
using Xunit;

namespace Tests
{
    // The account and settings jobs (register, ADFS, sign out, settings QR code, preferences, erase, off line) on the
    // device, against the web-service stand-in.
    public class AccountJobTests : DeviceSession
    {
        [Fact]
        public void RegisteredStaffSignInWithTheNewPassword()
        {
            // The server URL is typed on the settings screen and "back" leaves it. Registration
            // then takes the user name, the old password and the new password twice. "OK" closes
            // the registration dialog, and the last sign-in uses the new password. Only a home
            // screen at the end shows that the new password was accepted.
            string transcript = DeviceRun.Run(device, "type \"Server Url\" " + server.BaseAddress, "back", "tap registerButton",
                "type userName NNEWMAN", "type password ned2026", "type regPassword ned-new-26", "type confirmPassword ned-new-26",
                "tap registerOrSignIn", "button \"OK\"", "type emailName ned.newman@example.com", "type emailPassword ned-new-26",
                "tap registerOrSignIn");
            Assert.Contains("Registration Succeeded", transcript);
            Assert.StartsWith("== HomeView / HomeViewFragment", DeviceRun.LastScreen(transcript));
        }

        [Fact]
        public void AdfsSignInRefusedShowsTheError()
        {
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "type \"Server Url\" " + server.BaseAddress,
                "type \"ADFS/AZURE Authority\" " + server.BaseAddress + "adfs", "back"));
            Assert.Contains("-- dialog \"ObraVex\" User canceled authentication", screen);
        }

        [Fact]
        public void SignOutAsksForTheSignInAgainAfterARestart()
        {
            SignIn("jane.smith@example.com", "jane2026", "up", "tap \"Sign Out\"");
            // A later run made of only the "screen" step must still show the login activity, so
            // the sign-out has to outlast the session that made it.
            Assert.StartsWith("== StarLoginViewActivity", DeviceRun.LastScreen(DeviceRun.Run(device, "screen")));
        }

        [Fact]
        public void ChangedServerAsksForTheSignInAgain()
        {
            string screen = SignIn("alan.brooks@example.com", "alan2026", "up", "tap \"Settings\"",
                "type \"Server Url\" " + server.BaseAddress.Replace("127.0.0.1", "localhost"), "back", "tap timeSheetsButton");
            Assert.StartsWith("== StarLoginViewActivity", screen);
        }

        [Fact]
        public void ScannedSettingsCodeSetsTheServer()
        {
            // The code is built from settings that hold only the server URL. After scanning it and
            // signing in, the settings screen must show exactly that URL.
            string code = new MobileSettings { ServerURL = server.BaseAddress }.SettingsQRCode;
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "tap action_bar_right_text", "scan " + code, "type emailName jane.smith@example.com",
                "type emailPassword jane2026", "tap registerOrSignIn", "up", "tap \"Settings\""));
            Assert.Contains("setting \"Server Url\" \"" + server.BaseAddress + "\"", screen);
        }

        [Fact]
        public void SettingsCodeIsEmailed()
        {
            // miRightButton on the QR code screen hands the code to another app. The transcript
            // must show a PNG SEND intent with the settings subject and the server URL line.
            string screen = SignIn("alan.brooks@example.com", "alan2026", "up", "tap \"Settings\"", "tap \"Generate Settings QR Code\"", "tap miRightButton");
            Assert.Contains("-- sent to another app: android.intent.action.SEND image/png \"ObraVex Settings QR Code\"", screen);
            Assert.Contains("url: " + server.BaseAddress, screen);
        }

        [Fact]
        public void PreferenceChoiceIsKept()
        {
            SignIn("jane.smith@example.com", "jane2026", "up", "tap \"Preferences\"", "tap \"Initial timesheet period\"", "pick 1");
            // The choice made by "pick 1" is checked in a separate run, so it must be stored and
            // not just held on screen.
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "up", "tap \"Preferences\""));
            Assert.Contains("setting \"Initial timesheet period\" \"Latest period\"", screen);
        }

        [Fact]
        public void EraseLocalDataDropsTheLocalPreferences()
        {
            SignIn("jane.smith@example.com", "jane2026", "up", "tap \"Preferences\"", "tap \"Initial timesheet period\"", "pick 1", "back",
                "up", "tap \"Erase Local Data\"", "button \"YES\"", "button \"OK\"");
            // After the erase is confirmed with "YES" and "OK", the preference must read the
            // default period again, not the "Latest period" picked before.
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "up", "tap \"Preferences\""));
            Assert.Contains("setting \"Initial timesheet period\" \"Period containing yesterday\"", screen);
        }

        [Fact]
        public void WorkOffLineShowsTheNetworkStatus()
        {
            // "Show Network Status Change" is turned on first, so switching to off line must both
            // set the switch and raise the off-line status line.
            string screen = SignIn("jane.smith@example.com", "jane2026", "up", "tap \"Settings\"", "tap \"Show Network Status Change\"", "back",
                "button \"OK\"", "up", "tap \"Work Off Line\"");
            Assert.Contains("setting \"Work Off Line\" on", screen);
            Assert.Contains("ObraVex: Working Off Line", screen);
        }
    }
}
