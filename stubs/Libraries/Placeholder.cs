// Stand-ins for the outside libraries: placeholder until the surface is written.
namespace ModernHttpClient { }
