using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Server;
using Xunit;

namespace Tests
{
    // The jobs the device program runs from the app's start, against the web-service stand-in: typed touches in,
    // the text screen out.
    public class DeviceTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
        readonly ServerHandle server;
        readonly string device;

        public DeviceTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = ServerHost.Start(port, Path.Combine(folder, "server"));
            device = Path.Combine(folder, "device");
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void StartShowsTheDashboard()
        {
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "back"));
            Assert.StartsWith("== HomeView / HomeViewFragment", screen);
            Assert.Contains("timeSheetsButton ImageButton", screen);
        }

        [Fact]
        public void SettingsKeepTheServerAcrossARestart()
        {
            DeviceRun.Run(device, "type \"Server Url\" " + server.BaseAddress, "back");
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "back", "up", "tap \"Settings\""));
            Assert.Contains("MTDSettingsFragment", screen);
            Assert.Contains("setting \"Server Url\" \"" + server.BaseAddress + "\"", screen);
        }

        [Fact]
        public void SignInOpensTheWeeksTimesheet()
        {
            string screen = DeviceRun.LastScreen(DeviceRun.Run(device, "type \"Server Url\" " + server.BaseAddress, "back",
                "type emailName jane.smith@example.com", "type emailPassword jane2026", "tap registerOrSignIn", "tap timeSheetsButton"));
            Assert.StartsWith("== DayTotalViewActivity", screen);
        }
    }
}
