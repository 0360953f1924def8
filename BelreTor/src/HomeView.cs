using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using BelreTor.Fragments;
using BelreTor.Helpers;
using GarraLix.Services;
using System;
using System.Linq;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using Fragment = Android.Support.V4.App.Fragment;


namespace BelreTor {
  [Activity (Label = "ObraVex", MainLauncher = false, Icon = "@drawable/PELNELINIphone80", LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]

  public class HomeView : FragmentActivity {
    static string[] Sections = new string[] { "Settings", "Preferences", "Refresh Timesheets", "Refresh Master Data", "Erase Local Data", "Work Off Line", "Close Menu", "Sign Out" };

	static ISharedPreferences sharedPreferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences (Android.App.Application.Context);

    // Layout used for each entry of the menu drawer
    private const int MenuItemLayoutId = 2130903065;

    protected override void OnStart() {
      base.OnStart ();
      // The application keeps the visible activity so shared code can show dialogs on it; OnCreate
      // sets it too, before the first OnStart.
      ObraVexApplication.CurrentActivity = this;
    }

    protected override void OnResume() {
      base.OnResume ();
    }

    private Android.Dialog.DialogAdapter da;
    private MyActionBarDrawerToggle drawerToggle;
    private string drawerTitle;
    private string title;
    private DrawerLayout drawerLayout;
    private ListView drawerListView;

    protected override void OnCreate(Bundle savedInstanceState) {
      base.OnCreate(savedInstanceState);

      // Create your application here
      SetContentView(Resource.Layout.HomeView);

      title = drawerTitle = Title;
      drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
      drawerListView = FindViewById<ListView>(Resource.Id.left_drawer);

      CreateMenuView();

	  drawerLayout.SetDrawerShadow (Resource.Drawable.drawer_shadow, (int)GravityFlags.Start);
      // Drawer Event Handling
	  drawerToggle = new MyActionBarDrawerToggle(this, drawerLayout, Resource.Drawable.ic_menu_white_24dp, Resource.String.openDrawer, Resource.String.closeDrawer);

      drawerToggle.DrawerClosed += (o, args) => {
        ActionBar.Title = title;
        InvalidateOptionsMenu(); // Call onPrepareOptionsMenu()
      };

      drawerToggle.DrawerOpened += (o, args) => {
        ActionBar.Title = drawerTitle;
        // The menu is rebuilt on each open so the Work Off Line switch shows the current setting
        // and the version label is fresh.
        CreateMenuView();  // This sets the drawer to equip the list with the Menu Item data
        InvalidateOptionsMenu(); // Call onPrepareOptionsMenu()
      };

		drawerLayout.SetDrawerListener(drawerToggle);

      ObraVexApplication.CurrentActivity = this;

      // Display the home page by default
      if(savedInstanceState == null) {
        // Without a server name nothing can sync, so the first launch stacks settings on top of
        // home; Back then returns to home instead of leaving the activity.
        if(string.IsNullOrEmpty(Timesheets.ServerServiceName)) {
          // Choose settings to display if server info is not selected
          ListItemClicked("home"); // Display the home fragment
          ListItemClicked("settings"); // Display settings
        } else {
          // Display the account home
          ListItemClicked("home"); // Display the home fragment
        }
      }
		
		ActionBar.SetDisplayHomeAsUpEnabled(true);
		ActionBar.SetHomeButtonEnabled(true);
    }


    // Item selected from the NavigationDrawer
    int currentMenuOptionSelected = -1;
    private void ListItemClicked(string itemChosen) {
      Fragment fragmentToShow = null;

      // Matching is case-insensitive, so "Settings" and "settings" pick the same fragment.
      switch (itemChosen.ToLower()) // Which action item did the user choose
	  {
        case "settings": // Display the settins fragment
          fragmentToShow = new MTDSettingsFragment();
          break;

        case "preferences": // Display the preferences fragment
          fragmentToShow = new MTDEmpprefsFragment();
          break;

        case "home": // Home icon - Go back Home
          title = "ObraVex"; // ObraVex - shows up on the Title bar at the top of the screen
            break;
      }

      // Every choice other than settings or preferences, including an unknown string, falls
      // through to a fresh home fragment.
      if(fragmentToShow == null) {
        // Home Fragment - Which page to show on Swipe, since we currently only have one page, just show that one
        fragmentToShow = new HomeViewFragment();

        try {
		  SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, fragmentToShow).Commit();
        } catch (Exception ex) {
			// Commit throws once the activity state has been saved, for example when home is shown
			// from OnConfigurationChanged late in the lifecycle, so the retry accepts that the
			// change may be lost.
			SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, fragmentToShow).CommitAllowingStateLoss();
        }
      } else {
        // Empty parameter says that when you hit the Back button...FragmentManager recognizes...Rotate Screen...then on the Back button still recognizes it
		SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, fragmentToShow).AddToBackStack(null).Commit();
      }
      drawerLayout.CloseDrawers();
    }

    // Prepares the Options Menu options key or menu browser button based on state of the drawer
	public override bool OnPrepareOptionsMenu(Android.Views.IMenu menu)
	{
		// Only override the action bar display on the "HomeView"
		if (this.SupportFragmentManager.BackStackEntryCount == 0) 
		{
			// Set the default action bar back to standard with the App name displayed
			var bar = ActionBar;
			bar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome, ActionBarDisplayOptions.ShowCustom);
			bar.SetCustomView (Resource.Layout.CustomActionBar);
			View header = bar.CustomView;
			TextView action_title1 = (TextView)header.FindViewById(Resource.Id.action_title);
			action_title1.Text = "ObraVex      ";

			try {
				bar.SetHomeAsUpIndicator (Resource.Drawable.ic_menu_white_24dp);
			} catch (Exception ex) {
				// NOP - Return nothing - This is what happens when user goes into the Settings
			}
		}

		// 3 is the left gravity value; every options item is hidden while the drawer is open.
		bool drawerOpen = drawerLayout.IsDrawerOpen (3);// GravityFlags.Left
		for (int i = 0; i < menu.Size (); i++)
			menu.GetItem (i).SetVisible (!drawerOpen);

		return base.OnPrepareOptionsMenu (menu);
	}
		
	public override void OnBackPressed() {
	  if ( this.SupportFragmentManager.BackStackEntryCount > 0 ) {
      this.SupportFragmentManager.PopBackStack();
      return;
    }
    base.OnBackPressed();
    }

    protected override void OnPostCreate(Bundle savedInstanceState) {
      base.OnPostCreate(savedInstanceState);
      drawerToggle.SyncState();
    }

    public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) {
      base.OnConfigurationChanged(newConfig);
      drawerToggle.OnConfigurationChanged(newConfig);

      // A rotation drops the top back stack entry; a pop on an empty or already saved state can
      // throw, and that is ignored.
      try {
        SupportFragmentManager.PopBackStackImmediate();
      } catch(Exception ex) {
        //NOP
      }

      // Home is rebuilt after the pop so the content frame always ends up holding the home
      // fragment once the device rotates.
      ListItemClicked("home"); // Select and display header and action items list
    }

    public override bool OnOptionsItemSelected(IMenuItem item) {
      // While a settings or preferences page is on the stack, the home button must not toggle the
      // drawer.
      if( this.SupportFragmentManager.BackStackEntryCount > 0 )
        return false; // Don't Open theDrawer
      
      if(drawerToggle.OnOptionsItemSelected(item)) {
        return true;
      }
      return base.OnOptionsItemSelected(item);
    }

    // Create a vertical ListView to show in the Navagation Bar    
    private void CreateMenuView() {
      string versionPostFix = this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionName;

      var root = new Android.Dialog.RootElement("Menu");
      var version = $"ObraVex ({versionPostFix})"; // ObraVex - shows up on the Title bar at the top of the screen
      var info = new Android.Dialog.Section(version);
      root.Add(info);

      // This sets the content area of the menu drawer
      var s = new Android.Dialog.StringElement("Settings", MenuItemLayoutId);
      s.Tapped += (c, e) => {
        ListItemClicked("settings");
      };
      info.Add(s);

      s = new Android.Dialog.StringElement("Preferences", MenuItemLayoutId);
      s.Tapped += (c, e) => {
        ListItemClicked("preferences");
      };
      info.Add(s);

      // refresh Timesheets
      s = new Android.Dialog.StringElement("Refresh Timesheets", MenuItemLayoutId);
      s.Tapped += (c, e) => {
        RefreshTimesheets();
      };
      info.Add(s);

      // refresh Master data
      s = new Android.Dialog.StringElement("Refresh Master Data", MenuItemLayoutId);
      s.Tapped += (c, e) => {
        RefreshMasterData();
      };
      info.Add(s);

      s = new Android.Dialog.StringElement("Erase Local Data", MenuItemLayoutId);
      s.Tapped += (c, e) => {
        EraseLocalData();
      };
      info.Add(s);

      var workOffLine = new Android.Dialog.BooleanElement("Work Off Line", GarraLix.Services.Timesheets.Settings.WorkOffline);
      info.Add(workOffLine);

      workOffLine.Changed += (c, e) => {
        // Clearing this flag makes the app report the network status again under the new mode.
        GarraLix.Services.Timesheets.showedInitialNetworkStatus = false;
        if(sharedPreferences != null) {
          var editor = sharedPreferences.Edit();
          // This writes the same key that WorkOffLine toggles, then reloads preferences so
          // Timesheets.Settings sees the change.
          editor.PutBoolean("pref_work_off_line", workOffLine.Value);
          editor.Commit();
          ObraVexApplication.LoadPreferences();
        }
      };

      s = new Android.Dialog.StringElement("Close Menu", MenuItemLayoutId);
      s.Tapped += (c, e) => {
        drawerLayout.CloseDrawers();
      };
      info.Add(s);

      s = new Android.Dialog.StringElement("Sign Out", MenuItemLayoutId);
      s.Tapped += (c, e) => {
        try {
          if(GarraLix.Services.Timesheets.CurrentUser != null)
            GarraLix.Services.Timesheets.CurrentUser.Logout();

          // Sign out continues when Logout or the account reload throws; the drawer still closes
          // and CurrentUser may stay set if an earlier step failed.
          StarLoginViewActivity.LoadAccountDetails(false);
          GarraLix.Services.Timesheets.CurrentUser = null;
          GarraLix.Services.Timesheets.TestServerConnect();
        } catch(Exception ex) {
        }

        drawerLayout.CloseDrawers();
      };
      info.Add(s);

      // The layout normally supplies the list; a fresh ListView is only a fallback and is never
      // placed in the drawer.
      if(drawerListView == null) {
        drawerListView = new ListView(this); // Create a new ListView
      }

      da = new Android.Dialog.DialogAdapter(this, root, drawerListView); // Create the new list using the dialog adapter
      drawerListView.Adapter = da;
    }

    void RefreshTimesheets() {
      // Refresh runs only for a signed-in user who is online; otherwise the tap does nothing.
      if(GarraLix.Services.Timesheets.CurrentUser != null && GarraLix.Services.Timesheets.CurrentUser.UserAuthenticated && GarraLix.Services.Timesheets.CurrentUser.ConnectedOnline) {
        BackgroundTasks.LoadTaskWithMessageAsync(this, "Loading Timesheets", () => {
          try {
            GarraLix.Services.Timesheets.CurrentUser.AllowTemporaryConnect(true);
            GarraLix.Services.Timesheets.CurrentUser.TimesheetSync(GarraLix.Services.Timesheets.CurrentUser.SelectedTimesheet);
            // The user ID is set to a fixed marker after every sync attempt, even one that threw,
            // since the exception is swallowed.
            GarraLix.Services.Timesheets.CurrentUser.SetTimesheetUserID = -99999999;
          } catch(Exception ex) {
          } finally {
            // Temporary connect is always switched off again, even when the sync fails.
            GarraLix.Services.Timesheets.CurrentUser.AllowTemporaryConnect(false);
          }
        }
        );
      }
    }

    void RefreshMasterData() {
      if(GarraLix.Services.Timesheets.CurrentUser != null && GarraLix.Services.Timesheets.CurrentUser.UserAuthenticated && GarraLix.Services.Timesheets.CurrentUser.ConnectedOnline) {
        try {
			BelreTor.Helpers.BackgroundTasks.LoadTaskWithMessageAsync(this, "Loading Master Data", () => {
            try {
              GarraLix.Services.Timesheets.CurrentUser.AllowTemporaryConnect(true);
              GarraLix.Services.Timesheets.CurrentUser.RefreshMasterData(false, "NewAllClientsAndJobs");
            } finally {
              GarraLix.Services.Timesheets.CurrentUser.AllowTemporaryConnect(false);
            }
          }
          );
        } catch(Exception ex) {
        }
      }
    }

    void EraseLocalData() {
      // Erasing also needs an online, signed-in user; after the wipe the user is logged out, so
      // the next action must sign in again.
      if(GarraLix.Services.Timesheets.CurrentUser != null && GarraLix.Services.Timesheets.CurrentUser.UserAuthenticated && GarraLix.Services.Timesheets.CurrentUser.ConnectedOnline) {
        var msgDialog = new MessageDialog();
        msgDialog.Confirmation("Please confirm that you wish to delete the local data", "Confirmation required", "YES;", (buttonSelected) => {
          // Button index 1 is taken as the confirming choice; any other button leaves the data
          // untouched.
          if(buttonSelected == 1) {
            GarraLix.Services.Timesheets.ClearLocalDatabase();
            GarraLix.Services.Timesheets.CurrentUser.SetTimesheetUserID = -1;
            GarraLix.Services.Timesheets.CurrentUser.LogoutUser();
            msgDialog.Show("Completed", "Erase Local Data");
          }
        });
      }
    }

    void WorkOffLine() {
	  if (sharedPreferences != null) {
	    var editor = sharedPreferences.Edit ();
		bool offlineSetting = sharedPreferences.GetBoolean ("pref_work_off_line", false); // Default to false if key not setup
		// Flips the stored value: a missing key reads as false and becomes true.
		offlineSetting = offlineSetting ? false : true;
		editor.PutBoolean ("pref_work_off_line", offlineSetting);
	    editor.Commit ();
		ObraVexApplication.LoadPreferences ();
	  }
    }

  }
}
