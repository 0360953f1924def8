using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Server;
using Xunit;

// The device tests change the process's HOME (the app's data folder) and the app's statics: no test runs beside them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // A device with its own data folder and the web-service stand-in on a free loopback port.
    public class DeviceSession : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
        protected readonly ServerHandle server;
        protected readonly string device;

        public DeviceSession()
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

        // Points the app at the server on its Settings screen, signs in on the sign-in screen it then opens, and
        // goes on with the given lines; gives back the screen after the last one.
        protected string SignIn(string email, string password, params string[] then)
        {
            string[] lines = { "type \"Server Url\" " + server.BaseAddress, "back", "type emailName " + email,
                "type emailPassword " + password, "tap registerOrSignIn" };
            string[] all = new string[lines.Length + then.Length];
            lines.CopyTo(all, 0);
            then.CopyTo(all, lines.Length);
            return DeviceRun.LastScreen(DeviceRun.Run(device, all));
        }
    }

    // Runs the device program on a thread of its own with the app loaded afresh (as after a restart): feeds it the
    // lines and gives back what it printed.
    static class DeviceRun
    {
        public static string Run(string dataFolder, params string[] lines)
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            StringWriter output = new StringWriter();
            Exception failure = null;
            Thread device = new Thread(() =>
            {
                try
                {
                    Type program = new FreshLoad().LoadFromAssemblyName(new AssemblyName("Device")).GetType("Device.Program");
                    program.GetMethod("Run").Invoke(null, new object[] { dataFolder, new StringReader(string.Join("\n", lines) + "\nquit\n"), output });
                }
                catch (Exception e) { failure = e; }
            });
            device.Start();
            device.Join();
            Environment.SetEnvironmentVariable("HOME", home);
            if (failure != null) throw failure;
            return output.ToString();
        }

        // The screen printed after the last line before quit.
        public static string LastScreen(string transcript)
        {
            int last = transcript.LastIndexOf("\n> ", transcript.Length - "\n> quit\n".Length, StringComparison.Ordinal);
            return transcript.Substring(transcript.IndexOf('\n', last + 1) + 1);
        }

        // Loads the program's assemblies from the test's folder again; the framework's are shared.
        class FreshLoad : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
