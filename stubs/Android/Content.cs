// Stand-in for Mono.Android's Android.Content (+ .PM, .Res), Android.Database, Android.Net, Android.Preferences,
// Android.Provider, Android.Util, Android.Webkit and the Android.Manifest / Android.Resource constants.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BatteryStats = "android.permission.BATTERY_STATS";
            public const string BindNotificationListenerService = "android.permission.BIND_NOTIFICATION_LISTENER_SERVICE";
            public const string BindVpnService = "android.permission.BIND_VPN_SERVICE";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadLogs = "android.permission.READ_LOGS";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    // The platform's own resource ids.
    public sealed class Resource
    {
        public sealed class Animation
        {
            public const int SlideInLeft = 17432578;
            public const int SlideOutRight = 17432579;
        }
        public sealed class Color
        {
            public const int Transparent = 17170445;
        }
        public sealed class Drawable
        {
            public const int IcMenuAdd = 17301555;
        }
        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
            public const int Text1 = 16908308;
            public const int Text2 = 16908309;
        }
        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleListItem2 = 17367044;
            public const int SimpleListItemSingleChoice = 17367055;
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public virtual ContentResolver ContentResolver { get { return new ContentResolver(); } }
        public virtual Resources Resources { get { return Resources.Shared; } }
        public virtual PackageManager PackageManager { get { return new PackageManager(); } }
        public virtual string PackageName { get { return Resources.AppNamespace.ToLowerInvariant(); } }
        // The app's private cache folder, under the device's data folder.
        public virtual Java.IO.File CacheDir { get { return new Java.IO.File(Directory.CreateDirectory(Path.Combine(Android.App.Application.DataFolder, "cache")).FullName); } }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out Java.Lang.Object service))
                {
                    switch (name)
                    {
                        case ConnectivityService: service = new Android.Net.ConnectivityManager(); break;
                        case InputMethodService: service = new Android.Views.InputMethods.InputMethodManager(); break;
                        case NotificationService: service = new NotificationManager(); break;
                    }
                    services[name] = service;
                }
                return service;
            }
        }

        // CONNECTIVITY_CHANGE is sticky: the current state is delivered as soon as the receiver is registered.
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            // Unlike Android, which returns null when no sticky broadcast matches, this stub
            // returns a new intent carrying the filter's action for every registration. The
            // connectivity broadcast is delivered at once on the calling thread, not posted later
            // on the main thread.
            Intent sticky = new Intent(filter.Action);
            if (filter.Action == "android.net.conn.CONNECTIVITY_CHANGE")
                receiver.OnReceive(this, sticky);
            return sticky;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            // Removing a receiver that was never registered does nothing here; Android throws an
            // IllegalArgumentException.
            lock (receivers) receivers.RemoveAll(r => r.Key == receiver);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            List<KeyValuePair<BroadcastReceiver, IntentFilter>> targets;
            lock (receivers) targets = receivers.Where(r => r.Value.Action == intent.Action).ToList();
            // Receivers are matched on the action alone and run synchronously on the caller's
            // thread, before SendBroadcast returns. Android delivers broadcasts asynchronously on
            // the main thread.
            foreach (var r in targets) r.Key.OnReceive(this, intent);
        }

        public virtual void StartActivity(Intent intent) { Activity.Start(this as Activity, intent, -1, null); }

        // A service is created by type and started at once.
        public virtual ComponentName StartService(Intent service)
        {
            // Each call creates and initialises a new service instance with start flags 0 and
            // start id 1. Android reuses a running service and calls only OnStartCommand on it,
            // with an increasing start id.
            Service instance = (Service)Activator.CreateInstance(service.ComponentType);
            instance.OnCreate();
            instance.OnStartCommand(service, 0, 1);
            return new ComponentName();
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Open(name);
        }
    }

    public enum FileCreationMode { Private = 0 }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// Returns the object itself, whereas Android's ContextWrapper returns the context it
        /// wraps.
        /// </summary>
        public virtual Context BaseContext { get { return this; } }
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, ClearWhenTaskReset = 524288, NewTask = 268435456 }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute { }

    public sealed class ComponentName : Java.Lang.Object { }

    // Content uris here are file uris: the picked file is read from its path.
    public class ContentResolver : Java.Lang.Object
    {
        public string GetType(Android.Net.Uri url)
        {
            // The type comes only from the file extension, with octet-stream as the fallback.
            // Android asks the content provider and returns null when the type is unknown.
            switch (System.IO.Path.GetExtension(url.Path ?? "").ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                default: return "application/octet-stream";
            }
        }

        public Stream OpenInputStream(Android.Net.Uri uri) { return File.OpenRead(uri.Path); }

        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return new FileCursor(uri.Path);
        }

        // One row describing a file: its path (_data) and name (_display_name).
        class FileCursor : Java.Lang.Object, ICursor
        {
            readonly string path;
            public FileCursor(string path) { this.path = path; }
            public void Close() { }
            public int GetColumnIndex(string columnName) { return columnName == "_display_name" ? 1 : columnName == "_data" ? 0 : -1; }
            public int GetColumnIndexOrThrow(string columnName)
            {
                int index = GetColumnIndex(columnName);
                if (index < 0) throw new ArgumentException("column '" + columnName + "' does not exist");
                return index;
            }
            public string GetString(int columnIndex) { return columnIndex == 1 ? System.IO.Path.GetFileName(path) : path; }
            public bool MoveToFirst() { return path != null; }
        }
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            return Android.Net.Uri.Parse(contentUri + "/" + id);
        }
    }

    public interface IDialogInterface { }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Bundle extras = new Bundle();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        // The activity or service class the intent names; null for an action handled outside the app.
        public Type ComponentType { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }

        /// <summary>
        /// Returns the target unchanged; Android wraps it in a new ACTION_CHOOSER intent.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) { return target; }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.Values.TryGetValue(name, out object value) && value is int ? (int)value : defaultValue;
        }
        public string GetStringExtra(string name)
        {
            return extras.Values.TryGetValue(name, out object value) ? value as string : null;
        }
        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return extras.Values.TryGetValue(name, out object value) ? value as Java.Lang.Object : null;
        }

        public Intent PutExtra(string name, IParcelable value) { extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, string value) { extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, int value) { extras.Values[name] = value; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetType(string type) { Type = type; return this; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor
    {
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
    }

    // Preferences kept in a file <name>.json under the device's data folder; values keep their type.
    class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        SharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (var entry in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
            {
                switch (entry.Value.ValueKind)
                {
                    case JsonValueKind.True: case JsonValueKind.False: values[entry.Key] = entry.Value.GetBoolean(); break;
                    case JsonValueKind.Number: values[entry.Key] = entry.Value.GetInt32(); break;
                    default: values[entry.Key] = entry.Value.GetString(); break;
                }
            }
        }

        internal static SharedPreferences Open(string name)
        {
            string file = System.IO.Path.Combine(Application.DataFolder, "shared_prefs", name + ".json");
            lock (open)
            {
                if (!open.TryGetValue(file, out SharedPreferences preferences))
                    open[file] = preferences = new SharedPreferences(file);
                return preferences;
            }
        }

        T Get<T>(string key, T defValue)
        {
            lock (values) return values.TryGetValue(key, out object value) ? (T)value : defValue;
        }

        /// <summary>
        /// The editor is the preferences object itself, so every Put is visible to readers at once,
        /// before Commit. On Android, edits become visible only after commit or apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() { return this; }
        public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
        public int GetInt(string key, int defValue) { return Get(key, defValue); }
        public string GetString(string key, string defValue) { return Get(key, defValue); }

        ISharedPreferencesEditor Put(string key, object value) { lock (values) values[key] = value; return this; }
        public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
        public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
        public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }

        /// <summary>
        /// Writes the file synchronously and returns true unless the write throws.
        /// </summary>
        public bool Commit()
        {
            lock (values)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
            return true;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { KeyboardHidden = 32, Orientation = 128, ScreenSize = 1024 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1 }
    [Flags]
    public enum PackageInfoFlags { }
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Portrait = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        // The version of the app's assembly (the one holding its Resource class).
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // The package name is ignored; Android throws NameNotFoundException for a package that
            // is not installed.
            Version version = Resources.AppAssembly?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo { VersionName = version.ToString(3) };
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object { }
}

namespace Android.Database
{
    public interface ICursor
    {
        void Close();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        bool MoveToFirst();
    }
}

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo { get { return new NetworkInfo(); } }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    // The device is on a Wi-Fi network.
    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// Always connected over Wi-Fi, whatever the host's network state. Android reflects the
        /// real network and gives no active network info when offline.
        /// </summary>
        public bool IsConnected { get { return true; } }
        public ConnectivityType Type { get { return ConnectivityType.Wifi; } }
    }

    public class Uri : Java.Lang.Object, IParcelable
    {
        readonly System.Uri uri;
        readonly string text;
        Uri(string text)
        {
            this.text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out uri);
        }

        public string Authority { get { return uri?.Authority; } }
        public string Path { get { return uri != null ? System.Uri.UnescapeDataString(uri.AbsolutePath) : text; } }
        public string Scheme { get { return uri?.Scheme; } }

        public static Uri FromFile(Java.IO.File file) { return new Uri(new System.Uri(System.IO.Path.GetFullPath(file.Path)).AbsoluteUri); }
        public static Uri Parse(string uriString) { return new Uri(uriString); }
        public override string ToString() { return text; }
    }
}

