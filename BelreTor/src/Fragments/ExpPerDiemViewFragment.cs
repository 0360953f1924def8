/*
 * Shows up to ten per-diem options of an expense as switches with their amounts, plus a running
 * total row. On Done it writes the chosen option IDs back to the expense and reports the new total
 * through a callback. The selection is held in two fields: a comma-separated ID list and its split
 * form. The constructor parses the expense's stored list, OnCreateView checks the matching
 * switches, and PerDiemTotal rebuilds both fields from the switches whenever it runs. The action
 * bar state is saved in OnCreate and restored in OnDetach.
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
	public class ExpPerDiemViewFragment : Android.Support.V4.App.Fragment
	{
		private ActionBarDisplayOptions savedDisplayOptions;
		private string savedActionTitle;
		private string savedActionSubtitle;
		TextView miBackButton;
		TextView miRightButton;
		PELNELINFxExpense EXP;
		/// <summary>
		/// Has ten slots. OnCreateView caps rowCount to match, and PerDiemTotal reads the first
		/// rowCount slots, so the view must be built before a total is computed.
		/// </summary>
		MyUICheckBox[] perDiemSwitch;
		int rowCount;
		/// <summary>
		/// Comma-separated per-diem IDs of the checked rows, such as "4,7". PerDiemTotal rebuilds
		/// it, and Done copies it to the expense.
		/// </summary>
		string newPerDiemIDList;
		string[] currentPerDiemSelections;
		public delegate void NotifyChanges(string name, object value); // delegate
		public NotifyChanges NotifyDataModified;
		string ColumnNameChanged;
		MyUICheckBox total;
		public ExpPerDiemViewFragment (PELNELINFxExpense expenseObject, NotifyChanges callBack, string columnName)
		{
			perDiemSwitch = new MyUICheckBox[10];
			NotifyDataModified = callBack;
			ColumnNameChanged = columnName;
			EXP = expenseObject;
			rowCount = EXP.PerDiemOPtionsCount();
			newPerDiemIDList = EXP.PerDiemIDList;
			// An empty stored list splits into a single empty entry, which the matching loop skips
			// because it fails to convert.
			currentPerDiemSelections = newPerDiemIDList.Split(",".ToCharArray());
		}
		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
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
			miBackButton.Text = savedActionTitle;
			miBackButton.Click += delegate 
			{
			Activity.OnBackPressed();
			};
			menuActivity.CustomView.FindViewById<TextView> (Resource.Id.titleBarText).Text = "Tax Details";
			miRightButton = menuActivity.CustomView.FindViewById<TextView>(Resource.Id.titleBarButtonRight);
			miRightButton.Text = "Done";
			miRightButton.Click += delegate 
			{
				// Computing the total also refreshes newPerDiemIDList, so the list written next
				// matches the switches. The list is written to the expense even when the entry is
				// read-only, but the callback fires only for editable entries.
				decimal newTotal = PerDiemTotal();	
				EXP.PerDiemIDList = newPerDiemIDList;	
				if (!Timesheets.CurrentEntryIsReadOnly)
				{
					NotifyDataModified(ColumnNameChanged, newTotal);
				}
				Activity.OnBackPressed();
			};

			menu.Clear ();
		}
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			var result = base.OnOptionsItemSelected (item);

			// Item id 16908332 is handled as back navigation. Every other item only raises an info
			// message.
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
			HasOptionsMenu = true;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			var linearLayout = inflater.Inflate (Resource.Layout.AddTimeSheetsLayout, null);
			LinearLayout PROPERTIES = linearLayout.FindViewById<LinearLayout> (Resource.Id.myStackProperties);

			Timesheets.androidEntryLabelScalingFactor = 1.0f;
			int i = 0;
			// Options beyond the tenth are not shown, because perDiemSwitch has ten slots.
			if (rowCount > 10) rowCount = 10;
			for (i = 0; i < rowCount; i++)
			{
				perDiemSwitch[i] = new MyUICheckBox(EXP.PD_LabelText(i), string.Format(EXP["formatExpenseCurrencyUsing"], EXP.PD_Value(i)), false);

				// A row is checked when any stored ID equals its per-diem ID. Entries that do not
				// parse as integers throw and are skipped.
				for (int l = 0; l < currentPerDiemSelections.Length; l++)
				{
					try
					{
						if (Convert.ToInt32(currentPerDiemSelections[l]) == EXP.PD_PerDiemID(i))
						{
							perDiemSwitch[i].Switch.Checked = true;
							break;
						}
					}
					catch
					{
					}
				}
				// Each toggle recomputes the total row. total is assigned after this loop, before
				// the user can toggle anything.
				perDiemSwitch[i].Switch.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e) 
				{
					total.Total = string.Format(EXP["formatExpenseCurrencyUsing"], PerDiemTotal());
				};
				// Switches are locked when the entry is read-only.
				perDiemSwitch[i].Switch.Enabled = !Timesheets.CurrentEntryIsReadOnly;
				PROPERTIES.AddView(perDiemSwitch[i].SwitchView);
				PROPERTIES.AddView(MyUISeparator.Separator());
			}
			total = new MyUICheckBox("Total", string.Format(EXP["formatExpenseCurrencyUsing"], PerDiemTotal()), false);
			total.Total = string.Format(EXP["formatExpenseCurrencyUsing"], PerDiemTotal());
			// The total row reuses the checkbox layout with its switch hidden, showing only the
			// label and the amount.
			total.HideSwitch();
			PROPERTIES.AddView(total.SwitchView);
			PROPERTIES.AddView(MyUISeparator.Separator());

			return linearLayout;
		}
		/// <summary>
		/// Sums the values of the checked rows and, as a side effect, rebuilds the ID list in row
		/// order. For example, checked rows with IDs 4 and 7 and values 10.00 and 5.50 give "4,7"
		/// and 15.50. The split form is refreshed too, so it always mirrors the last computed list.
		/// </summary>
		private decimal PerDiemTotal()
		{
			int i = 0;
			decimal PerDiemTotal = 0;
			newPerDiemIDList = "";
			for (i = 0; i < rowCount; i++)
			{
				if (perDiemSwitch[i].On)
				{
					try
					{
						if (newPerDiemIDList.Length > 0)
						{
							newPerDiemIDList = newPerDiemIDList + ",";
						}
						newPerDiemIDList = newPerDiemIDList + EXP.PD_PerDiemID(i);
						PerDiemTotal = PerDiemTotal + EXP.PD_Value(i);
					}
					catch
					{
					}
				}
			}
			currentPerDiemSelections = newPerDiemIDList.Split(",".ToCharArray());
			return PerDiemTotal;
		}
	}
	#pragma warning restore 219
	#pragma warning restore 0219
	#pragma warning restore 0168
}
