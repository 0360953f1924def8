/*
 * Feeds the timesheet picker dialog: the row count and row titles come from a TimesheetPickerView
 * model the adapter creates, and each row uses the platform single-choice list layout.
 */
using System.Runtime;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Util;

namespace BelreTor.Fragments
{
    public class TimesheetWeeksAdapter : BaseAdapter<string>
    {
        string[] items;
        public GarraLix.ViewModels.TimesheetPickerView dtModel;
        Activity context;

        /// <summary>
        /// The items array is stored, but rows are produced from dtModel.
        /// </summary>
        public TimesheetWeeksAdapter(Activity context, string[] items)
        {
            this.context = context;
            this.items = items;
            dtModel = new GarraLix.ViewModels.TimesheetPickerView();
        }

        public override long GetItemId(int position)
        {
            return position;
        }


        public override string this[int position]
        {
            get { return string.Format("This is item {0}", position); }
        }

        /// <summary>
        /// Recreates dtModel when the public field has been set to null, before reading its Count.
        /// </summary>
        public override int Count { get 
        {
            if (dtModel == null)
            {
                dtModel = new GarraLix.ViewModels.TimesheetPickerView();
            }

            return dtModel.Count; 
        } }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused and only its text replaced; Text1 is the label inside the
            // single-choice layout.
            View view = convertView;
            if (view == null) 
            {
                view = context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItemSingleChoice, null);
            }

            view.FindViewById<TextView>(Android.Resource.Id.Text1).Text = dtModel.GetTitle (position);
             
            return view;
        }

    }


     

}
