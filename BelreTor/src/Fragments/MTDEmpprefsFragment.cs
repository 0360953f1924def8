/*
 * Shows the preferences that CurrentUser returns as an editable list and writes each change
 * straight back through CurrentUser. A builder method reads a comma-separated list of ids and
 * fetches a '~'-separated record for each one. It turns each record into a dialog element chosen
 * by the record's editor type: radio choices, a checkbox, a numeric or text entry, or a time
 * picker. The element tree is wrapped in a DialogAdapter kept in da and is either shown in a
 * ListView (lv) or unrolled into a ScrollView. OnCreate saves the ActionBar state that
 * OnCreateOptionsMenu replaces, and OnDetach puts it back. Choice and time edits call
 * RefreshFragment, which detaches and reattaches the fragment so its view is rebuilt from the
 * stored values.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using GarraLix.Services;
using Android.Support.V4.View;
using Android.Graphics.Drawables;
using BelreTor.Helpers;

using Android.Dialog;
using System;
using System.Linq;
using static GarraLix.Services.Timesheets;


namespace BelreTor.Fragments
{   
    public class MTDEmpprefsFragment : Android.Support.V4.App.Fragment
    {
        #region Private Members
        // These will be used to hold the original state of the ActionBar.
        private ActionBarDisplayOptions savedDisplayOptions;
        private string savedActionTitle;
        private string savedActionSubtitle;
		private IMenuItem miFastForward;
		/// <summary>
		/// Looked up again in the custom ActionBar view each time the options menu is created, so
		/// it always refers to the current custom view.
		/// </summary>
		private TextView miBackButton;
		private TextView miRightButton;
        /// <summary>
        /// Adapter over the element tree made by a builder method. StdOnCreateView and
        /// PasswordOnCreateView read it right after calling the builder, so it is replaced on every
        /// view creation.
        /// </summary>
        private DialogAdapter da;
        /// <summary>
        /// Assigned only when a builder runs with std true; the adapter is then given this list as
        /// its host.
        /// </summary>
        private ListView lv;
        #endregion

        #region Life Cycle 

        /// <summary>
        /// Parameterless callback shape. MyTimeElement declares its own delegate of the same shape,
        /// and the fragment passes RefreshFragment to it.
        /// </summary>
        public delegate void NotifyRefresh();
        public NotifyRefresh DoARefresh;

        #region Life Cycle

        /// <summary>
        /// Runs before OnCreateOptionsMenu alters the bar, so the values saved here are the host
        /// activity's own settings and OnDetach can restore them.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var actionBar = ((Activity)Activity).ActionBar;

            // Save the original state of the ActionBar
            savedDisplayOptions = actionBar.DisplayOptions;
            savedActionTitle = actionBar.Title;
            savedActionSubtitle = actionBar.Subtitle;
        }


        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {


            var actionbar = ((Activity)Activity).ActionBar;
            // The second argument is a mask: only the ShowCustom bit is changed, so ShowHome in
            // the first argument has no effect and the other display flags keep their current
            // values.
            actionbar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome, ActionBarDisplayOptions.ShowCustom);
            actionbar.SetCustomView(Resource.Layout.SetTimesheetControlItems);

            miBackButton = actionbar.CustomView.FindViewById<TextView>(Resource.Id.miBackButton);
            // The custom view's left button acts as a back press, which is the same action the
            // Home item takes in OnOptionsItemSelected.
            miBackButton.Text = "Home";
            miBackButton.Click += (c, e) => { ((Activity)Activity).OnBackPressed(); };

            TextView tvTitle = actionbar.CustomView.FindViewById<TextView>(Resource.Id.miCenterTitle);
			tvTitle.Text = "Preferences";

			// Passing null asks for the theme's default up indicator. Any exception is ignored so
			// that the rest of the bar setup stands.
			try
			{
				actionbar.SetHomeAsUpIndicator(null);
			}
			catch(Exception)
			{
			}       
        }

         
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The base result is taken first and returned unchanged, whichever branch below runs.
            bool result = base.OnOptionsItemSelected(item);
            if (item.ItemId == Android.Resource.Id.Home)
                ((Activity)Activity).OnBackPressed();
            else {
                // Group 1 is treated as the add group, and only item id 1 in it gets a response;
                // other ids in that group do nothing.
                if (item.GroupId == 1) { //Add Group
                    switch (item.ItemId) {
                        case 1: //ADD
                            PELNELINGlobal.InfoMessage("Add selected");
                            break;
                    }
                } else {
                    // Every item that is neither Home nor in group 1 just reports its id; for
                    // example, item 5 shows a message ending in "(5)".
                    PELNELINGlobal.InfoMessage(string.Format("Something elsee selected ({0})", item.ItemId.ToString()));
                }
            }
            return result;            
        }
        

        /// <summary>
        /// Resetting DisplayOptions to the saved value removes the ShowCustom bit set in
        /// OnCreateOptionsMenu if the host did not have it, which hides the custom title and Home
        /// button.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();
            // Clear what we stored
            var actionBar = ((Activity)Activity).ActionBar;
            actionBar.DisplayOptions = savedDisplayOptions;
            actionBar.Title = savedActionTitle;
            actionBar.Subtitle = savedActionSubtitle;
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Set on every resume. This flag is what makes the host call OnCreateOptionsMenu and
            // install the custom bar.
            HasOptionsMenu = true;
        }
        #endregion

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The standard path is a ListView backed by the adapter. PasswordOnCreateView instead
            // lays out every row at once.
            return StdOnCreateView(inflater, container, savedInstanceState);

        }

        /// <summary>
        /// Builds the same rows without a ListView. It asks the adapter for each row view and
        /// stacks the rows in a vertical layout inside a ScrollView, so all rows exist at once.
        /// </summary>
        public View PasswordOnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {           

            var sv = new ScrollView(Activity);
            sv.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            var ll = new LinearLayout(Activity);
            ll.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            ll.Orientation = Orientation.Vertical;

            // Passing false makes the builder create an adapter with no host list and leaves lv
            // untouched.
            NewestCreateMTDView(false);

           
            var count = da.Count;            
            for (var i = 0; i < count; i++)
            {
                // A null convertView makes the adapter create a new view for every row. The layout
                // is passed as the parent, and rows that come back null are skipped.
                var item = da.GetView(i, null, ll);
                if (item != null)
                {
                    ll.AddView(item);
                }
            }
            

            sv.AddView(ll);
            return sv;
        }

        // This is the normal view creation...
        public View StdOnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var ll = new LinearLayout(Activity);
            ll.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            ll.Orientation = Orientation.Vertical;

            // Fills lv and da before lv is added below.
            NewestCreateMTDView(true);

            ll.AddView(lv); 
            return ll;     
        }
        
        /// <summary>
        /// Single pass over the preference list in list order, putting every supported record into
        /// one "Preferences" section. A record splits on '~' into fields. Field 0 is the number
        /// passed to the setters, field 1 is the editor type, and field 2 is the option count.
        /// Field 3 holds the options joined by '^', field 4 is the current value and field 5 is the
        /// caption. The std flag picks whether the adapter is bound to a new ListView.
        /// </summary>
        private void NewestCreateMTDView(bool std)
        {
            Section sect = new Section("Preferences");

            // Example: "3,x,7" gives the entries "3", "x" and "7".
            string[] prefsList = CurrentUser.GetPreferenceList().Split(new char[] { ',' });
            int i = 0;
            // Split always returns at least one element, so this holds even for an empty list
            // string. That empty string becomes one entry that fails conversion and is skipped,
            // leaving an empty section.
            if (prefsList.Length > 0)
            {

                var root = new RootElement("Preferences");
                root.Add(sect);

                foreach (string id in prefsList)
                {
                    i = 0;
                    // Any entry that fails to convert becomes 0. Together with the check below,
                    // this skips "x" from the example and any id below 1.
                    try { i = Convert.ToInt32(id); } catch { i = 0; }
                    if (i >= 1)
                    {
                        // prefs is declared inside the loop, so each change handler below captures
                        // its own record and its own options array.
                        string[] prefs = CurrentUser.GetPreferenceItem(i).Split(new char[] { '~' });

                        // Matching on the upper-cased type ignores case. A type not listed adds no
                        // element for that id.
                        switch (prefs[1].ToUpper())
                        {
                            case "ULTRACOMBO":

                                int currentSelection = 0;
                                string[] options = prefs[3].Split(new char[] { '^' });
                                // Finds the index of the option whose text equals the description
                                // of the stored value. Example: options "Low^High", count 2,
                                // description "High" stops the loop at 1. If no option matches,
                                // the loop ends with currentSelection equal to the count. An index
                                // or conversion exception resets the selection to 0.
                                try
                                {
                                    if (Convert.ToInt32(prefs[2]) > 0)
                                    {
                                        string opt = CurrentUser.GetOptionDesc(Convert.ToInt32(prefs[0]), prefs[4]);

                                        for (currentSelection = 0; (currentSelection < Convert.ToInt32(prefs[2])); currentSelection++)
                                        {
                                            if (opt == options[currentSelection])
                                                break;
                                        }
                                    }
                                }
                                catch
                                {
                                    currentSelection = 0;
                                }

                                var array = new ViewElement(Android.Resource.Layout.SimpleListItem1);
                                // The radio group starts with the index found above selected.
                                RadioGroup optionsGrp = new RadioGroup(currentSelection);
                                RootElement optionsRoot = new RootElement(prefs[5], optionsGrp)
                                {
                                    new Section("")
                                    {
                                        from n in options
                                            select (Element)
                                                (new RadioElement(n))
                                    }
                                };
                                var re = optionsRoot;
                                // Each choice stores the chosen option's text (not its index)
                                // through SetPreferenceOption. It then rebuilds the fragment so
                                // the row shows the new value read back from CurrentUser.
                                re.RadioSelectionChanged += (c, e) =>
                                {
                                    currentSelection = re.RadioSelected;
                                    CurrentUser.SetPreferenceOption(Convert.ToInt32(prefs[0]), options[currentSelection]);
                                    RefreshFragment();
                                };

                                sect.Add(re);

                                break;


                            case "ULTRACHECKEDITOR":
                                // Convert.ToBoolean accepts only "True" or "False" text, in any
                                // case, as the starting value.
                                var booleanOption = new BooleanElement(prefs[5], Convert.ToBoolean(prefs[4]), Resource.Layout.SetPreferenceBooleanOptionUserRow);
                                sect.Add(booleanOption);

                                booleanOption.Changed += (c, e) =>
                                {
                                    // Stored as the lowercase text "true" or "false".
                                    CurrentUser.SetPreferenceItem(Convert.ToInt32(prefs[0]), booleanOption.Value ? "true" : "false");
                                };
                            break;

                            case "ULTRANUMERICEDITOR":

                                var numericValue = new EntryElement(prefs[5], prefs[4], Resource.Layout.SetPreferenceTextOptionUserRow);
                                sect.Add(numericValue);

                                // Asks for a number pad, but the entered text is still converted
                                // before it is saved.
                                numericValue.KeyboardType = UIKeyboardType.NumberPad;
                                numericValue.Changed += (c, e) =>
                                {
                                    try
                                    {
                                        // The text is converted to an integer and back, so "007"
                                        // is stored as "7". Empty or non-numeric text throws, the
                                        // exception is swallowed, and nothing is saved for that
                                        // change.
                                        CurrentUser.SetPreferenceItem(Convert.ToInt32(prefs[0]), Convert.ToInt32(numericValue.Value).ToString());
                                    }
                                    catch
                                    { }
                                };                                
                            break;
                                

                            case "ULTRATEXTEDITOR":
                                // If we're a military time... make it like that... otherwise, a text box...
                                if (Convert.ToInt32(prefs[0]) == 65 || Convert.ToInt32(prefs[0]) == 66)
                                {
                                    // A fixed date is prefixed so that the stored time text can be
                                    // parsed as a DateTime; only the time part is used afterwards.
                                    DateTime dt = DateTime.Parse(string.Format("01/01/2000 {0}", prefs[4]));
                                    // The element saves under the same id and calls
                                    // RefreshFragment after a save.
                                    var timeValue = new MyTimeElement(prefs[5], dt, Convert.ToInt32(prefs[0]), this.RefreshFragment);

                                    sect.Add(timeValue);

                                    timeValue.Click += (c, e) =>
                                    {
                                        // Runs after the element's own Click handler from its
                                        // constructor. The flag makes the next Format call save
                                        // the value.
                                        timeValue.Editing = true;
                                    };
                                }
                                else
                                {
                                    var stringValue = new EntryElement(prefs[5], prefs[4], Resource.Layout.SetPreferenceTextOptionUserRow);
                                    sect.Add(stringValue);

                                    stringValue.Changed += (c, e) =>
                                    {
                                        try
                                        {
                                            // The text is stored as typed. An exception from the
                                            // conversion of field 0 or from the setter is ignored.
                                            CurrentUser.SetPreferenceItem(Convert.ToInt32(prefs[0]), stringValue.Value);
                                        } catch { }
                                    };
                                }
                                break;
                        }
                    }
                }

                if (std)
                {
                    lv = new ListView(Activity);
                    // The adapter gets the list view as its host, and the list then shows the
                    // adapter's rows.
                    da = new DialogAdapter(Activity, root, lv);
                    lv.Adapter = da;
                }
                else
                {
                    // No host list; PasswordOnCreateView pulls the rows out of this adapter
                    // itself.
                    da = new DialogAdapter(Activity, root, null);
                }
            }
           
        }

        /// <summary>
        /// Builds the same single section as NewestCreateMTDView but in three passes over the list,
        /// so rows are grouped by type: all choice rows first, then checkboxes, then numeric and
        /// text rows in list order. Each pass fetches the records again.
        /// </summary>
        private void OldCreateMTDView(bool std)
        {
            Section sect = new Section("Preferences");

            string[] prefsList = CurrentUser.GetPreferenceList().Split(new char[] { ',' });
            int i = 0;
            if (prefsList.Length > 0)
            {

                var root = new RootElement("Preferences");
                root.Add(sect);

                foreach (string id in prefsList)
                {
                    i = 0;
                    try { i = Convert.ToInt32(id); } catch { i = 0; }
                    if (i >= 1)
                    {
                        string[] prefs = CurrentUser.GetPreferenceItem(i).Split(new char[] { '~' });

                        switch (prefs[1].ToUpper())
                        {
                            case "ULTRACOMBO":

                                int currentSelection = 0;
                                string[] options = prefs[3].Split(new char[] { '^' });
                                try
                                {
                                    if (Convert.ToInt32(prefs[2]) > 0)
                                    {
                                        string opt = CurrentUser.GetOptionDesc(Convert.ToInt32(prefs[0]), prefs[4]);

                                        for (currentSelection = 0; (currentSelection < Convert.ToInt32(prefs[2])); currentSelection++)
                                        {
                                            if (opt == options[currentSelection])
                                                break;
                                        }
                                    }
                                }
                                catch
                                {
                                    currentSelection = 0;
                                }

                                var array = new ViewElement(Android.Resource.Layout.SimpleListItem1);
                                RadioGroup optionsGrp = new RadioGroup(currentSelection);
                                RootElement optionsRoot = new RootElement(prefs[5], optionsGrp)
                                {
                                    new Section("")
                                    {
                                        from n in options
                                            select (Element)
                                                (new RadioElement(n))
                                    }
                                };
                                var re = optionsRoot;
                                re.RadioSelectionChanged += (c, e) =>
                                {
                                    currentSelection = re.RadioSelected;
                                    CurrentUser.SetPreferenceOption(Convert.ToInt32(prefs[0]), options[currentSelection]);
                                    RefreshFragment();
                                };

                                sect.Add(re);

                                break;
                        }
                    }
                }

                // Second pass: only checkbox records are added here.
                foreach (string id in prefsList)
                {
                    i = 0;
                    try { i = Convert.ToInt32(id); } catch { i = 0; }
                    if (i >= 1)
                    {
                        string[] prefs = CurrentUser.GetPreferenceItem(i).Split(new char[] { '~' });

                        switch (prefs[1].ToUpper())
                        {
                            
                            case "ULTRACHECKEDITOR":
                                var booleanOption = new BooleanElement(prefs[5], Convert.ToBoolean(prefs[4]), Resource.Layout.SetPreferenceBooleanOptionUserRow);
                                sect.Add(booleanOption);

                                booleanOption.Changed += (c, e) =>
                                {
                                    CurrentUser.SetPreferenceItem(Convert.ToInt32(prefs[0]), booleanOption.Value ? "true" : "false");
                                };
                                break;
                        }
                    }
                }

                // Third pass: numeric and text entries. This version sets no number pad and gives
                // ids 65 and 66 a plain text row instead of a time picker.
                foreach (string id in prefsList)
                {
                    i = 0;
                    try { i = Convert.ToInt32(id); } catch { i = 0; }
                    if (i >= 1)
                    {
                        string[] prefs = CurrentUser.GetPreferenceItem(i).Split(new char[] { '~' });

                        switch (prefs[1].ToUpper())
                        {
                            
                            case "ULTRANUMERICEDITOR":

                                var numericValue = new EntryElement(prefs[5], prefs[4], Resource.Layout.SetPreferenceTextOptionUserRow);
                                sect.Add(numericValue);
                                numericValue.Changed += (c, e) =>
                                {
                                    try
                                    {
                                        CurrentUser.SetPreferenceItem(Convert.ToInt32(prefs[0]), Convert.ToInt32(numericValue.Value).ToString());
                                    }
                                    catch
                                    { }
                                };
                                break;
                                


                            case "ULTRATEXTEDITOR":
                                var stringValue = new EntryElement(prefs[5], prefs[4], Resource.Layout.SetPreferenceTextOptionUserRow);
                                sect.Add(stringValue);

                                stringValue.Changed += (c, e) =>
                                {
                                    try
                                    {
                                        CurrentUser.SetPreferenceItem(Convert.ToInt32(prefs[0]), stringValue.Value);
                                    } catch { }
                                };
                                break;
                        }
                    }
                }

                if (std)
                {
                    lv = new ListView(Activity);
                    da = new DialogAdapter(Activity, root, lv);
                    lv.Adapter = da;
                }
                else
                {
                    da = new DialogAdapter(Activity, root, null);
                }
            }
           
        }

        /// <summary>
        /// Unlike the other builders, this one gives each preference its own section headed by
        /// field 5, and the elements inside carry empty captions. Records are handled in list
        /// order, with the same field layout and the same save handlers.
        /// </summary>
        private void CreateMTDView(bool std)
        {
            Section sect;
            
            string[] prefsList = CurrentUser.GetPreferenceList().Split(new char[] { ',' });
            int i = 0;
            if (prefsList.Length > 0)
            {
                       
                var root = new RootElement("Preferences");

                foreach (string id in prefsList)
                {
                    i = 0;
                    try { i = Convert.ToInt32(id); } catch { i = 0; }
                    if (i >= 1)
                    {
                        string[] prefs = CurrentUser.GetPreferenceItem(i).Split(new char[] { '~' });
                        
                        switch (prefs[1].ToUpper())
                        {
                            case "ULTRACHECKEDITOR":
                                
                                // sect is reassigned for each record, so each section holds only
                                // that record's element.
                                sect = new Section(prefs[5]);
                                root.Add(sect);
                                           
                                var booleanOption = new BooleanElement("", Convert.ToBoolean(prefs[4]));
                                sect.Add(booleanOption);
                            
                                booleanOption.Changed +=(c,e) =>
                                {
                                    CurrentUser.SetPreferenceItem(Convert.ToInt32(prefs[0]), booleanOption.Value ? "true" : "false");
                                };
                                break;

                            case "ULTRACOMBO":

                                int currentSelection = 0;
                                string[] options = prefs[3].Split(new char[] {'^'});
                                try
                                {
                                    if (Convert.ToInt32(prefs[2]) > 0)
                                    {
                                        string opt = CurrentUser.GetOptionDesc(Convert.ToInt32(prefs[0]), prefs[4]);

                                        for (currentSelection = 0; (currentSelection < Convert.ToInt32(prefs[2])); currentSelection++)
                                        {
                                            if (opt == options[currentSelection])
                                                break;
                                        }
                                    }
                                }
                                catch
                                {
                                    currentSelection = 0;
                                }

                                // A choice record adds two sections. The first holds only the
                                // caption; the second is built with a ViewElement and holds the
                                // radio root.
                                sect = new Section(prefs[5]);
                                root.Add(sect);

                                var viewElement = new ViewElement(Android.Resource.Layout.SimpleListItem1);
                                sect = new Section(prefs[5], viewElement);

                                RadioGroup optionsGrp = new RadioGroup(currentSelection);
                                RootElement optionsRoot = new RootElement("", optionsGrp)
                                {
                                    new Section("")
                                    {
                                        from n in options
                                            select (Element)
                                                (new RadioElement(n))
                                    }
                                };
                                var re = optionsRoot;
                                re.RadioSelectionChanged += (c, e) =>
                                {
                                    currentSelection = re.RadioSelected;
                                    CurrentUser.SetPreferenceOption(Convert.ToInt32(prefs[0]), options[currentSelection]);
                                    RefreshFragment();
                                };

                                // The section object is added to root before the radio root is
                                // added to it, and it still receives that element because root
                                // holds the same object.
                                root.Add(sect);
                                sect.Add(re);

                                break;
                            
                            case "ULTRANUMERICEDITOR":

                                sect = new Section(prefs[5]);
                                root.Add(sect);
                                // Field 4, the stored value, is passed as the third argument; the
                                // first two are empty strings.
                                var numericValue = new EntryElement("", "", prefs[4]);
                                sect.Add(numericValue);
                                numericValue.Changed += (c, e) =>
                                {
                                    try
                                    {
                                        // Same conversion as in the other builders: "007" is saved
                                        // as "7", and non-numeric text saves nothing.
                                        CurrentUser.SetPreferenceItem(Convert.ToInt32(prefs[0]), Convert.ToInt32(numericValue.Value).ToString());
                                    }
                                    catch
                                    { }
                                };
                                break;

                            case "ULTRATEXTEDITOR":

                                sect = new Section(prefs[5]);
                                root.Add(sect);

                                var stringValue = new EntryElement("", "", prefs[4]);
                                sect.Add(stringValue);
                                stringValue.Changed += (c, e) =>
                                {
                                    try
                                    {
                                        CurrentUser.SetPreferenceItem(Convert.ToInt32(prefs[0]), stringValue.Value);
                                    }
                                    catch
                                    { }
                                };
                                break;
                        }
                    }

                }

                if (std)
                {
                    lv = new ListView(Activity);
                    da = new DialogAdapter(Activity, root, lv);
                    lv.Adapter = da;
                }
                else
                {
                    da = new DialogAdapter(Activity, root, null);
                }
            }
           
        }




        /// <summary>
        /// Rebuilds the whole view by detaching and reattaching the fragment. The detach destroys
        /// the view, and the attach calls OnCreateView again, which re-reads every preference from
        /// CurrentUser.
        /// </summary>
        public void RefreshFragment()
        {
            // Fragment transactions are run on the main thread, even when a change handler fires
            // elsewhere.
            UIHelpers.EnsureInvokedOnMainThread(() =>
            {
                // The detach is committed immediately, so it has finished before the attach is
                // queued. The AllowingStateLoss variants let both transactions run even after the
                // activity has saved its state.
                Activity.SupportFragmentManager.BeginTransaction().Detach(this).CommitNowAllowingStateLoss();
                Activity.SupportFragmentManager.BeginTransaction().Attach(this).CommitAllowingStateLoss();
            });
        }

        /// <summary>
        /// A radio element that reports its own selection through a callback after the base
        /// selection logic has run.
        /// </summary>
        public class DebugRadioElement : RadioElement
        {

            Action<DebugRadioElement, EventArgs> onCLick;

            public DebugRadioElement(string s, Action<DebugRadioElement, EventArgs> onCLick)
                : base(s)
            {
                this.onCLick = onCLick;
            }



            public override void Selected()
            {
                base.Selected();
                // A null callback is skipped.
                onCLick?.Invoke(this, EventArgs.Empty);
            }
        }



        /// <summary>
        /// A time picker element that saves its value when the next formatting call follows a
        /// click. The fragment sets Editing on click, so the Format call after the pick writes the
        /// time under columnID and then runs the refresh callback.
        /// </summary>
        public class MyTimeElement : DateTimeElement
        {
            private int columnID = -1;
            public NotifyRefresh DoARefresh;
            

            public delegate void NotifyRefresh();

            public MyTimeElement(string caption, DateTime? date, int ColumnID, NotifyRefresh callback) :
                        base(caption, date)
            {
                

                // This assignment replaces any Click handler set earlier. A handler added later
                // with += runs after EditTime.
                Click = (c, e) => {
                        EditTime();
                    };

                // The preference id to which the picked time is saved.
                columnID = ColumnID;
                DoARefresh = callback;
            }

            /// <summary>
            /// Write-only flag. It is set true by the fragment's click handler and cleared by
            /// Format.
            /// </summary>
            private bool editing;
            public bool Editing
            {
                set { editing = value; }
            }

            /// <summary>
            /// Used for display, and also as the hook that saves the value after an edit.
            /// </summary>
            public override string Format(DateTime? dt)
            {
                if (editing)
                {
                    // The flag is cleared before the save, so only one save happens per click,
                    // even if the save throws.
                    editing = false;
                    try
                    {
                        // The time is stored as short time text in the current culture. A null
                        // time is stored as an empty string.
                        CurrentUser.SetPreferenceItem(columnID, dt != null ? (dt.Value.ToShortTimeString()) : string.Empty);
                        Value = dt != null ? (dt.Value.ToShortTimeString()) : string.Empty;
                        // For rows made by NewestCreateMTDView this is RefreshFragment, which
                        // rebuilds the list from the stored value.
                        if (DoARefresh != null)
                            DoARefresh();

                    }
                    catch { }

                }
                // A null time shows as an empty string; otherwise the short time text is shown.
                if (dt == null)
                    return string.Empty;

                return dt.Value.ToShortTimeString();
            }
        }
        #endregion
    }
}