namespace Android.Preferences
{
    public sealed class PreferenceManager : Java.Lang.Object
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return SharedPreferences.Open("default_preferences");
        }
    }
}

namespace Android.Provider
{
    public sealed class DocumentsContract : Java.Lang.Object
    {
        /// <summary>
        /// Returns the uri's whole path. Android returns the document id taken from a document uri
        /// and throws for other uris.
        /// </summary>
        public static string GetDocumentId(Android.Net.Uri documentUri) { return documentUri.Path; }
        /// <summary>
        /// Always false, so callers never take the document-provider branch. Android returns true
        /// for uris from a documents provider.
        /// </summary>
        public static bool IsDocumentUri(Context context, Android.Net.Uri uri) { return false; }
    }

    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class MediaColumns
        {
            public const string DisplayName = "_display_name";
        }
        public sealed class Audio : Java.Lang.Object
        {
            public sealed class Media : Java.Lang.Object
            {
                public static Android.Net.Uri ExternalContentUri { get { return Android.Net.Uri.Parse("content://media/external/audio/media"); } }
            }
        }
        public sealed class Images : Java.Lang.Object
        {
            public sealed class Media : Java.Lang.Object
            {
                public static Android.Net.Uri ExternalContentUri { get { return Android.Net.Uri.Parse("content://media/external/images/media"); } }
            }
        }
        public sealed class Video : Java.Lang.Object
        {
            public sealed class Media : Java.Lang.Object
            {
                public static Android.Net.Uri ExternalContentUri { get { return Android.Net.Uri.Parse("content://media/external/video/media"); } }
            }
        }
    }
}

namespace Android.Util
{
    // A phone-sized screen.
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get { return 2f; } }
        public int HeightPixels { get { return 1920; } }
        public int WidthPixels { get { return 1080; } }
    }
}

namespace Android.Webkit
{
    public interface IValueCallback { }

    public abstract class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new Cookies();
        /// <summary>
        /// Both clear methods do nothing here, so no cookies are removed. Android clears the
        /// WebView cookie store, and the callback overload also reports the result to its callback.
        /// </summary>
        public void RemoveAllCookie() { }
        public void RemoveAllCookies(IValueCallback callback) { }
        class Cookies : CookieManager { }
    }

    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Context context) : base(context) { }
    }
}
