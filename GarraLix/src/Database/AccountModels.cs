using Newtonsoft.Json;

namespace GarraLix.Database
{
    /// <summary>
    /// The reply of the Token service. The OAuth names of the reply (access_token, userName) are
    /// mapped onto the names the app uses; StaffRef and StaffEmail are kept by the app for the
    /// signed-in staff member and are refreshed with each new token.
    /// </summary>
    public class TokenResponseModel
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("userName")]
        public string Username { get; set; }

        public string StaffRef { get; set; }

        public string StaffEmail { get; set; }
    }

    /// <summary>
    /// Sent to api/Account/Register. The staff reference and staff password prove who the new
    /// sign-in account belongs to.
    /// </summary>
    public class RegisterModel
    {
        public string Email { get; set; }

        public string Password { get; set; }

        public string ConfirmPassword { get; set; }

        public string StaffRef { get; set; }

        public string StaffPassword { get; set; }
    }

    /// <summary>
    /// An account signed in through a provider ("Star" or ADFS). It is sent to
    /// api/Account/RegisterExternal and is also what the app keeps in its account store.
    /// </summary>
    public class RegisterExternalBindingModel
    {
        public string Provider { get; set; }

        public string UserName { get; set; }

        public string ExternalAccessToken { get; set; }

        public string Email { get; set; }

        public string StaffRef { get; set; }

        public string StaffPassword { get; set; }

        public string UserID { get; set; }
    }

    /// <summary>
    /// One provider from api/Account/ExternalLogins. Only the number of providers is used.
    /// </summary>
    public class ExternalLoginViewModel
    {
    }

    /// <summary>
    /// The reply of api/Account/UserInfo for the bearer token sent.
    /// </summary>
    public class UserInfoViewModel
    {
        public string Email { get; set; }

        public string StaffRef { get; set; }

        public string UserID { get; set; }
    }
}
