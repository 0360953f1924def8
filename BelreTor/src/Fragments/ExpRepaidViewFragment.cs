/*
 * Shows one expense as a read-only screen and takes over the host activity's action bar while it
 * is attached. OnCreate saves the action bar's options, title and subtitle. OnCreateOptionsMenu,
 * which runs once OnResume turns on the options menu, replaces the bar with a custom header whose
 * left button shows the saved title and acts as back. OnCreateView fills a layout with labelled
 * rows read from the expense object. OnDetach writes the saved action bar state back.
 */
namespace BelreTor.Fragments
{
    using Android.App;
    using Android.OS;
    using Android.Support.V4.App;
    using Android.Views;
    using Android.Widget;
	using GarraLix.Services;
	using System;
	using BelreTor.Helpers;

	public class ExpRepaidViewFragment : Android.Support.V4.App.Fragment
    {
		/// <summary>
		/// Captured in OnCreate before the custom header changes the bar, and written back in
		/// OnDetach.
		/// </summary>
		ActionBarDisplayOptions savedDisplayOptions;
		string savedActionTitle;
		string savedActionSubtitle;
		TextView miBackButton;
		TextView miRightButton;
		/// <summary>
		/// Only set through the constructor; its string indexer supplies labels and format strings
		/// by key, and its properties supply the amounts.
		/// </summary>
		PELNELINFxExpense EXP;

		public ExpRepaidViewFragment(PELNELINFxExpense expenseObject)
		{
			EXP = expenseObject;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{

			base.OnCreate(savedInstanceState);
			// Keeps this instance, and so EXP, across configuration changes, since EXP is only
			// ever passed in through the constructor.
			RetainInstance = true;
			savedDisplayOptions = Activity.ActionBar.DisplayOptions;
			savedActionTitle = Activity.ActionBar.Title;
			savedActionSubtitle = Activity.ActionBar.Subtitle;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			var actionBar = Activity.ActionBar;
			// The second argument is a mask, so only the ShowCustom flag is turned on and the
			// other display flags are left as they were.
			actionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			actionBar.SetCustomView(Resource.Layout.HeaderTitles);//custom ListView header

			miBackButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.LeftButton);
			// The saved title is the previous screen's title, so the back button is labelled with
			// where it returns to.
			miBackButton.Text = savedActionTitle;
			miBackButton.Click += (c, e) => {
				Activity.OnBackPressed();
			};


			miRightButton = actionBar.CustomView.FindViewById<TextView>(Resource.Id.RightButton);
			miRightButton.Text = "Repaid";
			// Clearing the menu leaves only the custom header buttons in the bar.
			menu.Clear();

		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			var handled = base.OnOptionsItemSelected(item);
			if (item.ItemId == Android.Resource.Id.Home)
			{
				Activity.OnBackPressed();
				handled = true;
			}
			else
			{//NEW (generic)
				// Group 1, item 1 shows a message; other ids in group 1 do nothing; any other
				// group reports its item id.
				switch (item.GroupId)
				{
					case 1:
						switch (item.ItemId)
						{
							case 1:
								//add 
								PELNELINGlobal.InfoMessage("Add selected");
								break;
						}
						break;

					default:
						PELNELINGlobal.InfoMessage(string.Format("Something else selected ({0})", item.ItemId.ToString()));
						break;
				}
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
		}

		public override void OnPause()
		{
			base.OnPause();
		}
		public override void OnResume()
		{
			base.OnResume();
			// Turning on the options menu here is what gets OnCreateOptionsMenu called, which
			// installs the custom header.
			HasOptionsMenu = true;
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			// Rows are appended in order to linearLayout1 inside this layout.
			View inflatedView = inflater.Inflate(Resource.Layout.FXExpense_View, null);
			LinearLayout viewLayout = inflatedView.FindViewById<LinearLayout>(Resource.Id.linearLayout1);

			myDecimalPicker clientCtrl;

			// Each row repeats one pattern: a read-only picker labelled from EXP, its text
			// formatted with a format string from EXP, then a separator; clientCtrl is reused for
			// every row.
			clientCtrl = new myDecimalPicker(EXP["lblExpense:"]);
			clientCtrl.Text.Text = string.Format(EXP["formatExpenseCurrencyUsing"], EXP.ExpenseAmount);
			clientCtrl.ReadOnly = true;
			viewLayout.AddView(clientCtrl.pickerView);
			viewLayout.AddView(MyUISeparator.Separator());

			clientCtrl = new myDecimalPicker(EXP["lblRepaid:"]);
			// The repaid row uses the home-currency format with CurrencyAmount, while the other
			// rows use the expense-currency format.
			clientCtrl.Text.Text = string.Format(EXP["formatHomeCurrencyUsing"], EXP.CurrencyAmount) ;
			clientCtrl.ReadOnly = true;
			viewLayout.AddView(clientCtrl.pickerView);
			viewLayout.AddView(MyUISeparator.Separator());

			bool noGrossAmountControl = false;
			// If any of the three lookups or conversions throws, the flag is reset to false, so
			// the gross, tax and net rows are shown even when HideNTG alone was true.
			try
			{
				noGrossAmountControl = Convert.ToBoolean(Timesheets.SystemDetails("HideNTG"));
				Convert.ToBoolean(Timesheets.SystemDetails("MultiSalesTax"));
				Convert.ToBoolean(Timesheets.SystemDetails("NoEditVat"));
			}
			catch { noGrossAmountControl = false; }

			if (!noGrossAmountControl)
			{
				clientCtrl = new myDecimalPicker(EXP["lblGross:"]);
				clientCtrl.Text.Text = string.Format(EXP["formatExpenseCurrencyUsing"],EXP.GrossAmount);
				clientCtrl.ReadOnly = true;
				viewLayout.AddView(clientCtrl.pickerView);
				viewLayout.AddView(MyUISeparator.Separator());

				clientCtrl = new myDecimalPicker(EXP["lblTax1:"]);
				clientCtrl.Text.Text = string.Format(EXP["formatExpenseCurrencyUsing"], EXP.Tax1);
				clientCtrl.ReadOnly = true;
				viewLayout.AddView(clientCtrl.pickerView);
				viewLayout.AddView(MyUISeparator.Separator());

				// The second tax row appears only when its label is not a single space and the
				// expense reports IsCanadianTax.
				if (EXP["lblTax2:"] != " " && EXP.IsCanadianTax)
				{
					clientCtrl = new myDecimalPicker(EXP["lblTax2:"]);
					clientCtrl.Text.Text = string.Format(EXP["formatExpenseCurrencyUsing"], EXP.Tax2);
					clientCtrl.ReadOnly = true;
					viewLayout.AddView(clientCtrl.pickerView);
					viewLayout.AddView(MyUISeparator.Separator());
				}

				clientCtrl = new myDecimalPicker(EXP["lblNet:"]);
				clientCtrl.Text.Text = string.Format(EXP["formatExpenseCurrencyUsing"], EXP.NetAmount);
				clientCtrl.ReadOnly = true;
				viewLayout.AddView(clientCtrl.pickerView);
				viewLayout.AddView(MyUISeparator.Separator());
			}

			return inflatedView;
		}

	}

}
