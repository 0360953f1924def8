/*
 * A list adapter that shows the timesheet entries awaiting approval, one row per record in an
 * ApproveNonTSCView model. That model is created the first time Count is read: for a single day
 * with the date constructor, or for one client and job with the other constructor. Both use the
 * current user's staff ID and selected timesheet period. GetView reads named columns from the
 * model for each row, fills the row's text views, and styles them by a sort value taken from
 * tt_WIPID and tt_Status. The activity reaches dtModel directly for selection, approval and
 * totals, so it stays null until Count has been read.
 */
using System;

using Android.Views;
using Android.Widget;

using Android.Graphics;

using GarraLix.ViewModels;

using Android.Support.V4.App;
using static GarraLix.Services.Timesheets;

namespace BelreTor
{
	public class ApproveJobDetailsAdapter : BaseAdapter<string> 
	{
		private String[] items ;
        /// <summary>
        /// Public so the activity can toggle selections, count them, approve them and read the
        /// total on the same model the rows are drawn from.
        /// </summary>
        public ApproveNonTSCView dtModel;

        string jobID;
		string clientID;
        string chargeAcID;
        DateTime currentDate;
        /// <summary>
        /// True only when the date constructor was used, and it decides which model constructor
        /// Count calls.
        /// </summary>
        bool dayView;

        readonly FragmentActivity context;

        public string jobName = "";
        private string clientName = "";

        Android.Graphics.Color fontColour = Android.Graphics.Color.Black;
        Android.Graphics.Color fontErrorColour = Android.Graphics.Color.Rgb(255, 0, 0);

        public ApproveJobDetailsAdapter(FragmentActivity context, String[] items, string ClientName, string JobName, string ClientID, string JobID) {
			this.context = context;
			this.items = items;

			jobID = JobID;
			jobName = JobName;
            clientName = ClientName;
			clientID = ClientID;


		}

        public ApproveJobDetailsAdapter(FragmentActivity context, String[] items, DateTime CurrentDate)
        {
            this.context = context;
            this.items = items;

            currentDate = CurrentDate;
            dayView = true;
        }

        public override long GetItemId (int position)
		{
			return position;
		}
		
		/// <summary>
		/// Returns text built from the position alone and not model data; the rows themselves are
		/// drawn by GetView.
		/// </summary>
		public override string this [int position] {
            get { return string.Format("This is item {0}", position); }
        }
		
		public override int Count {
			get {
                // The model is built once, and later reads reuse it, so changes to the user's
                // selected period after that are not picked up.
                if (dtModel == null)
                {
                    if (dayView)
                    {
                        dtModel = new ApproveNonTSCView(CurrentUser.TSStaffID, CurrentUser.SelectedTimesheetStartDate, CurrentUser.SelectedTimesheetEndDate, currentDate);
                    }
                    else
                    {
                        dtModel = new ApproveNonTSCView(CurrentUser.TSStaffID, CurrentUser.SelectedTimesheetStartDate, CurrentUser.SelectedTimesheetEndDate, clientID, jobID);
                    } 
                }
				return dtModel.Count;
			}
		}
		
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View view = convertView; // re-use an existing view, if one is available
			if (view == null) // otherwise create a new one
            {
                // The same Settings.WeekView flag that chose the activity's layout picks the row
                // layout; a recycled view keeps the layout it was first inflated with.
                if (Settings.WeekView)
                {
                    view = context.LayoutInflater.Inflate(Resource.Layout.ApproveItemRow, null);
                }
                else
                {
                    view = context.LayoutInflater.Inflate(Resource.Layout.ApproveDayItemRow, null);
                }            
            }

            // A WIPID of zero or less is kept as the sort value, so it falls below 3 and the row
            // turns red. Otherwise tt_Status is used: for example, status 20 gives italics and
            // status 10 keeps the plain black style.
            int sortOrder = Convert.ToInt32(dtModel.GetColumn(position, "tt_WIPID"));
            if (sortOrder > 0)
            {
                sortOrder = Convert.ToInt32(dtModel.GetColumn(position, "tt_Status"));
            }


            // Client and job headings exist only in the week-view row layout, where the screen
            // header shows a day rather than a job.
            if (Settings.WeekView)
            {
                TextView clientHeading = view.FindViewById<TextView>(Resource.Id.ApproveClientLine);
                clientHeading.Text = Convert.ToString(dtModel.GetColumn(position, "cl_ClientName")).ToUpper();
                // Typeface and colour are reset before the checks below because a recycled row may
                // still carry italics or red from an earlier row.
                clientHeading.SetTypeface(null, TypefaceStyle.Normal);
                clientHeading.SetTextColor(fontColour);

                TextView jobHeading = view.FindViewById<TextView>(Resource.Id.ApproveJobLine);
                jobHeading.Text = Convert.ToString(dtModel.GetColumn(position, "job_JobName"));
                jobHeading.SetTypeface(null, TypefaceStyle.Normal);
                jobHeading.SetTextColor(fontColour);

                if (sortOrder > 18)
                {
                    clientHeading.SetTypeface(null, TypefaceStyle.Italic);
                    jobHeading.SetTypeface(null, TypefaceStyle.Italic);
                }
                else
                {
                    if (sortOrder < 3)
                    {
                        clientHeading.SetTextColor(fontErrorColour);
                        jobHeading.SetTextColor(fontErrorColour);
                    }
                }
            }

            // A recycled row keeps the previous row's tick, so it is set from the model each time.
            view.FindViewById<ImageView>(Resource.Id.CheckBox).SetImageResource(dtModel.Selected(position) ? Resource.Drawable.CheckBoxOn : Resource.Drawable.CheckBoxOff);

            TextView ts = view.FindViewById<TextView>(Resource.Id.ApproveDateLine);
            // tt_TSDay is shown as the short weekday name and the two-digit day of the month.
            ts.Text = Convert.ToDateTime(dtModel.GetColumn(position, "tt_TSDay")).ToString("ddd dd");
            ts.SetTypeface(null, TypefaceStyle.Normal);
            ts.SetTextColor(fontColour);

            TextView taskName = view.FindViewById<TextView>(Resource.Id.ApproveTaskLine);
            taskName.Text = (dtModel.GetColumn(position, "TaskDescription")).ToString();
            taskName.SetTypeface(null, TypefaceStyle.Normal);
            taskName.SetTextColor(fontColour);

            TextView hours = view.FindViewById<TextView>(Resource.Id.ApproveHoursLine);
            // tt_units is passed to the same Timesheets helper that formats the activity's total
            // button, so row hours and the total read alike.
            hours.Text = GarraLix.Services.Timesheets.DecimalHoursToString(dtModel.GetColumn(position, "tt_units"));
			hours.SetTypeface (null, TypefaceStyle.Normal);
            hours.SetTextColor(fontColour);

            if (sortOrder > 18)
            {

                ts.SetTypeface(null, TypefaceStyle.Italic);
                taskName.SetTypeface(null, TypefaceStyle.Italic);
                hours.SetTypeface(null, TypefaceStyle.Italic);
            }
            else
            {
                if (sortOrder < 3)
                {
                    ts.SetTextColor(fontErrorColour);
                    taskName.SetTextColor(fontErrorColour);
                    hours.SetTextColor(fontErrorColour);
                }
            }
            return view;
		}
    }
}
