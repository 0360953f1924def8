// Stand-in for the Java classes of Mono.Android that the app calls (Java.Lang, Java.IO, Java.Util) and its Org.Json namespace.
using System;
using System.Diagnostics;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        readonly object value;
        public Object() { }
        public Object(object value) { this.value = value; }
        public static implicit operator Object(string s) { return s == null ? null : new Object(s); }
        public override string ToString() { return value != null ? value.ToString() : base.ToString(); }
        /// <summary>
        /// Does nothing, unlike Mono.Android, which releases the object's Java peer here.
        /// </summary>
        public void Dispose() { }
    }

    public class Runtime
    {
        static readonly Runtime runtime = new Runtime();
        public static Runtime GetRuntime() { return runtime; }

        // Starts the program the command names; throws when there is no such program, as on a device.
        public Process Exec(string command)
        {
            // Splits only at the first space and lets .NET parse the rest by its own quoting
            // rules, whereas Java's exec(String) splits at every whitespace; a missing program
            // throws Win32Exception here rather than Java's IOException.
            string[] parts = command.Split(' ', 2);
            return new Process(System.Diagnostics.Process.Start(new ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : "") { UseShellExecute = false }));
        }
    }

    // The started program; WaitFor waits for it and gives its exit code.
    public class Process
    {
        readonly System.Diagnostics.Process process;
        public Process(System.Diagnostics.Process process) { this.process = process; }
        public int WaitFor() { process.WaitForExit(); return process.ExitCode; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }
        public string Path { get; }
        public string AbsolutePath { get { return System.IO.Path.GetFullPath(Path); } }
        public string Name { get { return System.IO.Path.GetFileName(Path); } }
        public bool Exists() { return System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path); }
        public bool Mkdirs() { if (Exists()) return false; System.IO.Directory.CreateDirectory(Path); return true; }
        /// <summary>
        /// Changes no permission, unlike Java; it only reports whether the path exists.
        /// </summary>
        public bool SetReadable(bool readable) { return Exists(); }
        public override string ToString() { return Path; }
    }
}

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        public Date(long time) { Time = time; }
        // Milliseconds since 1970-01-01 UTC.
        public long Time { get; set; }
        internal DateTime Utc { get { return DateTime.UnixEpoch.AddMilliseconds(Time); } }
    }

    public class TimeZone : Java.Lang.Object
    {
        readonly TimeZoneInfo zone;
        TimeZone(TimeZoneInfo zone) { this.zone = zone; }

        public static TimeZone Default { get { return new TimeZone(TimeZoneInfo.Local); } }

        public static TimeZone GetTimeZone(string id)
        {
            try { return new TimeZone(TimeZoneInfo.FindSystemTimeZoneById(id)); }
            catch (TimeZoneNotFoundException) { return new TimeZone(TimeZoneInfo.Utc); }
        }

        public int RawOffset { get { return (int)zone.BaseUtcOffset.TotalMilliseconds; } }

        public int DSTSavings
        {
            get
            {
                foreach (TimeZoneInfo.AdjustmentRule rule in zone.GetAdjustmentRules())
                    if (rule.DateEnd >= DateTime.Today && rule.DaylightDelta != TimeSpan.Zero)
                        return (int)rule.DaylightDelta.TotalMilliseconds;
                return 0;
            }
        }

        public bool InDaylightTime(Date date) { return zone.IsDaylightSavingTime(date.Utc); }
    }
}

// Namespaces the app only names in using directives.
namespace Java.Text { sealed class UsedOnlyInUsings { } }
namespace Java.Util.Concurrent.Atomic { sealed class UsedOnlyInUsings { } }
namespace Org.Json { sealed class UsedOnlyInUsings { } }
