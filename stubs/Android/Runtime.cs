// Stand-in for Mono.Android's Android.OS.Build and Android.Runtime interop types.
namespace Android.OS
{
    public static class Build
    {
        // A device's release build.
        public static string Tags = "release-keys";
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
