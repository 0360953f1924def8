using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace BelreTor.Fragments
{
    /// <summary>
    /// Single-choice list dialog behind the row pickers. The adapter's row selectedItem starts
    /// checked. Tapping a row calls callback(1, row) and closes the dialog; Search (shown only for
    /// a search option such as "Clients", "Jobs" or "GLCodes") calls callback(2, selectedItem);
    /// Cancel calls callback(0, selectedItem).
    /// </summary>
    public class ListPickerFragment : Android.Support.V4.App.DialogFragment
    {
        public delegate void ConfirmationResponse(int confirmation, int selection);
        ConfirmationResponse callback;

        string title;
        string searchOption;
        int selectedItem;
        BaseAdapter<string> adapter;

        /// <summary>
        /// A searchOption of "bottomGravity" asks for no Search button and places the dialog at
        /// the bottom of the screen.
        /// </summary>
        public ListPickerFragment(string Title, string SearchOption, int SelectedItem, BaseAdapter<string> Adapter, ConfirmationResponse myCallback)
        {
            title = Title;
            searchOption = SearchOption;
            selectedItem = SelectedItem;
            adapter = Adapter;
            callback = myCallback;
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(ObraVexApplication.CurrentActivity);
            builder.SetTitle(title ?? string.Empty);

            builder.SetSingleChoiceItems(adapter, selectedItem, delegate(object o, DialogClickEventArgs e)
            {
                Dismiss();
                callback(1, e.Which);
            });

            builder.SetNegativeButton("Cancel", delegate(object sender, DialogClickEventArgs e)
            {
                callback(0, selectedItem);
            });

            if (!string.IsNullOrEmpty(searchOption) && searchOption != "bottomGravity")
            {
                builder.SetNeutralButton("Search", delegate(object sender, DialogClickEventArgs e)
                {
                    callback(2, selectedItem);
                });
            }

            Android.App.AlertDialog dialog = builder.Create();
            if (searchOption == "bottomGravity")
                dialog.Window.SetGravity(GravityFlags.Bottom);

            return dialog;
        }
    }
}
