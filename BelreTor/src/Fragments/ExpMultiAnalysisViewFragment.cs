/*
 * Lets the user choose an expense type by working through five dependent analysis levels, then
 * reports the resolved expense ID back through a callback. The picker view model passed in holds
 * the shared filter state, and the constructor seeds that state from the record's current expense.
 * Each picker change goes through ColumnChangeNotification into SetCurrentLvlID. SetCurrentLvlID
 * updates the filter, re-locks levels through ControlInputOrder, and clears or refreshes the lower
 * rows. The Done button in the custom title bar stays disabled until the levels resolve to an
 * expense ID above zero. OnCreate saves the action bar state and OnDetach restores it.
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
	public class ExpMultiAnalysisViewFragment : Android.Support.V4.App.Fragment
	{
		private ActionBarDisplayOptions savedDisplayOptions;
		private string savedActionTitle;
		private string savedActionSubtitle;
		TextView miBackButton;
		TextView miRightButton;
		/// <summary>
		/// Callback signature used to hand the chosen value back to the caller, keyed by the column
		/// name given to the constructor.
		/// </summary>
		public delegate void NotifyChanges(string name, object value); // delegate
		public NotifyChanges NotifyDataModified;
		string ColumnNameChanged;

		ExpNewEntryView dtModel;
		ExpensePickerView EXPENSES;
		/// <summary>
		/// One picker per analysis level. SetCurrentLvlID and ControlInputOrder refer to them by
		/// number, so all five must exist before any change notification arrives.
		/// </summary>
		myExpenseLevelPicker level1, level2, level3, level4, level5;

		public ExpMultiAnalysisViewFragment (ExpNewEntryView ExpenseRecord, ExpensePickerView Expenses, NotifyChanges callBack, string columnName)
		{
			dtModel = ExpenseRecord;
			EXPENSES = Expenses;
			NotifyDataModified = callBack;
			ColumnNameChanged = columnName;
			// Seeds the shared level filters from the record's current expense before any picker
			// reads them.
			EXPENSES.SetLevelFiltersForExpense(dtModel.EXP.ExpenseID);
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
			// The back button shows the title captured in OnCreate.
			miBackButton.Text = savedActionTitle;
			miBackButton.Click += delegate 
			{
			Activity.OnBackPressed();
			};
			menuActivity.CustomView.FindViewById<TextView> (Resource.Id.titleBarText).Text = "Expense Type";
			miRightButton = menuActivity.CustomView.FindViewById<TextView>(Resource.Id.titleBarButtonRight);
			miRightButton.Text = "Done";
			miRightButton.Click += delegate 
			{
				// Only a resolved expense ID is reported, sent as a string under the column name.
				// The screen closes in either case.
				if (EXPENSES.LevelExpenseID() > 0)
					NotifyDataModified(ColumnNameChanged, Convert.ToString(EXPENSES.LevelExpenseID()));
				Activity.OnBackPressed();
			};
			// Starts disabled. SetCurrentLvlID enables it once the levels resolve to an expense.
			miRightButton.Enabled = false;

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
			HasOptionsMenu = true;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			var linearLayout = inflater.Inflate (Resource.Layout.AddTimeSheetsLayout, null);
			LinearLayout PROPERTIES = linearLayout.FindViewById<LinearLayout> (Resource.Id.myStackProperties);
			int _level = 1;
			// Each picker starts from the record's stored level ID and shows the current title for
			// its level. It reports changes under the name "level{n}id", which
			// ColumnChangeNotification parses back into the level number.
			level1 = new myExpenseLevelPicker("Analysis Level 1", _level, EXPENSES, false);
			level1.SetInitialValue(GetCurrentLvlID(_level));
			level1.Text.Text = EXPENSES.GetLevelTitle(1, -99);
			// The global read-only flag is applied first. ControlInputOrder narrows editing
			// further only when the entry is editable.
			level1.ReadOnly = Timesheets.CurrentEntryIsReadOnly;
			level1.RegisterDataChangeNotification(string.Format("level{0}id", _level), new BaseChangeNotification.NotifyChanges(ColumnChangeNotification));
			PROPERTIES.AddView(level1.pickerView);
			PROPERTIES.AddView(MyUISeparator.Separator());

			_level = 2;
			level2 = new myExpenseLevelPicker("Analysis Level 2", _level, EXPENSES, false);
			level2.SetInitialValue(GetCurrentLvlID(_level));
			level2.Text.Text = EXPENSES.GetLevelTitle(2, -99);
			level2.ReadOnly = Timesheets.CurrentEntryIsReadOnly;
			level2.RegisterDataChangeNotification(string.Format("level{0}id", _level), new BaseChangeNotification.NotifyChanges(ColumnChangeNotification));
			PROPERTIES.AddView(level2.pickerView);
			PROPERTIES.AddView(MyUISeparator.Separator());

			_level = 3;
			level3 = new myExpenseLevelPicker("Analysis Level 3", _level, EXPENSES, false);
			level3.SetInitialValue(GetCurrentLvlID(_level));
			level3.Text.Text = EXPENSES.GetLevelTitle(3, -99);
			level3.ReadOnly = Timesheets.CurrentEntryIsReadOnly;
			level3.RegisterDataChangeNotification(string.Format("level{0}id", _level), new BaseChangeNotification.NotifyChanges(ColumnChangeNotification));
			PROPERTIES.AddView(level3.pickerView);
			PROPERTIES.AddView(MyUISeparator.Separator());

			_level = 4;
			level4 = new myExpenseLevelPicker("Analysis Level 4", _level, EXPENSES, false);
			level4.SetInitialValue(GetCurrentLvlID(_level));
			level4.Text.Text = EXPENSES.GetLevelTitle(4, -99);
			level4.ReadOnly = Timesheets.CurrentEntryIsReadOnly;
			level4.RegisterDataChangeNotification(string.Format("level{0}id", _level), new BaseChangeNotification.NotifyChanges(ColumnChangeNotification));
			PROPERTIES.AddView(level4.pickerView);
			PROPERTIES.AddView(MyUISeparator.Separator());

			_level = 5;
			level5 = new myExpenseLevelPicker("Analysis Level 5", _level, EXPENSES, false);
			level5.SetInitialValue(GetCurrentLvlID(_level));
			level5.Text.Text = EXPENSES.GetLevelTitle(5, -99);
			level5.ReadOnly = Timesheets.CurrentEntryIsReadOnly;
			level5.RegisterDataChangeNotification(string.Format("level{0}id", _level), new BaseChangeNotification.NotifyChanges(ColumnChangeNotification));
			PROPERTIES.AddView(level5.pickerView);
			PROPERTIES.AddView(MyUISeparator.Separator());

			// Locks the levels that cannot be chosen yet, based on the filters seeded in the
			// constructor.
			ControlInputOrder();
			// A record with no expense yet (ID below 1) opens the level 1 picker straight away.
			if (dtModel.EXP.ExpenseID < 1)
				level1.SelectEntry();
			return linearLayout;
		}
		/// <summary>
		/// Returns the record's stored ID as text for levels 1 to 5, and "0" for any other level.
		/// </summary>
		private string GetCurrentLvlID(int level) 
		{
			switch (level)
			{
				case 1:
					return dtModel.EXP.Lvl1ID.ToString();
				case 2:
					return dtModel.EXP.Lvl2ID.ToString();
				case 3:
					return dtModel.EXP.Lvl3ID.ToString();
				case 4:
					return dtModel.EXP.Lvl4ID.ToString();
				case 5:
					return dtModel.EXP.Lvl5ID.ToString();
			}
			return "0";
		}
		/// <summary>
		/// Applies a choice at one level. It updates the shared filter, recomputes which levels are
		/// editable, and blanks the text of every deeper level, since an earlier choice there may
		/// no longer fit. If the filter has not yet resolved to an expense, the next picker opens
		/// so the user continues down the chain. A change at level 5 neither clears nor opens
		/// anything. This method uses miRightButton, which is assigned in OnCreateOptionsMenu.
		/// </summary>
		private void SetCurrentLvlID(int level, int levelID)
		{
			EXPENSES.SetLevelFilters(level, levelID);
			ControlInputOrder();
			switch (level)
			{
				case 1:
					level2.Text.Text = "";
					level3.Text.Text = "";
					level4.Text.Text = "";
					level5.Text.Text = "";
					if (EXPENSES.LevelExpenseID() < 1) level2.SelectEntry();
					break;
				case 2:
					level3.Text.Text = "";
					level4.Text.Text = "";
					level5.Text.Text = "";
					if (EXPENSES.LevelExpenseID() < 1) level3.SelectEntry();
					break;
				case 3:
					level4.Text.Text = "";
					level5.Text.Text = "";
					if (EXPENSES.LevelExpenseID() < 1) level4.SelectEntry();
					break;
				case 4:
					level5.Text.Text = "";
					if (EXPENSES.LevelExpenseID() < 1) level5.SelectEntry();
					break;
				case 5:
					break;
			}
			// When the entry is editable, Done is enabled only if an expense is resolved. Once one
			// is resolved, the titles of the levels below the changed one are refilled from the
			// filter state.
			if (!Timesheets.CurrentEntryIsReadOnly)
			{
				miRightButton.Enabled = EXPENSES.LevelExpenseID() > 0;
				if (EXPENSES.LevelExpenseID() > 0)
				{
					// Walks from the level after the changed one up to 5. For example, a change at
					// level 2 refreshes levels 3, 4 and 5, while a change at level 5 refreshes
					// none. The counter is increased before the checks, so level 1 is never
					// refreshed here.
					while (level < 5)
					{
						level = level + 1;
						if (level == 1)
						{
							level1.Text.Text = EXPENSES.GetLevelTitle(1, -99);
						}
						else if (level == 2)
						{
							level2.Text.Text = EXPENSES.GetLevelTitle(2, -99);
						}
						else if (level == 3)
						{
							level3.Text.Text = EXPENSES.GetLevelTitle(3, -99);
						}
						else if (level == 4)
						{
							level4.Text.Text = EXPENSES.GetLevelTitle(4, -99);
						}
						else if (level == 5)
						{
							level5.Text.Text = EXPENSES.GetLevelTitle(5, -99);
						}
					}
				}
			}
		}
		/// <summary>
		/// Enables levels in order. Every level up to and including the first one with no entered
		/// ID is editable, and the rest are locked. For example, if levels 1 and 2 are entered but
		/// 3 is not, levels 1 to 3 are editable and 4 and 5 are locked. Nothing changes when the
		/// entry is read-only, so the pickers keep the flag set in OnCreateView.
		/// </summary>
		private void ControlInputOrder() 
		{
			if (!Timesheets.CurrentEntryIsReadOnly)
			{
				if (EXPENSES.LevelIDEntered(1) == 0)
				{
					level1.ReadOnly = false;
					level2.ReadOnly = true;
					level3.ReadOnly = true;
					level4.ReadOnly = true;
					level5.ReadOnly = true;
				}
				else if (EXPENSES.LevelIDEntered(2) == 0)
				{
					level1.ReadOnly = false;
					level2.ReadOnly = false;
					level3.ReadOnly = true;
					level4.ReadOnly = true;
					level5.ReadOnly = true;
				}
				else if (EXPENSES.LevelIDEntered(3) == 0)
				{
					level1.ReadOnly = false;
					level2.ReadOnly = false;
					level3.ReadOnly = false;
					level4.ReadOnly = true;
					level5.ReadOnly = true;
				}
				else if (EXPENSES.LevelIDEntered(4) == 0)
				{
					level1.ReadOnly = false;
					level2.ReadOnly = false;
					level3.ReadOnly = false;
					level4.ReadOnly = false;
					level5.ReadOnly = true;
				}
				else
				{
					level1.ReadOnly = false;
					level2.ReadOnly = false;
					level3.ReadOnly = false;
					level4.ReadOnly = false;
					level5.ReadOnly = false;
				}
				// Once an expense is resolved, only level 1 and the levels that already hold an
				// entered ID stay editable. For example, if the expense resolves with levels 3 to
				// 5 empty, levels 3 to 5 are locked.
				if (EXPENSES.LevelExpenseID() > 0)
				{
					level1.ReadOnly = false;
					level2.ReadOnly = true;
					level3.ReadOnly = true;
					level4.ReadOnly = true;
					level5.ReadOnly = true;
					if (EXPENSES.LevelIDEntered(2) > 0) level2.ReadOnly = false;
					if (EXPENSES.LevelIDEntered(3) > 0) level3.ReadOnly = false;
					if (EXPENSES.LevelIDEntered(4) > 0) level4.ReadOnly = false;
					if (EXPENSES.LevelIDEntered(5) > 0) level5.ReadOnly = false;

				}
			}

		}
		/// <summary>
		/// Receives picker changes. Names are compared in lower case, and any other column name is
		/// ignored.
		/// </summary>
		public void ColumnChangeNotification(string Name, Object Value)
		{
			string colname = Name.ToLower();
			// The level number is the sixth character of the name: "level3id" gives Substring(5,
			// 1) = "3". The value is converted to an int and used as the chosen level ID.
			if (colname == "level1id" || colname == "level2id" || colname == "level3id" || colname == "level4id" || colname == "level5id")
				SetCurrentLvlID(Convert.ToInt32(colname.Substring(5, 1)), Convert.ToInt32(Value));

		}

	}
	#pragma warning restore 219
	#pragma warning restore 0219
	#pragma warning restore 0168
}
