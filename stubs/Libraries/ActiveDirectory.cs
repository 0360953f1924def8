// Stand-in for Microsoft.IdentityModel.Clients.ActiveDirectory (ADAL): directory sign-in is not
// rebuilt, so AcquireTokenAsync fails as when the user cancels the sign-in prompt.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public static class AuthenticationAgentContinuationHelper
    {
        public static void SetAuthenticationAgentContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
        }
    }

    public class AuthenticationContext
    {
        public AuthenticationContext(string authority, bool validateAuthority)
        {
            TokenCache = new TokenCache();
        }

        public TokenCache TokenCache { get; private set; }

        public Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, Uri redirectUri, IPlatformParameters parameters)
        {
            // Never shows a sign-in page or returns a token: the task always faults with
            // OperationCanceledException, where ADAL signs the user in and returns the result.
            return Task.FromException<AuthenticationResult>(new OperationCanceledException("User canceled authentication"));
        }

        public Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, Uri redirectUri, IPlatformParameters parameters, UserIdentifier userId)
        {
            return AcquireTokenAsync(resource, clientId, redirectUri, parameters);
        }
    }

    public sealed class AuthenticationResult
    {
        public string AccessToken { get; private set; }
    }

    public interface IPlatformParameters
    {
    }

    public class PlatformParameters : IPlatformParameters
    {
        public PlatformParameters(Activity callerActivity)
        {
        }

        public PromptBehavior PromptBehavior { get; set; }
    }

    public enum PromptBehavior
    {
        Always = 1
    }

    public class TokenCache
    {
        /// <summary>
        /// Does nothing here, unlike ADAL, which empties the cached tokens.
        /// </summary>
        public void Clear()
        {
        }
    }

    public sealed class UserIdentifier
    {
        public UserIdentifier(string id, UserIdentifierType type)
        {
        }
    }

    public enum UserIdentifierType
    {
        OptionalDisplayableId = 1
    }

    public class Resource
    {
        public class Id
        {
            public static int agentWebView;
        }

        public class Layout
        {
            public static int WebAuthenticationBroker;
        }

        public class String
        {
            public static int ApplicationName;
        }
    }
}
