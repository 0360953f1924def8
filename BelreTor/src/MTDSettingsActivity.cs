/*
 * Builds a settings screen as a list of Android.Dialog elements: a RootElement with one USER
 * DETAILS section of text entries and toggles, shown in a ListView through a DialogAdapter. The
 * ListView is placed inside a frame of the settings layout. Two methods build the same list.
 * MyOnCreate fills each element from the app's Settings values and writes a SharedPreferences key
 * whenever it changes, then reloads preferences. ProcessSettings builds the list with fixed
 * starting values and leaves the change handlers empty. Both methods assign the same element
 * fields, so those fields hold whichever list was built last.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Dialog;
using Android.Content;
using Android.Preferences;
using static GarraLix.Services.Timesheets;

namespace BelreTor
{
    /// <summary>
    /// The Activity attribute registers this screen with Android under the given label and icon.
    /// The class extends the support-library FragmentActivity.
    /// </summary>
    [Activity(Label = "MTDSettingsActivity", Icon = "@drawable/PELNELINIphone80")]
    public class MTDSettingsActivity : Android.Support.V4.App.FragmentActivity
    {
        /// <summary>
        /// Preferences are fetched once, when the class is first used, and shared by every instance
        /// of this screen.
        /// </summary>
        static ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

        /// <summary>
        /// These text fields are assigned anew by each build method. Because of that, they refer to
        /// the elements of the list most recently built.
        /// </summary>
        EntryElement serverURL;
        EntryElement userName;
        EntryElement password;
        EntryElement domain;


        /// <summary>
        /// In MyOnCreate, this toggle starts from Settings.WorkOffline and stores its value under
        /// pref_work_off_line.
        /// </summary>
        BooleanElement workOffLine;

        /// <summary>
        /// In MyOnCreate, the erase toggle writes pref_erase_data. Its starting value also seeds
        /// pref_retain_favorites on first run.
        /// </summary>
        BooleanElement eraseLocalData;
        BooleanElement clearFavoritesOnErase;

        /// <summary>
        /// In MyOnCreate, this toggle is stored under pref_network_status.
        /// </summary>
        BooleanElement showNetworkStatusChange;

        FloatElement fontScale;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The settings layout must contain the settings_basic_content frame that the list is
            // added to. The build methods look that frame up after this call.
            SetContentView(Resource.Layout.settings);

            var btndone = FindViewById<Button>(Resource.Id.settingsbtndone);

            // Only ProcessSettings is called here, so the list starts empty or at fixed defaults
            // and nothing typed is saved; MyOnCreate is the version that loads and stores
            // preferences.
            ProcessSettings();

        }


        /// <summary>
        /// This calls base.OnCreate and SetContentView again, so it must not run after OnCreate
        /// already has.
        /// </summary>
        protected void MyOnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.settings);

            // Every element goes into the single section under this root. They are listed on
            // screen in the order they are added.
            RootElement root = new RootElement("Settings");

            var section = new Section("USER DETAILS");
            root.Add(section);

            // Each field starts from the current Settings value and writes its own preference key
            // on every change, then reloads preferences so the app sees the new value straight
            // away.
            serverURL = new EntryElement("Server Url", "Enter Server Url",Settings.ServerURL);
            // The Url keyboard type asks the input method for a keyboard suited to typing
            // addresses.
            serverURL.KeyboardType = Android.Dialog.UIKeyboardType.Url;
            section.Add(serverURL);
            serverURL.Changed += (o, e) =>
            {
                if (sharedPreferences != null)
                {
                    // Each change takes a fresh editor. Nothing reaches storage until Commit is
                    // called.
                    var editor = sharedPreferences.Edit();
                    editor.PutString("pref_server", serverURL.Value);
                    // Commit writes synchronously, so LoadPreferences on the next line reads the
                    // stored value.
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            // The domain is stored under pref_domain and starts from Settings.Domain.
            domain = new EntryElement("Domain", "Required For Windows Login Otherwise Leave Blank", Settings.Domain);
            section.Add(domain);
            domain.Changed += (o, e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutString("pref_domain", domain.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            // The user name is stored under pref_user_name. Its hint says it holds a Windows login
            // when a domain is set and a staff reference when it is not.
            userName = new EntryElement("User Name", "Windows Login If Domain Entered Otherwise Staff Ref", Settings.UserName);
            section.Add(userName);
            userName.Changed += (o, e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutString("pref_user_name", userName.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            password = new EntryElement("Password", "Enter Password",Settings.Password);
            password.KeyboardType = Android.Dialog.UIKeyboardType.Default;
            // This masks the typed characters on screen.
            password.Password = true;
            section.Add(password);
            password.Changed += (o, e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    // Unlike the other fields, the password is passed through GetEncrypted before
                    // it is stored. As a result, pref_password holds GetEncrypted's result rather
                    // than the text typed.
                    editor.PutString("pref_password", GetEncrypted(password.Value));
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            workOffLine = new BooleanElement("Work Off Line", Settings.WorkOffline);
            section.Add(workOffLine);
            workOffLine.Changed += (o, e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutBoolean("pref_work_off_line", workOffLine.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            // This toggle starts from Settings.EraseLocalData, so its Value is available to the
            // first-run check below.
            eraseLocalData = new BooleanElement("Erase Local Data", Settings.EraseLocalData);
            section.Add(eraseLocalData);
            eraseLocalData.Changed += (o, e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutBoolean("pref_erase_data", eraseLocalData.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };
            // On first run, with no server, domain or user yet, pref_retain_favorites is seeded
            // from the erase checkbox's starting value; it is never written again after that.
            if ((string.IsNullOrEmpty(Settings.ServerURL) && string.IsNullOrEmpty(Settings.Domain) && string.IsNullOrEmpty(Settings.UserName)))
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutBoolean("pref_retain_favorites", eraseLocalData.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            }

            // The network status toggle follows the same pattern as the others: it writes its key,
            // commits, then reloads preferences.
            showNetworkStatusChange = new BooleanElement("Show Network Status Change", Settings.ShowNetworkStatusChange);
            section.Add(showNetworkStatusChange);
            showNetworkStatusChange.Changed += (o, e) =>
            {
                if (sharedPreferences != null)
                {
                    var editor = sharedPreferences.Edit();
                    editor.PutBoolean("pref_network_status", showNetworkStatusChange.Value);
                    editor.Commit();
                    ObraVexApplication.LoadPreferences();
                }
            };

            // adapter used to source data for list 
            DialogAdapter adapter = new DialogAdapter(this, root, null);
            // The ListView is created in code, not taken from the layout. It draws its rows from
            // the adapter, which presents the elements under root.
            ListView dialogView = new ListView(this);
            dialogView.Adapter = adapter;
            ListView c = dialogView;

            var content = FindViewById<FrameLayout>(Resource.Id.settings_basic_content);
            // AddView appends the list to the frame. Any views already in the frame stay where
            // they are.
            content.AddView(c);
        }


        /// <summary>
        /// Builds the same USER DETAILS list as MyOnCreate and assigns the same fields. It never
        /// reads Settings and never touches sharedPreferences.
        /// </summary>
        void ProcessSettings()
        {
            RootElement root = new RootElement("Settings");

            var section = new Section("USER DETAILS");
            root.Add(section);

            // The fields start blank or at fixed defaults, and their handlers are empty, so edits
            // are not persisted.
            serverURL = new EntryElement("Server Url", "Enter Server Url", "");
            section.Add(serverURL);
            serverURL.Changed += (o, e) =>
            {
            };

            domain = new EntryElement("Domain", "Required For Windows Login Otherwise Leave Blank","");
            section.Add(domain);
            domain.Changed += (o, e) =>
            {
            };

            userName = new EntryElement("User Name", "Windows Login If Domain Entered Otherwise Staff Ref","");
            section.Add(userName);
            userName.Changed += (o, e) =>
            {
            };

            password = new EntryElement("Password", "Enter Password","");
            // This field is masked like the password in MyOnCreate, but it keeps the element's
            // default keyboard type.
            password.Password = true;
            section.Add(password);
            password.Changed += (o, e) =>
            {
            };

            // Work Off Line starts unchecked here, whatever the stored preference says.
            workOffLine = new BooleanElement("Work Off Line", false);
            section.Add(workOffLine);
            workOffLine.Changed += (o, e) =>
            {
            };

            // Erase Local Data starts checked here. In MyOnCreate it starts from
            // Settings.EraseLocalData instead.
            eraseLocalData = new BooleanElement("Erase Local Data",true);
            section.Add(eraseLocalData);
            eraseLocalData.Changed += (o, e) =>
            {
            };

            // Show Network Status Change starts unchecked.
            showNetworkStatusChange = new BooleanElement("Show Network Status Change", false);
            section.Add(showNetworkStatusChange);
            showNetworkStatusChange.Changed += (o, e) =>
            {
            };

            // adapter used to source data for list 
            DialogAdapter adapter = new DialogAdapter(this, root, null);
            ListView dialogView = new ListView(this);
            dialogView.Adapter = adapter;
            ListView c = dialogView;

            // This is the same frame lookup as in MyOnCreate. The list appears only if the layout
            // set in OnCreate contains settings_basic_content.
            var content = FindViewById<FrameLayout>(Resource.Id.settings_basic_content);
            content.AddView(c);
        }
    }
}
