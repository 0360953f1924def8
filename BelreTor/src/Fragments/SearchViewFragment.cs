/*
 * Runs a client, job or GL-code search against the search view model and lists the results. Two
 * text boxes filter the results, the Local and Server buttons choose where the search runs, and
 * the list shows the result rows plus a trailing "More ..." row while the model has more data.
 * Touching a result imports it through the model and reports its key to the callback under a name
 * that depends on the search type. The fragment then closes through the activity's back handling.
 * The fragment puts its own layout into the action bar when the options menu is created, and on
 * detach it puts back the title, subtitle and display options saved in OnCreate.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using GarraLix.Services;

namespace BelreTor.Fragments
{
    /// <summary>
    /// Client, job or GL-code search, in the local database or on the server. A chosen row is
    /// reported as ("tt_ClientID", key), ("tt_JobID", key) or ("GLCodes", key), then the fragment
    /// closes through the host's back handling.
    /// </summary>
    public class SearchViewFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Receives the field name and the key returned by ImportSelectedItem. The callback may be
        /// null, and then choosing a row only closes the fragment.
        /// </summary>
        public delegate void NotifyChanges(string name, object value);
        public NotifyChanges NotifyDataModified;

        /// <summary>
        /// Action bar state is captured in OnCreate and restored in OnDetach, because
        /// OnCreateOptionsMenu replaces it with a custom layout.
        /// </summary>
        ActionBarDisplayOptions savedDisplayOptions;
        string savedActionTitle;
        string savedActionSubtitle;
        TextView miBackButton;

        /// <summary>
        /// Used only for the action bar title; the search branches on dtModel.SearchType instead.
        /// </summary>
        string searchOption;
        /// <summary>
        /// Never null after construction, so it can be passed straight into GetFirstSet as a filter
        /// argument.
        /// </summary>
        string filterID;
        GarraLix.ViewModels.SearchView dtModel;
        SearchViewAdapter searchAdapter;
        EditText nameText;
        EditText refText;
        Button localButton;
        Button serverButton;

        /// <summary>
        /// searchOption is "Clients", "Jobs" or "GLCodes". FilterID is the client a job search is
        /// kept to, or the job whose GL codes are searched.
        /// </summary>
        public SearchViewFragment(string SearchOption, NotifyChanges callBack, string FilterID)
        {
            searchOption = SearchOption;
            NotifyDataModified = callBack;
            filterID = FilterID ?? "";
            // The model is built before any view exists, and OnCreateView hands this same instance
            // to the adapter, so both always read the same results.
            dtModel = new GarraLix.ViewModels.SearchView(SearchOption);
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
            // The mask is the same flag as the value, so only ShowCustom is turned on and the
            // other display options keep their current state.
            actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            actionBar.SetCustomView(Resource.Layout.actionbar_table);

            // Each call to OnCreateOptionsMenu adds another Click handler to the custom view's
            // back button. Every handler only calls the activity's back handling, which closes
            // this fragment.
            miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.miBackButton);
            miBackButton.Text = "Cancel";
            miBackButton.Click += (sender, args) =>
            {
                Activity.OnBackPressed();
            };
            actionBar.CustomView.FindViewById<TextView>(Resource.Id.miTitle).Text = string.Format("Search {0}", searchOption);
            // The right-hand button is blanked and gets no handler, so it offers no action on this
            // screen.
            actionBar.CustomView.FindViewById<TextView>(Resource.Id.miRightButton).Text = "";

            // Clearing the menu removes items added by the host or other fragments, leaving only
            // the custom bar.
            menu.Clear();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Setting this makes the framework call OnCreateOptionsMenu, which installs the custom
            // bar. OnCreate has already saved the original bar by this point.
            HasOptionsMenu = true;
        }

        public override void OnDetach()
        {
            base.OnDetach();

            //restore original action bar layout
            Activity.ActionBar.DisplayOptions = savedDisplayOptions;
            Activity.ActionBar.Title = savedActionTitle;
            Activity.ActionBar.Subtitle = savedActionSubtitle;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View searchView = inflater.Inflate(Resource.Layout.SearchView, null);

            nameText = searchView.FindViewById<EditText>(Resource.Id.searchBar);
            refText = searchView.FindViewById<EditText>(Resource.Id.searchBar2);
            searchView.FindViewById<Button>(Resource.Id.btnSearch).Click += delegate { Search(); };

            // Server searches need a connection; off line the local database is searched.
            localButton = searchView.FindViewById<Button>(Resource.Id.LocalButton);
            localButton.Click += delegate { SetSearchSource(0); };
            serverButton = searchView.FindViewById<Button>(Resource.Id.ServerButton);
            serverButton.Click += delegate { SetSearchSource(1); };

            ListView list = searchView.FindViewById<ListView>(Resource.Id.SearchListview);
            // The adapter holds the same model object, so after Search or GetNextSet a call to
            // NotifyDataSetChanged is all the list needs to redraw.
            searchAdapter = new SearchViewAdapter(Activity, dtModel);
            list.Adapter = searchAdapter;
            list.ItemClick += OnItemClick;

            // The first source follows the user's connection state. SetSearchSource also runs the
            // first search with whatever the boxes hold.
            SetSearchSource(Timesheets.CurrentUser.ConnectedOnline ? 1 : 0);

            return searchView;
        }

        void SetSearchSource(int source)
        {
            // The button for the source in use is disabled, so only the other button is clickable.
            // For example, source 1 (server) leaves Local enabled and Server disabled.
            dtModel.SearchSource = source;
            localButton.Enabled = (source != 0);
            serverButton.Enabled = (source == 0);
            // Switching source reruns the search at once with the current box contents.
            Search();
        }

        /// <summary>
        /// The name box filters client names, job names or GL-code descriptions; the reference box
        /// filters client references, job references or GL codes.
        /// </summary>
        void Search()
        {
            // Null text becomes an empty string, so the model always receives strings.
            string name = nameText.Text ?? "";
            string reference = refText.Text ?? "";

            // GetFirstSet takes positional filters, and their order differs by type: clients take
            // (name, empty, reference), jobs take (client filter, name, reference) and GL codes
            // take (name, job filter, reference). Any other type leaves the model unchanged, but
            // the list is still refreshed.
            switch (dtModel.SearchType)
            {
                case "clients":
                    dtModel.GetFirstSet(name, "", reference);
                    break;
                case "jobs":
                    dtModel.GetFirstSet(filterID, name, reference);
                    break;
                case "glcodes":
                    dtModel.GetFirstSet(name, filterID, reference);
                    break;
            }
            searchAdapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// The row after the results, shown while the server has more, fetches the next page.
        /// </summary>
        void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // A position at or past the model's Count can only be the extra "More ..." row. For
            // example, with 20 results and more data waiting, the list has 21 rows, and touching
            // position 20 loads the next page instead of selecting a row.
            if (e.Position >= dtModel.Count)
            {
                dtModel.GetNextSet();
                searchAdapter.NotifyDataSetChanged();
                return;
            }

            // The row is imported before the callback runs, and the key returned by the import is
            // what gets reported.
            object key = dtModel.ImportSelectedItem(e.Position);
            if (NotifyDataModified != null)
            {
                switch (dtModel.SearchType)
                {
                    case "clients":
                        NotifyDataModified("tt_ClientID", key);
                        break;
                    case "jobs":
                        NotifyDataModified("tt_JobID", key);
                        break;
                    case "glcodes":
                        NotifyDataModified("GLCodes", key);
                        break;
                }
            }
            // Closes the fragment even when there is no callback or the type matched no case.
            Activity.OnBackPressed();
        }

        /// <summary>
        /// Rows show the name over the reference.
        /// </summary>
        public class SearchViewAdapter : BaseAdapter<string>
        {
            public GarraLix.ViewModels.SearchView dtModel;
            Activity context;

            public SearchViewAdapter(Activity context, GarraLix.ViewModels.SearchView DtModel) : base()
            {
                this.context = context;
                dtModel = DtModel;
            }

            public override long GetItemId(int position)
            {
                // The position doubles as the id, so ids change whenever a new result set is
                // loaded.
                return position;
            }

            public override string this[int position]
            {
                get { return Convert.ToString(dtModel.GetSearchName(position)); }
            }

            /// <summary>
            /// One extra row is counted while MoreSearchData is set; that row becomes "More ..." in
            /// GetView.
            /// </summary>
            public override int Count
            {
                get { return dtModel.Count + (dtModel.MoreSearchData ? 1 : 0); }
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View view = convertView;
                if (view == null) // otherwise re-use an existing
                    view = context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem2, null);

                // Rows below the model's Count show a result, and the row past them is the "More
                // ..." row. Both texts are set in each branch because a recycled view still holds
                // the text of its last row.
                if (position < dtModel.Count)
                {
                    view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = Convert.ToString(dtModel.GetSearchName(position));
                    view.FindViewById<TextView>(global::Android.Resource.Id.Text2).Text = Convert.ToString(dtModel.GetSearchRef(position));
                }
                else
                {
                    view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = "More ...";
                    view.FindViewById<TextView>(global::Android.Resource.Id.Text2).Text = "";
                }

                return view;
            }
        }
    }
}
