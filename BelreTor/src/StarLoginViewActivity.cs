/*
 * Android sign-in screen that gets a server access token in one of two ways and keeps it for the
 * rest of the app. When an ADFS authority is set in Timesheets.Settings, OnCreate skips the form
 * and GetADFSLogin gets a token through ADAL. Otherwise a form either registers a user or signs in
 * with email and password through PmsServerIO. Both sign-in paths build a
 * RegisterExternalBindingModel and pass it to SaveAccountDetails, which stores the token in
 * encrypted form in a Xamarin.Auth account, may erase local data when the staff reference changes,
 * and then leaves the screen. The static LoadAccountDetails reads that account back into
 * PmsServerIO._AccessKey, or deletes it on sign-out, and the static fields carry state from one
 * instance of the screen to the next.
 */
namespace BelreTor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics;
    using Android.OS;
    using Android.Preferences;
    using Android.Support.V4.App;
    using Android.Views;
    using Android.Webkit;
    using Android.Widget;
    using Microsoft.AppCenter.Crashes;
    using Microsoft.IdentityModel.Clients.ActiveDirectory;
    using BelreTor.Helpers;
    using GarraLix.Database;
    using GarraLix.Services;
    using Xamarin.Auth;

    /// <summary>
    /// StarLoginViewActivity
    /// </summary>
    [Activity(Label = "StarLoginViewActivity", MainLauncher = false, ParentActivity = typeof(HomeViewActivity), ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class StarLoginViewActivity : FragmentActivity
    {
        /// <summary>
        /// Shared by every instance. LoadAccountDetails(false) sets it, and GetADFSLogin reads it
        /// and then clears it, so only the first ADFS attempt after a sign-out forces the sign-in
        /// prompt.
        /// </summary>
        private static bool signedOut = true;
        /// <summary>
        /// Default shared preferences. SaveAccountDetails writes the new staff reference here under
        /// "pref_user_name".
        /// </summary>
        private static ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
        /// <summary>
        /// Last known staff email. LoadAccountDetails and SaveAccountDetails set it, and OnCreate
        /// uses it to prefill the email field.
        /// </summary>
        private static string starLoginEmail = string.Empty;
        /// <summary>
        /// AccountStore service key. It is used for every find, save and delete of the account, so
        /// changing it would leave any saved account where this code no longer finds it.
        /// </summary>
        private static string AppName = "jalvenix.com.obraVex";

        /// <summary>
        /// GetADFSLogin resets this to the default on each call, then the "jh" branch or
        /// Settings.ClientID can replace it.
        /// </summary>
        private static string adfsClientId = "00000000-0000-0000-0000-000000000000";
        private static string defaultAdfsClientId = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// User hint passed to ADAL. LoadAccountDetails restores it from the "UserID" property, and
        /// each ADFS sign-in updates it.
        /// </summary>
        private static string adfsUserID = string.Empty;

        private View content;
        private bool SelectedRegisterOption = false;

        private Account AppAccount;
        private int adfsAuthentication = -1;
        private int SelectedProviderIndex = -1;

        private Button loginButton;
        private Button registerButton;
        private Button register3rdPartyButton;
        private Button signInOrRegisterButton;

        private LoadingOverlay busyMessage;

        private EditText userName;
        private EditText password;
        private EditText emailName;
        private EditText regPassword;
        private EditText emailPassword;        
        private EditText confirmPassword;

        internal string dkey = "<YOUR_DKEY>";

        /// <summary>
        /// Either "SignIn" or "Register". CreateLoginView and CreateRegistrationView set it, and
        /// the action button passes it to StarSignIn. CreateRegistration3rdPartyView leaves it
        /// unchanged, so in that view the button still does whatever the previous mode did.
        /// </summary>
        string segmentOption = "SignIn";

        /// <summary>
        /// Filled in the constructor. A null or empty list makes OnCreate hide the third-party
        /// button.
        /// </summary>
        List<ExternalLoginViewModel> loginProviders;

        /// <summary>
        /// Server client for this instance, used for register, login, user info and provider
        /// lookups.
        /// </summary>
        private PmsServerIO PELNELINServerSQL = new PmsServerIO();

        /// <summary>
        /// Runs before OnCreate. It looks up any account already saved, so SaveAccountDetails
        /// updates that record instead of making a new one.
        /// </summary>
        public StarLoginViewActivity()
        {
            try
            {
                // CurrentActivity is only set to this screen in OnStart, so here the lookup uses
                // whichever activity was current before it.
                var accounts = AccountStore.Create(ObraVexApplication.CurrentActivity).FindAccountsForService(AppName);
                AppAccount = accounts.FirstOrDefault();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                AppAccount = null;
            }

            try
            {
                // Errors are swallowed and loginProviders stays null, which OnCreate treats the
                // same as having no providers.
                loginProviders = PELNELINServerSQL.GetExternalLoginProviders();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With SignIn true it copies a saved account's token and profile into
        /// PmsServerIO._AccessKey. With SignIn false it deletes the account and clears the key and
        /// the cookies. It only acts on a saved account that holds an "ExternalAccessToken". If
        /// there is no account and SignIn is false, it still clears the in-memory credentials. Any
        /// error is swallowed.
        /// </summary>
        public static void LoadAccountDetails(bool SignIn)
        {
            if (!SignIn)
                signedOut = true;

            // AccountStore needs an activity context. Without one, the only effect of this method
            // is the signedOut flag.
            if (ObraVexApplication.CurrentActivity != null)
            {
                try
                {
                    var accounts = AccountStore.Create(ObraVexApplication.CurrentActivity).FindAccountsForService(AppName);
                    Account AppAccount = accounts.FirstOrDefault();

                    if (AppAccount != null)
                    {
                        if (AppAccount.Properties != null && AppAccount.Properties.ContainsKey("ExternalAccessToken"))
                        {
                            if (!SignIn)
                            {
                                // The record is deleted before the in-memory key is cleared, so a
                                // later LoadAccountDetails(true) finds nothing to restore.
                                AccountStore.Create(ObraVexApplication.CurrentActivity).Delete(AppAccount, AppName);
                                PmsServerIO._AccessKey.AccessToken = string.Empty;
                                PmsServerIO._AccessKey.Username = string.Empty;
                                PmsServerIO._AccessKey.StaffRef = string.Empty;
                                PELNELINUser.UserAuthorised = false;

                                // API level 21 and above uses RemoveAllCookies with a callback,
                                // and older devices use the older method. Either way the WebView
                                // cookie store is emptied, so a later web sign-in page starts
                                // without the old session's cookies.
                                if ((int)Build.VERSION.SdkInt >= 21)
                                    CookieManager.Instance.RemoveAllCookies(null);
                                else
                                    CookieManager.Instance.RemoveAllCookie();
                            }
                            else
                            {
                                // SaveAccountDetails stores the token through
                                // Timesheets.GetEncrypted, so it must be decrypted here before
                                // use.
                                PmsServerIO._AccessKey.AccessToken = Timesheets.GetDecrypted(AppAccount.Properties["ExternalAccessToken"]);

                                if (AppAccount.Properties.ContainsKey("UserName"))
                                    PmsServerIO._AccessKey.Username = AppAccount.Properties["UserName"];

                                if (AppAccount.Properties.ContainsKey("Email"))
                                {
                                    PmsServerIO._AccessKey.StaffEmail = AppAccount.Properties["Email"];
                                    starLoginEmail = PmsServerIO._AccessKey.StaffEmail;
                                }

                                if (AppAccount.Properties.ContainsKey("StaffRef"))
                                    PmsServerIO._AccessKey.StaffRef = AppAccount.Properties["StaffRef"];


                                // Uses the same length-over-4 test as StarSignIn and GetADFSLogin.
                                // A short or empty token leaves UserAuthorised as it was and does
                                // not set it to false.
                                if (PmsServerIO._AccessKey.AccessToken.Length > 4)
                                    PELNELINUser.UserAuthorised = true;

                                // Restores the ADAL user hint, so the next GetADFSLogin can pass
                                // the previous user to AcquireTokenAsync.
                                if (AppAccount.Properties.ContainsKey("UserID"))
                                    adfsUserID = AppAccount.Properties["UserID"];
                            }
                        }
                    }
                    else
                    {
                        if (!SignIn)
                        {
                            PmsServerIO._AccessKey.AccessToken = string.Empty;
                            PmsServerIO._AccessKey.Username = string.Empty;
                            PmsServerIO._AccessKey.StaffRef = string.Empty;
                            PELNELINUser.UserAuthorised = false;

                            if ((int)Build.VERSION.SdkInt >= 21)
                                CookieManager.Instance.RemoveAllCookies(null);
                            else
                                CookieManager.Instance.RemoveAllCookie();
                        }
                    }
                }
                catch
                {
                }
            }

        }

        protected override void OnStart()
        {
            base.OnStart();
            // Makes this screen the context for AccountStore calls, including the calls in the
            // static LoadAccountDetails.
            ObraVexApplication.CurrentActivity = this;
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Stays true until OnDestroy clears it, so other code can tell that the sign-in screen
            // is open.
            ObraVexApplication.LoginFormActive = true;
            base.OnCreate(savedInstanceState);
            RequestWindowFeature((WindowFeatures)15);

            var bar = base.ActionBar;
            bar.NavigationMode = ActionBarNavigationMode.Standard;
            bar.Title = "ObraVex";
            bar.SetHomeButtonEnabled(true);
            bar.SetDisplayHomeAsUpEnabled(true);
            bar.SetIcon(Android.Resource.Color.Transparent);

            // With an ADFS authority set, no layout is loaded and none of the form fields are
            // filled. GetADFSLogin is started without being awaited, so OnCreate returns while the
            // token request is still running.
            if (!string.IsNullOrEmpty(Timesheets.Settings.ADFSAuthority))
            {
                GetADFSLogin();
                return;
            }

            // Every view field below is set only on this path, and ChangeViews and the Create*View
            // methods depend on them.
            this.SetContentView(Resource.Layout.StarSignIn);


            this.content = FindViewById(Resource.Id.star_content);

            userName = content.FindViewById<EditText>(Resource.Id.userName);
            password = content.FindViewById<EditText>(Resource.Id.password);
            emailName = content.FindViewById<EditText>(Resource.Id.emailName);
            emailName.Text = starLoginEmail;
            regPassword = content.FindViewById<EditText>(Resource.Id.regPassword);
            emailPassword = content.FindViewById<EditText>(Resource.Id.emailPassword);
            confirmPassword = content.FindViewById<EditText>(Resource.Id.confirmPassword);

            loginButton = content.FindViewById<Button>(Resource.Id.signinButton);
            registerButton = content.FindViewById<Button>(Resource.Id.registerButton);
            register3rdPartyButton = content.FindViewById<Button>(Resource.Id.register3rdPartyButton);

            // With no external providers, the third-party button is removed and the other two
            // buttons get an equal weight of 75 each, so they share the row.
            if (loginProviders == null || loginProviders.Count < 1)
            {
                register3rdPartyButton.Visibility = ViewStates.Gone;
                ((LinearLayout.LayoutParams)register3rdPartyButton.LayoutParameters).Weight = 0f;
                ((LinearLayout.LayoutParams)registerButton.LayoutParameters).Weight = 75f;
                ((LinearLayout.LayoutParams)loginButton.LayoutParameters).Weight = 75f;
            }

            // The tab buttons pass 0, 1 or 2 to ChangeViews to switch the visible fields.
            loginButton.Click += delegate { this.ChangeViews(0); };
            registerButton.Click += delegate { this.ChangeViews(1); };
            register3rdPartyButton.Click += delegate
            {
                ChangeViews(2);
            };

            signInOrRegisterButton = content.FindViewById<Button>(Resource.Id.registerOrSignIn);

            // segmentOption is read when the button is clicked, so the action follows whichever
            // tab was last chosen.
            signInOrRegisterButton.Click += delegate (object Sender, EventArgs e)
            {
                StarSignIn(segmentOption);
            };

            // The screen opens in sign-in mode.
            CreateLoginView();
        }

        protected override void OnDestroy()
        {
            ObraVexApplication.LoginFormActive = false;
            base.OnDestroy();

        }

        /// <summary>
        /// 0 gives the sign-in view and 1 gives the registration view. Any other value gives the
        /// third-party view.
        /// </summary>
        private void ChangeViews(int ViewSource)
        {
            if (ViewSource == 0)
                CreateLoginView();
            else if (ViewSource == 1)
                CreateRegistrationView();
            else
                CreateRegistration3rdPartyView();
        }

        /// <summary>
        /// Highlights the sign-in tab in orange, shows the userStaffRef and staffPassword layouts,
        /// hides the other four, and labels the action button "Sign In".
        /// </summary>
        private void CreateLoginView()
        {
            segmentOption = "SignIn";

            loginButton.SetBackgroundColor(Color.Rgb(255, 128, 0));
            loginButton.SetTextColor(Color.White);
            registerButton.SetBackgroundColor(Color.White);
            registerButton.SetTextColor(Color.Rgb(255, 128, 0));
            register3rdPartyButton.SetBackgroundColor(Color.White);
            register3rdPartyButton.SetTextColor(Color.Rgb(255, 128, 0));

            content.FindViewById<LinearLayout>(Resource.Id.userStaffRefLayout).Visibility = ViewStates.Visible;
            content.FindViewById<LinearLayout>(Resource.Id.staffPasswordLayout).Visibility = ViewStates.Visible;
            content.FindViewById<LinearLayout>(Resource.Id.userEmailAddressLayout).Visibility = ViewStates.Gone;
            content.FindViewById<LinearLayout>(Resource.Id.regPasswordLayout).Visibility = ViewStates.Gone;
            content.FindViewById<LinearLayout>(Resource.Id.emailPasswordLayout).Visibility = ViewStates.Gone;
            content.FindViewById<LinearLayout>(Resource.Id.confirmPasswordLayout).Visibility = ViewStates.Gone;

            signInOrRegisterButton.Text = "Sign In";
        }

        /// <summary>
        /// The reverse of CreateLoginView: it hides the userStaffRef and staffPassword layouts,
        /// shows the other four, and labels the button "Register".
        /// </summary>
        private void CreateRegistrationView()
        {
            segmentOption = "Register";

            loginButton.SetBackgroundColor(Color.White);
            loginButton.SetTextColor(Color.Rgb(255, 128, 0));
            registerButton.SetBackgroundColor(Color.Rgb(255, 128, 0));
            registerButton.SetTextColor(Color.White);
            register3rdPartyButton.SetBackgroundColor(Color.White);
            register3rdPartyButton.SetTextColor(Color.Rgb(255, 128, 0));

            content.FindViewById<LinearLayout>(Resource.Id.userStaffRefLayout).Visibility = ViewStates.Gone;
            content.FindViewById<LinearLayout>(Resource.Id.staffPasswordLayout).Visibility = ViewStates.Gone;
            content.FindViewById<LinearLayout>(Resource.Id.userEmailAddressLayout).Visibility = ViewStates.Visible;
            content.FindViewById<LinearLayout>(Resource.Id.regPasswordLayout).Visibility = ViewStates.Visible;
            content.FindViewById<LinearLayout>(Resource.Id.emailPasswordLayout).Visibility = ViewStates.Visible;
            content.FindViewById<LinearLayout>(Resource.Id.confirmPasswordLayout).Visibility = ViewStates.Visible;

            signInOrRegisterButton.Text = "Register";
        }

        /// <summary>
        /// Shows only the email address and regPassword layouts. The button text and segmentOption
        /// are left as they were.
        /// </summary>
        private void CreateRegistration3rdPartyView()
        {
            loginButton.SetBackgroundColor(Color.White);
            loginButton.SetTextColor(Color.Rgb(255, 128, 0));
            registerButton.SetBackgroundColor(Color.White);
            registerButton.SetTextColor(Color.Rgb(255, 128, 0));
            register3rdPartyButton.SetBackgroundColor(Color.Rgb(255, 128, 0));
            register3rdPartyButton.SetTextColor(Color.White);

            content.FindViewById<LinearLayout>(Resource.Id.userStaffRefLayout).Visibility = ViewStates.Gone;
            content.FindViewById<LinearLayout>(Resource.Id.staffPasswordLayout).Visibility = ViewStates.Gone;
            content.FindViewById<LinearLayout>(Resource.Id.userEmailAddressLayout).Visibility = ViewStates.Visible;
            content.FindViewById<LinearLayout>(Resource.Id.regPasswordLayout).Visibility = ViewStates.Visible;
            content.FindViewById<LinearLayout>(Resource.Id.emailPasswordLayout).Visibility = ViewStates.Gone;
            content.FindViewById<LinearLayout>(Resource.Id.confirmPasswordLayout).Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Each failure is reported through InfoMessage and returns early, so the server is only
        /// called once local checks pass. Exceptions are caught and shown together with
        /// PmsServerIO.httpErrorMessages.
        /// </summary>
        private void StarSignIn(string option)
        {
            if (option == "Register")
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(userName.Text))
                    {
                        PELNELINGlobal.InfoMessage("You must enter your Staff Reference and Staff Password (if one has been set up).\nYou also need to enter the new Identity password and matching confirmation password which will be used for future sign ins.\nAfter you have registered you should log in using your Staff Email address and new password.");
                        return;
                    }

                    // Both passwords must be filled in and equal. For example, "abc" and "abd" are
                    // rejected here before any call to the server.
                    if (string.IsNullOrWhiteSpace(regPassword.Text) || string.IsNullOrWhiteSpace(confirmPassword.Text) || regPassword.Text != confirmPassword.Text)
                    {
                        PELNELINGlobal.InfoMessage("You must enter a new registration password and a matching confirmation password when registering");
                        return;
                    }

                    // userName.Text is passed both as the user name and as the fourth argument,
                    // and password.Text is passed as the last argument.
                    if (!PELNELINServerSQL.Register(userName.Text, regPassword.Text, confirmPassword.Text, userName.Text, password.Text))
                    {
                        // On failure the message joins the server's error text with the configured
                        // password format hint.
                        PELNELINGlobal.InfoMessage(string.Format("\n{0}\n\n{1}\n\nPASSWORD FORMAT INFORMATION\n\n{2}", "Registration Failed", PmsServerIO.httpErrorMessages, Timesheets.Settings.PasswordFormatHint));
                    }
                    else
                    {
                        PELNELINGlobal.InfoMessage(string.Format("{0}\nYou should now log in using your Staff Email Address to complete the registration process.", "Registration Succeeded"));
                        // After a successful registration the screen switches back to sign-in,
                        // because the user must now sign in with their email.
                        ChangeViews(0);
                    }
                }
                catch (Exception ex)
                {
                    PELNELINGlobal.InfoMessage(string.Format("{0}\n{1}", ex.Message, PmsServerIO.httpErrorMessages));
                }
            }
            else
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(emailName.Text))
                    {
                        PELNELINGlobal.InfoMessage("You must enter your Staff Email address.");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(emailPassword.Text))
                    {
                        PELNELINGlobal.InfoMessage("You must enter your Password");
                        return;
                    }

                    // A token longer than 4 characters counts as success, and an empty result
                    // gives "Not Authorized". A null result throws when Length is read, and the
                    // catch below shows that error.
                    var accessToken = PELNELINServerSQL.Login(emailName.Text, emailPassword.Text);
                    if (accessToken.Length > 4)
                    {
                        // The token is used at once to fetch the user's staff reference, which is
                        // needed both for the access key and for the saved account.
                        var userInfoViewModel = PELNELINServerSQL.GetUserInfo(accessToken) as UserInfoViewModel;
                        PmsServerIO._AccessKey.StaffRef = userInfoViewModel.StaffRef;
                        PmsServerIO._AccessKey.StaffEmail = emailName.Text;

                        // Provider "Star" marks a form sign-in. SaveAccountDetails encrypts both
                        // the token and StaffPassword before saving them.
                        RegisterExternalBindingModel accx = new RegisterExternalBindingModel
                        {
                            Provider = "Star",
                            UserName = emailName.Text,
                            ExternalAccessToken = accessToken,
                            Email = emailName.Text,
                            StaffRef = userInfoViewModel.StaffRef,
                            StaffPassword = emailPassword.Text
                        };

                        SaveAccountDetails(accx);
                    }
                    else
                    {
                        PELNELINGlobal.InfoMessage(string.Format("{0}\n{1}", "Not Authorized", PmsServerIO.httpErrorMessages));
                    }
                }
                catch (Exception ex)
                {
                    PELNELINGlobal.InfoMessage(string.Format("{0}\n{1}", ex.Message, PmsServerIO.httpErrorMessages));
                }
            }
        }

        /// <summary>
        /// Writes every field into AppAccount and saves it. It then compares the staff reference
        /// with the stored user name and erases local data when they differ, asking first if a user
        /// is logged in. On success it marks the user authorised and leaves the screen. If anything
        /// throws, the saved account is deleted.
        /// </summary>
        private void SaveAccountDetails(RegisterExternalBindingModel account)
        {
            bool authenticated = true;

            // If the constructor found no saved account, a new one is made, keyed by the user
            // name.
            if (AppAccount == null)
                AppAccount = new Account(account.UserName);

            try
            {
                // Each property is set whether or not the key already exists, so saving again
                // overwrites the values from the previous sign-in.
                if (AppAccount.Properties.ContainsKey("Provider"))
                    AppAccount.Properties["Provider"] = account.Provider;
                else
                    AppAccount.Properties.Add("Provider", account.Provider);

                if (AppAccount.Properties.ContainsKey("UserName"))
                    AppAccount.Properties["UserName"] = account.UserName;
                else
                    AppAccount.Properties.Add("UserName", account.UserName);

                if (AppAccount.Properties.ContainsKey("ExternalAccessToken"))
                    AppAccount.Properties["ExternalAccessToken"] = Timesheets.GetEncrypted(account.ExternalAccessToken);
                else
                    AppAccount.Properties.Add("ExternalAccessToken", Timesheets.GetEncrypted(account.ExternalAccessToken));


                if (AppAccount.Properties.ContainsKey("Email"))
                    AppAccount.Properties["Email"] = account.Email;
                else
                    AppAccount.Properties.Add("Email", account.Email);

                if (AppAccount.Properties.ContainsKey("StaffRef"))
                    AppAccount.Properties["StaffRef"] = account.StaffRef;
                else
                    AppAccount.Properties.Add("StaffRef", account.StaffRef);

                if (AppAccount.Properties.ContainsKey("StaffPassword"))
                    AppAccount.Properties["StaffPassword"] = Timesheets.GetEncrypted(account.StaffPassword);
                else
                    AppAccount.Properties.Add("StaffPassword", Timesheets.GetEncrypted(account.StaffPassword));
                    
                // A form sign-in never sets UserID, so null is stored as "".
                if (AppAccount.Properties.ContainsKey("UserID"))
                    AppAccount.Properties["UserID"] = account.UserID == null ? "" : account.UserID;
                else
                    AppAccount.Properties.Add("UserID", account.UserID == null ? "" : account.UserID);

                // The account is saved before the user-change check, so it is kept even if the
                // user declines to erase local data.
                AccountStore.Create(ObraVexApplication.CurrentActivity).Save(AppAccount, AppName);
                // Records which path signed in: "Star", "ADFS" or "AZURE AD".
                PmsServerIO.provider = account.Provider;
                PmsServerIO.providerAuth = account.Provider;
                starLoginEmail = account.Email;
                // The comparison ignores case. For example, a setting of "ab12" and a StaffRef of
                // "AB12" count as the same user, and no data is erased.
                if (Timesheets.Settings.UserName == null || Timesheets.Settings.UserName.ToLower() != account.StaffRef.ToLower())
                {
                    authenticated = false;

                    // With a user logged in, local data is only erased after confirmation, and
                    // only a button value of 1 runs the erase.
                    if (Timesheets.CurrentUser != null)
                    {
                        MessageDialog msg = new MessageDialog();

                        msg.Confirmation("You have changed user name. The local data should also be erased. Please confirm that local data for previous user is to be erased.",
                                         "Confirmation required",
                                         "YES;",
                                         delegate (int buttonSelected)
                                         {
                                             if (buttonSelected == 1)
                                             {
                                                 // Local data is erased, then the old user's ID is
                                                 // reset and the user logged out, and only then is
                                                 // CurrentUser set to null.
                                                 Timesheets.ClearLocalDatabase();
                                                 Timesheets.CurrentUser.SetTimesheetUserID = -1;
                                                 Timesheets.CurrentUser.LogoutUser();

                                                 Timesheets.EraseLocalDatabase = false;
                                                 Timesheets.CurrentUser = null;
                                                 authenticated = true;

                                                 ISharedPreferencesEditor sharedPrefEdit = sharedPreferences.Edit();

                                                 // Saves the new staff reference as the stored user
                                                 // name and reloads the preferences, so the next
                                                 // sign-in by the same staff member skips this block.
                                                 sharedPrefEdit.PutString("pref_user_name", account.StaffRef);
                                                 sharedPrefEdit.Commit();
                                                 ObraVexApplication.LoadPreferences();
                                                 PELNELINUser.UserAuthorised = true;

                                                 if (Timesheets.CurrentUser == null)
                                                 {
                                                     Timesheets.networkReachable = Timesheets.TestServerConnect(true);
                                                     Timesheets.hasLoadedInitialTimesheets = false;
                                                 }
                                                 else
                                                     Timesheets.networkReachable = Timesheets.TestServerConnect(true);

                                                 if (!PmsServerIO.reAuthenticationOption) // If they are reauthenticating they don't want to lose their existing formes
                                                     Timesheets.hasLoadedInitialTimesheets = false;

                                                 // After a confirmed erase the screen returns to the
                                                 // activity it came from.
                                                 OnBackPressed();
                                             }
                                         });
                    }
                    else
                    {
                        // With no user logged in, local data is erased without asking.
                        Timesheets.ClearLocalDatabase();

                        if (Timesheets.CurrentUser != null)
                        {
                            Timesheets.CurrentUser.SetTimesheetUserID = -1;
                            Timesheets.CurrentUser.LogoutUser();
                            Timesheets.CurrentUser = null;
                        }

                        Timesheets.EraseLocalDatabase = false;

                        authenticated = true;

                        ISharedPreferencesEditor sharedPrefEdit = sharedPreferences.Edit();

                        sharedPrefEdit.PutString("pref_user_name", account.StaffRef);
                        sharedPrefEdit.Commit();
                        ObraVexApplication.LoadPreferences();
                        PELNELINUser.UserAuthorised = true;

                        if (Timesheets.CurrentUser == null)
                        {
                            Timesheets.networkReachable = Timesheets.TestServerConnect(true);
                            Timesheets.hasLoadedInitialTimesheets = false;
                        }

                        Timesheets.hasLoadedInitialTimesheets = false;

                        OnBackPressed();
                    }
                }

                // True when the staff reference matched the stored user name, or when the no-user
                // branch above ran.
                if (authenticated)
                {
                    PELNELINUser.UserAuthorised = true;
                    if (Timesheets.CurrentUser == null)
                    {
                        // With no current user, server reachability is tested again and the
                        // initial timesheets are marked for loading.
                        Timesheets.networkReachable = Timesheets.TestServerConnect(true);
                        Timesheets.hasLoadedInitialTimesheets = false;
                    }

                    Timesheets.hasLoadedInitialTimesheets = false;

                    OnBackPressed();
                }
            }
            catch (Exception)
            {
                // Removes the half-written account so LoadAccountDetails does not restore it.
                // Errors from the delete are ignored.
                try
                {
                    AccountStore.Create(ObraVexApplication.CurrentActivity).Delete(AppAccount, AppName);
                }
                catch { }
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Passes the activity result to ADAL. AcquireTokenAsync shows its sign-in in a
            // separate activity, and its task only completes once this result arrives.
            AuthenticationAgentContinuationHelper.SetAuthenticationAgentContinuationEventArgs(requestCode, resultCode, data);
        }

        /// <summary>
        /// Gets a token from ADFS or Azure AD through ADAL. It then fetches user info from the
        /// server, fills PmsServerIO._AccessKey and saves the account through SaveAccountDetails.
        /// On any error, including the user cancelling, it shows a message, leaves the screen and
        /// returns null.
        /// </summary>
        private async Task<RegisterExternalBindingModel> GetADFSLogin()
        {
            string provider = "ADFS";
            adfsAuthentication = 0;
            adfsClientId = defaultAdfsClientId;
            AuthenticationResult result = null;
            RegisterExternalBindingModel bindingModel = null;

            // The prompt is bound to this activity. After a sign-out, PromptBehavior.Always makes
            // ADAL ask for credentials instead of reusing the session.
            var param = new PlatformParameters(this);
            if (signedOut)
                param.PromptBehavior = PromptBehavior.Always;

            // Cleared at once, so later attempts in the same process use ADAL's default prompt
            // until the next sign-out.
            signedOut = false;

            UserIdentifier userID = null;

            try
            {
                // If this throws, userID stays null and the AcquireTokenAsync overload without a
                // user hint is used.
                userID = new UserIdentifier(adfsUserID, UserIdentifierType.OptionalDisplayableId);
            }
            catch
            {
                userID = null;
            }

            string _authority = Timesheets.Settings.ADFSAuthority;
            string _resourceURL = Timesheets.Settings.ServerURL;

            // For the authority value "jh", a fixed client ID and a fixed common authority are
            // used instead. A fixed user hint is also added when there is no stored one.
            if (_authority.ToLower() == "jh")
            {
                if (userID == null)
                {
                    try
                    {
                        userID = new UserIdentifier("test.user@support.example", UserIdentifierType.OptionalDisplayableId);
                    }
                    catch
                    {
                        userID = null;
                    }
                }

                adfsClientId = "00000000-0000-0000-0000-000000000000";
                _authority = "https://login.microsoftonline.com/common";
            }


            try
            {
                AuthenticationContext authContext = new AuthenticationContext(_authority, false);
                Uri redirectUri = new Uri(_resourceURL);

                // If no token is held in memory (fewer than 4 characters), ADAL's cache is cleared
                // so the previous user's cached token is not handed back.
                if (PmsServerIO._AccessKey.AccessToken.Length < 4 && authContext.TokenCache != null)
                {
                    authContext.TokenCache.Clear();
                }

                // A configured ClientID takes priority over both the default and the "jh" client
                // ID.
                if (!string.IsNullOrEmpty(Timesheets.Settings.ClientID))
                {
                    adfsClientId = Timesheets.Settings.ClientID;
                }

                if (userID == null)
                {
                    result = await authContext.AcquireTokenAsync(_resourceURL, adfsClientId,
                                                                        redirectUri, param);
                }
                else
                {
                    result = await authContext.AcquireTokenAsync(_resourceURL, adfsClientId,
                                                                        redirectUri, param, userID);
                }

                // The ADAL token is sent to this app's server to get the user's profile. UserID
                // becomes the stored hint.
                var userInfoViewModel = PELNELINServerSQL.GetUserInfo(result.AccessToken) as UserInfoViewModel;
                adfsUserID = userInfoViewModel.UserID;

                // With a configured ClientID the email becomes the hint instead, and the provider
                // is recorded as "AZURE AD".
                if (!string.IsNullOrEmpty(Timesheets.Settings.ClientID))
                {
                    adfsUserID = userInfoViewModel.Email;
                    provider = "AZURE AD";
                }

                // If the server gave no staff reference but did give an email, the reference is
                // worked out from the email.
                if (string.IsNullOrEmpty(userInfoViewModel.StaffRef) && !string.IsNullOrEmpty(userInfoViewModel.Email))
                    userInfoViewModel.StaffRef = Timesheets.GetStaffRef(userInfoViewModel.Email);

                // The shared access key is filled before SaveAccountDetails runs, so other code
                // sees the new user straight away.
                PmsServerIO._AccessKey.AccessToken = result.AccessToken;
                PmsServerIO._AccessKey.Username = userInfoViewModel.Email;
                PmsServerIO._AccessKey.StaffEmail = userInfoViewModel.Email;
                PmsServerIO._AccessKey.StaffRef = userInfoViewModel.StaffRef;

                if (PmsServerIO._AccessKey.AccessToken.Length > 4)
                    PELNELINUser.UserAuthorised = true;

                bindingModel = new RegisterExternalBindingModel
                {
                    Provider = provider,
                    UserName = userInfoViewModel.Email,
                    ExternalAccessToken = result.AccessToken,
                    Email = userInfoViewModel.Email,
                    StaffRef = userInfoViewModel.StaffRef,
                    StaffPassword = "",
                    UserID = adfsUserID
                };

                // Saves the account, which may erase local data, and leaves the screen.
                SaveAccountDetails(bindingModel);

                return bindingModel;
            }
            catch (Exception e)
            {
                // Any failure, including the user cancelling the sign-in, shows the message and
                // closes this screen.
                PELNELINGlobal.InfoMessage(e.Message + "\n\nAdditional information.\n\nIf you have cancelled the login process because your login screen is blank, check that the \"ADFS AUTHORITY\" setting has been correctly entered.");
                bindingModel = null;
                OnBackPressed();
            }

            return bindingModel;

        }

    }
}
