/*
 * Shows an expense's gross, tax, net and recapture amounts as read-only rows in a retained support
 * fragment, and replaces the activity's action bar with a custom title bar while the fragment is
 * attached. OnCreate saves the action bar's display options, title and subtitle. OnResume turns
 * the options menu on, so OnCreateOptionsMenu installs the back button and title. OnDetach writes
 * the saved values back. The amounts come from the expense object passed to the constructor, whose
 * string indexer supplies both the row labels and the currency format.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Content.Res;
using System.Net.Mail;
using BelreTor.Helpers;
using GarraLix.ViewModels;
using GarraLix.Services;

namespace BelreTor.Fragments
{
	#pragma warning disable 0168
	#pragma warning disable 0219
	#pragma warning disable 219
	public class CanadianExpRepaidViewFragment : Android.Support.V4.App.Fragment
	{
		/// <summary>
		/// Action bar state captured in OnCreate and restored in OnDetach, so the custom title bar
		/// does not outlive this fragment.
		/// </summary>
		private ActionBarDisplayOptions savedDisplayOptions;
		private string savedActionTitle;
		private string savedActionSubtitle;
		TextView miBackButton;
		TextView miRightButton;
		PELNELINFxExpense EXP;
		public CanadianExpRepaidViewFragment (PELNELINFxExpense expenseObject)
		{
			// Every amount and label shown is read from this object when the view is built.
			EXP = expenseObject;
		}
		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// Retaining the instance keeps the expense from the constructor across configuration
			// changes, because the expense is never written to a bundle.
			RetainInstance = true;
			savedDisplayOptions = Activity.ActionBar.DisplayOptions;
			savedActionTitle = Activity.ActionBar.Title;
			savedActionSubtitle = Activity.ActionBar.Subtitle;
		}
		public override void OnCreateOptionsMenu (IMenu menu, MenuInflater inflater)
		{
			var menuActivity = Activity.ActionBar;
			menuActivity.SetDisplayOptions(ActionBarDisplayOptions.ShowTitle | ActionBarDisplayOptions.ShowCustom,
				ActionBarDisplayOptions.ShowTitle | ActionBarDisplayOptions.ShowCustom);
			menuActivity.SetCustomView(Resource.Layout.TitleBackRight);
			miBackButton = menuActivity.CustomView.FindViewById<TextView>(Resource.Id.titleBarButtonLeft);
			// The back button shows the previous screen's title, captured in OnCreate before this
			// fragment changed the action bar.
			miBackButton.Text = savedActionTitle;
			miBackButton.Click += delegate 
			{
			Activity.OnBackPressed();
			};
			menuActivity.CustomView.FindViewById<TextView> (Resource.Id.titleBarText).Text = "Tax Details";

			// Clearing the menu leaves the custom view as the only content in the action bar.
			menu.Clear ();
		}
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			var result = base.OnOptionsItemSelected (item);

			// Item id 16908332 is handled as back navigation and marked as handled. Group 1 items
			// and all other items only raise an info message.
			if (item.ItemId == 16908332) {
				Activity.OnBackPressed();
				result = true;

			} else if (item.GroupId == 1) {
				switch (item.ItemId) {
				case 1:
					PELNELINGlobal.InfoMessage ("Add selected");
					break;


				}
			} else {
				PELNELINGlobal.InfoMessage (string.Format ("Something else selected ({0})", item.ItemId.ToString()));
			}
			return result;
		}
		public override void OnDetach ()
		{
			base.OnDetach ();

			// Puts back the action bar state saved in OnCreate.
			Activity.ActionBar.DisplayOptions = savedDisplayOptions;
			Activity.ActionBar.Title = savedActionTitle;
			Activity.ActionBar.Subtitle = savedActionSubtitle;
		}

		public override void OnPause ()
		{
			base.OnPause ();
		}
		public override void OnResume ()
		{
			base.OnResume ();
			// Turning the options menu on here is what gets OnCreateOptionsMenu called to install
			// the custom title bar.
			HasOptionsMenu = true;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			// Reuses the timesheet entry layout. Rows are appended to its myStackProperties
			// container in display order.
			var linearLayout = inflater.Inflate (Resource.Layout.AddTimeSheetsLayout, null);
			LinearLayout PROPERTIES = linearLayout.FindViewById<LinearLayout> (Resource.Id.myStackProperties);
			bool isTablet = false;
			try
			{
			// isTablet is false on every path, so the block below is always built.
			isTablet = false;
			}
			catch
			{
			isTablet = false;
			}
			if (!isTablet)
			{
			// The shared static scaling factor is raised to 1.3 before these pickers are created
			// and set back to 1.0 after the last one.
			Timesheets.androidEntryLabelScalingFactor = 1.3f;
			// Labels have their colons removed, so a text such as "Gross:" would become "Gross".
			// Values are formatted with the expense's currency format string.
			myDecimalPicker gross = new myDecimalPicker (EXP["lblGross:"].Replace(":",""));
			gross.Text.Text = string.Format(EXP["formatExpenseCurrencyUsing"], EXP.ExpenseGross);
			// Read-only: this screen only displays amounts and never writes them back to the
			// expense.
			gross.ReadOnly = true;
			PROPERTIES.AddView(gross.pickerView);
			PROPERTIES.AddView(MyUISeparator.Separator());
			myDecimalPicker tax1 = new myDecimalPicker (EXP["lblTax1:"].Replace(":", ""));
			tax1.Text.Text = string.Format(EXP["formatExpenseCurrencyUsing"], EXP.ExpenseTax1);
			tax1.ReadOnly = true;
			PROPERTIES.AddView(tax1.pickerView);
			PROPERTIES.AddView(MyUISeparator.Separator());
			myDecimalPicker net = new myDecimalPicker (EXP["lblNet:"].Replace(":", ""));
			net.Text.Text = string.Format(EXP["formatExpenseCurrencyUsing"], EXP.ExpenseNet);
			net.ReadOnly = true;
			PROPERTIES.AddView(net.pickerView);
			PROPERTIES.AddView(MyUISeparator.Separator());

			myDecimalPicker recapture = new myDecimalPicker (EXP["lblRecapture:"].Replace(":", ""));
			recapture.Text.Text = string.Format(EXP["formatExpenseCurrencyUsing"], EXP.FunctionalRecapture);
			recapture.ReadOnly = true;
			PROPERTIES.AddView(recapture.pickerView);
			PROPERTIES.AddView(MyUISeparator.Separator());

			Timesheets.androidEntryLabelScalingFactor = 1.0f;

			}
			return linearLayout;
		}
	}
	#pragma warning restore 219
	#pragma warning restore 0219
	#pragma warning restore 0168
}
