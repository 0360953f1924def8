/*
 * Edits the description and the Home, Office, Default and Favourite flags of one staff location,
 * found by address, on a route object shared with the expense route screen. The constructor looks
 * the address up on the route and copies its four flags. OnCreateView builds a description row and
 * one check-box row per flag from those copies. Edits stay in the views until Done, which writes
 * the description and flags back to the route and calls SaveStaffLocation; leaving any other way
 * discards them. While the screen is shown, the action bar is replaced by a custom one, and it is
 * restored on detach.
 */
using System;

using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

using GarraLix.Services;
using BelreTor.Helpers;
using GarraLix.ViewModels;

namespace BelreTor.Fragments
{
    public class MapFavouritesViewFragment : Android.Support.V4.App.Fragment
    {
        ActionBarDisplayOptions savedDisplayOptions;
        string savedActionTitle;
        string savedActionSubtitle;
        TextView miBackButton = null;
        TextView miRightButton = null;
        PELNELINFxExpense EXP;

        int locationID = -1;
        
        GarraLix.ViewModels.MapDetailsView route;

        TextView locationDescription;
        /// <summary>
        /// Index order 0 Home, 1 Office, 2 Default, 3 Favourite must match labelText, switchValues
        /// and the Done handler.
        /// </summary>
        MyUICheckBox[] optionSwitch = new MyUICheckBox[4];
        string[] labelText = { "Home", "Office", "Default", "Favourite" };
        bool[] switchValues = new bool[4];

        public MapFavouritesViewFragment(String address, GarraLix.ViewModels.MapDetailsView Route) : base()
        {
            route = Route;
            // The address is looked up on the route before the four flags are read from it, in the
            // same order as labelText.
            locationID = route.GetStaffLocation(address);
            switchValues[0] = route.HomeLocation;
            switchValues[1] = route.OfficeLocation;
            switchValues[2] = route.DefaultLocation;
            switchValues[3] = route.FavouriteLocation;
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps this instance, along with the route and values passed to the constructor,
            // across configuration changes.
            RetainInstance = true;

            savedDisplayOptions = Activity.ActionBar.DisplayOptions;
            savedActionTitle = Activity.ActionBar.Title;
            savedActionSubtitle = Activity.ActionBar.Subtitle;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            ActionBar actionBar = Activity.ActionBar;
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            actionBar.SetCustomView(Resource.Layout.actionbar_back_and_right_buttons);
            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miBackButton);
            // The back button shows the previous screen's title, captured in OnCreate.
            miBackButton.Text = savedActionTitle;
            miBackButton.Click += delegate
            {
                Activity.OnBackPressed();
            };

            TextView tvTitle = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miTitle);
            tvTitle.Text = "Edit Location";
            miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miRightButton);
            miRightButton.Text = "Done";
            miRightButton.Click += delegate
            {
                // Edits reach the route only here; the description picker changes only the label.
                route.LocationDescription = locationDescription.Text; 
                route.HomeLocation = optionSwitch[0].On;
                route.OfficeLocation = optionSwitch[1].On;
                route.DefaultLocation = optionSwitch[2].On;
                route.FavouriteLocation = optionSwitch[3].On;
                route.SaveStaffLocation();

                Activity.OnBackPressed();
            };
            menu.Clear(); // removes search, sorting group options
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool currentValue = base.OnOptionsItemSelected(item);

            //Respond to the action bar's Up/Home button
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Activity.OnBackPressed();
                // Marks the Up/Home press as handled.
                currentValue = true;
            }
            else if (item.GroupId == 1)
            {
                switch (item.ItemId)
                {
                    case 1:
                        PELNELINGlobal.InfoMessage("Add selected");
                        break;
                }
            }
            else
            {
                PELNELINGlobal.InfoMessage( string.Format("Something else selected ({0})", item.ItemId.ToString()));
            }
            return currentValue;
        }

        public override void OnDetach()
        {
            base.OnDetach();

            Activity.ActionBar.DisplayOptions = savedDisplayOptions;
            Activity.ActionBar.Title = savedActionTitle;
            Activity.ActionBar.Subtitle = savedActionSubtitle;
        }

        public override void OnPause()
        {
            base.OnPause();            
        }

        public override void OnResume()
        {
            base.OnResume();

            HasOptionsMenu = true;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View RootView = inflater.Inflate(Resource.Layout.expense_favourites_screen, null);
            LinearLayout LL = RootView.FindViewById<LinearLayout>(Resource.Id.locationsLinearLayout);

            // Set to 1.0 before the check-box rows below are built.
            GarraLix.Services.Timesheets.androidEntryLabelScalingFactor = 1.0f;

            View locationView = inflater.Inflate(Resource.Layout.expense_location_row, null);
            locationView.FindViewById<TextView>(Resource.Id.location_address).Text = route.LocationAddress;
            locationDescription = locationView.FindViewById<TextView>(Resource.Id.locationDescription);
            locationDescription.Text = route.LocationDescription;
            locationDescription.Click += delegate
            {
                if (!GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
                {
                    Android.Support.V4.App.FragmentTransaction transaction =
                       ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                    UIFieldPickerFragment o = new UIFieldPickerFragment(locationDescription, "Location Description", "textlength" + string.Format("{0}", 100),
                     locationDescription.Text, delegate(int confirmation, object selection)
                     {
                         // Confirmation 1 means the picker was accepted; the new text stays in the
                         // label until Done.
                         if (confirmation == 1)
                         {
                             locationDescription.Text = Convert.ToString(selection);
                         }
                     });
                    o.Show(transaction, null);
                }
            };
            LL.AddView(locationView);

            int i = 0;
            // Adds a check-box row and a separator per flag, each starting from its copied value
            // and disabled for read-only entries.
            for (i = 0; i < 4; i++)
            {
                optionSwitch[i] = new MyUICheckBox(
                    labelText[i],
                    "",
                    switchValues[i]);
                optionSwitch[i].Switch.Checked = switchValues[i];
                optionSwitch[i].Switch.Enabled = !GarraLix.Services.Timesheets.CurrentEntryIsReadOnly;
                LL.AddView(optionSwitch[i].SwitchView);
                LL.AddView(MyUISeparator.Separator());
            }

  #region Footer for image "on iPhone style"

            try
            {
                ImageView imageViewStarFooter = new ImageView(Activity);
                imageViewStarFooter.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                imageViewStarFooter.SetImageResource(Resource.Drawable.starfooter);
                imageViewStarFooter.Visibility = ViewStates.Visible;
                imageViewStarFooter.SetPadding(0, 10, 0, 40); // centralise the image on screen
                // Appended after the rows; if building the image fails, the screen shows without
                // it.
                LL.AddView(imageViewStarFooter);
            }
            catch { }
  #endregion Footer for image

            return RootView;
        }
    }
}
