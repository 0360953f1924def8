// Stand-in for Mono.Android's Android.OS (Build, Bundle, Environment, StrictMode) and the Android.Runtime interop types.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public static class Build
    {
        // A device's release build.
        public static string Tags = "release-keys";
        public static string Serial = "0123456789ABCDEF";

        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 28; on a device it is the running OS's API level.
            /// </summary>
            public static BuildVersionCodes SdkInt = BuildVersionCodes.P;
        }
    }

    public enum BuildVersionCodes { N = 24, P = 28 }

    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public bool ContainsKey(string key) { return Values.ContainsKey(key); }
        public long GetLong(string key) { return Values.TryGetValue(key, out object value) && value is long ? (long)value : 0; }
        public void PutLong(string key, long value) { Values[key] = value; }
    }

    public interface IBinder { }
    public interface IParcelable { }

    // The device's shared storage is a folder under the data folder.
    public static class Environment
    {
        public static string DirectoryPictures = "Pictures";
        /// <summary>
        /// Always "mounted"; Android reports the storage's real state, such as removed or
        /// unmounted.
        /// </summary>
        public static string ExternalStorageState { get { return "mounted"; } }
        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Android.App.Application.DataFolder, "sdcard")).FullName); }
        }
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(ExternalStorageDirectory, type);
        }
    }

    public sealed class StrictMode : Java.Lang.Object
    {
        /// <summary>
        /// Ignores the policy; Android installs it for the whole process.
        /// </summary>
        public static void SetVmPolicy(VmPolicy policy) { }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build() { return new VmPolicy(); }
            }
        }
    }
}

namespace Android.Runtime
{
    // Hands the app's resource ids to the libraries: runs the app's Resource.UpdateIdValues once.
    public static class ResourceIdManager
    {
        static bool updated;
        public static void UpdateIdValues()
        {
            if (updated || Android.Content.Res.Resources.AppAssembly == null) return;
            updated = true;
            Android.Content.Res.Resources.ResourceClass?.GetMethod("UpdateIdValues")?.Invoke(null, null);
        }
    }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }

    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : Java.Lang.Object { return (T)instance; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

// Namespaces the app only names in using directives.
namespace Android.Annotation { sealed class UsedOnlyInUsings { } }
namespace Android.Bluetooth { sealed class UsedOnlyInUsings { } }
namespace Android.Hardware { sealed class UsedOnlyInUsings { } }
namespace Android.Icu.Text { sealed class UsedOnlyInUsings { } }
namespace Android.Locations { sealed class UsedOnlyInUsings { } }
namespace Android.Telephony { sealed class UsedOnlyInUsings { } }
namespace Android.Text { sealed class UsedOnlyInUsings { } }
namespace Android.Text.Format { sealed class UsedOnlyInUsings { } }
namespace Android.Text.Method { sealed class UsedOnlyInUsings { } }
namespace Android.Views.Animations { sealed class UsedOnlyInUsings { } }
namespace Android.Graphics.Drawables.Shapes { sealed class UsedOnlyInUsings { } }
namespace Android.Support.V4 { sealed class UsedOnlyInUsings { } }
namespace Android.Support.V4.View { sealed class UsedOnlyInUsings { } }
namespace Com.Google.Android.Gms.Maps.Model { sealed class UsedOnlyInUsings { } }
namespace SQLite { sealed class UsedOnlyInUsings { } }
namespace SQLite.Net { sealed class UsedOnlyInUsings { } }
namespace Bricks.SQLite.Net { sealed class UsedOnlyInUsings { } }
namespace GetSQLiteDB { sealed class UsedOnlyInUsings { } }
