/*
 * Lets the user build an ordered list of route stops for an expense, work out its driving distance
 * and save the route back to the expense. A nested adapter owns the stop strings in dtModel and a
 * MapDetailsView route. The fragment's buttons and list gestures edit dtModel in place and set
 * route.DistanceValue to 0, so the distance is recalculated before saving or showing the map.
 * Child fragments that search for or find a place report back through ColumnChangeNotification,
 * which writes into the row held in lastRowSelected, so that field must be set before they open.
 * On Done the stops are saved, the expense gets the route ID and miles, and the caller's callback
 * receives the miles under the given column name.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using V4 = Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Net;
using Android.Provider;

using GarraLix.Services;
using BelreTor.Helpers;
using GarraLix.ViewModels;

namespace BelreTor.Fragments
{
    public class MapExpenseViewFragment : V4.Fragment
    {
        private Android.Webkit.WebView webView;
        /// <summary>
        /// Action bar state captured in OnCreate and restored in OnDetach, because
        /// OnCreateOptionsMenu replaces the bar with a custom view.
        /// </summary>
        private ActionBarDisplayOptions savedDisplayOptions;
        private string savedActionTitle;
        private string savedActionSubtitle;

        private TextView miBackButton = null;
        private TextView miRightButton = null;

        public delegate void NotifyChanges(string name, object value);
        /// <summary>
        /// Called after a successful save with the column name given to the constructor and the
        /// route's decimal miles.
        /// </summary>
        public NotifyChanges selectedValueCallback = null;
        /// <summary>
        /// A row tap less than lastClickThreshold milliseconds (1000) after the previous accepted
        /// tap is ignored in OnItemClick.
        /// </summary>
        private DateTime lastClickTime = DateTime.Now;   
        private long lastClickThreshold = 1000;
        private string ColumnNameChanged = "tt_units";
        private string searchbarText = "";
        private string columnToChange = "Place";
        private string searchOption = "";
        private bool firstTime = true;
        /// <summary>
        /// Index of the row that the move, find, edit and delete actions and
        /// ColumnChangeNotification act on; it starts at row 0.
        /// </summary>
        private int lastRowSelected = 0; 

        ListView list;
        LocationDetailsAdapter locationDetailsAdapter = null;
        public Button distanceButton;
        public Button showMapButton;
        public Button moveUpButton;
        public Button moveDownButton;
        public Button findLocationButton;
        public Button editLocationButton;
        private TextView routeDescription;
        private TextView distance;
        private Switch roundTrip;
        public GarraLix.ViewModels.SearchView dtModel;
        PELNELINFxExpense EXP;
        /// <summary>
        /// Delete button of the row last long-pressed; deleteHandler is the handler attached to it,
        /// kept so it can be detached on the next long press.
        /// </summary>
        Button delete;
        EventHandler deleteHandler;
        /// <summary>
        /// Number of rows that fit on screen minus one, worked out once after the list is laid out;
        /// -1 means it is not yet known.
        /// </summary>
        private int visibleRowCount = -1;

        /// <summary>
        /// Keeps the expense whose RouteID and CalculatedUnits are set on save, plus the callback
        /// and column name used to report the miles.
        /// </summary>
        public MapExpenseViewFragment(PELNELINFxExpense expenseObject, NotifyChanges callBack, string columnName)
        {
            EXP = expenseObject;
            selectedValueCallback = callBack;
            ColumnNameChanged = columnName;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Saved before the action bar is replaced, so OnDetach can restore the caller's bar.
            savedDisplayOptions = Activity.ActionBar.DisplayOptions;
            savedActionTitle = Activity.ActionBar.Title;
            savedActionSubtitle = Activity.ActionBar.Subtitle;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            ActionBar actionBar = Activity.ActionBar;
            // The custom layout supplies Cancel, a title and Done; Done is wired only when the
            // current entry can be edited, so a read-only entry can only be left.
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            actionBar.SetCustomView(Resource.Layout.actionbar_back_and_right_buttons);
            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miBackButton);
            miBackButton.Text = "Cancel";
            miBackButton.Click += delegate {
                Activity.OnBackPressed();
            };

            TextView tvTitle = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miTitle);
            tvTitle.Text = "Expense Route";
            if (!GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
            {
                miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miRightButton);
                miRightButton.Text = "Done";
                miRightButton.Click += delegate {
                    ProcessSaveData();
                };
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            bool currentValue = base.OnOptionsItemSelected(item);

            //Respond to the action bar's Up/Home button
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Activity.OnBackPressed();
            }
            else if (item.GroupId == 1)
            {
                var ItemId = item.ItemId;
            }
            return currentValue;
        }

        public override void OnDetach()
        {
            base.OnDetach();

            // Undoes the custom action bar from OnCreateOptionsMenu and makes the bar visible for
            // the screen underneath.
            Activity.ActionBar.DisplayOptions = savedDisplayOptions;
            Activity.ActionBar.Title = savedActionTitle;
            Activity.ActionBar.Subtitle = savedActionSubtitle;
            Activity.ActionBar.Show();
            HideKeyboard();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Enabling the options menu here is what leads to OnCreateOptionsMenu installing the
            // custom action bar.
            HasOptionsMenu = true;

            if(firstTime)
            {
                firstTime = false;
            }

            // Restores the highlighted row, for example after returning from a child fragment;
            // list is already set because OnCreateView runs before OnResume.
            list.ChoiceMode = ChoiceMode.Single;
            list.RequestFocusFromTouch();
            list.SetSelection(lastRowSelected);
            ScrollToCurrentLocation();
        }

        /// <summary>
        /// Makes sure directions exist, then saves the non-empty stops in row order and reports the
        /// result; if no directions can be obtained, the screen stays open.
        /// </summary>
        void ProcessSaveData()
        {
            // A zero distance means the stops changed since the last calculation, because every
            // edit resets it, so the route is recalculated first.
            if(locationDetailsAdapter.route.DistanceValue  == 0 || string.IsNullOrEmpty(locationDetailsAdapter.route.DirectionsResult))
            {
                CalculateDistance(locationDetailsAdapter.dtModel);
            }
            if( !string.IsNullOrEmpty(locationDetailsAdapter.route.DirectionsResult) )
            {
                string Locations = "";
                for (int i = 0; i < locationDetailsAdapter.maxLocations; i++)
                {
                    if( !string.IsNullOrEmpty(locationDetailsAdapter.dtModel[i]))
                    {
                        // Each stop is wrapped and terminated, so stops "A" and "B" give
                        // "~A~^^~B~^^"; empty rows are skipped.
                        Locations = Locations + "~" + locationDetailsAdapter.dtModel[i] + "~^^";
                    }
                }
                locationDetailsAdapter.route.RouteDescription = routeDescription.Text;
                locationDetailsAdapter.route.DistanceInMetres = Convert.ToInt32(locationDetailsAdapter.route.DistanceValue);

                int RouteID = locationDetailsAdapter.route.SaveRoute(Locations);
                // Only a positive ID counts as saved; otherwise the expense and the caller are
                // left unchanged, but the screen still closes.
                if( RouteID > 0 )
                {
                    EXP.RouteID = RouteID;
                    // Miles depend on the round-trip switch; the same value goes to the expense
                    // and to the caller's column.
                    EXP.CalculatedUnits = locationDetailsAdapter.route.DecimalMiles(roundTrip.Checked) ;
                    selectedValueCallback(ColumnNameChanged, locationDetailsAdapter.route.DecimalMiles(roundTrip.Checked));
                }
                Activity.OnBackPressed();
            }
        }
        
        void HideKeyboard()
        {
            var im = (global::Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
        }

        void ShowKeyboard()
        {
            var im = (global::Android.Views.InputMethods.InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            im.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced, Android.Views.InputMethods.HideSoftInputFlags.None);
        }
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View RootView = inflater.Inflate(Resource.Layout.expense_location_screen, null); // without the null, you get overlapping screen issue
            RootView.SetBackgroundColor(Android.Graphics.Color.White);
            RootView.Click += delegate
            {
                // stop click through from prev view
                return;
            };

            // Locations stays null; the adapter fills its own dtModel from the expense's route.
            string[] Locations = null;

            // The adapter is kept when the view is rebuilt, so returning from a child fragment
            // that replaced this view keeps the edited stops and route.
            if (locationDetailsAdapter == null)
            {
                locationDetailsAdapter = new LocationDetailsAdapter(Activity, Locations, EXP);
            }
            RootView.SystemUiVisibility = StatusBarVisibility.Visible;
            routeDescription = RootView.FindViewById<TextView>(Resource.Id.locationDescription);
            // Shows the saved route description; edits go through the picker below, and an
            // accepted result (confirmation 1) updates both the label and the route.
            routeDescription.Text = locationDetailsAdapter.route.RouteDescription;
            routeDescription.Click += delegate
            {
                if (!GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
                {
                    V4.FragmentTransaction transaction =
                       ObraVexApplication.CurrentActivity.SupportFragmentManager.BeginTransaction();
                    UIFieldPickerFragment o = new UIFieldPickerFragment(routeDescription, "Route Description", "textlength" + string.Format("{0}", 100),
                     routeDescription.Text, delegate(int confirmation, object selection)
                     {
                         if (confirmation == 1)
                         {
                             routeDescription.Text = Convert.ToString(selection);
                             locationDetailsAdapter.route.RouteDescription = routeDescription.Text;
                         }
                     });
                    o.Show(transaction, null);
                }
            };

            distanceButton = RootView.FindViewById<Button>(Resource.Id.distanceButton);
            distanceButton.Click += delegate
            {
                // Recalculates from the stops currently in the rows; the route receives the whole
                // dtModel array, empty rows included.
                CalculateDistance(locationDetailsAdapter.dtModel);
            };
            
            distance = RootView.FindViewById<TextView>(Resource.Id.distance);
            distance.Text = locationDetailsAdapter.route.DistanceText;

            roundTrip = RootView.FindViewById<Switch>(Resource.Id.roundTrip);
            roundTrip.Checked = locationDetailsAdapter.route.RoundTrip;
            roundTrip.Enabled = !GarraLix.Services.Timesheets.CurrentEntryIsReadOnly;
            // Toggling only changes the route's round-trip flag and refreshes the distance text
            // from the route; nothing is saved until Done.
            roundTrip.CheckedChange += delegate(object sender, CompoundButton.CheckedChangeEventArgs e)
            {
                 locationDetailsAdapter.route.RoundTrip = roundTrip.Checked;
                 distance.Text = locationDetailsAdapter.route.DistanceText;
            };

            showMapButton = RootView.FindViewById<Button>(Resource.Id.showMapButton);
            showMapButton.Click += delegate
            {
                // SDK level 21 is Lollipop; earlier versions get a message instead of the map.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                {
                    if(locationDetailsAdapter.route.DistanceValue  == 0 || string.IsNullOrEmpty(locationDetailsAdapter.route.DirectionsResult))
                    {
                        CalculateDistance(locationDetailsAdapter.dtModel);
                    }
                    if( !string.IsNullOrEmpty(locationDetailsAdapter.route.DirectionsResult) )
                    {

                        // Resets the selection to the first row before leaving for the map
                        // activity.
                        lastRowSelected = 0;
                        list.SetSelection(lastRowSelected);

                        Intent intent = new Intent(Activity, typeof(MapViewActivity));
                        // The route reaches MapViewActivity through a static application field
                        // rather than the Intent, so it must be set before StartActivity.
                        ObraVexApplication.mapRoute = locationDetailsAdapter.route;
                        StartActivity(intent);
                    }
                }
                else
                {
                    PELNELINGlobal.InfoMessage("The show maps option is not available for Pre-Lollipop versions");
                }
            };

            findLocationButton = RootView.FindViewById<Button>(Resource.Id.findLocationButton);
            findLocationButton.Click += delegate
            {
                if (!GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
                {
                    if (lastRowSelected >= 0)
                    {
                        // A place may be found for row 0 or for a row whose previous row is
                        // filled, which keeps the stops contiguous with no gaps; unlike a row tap,
                        // this also lets a filled row be replaced.
                        if (lastRowSelected == 0 || (lastRowSelected > 0 && !string.IsNullOrEmpty(locationDetailsAdapter.dtModel[lastRowSelected - 1])))
                        {
                            // The "Place" column name makes ColumnChangeNotification write the
                            // chosen place into the row at lastRowSelected.
                            V4.Fragment mapfindlocationFragment = new MapFindLocationsViewFragment(locationDetailsAdapter.route, new MapFindLocationsViewFragment.NotifyChanges(ColumnChangeNotification), "Place");
                            Activity.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, mapfindlocationFragment).AddToBackStack(null).Commit();
                        }
                    }
                }
            };

            editLocationButton = RootView.FindViewById<Button>(Resource.Id.editLocationButton);
            editLocationButton.Click += delegate
            {
                // Only a filled row has an address to edit; the favourites screen shares this
                // route object.
                if (lastRowSelected >= 0 && !string.IsNullOrEmpty(locationDetailsAdapter.dtModel[lastRowSelected]))
                {
                    V4.Fragment favouritesFragment = new MapFavouritesViewFragment(locationDetailsAdapter.dtModel[lastRowSelected], locationDetailsAdapter.route);
                    Activity.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, favouritesFragment).AddToBackStack(null).Commit();
                }
            };
            
            moveUpButton = RootView.FindViewById<Button>(Resource.Id.moveUpButton);
            moveUpButton.Click += delegate
            {
                if (lastRowSelected >= 0)
                {
                    // Row 0 can't move up and empty rows aren't moved; in either case the current
                    // row is still re-highlighted and scrolled to.
                    if (lastRowSelected > 0 && !string.IsNullOrEmpty(locationDetailsAdapter.dtModel[lastRowSelected]))
                    {
                        // For adjacent rows MoveRow acts as a swap, so [A,B,C] with row 2 selected
                        // becomes [A,C,B] and the selection follows to row 1.
                        locationDetailsAdapter.MoveRow(lastRowSelected, lastRowSelected - 1);
                        lastRowSelected--;
                        locationDetailsAdapter.NotifyDataSetChanged();
                    }
                    list.SetItemChecked(lastRowSelected, true);
                    list.RequestFocusFromTouch();
                    list.SetSelection(lastRowSelected);
                    ScrollToCurrentLocation();
                }
            };

            moveDownButton = RootView.FindViewById<Button>(Resource.Id.moveDownButton);
            moveDownButton.Click += delegate
            {
                if (lastRowSelected < locationDetailsAdapter.maxLocations)
                {
                    // Moving down needs a filled row below, so a stop can't be pushed past the
                    // last filled row into empty space.
                    if (lastRowSelected + 1 < locationDetailsAdapter.maxLocations && !string.IsNullOrEmpty(locationDetailsAdapter.dtModel[lastRowSelected + 1]) )
                    {
                        locationDetailsAdapter.MoveRow(lastRowSelected, lastRowSelected + 1);
                        lastRowSelected++;
                        locationDetailsAdapter.NotifyDataSetChanged();
                    }
                    list.SetItemChecked(lastRowSelected, true);
                    list.RequestFocusFromTouch();
                    list.SetSelection(lastRowSelected);
                    ScrollToCurrentLocation();
                }
            };
            // For read-only entries, moves are blocked by disabling the buttons rather than inside
            // the click handlers.
            moveUpButton.Enabled = !GarraLix.Services.Timesheets.CurrentEntryIsReadOnly;
            moveDownButton.Enabled = !GarraLix.Services.Timesheets.CurrentEntryIsReadOnly;

            // The list is assigned after the button handlers are attached; those handlers use it
            // only when clicked, which happens after this assignment.
            list = RootView.FindViewById<ListView>(Resource.Id.list);
            list.Adapter = locationDetailsAdapter;
            list.ItemClick += OnItemClick;
            list.ItemLongClick += list_ItemLongClick;
            list.FocusChange += List_FocusChange;

  #region Footer for image "on iPhone style"

            try
            {
                RelativeLayout bottomRL = RootView.FindViewById<RelativeLayout>(Resource.Id.rlBottom);
                ImageView imageViewStarFoot = new ImageView(Activity);
                imageViewStarFoot.SetImageResource(Resource.Drawable.starfooter);
                imageViewStarFoot.Visibility = ViewStates.Visible;
                imageViewStarFoot.SetPadding(0, 10, 0, 40); // centralise the image on screen
                // Added as a footer so the image scrolls with the rows; any failure building it is
                // ignored and the list shows without it.
                list.AddFooterView(imageViewStarFoot); // scrolls with list
            }
            catch { }
  #endregion Footer for image

            return RootView;
        }

        /// <summary>
        /// The first focus change after layout is one point where visibleRowCount can be fixed;
        /// ScrollToCurrentLocation does the same if it runs first.
        /// </summary>
        private void List_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (visibleRowCount < 0 && list.LastVisiblePosition >= 0)
            {
                visibleRowCount = list.LastVisiblePosition - list.FirstVisiblePosition - 1; //row 0 based, so last row is count - 1
            }
        }

        public void CalculateDistance(string[] Locations)
        {
            // The route works out the distance from the given stop array, then the label is
            // refreshed from the route's text.
            locationDetailsAdapter.route.CalculateDistance(Locations);
            distance.Text = locationDetailsAdapter.route.DistanceText;
        }
        
        /// <summary>
        /// Picks the row to act on and, for an editable entry, opens the place search when the tap
        /// is on an empty row or repeats a tap on the selected row.
        /// </summary>
        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            DateTime currentTime = DateTime.Now;

            // A tap within 1000 ms of the last accepted one is dropped without updating
            // lastRowSelected.
            if ((currentTime - lastClickTime).TotalMilliseconds < lastClickThreshold)
            {
                return;
            }
            lastClickTime = currentTime;
            // A tap while a row's delete button is showing only hides that button and leaves the
            // selection unchanged.
            if (delete != null && delete.Visibility == ViewStates.Visible)
            {
                delete.Visibility = ViewStates.Gone;
                delete.Focusable = false;
                return;
            }
            if (!GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
            {

                // Example with rows A, B, empty: tapping row 2 opens the search for it; tapping
                // row 1 once only selects it, and a second tap opens the search to replace it;
                // tapping row 3 only selects it, because row 2 is empty.
                if (string.IsNullOrEmpty(locationDetailsAdapter.dtModel[e.Position]) || e.Position == lastRowSelected)
                {
                    if (e.Position == 0 || (e.Position > 0 && !string.IsNullOrEmpty(locationDetailsAdapter.dtModel[e.Position - 1])))
                    {
                        V4.Fragment mapfindlocationFragment = new MapAutocompleteSearchViewFragment(e.Position.ToString(), new MapAutocompleteSearchViewFragment.NotifyChanges(ColumnChangeNotification));
                        Activity.SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, mapfindlocationFragment).AddToBackStack(null).Commit();
                    }
                }
            }
            // Set even when no search opens or the entry is read-only, so the move, find and edit
            // buttons follow the last tap; a search result is later written to this row through
            // ColumnChangeNotification.
            lastRowSelected = e.Position;
        }

        private void ScrollToCurrentLocation()
        { 
            // Example: if rows 0 to 5 are visible, visibleRowCount is 4; selecting row 4 or later
            // scrolls to that row, and an earlier row scrolls the list back to the top.
            if(visibleRowCount < 0 && list.LastVisiblePosition >= 0)
            {
                visibleRowCount = list.LastVisiblePosition - list.FirstVisiblePosition - 1; //row 0 based, so last row is count - 1
            }
            if (visibleRowCount >= 0)
            {
                if(lastRowSelected >= visibleRowCount)
                {
                    list.SmoothScrollToPosition(lastRowSelected);
                }
                else
                {
                    list.SmoothScrollToPosition(0);
                }
            }
        }

        /// <summary>
        /// Shows the long-pressed row's delete button and arms it to remove that row; setting
        /// Handled stops the press from also counting as a tap.
        /// </summary>
        private void list_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            try
            {
                e.Handled = true;
                if (!GarraLix.Services.Timesheets.CurrentEntryIsReadOnly)
                {
                    // The handler is first removed from the previous row's button, so an earlier
                    // press's handler, with the position it captured, can't fire.
                    if (delete != null && deleteHandler != null)
                    {
                        delete.Click -= deleteHandler;
                    }
                    delete = e.View.FindViewById<Button>(Resource.Id.button1);
                    delete.Visibility = ViewStates.Visible;
                    lastRowSelected = e.Position;
                    // Each long press replaces the Click handler on the row's button, and the
                    // handler keeps the position from that press.
                    deleteHandler = (object c, EventArgs n) =>
                    {
                        delete.Visibility = ViewStates.Gone;
                        // Removing a stop shifts every later stop up one and blanks the last slot,
                        // so deleting row 1 from [A,B,C,empty] gives [A,C,empty,empty].
                        locationDetailsAdapter.dtModel[e.Position] = "";
                        for (int i = e.Position; i < (locationDetailsAdapter.maxLocations - 1); i++)
                        {
                            locationDetailsAdapter.dtModel[i] = locationDetailsAdapter.dtModel[i + 1];
                        }
                        locationDetailsAdapter.dtModel[locationDetailsAdapter.maxLocations - 1] = "";
                        locationDetailsAdapter.NotifyDataSetChanged();

                        // If the selected row is now empty, as after deleting the last stop, the
                        // selection steps back to the previous stop.
                        if (string.IsNullOrEmpty(locationDetailsAdapter.dtModel[lastRowSelected]) && lastRowSelected > 0)
                        {
                            lastRowSelected--;
                        }
                        if(lastRowSelected >= 0)
                        {
                            list.SetItemChecked(lastRowSelected, true);
                            list.RequestFocusFromTouch();
                            list.SetSelection(lastRowSelected);
                            ScrollToCurrentLocation();
                        }

                        // The stops changed, so the distance must be recalculated before saving or
                        // showing the map.
                        locationDetailsAdapter.route.DistanceValue = 0;
                    };
                    delete.Click += deleteHandler;
                }
            }
            catch
            {
            }
            list.RequestFocusFromTouch();
        }

        /// <summary>
        /// Callback for child search fragments; only the name "place", compared after lowercasing,
        /// is handled, and any other name is ignored.
        /// </summary>
        public void ColumnChangeNotification(string Name, object Value)
        {
            string columnNameChanged = Name.ToLower();
            switch (columnNameChanged)
            {
                case "place":
                    // Overwrites the selected row, which OnItemClick or the find button set to the
                    // row that opened the search.
                    locationDetailsAdapter.dtModel[lastRowSelected ] = Convert.ToString(Value);
                    locationDetailsAdapter.route.DistanceValue = 0;
                    locationDetailsAdapter.NotifyDataSetChanged();
                    ScrollToCurrentLocation();
                    break;
            }
        }
        
        //------------------------------------------------------------------------------
        // locationDetailsAdapter
        //------------------------------------------------------------------------------
        public class LocationDetailsAdapter : BaseAdapter<string>
        {
            private string[] items;
            private Activity context;
            /// <summary>
            /// Stop addresses by row; an empty string means the row has no stop.
            /// </summary>
            public string[] dtModel = new string[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };//this is the number of rows for the model
            public int maxLocations = 8;
            public MapDetailsView route = null;

            public LocationDetailsAdapter(Activity context, string[] items, PELNELINFxExpense EXP) : base()
            {
                this.context = context;
                this.items = items;
                // The row count comes from the route's location limit and is raised to the saved
                // route's address count when that is larger.
                maxLocations = MapDetailsView.MapAPILocationCount();
                route = new MapDetailsView(EXP.RouteID);

                if (EXP.RouteID > 0)
                {
                    if (route.RouteAddressCount > maxLocations)
                    {
                        maxLocations = route.RouteAddressCount;
                    }
                    // Copies saved addresses until the first empty one, leaving the remaining rows
                    // empty.
                    for (int i = 0; i < maxLocations; i++)
                    {
                        dtModel[i] = route.RouteAddress(i);
                        if (string.IsNullOrEmpty(dtModel[i]))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // A new route starts with the default location in row 0.
                    dtModel[0] = route.GetDefaultLocation();
                }
            }
            public override long GetItemId(int position)
            {
                return position;
            }

            public override string this[int position] { get { return string.Format("This is item {0}", position); } }

            /// <summary>
            /// The list always shows maxLocations rows, empty ones included.
            /// </summary>
            public override int Count { get { return maxLocations; /* number of rows */; } }

            public override View GetView(int position,  View convertView, ViewGroup parent)
            {
                View view = convertView;

                // Recycled row views are reused; only the text is set for each position.
                if (view == null)
                    view = context.LayoutInflater.Inflate(Resource.Layout.travelroute_row, null);

                var Location = view.FindViewById<TextView>(Resource.Id.noteText);
                Location.Text = dtModel[position];

                return view;
            }
            /// <summary>
            /// Moves one stop to another index, shifting the stops in between by one toward the
            /// slot it left.
            /// </summary>
            public void MoveRow(int sourceIndex, int destinationIndex)
            {
                string tempItem = dtModel[sourceIndex];
                int start = sourceIndex;
                int end = destinationIndex;
                if(destinationIndex < sourceIndex)
                {
                    //if new is less, must start replication from previous position
                    for(int index = start ; index > end ; index--)
                    {
                        // Example moving row 3 to row 1 in [A,B,C,D]: D is held, C goes to 3, B
                        // goes to 2, then D lands at 1, giving [A,D,B,C].
                        dtModel[index] = dtModel[index - 1];
                    }
                    dtModel[end] = tempItem;
                }
                else
                {
                    for (int index = start; index < end; index++)
                    {
                        dtModel[index] = dtModel[index + 1];
                    }
                    dtModel[end] = tempItem;
                }

                // Any reorder changes the route, so the distance is cleared to force a
                // recalculation.
                route.DistanceValue = 0;
            }
        }
    }
}
