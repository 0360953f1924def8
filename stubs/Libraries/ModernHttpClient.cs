// Stand-in for ModernHttpClient: its handler is the framework's HttpClientHandler.
namespace ModernHttpClient
{
    public class NativeMessageHandler : System.Net.Http.HttpClientHandler { }
}
