/*
 * Shows a searchable list of saved locations from a MapDetailsView and hands the chosen row's
 * address back to whoever opened it. The constructor takes the data model, a callback and a column
 * name. Tab buttons and the search bar both narrow the shared model through FilterLocationData,
 * then the adapter is refreshed and row 0 is checked. "Select" reads the checked row's address,
 * passes it to the callback with the stored column name, then presses back. The action bar is
 * saved in OnCreate, replaced in OnCreateOptionsMenu and restored in OnDetach.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Runtime;
using Android.Widget;
using SearchView = Android.Widget.SearchView;
using Android.Graphics;
using Android.Content;
using GarraLix.Services;
using GarraLix.ViewModels;
using Com.Google.Android.Gms.Maps.Model;
using Android.Net;
using Android.Support.V4.App;
using static GarraLix.Services.Timesheets;
using Android.Telephony;
using Android.Support.V4.View;
using Org.Json;



namespace BelreTor.Fragments
{
    /// <summary>
    /// Expects OnCreate, OnCreateView and then OnResume to run in that order, because OnResume
    /// calls ChangeSearchSource, which uses the buttons and list found in OnCreateView.
    /// </summary>
    public class MapFindLocationsViewFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// These three fields hold the host activity's action bar state from OnCreate so that
        /// OnDetach can put it back after the custom bar has replaced it.
        /// </summary>
        ActionBarDisplayOptions savedDisplayOptions;
        string savedActionTitle;
        string savedActionSubtitle;
        string searchbarText = "";
        bool firstTime = true;
        TextView miBackButton;
        TextView miRightButton;
        /// <summary>
        /// Signature of the callback that receives the target column name and the selected
        /// location's address.
        /// </summary>
        public delegate void NotifyChanges(string name, object value);
        ListView list;
        SearchView searchBar;
        LocationDetailsAdapter locationDetailsAdapter;
        public NotifyChanges NotifyDataModified;
        /// <summary>
        /// Passed unchanged as the first argument of NotifyDataModified, so the caller can tell
        /// which field the address belongs to.
        /// </summary>
        string ColumnNameChanged;
        string searchOption;
        int lastRowSelected;
        Button homeButton;
        Button officeButton;
        Button defaultButton;
        Button favouriteButton;
        Button allButton;
        /// <summary>
        /// The same MapDetailsView instance is also the adapter's dtModel, so filtering through
        /// either reference changes what the list shows.
        /// </summary>
        MapDetailsView routeData;

        public MapFindLocationsViewFragment(MapDetailsView RouteData, NotifyChanges callBack, string columnName)
        {
            NotifyDataModified = callBack;
            ColumnNameChanged = columnName;
            routeData = RouteData;
            // Resets CurrentUser.SelectedApprover to -1 whenever this picker is built.
            CurrentUser.SelectedApprover = -1;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Store details of original actionbar settings
            savedDisplayOptions = Activity.ActionBar.DisplayOptions;
            savedActionTitle = Activity.ActionBar.Title;
            savedActionSubtitle = Activity.ActionBar.Subtitle;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            ActionBar actionBar = Activity.ActionBar;
            // The second argument is the mask, so only the ShowCustom and ShowHome bits are
            // changed and both are switched on.
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome, ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome);
            actionBar.SetCustomView(Resource.Layout.actionbar_table);

            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miBackButton);
            miBackButton.Text = "Cancel";
            miBackButton.Click += (sender, args) =>
            {
                Activity.OnBackPressed();
            };

            miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miRightButton);
            miRightButton.Text = "Select";
            // "Select" commits the checked row rather than the last tapped row.
            miRightButton.Click += (sender, args) =>
                {
                    SelectData();
                };

            TextView mActionBarTitle = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miTitle);
            mActionBarTitle.Text = "Select Location";
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool bReturn = base.OnOptionsItemSelected(item);

            // Only an item with this fixed id presses back; the base handler's result is still
            // returned either way.
            if (item.ItemId == 16908332)
                Activity.OnBackPressed();

            return bReturn;
        }

        public override void OnDetach()
        {
            base.OnDetach();

            // Undoes the custom bar from OnCreateOptionsMenu so the returning screen gets back its
            // own title, subtitle and display options.
            Activity.ActionBar.DisplayOptions = savedDisplayOptions;
            Activity.ActionBar.Title = savedActionTitle;
            Activity.ActionBar.Subtitle = savedActionSubtitle;

            Activity.ActionBar.Show();
            HideKeyboard();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Setting HasOptionsMenu here makes the host call OnCreateOptionsMenu, which installs
            // the custom action bar.
            HasOptionsMenu = true;
            // Only the first resume applies the "all" filter, so the user's tab and highlight are
            // kept when the fragment resumes again.
            if (firstTime)
            {
                firstTime = false;
                ChangeSearchSource("all");
            }
            // Single choice mode is what makes CheckedItemPosition track one row for SelectData.
            list.ChoiceMode = ChoiceMode.Single;
        }

        void HideKeyboard()
        {
            InputMethodManager inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            inputManager.HideSoftInputFromWindow(searchBar.WindowToken, HideSoftInputFlags.None);
        }

        void ShowKeyboard()
        {
            searchBar.RequestFocus();
            InputMethodManager inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            inputManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.None);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);


            var v = inflater.Inflate(Resource.Layout.maps_findlocations, null);

            v.SetBackgroundColor(Color.White);

            // An empty handler makes the root view clickable, so taps on blank areas stop here and
            // do not reach views underneath.
            v.Click += (sender, args) =>
            {
            };

            // The adapter is reused if it already exists; its constructor applies the "all"
            // filter, so Count is valid before the first OnResume.
            if (locationDetailsAdapter == null)
            {
                locationDetailsAdapter = new LocationDetailsAdapter(Activity, routeData);
            }

            v.SystemUiVisibility = (Android.Views.StatusBarVisibility)SystemUiFlags.Visible;

            homeButton = v.FindViewById<Button>(Resource.Id.homeButton);
            homeButton.Click += (sender, args) =>
            {
                ChangeSearchSource("home");
            };

            officeButton = v.FindViewById<Button>(Resource.Id.officeButton);
            officeButton.Click += (sender, args) =>
            {
                ChangeSearchSource("office");
            };

            defaultButton = v.FindViewById<Button>(Resource.Id.defaultButton);
            defaultButton.Click += (sender, args) =>
            {
                ChangeSearchSource("default");
            };

            favouriteButton = v.FindViewById<Button>(Resource.Id.favouriteButton);
            favouriteButton.Click += (sender, args) =>
            {
                ChangeSearchSource("favourite");
            };

            allButton = v.FindViewById<Button>(Resource.Id.allButton);
            allButton.Click += (sender, args) =>
            {
                ChangeSearchSource("all");
            };

            list = v.FindViewById<ListView>(Resource.Id.locationListView);
            list.Adapter = locationDetailsAdapter;
            list.ItemClick += OnItemClick;

            // The logo footer is optional, and any exception while adding it is ignored so the
            // view is still returned.
            try
            {
                var v1 = v.FindViewById<RelativeLayout>(Resource.Id.listPaddingLayout);

                ImageView footerView = new ImageView(this.Activity);
                footerView.SetImageResource(Resource.Drawable.PIEGraphTransparentLogo);

                footerView.Visibility = ViewStates.Visible;
                footerView.SetPadding(0, 10, 0, 40);
                list.AddFooterView(footerView);
            }
            catch
            {

            }

            searchBar = v.FindViewById<SearchView>(Resource.Id.SearchBar);
            // Every keystroke filters the list. The keyboard is hidden only when the text becomes
            // empty; otherwise focus stays in the search bar.
            searchBar.QueryTextChange += (s, e) =>
            {
                searchbarText = e.NewText;
                e.Handled = true;
                Search(searchbarText == "");
            };

            // Submitting the query also filters the list and always hides the keyboard.
            searchBar.QueryTextSubmit += (s, e) =>
            {
                searchbarText = e.Query;
                Search(true);
                e.Handled = true;
            };

            searchBar.Click += (s, e) =>
            {
                ShowKeyboard();
            };

            // The platform's search_plate view is looked up by resource name to make it white; if
            // the lookup fails, the default look is kept.
            try
            {

                int searchPlateId = searchBar.Context.Resources.GetIdentifier("android:id/search_plate", null, null);
                View searchPlateView = (View)searchBar.FindViewById(searchPlateId);

                searchPlateView.SetBackgroundColor(Color.White);
            }
            catch
            {

            }

            return v;
        }

        /// <summary>
        /// Each tab click comes through here. For example, "Office" ends with only officeButton in
        /// wheat, the model filtered by "office" and row 0 checked. The colour match ignores case,
        /// but the original string is passed to FilterLocationData. An unknown source leaves every
        /// button white but still filters.
        /// </summary>
        private void ChangeSearchSource(string searchSource)
        {

            // All five buttons are cleared first so that at most one stays highlighted.
            homeButton.SetBackgroundColor(Color.White);
            officeButton.SetBackgroundColor(Color.White);
            defaultButton.SetBackgroundColor(Color.White);
            favouriteButton.SetBackgroundColor(Color.White);
            allButton.SetBackgroundColor(Color.White);

            Color buttonColour = Color.Wheat;
            switch (searchSource.ToLower())
            {
                case "home":
                    {
                        homeButton.SetBackgroundColor(buttonColour);
                        break;
                    }
                case "office":
                    {
                        officeButton.SetBackgroundColor(buttonColour);
                        break;
                    }
                case "default":
                    {
                        defaultButton.SetBackgroundColor(buttonColour);
                        break;
                    }
                case "favourite":
                    {
                        favouriteButton.SetBackgroundColor(buttonColour);
                        break;
                    }
                case "all":
                    {
                        allButton.SetBackgroundColor(buttonColour);
                        break;
                    }
            }

            routeData.FilterLocationData(searchSource);
            locationDetailsAdapter.NotifyDataSetChanged();
            SelectFirstRow();
        }

        /// <summary>
        /// Checks and scrolls to row 0 after each filter, so "Select" has a default row. If the
        /// list is empty, nothing ends up checked.
        /// </summary>
        void SelectFirstRow()
        {
            list.SetItemChecked(0, true);
            list.RequestFocusFromTouch();
            list.SetSelection(0);
        }

        /// <summary>
        /// If nothing is checked, CheckedItemPosition is negative and nothing happens. For example,
        /// with row 2 checked, the callback receives ColumnNameChanged and row 2's "Address" value,
        /// then the fragment closes. Exceptions are ignored.
        /// </summary>
        void SelectData()
        {
            try
            {
                if (list.CheckedItemPosition >= 0)
                {
                    if (list.CheckedItemPosition >= 0)
                    {
                        if (NotifyDataModified != null)
                        {
                            NotifyDataModified(ColumnNameChanged, routeData.GetLocationColumn(list.CheckedItemPosition, "Address"));
                        }

                        // Back is pressed even when no callback was supplied, so "Select" always
                        // closes the picker once a row is checked.
                        Activity.OnBackPressed();
                    }
                }
            }
            catch
            {
            }
        }

        void Search(bool cancelKeyboard)
        {
            // Sends "q" followed by the search text to FilterLocationData; an empty search sends
            // just "q".
            locationDetailsAdapter.dtModel.FilterLocationData("q" + searchbarText);

            locationDetailsAdapter.NotifyDataSetChanged();

            SelectFirstRow();

            if (cancelKeyboard)
            {
                HideKeyboard();
            }
            else
                searchBar.RequestFocus();
        }

        void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            lastRowSelected = e.Position;
        }

        /// <summary>
        /// Binds rows of the filtered MapDetailsView to Android's two-line list item layout.
        /// </summary>
        public class LocationDetailsAdapter : BaseAdapter<string>
        {
            public MapDetailsView dtModel;

            public MapDetailsView route;
            public int maxLocations = 8;

            private Android.App.Activity context;
            public LocationDetailsAdapter(Android.App.Activity context, MapDetailsView route)
            {
                this.context = context;
                dtModel = route;
                dtModel.FilterLocationData("all");
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override string this[int position]
            {
                get { return string.Format("This is item {0}", position); }
            }

            public override int Count
            {
                get
                {
                    // The row count comes straight from the model, so it changes whenever
                    // FilterLocationData runs.
                    return dtModel.LocationCount;
                }
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = convertView;


                // Recycled rows are reused; only the first rows the list asks for are inflated.
                if (view == null) // otherwise create a new one
                    view = context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);

                // The top line shows the "Description" column and the bottom line shows the
                // "Address" column of the same filtered row.
                view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = (dtModel.GetLocationColumn(position, "Description")).ToString();
                //Add address
                view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = (dtModel.GetLocationColumn(position, "Address")).ToString();

                return view;
            }
        }
    }
}
