/*
 * Provides a full-screen place search that hides the action bar and fills a list from the static
 * MapDetailsView autocomplete API. Typing starts a search once the text reaches
 * MapAPIAutocompleteCount() characters, and submitting always searches and hides the keyboard. The
 * nested adapter stores no rows of its own: it reads the count and the text of each row straight
 * from MapDetailsView. Tapping a result hides the keyboard, passes the result to the callback
 * under the name "Place" and goes back. OnDetach restores the action bar and hides the keyboard,
 * so it needs the search bar that OnCreateView creates.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using SearchView = Android.Widget.SearchView;
using Android.Views;
using Android.Views.InputMethods;
using Android.Graphics;
using GarraLix.ViewModels;
using Android.Support.V4.App;

namespace BelreTor.Fragments
{
	public class MapAutocompleteSearchViewFragment : Android.Support.V4.App.Fragment
	{
		ActionBarDisplayOptions savedDisplayOptions;
		string savedActionTitle;
		string savedActionSubtitle;
		IMenuItem miFastForward;
		TextView miBackButton;
		TextView miRightButton;

		/// <summary>
		/// Holds the latest query, set on every text change and on every search that reaches
		/// MapDetailsView.
		/// </summary>
		string searchbarText = "";
		/// <summary>
		/// Always passed as the first callback argument; nothing changes it.
		/// </summary>
		string columnToChange = "Place";
		private ListView list;
		private SearchView searchBar;
		/// <summary>
		/// Makes the keyboard open only on the first resume, not on later ones.
		/// </summary>
		bool firstTime= true;

		private SearchDetailsAdapter searchDetailsAdapter;
		public Button cancelButton;

		public delegate void NotifyChanges(string name, object value);
		/// <summary>
		/// Called with ("Place", selected result); may be null, in which case a tap only closes the
		/// screen.
		/// </summary>
		public NotifyChanges selectedValueCallback;
		string searchOption;

		/// <summary>
		/// With this constructor, searchOption and the callback stay null.
		/// </summary>
		public MapAutocompleteSearchViewFragment()
		{
		}

		public MapAutocompleteSearchViewFragment(string SearchOption, NotifyChanges callBack)
		{
			// Throws if SearchOption is null.
			searchOption = SearchOption.ToLower();
			selectedValueCallback = callBack;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			savedDisplayOptions = Activity.ActionBar.DisplayOptions;
			savedActionTitle = Activity.ActionBar.Title;
			savedActionSubtitle = Activity.ActionBar.Subtitle;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) {
			// The bar is hidden each time the menu is built; OnDetach shows it again.
			Activity.ActionBar.Hide();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			var handled = base.OnOptionsItemSelected(item);

			// Home goes back, but the value returned is still the base result.
			if (item.ItemId == Android.Resource.Id.Home) {
				Activity.OnBackPressed();
			}
			return handled;
		}

		public override void OnDetach()
		{
			base.OnDetach();

			//restore original action bar layout
			Activity.ActionBar.DisplayOptions = savedDisplayOptions;
			Activity.ActionBar.Title = savedActionTitle;
			Activity.ActionBar.Subtitle = savedActionSubtitle;
			Activity.ActionBar.Show();
			// Uses searchBar, so it needs OnCreateView to have run first.
			HideKeyboard();
		}

		public override void OnResume()
		{
			base.OnResume();
			HasOptionsMenu = true;
			if (firstTime) {
				firstTime = false;
				ShowKeyboard();
			}
		}

		void HideKeyboard()
		{
			var imm = (InputMethodManager)((Context)Activity).GetSystemService(Context.InputMethodService);
			imm.HideSoftInputFromWindow(searchBar.WindowToken, 0);
		}
		void ShowKeyboard()
		{
			// Focus comes first so that the forced keyboard sends its input to the search bar.
			searchBar.RequestFocus();
			var imm = (InputMethodManager)((Context)Activity).GetSystemService(Context.InputMethodService);
			imm.ToggleSoftInput(ShowFlags.Forced, 0);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			View inflatedView = inflater.Inflate(Resource.Layout.searchDetail, null);//null at the end means don't attach to parent
			
			inflatedView.Click += (s,e) => {
				//do nothing, but we need this to effectively kill the bubble down through to the fragment background.
			};
			// Zero clears all system UI visibility flags on this view.
			inflatedView.SystemUiVisibility = 0;

			cancelButton = inflatedView.FindViewById<Button>(Resource.Id.cancelButton);
			cancelButton.Click += (s, e) => {
				HideKeyboard();
				Activity.OnBackPressed();
				};


			list = inflatedView.FindViewById<ListView>(Resource.Id.listViewSearchDetail);
			string[] list_SearchDetailStr = null;
			// Items are null because rows come from MapDetailsView; the adapter's constructor sets
			// AutocompleteCount to 0, so the list starts empty.
			searchDetailsAdapter = new SearchDetailsAdapter(Activity, list_SearchDetailStr);
			list.Adapter = searchDetailsAdapter;
			list.ItemClick += OnItemClick;

			// The footer image is only decoration; any failure is ignored and the list works
			// without it.
			try {
				var headerListTop = inflatedView.FindViewById<RelativeLayout>(Resource.Id.headerListTop);

				var imgView = new ImageView(Activity);
				imgView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
				imgView.SetImageResource(Resource.Drawable.staramp_transp);
				imgView.Visibility = Android.Views.ViewStates.Visible;
				imgView.SetPadding(0, 10, 0, 40);
				list.AddFooterView(imgView);
			}
			catch {

			}



			searchBar = inflatedView.FindViewById<SearchView>(Resource.Id.searchViewSearchDetail);
			// Each keystroke searches with the keyboard kept open.
			searchBar.QueryTextChange += (s, e) => {
				searchbarText = e.NewText;
				e.Handled = true;
				Search(searchbarText, false);
			};

			searchBar.QueryTextSubmit += (s, e) => {
				Search(e.Query, true);//cancelKeyboard = true to cause keyboard to hide on keyboard search
				e.Handled = true;
			};
			searchBar.Click += (s, e) => {
				ShowKeyboard();
			};

			try
			{
				// Looks up the platform's search_plate view by name to whiten its background; if
				// the lookup fails, the default look stays.
				int id = searchBar.Context.Resources.GetIdentifier("android:id/search_plate", null, null);
				searchBar.FindViewById(id).SetBackgroundColor(Color.White);
			}
			catch { }

			return inflatedView;
		}

		/// <summary>
		/// Example: if MapAPIAutocompleteCount() returns 3, typing "ab" only refreshes the list,
		/// "abc" starts AutocompleteSearch, and submitting "ab" searches anyway.
		/// </summary>
		void Search(string searchText, bool cancelKeyboard)
		{
			if (cancelKeyboard)
			{
				HideKeyboard();
			}

			if (cancelKeyboard || searchText.Length >= MapDetailsView.MapAPIAutocompleteCount())
			{
				searchbarText = searchText;
				MapDetailsView.AutocompleteSearch(searchText);
			}

			if (searchDetailsAdapter != null)
			{
				// Makes the list read Count and rows from MapDetailsView again.
				searchDetailsAdapter.NotifyDataSetChanged();
			}
		}

		void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Positions at or past the count are the footer; with 5 results the image sits at
			// position 5 and a tap on it is ignored.
			if (e.Position >= MapDetailsView.AutocompleteCount) {
				return;
			}

			HideKeyboard();

			if (selectedValueCallback != null) {
				selectedValueCallback(columnToChange, MapDetailsView.AutocompleteResult(e.Position));
			}
			Activity.OnBackPressed();
		}

		public class SearchDetailsAdapter : BaseAdapter<string>
		{
			string[] items;
			Activity context;

			public SearchDetailsAdapter(Activity context, string[] items)
			{
				MapDetailsView.AutocompleteCount = 0;
				this.context = context;
				this.items = items;
			}
			public override long GetItemId(int position)
			{
				return position;
			}
			/// <summary>
			/// Returns placeholder text; GetView does not use it and shows AutocompleteResult
			/// instead.
			/// </summary>
			public override string this[int position]
			{
				get { return "This is item " + position; }
			}
			public override int Count
			{
				get
				{
					return MapDetailsView.AutocompleteCount;
				}
			}
			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var view = convertView;
				if (view == null)
				{ // no view to re-use, create new
					view = context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);
				}
				view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = MapDetailsView.AutocompleteResult(position);
				// The two-line platform layout is used with its second line left blank.
				view.FindViewById<TextView>(Android.Resource.Id.Text2).Text = "";
				return view;
			}
		}
	}
}
