// Stand-in for Mono.Android: placeholder until the surface is written.
namespace Android.Runtime { }
